/*
 * Stand-in for Windows: shell32's Shell_NotifyIconA. There is no task bar here: the notification
 * area icons are kept by window and id, and added, changed and removed as on Windows, but not
 * shown, so their callback message, icon and tip go nowhere. Their window is the one drive
 * arrivals are posted to (drive.c). See win32.h.
 */
#include "win32.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define NIM_ADD			0
#define NIM_MODIFY		1
#define NIM_DELETE		2

/* The record's first part, the same in every version. */
typedef struct
{
	DWORD cbSize;
	HWND hWnd;
	UINT uID;
} NOTIFYICONDATAA;

typedef struct tray_icon
{
	struct tray_icon *next;
	HWND hWnd;
	UINT uID;
} tray_icon;

static pthread_mutex_t tray_lock = PTHREAD_MUTEX_INITIALIZER;
static tray_icon *tray;

EXPORT BOOL WINAPI Shell_NotifyIconA(DWORD dwMessage, const NOTIFYICONDATAA *lpData)
{
	tray_icon **link, *icon;
	BOOL result = TRUE;
	pthread_mutex_lock(&tray_lock);
	for (link = &tray; *link != NULL; link = &(*link)->next)
		if ((*link)->hWnd == lpData->hWnd && (*link)->uID == lpData->uID)
			break;
	icon = *link;
	if (dwMessage == NIM_ADD)
	{
		if (icon != NULL || (icon = calloc(1, sizeof(tray_icon))) == NULL)
			result = FALSE;
		else
		{
			icon->hWnd = lpData->hWnd;
			icon->uID = lpData->uID;
			icon->next = tray;
			tray = icon;
			win32_drive_window(icon->hWnd, TRUE);
		}
	}
	else if (icon == NULL)
		result = FALSE;
	else if (dwMessage == NIM_DELETE)
	{
		*link = icon->next;
		win32_drive_window(icon->hWnd, FALSE);
		free(icon);
	}
	pthread_mutex_unlock(&tray_lock);
	return result;
}

/*
 * shell32's icons: there is no shell here to draw file and stock icons, so none is handed out
 * (no icon extracted, no file info); the program then shows its own application icon.
 */
EXPORT UINT WINAPI ExtractIconExA(const char *lpszFile, int nIconIndex, HICON *phiconLarge, HICON *phiconSmall, UINT nIcons)
{
	(void)lpszFile;
	(void)nIconIndex;
	if (phiconLarge != NULL && nIcons > 0)
		phiconLarge[0] = NULL;
	if (phiconSmall != NULL && nIcons > 0)
		phiconSmall[0] = NULL;
	return 0;
}

EXPORT UINT_PTR WINAPI SHGetFileInfoA(const char *pszPath, DWORD dwFileAttributes, void *psfi, UINT cbFileInfo, UINT uFlags)
{
	(void)pszPath;
	(void)dwFileAttributes;
	(void)uFlags;
	if (psfi != NULL)
		memset(psfi, 0, cbFileInfo);
	return 0;
}
