/*
 * Stand-in for the two profile calls of Windows' kernel32 that IniFile makes
 * (GetPrivateProfileStringW, WritePrivateProfileStringW), so that the tests run on Linux.
 * It keeps the behaviour the code relies on: sections and keys found whatever their case,
 * a missing key gives the default while a key with an empty value gives "", one pair of
 * surrounding quotes dropped on reading, values written as given, the file and the section
 * made when missing. Windows reads and writes the file as code page 1252 characters; this
 * stand-in uses Latin-1, which is close enough for it (only 0x80-0x9F differ).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;

static size_t wlen(const wchar *s) { size_t n = 0; while (s && s[n]) n++; return n; }

/* UTF-16 path to UTF-8 for fopen. */
static void path_utf8(const wchar *w, char *out, size_t cap) {
  size_t o = 0;
  for (; *w && o + 4 < cap; w++) {
    uint32_t c = *w;
    if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00); w++; }
    if (c < 0x80) out[o++] = (char)c;
    else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
    else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
  }
  out[o] = 0;
}

static unsigned char *read_file(const wchar *path, size_t *len) {
  char p[4096];
  path_utf8(path, p, sizeof p);
  FILE *f = fopen(p, "rb");
  *len = 0;
  if (!f) return NULL;
  fseek(f, 0, SEEK_END);
  long n = ftell(f);
  fseek(f, 0, SEEK_SET);
  unsigned char *data = malloc((size_t)n + 1);
  *len = fread(data, 1, (size_t)n, f);
  fclose(f);
  return data;
}

static unsigned fold(unsigned c) {
  return (c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7) ? c + 32 : c;
}

/* Whether the bytes [s, s+n) equal the UTF-16 name, ignoring case. */
static int same(const unsigned char *s, size_t n, const wchar *name) {
  if (wlen(name) != n) return 0;
  for (size_t i = 0; i < n; i++)
    if (name[i] > 0xFF || fold(s[i]) != fold(name[i])) return 0;
  return 1;
}

static int blank(unsigned char c) { return c == ' ' || c == '\t'; }

/* One line of the file, trimmed: [b, e). next is the start of the following line. */
typedef struct { size_t start, next, b, e; } Line;

static Line line_at(const unsigned char *d, size_t len, size_t pos) {
  Line l = { pos, pos, pos, pos };
  size_t end = pos;
  while (end < len && d[end] != '\n') end++;
  l.next = end < len ? end + 1 : end;
  l.b = pos;
  l.e = end;
  while (l.b < l.e && blank(d[l.b])) l.b++;
  while (l.e > l.b && (blank(d[l.e - 1]) || d[l.e - 1] == '\r')) l.e--;
  return l;
}

/* Finds the key's line in the section. Sets *section_end to where the section's last line ends
   (or len when the section is missing, with *has_section 0). Returns the line's start or -1. */
static long find(const unsigned char *d, size_t len, const wchar *section, const wchar *key,
                 Line *found, size_t *section_end, int *has_section) {
  int in = 0;
  *has_section = 0;
  *section_end = len;
  for (size_t pos = 0; pos < len;) {
    Line l = line_at(d, len, pos);
    if (l.e > l.b && d[l.b] == '[') {
      size_t close = l.b + 1;
      while (close < l.e && d[close] != ']') close++;
      if (in) return -1;
      in = same(d + l.b + 1, close - l.b - 1, section);
      if (in) { *has_section = 1; *section_end = l.next; }
    } else if (in) {
      if (l.e > l.b) *section_end = l.next;
      size_t eq = l.b;
      while (eq < l.e && d[eq] != '=') eq++;
      size_t ke = eq;
      while (ke > l.b && blank(d[ke - 1])) ke--;
      if (eq < l.e && d[l.b] != ';' && same(d + l.b, ke - l.b, key)) { *found = l; return (long)l.start; }
    }
    pos = l.next;
  }
  return -1;
}

uint32_t GetPrivateProfileStringW(const wchar *section, const wchar *key, const wchar *def,
                                  wchar *ret, uint32_t size, const wchar *path) {
  if (!ret || size == 0) return 0;
  size_t len, section_end;
  int has_section;
  Line l;
  unsigned char *d = read_file(path, &len);
  uint32_t n = 0;
  if (d && find(d, len, section, key, &l, &section_end, &has_section) >= 0) {
    size_t v = l.b;
    while (d[v] != '=') v++;
    v++;
    while (v < l.e && blank(d[v])) v++;
    size_t e = l.e;
    if (e - v >= 2 && d[v] == '"' && d[e - 1] == '"') { v++; e--; }
    for (; v < e && n + 1 < size; v++) ret[n++] = d[v];
  } else if (def) {
    for (; def[n] && n + 1 < size; n++) ret[n] = def[n];
  }
  ret[n] = 0;
  free(d);
  return n;
}

static void put_w(FILE *f, const wchar *s) {
  for (; *s; s++) fputc(*s > 0xFF ? '?' : (int)*s, f);
}

int32_t WritePrivateProfileStringW(const wchar *section, const wchar *key, const wchar *value, const wchar *path) {
  size_t len, section_end;
  int has_section;
  Line l;
  unsigned char *d = read_file(path, &len);
  long at = d ? find(d, len, section, key, &l, &section_end, &has_section) : -1;
  if (!d) { has_section = 0; section_end = 0; }
  char p[4096];
  path_utf8(path, p, sizeof p);
  FILE *f = fopen(p, "wb");
  if (!f) { free(d); return 0; }
  size_t keep = at >= 0 ? (size_t)at : section_end;
  fwrite(d, 1, keep, f);
  if (!has_section) {
    if (keep > 0 && d[keep - 1] != '\n') fputs("\r\n", f);
    fputc('[', f); put_w(f, section); fputs("]\r\n", f);
  } else if (at < 0 && keep > 0 && d[keep - 1] != '\n') {
    fputs("\r\n", f);
  }
  put_w(f, key); fputc('=', f); put_w(f, value); fputs("\r\n", f);
  size_t rest = at >= 0 ? l.next : section_end;
  if (d && rest < len) fwrite(d + rest, 1, len - rest, f);
  fclose(f);
  free(d);
  return 1;
}
