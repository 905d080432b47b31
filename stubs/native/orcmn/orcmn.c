/* Stand-in for orcmn.dll (About's Diagnostics): Initialize and ORdiag write a report of this system, zipped or as text. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/statvfs.h>
#include <sys/utsname.h>

#define EXPORT __attribute__((visibility("default")))

static int product_code = -1;

EXPORT int Initialize(int product)
{
    product_code = product;
    return 0;
}

/* Appends the lines of a /proc file that start with one of the given keys. */
static void add_proc_lines(FILE *out, const char *path, const char *const *keys)
{
    char line[512];
    FILE *f = fopen(path, "r");
    if (!f)
        return;
    while (fgets(line, sizeof line, f))
        for (const char *const *k = keys; *k; k++)
            if (strncmp(line, *k, strlen(*k)) == 0) {
                fputs(line, out);
                break;
            }
    fclose(f);
}

static char *build_report(const char *prname, const char *gui, int build, size_t *size)
{
    static const char *const cpu_keys[] = { "model name", NULL };
    static const char *const mem_keys[] = { "MemTotal", "MemAvailable", "SwapTotal", NULL };
    char *text = NULL;
    FILE *out = open_memstream(&text, size);
    struct utsname un;
    struct statvfs fs;
    time_t now = time(NULL);

    fprintf(out, "Diagnostics report\n");
    fprintf(out, "Date: %s", ctime(&now));
    fprintf(out, "Product code: %d\nProduct: %s\nInterface: %s\nBuild: %d\n",
            product_code, prname ? prname : "", gui ? gui : "", build);
    if (uname(&un) == 0)
        fprintf(out, "System: %s %s %s %s\nComputer: %s\n", un.sysname, un.release, un.version, un.machine, un.nodename);
    fprintf(out, "Processors: %ld\n", sysconf(_SC_NPROCESSORS_ONLN));
    add_proc_lines(out, "/proc/cpuinfo", cpu_keys);
    add_proc_lines(out, "/proc/meminfo", mem_keys);
    if (statvfs("/", &fs) == 0)
        fprintf(out, "Disk /: %llu MB free of %llu MB\n",
                (unsigned long long)fs.f_bavail * fs.f_frsize >> 20, (unsigned long long)fs.f_blocks * fs.f_frsize >> 20);
    fclose(out);
    return text;
}

static uint32_t crc32(const unsigned char *data, size_t size)
{
    uint32_t crc = 0xFFFFFFFFu;
    for (size_t i = 0; i < size; i++) {
        crc ^= data[i];
        for (int b = 0; b < 8; b++)
            crc = (crc >> 1) ^ (0xEDB88320u & -(crc & 1));
    }
    return ~crc;
}

static void put16(FILE *f, unsigned v) { fputc(v & 0xFF, f); fputc((v >> 8) & 0xFF, f); }
static void put32(FILE *f, uint32_t v) { put16(f, v & 0xFFFF); put16(f, v >> 16); }

/* Writes a zip archive holding one stored (uncompressed) entry. */
static void write_zip(FILE *f, const char *name, const char *data, size_t size)
{
    uint32_t crc = crc32((const unsigned char *)data, size);
    size_t name_len = strlen(name);
    time_t now = time(NULL);
    struct tm *t = localtime(&now);
    unsigned dos_time = (t->tm_hour << 11) | (t->tm_min << 5) | (t->tm_sec / 2);
    unsigned dos_date = ((t->tm_year - 80) << 9) | ((t->tm_mon + 1) << 5) | t->tm_mday;
    long central;

    put32(f, 0x04034b50); put16(f, 20); put16(f, 0); put16(f, 0); put16(f, dos_time); put16(f, dos_date);
    put32(f, crc); put32(f, size); put32(f, size); put16(f, name_len); put16(f, 0);
    fwrite(name, 1, name_len, f);
    fwrite(data, 1, size, f);

    central = ftell(f);
    put32(f, 0x02014b50); put16(f, 20); put16(f, 20); put16(f, 0); put16(f, 0); put16(f, dos_time); put16(f, dos_date);
    put32(f, crc); put32(f, size); put32(f, size); put16(f, name_len); put16(f, 0); put16(f, 0);
    put16(f, 0); put16(f, 0); put32(f, 0); put32(f, 0);
    fwrite(name, 1, name_len, f);

    put32(f, 0x06054b50); put16(f, 0); put16(f, 0); put16(f, 1); put16(f, 1);
    put32(f, 46 + name_len); put32(f, central); put16(f, 0);
}

EXPORT int ORdiag(const char *file, int needzip, const char *prname, const char *gui, int build)
{
    size_t size = 0;
    char *report;
    FILE *f;

    if (!file || !(f = fopen(file, "wb")))
        return -1;
    report = build_report(prname, gui, build, &size);
    if (needzip)
        write_zip(f, "ordiag.txt", report, size);
    else
        fwrite(report, 1, size, f);
    free(report);
    return fclose(f) == 0 ? 0 : -1;
}
