/*
 * Stand-in for the scanner library ISPDevice.dll (libISPDevice.so; a device: a plain stand-in).
 * The device is a text file named by the environment variable ISPDEVICE, else ISPDevice.txt in the
 * working directory: its first line is the device type, each later line one code that the scanner
 * reads, once, when the line (ended by a newline) appears. While open, each code is posted to the
 * window as Mono's Windows Forms takes a posted message on X11, with the code's number as wParam
 * (a posted message carries 32 bits), and ISPHandleMessage hands it to the callback as a UTF-16
 * string.
 */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ISP_MESSAGE 0x8101 /* WM_APP + 0x101 */

typedef int (*ISPCallBack)(uint16_t *code);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t reader;
static volatile int reading;
static Window target;
static long codes_read;
static uint16_t *codes[1024]; /* posted codes not yet handed on, by number */
static pthread_mutex_t codes_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *device_path(void)
{
    const char *path = getenv("ISPDEVICE");
    return path && *path ? path : "ISPDevice.txt";
}

unsigned char IsISPDevice(void)
{
    FILE *f = fopen(device_path(), "r");
    int type = 0;
    if (!f) return 0;
    if (fscanf(f, "%d", &type) != 1) type = 0;
    fclose(f);
    return (unsigned char)type;
}

/* UTF-8 to a new NUL-ended UTF-16 string. */
static uint16_t *to_utf16(const char *s)
{
    size_t n = strlen(s), i = 0, o = 0;
    uint16_t *w = malloc((n + 1) * sizeof(uint16_t) * 2);
    while (w && i < n) {
        unsigned c = (unsigned char)s[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && i < n) c = c << 6 | ((unsigned char)s[i++] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            w[o++] = (uint16_t)(0xD800 | c >> 10);
            c = 0xDC00 | (c & 0x3FF);
        }
        w[o++] = (uint16_t)c;
    }
    if (w) w[o] = 0;
    return w;
}

static void post_code(Display *dpy, Atom atom, long number)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = target;
    ev.xclient.message_type = atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)target;
    ev.xclient.data.l[1] = ISP_MESSAGE;
    ev.xclient.data.l[2] = number;
    ev.xclient.data.l[3] = 0;
    XSendEvent(dpy, target, False, NoEventMask, &ev);
    XFlush(dpy);
}

/* Every 100 ms, posts the codes of the lines that appeared since the last pass. */
static void *read_codes(void *arg)
{
    Display *dpy = arg;
    Atom atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    char line[4096];
    while (reading) {
        FILE *f;
        usleep(100000);
        f = fopen(device_path(), "r");
        if (!f) continue;
        if (fgets(line, sizeof line, f)) {
            long index = 0;
            while (reading && fgets(line, sizeof line, f)) {
                size_t n = strlen(line);
                if (n == 0 || line[n - 1] != '\n') break; /* a line still being written */
                if (index++ < codes_read) continue;
                while (n > 0 && (line[n - 1] == '\n' || line[n - 1] == '\r')) line[--n] = 0;
                pthread_mutex_lock(&codes_lock);
                free(codes[codes_read % 1024]);
                codes[codes_read % 1024] = to_utf16(line);
                pthread_mutex_unlock(&codes_lock);
                post_code(dpy, atom, codes_read % 1024);
                codes_read++;
            }
        }
        fclose(f);
    }
    XCloseDisplay(dpy);
    return NULL;
}

int ISPOpenDevice(uintptr_t hwnd)
{
    Display *dpy;
    FILE *f = fopen(device_path(), "r");
    if (!f) return 0;
    fclose(f);
    pthread_mutex_lock(&lock);
    if (!reading) {
        dpy = XOpenDisplay(NULL);
        if (!dpy) { pthread_mutex_unlock(&lock); return 0; }
        target = (Window)hwnd;
        reading = 1;
        if (pthread_create(&reader, NULL, read_codes, dpy) != 0) {
            reading = 0;
            XCloseDisplay(dpy);
        }
    }
    pthread_mutex_unlock(&lock);
    return reading;
}

void ISPClose(void)
{
    pthread_mutex_lock(&lock);
    if (reading) {
        reading = 0;
        pthread_join(reader, NULL);
    }
    pthread_mutex_unlock(&lock);
}

void ISPHandleMessage(int msg, intptr_t wParam, intptr_t lParam, ISPCallBack callBack)
{
    uint16_t *code;
    if (msg != ISP_MESSAGE || wParam < 0 || wParam >= 1024) return;
    pthread_mutex_lock(&codes_lock);
    code = codes[wParam];
    codes[wParam] = NULL;
    pthread_mutex_unlock(&codes_lock);
    if (code && callBack) callBack(code);
    free(code);
}
