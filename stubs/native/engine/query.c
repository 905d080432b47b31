/* Stand-in for the recovery engine: the C API UGClient calls (EngOpen/EngQuery/...), answering from the text database. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "engine.h"

#ifndef EXTENSIONS
#define EXTENSIONS "edb;stm"
#endif

static int type_of(const obj *o)
{
    static const int types[] = { T_ROOT, T_MAILBOX, T_FOLDER, T_MESSAGE, T_TABLE, T_SEARCH, T_ROW };
    return types[o->kind];
}

/* node <id> <parent> <type> <icon> <has items> <item count> <name> */
static void node_line(buf *b, db *d, int i)
{
    static const int icons[] = { 0, 1, 1, 13, 14, 15, 13 };
    obj *o = &d->o[i];
    int items = o->kind == K_FOLDER || o->kind == K_TABLE || o->kind == K_SEARCH;
    buf_fmt(b, "node\t%d\t%d\t%d\t%d\t%d\t%d", i + 1, o->parent + 1, type_of(o), icons[o->kind], items, count_children(d, i, 0));
    buf_field(b, o->name);
    buf_str(b, "\n");
}

int is_number_type(const char *type)
{
    static const char *const numeric[] = { "int", "bigint", "smallint", "tinyint", "bit", "decimal", "numeric", "float", "real", "money" };
    for (size_t k = 0; k < sizeof numeric / sizeof *numeric; k++)
        if (!strncasecmp(type, numeric[k], strlen(numeric[k])))
            return 1;
    return 0;
}

/* item <id> <parent> <type> <name> then <t|d|m|i> <column> <value> per column (text, digit, time, icon) */
static void item_line(buf *b, db *d, int i, int parent)
{
    obj *o = &d->o[i];
    buf_fmt(b, "item\t%d\t%d\t%d", i + 1, parent + 1, type_of(o));
    buf_field(b, o->name);
    if (o->kind == K_MESSAGE)
    {
        buf_str(b, "\ti\t\t13");   /* the columns as the engine lists them: icon, from, subject, date, size */
        buf_str(b, "\tt\tFrom"), buf_field(b, o->from);
        buf_str(b, "\tt\tSubject"), buf_field(b, o->name);
        buf_str(b, "\tm\tDate"), buf_field(b, o->date);
        buf_fmt(b, "\td\tSize\t%zu", o->rawlen);
    }
    else
    {
        obj *t = &d->o[o->parent];
        for (int k = 0; k < t->ncols; k++)
        {
            buf_str(b, is_number_type(t->cols[k].type) && o->vals[k] ? "\td" : "\tt");
            buf_field(b, t->cols[k].name);
            buf_field(b, o->vals[k] ? o->vals[k] : "NULL");
        }
    }
    buf_str(b, "\n");
}

static void row2(buf *b, const char *name, const char *value)
{
    buf_str(b, "row");
    buf_field(b, name);
    buf_field(b, value);
    buf_str(b, "\n");
}

static void view(buf *b, const char *kind, const char *caption, const char *value)
{
    buf_fmt(b, "view\t%s", kind);
    buf_field(b, caption);
    if (value)
        buf_field(b, value);
    buf_str(b, "\n");
}

static void rtf_of(buf *b, const char *text)
{
    buf_str(b, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 ");
    WCHAR *w = utf8_to_utf16(text, NULL);
    for (WCHAR *c = w; *c; c++)
    {
        if (*c == '\n')
            buf_str(b, "\\par\n");
        else if (*c == '\\' || *c == '{' || *c == '}')
            buf_fmt(b, "\\%c", *c);
        else if (*c >= 0x80)
            buf_fmt(b, "\\u%d?", (int16_t)*c);
        else if (*c != '\r')
            buf_fmt(b, "%c", *c);
    }
    free(w);
    buf_str(b, "}");
}

static int is_image(const char *name)
{
    const char *e = strrchr(name, '.');
    return e && (!strcasecmp(e, ".png") || !strcasecmp(e, ".jpg") || !strcasecmp(e, ".jpeg") || !strcasecmp(e, ".gif") || !strcasecmp(e, ".bmp"));
}

static void message_views(buf *b, db *d, int i, const char *tempdir)
{
    obj *o = &d->o[i];
    char n[32];
    buf_str(b, "view\ttable\tProperties\tProperty\tValue\n");
    row2(b, "Subject", o->name);
    row2(b, "From", o->from);
    row2(b, "MIME To", o->to);
    if (o->cc)
        row2(b, "MIME Cc", o->cc);
    if (o->date)
        row2(b, "ClientSubmitTime", o->date);
    snprintf(n, sizeof n, "%d", o->natt);
    row2(b, "Attachments", n);
    if (o->html)
        view(b, "html", "HTML", o->html);
    if (o->body)
    {
        view(b, "text", "Text", o->body);
        buf rtf = { 0 };
        rtf_of(&rtf, o->body);
        view(b, "rtf", "RTF", rtf.s);
        free(rtf.s);
    }
    for (int pass = 0; pass < 2 && o->natt; pass++)
    {
        view(b, pass ? "fileprop" : "attachments", "Attachments", NULL);
        for (int k = 0; k < o->natt; k++)
        {
            buf_str(b, "file");
            buf_field(b, o->att[k].name);
            buf_str(b, "\t");
            buf_base64(b, o->att[k].data, o->att[k].size);
            buf_str(b, "\n");
        }
    }
    for (int k = 0; k < o->natt; k++)
    {
        buf path = { 0 };
        buf_fmt(&path, "%s/%d_%s", tempdir, i + 1, o->att[k].name);
        FILE *f = is_image(o->att[k].name) ? fopen(path.s, "wb") : NULL;
        if (f)
        {
            fwrite(o->att[k].data, 1, o->att[k].size, f);
            fclose(f);
            view(b, "image", "Image", path.s);
            k = o->natt;
        }
        free(path.s);
    }
}

static void data_views(buf *b, db *d, int i, const char *tempdir)
{
    obj *o = &d->o[i];
    char n[32];
    if (o->kind == K_MESSAGE)
        message_views(b, d, i, tempdir);
    else if (o->kind == K_ROW)
    {
        obj *t = &d->o[o->parent];
        buf_str(b, "view\ttable\tRecord\tColumn\tValue\n");
        for (int k = 0; k < t->ncols; k++)
            row2(b, t->cols[k].name, o->vals[k] ? o->vals[k] : "NULL");
    }
    else if (o->kind == K_TABLE || o->kind == K_SEARCH)
    {
        obj *t = &d->o[table_of(d, i)];
        buf_str(b, "view\ttable\tColumns\tName\tType\tNull\tKey\tReferences\n");
        for (int k = 0; k < t->ncols; k++)
        {
            column *c = &t->cols[k];
            buf_str(b, "row"), buf_field(b, c->name), buf_field(b, c->type);
            buf_field(b, c->nullable ? "yes" : "no"), buf_field(b, c->key ? "yes" : "no"), buf_field(b, c->ref);
            buf_str(b, "\n");
        }
        buf script = { 0 };
        sql_script(&script, d, table_of(d, i), t->name);
        view(b, "text", "Script", script.s);
        free(script.s);
    }
    else
    {
        buf_str(b, "view\ttable\tProperties\tProperty\tValue\n");
        row2(b, "Name", o->name);
        snprintf(n, sizeof n, "%d", count_children(d, i, 1));
        row2(b, d->sql ? "Tables" : "Folders", n);
        snprintf(n, sizeof n, "%d", count_children(d, i, 0));
        row2(b, "Items", n);
    }
    if (o->raw)
    {
        buf_str(b, "view\thex\tHex\t");
        buf_base64(b, (const unsigned char *)o->raw, o->rawlen);
        buf_str(b, "\n");
    }
}

/* search and highlight: the parts of a message a field looks in */
enum { P_SUBJECT, P_FROM, P_TO, P_CC, P_BODY, P_ATTACH, P_COUNT };
static const char *const PARTS[] = { "subject", "from", "to", "cc", "body", "attach" };

static int word_in_part(obj *o, int part, const char *w, int whole, int opts)
{
    const char *texts[] = { o->name, o->from, o->to, o->cc, o->body, o->html };
    if (part == P_BODY)
        return (o->body && has_word(o->body, w, whole)) || (opts & OPT_EXTENDED && o->html && has_word(o->html, w, whole));
    if (part == P_ATTACH)
    {
        for (int k = 0; k < o->natt; k++)
            if (has_word(o->att[k].name, w, whole) || (opts & OPT_ATTACHMENTS && has_word((char *)o->att[k].data, w, whole)))
                return 1;
        return 0;
    }
    return texts[part] && has_word(texts[part], w, whole);
}

/* the parts a search field looks in, as a bit set; 0 for fields that are no word search */
static int parts_of(const char *field)
{
    if (!strcmp(field, "HaveWords") || !strcmp(field, "DoesntHaveWords"))
        return (1 << P_COUNT) - 1;
    return !strcmp(field, "Subject") ? 1 << P_SUBJECT : !strcmp(field, "From") ? 1 << P_FROM : !strcmp(field, "To") ? 1 << P_TO | 1 << P_CC : 0;
}

/* a word of the field's value found in the message: calls found(part, word) for each hit, returns 1 if every word is somewhere */
static int words_found(obj *o, const char *field, const char *value, int whole, int opts, buf *hits)
{
    int parts = parts_of(field), all = 1;
    char *copy = strdup(value);
    for (char *w = strtok(copy, " "); w; w = strtok(NULL, " "))
    {
        int any = 0;
        for (int p = 0; p < P_COUNT; p++)
            if (parts & (1 << p) && word_in_part(o, p, w, whole, opts))
            {
                any = 1;
                if (hits)
                    buf_fmt(hits, "words\t%s", PARTS[p]), buf_field(hits, w), buf_str(hits, "\n");
            }
        all &= any;
    }
    free(copy);
    return all;
}

static int matches(obj *o, char **f, int nf, int whole, int opts)
{
    for (int k = 0; k + 1 < nf; k += 2)
    {
        const char *field = f[k], *v = f[k + 1] ? f[k + 1] : "";
        char day[9] = "";
        for (const char *c = o->date ? o->date : ""; *c && strlen(day) < 8; c++)
            if (*c >= '0' && *c <= '9')
                strncat(day, c, 1);
        if (!*v)
            continue;
        if (!strcmp(field, "DoesntHaveWords"))
        {
            char *copy = strdup(v);
            int none = 1;
            for (char *w = strtok(copy, " "); w; w = strtok(NULL, " "))
                for (int p = 0; p < P_COUNT; p++)
                    none &= !word_in_part(o, p, w, whole, opts);
            free(copy);
            if (!none)
                return 0;
        }
        else if (parts_of(field) && !words_found(o, field, v, whole, opts, NULL))
            return 0;
        else if (!strcmp(field, "HasAttach") && strcmp(v, "0") && strcasecmp(v, "false") && !o->natt)
            return 0;
        else if ((!strcmp(field, "DateFrom") && strcmp(day, v) < 0) || (!strcmp(field, "DateTo") && strcmp(day, v) > 0))
            return 0;
    }
    return 1;
}

/* SQL search: value compare as numbers when both are numbers; LIKE with % and _ */
static int like(const char *s, const char *p)
{
    if (!*p)
        return !*s;
    if (*p == '%')
        return like(s, p + 1) || (*s && like(s + 1, p));
    return *s && (*p == '_' || strncasecmp(s, p, 1) == 0) && like(s + 1, p + 1);
}

static int compare(const char *v, const char *cond, const char *want)
{
    if (!want || !v)
        return (!strcmp(cond, "=") && !v && !want) || ((!strcmp(cond, "<>") || !strcmp(cond, "!=")) && (v || want) && (!v || !want));
    if (!strcasecmp(cond, "LIKE"))
        return like(v, want);
    char *e1, *e2;
    double a = strtod(v, &e1), c = strtod(want, &e2);
    int r = (*v && !*e1 && *want && !*e2) ? (a > c) - (a < c) : strcmp(v, want);
    return !strcmp(cond, "=") ? r == 0 : !strcmp(cond, "<>") || !strcmp(cond, "!=") ? r != 0 : !strcmp(cond, "<") ? r < 0
         : !strcmp(cond, ">") ? r > 0 : !strcmp(cond, "<=") ? r <= 0 : !strcmp(cond, ">=") ? r >= 0 : 0;
}

/* criteria: <group> <field id> <condition> <value> ...; groups are ORed, criteria of a group ANDed */
static int row_matches(obj *t, obj *r, char **c, int nc)
{
    for (int k = 0; k + 3 < nc;)
    {
        const char *group = c[k];
        int ok = 1;
        for (; k + 3 < nc && !strcmp(c[k], group); k += 4)
        {
            int col = atoi(c[k + 1]) - 1;
            ok &= col >= 0 && col < t->ncols && compare(r->vals[col], c[k + 2], c[k + 3]);
        }
        if (ok)
            return 1;
    }
    return nc < 4;
}

static void xml_text(buf *b, const char *tag, const char *v)
{
    buf_fmt(b, "<%s>", tag);
    for (; v && *v; v++)
        buf_str(b, *v == '<' ? "&lt;" : *v == '>' ? "&gt;" : *v == '&' ? "&amp;" : (char[]){ *v, 0 });
    buf_fmt(b, "</%s>", tag);
}

/* "Name <address>" items separated by , or ; as <tag><EmailAddress><Name/><Address/></EmailAddress>...</tag> */
static void xml_addresses(buf *b, const char *tag, const char *list)
{
    if (!list)
        return;
    char *copy = strdup(list), *save = NULL;
    buf_fmt(b, "<%s>", tag);
    for (char *a = strtok_r(copy, ",;", &save); a; a = strtok_r(NULL, ",;", &save))
    {
        while (*a == ' ')
            a++;
        char *lt = strchr(a, '<'), *gt = lt ? strchr(lt, '>') : NULL, *addr = a;
        if (gt)
            *gt = 0, *lt = 0, addr = lt + 1;
        for (char *e = a + strlen(a); e > a && e[-1] == ' ';)
            *--e = 0;
        buf_str(b, "<EmailAddress>"), xml_text(b, "Name", *a ? a : addr), xml_text(b, "Address", addr), buf_str(b, "</EmailAddress>");
    }
    buf_fmt(b, "</%s>", tag);
    free(copy);
}

/* the item XML the injector reads (001_eswrapper XmlItemParser): a message as an IPM.Note with its mailbox, path and attachments */
static void item_xml(buf *b, db *d, int i)
{
    obj *o = &d->o[i];
    int m, y, mo, dd, h = 0, mi = 0, s = 0;
    char *path = folder_path(d, o->parent, &m);
    buf_str(b, "<Item>");
    if (d->o[m].guid)
        xml_text(b, "MailboxGUID", d->o[m].guid);
    if (d->version)
        xml_text(b, "DBVersion", d->version);
    xml_text(b, "ItemPath", path);
    buf_str(b, "<ItemType>Note</ItemType><ItemClassType>IPM.Note</ItemClassType><CommonProps>");
    xml_text(b, "Subject", o->name);
    if (o->html || o->body)
        buf_str(b, "<Body>"), xml_text(b, o->html ? "HtmlBody" : "PlainBody", o->html ? o->html : o->body), buf_str(b, "</Body>");
    if (o->date && sscanf(o->date, "%d-%d-%d %d:%d:%d", &y, &mo, &dd, &h, &mi, &s) >= 3)
    {
        char when[32];
        snprintf(when, sizeof when, "%02d.%02d.%04d %02d:%02d:%02d", dd, mo, y, h, mi, s);
        xml_text(b, "DateTimeSent", when), xml_text(b, "DateTimeReceived", when);
    }
    if (o->natt)
        buf_str(b, "<Attachments>");
    for (int k = 0; k < o->natt; k++)
    {
        buf_str(b, "<Attachment>"), xml_text(b, "Name", o->att[k].name);
        buf_str(b, "<IsInline>0</IsInline><AttachmentType>File</AttachmentType><File><Data>");
        buf_base64(b, o->att[k].data, o->att[k].size);
        buf_str(b, "</Data></File></Attachment>");
    }
    buf_str(b, o->natt ? "</Attachments></CommonProps><Note>" : "</CommonProps><Note>");
    xml_addresses(b, "From", o->from), xml_addresses(b, "ToRecipients", o->to), xml_addresses(b, "CcRecipients", o->cc);
    buf_str(b, "</Note></Item>");
    free(path);
}

/* xml <id> <parent> <type> <xml>: a message's item XML, each of a folder's messages, a mailbox's GUID and version,
   or the root's list of mailbox ids and GUIDs */
static void xml_lines(buf *b, db *d, int i)
{
    buf x = { 0 };
    buf_add(&x, "", 0);
    if (d->o[i].kind == K_MESSAGE)
        item_xml(&x, d, i);
    else if (d->o[i].kind == K_FOLDER)
    {
        for (int k = 0, r; (r = item_at(d, i, k)) >= 0; k++)
            xml_lines(b, d, r);
        free(x.s);
        return;
    }
    else if (d->o[i].kind == K_MAILBOX)
    {
        buf_str(&x, "<Item>");
        if (d->o[i].guid)
            xml_text(&x, "MailboxGUID", d->o[i].guid);
        if (d->version)
            xml_text(&x, "DBVersion", d->version);
        buf_str(&x, "</Item>");
    }
    else if (d->o[i].kind == K_ROOT)
        for (int k = 1; k < d->n; k++)
            if (d->o[k].kind == K_MAILBOX && d->o[k].guid)
            {
                buf_fmt(&x, "<Mailbox><MailboxID>%X</MailboxID>", k + 1);
                xml_text(&x, "MailboxGUID", d->o[k].guid);
                buf_str(&x, "</Mailbox>");
            }
    buf_fmt(b, "xml\t%d\t%d\t%d", i + 1, d->o[i].parent + 1, type_of(&d->o[i]));
    buf_field(b, x.s);
    buf_str(b, "\n");
    free(x.s);
}

static int column_index(obj *t, const char *name)
{
    for (int k = 0; k < t->ncols; k++)
        if (!strcmp(t->cols[k].name, name))
            return k;
    return -1;
}

/* the keys XML of a table: fields, its primary key, and foreign keys both ways */
static void keys_xml(buf *b, db *d, int ti)
{
    obj *t = &d->o[ti];
    char id[16];
    buf_str(b, "<Search><Fields>");
    for (int k = 0; k < t->ncols; k++)
    {
        column *c = &t->cols[k];
        snprintf(id, sizeof id, "%d", k + 1);
        char type[64];
        snprintf(type, sizeof type, "%.*s", (int)strcspn(c->type, "("), c->type); /* the type's name, without its size */
        buf_str(b, "<Field>"), xml_text(b, "ID", id), xml_text(b, "Name", c->name), xml_text(b, "Type", type);
        xml_text(b, "Validation", is_number_type(c->type) ? "^-?[0-9]+(\\.[0-9]+)?$" : "No");
        buf_fmt(b, "<IsCalculated>0</IsCalculated><IsNull>%d</IsNull></Field>", c->nullable);
    }
    buf_str(b, "</Fields><Keys><Key><ID>1</ID>");
    xml_text(b, "Name", "PK");
    buf_str(b, "<Fields>");
    for (int k = 0; k < t->ncols; k++)
        if (t->cols[k].key)
            buf_fmt(b, "<ID>%d</ID>", k + 1);
    buf_str(b, "</Fields></Key></Keys><FKeys>");
    for (int i = 1; i < d->n; i++)
        for (int k = 0; d->o[i].kind == K_TABLE && k < d->o[i].ncols; k++)
        {
            column *c = &d->o[i].cols[k];
            char *dot = c->ref ? strchr(c->ref, '.') : NULL;
            if (!dot)
                continue;
            *dot = 0;
            int to = -1;
            for (int j = 1; j < d->n; j++)
                to = d->o[j].kind == K_TABLE && !strcmp(d->o[j].name, c->ref) ? j : to;
            *dot = '.';
            int rk = to >= 0 ? column_index(&d->o[to], dot + 1) : -1;
            if (rk < 0 || (i != ti && to != ti))
                continue;
            int other = i == ti ? to : i, src = i == ti ? k : rk, ref = i == ti ? rk : k;
            buf_str(b, "<FKey>"), xml_text(b, "Name", c->name);
            buf_fmt(b, "<TableId>%d</TableId><Fields><Field><SrcID>%d</SrcID>", other + 1, src + 1);
            xml_text(b, "RefName", d->o[other].cols[ref].name);
            buf_fmt(b, "<RefID>%d</RefID></Field></Fields></FKey>", ref + 1);
        }
    buf_str(b, "</FKeys></Search>");
}

/* BCP rows of a table or search node from row <start>, as many as fit in max bytes of UTF-16 */
static void bcp_rows(buf *b, db *d, int node, int start, size_t max)
{
    obj *t = &d->o[table_of(d, node)];
    buf text = { 0 };
    buf_add(&text, "", 0);
    size_t units = 0, need = 0;
    int k = start, r;
    for (; (r = item_at(d, node, k)) >= 0; k++)
    {
        buf row = { 0 };
        for (int c = 0; c < t->ncols; c++)
            buf_str(&row, c ? "\t*\t&\t^" : ""), buf_str(&row, d->o[r].vals[c] ? d->o[r].vals[c] : "\t^N^\t");
        buf_str(&row, "\t^\t&\t*");
        size_t n;
        free(utf8_to_utf16(row.s, &n));
        if ((units + n + 1) * 2 > max)
        {
            need = (n + 1) * 2;
            free(row.s);
            break;
        }
        buf_str(&text, row.s);
        units += n;
        free(row.s);
    }
    if (k == start && need)
        buf_fmt(b, "toosmall\t%zu\n", need);
    else
    {
        buf_fmt(b, "rows\t%d\t%d\t%d", k, k - start, item_at(d, node, k) >= 0);
        buf_field(b, text.s);
        buf_str(b, "\n");
    }
    free(text.s);
}

static void sql_search(buf *b, db *d, int table, char **c, int nc)
{
    int s = db_add(d, K_SEARCH, table, d->o[table].name);
    obj *so = &d->o[s];
    for (int i = 1; i < d->n; i++)
        if (d->o[i].kind == K_ROW && d->o[i].parent == table && shown(d, i) && row_matches(&d->o[table], &d->o[i], c, nc))
        {
            so->hits = realloc(so->hits, (so->nhits + 1) * sizeof(int));
            so->hits[so->nhits++] = i;
        }
    node_line(b, d, s);
}

static void answer(buf *b, db *d, char **a, int n)
{
    const char *cmd = a[0];
    obj *o = n > 1 && a[1] ? db_get(d, strtoull(a[1], NULL, 10)) : NULL;
    int i = o ? (int)(o - d->o) : -1;
    if (!strcmp(cmd, "extensions"))
        buf_str(b, "text\t" EXTENSIONS "\n");
    else if (!strcmp(cmd, "features"))
        buf_str(b, "features\t1\t1\t0\n");
    else if (!strcmp(cmd, "icons"))
        for (int k = 0; k <= 20; k++)
            buf_fmt(b, "icon\t%d\n", k);
    else if (!d)
        buf_str(b, "error\tNo database is open.\n");
    else if (!strcmp(cmd, "resume"))
        d->cancel = 0;
    else if (!strcmp(cmd, "root"))
        node_line(b, d, 0);
    else if (!o)
        return;
    else if (!strcmp(cmd, "sublayer"))
    {
        for (int k = 1; k < d->n; k++)
            if (d->o[k].parent == i && is_node(&d->o[k]) && d->o[k].kind != K_SEARCH)
                node_line(b, d, k);
    }
    else if (!strcmp(cmd, "subcount") || !strcmp(cmd, "itemcount"))
        buf_fmt(b, "count\t%d\n", count_children(d, i, !strcmp(cmd, "subcount")));
    else if (!strcmp(cmd, "items"))
        for (int k = 0, r; (r = item_at(d, i, k)) >= 0; k++)
            item_line(b, d, r, i);
    else if (!strcmp(cmd, "page") && n > 3)
    {
        int size = atoi(a[3]) > 0 ? atoi(a[3]) : 100, count = count_children(d, i, 0);
        int pages = count ? (count + size - 1) / size : 1, page = atoi(a[2]);
        page = page <= 0 || page > pages ? pages : page;
        int last = page * size < count ? page * size : count;
        buf_fmt(b, "page\t%d\t%d\t%d\t%d\n", page, page > 1, page < pages, last - (page - 1) * size);
        for (int k = (page - 1) * size; k < last; k++)
            item_line(b, d, item_at(d, i, k), i);
    }
    else if (!strcmp(cmd, "item"))
        item_line(b, d, i, o->parent);
    else if (!strcmp(cmd, "hierarchy"))
    {
        buf path = { 0 };
        int chain[256], nc = 0;
        for (int k = i; k > 0 && nc < 256; k = d->o[k].parent)
            chain[nc++] = k;
        buf_add(&path, "", 0);
        for (int k = nc - 1; k >= 0; k--)
            buf_str(&path, d->o[chain[k]].name), buf_str(&path, k ? "/" : "");
        buf_str(b, "path"), buf_field(b, path.s), buf_str(b, "\n");
        node_line(b, d, 0);
        for (int k = nc - 1; k >= 0; k--)
            node_line(b, d, chain[k]);
        free(path.s);
    }
    else if (!strcmp(cmd, "xml") && !d->sql)
        xml_lines(b, d, i);
    else if (!strcmp(cmd, "data"))
        data_views(b, d, i, n > 2 && a[2] && *a[2] ? a[2] : "/tmp");
    else if (!strcmp(cmd, "highlight") && n > 2 && o->kind == K_MESSAGE)
    {
        for (int k = 3; k + 1 < n; k += 2)
            if (a[k + 1] && strcmp(a[k], "DoesntHaveWords"))
                words_found(o, a[k], a[k + 1], atoi(a[2]), d->options, b);
    }
    else if (!strcmp(cmd, "script") && d->sql)
    {
        buf s = { 0 };
        sql_script(&s, d, table_of(d, i), d->o[table_of(d, i)].name);
        buf_str(b, "text"), buf_field(b, s.s), buf_str(b, "\n");
        free(s.s);
    }
    else if (!strcmp(cmd, "sqlsearch") && (o->kind == K_TABLE || o->kind == K_SEARCH))
        sql_search(b, d, table_of(d, i), a + 3, n - 3);
    else if (!strcmp(cmd, "rows") && n > 3 && (o->kind == K_TABLE || o->kind == K_SEARCH))
        bcp_rows(b, d, i, atoi(a[2]), strtoul(a[3], NULL, 10));
}

/* requests that do not start from an object id */
static int answer_free(buf *b, db *d, char **a, int n, progress_cb cb)
{
    if (!strcmp(a[0], "search") && d && n > 2)
    {
        int nscopes, *scopes = parse_ids(a[2] ? a[2] : "", &nscopes);
        for (int i = 0; i < d->n && !d->cancel; i++)
            if (d->o[i].kind == K_MESSAGE && shown(d, i) && (!nscopes || under_any(d, i, scopes, nscopes)) && matches(&d->o[i], a + 3, n - 3, atoi(a[1]), d->options))
                buf_fmt(b, "hit\t%d\t%d\n", i + 1, d->o[i].parent + 1);
        free(scopes);
        return 1;
    }
    if (!strcmp(a[0], "deleted") && d)
    {
        int count = 0;
        for (int i = 0; i < d->n; i++)
            count += d->o[i].deleted;
        buf_fmt(b, "count\t%d\t%d\n", count, d->sql);
        return 1;
    }
    if (!strcmp(a[0], "option") && d && n > 2 && (!strcmp(a[1], "show_deleted") || !strcmp(a[1], "search_deleted")))
    {
        /* show_deleted: none, only, both (the Options menu); search_deleted: true, false (the SQL recovery settings) */
        int on = a[2] && (!strcmp(a[2], "only") || !strcmp(a[2], "both") || !strcmp(a[2], "true"));
        d->options = (d->options & ~(OPT_DELETED | OPT_DELETED_ONLY)) | (on ? OPT_DELETED : 0) | (a[2] && !strcmp(a[2], "only") ? OPT_DELETED_ONLY : 0);
        return 1;
    }
    if (!strcmp(a[0], "option") && d && n > 2)
    {
        int bit = !strcmp(a[1], "search_in_attachments") ? OPT_ATTACHMENTS : !strcmp(a[1], "extended_search") ? OPT_EXTENDED : 0;
        d->options = a[2] && !strcmp(a[2], "true") ? d->options | bit : d->options & ~bit;
        return 1;
    }
    if (!strcmp(a[0], "param") && d && n > 1)
    {
        if (!strcmp(a[1], "Version") && d->version)
            buf_fmt(b, "text\tExchange Server %s\n", d->version);
        else if (!strcmp(a[1], "Version"))
            buf_str(b, d->sql ? "text\tSQL Server\n" : "text\tExchange Server\n");
        else if (!strncmp(a[1], "keys", 4) && db_get(d, strtoull(a[1] + 4, NULL, 10)) && d->o[atoi(a[1] + 4) - 1].kind == K_TABLE)
        {
            buf x = { 0 };
            keys_xml(&x, d, atoi(a[1] + 4) - 1);
            buf_str(b, "text"), buf_field(b, x.s), buf_str(b, "\n");
            free(x.s);
        }
        return 1;
    }
    if (!strcmp(a[0], "save") && d && n > 4)
    {
        char *out = NULL;
        if (cb)
            progress_utf16(cb, "Saving", 0);
        int r = db_save(d, a[1], atoi(a[2]), a[3], a[4], cb, NULL, &out);
        buf_str(b, r >= 0 ? "saved" : r == -1000 ? "cancelled" : "error");
        buf_field(b, out);
        buf_fmt(b, "\t%d\n", r);
        free(out);
        return 1;
    }
    return 0;
}

/* A request is TAB-separated fields with \t \n \r \\ escaped; a field "\N" stands for null. */
static char **split(char *s, int *n)
{
    char **a = malloc((strlen(s) + 2) * sizeof(char *));
    *n = 0;
    for (char *f = s; f; (*n)++)
    {
        char *e = strchr(f, '\t');
        if (e)
            *e = 0;
        a[*n] = strcmp(f, "\\N") ? f : NULL;
        char *w = f;
        for (char *r = f; a[*n] && *r; r++)
            *w++ = *r == '\\' && r[1] ? (++r, *r == 't' ? '\t' : *r == 'n' ? '\n' : *r == 'r' ? '\r' : *r) : *r;
        if (a[*n])
            *w = 0;
        f = e ? e + 1 : NULL;
    }
    return a;
}

EXPORT void *EngOpen(const WCHAR *path, WCHAR **error)
{
    char *p = utf16_to_utf8(path), *err = NULL;
    db *d = db_load(p, &err);
    free(p);
    *error = err ? utf8_to_utf16(err, NULL) : NULL;
    free(err);
    return d;
}

EXPORT WCHAR *EngQuery(void *h, const WCHAR *request, progress_cb cb)
{
    char *r = utf16_to_utf8(request);
    int n;
    char **a = split(r, &n);
    buf b = { 0 };
    buf_add(&b, "", 0);
    if (!answer_free(&b, h, a, n, cb))
        answer(&b, h, a, n);
    WCHAR *w = utf8_to_utf16(b.s, NULL);
    free(b.s), free(a), free(r);
    return w;
}

EXPORT void EngCancel(void *h)
{
    if (h)
        ((db *)h)->cancel = 1;
}

EXPORT void EngClose(void *h)
{
    db_free(h);
}

EXPORT void EngFree(void *p)
{
    free(p);
}
