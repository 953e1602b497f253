/*
 * Stand-in for the virtual serial port driver's control library vspdctl.dll (libvspdctl.so; a
 * device: a plain stand-in). It keeps the pairs of ports and their settings in the process and
 * answers QueryBus in the layout that VSPDHelper reads. Names come in as 8-bit (UTF-8) strings,
 * a request's port name and an access mask as UTF-16; strings it returns are UTF-8, which
 * Marshal.PtrToStringAuto reads here. A failure leaves its error code in errno, which
 * Marshal.GetLastWin32Error reads.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PORTS 64
#define NAME_SIZE 256
#define ENTRY_SIZE 516            /* AccessEntry: a 512-byte mask, then the access int */
#define ENTRIES_OFFSET 72         /* PortStatusBlock.AccessList */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183

typedef struct { char mask[512]; int32_t access; } Access;
typedef struct {
    int used, partner, strict, brk, access_count;
    char name[NAME_SIZE];
    uint8_t wiring[4];
    Access *access;
} Port;

static Port ports[MAX_PORTS];

static Port *find(const char *name)
{
    int i;
    for (i = 0; name && i < MAX_PORTS; i++)
        if (ports[i].used && strcmp(ports[i].name, name) == 0) return &ports[i];
    return NULL;
}

static Port *find_or_fail(const char *name)
{
    Port *p = find(name);
    if (!p) errno = ERROR_FILE_NOT_FOUND;
    return p;
}

static void remove_port(Port *p)
{
    free(p->access);
    memset(p, 0, sizeof *p);
}

/* UTF-16 (at most max units, or to its NUL) to a NUL-ended UTF-8 string of at most size bytes. */
static void utf16_to_utf8(const uint8_t *in, size_t max, char *out, size_t size)
{
    size_t i, o = 0;
    for (i = 0; i < max; i++) {
        unsigned c = in[2 * i] | in[2 * i + 1] << 8;
        if (!c) break;
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < max) {
            unsigned d = in[2 * i + 2] | in[2 * i + 3] << 8;
            c = 0x10000 + ((c - 0xD800) << 10) + (d - 0xDC00);
            i++;
        }
        if (o + 5 > size) break;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
}

static void put32(uint8_t *at, uint32_t v) { memcpy(at, &v, 4); }

/* A port-list record: its length, the name's offset (8), the name, padded to 4 bytes. */
static uint32_t record_length(const Port *p) { return (8 + strlen(p->name) + 1 + 3) & ~3u; }

int CreatePair(const char *p1, const char *p2)
{
    int i, a = -1, b = -1;
    if (!p1 || !p2 || !*p1 || !*p2 || strlen(p1) >= NAME_SIZE || strlen(p2) >= NAME_SIZE
        || strcmp(p1, p2) == 0) { errno = ERROR_INVALID_PARAMETER; return 0; }
    if (find(p1) || find(p2)) { errno = ERROR_ALREADY_EXISTS; return 0; }
    for (i = 0; i < MAX_PORTS && b < 0; i++)
        if (!ports[i].used) { if (a < 0) a = i; else b = i; }
    if (b < 0) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    ports[a].used = ports[b].used = 1;
    strcpy(ports[a].name, p1);
    strcpy(ports[b].name, p2);
    ports[a].partner = b;
    ports[b].partner = a;
    return 1;
}

int DeletePair(const char *port)
{
    Port *p = find_or_fail(port);
    if (!p) return 0;
    remove_port(&ports[p->partner]);
    remove_port(p);
    return 1;
}

int DeleteAll(void)
{
    int i;
    for (i = 0; i < MAX_PORTS; i++)
        if (ports[i].used) remove_port(&ports[i]);
    return 1;
}

int SetStrictBaudrate(const char *port, int strict)
{
    Port *p = find_or_fail(port);
    if (p) p->strict = strict != 0;
    return p != NULL;
}

int SetBreak(const char *port, int brk)
{
    Port *p = find_or_fail(port);
    if (p) p->brk = brk != 0;
    return p != NULL;
}

/* 4 bytes: DTR, RTS, OUT1, OUT2 */
int SetWiring(const char *port, const uint8_t *wiring, int size)
{
    Port *p = find_or_fail(port);
    if (!p) return 0;
    if (!wiring || size != 4) { errno = ERROR_INVALID_PARAMETER; return 0; }
    memcpy(p->wiring, wiring, 4);
    return 1;
}

/* Entries of 516 bytes: the UTF-16 mask, then the access int at 512. */
int SetAccessList(const char *port, const uint8_t *list, int size)
{
    Port *p = find_or_fail(port);
    Access *access;
    int i, n;
    if (!p) return 0;
    if (!list || size < 0 || size % ENTRY_SIZE) { errno = ERROR_INVALID_PARAMETER; return 0; }
    n = size / ENTRY_SIZE;
    access = calloc(n ? n : 1, sizeof *access);
    if (!access) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
    for (i = 0; i < n; i++) {
        utf16_to_utf8(list + i * ENTRY_SIZE, 256, access[i].mask, sizeof access[i].mask);
        memcpy(&access[i].access, list + i * ENTRY_SIZE + 512, 4);
    }
    free(p->access);
    p->access = access;
    p->access_count = n;
    return 1;
}

/* Command 1: the list of ports; command 2: one port's status block. */
int QueryBus(const uint8_t *request, uint32_t size, uint8_t *out, uint32_t out_size)
{
    uint32_t command, need = 4, at = 0;
    int i;
    if (!request || size < 8 || !out) { errno = ERROR_INVALID_PARAMETER; return 0; }
    memcpy(&command, request + 4, 4);
    if (command == 1) {
        for (i = 0; i < MAX_PORTS; i++)
            if (ports[i].used) need += record_length(&ports[i]);
        if (out_size < need) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
        memset(out, 0, need);
        for (i = 0; i < MAX_PORTS; i++) {
            uint32_t length;
            if (!ports[i].used) continue;
            length = record_length(&ports[i]);
            put32(out + at, length);
            put32(out + at + 4, 8);
            strcpy((char *)out + at + 8, ports[i].name);
            at += length;
        }
        return 1;
    }
    if (command == 2 && size >= 10) {
        char name[NAME_SIZE * 2];
        Port *p;
        utf16_to_utf8(request + 8, (size - 8) / 2, name, sizeof name);
        if (!(p = find_or_fail(name))) return 0;
        need = ENTRIES_OFFSET + 4 + p->access_count * ENTRY_SIZE;
        if (out_size < need) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
        memset(out, 0, need);
        put32(out, need);
        memcpy(out + 47, p->wiring, 4);                          /* Quad */
        put32(out + 68, (p->strict ? 2u : 0u) | (p->brk ? 4u : 0u)); /* Word: state bits */
        put32(out + ENTRIES_OFFSET, (uint32_t)p->access_count);
        for (i = 0; i < p->access_count; i++) {
            uint8_t *entry = out + ENTRIES_OFFSET + 4 + i * ENTRY_SIZE;
            strcpy((char *)entry, p->access[i].mask);
            memcpy(entry + 512, &p->access[i].access, 4);
        }
        return 1;
    }
    errno = ERROR_INVALID_PARAMETER;
    return 0;
}
