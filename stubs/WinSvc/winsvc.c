/*
 * Stand-in for the Windows service-control and process-list calls of ALVARIO.Utils.ServiceChecker
 * (advapi32 OpenSCManager/OpenService/QueryServiceStatus/CloseServiceHandle, psapi EnumProcesses/
 * GetModuleBaseName, kernel32 OpenProcess/CloseHandle) on Linux, mapped in by ALVARIO.dll.config.
 * Build: gcc -shared -fPIC -O2 -o stubs/WinSvc/libwinsvc.so stubs/WinSvc/winsvc.c (the library build copies it to bin/).
 * There is no service control manager here: OpenSCManager fails, so a service counts as running
 * when a process runs its program. Processes come from /proc; the module name of a process run
 * by Mono (mono, mono-service) is the file name of the .exe it runs.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

void *OpenSCManager(const char *machine, const char *database, uint32_t access) { return NULL; }
void *OpenService(void *manager, const char *name, uint32_t access) { return NULL; }
int QueryServiceStatus(void *service, void *status) { return 0; }
int CloseServiceHandle(void *handle) { return 1; }
int CloseHandle(void *handle) { return 1; }

int EnumProcesses(uint32_t *ids, uint32_t cb, uint32_t *needed)
{
    DIR *dir = opendir("/proc");
    uint32_t count = 0, max = cb / sizeof(uint32_t);
    struct dirent *entry;
    if (dir == NULL) return 0;
    while ((entry = readdir(dir)) != NULL && count < max)
    {
        if (isdigit((unsigned char)entry->d_name[0])) ids[count++] = (uint32_t)strtoul(entry->d_name, NULL, 10);
    }
    closedir(dir);
    *needed = count * sizeof(uint32_t);
    return 1;
}

/* The handle of a process is its id; 0 when the process is gone. */
void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    char path[64];
    FILE *f;
    snprintf(path, sizeof(path), "/proc/%u/cmdline", pid);
    if (pid == 0 || (f = fopen(path, "r")) == NULL) return NULL;
    fclose(f);
    return (void *)(uintptr_t)pid;
}

static const char *base_name(const char *path)
{
    const char *slash = strrchr(path, '/');
    return slash ? slash + 1 : path;
}

static int ends_with_exe(const char *s)
{
    size_t n = strlen(s);
    return n > 4 && strcasecmp(s + n - 4, ".exe") == 0;
}

int GetModuleBaseName(void *process, void *module, char *name, int size)
{
    char path[64], args[4096];
    const char *result, *arg;
    size_t len;
    FILE *f;
    snprintf(path, sizeof(path), "/proc/%u/cmdline", (uint32_t)(uintptr_t)process);
    if ((f = fopen(path, "r")) == NULL) return 0;
    len = fread(args, 1, sizeof(args) - 1, f);
    fclose(f);
    if (len == 0 || size <= 0) return 0;
    args[len] = '\0';

    result = base_name(args);
    if (strncmp(result, "mono", 4) == 0)
    {
        /* First program argument ending in .exe that is not mono-service itself. */
        for (arg = args + strlen(args) + 1; arg < args + len; arg += strlen(arg) + 1)
        {
            if (arg[0] == '-' || !ends_with_exe(arg)) continue;
            if (strncasecmp(base_name(arg), "mono-service", 12) == 0) continue;
            result = base_name(arg);
            break;
        }
    }
    strncpy(name, result, (size_t)size - 1);
    name[size - 1] = '\0';
    return (int)strlen(name);
}
