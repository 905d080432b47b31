/* Stand-in for kernel32/ntdll: modules over dlopen, files over open(2), system facts of this machine; no console, no volume GUIDs. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <langinfo.h>
#include <limits.h>
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <unistd.h>
#include "win32stub.h"

static int win32_error_of_errno(int e)
{
    switch (e)
    {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case EMFILE: case ENFILE: return ERROR_TOO_MANY_OPEN_FILES;
    case ENAMETOOLONG: return ERROR_FILENAME_EXCED_RANGE;
    default: return ERROR_GEN_FAILURE;
    }
}

/* Modules. A bare name is looked up in the current directory first, as Windows does. */

WINAPI HMODULE LoadLibraryA(const char *name)
{
    if (!name || !*name)
    {
        set_last_error(ERROR_INVALID_PARAMETER);
        return NULL;
    }
    void *h = NULL;
    if (!strchr(name, '/'))
    {
        char local[PATH_MAX];
        snprintf(local, sizeof local, "./%s", name);
        if (access(local, F_OK) == 0)
        {
            h = dlopen(local, RTLD_NOW | RTLD_LOCAL);
            if (!h)
            {
                set_last_error(ERROR_BAD_EXE_FORMAT);
                return NULL;
            }
            return h;
        }
    }
    h = dlopen(name, RTLD_NOW | RTLD_LOCAL);
    if (!h)
    {
        set_last_error(access(name, F_OK) == 0 ? ERROR_BAD_EXE_FORMAT : ERROR_MOD_NOT_FOUND);
    }
    return h;
}

WINAPI void *GetProcAddress(HMODULE module, const char *name)
{
    /* A null module is the exe, which exports nothing; ordinals are not kept here. */
    if (!module || (uintptr_t)name < 0x10000)
    {
        set_last_error(ERROR_PROC_NOT_FOUND);
        return NULL;
    }
    void *p = dlsym(module, name);
    if (!p)
    {
        set_last_error(ERROR_PROC_NOT_FOUND);
    }
    return p;
}

WINAPI BOOL FreeLibrary(HMODULE module)
{
    if (!module || dlclose(module) != 0)
    {
        set_last_error(ERROR_INVALID_HANDLE);
        return FALSE;
    }
    return TRUE;
}

/* System facts. */

typedef struct
{
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    DWORD dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    DWORD dwNumberOfProcessors;
    DWORD dwProcessorType;
    DWORD dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

static long cpuinfo_value(const char *key)
{
    FILE *f = fopen("/proc/cpuinfo", "r");
    char line[512];
    long value = 0;
    size_t len = strlen(key);
    while (f && fgets(line, sizeof line, f))
    {
        if (strncmp(line, key, len) == 0 && (line[len] == ' ' || line[len] == '\t' || line[len] == ':'))
        {
            char *colon = strchr(line, ':');
            value = colon ? strtol(colon + 1, NULL, 0) : 0;
            break;
        }
    }
    if (f)
    {
        fclose(f);
    }
    return value;
}

static long read_long_file(const char *path, long fallback)
{
    FILE *f = fopen(path, "r");
    long v = fallback;
    if (f)
    {
        if (fscanf(f, "%ld", &v) != 1)
        {
            v = fallback;
        }
        fclose(f);
    }
    return v;
}

WINAPI void GetSystemInfo(SYSTEM_INFO *si)
{
    long page = sysconf(_SC_PAGESIZE);
    long cpus = sysconf(_SC_NPROCESSORS_CONF);
    memset(si, 0, sizeof *si);
    si->dwPageSize = (DWORD)page;
    si->dwAllocationGranularity = (DWORD)page;
    si->lpMinimumApplicationAddress = (void *)(uintptr_t)read_long_file("/proc/sys/vm/mmap_min_addr", page);
    si->dwNumberOfProcessors = (DWORD)cpus;
    si->dwActiveProcessorMask = cpus >= (long)(8 * sizeof(uintptr_t)) ? UINTPTR_MAX : (((uintptr_t)1 << cpus) - 1);
#if defined(__x86_64__)
    si->wProcessorArchitecture = 9; /* PROCESSOR_ARCHITECTURE_AMD64 */
    si->dwProcessorType = 8664;     /* PROCESSOR_AMD_X8664 */
    si->lpMaximumApplicationAddress = (void *)(((uintptr_t)1 << 47) - page - 1);
    si->wProcessorLevel = (uint16_t)cpuinfo_value("cpu family");
    si->wProcessorRevision = (uint16_t)((cpuinfo_value("model") << 8) | cpuinfo_value("stepping"));
#elif defined(__aarch64__)
    si->wProcessorArchitecture = 12; /* PROCESSOR_ARCHITECTURE_ARM64 */
    si->lpMaximumApplicationAddress = (void *)(((uintptr_t)1 << 48) - 1);
    si->wProcessorLevel = (uint16_t)cpuinfo_value("CPU part");
    si->wProcessorRevision = (uint16_t)((cpuinfo_value("CPU variant") << 8) | cpuinfo_value("CPU revision"));
#else
    si->lpMaximumApplicationAddress = (void *)(UINTPTR_MAX >> 1);
#endif
}

WINAPI DWORD GetCurrentThreadId(void)
{
    return (DWORD)syscall(SYS_gettid);
}

WINAPI HANDLE GetCurrentProcess(void)
{
    return (HANDLE)(intptr_t)-1;
}

typedef struct
{
    intptr_t ExitStatus;
    void *PebBaseAddress;
    uintptr_t AffinityMask;
    intptr_t BasePriority;
    uintptr_t UniqueProcessId;
    uintptr_t InheritedFromUniqueProcessId;
} PROCESS_BASIC_INFORMATION;

/* ntdll: only ProcessBasicInformation of the current process (pseudo handle -1). */
WINAPI LONG NtQueryInformationProcess(HANDLE process, int infoClass, void *info, DWORD length, DWORD *returnLength)
{
    if (process != GetCurrentProcess())
    {
        return (LONG)0xC0000008; /* STATUS_INVALID_HANDLE */
    }
    if (infoClass != 0)
    {
        return (LONG)0xC0000003; /* STATUS_INVALID_INFO_CLASS */
    }
    if (length < sizeof(PROCESS_BASIC_INFORMATION))
    {
        return (LONG)0xC0000004; /* STATUS_INFO_LENGTH_MISMATCH */
    }
    PROCESS_BASIC_INFORMATION *pbi = info;
    memset(pbi, 0, sizeof *pbi);
    pbi->ExitStatus = 0x103; /* STILL_ACTIVE */
    pbi->BasePriority = 8;
    pbi->UniqueProcessId = (uintptr_t)getpid();
    pbi->InheritedFromUniqueProcessId = (uintptr_t)getppid();
    if (returnLength)
    {
        *returnLength = sizeof *pbi;
    }
    return 0;
}

/* Console: this system has none to attach to, allocate or free; no console control events. */

WINAPI BOOL AttachConsole(DWORD processId)
{
    set_last_error(ERROR_INVALID_HANDLE);
    return FALSE;
}

WINAPI BOOL AllocConsole(void)
{
    set_last_error(ERROR_CALL_NOT_IMPLEMENTED);
    return FALSE;
}

WINAPI BOOL FreeConsole(void)
{
    set_last_error(ERROR_INVALID_PARAMETER);
    return FALSE;
}

WINAPI BOOL SetConsoleCtrlHandler(void *handler, BOOL add)
{
    set_last_error(ERROR_CALL_NOT_IMPLEMENTED);
    return FALSE;
}

/* Files. No share modes here: the share argument is accepted and has no effect. */

WINAPI HANDLE CreateFileA(const char *name, DWORD access, DWORD share, void *security,
                          DWORD disposition, DWORD flags, HANDLE templateFile)
{
    static const int modes[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    int read = (access & (0x80000000u | 0x10000000u | 1)) != 0;
    int write = (access & (0x40000000u | 0x10000000u | 2 | 4)) != 0;
    if (!name || disposition < 1 || disposition > 5)
    {
        set_last_error(ERROR_INVALID_PARAMETER);
        return INVALID_HANDLE_VALUE;
    }
    int fd = open(name, (write ? (read ? O_RDWR : O_WRONLY) : O_RDONLY) | modes[disposition] | O_CLOEXEC, 0666);
    if (fd < 0)
    {
        set_last_error(win32_error_of_errno(errno));
        return INVALID_HANDLE_VALUE;
    }
    struct stat st;
    if (fstat(fd, &st) == 0 && S_ISDIR(st.st_mode) && !(flags & 0x02000000u)) /* FILE_FLAG_BACKUP_SEMANTICS */
    {
        close(fd);
        set_last_error(ERROR_ACCESS_DENIED);
        return INVALID_HANDLE_VALUE;
    }
    return (HANDLE)(intptr_t)fd;
}

/* Volumes: this system names no volumes by GUID. */

WINAPI BOOL GetVolumeNameForVolumeMountPointA(const char *mountPoint, char *name, DWORD size)
{
    set_last_error(ERROR_CALL_NOT_IMPLEMENTED);
    return FALSE;
}

WINAPI HANDLE FindFirstVolumeA(char *name, DWORD size)
{
    set_last_error(ERROR_NO_MORE_FILES);
    return INVALID_HANDLE_VALUE;
}

WINAPI BOOL FindNextVolumeA(HANDLE find, char *name, DWORD size)
{
    set_last_error(ERROR_INVALID_HANDLE);
    return FALSE;
}

WINAPI BOOL FindVolumeClose(HANDLE find)
{
    set_last_error(ERROR_INVALID_HANDLE);
    return FALSE;
}

/* Locale: LOCALE_SGROUPING (0x10) of the user's numeric locale, in Windows notation ("3;0"). */

WINAPI int GetLocaleInfoA(DWORD locale, DWORD type, char *data, int size)
{
    char text[64] = "";
    if ((type & 0xFFFF) != 0x10)
    {
        set_last_error(ERROR_INVALID_FLAGS);
        return 0;
    }
    locale_t user = newlocale(LC_NUMERIC_MASK, "", (locale_t)0);
    const char *g = user ? nl_langinfo_l(GROUPING, user) : "";
    size_t n = 0;
    for (const char *first = g; *g && *g != CHAR_MAX && n < sizeof text - 8; g++)
    {
        if (g[1] == 0 && g != first && g[-1] == *g)
        {
            continue;
        }
        n += snprintf(text + n, sizeof text - n, n ? ";%d" : "%d", *g);
    }
    if (n == 0)
    {
        strcpy(text, "0");
    }
    else if (*g == 0)
    {
        strcat(text, ";0");
    }
    if (user)
    {
        freelocale(user);
    }
    int needed = (int)strlen(text) + 1;
    if (size == 0)
    {
        return needed;
    }
    if (size < needed)
    {
        set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    memcpy(data, text, needed);
    return needed;
}
