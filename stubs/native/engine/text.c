/* Stand-in for the recovery engine: text helpers (growing buffers, UTF-16, base64, word search). */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "engine.h"

void buf_add(buf *b, const char *s, size_t n)
{
    if (b->len + n + 1 > b->cap)
    {
        b->cap = (b->len + n + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
    memcpy(b->s + b->len, s, n);
    b->len += n;
    b->s[b->len] = 0;
}

void buf_str(buf *b, const char *s)
{
    buf_add(b, s ? s : "", s ? strlen(s) : 0);
}

void buf_fmt(buf *b, const char *fmt, ...)
{
    char tmp[512];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    buf_add(b, tmp, n < (int)sizeof tmp ? (size_t)n : sizeof tmp - 1);
}

void buf_field(buf *b, const char *s)
{
    buf_add(b, "\t", 1);
    for (; s && *s; s++)
    {
        const char *e = *s == '\t' ? "\\t" : *s == '\n' ? "\\n" : *s == '\r' ? "\\r" : *s == '\\' ? "\\\\" : NULL;
        if (e)
            buf_add(b, e, 2);
        else
            buf_add(b, s, 1);
    }
}

static const char B64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

void buf_base64(buf *b, const unsigned char *p, size_t n)
{
    for (size_t i = 0; i < n; i += 3)
    {
        unsigned v = p[i] << 16 | (i + 1 < n ? p[i + 1] << 8 : 0) | (i + 2 < n ? p[i + 2] : 0);
        char q[4] = { B64[v >> 18], B64[(v >> 12) & 63], i + 1 < n ? B64[(v >> 6) & 63] : '=', i + 2 < n ? B64[v & 63] : '=' };
        buf_add(b, q, 4);
    }
}

size_t base64_decode(const char *s, unsigned char *out)
{
    size_t n = 0;
    unsigned v = 0;
    int bits = 0;
    for (; *s && *s != '='; s++)
    {
        const char *c = strchr(B64, *s);
        if (!c)
            continue;
        v = v << 6 | (unsigned)(c - B64);
        bits += 6;
        if (bits >= 8)
        {
            bits -= 8;
            out[n++] = (unsigned char)(v >> bits);
        }
    }
    return n;
}

char *utf16_to_utf8(const WCHAR *w)
{
    buf b = { 0 };
    buf_add(&b, "", 0);
    for (; w && *w; w++)
    {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        char o[4];
        int n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        o[0] = n == 1 ? (char)c : (char)((n == 2 ? 0xC0 : n == 3 ? 0xE0 : 0xF0) | (c >> (6 * (n - 1))));
        for (int i = 1; i < n; i++)
            o[i] = (char)(0x80 | ((c >> (6 * (n - 1 - i))) & 0x3F));
        buf_add(&b, o, n);
    }
    return b.s;
}

WCHAR *utf8_to_utf16(const char *s, size_t *units)
{
    const unsigned char *p = (const unsigned char *)s;
    WCHAR *w = malloc((strlen(s) + 1) * sizeof(WCHAR));
    size_t n = 0;
    while (*p)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        for (; more > 0 && (*p & 0xC0) == 0x80; more--)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            w[n++] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        w[n++] = (WCHAR)c;
    }
    w[n] = 0;
    if (units)
        *units = n;
    return w;
}

char *read_file(const char *path, size_t *size)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    buf b = { 0 };
    char tmp[65536];
    size_t n;
    buf_add(&b, "", 0);
    while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
        buf_add(&b, tmp, n);
    fclose(f);
    if (size)
        *size = b.len;
    return b.s;
}

void progress_utf16(progress_cb cb, const char *action, int percent)
{
    WCHAR *w = utf8_to_utf16(action, NULL);
    cb(w, percent);
    free(w);
}

char *stristr(const char *hay, const char *needle)
{
    size_t n = strlen(needle);
    for (; hay && *hay; hay++)
        if (strncasecmp(hay, needle, n) == 0)
            return (char *)hay;
    return NULL;
}

/* The word occurs in the text (case-insensitive); with whole, not inside a longer word. */
int has_word(const char *text, const char *word, int whole)
{
    size_t n = strlen(word);
    for (const char *p = text; (p = stristr(p, word)) != NULL; p++)
    {
        if (!whole || ((p == text || !isalnum((unsigned char)p[-1])) && !isalnum((unsigned char)p[n])))
            return 1;
    }
    return 0;
}
