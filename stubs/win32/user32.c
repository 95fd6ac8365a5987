/*
 * Stand-in for Windows: the user32 entry points the program calls for its popup menu, its
 * windows and its icons. There is no Windows desktop here: menus keep their items, the window
 * calls keep the handles they are given and succeed, a posted message goes to the window through
 * Mono's X11 driver, and a popup menu shows nothing, so no command is chosen. The module's icon
 * resources are the files <id>.ico beside this library, which LoadImageA hands out as icon
 * handles of Mono's System.Drawing (libgdiplus bitmaps).
 * See win32.h.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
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
	return hWnd != NULL;
}

/* Restores a minimized window and activates it. */
EXPORT BOOL WINAPI OpenIcon(HWND hWnd)
{
	if (hWnd == NULL)
	{
		win32_set_last_error(ERROR_INVALID_WINDOW_HANDLE);
		return FALSE;
	}
	return TRUE;
}

#define X_CLIENT_MESSAGE	33

/* Xlib's XClientMessageEvent in an XEvent's 24 longs. */
typedef union
{
	struct
	{
		int type;
		unsigned long serial;
		int send_event;
		void *display;
		unsigned long window;
		unsigned long message_type;
		int format;
		long l[5];
	} c;
	long pad[24];
} x_event;

/* The Xlib calls PostMessageA makes, on a display connection of its own. */
static struct
{
	void *display;
	unsigned long post_atom;
	int (*SendEvent)(void *display, unsigned long w, int propagate, long mask, x_event *event);
	int (*Flush)(void *display);
} x11;

/* Mono's X11 driver (XplatUIX11) reads an X ClientMessage of its atom _SWF_PostMessageAtom on a
 * window as a message posted to it: window handle, message, wParam and lParam are its first four
 * values, which the X server carries as 32 bits each (a pointer in lParam must lie below 2 GB).
 * Without a display or a window the message goes nowhere. */
EXPORT BOOL WINAPI PostMessageA(HWND hWnd, UINT Msg, WPARAM wParam, LPARAM lParam)
{
	x_event event = { 0 };
	void *lib;
	pthread_mutex_lock(&user_lock);
	if (x11.display == NULL && (lib = dlopen("libX11.so.6", RTLD_NOW)) != NULL)
	{
		void *(*OpenDisplay)(const char *) = dlsym(lib, "XOpenDisplay");
		unsigned long (*InternAtom)(void *, const char *, int) = dlsym(lib, "XInternAtom");
		x11.SendEvent = dlsym(lib, "XSendEvent");
		x11.Flush = dlsym(lib, "XFlush");
		if (OpenDisplay != NULL && InternAtom != NULL && x11.SendEvent != NULL && x11.Flush != NULL
			&& (x11.display = OpenDisplay(NULL)) != NULL)
			x11.post_atom = InternAtom(x11.display, "_SWF_PostMessageAtom", FALSE);
	}
	if (x11.display != NULL && hWnd != NULL)
	{
		event.c.type = X_CLIENT_MESSAGE;
		event.c.window = (unsigned long)(uintptr_t)hWnd;
		event.c.message_type = x11.post_atom;
		event.c.format = 32;
		event.c.l[0] = (long)(uintptr_t)hWnd;
		event.c.l[1] = (long)Msg;
		event.c.l[2] = (long)wParam;
		event.c.l[3] = (long)lParam;
		x11.SendEvent(x11.display, event.c.window, FALSE, 0, &event);
		x11.Flush(x11.display);
	}
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

#define IMAGE_ICON				1
#define GDIP_OK					0
#define GDIP_NOT_INITIALIZED	18

/* The libgdiplus calls LoadImageA makes: Mono maps gdiplus to this library (/etc/mono/config). */
static struct
{
	void *lib;
	int (*Startup)(uintptr_t *token, const void *input, void *output);
	int (*CreateBitmapFromFile)(const WCHAR *filename, void **bitmap);
	int (*GetImageThumbnail)(void *image, UINT width, UINT height, void **thumb, void *abort, void *data);
	int (*CreateHICONFromBitmap)(void *bitmap, HICON *hicon);
	int (*DisposeImage)(void *image);
} gdip;

/* Binds the libgdiplus calls once; FALSE when the library or a call is missing. */
static BOOL gdip_bind(void)
{
	void *lib;
	pthread_mutex_lock(&user_lock);
	if (gdip.lib != NULL || (lib = dlopen("libgdiplus.so.0", RTLD_NOW)) == NULL)
	{
		pthread_mutex_unlock(&user_lock);
		return gdip.lib != NULL;
	}
	gdip.Startup = dlsym(lib, "GdiplusStartup");
	gdip.CreateBitmapFromFile = dlsym(lib, "GdipCreateBitmapFromFile");
	gdip.GetImageThumbnail = dlsym(lib, "GdipGetImageThumbnail");
	gdip.CreateHICONFromBitmap = dlsym(lib, "GdipCreateHICONFromBitmap");
	gdip.DisposeImage = dlsym(lib, "GdipDisposeImage");
	if (gdip.Startup == NULL || gdip.CreateBitmapFromFile == NULL || gdip.GetImageThumbnail == NULL
		|| gdip.CreateHICONFromBitmap == NULL || gdip.DisposeImage == NULL)
	{
		dlclose(lib);
		pthread_mutex_unlock(&user_lock);
		return FALSE;
	}
	gdip.lib = lib;
	pthread_mutex_unlock(&user_lock);
	return TRUE;
}

/* The icon resource id as a UTF-16 path to <id>.ico in this library's folder, or NULL. */
static WCHAR *icon_path(UINT id)
{
	Dl_info info;
	char path[4096];
	const char *slash;
	WCHAR *wpath;
	if (dladdr((void *)icon_path, &info) == 0 || info.dli_fname == NULL)
		return NULL;
	slash = strrchr(info.dli_fname, '/');
	if (slash == NULL)
		snprintf(path, sizeof(path), "%u.ico", id);
	else
		snprintf(path, sizeof(path), "%.*s/%u.ico", (int)(slash - info.dli_fname), info.dli_fname, id);
	/* UTF-16 takes no more chars than UTF-8 takes bytes. */
	if ((wpath = calloc(strlen(path) + 1, sizeof(WCHAR))) == NULL)
		return NULL;
	if (win32_utf8_to_utf16(path, wpath, strlen(path) + 1) < 0)
	{
		free(wpath);
		wpath = NULL;
	}
	return wpath;
}

/* Only the module's icons 1179 and 1180 (name is MAKEINTRESOURCE(id); hInst is ignored, since
 * the module is the program): the file <id>.ico beside this library, scaled to cx x cy, as the
 * icon handle Mono's System.Drawing makes and reads (Bitmap.GetHicon, Icon.FromHandle). */
EXPORT HANDLE WINAPI LoadImageA(HINSTANCE hInst, const char *name, UINT type, int cx, int cy,
	UINT fuLoad)
{
	UINT id = (UINT)(uintptr_t)name;
	WCHAR *path;
	void *image = NULL, *thumb = NULL;
	HICON icon = NULL;
	int status;
	if (type != IMAGE_ICON || (uintptr_t)name > 0xFFFF || (id != 1179 && id != 1180) || cx <= 0
		|| cy <= 0 || !gdip_bind() || (path = icon_path(id)) == NULL)
	{
		win32_set_last_error(ERROR_RESOURCE_TYPE_NOT_FOUND);
		return NULL;
	}
	status = gdip.CreateBitmapFromFile(path, &image);
	if (status == GDIP_NOT_INITIALIZED)
	{
		/* Mono's System.Drawing starts GDI+ on its first use; this call came before it. */
		struct { UINT version; void *callback; BOOL noThread, noCodecs; } input = { 1, NULL, FALSE, FALSE };
		uintptr_t token;
		if (gdip.Startup(&token, &input, NULL) == GDIP_OK)
			status = gdip.CreateBitmapFromFile(path, &image);
	}
	free(path);
	if (status == GDIP_OK && gdip.GetImageThumbnail(image, cx, cy, &thumb, NULL, NULL) == GDIP_OK)
		gdip.CreateHICONFromBitmap(thumb, &icon);
	if (thumb != NULL)
		gdip.DisposeImage(thumb);
	if (image != NULL)
		gdip.DisposeImage(image);
	if (icon == NULL)
		win32_set_last_error(ERROR_RESOURCE_TYPE_NOT_FOUND);
	return icon;
}

/* The icon handles the program holds come from Mono's System.Drawing (a GDI+ bitmap of
 * libgdiplus), which frees them when the Icon is disposed; so this frees nothing (those of
 * LoadImageA, one a load, are kept). */
EXPORT BOOL WINAPI DestroyIcon(HICON hIcon)
{
	if (hIcon == NULL)
	{
		win32_set_last_error(ERROR_INVALID_CURSOR_HANDLE);
		return FALSE;
	}
	return TRUE;
}
