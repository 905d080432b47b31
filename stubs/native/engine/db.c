/* Stand-in for the recovery engine: reads the text database format of README.md into objects. */
#include <stdlib.h>
#include <string.h>
#include "engine.h"

int db_add(db *d, int kind, int parent, const char *name)
{
    if (d->n == d->cap)
    {
        d->cap = d->cap ? d->cap * 2 : 64;
        d->o = realloc(d->o, d->cap * sizeof(obj));
    }
    obj *o = &d->o[d->n];
    memset(o, 0, sizeof *o);
    o->kind = kind;
    o->parent = parent;
    o->name = strdup(name ? name : "");
    return d->n++;
}

obj *db_get(db *d, uint64_t id)
{
    return d && id >= 1 && id <= (uint64_t)d->n ? &d->o[id - 1] : NULL;
}

int is_node(const obj *o)
{
    return o->kind != K_MESSAGE && o->kind != K_ROW;
}

int shown(db *d, int i)
{
    const obj *o = &d->o[i];
    return is_node(o) || (o->deleted ? (d->options & OPT_DELETED) != 0 : !(d->options & OPT_DELETED_ONLY));
}

char *folder_path(db *d, int folder, int *mailbox)
{
    buf path = { 0 };
    buf_add(&path, "", 0);
    for (; d->o[folder].kind != K_MAILBOX; folder = d->o[folder].parent)
    {
        char *tail = strdup(path.s);
        path.len = 0;
        buf_fmt(&path, "%s%s%s", d->o[folder].name, *tail ? "/" : "", tail);
        free(tail);
    }
    *mailbox = folder;
    return path.s;
}

int is_under(db *d, int i, int node)
{
    for (; i >= 0; i = d->o[i].parent)
        if (i == node)
            return 1;
    return 0;
}

/* search nodes are reached by their id only: they are no child of their table */
int count_children(db *d, int id, int nodes)
{
    if (!nodes && d->o[id].kind == K_SEARCH)
        return d->o[id].nhits;
    int n = 0;
    for (int i = 1; i < d->n; i++)
        n += d->o[i].parent == id && is_node(&d->o[i]) == nodes && d->o[i].kind != K_SEARCH && shown(d, i);
    return n;
}

int item_at(db *d, int node, int k)
{
    if (d->o[node].kind == K_SEARCH)
        return k < d->o[node].nhits ? d->o[node].hits[k] : -1;
    for (int i = 1; i < d->n; i++)
        if (d->o[i].parent == node && !is_node(&d->o[i]) && shown(d, i) && k-- == 0)
            return i;
    return -1;
}

int table_of(db *d, int node)
{
    return d->o[node].kind == K_SEARCH ? d->o[node].parent : node;
}

static int child_named(db *d, int parent, const char *name, size_t n)
{
    for (int i = 1; i < d->n; i++)
        if (d->o[i].parent == parent && d->o[i].kind == K_FOLDER && strlen(d->o[i].name) == n && !strncmp(d->o[i].name, name, n))
            return i;
    return -1;
}

/* "A/B/C" under the mailbox; missing folders on the way are made. */
static int add_folder(db *d, int mailbox, const char *path)
{
    int cur = mailbox;
    while (*path)
    {
        const char *e = strchr(path, '/');
        size_t n = e ? (size_t)(e - path) : strlen(path);
        int f = child_named(d, cur, path, n);
        if (f < 0)
        {
            char *name = strndup(path, n);
            f = db_add(d, K_FOLDER, cur, name);
            free(name);
        }
        cur = f;
        path += n + (e != NULL);
    }
    return cur;
}

/* The block after a "body:"-like line: lines up to a lone ".", a leading ".." stands for "." */
static char *read_block(char **pp, size_t *len)
{
    buf b = { 0 };
    buf_add(&b, "", 0);
    char *p = *pp;
    while (*p)
    {
        char *e = strchr(p, '\n');
        size_t n = e ? (size_t)(e - p) : strlen(p);
        char *next = e ? e + 1 : p + n;
        if (n && p[n - 1] == '\r')
            n--;
        if (n == 1 && p[0] == '.')
        {
            p = next;
            break;
        }
        if (b.len)
            buf_add(&b, "\n", 1);
        int dot = n >= 2 && p[0] == '.' && p[1] == '.';
        buf_add(&b, p + dot, n - dot);
        p = next;
    }
    *pp = p;
    if (len)
        *len = b.len;
    return b.s;
}

static void add_column(obj *t, char *spec)
{
    t->cols = realloc(t->cols, (t->ncols + 1) * sizeof(column));
    column *c = &t->cols[t->ncols++];
    memset(c, 0, sizeof *c);
    for (char *w = strtok(spec, " "); w; w = strtok(NULL, " "))
    {
        if (!c->name)
            c->name = strdup(w);
        else if (!c->type)
            c->type = strdup(w);
        else if (!strcmp(w, "null"))
            c->nullable = 1;
        else if (!strcmp(w, "key"))
            c->key = 1;
        else if (!strncmp(w, "ref=", 4))
            c->ref = strdup(w + 4);
    }
    if (!c->type)
        c->type = strdup("nvarchar(max)");
}

/* row values: TAB-separated, \N is NULL, \t \n \\ escapes */
static void add_row(db *d, int table, const char *line)
{
    int r = db_add(d, K_ROW, table, NULL);
    obj *t = &d->o[table], *o = &d->o[r];
    o->vals = calloc(t->ncols ? t->ncols : 1, sizeof(char *));
    for (int k = 0; k < t->ncols; k++)
    {
        buf b = { 0 };
        buf_add(&b, "", 0);
        int null = line[0] == '\\' && line[1] == 'N' && (line[2] == '\t' || !line[2]);
        for (line += 2 * null; *line && *line != '\t'; line++)
        {
            int esc = *line == '\\' && line[1];
            line += esc;
            buf_add(&b, esc && *line == 't' ? "\t" : esc && *line == 'n' ? "\n" : line, 1);
        }
        o->vals[k] = null ? (free(b.s), NULL) : b.s;
        if (*line == '\t')
            line++;
    }
    free(o->name);
    o->name = strdup(o->vals[0] ? o->vals[0] : "NULL");
}

db *db_load(const char *path, char **error)
{
    size_t size;
    char *text = read_file(path, &size);
    if (!text || strlen(text) != size)
    {
        free(text);
        *error = strdup(text ? "The file is not a database of a supported format." : "The file cannot be read.");
        return NULL;
    }
    int sql = !strncmp(text, "#standin-sql", 12);
    if (!sql && strncmp(text, "#standin-mail", 13))
    {
        free(text);
        *error = strdup("The file is not a database of a supported format.");
        return NULL;
    }
    db *d = calloc(1, sizeof *d);
    d->text = text;
    d->path = strdup(path);
    d->sql = sql;
    const char *base = strrchr(path, '/');
    db_add(d, K_ROOT, -1, base ? base + 1 : path);
    int mailbox = -1, folder = -1, msg = -1, table = -1;
    char *p = strchr(text, '\n');
    while (p && *++p)
    {
        char *line = p, *e = strchr(p, '\n');
        size_t n = e ? (size_t)(e - p) : strlen(p);
        p = e ? e : p + n - 1;
        char *l = strndup(line, n && line[n - 1] == '\r' ? n - 1 : n);
        char *colon = strchr(l, ':');
        char *v = colon ? colon + 1 + (colon[1] == ' ') : NULL;
        if (colon)
            *colon = 0;
        char **field = NULL;
        if (!*l || *l == '#')
        {
        }
        else if (!v)
            d->skipped++;
        else if (!sql && !strcmp(l, "mailbox"))
        {
            mailbox = folder = db_add(d, K_MAILBOX, 0, v);
            msg = -1;
        }
        else if (!sql && !strcmp(l, "guid") && mailbox >= 0)
        {
            free(d->o[mailbox].guid);
            d->o[mailbox].guid = strdup(v);
        }
        else if (!sql && !strcmp(l, "version"))
        {
            free(d->version);
            d->version = strdup(v);
        }
        else if (!sql && !strcmp(l, "folder") && mailbox >= 0)
        {
            folder = add_folder(d, mailbox, v);
            msg = -1;
        }
        else if (!sql && !strcmp(l, "message") && folder >= 0)
        {
            msg = db_add(d, K_MESSAGE, folder, NULL);
            d->o[msg].raw = line;
        }
        else if (msg >= 0 && !strcmp(l, "deleted"))
            d->o[msg].deleted = 1;
        else if (msg >= 0 && (field = !strcmp(l, "subject") ? &d->o[msg].name : !strcmp(l, "from") ? &d->o[msg].from
                                   : !strcmp(l, "to") ? &d->o[msg].to : !strcmp(l, "cc") ? &d->o[msg].cc
                                   : !strcmp(l, "date") ? &d->o[msg].date : NULL))
        {
            free(*field);
            *field = strdup(v);
        }
        else if (msg >= 0 && (!strcmp(l, "body") || !strcmp(l, "html")))
        {
            char **f = !strcmp(l, "body") ? &d->o[msg].body : &d->o[msg].html;
            p++;
            free(*f);
            *f = read_block(&p, NULL);
            p--;
        }
        else if (msg >= 0 && (!strcmp(l, "attachment") || !strcmp(l, "attachment64")))
        {
            obj *o = &d->o[msg];
            o->att = realloc(o->att, (o->natt + 1) * sizeof(attach));
            attach *a = &o->att[o->natt++];
            a->name = strdup(v);
            p++;
            a->data = (unsigned char *)read_block(&p, &a->size);
            p--;
            if (!strcmp(l, "attachment64"))
                a->size = base64_decode((char *)a->data, a->data), a->data[a->size] = 0;
        }
        else if (sql && !strcmp(l, "database"))
        {
            free(d->o[0].name);
            d->o[0].name = strdup(v);
        }
        else if (sql && !strcmp(l, "table"))
            table = db_add(d, K_TABLE, 0, v);
        else if (sql && !strcmp(l, "column") && table >= 0)
            add_column(&d->o[table], v);
        else if (sql && (!strcmp(l, "row") || !strcmp(l, "deleted-row")) && table >= 0)
        {
            add_row(d, table, v);
            d->o[d->n - 1].deleted = l[0] == 'd';
            d->o[d->n - 1].raw = line;
            d->o[d->n - 1].rawlen = n;
        }
        else
            d->skipped++;
        if (msg >= 0)
            d->o[msg].rawlen = (size_t)(p + 1 - d->o[msg].raw);
        free(l);
    }
    return d;
}

void db_free(db *d)
{
    if (!d)
        return;
    for (int i = 0; i < d->n; i++)
    {
        obj *o = &d->o[i];
        free(o->name), free(o->from), free(o->to), free(o->cc), free(o->date), free(o->body), free(o->html), free(o->hits), free(o->guid);
        for (int k = 0; k < o->natt; k++)
            free(o->att[k].name), free(o->att[k].data);
        for (int k = 0; k < o->ncols; k++)
            free(o->cols[k].name), free(o->cols[k].type), free(o->cols[k].ref);
        if (o->vals)
            for (int k = 0; k < d->o[o->parent].ncols; k++)
                free(o->vals[k]);
        free(o->att), free(o->cols), free(o->vals);
    }
    free(d->o), free(d->text), free(d->path), free(d->version), free(d);
}
