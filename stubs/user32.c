/*
 * Stand-in for the keyboard-layout calls of Windows' user32 that SettingsStore and
 * ConfigImporter make, so that the tests run on Linux: the keyboard is the US English layout.
 */
#include <stdint.h>
#include <string.h>

/* The US English layout's handle: language 0x0409 in both words. */
intptr_t GetKeyboardLayout(uint32_t thread) { (void)thread; return 0x04090409; }

/* The virtual key in the low byte and 1 (Shift) in the high byte; -1 when the US layout cannot
   type the character. */
int16_t VkKeyScanExW(uint16_t ch, intptr_t layout) {
  static const char plain[] = "`-=[]\\;',./", shifted[] = "~_+{}|:\"<>?", digits_shifted[] = ")!@#$%^&*(";
  static const unsigned char oem[] = { 0xC0, 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xBA, 0xDE, 0xBC, 0xBE, 0xBF };
  (void)layout;
  if (ch == ' ' || (ch >= '0' && ch <= '9')) return (int16_t)ch;
  if (ch >= 'a' && ch <= 'z') return (int16_t)(ch - 32);
  if (ch >= 'A' && ch <= 'Z') return (int16_t)(0x100 | ch);
  if (ch == 0 || ch > 0x7F) return -1;
  const char *p;
  if ((p = strchr(digits_shifted, (char)ch))) return (int16_t)(0x100 | ('0' + (p - digits_shifted)));
  if ((p = strchr(plain, (char)ch))) return oem[p - plain];
  if ((p = strchr(shifted, (char)ch))) return (int16_t)(0x100 | oem[p - shifted]);
  return -1;
}
