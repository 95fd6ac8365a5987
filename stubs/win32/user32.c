/*
 * Stand-in for Windows: the user32 entry points the program calls for its popup menu, its
 * windows and its icons. There is no Windows desktop here: menus keep their items, the window
 * calls keep the handles they are given and succeed, and a popup menu shows nothing, so no
 * command is chosen. See win32.h.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define MF_BITMAP		0x0004
#define MF_POPUP		0x0010
#define MF_OWNERDRAW	0x0100
#define MF_SEPARATOR	0x0800
#define TPM_RETURNCMD	0x0100

typedef struct
{
	UINT flags;
	UINT_PTR id;		/* the command id, or the submenu of an MF_POPUP item */
	char *text;
} menu_item;

typedef struct menu
{
	struct menu *next;
	menu_item *items;
	size_t count;
} menu;

static pthread_mutex_t user_lock = PTHREAD_MUTEX_INITIALIZER;
static menu *menus;
static HWND foreground_window;
static struct
{
	HWND hWnd;
	UINT Msg;
	WPARAM wParam;
	LPARAM lParam;
} last_posted;

/* The menu of the handle, or NULL; call with user_lock held. */
static menu *find_menu(HMENU h)
{
	menu *m;
	for (m = menus; m != NULL && m != h; m = m->next)
		;
	return m;
}

EXPORT HMENU WINAPI CreatePopupMenu(void)
{
	menu *m = calloc(1, sizeof(menu));
	if (m == NULL)
	{
		win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
		return NULL;
	}
	pthread_mutex_lock(&user_lock);
	m->next = menus;
	menus = m;
	pthread_mutex_unlock(&user_lock);
	return m;
}

/* lpNewItem is the item's text unless the item is a separator, a bitmap or owner-drawn. */
EXPORT BOOL WINAPI AppendMenuA(HMENU hMenu, UINT uFlags, UINT_PTR uIDNewItem, const char *lpNewItem)
{
	menu *m;
	menu_item *items;
	char *text = NULL;
	pthread_mutex_lock(&user_lock);
	m = find_menu(hMenu);
	if (m == NULL || ((uFlags & MF_POPUP) != 0 && find_menu((HMENU)uIDNewItem) == NULL))
	{
		pthread_mutex_unlock(&user_lock);
		win32_set_last_error(ERROR_INVALID_MENU_HANDLE);
		return FALSE;
	}
	items = realloc(m->items, (m->count + 1) * sizeof(menu_item));
	if (items == NULL || ((uFlags & (MF_SEPARATOR | MF_BITMAP | MF_OWNERDRAW)) == 0 && lpNewItem != NULL
		&& (text = strdup(lpNewItem)) == NULL))
	{
		if (items != NULL)
			m->items = items;
		pthread_mutex_unlock(&user_lock);
		win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
		return FALSE;
	}
	m->items = items;
	items[m->count].flags = uFlags;
	items[m->count].id = uIDNewItem;
	items[m->count].text = text;
	m->count++;
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

/* Nothing is shown, so nothing is chosen: 0 with TPM_RETURNCMD, success without. */
EXPORT BOOL WINAPI TrackPopupMenu(HMENU hMenu, UINT uFlags, int x, int y, int nReserved, HWND hWnd,
	const void *prcRect)
{
	menu *m;
	pthread_mutex_lock(&user_lock);
	m = find_menu(hMenu);
	pthread_mutex_unlock(&user_lock);
	if (m == NULL)
	{
		win32_set_last_error(ERROR_INVALID_MENU_HANDLE);
		return FALSE;
	}
	return (uFlags & TPM_RETURNCMD) != 0 ? 0 : TRUE;
}

EXPORT BOOL WINAPI SetForegroundWindow(HWND hWnd)
{
	if (hWnd == NULL)
		return FALSE;
	pthread_mutex_lock(&user_lock);
	foreground_window = hWnd;
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

/* Restores a minimized window and activates it. */
EXPORT BOOL WINAPI OpenIcon(HWND hWnd)
{
	if (hWnd == NULL)
	{
		win32_set_last_error(ERROR_INVALID_WINDOW_HANDLE);
		return FALSE;
	}
	pthread_mutex_lock(&user_lock);
	foreground_window = hWnd;
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

/* No window reads a queue here; the last message posted is kept. */
EXPORT BOOL WINAPI PostMessageA(HWND hWnd, UINT Msg, WPARAM wParam, LPARAM lParam)
{
	pthread_mutex_lock(&user_lock);
	last_posted.hWnd = hWnd;
	last_posted.Msg = Msg;
	last_posted.wParam = wParam;
	last_posted.lParam = lParam;
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

/* The program has no Win32 resources here to load an image from. (Under Mono an icon handle is a
 * GDI+ bitmap of libgdiplus, so no handle can be made up either.) */
EXPORT HANDLE WINAPI LoadImageA(HINSTANCE hInst, const char *name, UINT type, int cx, int cy,
	UINT fuLoad)
{
	win32_set_last_error(ERROR_RESOURCE_TYPE_NOT_FOUND);
	return NULL;
}

/* The icon handles the program holds come from Mono's System.Drawing (a GDI+ bitmap of
 * libgdiplus), which frees them when the Icon is disposed; so this frees nothing. */
EXPORT BOOL WINAPI DestroyIcon(HICON hIcon)
{
	if (hIcon == NULL)
	{
		win32_set_last_error(ERROR_INVALID_CURSOR_HANDLE);
		return FALSE;
	}
	return TRUE;
}
