/*
 * Stand-in for Windows' gdi32.dll (libgdi32.so; a renderer: a plain stand-in). Only what
 * CommonHelper's WinAPI declares, drawn through libgdiplus: an hdc is the libgdiplus graphics that
 * the user32 stand-in's GetDC hands out, a region is a libgdiplus region and a brush a libgdiplus
 * solid fill. Mono maps gdi32 to libgdiplus; CommonHelper.dll.config maps gdi32.dll here.
 */
#include <pthread.h>
#include <stdint.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y, width, height; } GpRect;

extern int GdipSetClipRegion(void *graphics, void *region, int combineMode);
extern int GdipResetClip(void *graphics);
extern int GdipGetClipBoundsI(void *graphics, GpRect *rect);
extern int GdipCreateSolidFill(uint32_t argb, void **brush);
extern int GdipFillRectangleI(void *graphics, void *brush, int x, int y, int width, int height);

#define NULLREGION 1
#define SIMPLEREGION 2
#define MAX_DCS 64

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct { void *hdc, *brush; } selected[MAX_DCS];

int SelectClipRgn(void *hdc, void *region)
{
    if (!hdc) return 0;
    if (!region) return GdipResetClip(hdc) == 0 ? NULLREGION : 0;
    return GdipSetClipRegion(hdc, region, 0) == 0 ? SIMPLEREGION : 0;
}

int GetClipBox(void *hdc, RECT *rect)
{
    GpRect r;
    if (!hdc || GdipGetClipBoundsI(hdc, &r) != 0) return 0;
    rect->left = r.x; rect->top = r.y; rect->right = r.x + r.width; rect->bottom = r.y + r.height;
    return r.width > 0 && r.height > 0 ? SIMPLEREGION : NULLREGION;
}

/* COLORREF 0x00BBGGRR */
void *CreateSolidBrush(uint32_t color)
{
    void *brush = 0;
    uint32_t argb = 0xFF000000u | (color & 0xFF) << 16 | (color & 0xFF00) | (color >> 16 & 0xFF);
    return GdipCreateSolidFill(argb, &brush) == 0 ? brush : 0;
}

void *SelectObject(void *hdc, void *object)
{
    void *prev = 0;
    int i, slot = -1;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_DCS; i++) {
        if (selected[i].hdc == hdc) { slot = i; break; }
        if (slot < 0 && !selected[i].hdc) slot = i;
    }
    if (slot >= 0) {
        prev = selected[slot].brush;
        selected[slot].hdc = object ? hdc : 0;
        selected[slot].brush = object;
    }
    pthread_mutex_unlock(&lock);
    return prev;
}

/* Fills the rectangle, within the clip, with the brush selected into hdc. */
int PatBlt(void *hdc, int x, int y, int width, int height, uint32_t rop)
{
    void *brush = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_DCS; i++)
        if (selected[i].hdc == hdc) brush = selected[i].brush;
    pthread_mutex_unlock(&lock);
    return hdc && brush && GdipFillRectangleI(hdc, brush, x, y, width, height) == 0;
}
