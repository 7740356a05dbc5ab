/*
 * Stand-in for the Windows credential prompt and logon check of ALVARIO.Forms.CredentialsDialog
 * (credui CredUIPromptForWindowsCredentials/CredUnPackAuthenticationBuffer, ole32 CoTaskMemFree,
 * advapi32 LogonUser) on Linux, mapped in by ALVARIO.dll.config. There is no Windows logon here:
 * - the prompt answers with the credentials the tester gives in ALVARIO_LOGON ("DOMAIN\user:password"
 *   or "user:password" for a local account of this machine); without it the prompt counts as
 *   cancelled (ERROR_CANCELLED);
 * - LogonUser checks them against the accounts listed, one "DOMAIN\user:password" or "user:password"
 *   a line, in the file named by ALVARIO_LOGON_ACCOUNTS; anything else fails with
 *   ERROR_LOGON_FAILURE (1326), as LogonUser does for a wrong user name or password.
 * Build: gcc -shared -fPIC -O2 -o stubs/WinLogon/libwinlogon.so stubs/WinLogon/winlogon.c
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ERROR_LOGON_FAILURE 1326
#define ERROR_CANCELLED 1223

int CredUIPromptForWindowsCredentials(void *info, int authError, uint32_t *authPackage, void *inBuffer, uint32_t inSize,
                                      void **outBuffer, uint32_t *outSize, int *save, int flags)
{
    const char *given = getenv("ALVARIO_LOGON");
    if (given == NULL || strchr(given, ':') == NULL) return ERROR_CANCELLED;
    *outBuffer = strdup(given);
    *outSize = (uint32_t)strlen(given) + 1;
    return 0;
}

static int copy_out(char *target, int *max, const char *from, size_t length)
{
    if (length + 1 > (size_t)*max) return 0;
    memcpy(target, from, length);
    target[length] = '\0';
    return 1;
}

/* The buffer holds "DOMAIN\user:password" or "user:password"; without a domain the account is a local
 * one and its domain the machine name, as a Windows logon names it. */
int CredUnPackAuthenticationBuffer(int flags, const char *buffer, uint32_t size, char *user, int *maxUser,
                                   char *domain, int *maxDomain, char *password, int *maxPassword)
{
    const char *colon = strchr(buffer, ':');
    const char *backslash = memchr(buffer, '\\', (size_t)(colon - buffer));
    const char *name = backslash ? backslash + 1 : buffer;
    char host[256] = "";
    if (backslash == NULL) gethostname(host, sizeof host - 1);
    if (!copy_out(domain, maxDomain, backslash ? buffer : host, backslash ? (size_t)(backslash - buffer) : strlen(host))) return 0;
    if (!copy_out(user, maxUser, name, (size_t)(colon - name))) return 0;
    return copy_out(password, maxPassword, colon + 1, strlen(colon + 1));
}

void CoTaskMemFree(void *buffer) { free(buffer); }

int LogonUser(const char *principal, const char *authority, const char *password, uint32_t logonType, uint32_t provider, void **token)
{
    const char *path = getenv("ALVARIO_LOGON_ACCOUNTS");
    char line[512];
    FILE *file = path ? fopen(path, "r") : NULL;
    *token = NULL;
    while (file != NULL && fgets(line, sizeof line, file) != NULL)
    {
        char *colon = strchr(line, ':'), *backslash, *name = line;
        line[strcspn(line, "\r\n")] = '\0';
        if (colon == NULL) continue;
        *colon = '\0';
        backslash = strchr(line, '\\');
        if (backslash != NULL)
        {
            *backslash = '\0';
            name = backslash + 1;
            if (authority != NULL && authority[0] != '\0' && strcasecmp(authority, line) != 0) continue;
        }
        if (strcasecmp(principal, name) == 0 && strcmp(password, colon + 1) == 0)
        {
            fclose(file);
            *token = (void *)1;
            return 1;
        }
    }
    if (file != NULL) fclose(file);
    errno = ERROR_LOGON_FAILURE;
    return 0;
}
