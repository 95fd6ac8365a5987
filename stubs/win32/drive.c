/*
 * Stand-in for Windows: a removable drive. The setting WIN32_REMOVABLE_DRIVE names its letter
 * and the folder standing for it, as "Q:/path/to/folder": the drive's paths lie under that
 * folder, and it is present while the folder exists. Other drive-letter paths are left as they
 * are, as Mono's file access leaves them (a relative name, so no drive is found). When the folder
 * appears, the window that shows a tray icon (Shell_NotifyIconA) is posted WM_DEVICECHANGE /
 * DBT_DEVICEARRIVAL with the drive's DEV_BROADCAST_VOLUME, as Windows broadcasts it.
 * See win32.h.
 */
#include "win32.h"

#include <ctype.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define WM_DEVICECHANGE		0x0219
#define DBT_DEVICEARRIVAL	0x8000
#define DBT_DEVTYP_VOLUME	2

typedef struct
{
	DWORD dbcv_size;
	DWORD dbcv_devicetype;
	DWORD dbcv_reserved;
	DWORD dbcv_unitmask;
	WORD dbcv_flags;
} DEV_BROADCAST_VOLUME;

EXPORT BOOL WINAPI PostMessageA(HWND hWnd, UINT Msg, WPARAM wParam, LPARAM lParam);

static pthread_mutex_t drive_lock = PTHREAD_MUTEX_INITIALIZER;
static HWND drive_window;
static BOOL watching;

/* The removable drive's folder when the letter is its letter, or NULL. */
static const char *removable_folder(char letter)
{
	const char *s = getenv("WIN32_REMOVABLE_DRIVE");
	if (s == NULL || s[0] == 0 || s[1] != ':' || toupper((unsigned char)s[0]) != toupper((unsigned char)letter))
		return NULL;
	return s + 2;
}

const char *win32_host_path(const char *path, char *buf, size_t size, BOOL *removable)
{
	const char *folder;
	char *p;
	*removable = FALSE;
	if (path == NULL || path[0] == 0 || path[1] != ':' || (folder = removable_folder(path[0])) == NULL)
		return path;
	*removable = TRUE;
	snprintf(buf, size, "%s%s", folder, path + 2);
	for (p = buf; *p; p++)
		if (*p == '\\')
			*p = '/';
	return buf;
}

/* Looks at the drive's folder four times a second and posts its arrival to the window. The
 * record lies below 2 GB, so its address crosses the X server whole (PostMessageA). */
static void *watch_thread(void *arg)
{
	DEV_BROADCAST_VOLUME *volume = mmap((void *)0x10000000, sizeof(DEV_BROADCAST_VOLUME),
		PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
	int was_present = -1;
	if (volume == MAP_FAILED || (uintptr_t)volume >= 0x80000000u)
		return NULL;
	for (;;)
	{
		const char *s = getenv("WIN32_REMOVABLE_DRIVE");
		struct stat sb;
		int present = s != NULL && isalpha((unsigned char)s[0]) && s[1] == ':' && stat(s + 2, &sb) == 0
			&& S_ISDIR(sb.st_mode);
		HWND hWnd;
		pthread_mutex_lock(&drive_lock);
		hWnd = drive_window;
		pthread_mutex_unlock(&drive_lock);
		if (present && was_present == 0 && hWnd != NULL)
		{
			volume->dbcv_size = sizeof(DEV_BROADCAST_VOLUME);
			volume->dbcv_devicetype = DBT_DEVTYP_VOLUME;
			volume->dbcv_unitmask = 1u << (toupper((unsigned char)s[0]) - 'A');
			PostMessageA(hWnd, WM_DEVICECHANGE, DBT_DEVICEARRIVAL, (LPARAM)volume);
		}
		was_present = present;
		usleep(250000);
	}
	return NULL;
}

void win32_drive_window(HWND hWnd, BOOL add)
{
	pthread_t thread;
	pthread_mutex_lock(&drive_lock);
	if (add)
		drive_window = hWnd;
	else if (drive_window == hWnd)
		drive_window = NULL;
	if (add && !watching && getenv("WIN32_REMOVABLE_DRIVE") != NULL
		&& pthread_create(&thread, NULL, watch_thread, NULL) == 0)
	{
		pthread_detach(thread);
		watching = TRUE;
	}
	pthread_mutex_unlock(&drive_lock);
}
