/* Stand-in for the recovery engine (recovery.dll & co): shared types of the text-database engine. */
#ifndef ENGINE_H
#define ENGINE_H

#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t WCHAR;

/* A growing UTF-8 text. */
typedef struct
{
    char *s;
    size_t len, cap;
} buf;

void buf_add(buf *b, const char *s, size_t n);
void buf_str(buf *b, const char *s);
void buf_fmt(buf *b, const char *fmt, ...);
void buf_field(buf *b, const char *s); /* "\t" + s with \t \n \r \\ escaped */
void buf_base64(buf *b, const unsigned char *p, size_t n);
size_t base64_decode(const char *s, unsigned char *out);
char *utf16_to_utf8(const WCHAR *w);
WCHAR *utf8_to_utf16(const char *s, size_t *units);
char *read_file(const char *path, size_t *size);
char *stristr(const char *hay, const char *needle);
int has_word(const char *text, const char *word, int whole);

enum kind { K_ROOT, K_MAILBOX, K_FOLDER, K_MESSAGE, K_TABLE, K_SEARCH, K_ROW };

/* Object types handed to the UI (ObjId.Type / NodeInfo.Type). */
#define T_ROOT 0
#define T_MAILBOX 1
#define T_FOLDER 2
#define T_MESSAGE 16
#define T_TABLE 0x101
#define T_SEARCH 0x108
#define T_ROW 0x201

enum { OPT_ATTACHMENTS = 1, OPT_EXTENDED = 2 };   /* search in attachments' content; extended search: HTML bodies too */
enum { OPT_DELETED = 4, OPT_DELETED_ONLY = 8 };   /* deleted messages and rows are listed; the live ones are not */

typedef struct
{
    char *name;
    unsigned char *data;
    size_t size;
} attach;

typedef struct
{
    char *name, *type, *ref;
    int nullable, key;
} column;

typedef struct
{
    int kind, parent;
    char *name;                     /* node name, message subject */
    char *from, *to, *cc, *date, *body, *html;
    char *guid;                     /* mailbox GUID */
    attach *att;
    int natt;
    column *cols;                   /* table */
    int ncols;
    char **vals;                    /* row values, NULL = SQL NULL */
    int *hits, nhits;               /* search node: row ids */
    int deleted;                    /* a deleted message ("deleted:" line) or row ("deleted-row:") */
    const char *raw;                /* the record in the file, for the hex view */
    size_t rawlen;
} obj;

typedef struct
{
    char *path;
    char *text;                     /* the file */
    obj *o;                         /* o[0] is the root; object id = index + 1 */
    int n, cap;
    int sql;                        /* 1: SQL database, 0: mail */
    char *version;                  /* mail: the Exchange version of the database */
    int skipped;                    /* lines the parser did not understand */
    int options;                    /* OPT_* set by "option" requests (the init parameters of the open) */
    volatile int cancel;
} db;

typedef void (*progress_cb)(const WCHAR *action, int percent);
void progress_utf16(progress_cb cb, const char *action, int percent);
int is_number_type(const char *type);   /* query.c: int, decimal, money … */

db *db_load(const char *path, char **error);
void db_free(db *d);
obj *db_get(db *d, uint64_t id);
int db_add(db *d, int kind, int parent, const char *name);
int is_node(const obj *o);
int is_under(db *d, int i, int node);
char *folder_path(db *d, int folder, int *mailbox); /* "Inbox/Projects" below the mailbox ("" for it); malloc'd */
int shown(db *d, int i);            /* a node, or an item that the open's options show */
int count_children(db *d, int id, int nodes);
int item_at(db *d, int node, int k); /* id of the k-th item of a node, 0 past the end */
int table_of(db *d, int node);

/* save.c: writes the checked objects; returns the count, -1000 when cancelled, -1 on error (*out holds the message) */
int *parse_ids(const char *list, int *n);          /* "3,7" -> object indexes */
int under_any(db *d, int i, const int *l, int n);  /* i is (under) one of them, or a hit of a search among them */
int db_save(db *d, const char *out, int ansi, const char *items, const char *excludes, progress_cb cb, volatile uint8_t *brk, char **outpath);
void sql_script(buf *b, db *d, int table, const char *name);

#endif
