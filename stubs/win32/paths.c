/* Stand-in for the Windows file system's paths, preloaded with kernel32.c: on Windows a backslash
 * separates folders. MONO_IOMAP=all makes Mono's own file calls take such paths, but the calls
 * that Mono hands to libmono-native (Directory.Exists, File.Move, Directory.GetFiles, ...) reach
 * the C library unchanged. These wrappers turn every backslash into a slash first, and mkdir
 * makes the missing parents that a path joined with backslashes hides from Mono. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <dirent.h>
#include <unistd.h>
#include <utime.h>

#define MAP(p, buf) (strchr(p, '\\') ? unix_path(p, buf) : p)
#define REAL(name) static __typeof__(name) *real; if (!real) real = dlsym(RTLD_NEXT, #name)

static const char *unix_path(const char *path, char *buf)
{
    snprintf(buf, 4096, "%s", path);
    for (char *p = buf; *p; p++)
        if (*p == '\\')
            *p = '/';
    return buf;
}

int open(const char *path, int flags, ...)
{
    char buf[4096];
    va_list ap;
    va_start(ap, flags);
    mode_t mode = (flags & (O_CREAT | O_TMPFILE)) ? va_arg(ap, mode_t) : 0;
    va_end(ap);
    REAL(open);
    return real(MAP(path, buf), flags, mode);
}

int stat(const char *path, struct stat *st)
{
    char buf[4096];
    REAL(stat);
    return real(MAP(path, buf), st);
}

int lstat(const char *path, struct stat *st)
{
    char buf[4096];
    REAL(lstat);
    return real(MAP(path, buf), st);
}

int access(const char *path, int mode)
{
    char buf[4096];
    REAL(access);
    return real(MAP(path, buf), mode);
}

int mkdir(const char *path, mode_t mode)
{
    char buf[4096];
    REAL(mkdir);
    const char *p = MAP(path, buf);
    int rc = real(p, mode);
    if (rc != 0 && errno == ENOENT && p == buf) {
        for (char *s = buf + 1; *s; s++)
            if (*s == '/') {
                *s = '\0';
                real(buf, mode);
                *s = '/';
            }
        rc = real(buf, mode);
    }
    return rc;
}

int rmdir(const char *path)
{
    char buf[4096];
    REAL(rmdir);
    return real(MAP(path, buf));
}

int unlink(const char *path)
{
    char buf[4096];
    REAL(unlink);
    return real(MAP(path, buf));
}

int rename(const char *from, const char *to)
{
    char a[4096], b[4096];
    REAL(rename);
    return real(MAP(from, a), MAP(to, b));
}

int link(const char *from, const char *to)
{
    char a[4096], b[4096];
    REAL(link);
    return real(MAP(from, a), MAP(to, b));
}

DIR *opendir(const char *path)
{
    char buf[4096];
    REAL(opendir);
    return real(MAP(path, buf));
}

int chmod(const char *path, mode_t mode)
{
    char buf[4096];
    REAL(chmod);
    return real(MAP(path, buf), mode);
}

char *realpath(const char *path, char *resolved)
{
    char buf[4096];
    REAL(realpath);
    return real(MAP(path, buf), resolved);
}

int utime(const char *path, const struct utimbuf *times)
{
    char buf[4096];
    REAL(utime);
    return real(MAP(path, buf), times);
}

int utimes(const char *path, const struct timeval times[2])
{
    char buf[4096];
    REAL(utimes);
    return real(MAP(path, buf), times);
}
