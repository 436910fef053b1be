/* Stand-in for winspool.drv, the Windows print spooler, which Mono does not have. Built by
 * stubs/printer.sh as libwinspool.drv.so; it exports only the calls DllSBPL_C.Print makes.
 * A document is gathered in a temporary file and handed to CUPS as a raw job through `lp`
 * (run without a shell) when it ends. A failure sets a Win32 error code in errno, which Mono
 * reads for SetLastError. */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PRINTER_NAME 1801

typedef struct {
    const uint16_t *pDocName, *pOutputFile, *pDatatype;
} DOC_INFO_1W;

typedef struct {
    char *name, *doc;
    char path[32];
    FILE *job;
} printer;

static int jobs;

/* Mono passes UTF-16 strings for CharSet.Unicode. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0, out;
    char *r, *o;
    iconv_t cd;
    if (s == NULL)
        return NULL;
    while (s[n])
        n++;
    n *= 2;
    out = n * 2 + 1;
    r = o = calloc(1, out);
    cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, (char **)&s, &n, &o, &out);
    iconv_close(cd);
    return r;
}

/* Runs a command without a shell; true when it exits with 0. */
static int run(char *const argv[])
{
    int status;
    pid_t pid = fork();
    if (pid == 0) {
        int null = open("/dev/null", O_WRONLY);
        dup2(null, 1);
        dup2(null, 2);
        execvp(argv[0], argv);
        _exit(127);
    }
    return pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int OpenPrinterW(const uint16_t *name, void **handle, void *defaults)
{
    printer *p;
    char *n = utf8(name);
    char *argv[] = {"lpstat", "-p", n, NULL};
    if (n == NULL || !run(argv)) {
        free(n);
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    p = calloc(1, sizeof *p);
    p->name = n;
    *handle = p;
    return 1;
}

int StartDocPrinterW(void *handle, int level, const DOC_INFO_1W *info)
{
    printer *p = handle;
    int fd;
    strcpy(p->path, "/tmp/winspool-XXXXXX");
    fd = mkstemp(p->path);
    if (fd < 0) {
        errno = ERROR_GEN_FAILURE;
        return 0;
    }
    p->job = fdopen(fd, "wb");
    free(p->doc);
    p->doc = utf8(info->pDocName);
    return ++jobs;
}

int WritePrinter(void *handle, const void *buf, int count, int *written)
{
    printer *p = handle;
    *written = p->job ? (int)fwrite(buf, 1, count, p->job) : 0;
    if (*written != count) {
        errno = ERROR_GEN_FAILURE;
        return 0;
    }
    return 1;
}

int EndDocPrinter(void *handle)
{
    printer *p = handle;
    char *argv[] = {"lp", "-d", p->name, "-o", "raw", "-t", p->doc ? p->doc : "", p->path, NULL};
    int ok = 0;
    if (p->job) {
        ok = fclose(p->job) == 0 && run(argv);
        unlink(p->path);
        p->job = NULL;
    }
    if (!ok)
        errno = ERROR_GEN_FAILURE;
    return ok;
}

int ClosePrinter(void *handle)
{
    printer *p = handle;
    if (p->job) {
        fclose(p->job);
        unlink(p->path);
    }
    free(p->name);
    free(p->doc);
    free(p);
    return 1;
}
