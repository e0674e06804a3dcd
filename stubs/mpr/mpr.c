/*
 * Stand-in for Windows' mpr.dll network-connection calls, which can't be had here (mapped by <dllmap> in
 * LogReader.dll.config). A server HOST is the folder /HOST, its share SHARE the folder /HOST/SHARE.
 * WNetAddConnection2 on \\HOST\SHARE\...: 0 when /HOST/SHARE exists, 67 (ERROR_BAD_NET_NAME) when only
 * /HOST does, 53 (ERROR_BAD_NETPATH) otherwise; but 1326 (ERROR_LOGON_FAILURE) when /HOST holds the plain file
 * `logon`, one line "USER PASSWORD" naming the accepted logon, and the call's user or password differ.
 * WNetCancelConnection2 returns 0.
 */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct {
    int dwScope, dwType, dwDisplayType, dwUsage;
    char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int WNetAddConnection2(NETRESOURCE *resource, const char *password, const char *user, int flags)
{
    char host[512] = "", share[512] = "", path[1100];
    const char *name = resource && resource->lpRemoteName ? resource->lpRemoteName : "";
    while (*name == '\\' || *name == '/')
        name++;
    sscanf(name, "%511[^\\/]%*[\\/]%511[^\\/]", host, share);

    snprintf(path, sizeof path, "/%s/logon", host);
    FILE *logon = host[0] ? fopen(path, "r") : NULL;
    if (logon) {
        char accepted_user[256] = "", accepted_password[256] = "";
        int fields = fscanf(logon, "%255s %255s", accepted_user, accepted_password);
        fclose(logon);
        if (fields < 1 || strcasecmp(accepted_user, user ? user : "") != 0 || strcmp(accepted_password, password ? password : "") != 0)
            return 1326;
    }

    snprintf(path, sizeof path, "/%s/%s", host, share);
    if (host[0] && share[0] && is_dir(path))
        return 0;
    snprintf(path, sizeof path, "/%s", host);
    return host[0] && is_dir(path) ? 67 : 53;
}

int WNetCancelConnection2(const char *name, unsigned int flags, int force)
{
    return 0;
}
