/* Stand-in for user32/comdlg32: Mono's windows are not native windows here, so no native window, hook, hot key or dialog answers; the pointer position comes from X11. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include "win32stub.h"

static LRESULT no_window(void)
{
    set_last_error(ERROR_INVALID_WINDOW_HANDLE);
    return 0;
}

WINAPI LRESULT SendMessageA(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam) { return no_window(); }
WINAPI BOOL PostMessageA(HWND hwnd, UINT msg, WPARAM wParam, LPARAM lParam) { return (BOOL)no_window(); }
WINAPI BOOL ShowWindow(HWND hwnd, int cmd) { return (BOOL)no_window(); }
WINAPI BOOL SetForegroundWindow(HWND hwnd) { return (BOOL)no_window(); }
WINAPI BOOL BringWindowToTop(HWND hwnd) { return (BOOL)no_window(); }
WINAPI HWND GetParent(HWND hwnd) { return (HWND)no_window(); }
WINAPI int GetWindowTextLengthA(HWND hwnd) { return (int)no_window(); }
WINAPI LONG GetWindowLongA(HWND hwnd, int index) { return (LONG)no_window(); }
WINAPI LONG SetWindowLongA(HWND hwnd, int index, LONG value) { return (LONG)no_window(); }
WINAPI int GetScrollPos(HWND hwnd, int bar) { return (int)no_window(); }
WINAPI int SetScrollPos(HWND hwnd, int bar, int pos, BOOL redraw) { return (int)no_window(); }
WINAPI BOOL GetScrollInfo(HWND hwnd, int bar, void *info) { return (BOOL)no_window(); }
WINAPI BOOL ShowScrollBar(HWND hwnd, int bar, BOOL show) { return (BOOL)no_window(); }
WINAPI BOOL HideCaret(HWND hwnd) { return (BOOL)no_window(); }
WINAPI BOOL EnumThreadWindows(DWORD threadId, void *callback, LPARAM lParam) { return FALSE; }
WINAPI HWND GetFocus(void) { return NULL; }
WINAPI HWND GetForegroundWindow(void) { return NULL; }
WINAPI HWND WindowFromPoint(POINT point) { return NULL; }
WINAPI HWND FindWindowA(const char *className, const char *title) { return NULL; }

WINAPI int GetWindowTextA(HWND hwnd, char *text, int size)
{
    if (text && size > 0)
    {
        text[0] = 0;
    }
    return (int)no_window();
}

WINAPI BOOL LockWindowUpdate(HWND hwnd)
{
    /* Unlocking (NULL) always succeeds: nothing is ever locked. */
    return hwnd == NULL ? TRUE : (BOOL)no_window();
}

/* Key state is only known to Mono's own windows: no key reads as pressed here. */

WINAPI int16_t GetAsyncKeyState(int key) { return 0; }

/* Hot keys and hooks: this system has neither. */

WINAPI BOOL RegisterHotKey(HWND hwnd, int id, UINT modifiers, UINT key)
{
    set_last_error(ERROR_CALL_NOT_IMPLEMENTED);
    return FALSE;
}

WINAPI BOOL UnregisterHotKey(HWND hwnd, int id)
{
    set_last_error(ERROR_HOTKEY_NOT_REGISTERED);
    return FALSE;
}

WINAPI HANDLE SetWindowsHookExA(int type, void *proc, HMODULE module, DWORD threadId)
{
    set_last_error(ERROR_CALL_NOT_IMPLEMENTED);
    return NULL;
}

WINAPI LRESULT CallNextHookEx(HANDLE hook, int code, WPARAM wParam, LPARAM lParam)
{
    return 0;
}

/* comdlg32: no common dialogs here; FALSE with no extended error is what a cancel gives. */

WINAPI BOOL GetOpenFileNameA(void *ofn) { return FALSE; }

/* The pointer in screen coordinates, asked of the X server that Mono's windows live on. */

WINAPI BOOL GetCursorPos(POINT *point)
{
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    static void *display;
    static int (*query)(void *, unsigned long, unsigned long *, unsigned long *, int *, int *, int *, int *, unsigned int *);
    static unsigned long (*root_of)(void *);
    unsigned long root, child;
    int x, y, wx, wy, ok = 0;
    unsigned int mask;

    pthread_mutex_lock(&lock);
    if (!display)
    {
        void *x11 = dlopen("libX11.so.6", RTLD_NOW | RTLD_LOCAL);
        void *(*open_display)(const char *) = x11 ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
        query = x11 ? dlsym(x11, "XQueryPointer") : NULL;
        root_of = x11 ? dlsym(x11, "XDefaultRootWindow") : NULL;
        display = open_display && query && root_of ? open_display(NULL) : NULL;
    }
    if (display && point)
    {
        ok = query(display, root_of(display), &root, &child, &x, &y, &wx, &wy, &mask);
    }
    pthread_mutex_unlock(&lock);
    if (!ok)
    {
        set_last_error(ERROR_ACCESS_DENIED);
        return FALSE;
    }
    point->x = x;
    point->y = y;
    return TRUE;
}
