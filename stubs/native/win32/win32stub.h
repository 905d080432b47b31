/* Stand-in for the Windows API (kernel32, ntdll, user32, comdlg32, shell32, shlwapi, wintrust): shared types. */
#ifndef WIN32STUB_H
#define WIN32STUB_H

#include <errno.h>
#include <stddef.h>
#include <stdint.h>

#define WINAPI __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef void *HANDLE;
typedef void *HWND;
typedef void *HMODULE;
typedef void *HICON;
typedef intptr_t LRESULT;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef int32_t LONG;

typedef struct { LONG x; LONG y; } POINT;

#define TRUE 1
#define FALSE 0
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_FILES 18
#define ERROR_GEN_FAILURE 31
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_CALL_NOT_IMPLEMENTED 120
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127
#define ERROR_BAD_EXE_FORMAT 193
#define ERROR_FILENAME_EXCED_RANGE 206
#define ERROR_INVALID_FLAGS 1004
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_HOTKEY_NOT_REGISTERED 1419

/* Mono takes errno as the Win32 last error of a P/Invoke declared with SetLastError. */
static inline void set_last_error(int code)
{
    errno = code;
}

#endif
