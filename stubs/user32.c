/*
 * Stand-in for Windows' user32.dll (libuser32.so), over the X display that Mono's Windows Forms
 * uses, where a window handle is an X window id. Only the functions that the project calls.
 * Messages: WM_COPYDATA to a window that no procedure in this process hooks prints one line on
 * standard output; a window hooked through SetWindowLongA gets its messages through its procedure.
 * Keys: keybd_event keeps each key's state, which GetKeyState returns.
 * Windows Forms puts each control on two X windows: an outer one with the properties (WM_NAME is
 * the control's text) and an inner one, its only child, that is Control.Handle and holds the child
 * controls. The inner window's text is its outer window's, and its parent is the holder's inner one.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { intptr_t dwData; int cbData; const char *lpData; } COPYDATASTRUCT;
typedef int (*WNDPROC)(uintptr_t hwnd, int msg, int wParam, intptr_t lParam);

#define WM_GETTEXT 0x000D
#define WM_GETTEXTLENGTH 0x000E
#define WM_COPYDATA 0x004A
#define TB_GETBUTTONSIZE 1082
#define GWL_WNDPROC (-4)
#define MAX_PROCS 256
#define MAX_HOOKS 256

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static int x_failed;
static XErrorHandler other_handler;

/* Errors on this library's own display are noted; others go to the handler that was there. */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d == dpy) { x_failed = 1; return 0; }
    return other_handler ? other_handler(d, e) : 0;
}

static Display *display(void)
{
    XErrorHandler h;
    if (!dpy) dpy = XOpenDisplay(NULL);
    h = XSetErrorHandler(on_error);
    if (h != on_error) other_handler = h;
    x_failed = 0;
    return dpy;
}

/* ---- windows ---- */

void *WindowFromPoint(POINT pt)
{
    Window root, w, child;
    int x, y;
    pthread_mutex_lock(&lock);
    if (!display()) { pthread_mutex_unlock(&lock); return 0; }
    root = w = DefaultRootWindow(dpy);
    while (XTranslateCoordinates(dpy, root, w, pt.x, pt.y, &x, &y, &child) && child) w = child;
    pthread_mutex_unlock(&lock);
    return (void *)w;
}

/* The X parent; 0 for the root window, or where the window is not there. Called under the lock. */
static Window x_parent(Window w)
{
    Window root = 0, parent = 0, *children = NULL;
    unsigned int n;
    if (!display() || !XQueryTree(dpy, w, &root, &parent, &children, &n) || x_failed) return 0;
    if (children) XFree(children);
    return parent;
}

/* Whether the window has a WM_NAME property, "" as well. Called under the lock. */
static int has_name(Window w)
{
    Atom type = None;
    int format;
    unsigned long count, after;
    unsigned char *value = NULL;
    if (!w || !display()) return 0;
    XGetWindowProperty(dpy, w, XA_WM_NAME, 0, 0, False, AnyPropertyType, &type, &format, &count, &after, &value);
    if (value) XFree(value);
    return !x_failed && type != None;
}

/* The outer window of a control's inner window; 0 where the window is no inner one. Under the lock. */
static Window outer_window(Window w)
{
    Window parent;
    if (has_name(w)) return 0;
    parent = x_parent(w);
    return has_name(parent) ? parent : 0;
}

void *GetParent(uintptr_t hwnd)
{
    Window root, parent, outer;
    pthread_mutex_lock(&lock);
    parent = x_parent(hwnd);
    root = dpy ? DefaultRootWindow(dpy) : 0;
    if (parent == root) parent = 0;
    else if ((outer = outer_window(hwnd))) {   /* the holder's inner window, 0 for a form's */
        parent = x_parent(outer);
        if (!outer_window(parent)) parent = 0;
    }
    pthread_mutex_unlock(&lock);
    return (void *)parent;
}

int GetWindowRect(uintptr_t hwnd, RECT *rect)
{
    XWindowAttributes a;
    Window child;
    int x, y, ok = 0;
    pthread_mutex_lock(&lock);
    if (display() && XGetWindowAttributes(dpy, hwnd, &a) && !x_failed
        && XTranslateCoordinates(dpy, hwnd, a.root, 0, 0, &x, &y, &child) && !x_failed) {
        rect->left = x; rect->top = y; rect->right = x + a.width; rect->bottom = y + a.height;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

static int copy_out(const char *s, char *buf, int max)
{
    int n = (int)strlen(s);
    if (max <= 0) return 0;
    if (n > max - 1) n = max - 1;
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

int GetClassName(uintptr_t hwnd, char *buf, int max)
{
    XClassHint hint = { NULL, NULL };
    int n;
    pthread_mutex_lock(&lock);
    if (!display() || !XGetClassHint(dpy, hwnd, &hint) || x_failed) hint.res_class = NULL;
    n = copy_out(hint.res_class ? hint.res_class : "", buf, max);
    if (hint.res_name) XFree(hint.res_name);
    if (hint.res_class) XFree(hint.res_class);
    pthread_mutex_unlock(&lock);
    return n;
}

/* WM_NAME in UTF-8, an inner window's from its outer one, to be freed; "" where there is none. */
static char *window_name(uintptr_t hwnd)
{
    XTextProperty prop;
    char **list = NULL, *s;
    int count = 0;
    Window outer;
    pthread_mutex_lock(&lock);
    if ((outer = outer_window(hwnd))) hwnd = outer;
    if (display() && XGetWMName(dpy, hwnd, &prop) && !x_failed) {
        Xutf8TextPropertyToTextList(dpy, &prop, &list, &count);
        XFree(prop.value);
    }
    s = strdup(count > 0 && list ? list[0] : "");
    if (list) XFreeStringList(list);
    pthread_mutex_unlock(&lock);
    return s;
}

int GetWindowText(uintptr_t hwnd, char *buf, int max)
{
    char *s = window_name(hwnd);
    int n = copy_out(s, buf, max);
    free(s);
    return n;
}

/* ---- window procedures: a number per procedure, 1 being the default one ---- */

static WNDPROC procs[MAX_PROCS];
static int proc_count = 2;
static struct { uintptr_t hwnd; int proc; } hooks[MAX_HOOKS];

static int default_proc(uintptr_t hwnd, int msg, int wParam, intptr_t lParam)
{
    return 0;
}

static int hooked_proc(uintptr_t hwnd)
{
    int i;
    for (i = 0; i < MAX_HOOKS; i++)
        if (hooks[i].hwnd == hwnd && hooks[i].proc > 1) return hooks[i].proc;
    return 0;
}

int SetWindowLongA(uintptr_t hwnd, int index, intptr_t value)
{
    int i, slot = -1, prev = 1, id;
    if (index != GWL_WNDPROC) return 0;
    pthread_mutex_lock(&lock);
    procs[1] = default_proc;
    for (i = 0; i < MAX_HOOKS; i++) {
        if (hooks[i].hwnd == hwnd) { slot = i; prev = hooks[i].proc; break; }
        if (slot < 0 && hooks[i].hwnd == 0) slot = i;
    }
    if ((uint32_t)value < MAX_PROCS) id = (int)(uint32_t)value;   /* a number handed out before */
    else if (proc_count < MAX_PROCS) { id = proc_count++; procs[id] = (WNDPROC)value; }
    else id = 0;
    if (slot < 0 || id <= 0 || id >= proc_count) { pthread_mutex_unlock(&lock); return 0; }
    hooks[slot].hwnd = hwnd;
    hooks[slot].proc = id;
    pthread_mutex_unlock(&lock);
    return prev;
}

int CallWindowProc(int proc, uintptr_t hwnd, int msg, int wParam, intptr_t lParam)
{
    if (proc <= 0 || proc >= proc_count || !procs[proc]) return 0;
    return procs[proc](hwnd, msg, wParam, lParam);
}

int ChangeWindowMessageFilter(unsigned int msg, int flags)
{
    return 1;
}

intptr_t SendMessage(uintptr_t hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam)
{
    int proc = hooked_proc(hwnd);
    char *s;
    intptr_t r = 0;
    if (proc) return CallWindowProc(proc, hwnd, (int)msg, (int)wParam, lParam);
    switch (msg) {
    case WM_COPYDATA: {
        const COPYDATASTRUCT *data = (const COPYDATASTRUCT *)lParam;
        printf("WM_COPYDATA %lu %d %s\n", (unsigned long)hwnd, (int)wParam,
               data && data->lpData ? data->lpData : "");
        fflush(stdout);
        return 1;
    }
    case WM_GETTEXTLENGTH:
        s = window_name(hwnd);
        r = (intptr_t)strlen(s);
        free(s);
        return r;
    case WM_GETTEXT:
        s = window_name(hwnd);
        r = copy_out(s, (char *)lParam, (int)wParam);
        free(s);
        return r;
    case TB_GETBUTTONSIZE: {
        RECT rc;
        if (!GetWindowRect(hwnd, &rc)) return 0;
        return (intptr_t)(((rc.bottom - rc.top) & 0xFFFF) << 16 | ((rc.right - rc.left) & 0xFFFF));
    }
    }
    return 0;
}

/* ---- device contexts: a libgdiplus graphics over the window's X drawable ----
 * The screen's (hwnd 0) is over a copy of the screen, put back over every window on ReleaseDC, as
 * drawing on the root window itself would be clipped by the windows on it. */

extern int GdipCreateFromXDrawable_linux(Drawable d, Display *dpy, void **graphics);
extern int GdipDeleteGraphics(void *graphics);

#define MAX_SCREEN_DCS 8
static struct { void *hdc; Pixmap copy; GC gc; unsigned int width, height; } screen_dcs[MAX_SCREEN_DCS];

void *GetDC(uintptr_t hwnd)
{
    void *g = NULL;
    int i;
    pthread_mutex_lock(&lock);
    if (display() && hwnd) {
        if (GdipCreateFromXDrawable_linux(hwnd, dpy, &g) != 0) g = NULL;
    } else if (dpy) {
        Window root = DefaultRootWindow(dpy);
        XWindowAttributes a;
        XGCValues values;
        for (i = 0; i < MAX_SCREEN_DCS && screen_dcs[i].hdc; i++);
        if (i < MAX_SCREEN_DCS && XGetWindowAttributes(dpy, root, &a)) {
            values.subwindow_mode = IncludeInferiors;
            screen_dcs[i].gc = XCreateGC(dpy, root, GCSubwindowMode, &values);
            screen_dcs[i].copy = XCreatePixmap(dpy, root, a.width, a.height, a.depth);
            screen_dcs[i].width = a.width;
            screen_dcs[i].height = a.height;
            XCopyArea(dpy, root, screen_dcs[i].copy, screen_dcs[i].gc, 0, 0, a.width, a.height, 0, 0);
            if (GdipCreateFromXDrawable_linux(screen_dcs[i].copy, dpy, &g) == 0) screen_dcs[i].hdc = g;
            else {
                g = NULL;
                XFreePixmap(dpy, screen_dcs[i].copy);
                XFreeGC(dpy, screen_dcs[i].gc);
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return g;
}

int ReleaseDC(uintptr_t hwnd, void *hdc)
{
    int i;
    if (!hdc) return 0;
    pthread_mutex_lock(&lock);
    GdipDeleteGraphics(hdc);
    for (i = 0; i < MAX_SCREEN_DCS; i++) {
        if (screen_dcs[i].hdc != hdc) continue;
        XCopyArea(dpy, screen_dcs[i].copy, DefaultRootWindow(dpy), screen_dcs[i].gc, 0, 0,
                  screen_dcs[i].width, screen_dcs[i].height, 0, 0);
        XFreePixmap(dpy, screen_dcs[i].copy);
        XFreeGC(dpy, screen_dcs[i].gc);
        screen_dcs[i].hdc = NULL;
    }
    XSync(dpy, False);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* ---- keys ---- */

static short key_state[256];

int keybd_event(unsigned char vk, unsigned char scan, int flags, intptr_t extra)
{
    pthread_mutex_lock(&lock);
    if (flags & 2) key_state[vk] &= ~(short)0x8000;
    else key_state[vk] = (short)((key_state[vk] | 0x8000) ^ 1);
    pthread_mutex_unlock(&lock);
    printf("keybd_event %d %s\n", vk, (flags & 2) ? "up" : "down");
    fflush(stdout);
    return 1;
}

short GetKeyState(int vk)
{
    return vk >= 0 && vk < 256 ? key_state[vk] : 0; /* a value with modifier bits is no virtual key */
}
