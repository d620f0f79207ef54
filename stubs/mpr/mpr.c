/*
 * Stand-in for the Windows network-neighbourhood API of mpr.dll (WNetOpenEnum,
 * WNetEnumResource, WNetCloseEnum), for running the program on Linux under Mono.
 * It answers from the folder named by the environment variable VALDELOR_NETWORK:
 * its sub-folders are the servers (containers), and each server's sub-folders are
 * its shares. lpRemoteName is the full path of the folder; the program lower-cases a
 * share's path, so keep those folder names lower case.
 * Build: cc -shared -fPIC -o libmpr.so mpr.c
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NO_NETWORK 1222

typedef struct
{
	uint32_t dwScope, dwType, dwDisplayType, dwUsage;
	char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCE;

typedef struct
{
	DIR *dir;
	char *path;
	int servers;
} ENUM;

uint32_t WNetOpenEnum(uint32_t scope, uint32_t type, uint32_t usage, NETRESOURCE *res, void **handle)
{
	int servers = res == NULL || res->lpRemoteName == NULL || res->lpRemoteName[0] == 0;
	const char *path = servers ? getenv("VALDELOR_NETWORK") : res->lpRemoteName;
	DIR *dir = path ? opendir(path) : NULL;
	if (dir == NULL)
		return ERROR_NO_NETWORK;
	ENUM *e = malloc(sizeof(ENUM));
	e->dir = dir;
	e->path = strdup(path);
	e->servers = servers;
	*handle = e;
	return 0;
}

int32_t WNetEnumResource(void *handle, uint32_t *count, void *buffer, uint32_t *bufsize)
{
	ENUM *e = handle;
	struct dirent *d;
	struct stat st;
	char full[4096];
	while ((d = readdir(e->dir)) != NULL)
	{
		if (d->d_name[0] == '.')
			continue;
		snprintf(full, sizeof(full), "%s/%s", e->path, d->d_name);
		if (stat(full, &st) == 0 && S_ISDIR(st.st_mode))
			break;
	}
	if (d == NULL)
		return ERROR_NO_MORE_ITEMS;
	if (sizeof(NETRESOURCE) + strlen(full) + 1 > *bufsize)
		return ERROR_MORE_DATA;
	NETRESOURCE *r = buffer;
	memset(r, 0, sizeof(NETRESOURCE));
	r->dwScope = 2;                           /* RESOURCE_GLOBALNET */
	r->dwType = e->servers ? 0 : 1;           /* RESOURCETYPE_ANY / RESOURCETYPE_DISK */
	r->dwDisplayType = e->servers ? 2 : 3;    /* RESOURCEDISPLAYTYPE_SERVER / _SHARE */
	r->dwUsage = e->servers ? 2 : 1;          /* RESOURCEUSAGE_CONTAINER / _CONNECTABLE */
	r->lpRemoteName = strcpy((char *)(r + 1), full);
	*count = 1;
	return 0;
}

int32_t WNetCloseEnum(void *handle)
{
	ENUM *e = handle;
	closedir(e->dir);
	free(e->path);
	free(e);
	return 0;
}
