/* Stand-in for the recovery engine: saves the checked objects as a mail database of the text format ("PST") or as SQL scripts. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "engine.h"

int *parse_ids(const char *list, int *n)
{
    int *r = malloc((strlen(list) / 2 + 2) * sizeof(int));
    *n = 0;
    for (const char *s = list; s && *s; s = strchr(s, ','), s = s ? s + 1 : NULL)
        r[(*n)++] = atoi(s) - 1;
    return r;
}

int under_any(db *d, int i, const int *l, int n)
{
    for (int k = 0; k < n; k++)
    {
        if (l[k] < 0 || l[k] >= d->n)
            continue;
        obj *o = &d->o[l[k]];
        if (is_under(d, i, l[k]))
            return 1;
        for (int h = 0; o->kind == K_SEARCH && h < o->nhits; h++)
            if (o->hits[h] == i)
                return 1;
    }
    return 0;
}

static void block(buf *b, const char *key, const char *text)
{
    buf_fmt(b, "%s:\n", key);
    for (const char *l = text; l && *l;)
    {
        const char *e = strchr(l, '\n');
        size_t n = e ? (size_t)(e - l) : strlen(l);
        if (*l == '.')
            buf_str(b, ".");
        buf_add(b, l, n);
        buf_str(b, "\n");
        l += n + (e != NULL);
    }
    buf_str(b, ".\n");
}

static void header(buf *b, const char *key, const char *v)
{
    if (v)
        buf_fmt(b, "%s: ", key), buf_str(b, v), buf_str(b, "\n");
}

static void write_message(buf *b, obj *o)
{
    buf_str(b, "message:\n");
    header(b, "subject", o->name), header(b, "from", o->from), header(b, "to", o->to);
    header(b, "cc", o->cc), header(b, "date", o->date);
    if (o->body)
        block(b, "body", o->body);
    if (o->html)
        block(b, "html", o->html);
    for (int k = 0; k < o->natt; k++)
    {
        buf data = { 0 };
        buf_add(&data, "", 0);
        buf_base64(&data, o->att[k].data, o->att[k].size);
        buf_fmt(b, "attachment64: %s\n", o->att[k].name);
        for (size_t p = 0; p < data.len; p += 76)
            buf_add(b, data.s + p, data.len - p < 76 ? data.len - p : 76), buf_str(b, "\n");
        buf_str(b, ".\n");
        free(data.s);
    }
}

static void sql_value(buf *b, const char *v, const column *c)
{
    if (!v || is_number_type(c->type))
    {
        buf_str(b, v ? v : "NULL");
        return;
    }
    buf_str(b, "N'");
    for (; *v; v++)
        buf_str(b, *v == '\'' ? "''" : (char[]){ *v, 0 });
    buf_str(b, "'");
}

void sql_script(buf *b, db *d, int table, const char *name)
{
    obj *t = &d->o[table];
    int keys = 0;
    buf_fmt(b, "CREATE TABLE [dbo].[%s](\r\n", name);
    for (int k = 0; k < t->ncols; k++)
    {
        keys += t->cols[k].key;
        buf_fmt(b, "\t[%s] %s %s", t->cols[k].name, t->cols[k].type, t->cols[k].nullable ? "NULL" : "NOT NULL");
        buf_str(b, k + 1 < t->ncols ? ",\r\n" : "");
    }
    if (keys)
    {
        buf_fmt(b, ",\r\n\tCONSTRAINT [PK_%s] PRIMARY KEY (", name);
        for (int k = 0, first = 1; k < t->ncols; k++)
            if (t->cols[k].key)
                buf_fmt(b, "%s[%s]", first ? "" : ", ", t->cols[k].name), first = 0;
        buf_str(b, ")");
    }
    buf_str(b, "\r\n)\r\nGO\r\n");
}

static char *out_path(db *d, const char *out)
{
    struct stat st;
    if (stat(out, &st) != 0 || !S_ISDIR(st.st_mode))
        return strdup(out);
    const char *base = strrchr(d->path, '/');
    buf p = { 0 };
    buf_fmt(&p, "%s/%s", out, base ? base + 1 : d->path);
    char *dot = strrchr(p.s + strlen(out) + 1, '.');
    if (dot)
        p.len = (size_t)(dot - p.s);
    p.s[p.len] = 0;
    buf_str(&p, d->sql ? ".sql" : ".pst");
    return p.s;
}

int db_save(db *d, const char *out, int ansi, const char *items, const char *excludes, progress_cb cb, volatile uint8_t *brk, char **outpath)
{
    int ninc, nexc, total = 0, done = 0, mailbox = -1, folder = -1;
    int *inc = parse_ids(items, &ninc), *exc = parse_ids(excludes, &nexc);
    char *want = calloc(d->n, 1);
    for (int i = 0; i < d->n; i++)
        total += want[i] = !is_node(&d->o[i]) && shown(d, i) && under_any(d, i, inc, ninc) && !under_any(d, i, exc, nexc);
    buf b = { 0 };
    buf_fmt(&b, d->sql ? "-- saved by the stand-in engine from %s\r\n" : "#standin-mail\n# saved by the stand-in engine from %s\n", d->path);
    for (int t = 0; t < d->n && d->sql; t++)
    {
        int any = d->o[t].kind == K_TABLE && under_any(d, t, inc, ninc);
        for (int i = 0; i < d->n && d->o[t].kind == K_TABLE; i++)
            any |= want[i] && d->o[i].parent == t;
        if (!any)
            continue;
        sql_script(&b, d, t, d->o[t].name);
        for (int i = 0; i < d->n; i++)
        {
            if (!want[i] || d->o[i].parent != t)
                continue;
            buf_fmt(&b, "INSERT INTO [dbo].[%s] (", d->o[t].name);
            for (int k = 0; k < d->o[t].ncols; k++)
                buf_fmt(&b, "%s[%s]", k ? ", " : "", d->o[t].cols[k].name);
            buf_str(&b, ") VALUES (");
            for (int k = 0; k < d->o[t].ncols; k++)
                buf_str(&b, k ? ", " : ""), sql_value(&b, d->o[i].vals[k], &d->o[t].cols[k]);
            buf_str(&b, ")\r\n");
            done++;
        }
        buf_str(&b, "GO\r\n");
    }
    for (int i = 0; i < d->n && !d->sql; i++)
    {
        if (d->cancel || (brk && *brk))
            break;
        if (!want[i])
            continue;
        int f = d->o[i].parent, m;
        char *path = folder_path(d, f, &m);
        if (m != mailbox)
            buf_str(&b, "mailbox: "), buf_str(&b, d->o[m].name), buf_str(&b, "\n"), mailbox = m, folder = -1;
        if (f != folder && f != m)
            buf_fmt(&b, "folder: "), buf_str(&b, path), buf_str(&b, "\n");
        free(path);
        folder = f;
        write_message(&b, &d->o[i]);
        if (cb)
            progress_utf16(cb, d->o[i].name, ++done * 100 / total);
    }
    free(inc), free(exc), free(want);
    if (d->cancel || (brk && *brk))
    {
        free(b.s);
        *outpath = strdup("Saving is cancelled.");
        return -1000;
    }
    for (size_t k = 0; ansi && k < b.len; k++)
        if ((unsigned char)b.s[k] >= 0x80)
        {
            size_t n = 1;
            while (k + n < b.len && ((unsigned char)b.s[k + n] & 0xC0) == 0x80)
                n++;
            b.s[k] = '?';
            memmove(b.s + k + 1, b.s + k + n, b.len - k - n + 1);
            b.len -= n - 1;
        }
    *outpath = out ? out_path(d, out) : NULL;
    FILE *f = *outpath ? fopen(*outpath, "wb") : NULL;
    if (!f || fwrite(b.s, 1, b.len, f) != b.len)
    {
        if (f)
            fclose(f);
        free(*outpath);
        buf e = { 0 };
        buf_fmt(&e, "Cannot write %s", out ? out : "without an output path");
        *outpath = e.s;
        free(b.s);
        return -1;
    }
    fclose(f);
    free(b.s);
    return d->sql ? done : total;
}
