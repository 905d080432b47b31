/* Stand-in for shell32/shlwapi/wintrust: file names and sizes as the shell words them, blank icons as Mono's GDI+ images, nothing signed. */
#include <ctype.h>
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "win32stub.h"

#define SHGFI_SMALLICON 0x1
#define SHGFI_USEFILEATTRIBUTES 0x10
#define SHGFI_ICON 0x100
#define SHGFI_DISPLAYNAME 0x200
#define SHGFI_TYPENAME 0x400
#define FILE_ATTRIBUTE_DIRECTORY 0x10

typedef struct
{
    HICON hIcon;
    int iIcon;
    DWORD dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFOA;

/* Under Mono an HICON is a libgdiplus image; this one is blank (transparent). */
static HICON blank_icon(int size)
{
    static void *gdip;
    int (*from_scan0)(int, int, int, int, void *, void **);
    int (*to_hicon)(void *, HICON *);
    int (*dispose)(void *);
    void *bitmap = NULL;
    HICON icon = NULL;
    if (!gdip)
    {
        gdip = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_LOCAL);
    }
    from_scan0 = gdip ? dlsym(gdip, "GdipCreateBitmapFromScan0") : NULL;
    to_hicon = gdip ? dlsym(gdip, "GdipCreateHICONFromBitmap") : NULL;
    dispose = gdip ? dlsym(gdip, "GdipDisposeImage") : NULL;
    if (from_scan0 && to_hicon && dispose && from_scan0(size, size, 0, 0x26200A /* 32bppARGB */, NULL, &bitmap) == 0)
    {
        if (to_hicon(bitmap, &icon) != 0)
        {
            icon = NULL;
        }
        dispose(bitmap);
    }
    return icon;
}

WINAPI uintptr_t SHGetFileInfoA(const char *path, DWORD attributes, SHFILEINFOA *info, UINT size, UINT flags)
{
    struct stat st, up;
    char copy[PATH_MAX], parent[PATH_MAX];
    int isDir;
    if (!path || !info || size < sizeof *info)
    {
        return 0;
    }
    if (flags & SHGFI_USEFILEATTRIBUTES)
    {
        isDir = (attributes & FILE_ATTRIBUTE_DIRECTORY) != 0;
    }
    else if (stat(path, &st) == 0)
    {
        isDir = S_ISDIR(st.st_mode);
    }
    else
    {
        return 0;
    }
    memset(info, 0, sizeof *info);
    snprintf(copy, sizeof copy, "%s", path);
    size_t len = strlen(copy);
    while (len > 1 && copy[len - 1] == '/')
    {
        copy[--len] = 0;
    }
    if (flags & SHGFI_DISPLAYNAME)
    {
        /* A mount point is shown by its path, as a drive is by its letter. */
        snprintf(parent, sizeof parent, "%s/..", copy);
        int mount = isDir && !(flags & SHGFI_USEFILEATTRIBUTES) && (strcmp(copy, "/") == 0 ||
                    (stat(parent, &up) == 0 && up.st_dev != st.st_dev));
        snprintf(info->szDisplayName, sizeof info->szDisplayName, "%s", mount ? copy : basename(copy));
    }
    if (flags & SHGFI_TYPENAME)
    {
        const char *slash = strrchr(copy, '/');
        const char *dot = strrchr(slash ? slash : copy, '.');
        if (isDir)
        {
            strcpy(info->szTypeName, "File folder");
        }
        else if (dot && dot[1])
        {
            size_t n = 0;
            for (dot++; *dot && n < 60; n++)
            {
                info->szTypeName[n] = (char)toupper((unsigned char)*dot++);
            }
            strcpy(info->szTypeName + n, " File");
        }
        else
        {
            strcpy(info->szTypeName, "File");
        }
    }
    if (flags & SHGFI_ICON)
    {
        info->hIcon = blank_icon(flags & SHGFI_SMALLICON ? 16 : 32);
        if (!info->hIcon)
        {
            return 0;
        }
    }
    return 1;
}

/* shlwapi: "532 bytes", "1.45 KB", "14.5 MB", "145 GB", three significant digits, cut not rounded. */
WINAPI char *StrFormatByteSizeA(int64_t bytes, char *buffer, UINT size)
{
    static const char *units[] = { "KB", "MB", "GB", "TB", "PB", "EB" };
    uint64_t n = bytes < 0 ? 0 : (uint64_t)bytes;
    char text[32];
    if (n < 1024)
    {
        snprintf(text, sizeof text, "%llu bytes", (unsigned long long)n);
    }
    else
    {
        int unit = 0;
        unsigned __int128 divisor = 1024;
        while (n / divisor >= 1000 && unit < 5)
        {
            divisor *= 1024;
            unit++;
        }
        uint64_t hundredths = (uint64_t)((unsigned __int128)n * 100 / divisor);
        if (hundredths < 1000)
        {
            snprintf(text, sizeof text, "%llu.%02llu %s", (unsigned long long)(hundredths / 100), (unsigned long long)(hundredths % 100), units[unit]);
        }
        else if (hundredths < 10000)
        {
            snprintf(text, sizeof text, "%llu.%llu %s", (unsigned long long)(hundredths / 100), (unsigned long long)(hundredths / 10 % 10), units[unit]);
        }
        else
        {
            snprintf(text, sizeof text, "%llu %s", (unsigned long long)(hundredths / 100), units[unit]);
        }
    }
    if (!buffer || size <= strlen(text))
    {
        return NULL;
    }
    strcpy(buffer, text);
    return buffer;
}

/* wintrust: nothing on this system carries an Authenticode signature. */
WINAPI LONG WinVerifyTrust(HWND hwnd, void *action, void *data)
{
    return (LONG)0x800B0100; /* TRUST_E_NOSIGNATURE */
}
