/* Stand-in for the recovery engine: the exports that ORWrapper (004_UI/src/ORDllWrapper/ORWrapper.cs) calls for command-line recovery. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "engine.h"

#ifndef EXTENSIONS
#define EXTENSIONS "edb;stm"
#endif

typedef void (*diag_cb)(const WCHAR *text);

/* RecoveryResults hands out four of these: names, values, ratings, descriptions (UTF-8 strings). */
typedef struct
{
    intptr_t kind;
    char **strings;
    intptr_t count;
} report;

static volatile uint8_t *g_break;
static diag_cb g_diag;
static progress_cb g_status;
static char *g_log;
static report g_report[4];

static void diag(const char *fmt, ...)
{
    char text[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    FILE *f = g_log ? fopen(g_log, "a") : NULL;
    if (f)
        fprintf(f, "%s\n", text), fclose(f);
    if (g_diag)
    {
        WCHAR *w = utf8_to_utf16(text, NULL);
        g_diag(w);
        free(w);
    }
}

static void set_report(int row, const char *name, int value, const char *desc, const char *rating)
{
    const char *texts[4] = { name, NULL, rating, desc };
    char number[16];
    snprintf(number, sizeof number, "%d", value);
    texts[1] = number;
    for (int k = 0; k < 4; k++)
    {
        if (!texts[k] || (k == 2 && row))
            continue;
        report *r = &g_report[k];
        r->strings = realloc(r->strings, (r->count + 1) * sizeof(char *));
        r->strings[r->count++] = strdup(texts[k]);
    }
}

static void clear_report(void)
{
    for (int k = 0; k < 4; k++)
    {
        for (intptr_t i = 0; i < g_report[k].count; i++)
            free(g_report[k].strings[i]);
        g_report[k].count = 0;
    }
}

EXPORT int GetDllVersion(void)
{
    return 0; /* the demo build */
}

EXPORT void SetBreakFlag(uint8_t *flag)
{
    g_break = flag;
}

EXPORT int DllInitialize(const WCHAR *tempDir, diag_cb wd, progress_cb sb)
{
    (void)tempDir;
    g_diag = wd;
    g_status = sb;
    return 0;
}

EXPORT void SetLogPath(const WCHAR *path)
{
    free(g_log);
    g_log = utf16_to_utf8(path);
}

EXPORT void UseExternStatusStrings(int flag)
{
    (void)flag;
}

/* The stand-in has no size limit of its own: not OR_OK, no reason. */
EXPORT int GetLicenseLimit(const WCHAR *file, uint8_t *reason)
{
    (void)file;
    reason[0] = reason[1] = 0;
    return 1;
}

EXPORT void GetSupportedExtensions(uint8_t *exts)
{
    WCHAR *w = utf8_to_utf16(EXTENSIONS, NULL);
    for (WCHAR *c = w; *c; c++)
        *c = *c == ';' ? ',' : *c;
    memcpy(exts, w, 2 * (strlen(EXTENSIONS) + 1));
    free(w);
}

EXPORT void PELNERIX_Shutdown(void)
{
    free(g_log);
    g_log = NULL;
}

/* name: the UTF-16 file name as ProtectionCrypt builds it, its last unit carries the licence version, then a 0 unit.
   The signature cannot be checked by a stand-in (it holds no key). Returns 0, -1000 on break, -3 for a file of another format. */
EXPORT int FileRecover(const uint8_t *name, const WCHAR *outPath, const uint8_t *signature, int isAnsi)
{
    (void)signature;
    size_t n = 0;
    while (name[2 * n] || name[2 * n + 1])
        n++;
    if (n < 2)
        return -2;
    WCHAR *w = calloc(n, sizeof(WCHAR));
    memcpy(w, name, 2 * (n - 1));
    char *path = utf16_to_utf8(w), *out = utf16_to_utf8(outPath), *err = NULL, *saved = NULL;
    free(w);
    clear_report();
    diag("Recovering %s into %s (licence code %d)", path, out, name[2 * (n - 1)]);
    db *d = db_load(path, &err);
    int r = -3;
    if (!d)
        diag("%s", err);
    else
    {
        r = db_save(d, out, isAnsi, "1", "", g_status, g_break, &saved);
        diag("%s", saved);
        int counts[7] = { 0 }, atts = 0;
        for (int i = 1; i < d->n; i++)
            counts[d->o[i].kind] += shown(d, i), atts += d->o[i].natt;
        const char *rating = d->skipped ? "2" : "3";
        if (d->sql)
        {
            set_report(0, "Tables", counts[K_TABLE], "Tables recovered", rating);
            set_report(1, "Rows", counts[K_ROW], "Rows recovered", rating);
        }
        else
        {
            set_report(0, "Mailboxes", counts[K_MAILBOX], "Mailboxes recovered", rating);
            set_report(1, "Folders", counts[K_FOLDER], "Folders recovered", rating);
            set_report(2, "Messages", counts[K_MESSAGE], "Messages recovered", rating);
            set_report(3, "Attachments", atts, "Attachments recovered", rating);
        }
        r = r >= 0 ? 0 : r == -1000 ? -1000 : -2;
        db_free(d);
    }
    free(path), free(out), free(err), free(saved);
    g_break = NULL; /* the flag is pinned for this call only */
    return r;
}

EXPORT int RecoveryResults(report **names, report **values, report **ratings, report **descs)
{
    *names = &g_report[0], *values = &g_report[1], *ratings = &g_report[2], *descs = &g_report[3];
    return g_report[0].count ? 0 : 1;
}
