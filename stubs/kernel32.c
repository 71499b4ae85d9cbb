/* Stand-in for the Windows kernel32 file calls the program makes (CreateFileW, ReadFile, ...).
   \\.\PhysicalDriveN opens the N-th *.img file (sorted by name) of the folder in DISK_IMAGES. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct
{
    int fd;
} Handle;

#define INVALID ((void *)-1)

static int cmp_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Builds the path of disk image n into out; returns 0 on success. */
static int disk_image_path(int n, char *out, size_t size)
{
    const char *folder = getenv("DISK_IMAGES");
    DIR *dir;
    struct dirent *entry;
    char *names[256];
    int count = 0, i, result = -1;

    if (folder == NULL || (dir = opendir(folder)) == NULL)
    {
        return -1;
    }
    while ((entry = readdir(dir)) != NULL && count < 256)
    {
        size_t len = strlen(entry->d_name);
        if (len > 4 && strcmp(entry->d_name + len - 4, ".img") == 0)
        {
            names[count++] = strdup(entry->d_name);
        }
    }
    closedir(dir);
    qsort(names, count, sizeof(char *), cmp_names);
    if (n >= 0 && n < count)
    {
        snprintf(out, size, "%s/%s", folder, names[n]);
        result = 0;
    }
    for (i = 0; i < count; i++)
    {
        free(names[i]);
    }
    return result;
}

/* Turns a UTF-16LE Windows name into a path of this machine; returns 0 on success. */
static int map_name(const uint16_t *wname, char *out, size_t size)
{
    char name[4096];
    size_t i = 0, j = 0;
    const char *p;

    /* Characters above 0x7F are written as UTF-8. */
    for (i = 0; wname[i] != 0 && j + 4 < sizeof(name); i++)
    {
        unsigned c = wname[i];
        if (c < 0x80)
        {
            name[j++] = (char)c;
        }
        else if (c < 0x800)
        {
            name[j++] = (char)(0xC0 | (c >> 6));
            name[j++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            name[j++] = (char)(0xE0 | (c >> 12));
            name[j++] = (char)(0x80 | ((c >> 6) & 0x3F));
            name[j++] = (char)(0x80 | (c & 0x3F));
        }
    }
    name[j] = 0;
    if (strncasecmp(name, "\\\\.\\PhysicalDrive", 17) == 0)
    {
        return disk_image_path(atoi(name + 17), out, size);
    }
    p = strncmp(name, "\\\\?\\", 4) == 0 ? name + 4 : name;
    for (i = 0; p[i] != 0 && i + 1 < size; i++)
    {
        out[i] = p[i] == '\\' ? '/' : p[i];
    }
    out[i] = 0;
    return 0;
}

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *sec,
                  uint32_t disposition, uint32_t flags, void *templ)
{
    char path[4096];
    int mode, fd;
    Handle *h;

    if (map_name(name, path, sizeof(path)) != 0)
    {
        errno = ENOENT;
        return INVALID;
    }
    /* GENERIC_ALL 0x10000000 counts as read and write. */
    if ((access & 0x10000000) != 0 || (access & 0xC0000000) == 0xC0000000)
    {
        mode = O_RDWR;
    }
    else
    {
        mode = (access & 0x40000000) != 0 ? O_WRONLY : O_RDONLY;
    }
    if (disposition == 2)
    {
        mode |= O_CREAT | O_TRUNC;
    }
    fd = open(path, mode, 0666);
    if (fd < 0)
    {
        /* The caller reads errno as a Win32 error code: give access errors Win32's number 5. */
        if (errno == EACCES || errno == EPERM)
        {
            errno = 5;
        }
        return INVALID;
    }
    h = malloc(sizeof(Handle));
    h->fd = fd;
    errno = 0;
    return h;
}

int ReadFile(void *handle, uint8_t *buf, int count, int *read_count, int overlapped)
{
    Handle *h = handle;
    int done = 0;

    while (done < count)
    {
        ssize_t n = read(h->fd, buf + done, count - done);
        if (n < 0 && errno == EINTR)
        {
            continue;
        }
        if (n < 0)
        {
            return 0;
        }
        if (n == 0)
        {
            break;
        }
        done += (int)n;
    }
    if (read_count != NULL)
    {
        *read_count = done;
    }
    return 1;
}

int WriteFile(void *handle, const uint8_t *buf, int count, int *written, int overlapped)
{
    Handle *h = handle;
    int done = 0;

    if (written != NULL)
    {
        *written = 0;
    }
    while (done < count)
    {
        ssize_t n = write(h->fd, buf + done, count - done);
        if (n < 0 && errno == EINTR)
        {
            continue;
        }
        if (n <= 0)
        {
            return 0;
        }
        done += (int)n;
        if (written != NULL)
        {
            *written = done;
        }
    }
    return 1;
}

int SetFilePointerEx(void *handle, int64_t distance, int64_t *new_pos, uint32_t method)
{
    Handle *h = handle;
    int whence = method == 1 ? SEEK_CUR : method == 2 ? SEEK_END : SEEK_SET;
    off_t pos = lseek(h->fd, (off_t)distance, whence);

    if (pos < 0)
    {
        return 0;
    }
    if (new_pos != NULL)
    {
        *new_pos = pos;
    }
    return 1;
}

/* Closes the file and releases the handle. */
int CloseHandle(void *handle)
{
    Handle *h = handle;
    int closed;

    if (handle == NULL || handle == INVALID)
    {
        errno = EBADF;
        return 0;
    }
    closed = close(h->fd) == 0;
    free(h);
    return closed;
}

/* FILETIME: 100 ns ticks since 1601-01-01; 11644473600 s lie between 1601 and 1970. */
static struct timespec filetime_to_timespec(const int64_t *ft)
{
    struct timespec ts;

    if (ft == NULL || *ft == 0)
    {
        ts.tv_sec = 0;
        ts.tv_nsec = UTIME_OMIT;
        return ts;
    }
    ts.tv_sec = (time_t)(*ft / 10000000 - 11644473600LL);
    ts.tv_nsec = (long)(*ft % 10000000) * 100;
    return ts;
}

int SetFileTime(void *handle, const int64_t *creation, const int64_t *access, const int64_t *write_time)
{
    Handle *h = handle;
    struct timespec times[2];

    times[0] = filetime_to_timespec(access);
    times[1] = filetime_to_timespec(write_time);
    return futimens(h->fd, times) == 0;
}

int CreateDirectoryW(const uint16_t *name, void *sec)
{
    char path[4096];

    if (map_name(name, path, sizeof(path)) != 0)
    {
        return 0;
    }
    return mkdir(path, 0777) == 0;
}
