/*
 * Stand-in for the print spooler winspool.drv (libwinspool.drv.so; a device: a plain stand-in),
 * with only the functions that PrinterHookWinAPI.RawPrint calls. The printers are the folders
 * inside the folder named by the environment variable WINSPOOL_DIR, else ./spool; a document is a
 * new file in its printer's folder, named after the document.
 */
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { const char *pDocName, *pOutputFile, *pDataType; } DOCINFOA;
typedef struct { char folder[PATH_MAX]; FILE *doc; } Printer;

int OpenPrinter(const char *name, Printer **printer, void *defaults)
{
    const char *root = getenv("WINSPOOL_DIR");
    struct stat st;
    Printer *p;
    if (!printer) return 0;
    *printer = NULL;
    if (!name || !*name || strchr(name, '/') || !strcmp(name, ".") || !strcmp(name, "..")) return 0;
    p = calloc(1, sizeof *p);
    if (!p) return 0;
    snprintf(p->folder, sizeof p->folder, "%s/%s", root && *root ? root : "spool", name);
    if (stat(p->folder, &st) != 0 || !S_ISDIR(st.st_mode)) { free(p); return 0; }
    *printer = p;
    return 1;
}

int StartDocPrinter(Printer *p, int level, const DOCINFOA *info)
{
    char name[NAME_MAX], path[PATH_MAX + NAME_MAX + 16];
    char *c;
    int n;
    if (!p || p->doc) return 0;
    snprintf(name, sizeof name, "%s", info && info->pDocName && *info->pDocName ? info->pDocName : "document");
    for (c = name; *c; c++) if (*c == '/') *c = '_';
    for (n = 1; !p->doc && n < 10000; n++) {
        if (n == 1) snprintf(path, sizeof path, "%s/%s", p->folder, name);
        else snprintf(path, sizeof path, "%s/%s.%d", p->folder, name, n);
        p->doc = fopen(path, "wbx");
    }
    return p->doc != NULL;
}

int StartPagePrinter(Printer *p)
{
    return p && p->doc;
}

int WritePrinter(Printer *p, const void *bytes, int count, int *written)
{
    size_t n = 0;
    if (p && p->doc && bytes && count > 0) n = fwrite(bytes, 1, (size_t)count, p->doc);
    if (written) *written = (int)n;
    return p && p->doc && (int)n == count;
}

int EndPagePrinter(Printer *p)
{
    return p && p->doc && fflush(p->doc) == 0;
}

int EndDocPrinter(Printer *p)
{
    int ok;
    if (!p || !p->doc) return 0;
    ok = fclose(p->doc) == 0;
    p->doc = NULL;
    return ok;
}

int ClosePrinter(Printer *p)
{
    if (!p) return 0;
    if (p->doc) fclose(p->doc);
    free(p);
    return 1;
}
