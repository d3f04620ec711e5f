/*
 * Stand-in for the part of the Windows service control manager API (advapi32) that the trace
 * library's ServiceInstaller calls. A service is a file in the services folder
 * (~/.zalbemex/services) holding its program's path; starting it runs
 * the program with Debian's mono-service, whose lock file holds the running service's pid.
 */
#include <errno.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef unsigned short wchar16;

typedef struct {
    int dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
        dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

typedef struct {
    char name[256];
} service_handle;

#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073
#define SERVICE_STOPPED 1
#define SERVICE_START_PENDING 2
#define SERVICE_STOP_PENDING 3
#define SERVICE_RUNNING 4

static service_handle manager_handle;

/* UTF-16 to UTF-8 */
static void to_utf8(const wchar16 *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

static void folder(char *out, size_t size)
{
    snprintf(out, size, "%s/.zalbemex", getenv("HOME") ? getenv("HOME") : "/tmp");
    mkdir(out, 0755);
    strncat(out, "/services", size - strlen(out) - 1);
    mkdir(out, 0755);
}

static void file_of(const char *name, const char *ext, char *out, size_t size)
{
    char dir[1024];
    folder(dir, sizeof dir);
    snprintf(out, size, "%s/%s.%s", dir, name, ext);
}

static int exists(const char *name, const char *ext)
{
    char path[1280];
    file_of(name, ext, path, sizeof path);
    return access(path, F_OK) == 0;
}

static void write_file(const char *name, const char *ext, const char *text)
{
    char path[1280];
    FILE *f;
    file_of(name, ext, path, sizeof path);
    if ((f = fopen(path, "w")) != NULL) {
        fputs(text, f);
        fclose(f);
    }
}

static void remove_file(const char *name, const char *ext)
{
    char path[1280];
    file_of(name, ext, path, sizeof path);
    unlink(path);
}

/* the pid in the service's lock file, when that process runs */
static pid_t running_pid(const char *name)
{
    char path[1280];
    FILE *f;
    int pid = 0;
    file_of(name, "lock", path, sizeof path);
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    if (fscanf(f, "%d", &pid) != 1)
        pid = 0;
    fclose(f);
    return pid > 0 && kill(pid, 0) == 0 ? pid : 0;
}

static int state_of(const char *name)
{
    char path[1280];
    struct stat st;
    if (running_pid(name)) {
        if (exists(name, "stopping"))
            return SERVICE_STOP_PENDING;
        remove_file(name, "starting");
        return SERVICE_RUNNING;
    }
    remove_file(name, "stopping");
    file_of(name, "starting", path, sizeof path);
    if (stat(path, &st) == 0 && time(NULL) - st.st_mtime < 30)
        return SERVICE_START_PENDING;
    return SERVICE_STOPPED;
}

static service_handle *new_handle(const char *name)
{
    service_handle *h = calloc(1, sizeof *h);
    snprintf(h->name, sizeof h->name, "%s", name);
    return h;
}

void *OpenSCManagerW(const wchar16 *machine, const wchar16 *database, int access)
{
    return &manager_handle;
}

void *OpenServiceW(void *manager, const wchar16 *service, int access)
{
    char name[256];
    to_utf8(service, name, sizeof name);
    if (!exists(name, "service")) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return NULL;
    }
    return new_handle(name);
}

void *CreateServiceW(void *manager, const wchar16 *service, const wchar16 *display, int access, int type,
    int start, int error_control, const wchar16 *binary, const wchar16 *group, void *tag,
    const wchar16 *dependencies, const wchar16 *user, const wchar16 *password)
{
    char name[256], path[1024];
    to_utf8(service, name, sizeof name);
    to_utf8(binary, path, sizeof path);
    if (exists(name, "service")) {
        errno = ERROR_SERVICE_EXISTS;
        return NULL;
    }
    write_file(name, "service", path);
    return new_handle(name);
}

int StartServiceW(void *service, int argc, const wchar16 **argv)
{
    service_handle *h = service;
    char program[1024], lock[1280], lock_arg[1300], dir_arg[1100];
    FILE *f;
    pid_t pid;
    file_of(h->name, "service", lock, sizeof lock);
    if ((f = fopen(lock, "r")) == NULL || !fgets(program, sizeof program, f)) {
        if (f) fclose(f);
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return 0;
    }
    fclose(f);
    if (running_pid(h->name))
        return 1;
    /* mono-service leaves its lock file behind, and won't start while one exists */
    remove_file(h->name, "lock");
    file_of(h->name, "lock", lock, sizeof lock);
    snprintf(lock_arg, sizeof lock_arg, "-l:%s", lock);
    snprintf(dir_arg, sizeof dir_arg, "-d:%s", program);
    if (strrchr(dir_arg, '/'))
        *strrchr(dir_arg, '/') = 0;
    remove_file(h->name, "stopping");
    write_file(h->name, "starting", "");
    pid = fork();
    if (pid == 0) {
        setsid();
        execlp("mono-service", "mono-service", lock_arg, dir_arg, program, (char *)NULL);
        _exit(127);
    }
    if (pid < 0)
        return 0;
    waitpid(pid, NULL, 0);
    return 1;
}

int ControlService(void *service, int control, SERVICE_STATUS *status)
{
    service_handle *h = service;
    pid_t pid = running_pid(h->name);
    if (!pid) {
        errno = ERROR_SERVICE_NOT_ACTIVE;
        return 0;
    }
    write_file(h->name, "stopping", "");
    kill(pid, SIGTERM);
    memset(status, 0, sizeof *status);
    status->dwCurrentState = state_of(h->name);
    return 1;
}

int QueryServiceStatus(void *service, SERVICE_STATUS *status)
{
    service_handle *h = service;
    memset(status, 0, sizeof *status);
    status->dwServiceType = 0x10;
    status->dwCurrentState = state_of(h->name);
    return 1;
}

int DeleteService(void *service)
{
    service_handle *h = service;
    remove_file(h->name, "service");
    remove_file(h->name, "starting");
    remove_file(h->name, "stopping");
    return 1;
}

int CloseServiceHandle(void *handle)
{
    if (handle != &manager_handle)
        free(handle);
    return 1;
}
