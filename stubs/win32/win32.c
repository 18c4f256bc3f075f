/*
 * Stand-in for the Windows DLLs the program calls (user32, uxtheme, kernel32) when it runs
 * under Mono on Linux. Mono looks for lib<name>.so, so the Makefile builds this one file as
 * libuser32.so, libuxtheme.so and libkernel32.so. Every function does nothing and answers
 * success: nothing is drawn, no hook ever fires, and no Explorer window is ever found.
 */
#include <stdint.h>

typedef void *HANDLE;
typedef struct { int32_t x, y; } POINT;

/* uxtheme */
int32_t SetWindowTheme(HANDLE hwnd, const void *app, const void *list) { return 0; /* S_OK */ }

/* user32: windows and painting */
int32_t ReleaseCapture(void) { return 1; }
intptr_t SendMessage(HANDLE hwnd, uint32_t msg, intptr_t w, intptr_t l) { return 0; }
HANDLE GetDC(HANDLE hwnd) { return (HANDLE)1; }
int32_t ReleaseDC(HANDLE hwnd, HANDLE dc) { return 1; }
int32_t UpdateLayeredWindow(HANDLE hwnd, HANDLE dst, POINT *pt, void *size, HANDLE src, POINT *srcPt,
                            int32_t key, void *blend, int32_t flags) { return 1; }
int32_t SetWindowPos(HANDLE hwnd, HANDLE after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags) { return 1; }
int32_t SetForegroundWindow(HANDLE hwnd) { return 1; }
int32_t ShowWindow(HANDLE hwnd, int32_t cmd) { return 1; }
int32_t DestroyIcon(HANDLE icon) { return 1; }

/* user32: no window of another process is ever found */
uint32_t GetWindowThreadProcessId(HANDLE hwnd, uint32_t *pid) { if (pid) *pid = 0; return 1; }
HANDLE FindWindow(const void *cls, const void *name) { return 0; }
HANDLE FindWindowW(const void *cls, const void *name) { return 0; }
HANDLE FindWindowEx(HANDLE parent, HANDLE after, const void *cls, const void *name) { return 0; }
HANDLE FindWindowExW(HANDLE parent, HANDLE after, const void *cls, const void *name) { return 0; }
int32_t GetClassName(HANDLE hwnd, void *buf, int32_t max) { return 0; }
int32_t GetClassNameW(HANDLE hwnd, void *buf, int32_t max) { return 0; }
HANDLE WindowFromPoint(POINT pt) { return 0; }

/* user32: the mouse hook is accepted and never called */
HANDLE SetWindowsHookEx(int32_t id, void *proc, HANDLE mod, uint32_t thread) { return (HANDLE)1; }
HANDLE SetWindowsHookExW(int32_t id, void *proc, HANDLE mod, uint32_t thread) { return (HANDLE)1; }
int32_t UnhookWindowsHookEx(HANDLE hook) { return 1; }
intptr_t CallNextHookEx(HANDLE hook, int32_t code, intptr_t w, intptr_t l) { return 0; }

/* kernel32 */
HANDLE GetModuleHandle(const void *name) { return (HANDLE)1; }
HANDLE GetModuleHandleW(const void *name) { return (HANDLE)1; }
