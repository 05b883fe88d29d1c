/*
 * Stand-in for the Windows calls DriveMaker makes through P/Invoke (mpr.dll and kernel32.dll),
 * for running the program under Mono on Linux. The program's App.config maps both DLL names here
 * with <dllmap>.
 *
 * mpr:      WNetAddConnection2W, WNetCancelConnection2W, WNetOpenEnumW, WNetEnumResourceW and
 *           WNetCloseEnum keep a table of this process's connections (local name -> remote name,
 *           user); nothing is mounted.
 * kernel32: FormatMessageW gives the system text of the Windows error codes these calls report.
 *           CreateFileW, GetFileSizeEx, CloseHandle and DeleteFileW go through Mono's own file
 *           calls (System.IO.MonoIO, reached with the embedding API that the mono executable
 *           exports), so the handles are ones new FileStream(IntPtr, FileAccess) accepts and the
 *           errors are Windows codes. A leading \\?\ is stripped; the rest is a Linux path.
 *
 * Strings are UTF-16, as Mono passes CharSet.Unicode strings. Errors are left in errno, which is
 * what Marshal.GetLastWin32Error reads under Mono.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

typedef struct {
    uint32_t dwScope, dwType, dwDisplayType, dwUsage;
    wchar16 *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEW;

struct conn { wchar16 *local, *remote, *user; uint32_t type; };
struct enumeration { int count, next; struct conn items[64]; };

static struct conn conns[64];
static int nconns;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static uint32_t last_error(uint32_t code) { errno = code; return code; }

static size_t len16(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static wchar16 *dup16(const wchar16 *s)
{
    size_t n = (len16(s) + 1) * sizeof(wchar16);
    wchar16 *d = malloc(n);
    if (s) memcpy(d, s, n); else d[0] = 0;
    return d;
}

/* Device and share names compare without regard to ASCII case, as on Windows. */
static int same16(const wchar16 *a, const wchar16 *b)
{
    static const wchar16 empty = 0;
    if (!a) a = &empty;
    if (!b) b = &empty;
    for (; *a && *b; a++, b++) {
        wchar16 x = (*a >= 'a' && *a <= 'z') ? *a - 32 : *a, y = (*b >= 'a' && *b <= 'z') ? *b - 32 : *b;
        if (x != y) return 0;
    }
    return *a == *b;
}

uint32_t WNetAddConnection2W(NETRESOURCEW *r, const wchar16 *password, const wchar16 *user, uint32_t flags)
{
    uint32_t code = 0;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nconns; i++)
        if (len16(r->lpLocalName) && same16(conns[i].local, r->lpLocalName)) code = 85;   /* ERROR_ALREADY_ASSIGNED */
    if (!code && nconns == 64) code = 8;                                                  /* ERROR_NOT_ENOUGH_MEMORY */
    if (!code) {
        struct conn c = { dup16(r->lpLocalName), dup16(r->lpRemoteName), dup16(user), r->dwType };
        conns[nconns++] = c;
    }
    pthread_mutex_unlock(&lock);
    return last_error(code);
}

/* name is a local device name or, for a connection without one, the remote name. */
uint32_t WNetCancelConnection2W(const wchar16 *name, uint32_t flags, int32_t force)
{
    uint32_t code = 2250;                                                                 /* ERROR_NOT_CONNECTED */
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nconns; i++) {
        if (same16(conns[i].local, name) || (!len16(conns[i].local) && same16(conns[i].remote, name))) {
            free(conns[i].local); free(conns[i].remote); free(conns[i].user);
            conns[i] = conns[--nconns];
            code = 0;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return last_error(code);
}

/* The container NETRESOURCEW is not read. Every scope lists the current connections. */
uint32_t WNetOpenEnumW(uint32_t scope, uint32_t type, uint32_t usage, const NETRESOURCEW *container, void **handle)
{
    struct enumeration *e = calloc(1, sizeof *e);
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nconns; i++) {
        if (type == 0 || conns[i].type == type) {
            struct conn c = { dup16(conns[i].local), dup16(conns[i].remote), dup16(conns[i].user), conns[i].type };
            e->items[e->count++] = c;
        }
    }
    pthread_mutex_unlock(&lock);
    *handle = e;
    return last_error(0);
}

/* Entries go to the start of the buffer, their strings to its end, as many as count and size allow. */
uint32_t WNetEnumResourceW(void *handle, uint32_t *count, void *buffer, uint32_t *size)
{
    struct enumeration *e = handle;
    char *lo = buffer, *hi = (char *)buffer + *size;
    uint32_t n = 0;
    if (!e) return last_error(6);                                                               /* ERROR_INVALID_HANDLE */
    if (e->next >= e->count) { *count = 0; return last_error(259); }                           /* ERROR_NO_MORE_ITEMS */
    for (; n < *count && e->next < e->count; n++, e->next++) {
        struct conn *c = &e->items[e->next];
        size_t local = (len16(c->local) + 1) * 2, remote = (len16(c->remote) + 1) * 2;
        NETRESOURCEW *r = (NETRESOURCEW *)lo;
        if (sizeof *r + local + remote > (size_t)(hi - lo)) {
            if (n == 0) { *size = sizeof *r + local + remote; return last_error(234); }       /* ERROR_MORE_DATA */
            break;
        }
        lo += sizeof *r;
        memset(r, 0, sizeof *r);
        r->dwScope = 1;                                                                   /* RESOURCE_CONNECTED */
        r->dwType = c->type;
        r->dwDisplayType = 3;                                                             /* RESOURCEDISPLAYTYPE_SHARE */
        r->dwUsage = 1;                                                                   /* RESOURCEUSAGE_CONNECTABLE */
        hi -= remote; memcpy(hi, c->remote, remote); r->lpRemoteName = (wchar16 *)hi;
        hi -= local; memcpy(hi, c->local, local); r->lpLocalName = (wchar16 *)hi;
    }
    *count = n;
    return last_error(0);
}

uint32_t WNetCloseEnum(void *handle)
{
    struct enumeration *e = handle;
    int i;
    if (!e) return last_error(6);
    for (i = 0; i < e->count; i++) { free(e->items[i].local); free(e->items[i].remote); free(e->items[i].user); }
    free(e);
    return last_error(0);
}

static const struct { uint32_t code; const char *text; } messages[] = {
    { 0, "The operation completed successfully." },
    { 1, "Incorrect function." },
    { 2, "The system cannot find the file specified." },
    { 3, "The system cannot find the path specified." },
    { 4, "The system cannot open the file." },
    { 5, "Access is denied." },
    { 6, "The handle is invalid." },
    { 8, "Not enough memory resources are available to process this command." },
    { 15, "The system cannot find the drive specified." },
    { 17, "The system cannot move the file to a different disk drive." },
    { 18, "There are no more files." },
    { 29, "The system cannot write to the specified device." },
    { 30, "The system cannot read from the specified device." },
    { 31, "A device attached to the system is not functioning." },
    { 32, "The process cannot access the file because it is being used by another process." },
    { 33, "The process cannot access the file because another process has locked a portion of the file." },
    { 39, "The disk is full." },
    { 50, "The request is not supported." },
    { 80, "The file exists." },
    { 82, "The directory or file cannot be created." },
    { 85, "The local device name is already in use." },
    { 87, "The parameter is incorrect." },
    { 109, "The pipe has been ended." },
    { 111, "The file name is too long." },
    { 112, "There is not enough space on the disk." },
    { 122, "The data area passed to a system call is too small." },
    { 123, "The filename, directory name, or volume label syntax is incorrect." },
    { 145, "The directory is not empty." },
    { 183, "Cannot create a file when that file already exists." },
    { 206, "The filename or extension is too long." },
    { 234, "More data is available." },
    { 259, "No more data is available." },
    { 267, "The directory name is invalid." },
    { 2250, "This network connection does not exist." },
};

/* Only FORMAT_MESSAGE_FROM_SYSTEM (0x1000) is served; the text ends with CRLF as on Windows. */
uint32_t FormatMessageW(uint32_t flags, const void *source, uint32_t id, uint32_t language, wchar16 *buffer, uint32_t size, void *arguments)
{
    size_t i, n;
    const char *text = NULL;
    for (i = 0; i < sizeof messages / sizeof messages[0]; i++)
        if (messages[i].code == id) text = messages[i].text;
    if (!(flags & 0x1000) || !text) { errno = 317; return 0; }                            /* ERROR_MR_MID_NOT_FOUND */
    n = strlen(text);
    if (n + 3 > size) { errno = 122; return 0; }                                          /* ERROR_INSUFFICIENT_BUFFER */
    for (i = 0; i < n; i++) buffer[i] = (unsigned char)text[i];
    buffer[n] = '\r'; buffer[n + 1] = '\n'; buffer[n + 2] = 0;
    return n + 2;
}

/* The mono executable's embedding API. */
void *mono_get_corlib(void);
void *mono_class_from_name(void *image, const char *name_space, const char *name);
void *mono_method_desc_new(const char *name, int include_namespace);
void *mono_method_desc_search_in_class(void *desc, void *klass);
void mono_method_desc_free(void *desc);
void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
void *mono_string_from_utf16(wchar16 *data);
void *mono_object_unbox(void *obj);

/* Calls the static System.IO.MonoIO method named by signature and returns its unboxed result. */
static void *monoio(void **method, const char *signature, void **args)
{
    if (!*method) {
        char name[256];
        void *desc;
        snprintf(name, sizeof name, "System.IO.MonoIO:%s", signature);
        desc = mono_method_desc_new(name, 1);
        *method = mono_method_desc_search_in_class(desc, mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO"));
        mono_method_desc_free(desc);
    }
    return mono_object_unbox(mono_runtime_invoke(*method, NULL, args, NULL));
}

static void *path(const wchar16 *name)
{
    static const wchar16 prefix[] = { '\\', '\\', '?', '\\' };
    if (len16(name) >= 4 && memcmp(name, prefix, sizeof prefix) == 0) name += 4;
    return mono_string_from_utf16((wchar16 *)name);
}

/* Access takes GENERIC_READ/GENERIC_WRITE or FILE_READ_DATA (1)/FILE_WRITE_DATA (2). Share mode and
 * creation disposition have the values of FileShare and FileMode; of the flags, those FileOptions
 * shares are passed on. */
void *CreateFileW(const wchar16 *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    static void *method;
    int32_t mode = disposition, rights = ((access & 0x80000001) ? 1 : 0) | ((access & 0x40000002) ? 2 : 0);
    int32_t sharing = share, options = flags & 0xDC000000, error = 0;
    void *args[] = { path(name), &mode, &rights, &sharing, &options, &error };
    void *handle = *(void **)monoio(&method, "Open(string,System.IO.FileMode,System.IO.FileAccess,System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)", args);
    errno = error;
    return handle;
}

int32_t GetFileSizeEx(void *handle, int64_t *size)
{
    static void *method;
    int32_t error = 0;
    void *args[] = { &handle, &error };
    int64_t length = *(int64_t *)monoio(&method, "GetLength(intptr,System.IO.MonoIOError&)", args);
    errno = error;
    if (error) return 0;
    *size = length;
    return 1;
}

int32_t CloseHandle(void *handle)
{
    static void *method;
    int32_t error = 0;
    void *args[] = { &handle, &error };
    int32_t closed = *(uint8_t *)monoio(&method, "Close(intptr,System.IO.MonoIOError&)", args);
    errno = error;
    return closed;
}

int32_t DeleteFileW(const wchar16 *name)
{
    static void *method;
    int32_t error = 0;
    void *args[] = { path(name), &error };
    int32_t deleted = *(uint8_t *)monoio(&method, "DeleteFile(string,System.IO.MonoIOError&)", args);
    errno = error;
    return deleted;
}
