/*
 * Stand-in for Windows (kernel32.dll and ole32.dll) on machines that lack it; never used on
 * Windows. The library's build compiles it with gcc when it does not build on Windows, and the
 * Mono dllmap in Com.weldaVo.iwCommandUtilities.dll.config points both DLLs at it. It holds only
 * the entries that NativeMethods declares, with Windows' meaning.
 *
 * A named stream "file:name" (an alternate data stream, or a stream of a compound file) is kept
 * as the plain file of that name beside the file. A handle is a file descriptor.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int32_t HRESULT;
typedef uint32_t ULONG;

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define STGM_SHARE_EXCLUSIVE 0x10u
#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define STG_E_FILENOTFOUND ((HRESULT)0x80030002)
#define STG_E_ACCESSDENIED ((HRESULT)0x80030005)
#define STG_E_SHAREVIOLATION ((HRESULT)0x80030020)
#define STG_E_FILEALREADYEXISTS ((HRESULT)0x80030050)

/* UTF-16 text from the managed side as UTF-8 for the file system; the caller frees it. */
static char *utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(3 * n + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = c;
        } else if (c < 0x800) {
            *p++ = 0xC0 | c >> 6;
            *p++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *p++ = 0xE0 | c >> 12;
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | c >> 18;
            *p++ = 0x80 | (c >> 12 & 0x3F);
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return out;
}

static int open_file(const char *path, int flags)
{
    int fd = open(path, flags | O_CLOEXEC, 0666);
    if (fd == 0) { /* 0 is no valid handle on Windows */
        fd = fcntl(0, F_DUPFD_CLOEXEC, 1);
        close(0);
    }
    return fd;
}

static int open_path(const WCHAR *name, int flags)
{
    char *path = utf8(name);
    int fd = open_file(path, flags);
    free(path);
    return fd;
}

/* NTFS keeps one set of times per file, a named stream's among them: cuts a stream's path
   "file:name" to its file's and answers 1, or answers 0 for a path that names no stream. */
static int stream_file(char *path)
{
    char *colon = strrchr(path, ':'), *slash = strrchr(path, '/');
    if (!colon || (slash && colon < slash))
        return 0;
    *colon = 0;
    return 1;
}

/* ---- kernel32 ---- */

intptr_t CreateFileW(const WCHAR *name, uint32_t access, uint32_t share, void *security,
                     uint32_t disposition, uint32_t flags, void *templateFile)
{
    /* CREATE_NEW, CREATE_ALWAYS, OPEN_EXISTING, OPEN_ALWAYS, TRUNCATE_EXISTING */
    static const int create[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    if (disposition < 1 || disposition > 5) {
        errno = EINVAL;
        return -1;
    }
    int mode = !(access & GENERIC_WRITE) ? O_RDONLY : (access & GENERIC_READ) ? O_RDWR : O_WRONLY;
    return open_path(name, mode | create[disposition]);
}

int WriteFile(intptr_t handle, const void *buffer, uint32_t count, uint32_t *written, void *overlapped)
{
    uint32_t done = 0;
    while (done < count) {
        ssize_t n = write((int)handle, (const char *)buffer + done, count - done);
        if (n < 0)
            break;
        done += n;
    }
    *written = done;
    return done == count;
}

uint32_t ReadFile(intptr_t handle, void *buffer, uint32_t count, uint32_t *read_count, void *overlapped)
{
    ssize_t n = read((int)handle, buffer, count);
    *read_count = n < 0 ? 0 : n;
    return n >= 0;
}

int CloseHandle(intptr_t handle)
{
    if (handle == 0 || handle == -1) {
        errno = EBADF;
        return 0;
    }
    return close((int)handle) == 0;
}

int DeleteFileW(const WCHAR *name)
{
    char *path = utf8(name);
    int ok = unlink(path) == 0;
    if (ok && stream_file(path)) { /* deleting a stream changes its file */
        struct timespec now[2] = { { 0, UTIME_OMIT }, { 0, UTIME_NOW } };
        utimensat(AT_FDCWD, path, now, 0);
    }
    free(path);
    return ok;
}

int32_t GetFileAttributesW(const WCHAR *name)
{
    struct stat st;
    char *path = utf8(name);
    int found = stat(path, &st) == 0;
    free(path);
    return !found ? -1 : S_ISDIR(st.st_mode) ? 0x10 /* DIRECTORY */ : 0x80 /* NORMAL */;
}

void RtlZeroMemory(void *dest, uint32_t size)
{
    memset(dest, 0, size);
}

typedef struct {
    int64_t CreationTime, LastAccessTime, LastWriteTime, ChangeTime;
    uint32_t FileAttributes;
} FILE_BASIC_INFO;

/* A FILETIME (100 ns since 1601) as a timespec; 0 leaves the time as it is. */
static struct timespec file_time(int64_t t)
{
    struct timespec ts = { 0, UTIME_OMIT };
    if (t != 0) {
        ts.tv_sec = t / 10000000 - 11644473600LL;
        ts.tv_nsec = t % 10000000 * 100;
    }
    return ts;
}

int SetFileInformationByHandle(intptr_t handle, int infoClass, const FILE_BASIC_INFO *info, uint32_t size)
{
    if (infoClass != 0 /* FileBasicInfo */ || size < sizeof(FILE_BASIC_INFO)) {
        errno = EINVAL;
        return 0;
    }
    struct timespec times[2] = { file_time(info->LastAccessTime), file_time(info->LastWriteTime) };
    char link[32], path[4096];
    snprintf(link, sizeof link, "/proc/self/fd/%d", (int)handle);
    ssize_t n = readlink(link, path, sizeof path - 1);
    if (n > 0 && (path[n] = 0, stream_file(path))) /* a stream's times are its file's */
        return utimensat(AT_FDCWD, path, times, 0) == 0;
    return futimens((int)handle, times) == 0;
}

/* ---- ole32: IStorage and IStream as COM objects (IUnknown vtables) ---- */

typedef struct {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    void **vtbl;
    ULONG refs;
    uint32_t iid; /* Data1 of IID_IStorage or IID_IStream */
    int fd;       /* a stream's file, or the file a storage holds locked */
    char *path;   /* a storage's file */
} Object;

typedef struct {
    WCHAR *pwcsName;
    uint32_t type;
    uint64_t cbSize;
    uint32_t times[6];
    uint32_t grfMode, grfLocksSupported;
    uint8_t clsid[16];
    uint32_t grfStateBits, reserved;
} STATSTG;

static HRESULT NotImplemented(void)
{
    return E_NOTIMPL;
}

/* IUnknown is 00000000-0000-0000-C000-000000000046, IStorage ...0B-..., IStream ...0C-... */
static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    *out = NULL;
    if ((iid->Data1 != 0 && iid->Data1 != self->iid) || iid->Data2 || iid->Data3 || memcmp(iid->Data4, tail, 8))
        return E_NOINTERFACE;
    self->refs++;
    *out = self;
    return S_OK;
}

static ULONG AddRef(Object *self)
{
    return ++self->refs;
}

static ULONG Release(Object *self)
{
    ULONG refs = --self->refs;
    if (refs == 0) {
        if (self->fd >= 0)
            close(self->fd);
        free(self->path);
        free(self);
    }
    return refs;
}

static Object *new_object(void **vtbl, uint32_t iid, int fd, char *path)
{
    Object *o = malloc(sizeof(Object));
    *o = (Object){ vtbl, 1, iid, fd, path };
    return o;
}

static HRESULT Stream_Read(Object *self, void *buffer, ULONG count, ULONG *read_count)
{
    ULONG done = 0;
    ssize_t n;
    while (done < count && (n = read(self->fd, (char *)buffer + done, count - done)) > 0)
        done += n;
    if (read_count)
        *read_count = done;
    return S_OK;
}

static HRESULT Stream_Write(Object *self, const void *buffer, ULONG count, ULONG *written)
{
    uint32_t done;
    int ok = WriteFile(self->fd, buffer, count, &done, NULL);
    if (written)
        *written = done;
    return ok ? S_OK : STG_E_ACCESSDENIED;
}

static HRESULT Stream_Seek(Object *self, int64_t move, uint32_t origin, uint64_t *position)
{
    off_t at = lseek(self->fd, move, origin); /* STREAM_SEEK_SET, _CUR, _END are SEEK_SET, _CUR, _END */
    if (at < 0)
        return STG_E_ACCESSDENIED;
    if (position)
        *position = at;
    return S_OK;
}

static HRESULT Stream_Stat(Object *self, STATSTG *stat, uint32_t flag)
{
    struct stat st;
    memset(stat, 0, sizeof *stat);
    if (fstat(self->fd, &st) != 0)
        return STG_E_ACCESSDENIED;
    stat->type = 2; /* STGTY_STREAM */
    stat->cbSize = st.st_size;
    return S_OK;
}

/* QueryInterface, AddRef, Release, Read, Write, Seek, SetSize, CopyTo, Commit, Revert,
   LockRegion, UnlockRegion, Stat, Clone */
static void *StreamVtbl[] = {
    QueryInterface, AddRef, Release, Stream_Read, Stream_Write, Stream_Seek, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented, Stream_Stat,
    NotImplemented
};

static HRESULT open_stream(Object *self, const WCHAR *name, int flags, Object **out)
{
    char *stream = utf8(name);
    char *path = malloc(strlen(self->path) + strlen(stream) + 2);
    strcat(strcat(strcpy(path, self->path), ":"), stream);
    int fd = open_file(path, flags);
    int missing = errno == ENOENT;
    free(stream);
    free(path);
    *out = fd < 0 ? NULL : new_object(StreamVtbl, 0xC, fd, NULL);
    return fd >= 0 ? S_OK : missing ? STG_E_FILENOTFOUND : STG_E_ACCESSDENIED;
}

static HRESULT Storage_CreateStream(Object *self, const WCHAR *name, uint32_t mode, uint32_t reserved1,
                                    uint32_t reserved2, Object **out)
{
    return open_stream(self, name, O_RDWR | O_CREAT | O_TRUNC, out);
}

static HRESULT Storage_OpenStream(Object *self, const WCHAR *name, void *reserved1, uint32_t mode,
                                  uint32_t reserved2, Object **out)
{
    return open_stream(self, name, (mode & 3) ? O_RDWR : O_RDONLY, out); /* STGM_WRITE, STGM_READWRITE */
}

/* Streams are written straight to their files, so there is nothing left to commit. */
static HRESULT Storage_Commit(Object *self, uint32_t flags)
{
    return S_OK;
}

/* QueryInterface, AddRef, Release, CreateStream, OpenStream, CreateStorage, OpenStorage, CopyTo,
   MoveElementTo, Commit, Revert, EnumElements, DestroyElement, RenameElement, SetElementTimes,
   SetClass, SetStateBits, Stat */
static void *StorageVtbl[] = {
    QueryInterface, AddRef, Release, Storage_CreateStream, Storage_OpenStream, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, Storage_Commit, NotImplemented, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented
};

HRESULT StgOpenStorage(const WCHAR *name, void *priority, uint32_t mode, void *exclude, uint32_t reserved,
                       Object **out)
{
    static const uint8_t signature[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    uint8_t head[8];
    *out = NULL;
    char *path = utf8(name);
    int fd = open_file(path, O_RDONLY);
    ssize_t n = fd < 0 ? -1 : read(fd, head, sizeof head);
    if (n != sizeof head || memcmp(head, signature, sizeof head) != 0) {
        if (fd >= 0)
            close(fd);
        free(path);
        /* STG_E_FILEALREADYEXISTS is Windows' answer for a file that is no compound file */
        return fd < 0 ? STG_E_FILENOTFOUND : STG_E_FILEALREADYEXISTS;
    }
    /* The storage holds the file locked until its last Release: STGM_SHARE_EXCLUSIVE shuts out
       every other opening, as on Windows, even one in the same process. */
    if (flock(fd, ((mode & STGM_SHARE_EXCLUSIVE) ? LOCK_EX : LOCK_SH) | LOCK_NB) != 0) {
        close(fd);
        free(path);
        return STG_E_SHAREVIOLATION;
    }
    *out = new_object(StorageVtbl, 0xB, fd, path);
    return S_OK;
}
