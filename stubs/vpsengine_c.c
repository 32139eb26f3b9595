/*
 * Stand-in for the engine's converter library vpsengine_c.dll, which can't be had here: the
 * seven calls that EngineCode and TextConverter make. It converts by the tables alone: the
 * dictionary and gomGiong belong to the real engine, and are taken and left unused.
 *
 * Tables come from the VELSAREN.INI bytes it is opened with. A section holds `kind=` (1 for
 * UTF-16 units, 2 for bytes) and one line a letter: the letter's VNCII byte as two hex digits,
 * then its code, four hex digits a unit or two a byte. A byte is a letter when [:Unicode] has a
 * line for it. VNCII itself, the ZALNOVIO table (section "" or ".ZALNOVIO."), is built in: kind 0,
 * each letter its own byte. A byte table sees text as code page 1252 characters.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

#define MAX_UNITS 8
#define MAX_TABLES 32
#define MAX_NAME 64

typedef struct {
  char name[MAX_NAME];
  int kind;
  unsigned char has[256];
  /* The letters in the order of the section's lines, so that on a shared code the first line
     wins when reading (TCVN3's capitals with a tone mark read as the small letter). */
  unsigned char order[256];
  int lines;
  unsigned char len[256];
  uint16_t code[256][MAX_UNITS];
} Table;

typedef struct {
  Table tables[MAX_TABLES];
  int count;
  unsigned char letter[256];
} Converter;

/* Code page 1252's characters for 0x80-0x9F; the other bytes are their own code point. */
static const uint16_t cp1252_high[32] = {
  0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
  0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178 };

static uint16_t cp1252_char(unsigned char b) { return b >= 0x80 && b < 0xA0 ? cp1252_high[b - 0x80] : b; }

static int cp1252_byte(uint16_t c) {
  if (c < 0x80 || (c >= 0xA0 && c <= 0xFF)) return c;
  for (int i = 0; i < 32; i++)
    if (cp1252_high[i] == c) return 0x80 + i;
  return -1;
}

static int hex(unsigned char c) {
  return c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
}

static int is_vncii(const char *name) { return name[0] == 0 || strcmp(name, ".ZALNOVIO.") == 0; }

static int same_name(const unsigned char *s, size_t n, const char *name) {
  if (strlen(name) != n) return 0;
  for (size_t i = 0; i < n; i++) {
    unsigned a = s[i], b = (unsigned char)name[i];
    if (a >= 'A' && a <= 'Z') a += 32;
    if (b >= 'A' && b <= 'Z') b += 32;
    if (a != b) return 0;
  }
  return 1;
}

/* Reads the lines of a section, from just after its header to the next header. */
static void read_lines(Table *t, const unsigned char *ini, size_t len, size_t pos) {
  while (pos < len) {
    size_t end = pos;
    while (end < len && ini[end] != '\n') end++;
    size_t b = pos, e = end;
    pos = end + 1;
    while (b < e && (ini[b] == ' ' || ini[b] == '\t')) b++;
    while (e > b && (ini[e - 1] == '\r' || ini[e - 1] == ' ' || ini[e - 1] == '\t')) e--;
    if (b < e && ini[b] == '[') return;
    if (e - b > 5 && memcmp(ini + b, "kind=", 5) == 0) { t->kind = atoi((const char *)ini + b + 5); continue; }
    if (e - b < 4 || ini[b + 2] != '=' || hex(ini[b]) < 0 || hex(ini[b + 1]) < 0) continue;
    int key = hex(ini[b]) * 16 + hex(ini[b + 1]);
    int digits = t->kind == 1 ? 4 : 2, n = 0;
    for (size_t v = b + 3; v + digits <= e && n < MAX_UNITS; v += digits, n++) {
      uint16_t unit = 0;
      for (int k = 0; k < digits; k++) unit = (uint16_t)(unit * 16 + (hex(ini[v + k]) & 15));
      t->code[key][n] = unit;
    }
    if (!t->has[key]) t->order[t->lines++] = (unsigned char)key;
    t->has[key] = 1;
    t->len[key] = (unsigned char)n;
  }
}

/* Every byte starts as its own code, as VNCII has it; a section's lines then take over. */
static void init_table(Table *t, const char *name) {
  memset(t, 0, sizeof *t);
  snprintf(t->name, MAX_NAME, "%s", name);
  for (int b = 0; b < 256; b++) { t->len[b] = 1; t->code[b][0] = (uint16_t)b; t->order[b] = (unsigned char)b; }
}

/* Reads the named section, or every section when name is NULL; returns how many were read. */
static int read_tables(const unsigned char *ini, size_t len, const char *name, Table *out, int max) {
  int count = 0;
  for (size_t pos = 0; pos < len && count < max;) {
    size_t end = pos;
    while (end < len && ini[end] != '\n') end++;
    size_t b = pos;
    while (b < end && (ini[b] == ' ' || ini[b] == '\t')) b++;
    if (b < end && ini[b] == '[') {
      size_t close = b + 1;
      while (close < end && ini[close] != ']') close++;
      size_t n = close - b - 1;
      if (close < end && n < MAX_NAME && (!name || same_name(ini + b + 1, n, name))) {
        char found[MAX_NAME];
        memcpy(found, ini + b + 1, n);
        found[n] = 0;
        init_table(&out[count], found);
        out[count].kind = 2;
        read_lines(&out[count], ini, len, end + 1);
        count++;
      }
    }
    pos = end + 1;
  }
  return count;
}

EXPORT void *zalnovio_code_open(const unsigned char *ini, size_t ini_len, const char *name, char *err, size_t err_cap) {
  Table *t = malloc(sizeof *t);
  if (is_vncii(name)) { init_table(t, ""); return t; }
  if (read_tables(ini, ini_len, name, t, 1) == 1) return t;
  free(t);
  if (err && err_cap > 0) { strncpy(err, "no such table", err_cap - 1); err[err_cap - 1] = 0; }
  return NULL;
}

EXPORT int zalnovio_code_kind(void *code) { return ((Table *)code)->kind; }

EXPORT size_t zalnovio_code_from_vncii(void *code, const unsigned char *input, size_t n, uint16_t *output, size_t cap) {
  Table *t = code;
  size_t o = 0;
  for (size_t i = 0; i < n; i++)
    for (int k = 0; k < t->len[input[i]]; k++, o++)
      if (output && o < cap) output[o] = t->code[input[i]][k];
  return o;
}

EXPORT void zalnovio_code_close(void *code) { free(code); }

EXPORT void *zalnovio_converter_open(const unsigned char *ini, size_t ini_len, const unsigned char *dict, size_t dict_len) {
  (void)dict; (void)dict_len;
  Converter *c = calloc(1, sizeof *c);
  c->count = read_tables(ini, ini_len, NULL, c->tables, MAX_TABLES - 1);
  init_table(&c->tables[c->count], "");
  for (int i = 0; i < c->count; i++)
    if (strcmp(c->tables[i].name, ":Unicode") == 0) memcpy(c->letter, c->tables[i].has, 256);
  return c;
}

EXPORT void zalnovio_converter_close(void *c) { free(c); }

static Table *find_table(Converter *c, const char *name) {
  if (is_vncii(name)) return &c->tables[c->count];
  for (int i = 0; i < c->count; i++)
    if (same_name((const unsigned char *)c->tables[i].name, strlen(c->tables[i].name), name)) return &c->tables[i];
  return NULL;
}

/* The text's unit at i as the table sees it: a byte of code page 1252 for a byte table. */
static int seen(const Table *t, const uint16_t *text, size_t i) { return t->kind == 1 ? text[i] : cp1252_byte(text[i]); }

/* The letter whose code in the table is the longest match at i, the first on a tie; -1 if none.
   *len gets the match's length. */
static int match(const Converter *c, const Table *t, const uint16_t *text, size_t n, size_t i, int *len) {
  int best = -1;
  *len = 0;
  for (int j = 0; j < (t->lines ? t->lines : 256); j++) {
    int b = t->order[j], l = t->len[b];
    if (!c->letter[b] || l <= *len || i + l > n) continue;
    int k = 0;
    while (k < l && seen(t, text, i + k) == t->code[b][k]) k++;
    if (k == l) { best = b; *len = l; }
  }
  return best;
}

/* How many of the text's non-ASCII units a table reads as parts of letters; *letters gets how
   many letters those units make. */
static int recognised(const Converter *c, const Table *t, const uint16_t *text, size_t n, int *letters) {
  int units = 0, len;
  *letters = 0;
  for (size_t i = 0; i < n;) {
    int b = match(c, t, text, n, i, &len);
    if (b < 0) { i++; continue; }
    int high = 0;
    for (int k = 0; k < len; k++)
      if (t->code[b][k] >= 0x80) high++;
    if (high) units += high, ++*letters;
    i += len;
  }
  return units;
}

EXPORT size_t zalnovio_convert_text(void *handle, const uint16_t *text, size_t n, const char *from, const char *to,
                                    int gom_giong, uint16_t *output, size_t cap, char *used, size_t used_cap, int *error) {
  (void)gom_giong;
  Converter *c = handle;
  Table *src = NULL, *dst = find_table(c, to);
  if (strcmp(from, "AUTO") == 0) {
    /* Each table of the file, then VNCII: the most units read, then the fewest letters, then the
       first. */
    int best = 0, fewest = 0;
    for (int i = 0; i <= c->count; i++) {
      int letters, r = recognised(c, &c->tables[i], text, n, &letters);
      if (r > best || (r && r == best && letters < fewest)) { best = r; fewest = letters; src = &c->tables[i]; }
    }
    *error = src ? 0 : 1;
  } else {
    src = find_table(c, from);
    *error = src ? 0 : 2;
  }
  if (!dst) *error = 2;
  if (used && used_cap > 0) {
    strncpy(used, src ? src->name : from, used_cap - 1);
    used[used_cap - 1] = 0;
  }
  if (*error) return 0;

  size_t o = 0;
  int len;
  for (size_t i = 0; i < n;) {
    int b = match(c, src, text, n, i, &len);
    if (b < 0) {
      if (output && o < cap) output[o] = text[i];
      o++, i++;
      continue;
    }
    for (int k = 0; k < dst->len[b]; k++, o++)
      if (output && o < cap) output[o] = dst->kind == 1 ? dst->code[b][k] : cp1252_char((unsigned char)dst->code[b][k]);
    i += len;
  }
  return o;
}
