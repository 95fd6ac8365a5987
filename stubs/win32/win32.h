/*
 * Stand-in for Windows. The program is a Windows program run here under Mono on Linux, and it
 * calls kernel32, user32, shell32, winmm and rpcrt4. This library has just the entry points the
 * program imports, each doing what Linux can do for real; the program's config file maps the
 * Windows DLL names to it (<dllmap> entries). These are the Windows types, constants and the
 * last-error state that the files share.
 */
#ifndef WIN32_STUB_H
#define WIN32_STUB_H

#include <stddef.h>
#include <stdint.h>

/* Only the Windows entry points leave the library (it is built with -fvisibility=hidden). */
#define EXPORT __attribute__((visibility("default")))
/* WINAPI is stdcall only on 32-bit x86; elsewhere the platform has one calling convention. */
#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef int32_t LONG;
typedef uint16_t WORD;
typedef uint16_t WCHAR;		/* Windows wchar_t is UTF-16 */
typedef uintptr_t UINT_PTR;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM;
typedef void *HANDLE;
typedef void *HWND;
typedef void *HMENU;
typedef void *HICON;
typedef void *HINSTANCE;

#define TRUE	1
#define FALSE	0

#define ERROR_SUCCESS				0
#define ERROR_FILE_NOT_FOUND		2
#define ERROR_PATH_NOT_FOUND		3
#define ERROR_ACCESS_DENIED			5
#define ERROR_INVALID_HANDLE		6
#define ERROR_NOT_ENOUGH_MEMORY		8
#define ERROR_WRITE_PROTECT			19
#define ERROR_GEN_FAILURE			31
#define ERROR_SHARING_VIOLATION		32
#define ERROR_NOT_SUPPORTED			50
#define ERROR_FILE_EXISTS			80
#define ERROR_INVALID_PARAMETER		87
#define ERROR_DISK_FULL				112
#define ERROR_INSUFFICIENT_BUFFER	122
#define ERROR_ALREADY_EXISTS		183
#define ERROR_FILENAME_EXCED_RANGE	206
#define ERROR_MR_MID_NOT_FOUND		317
#define ERROR_OPERATION_ABORTED		995
#define ERROR_INVALID_WINDOW_HANDLE	1400
#define ERROR_INVALID_MENU_HANDLE	1401
#define ERROR_INVALID_CURSOR_HANDLE	1402
#define ERROR_RESOURCE_TYPE_NOT_FOUND	1813
#define ERROR_TIMEOUT				1460

/* 100-ns intervals since 1601-01-01 UTC (a FILETIME) for the current time. */
int64_t win32_filetime_now(void);
void win32_set_last_error(DWORD error);
/* The Windows error code for a C errno value. */
DWORD win32_error_from_errno(int err);
/* UTF-8 into a UTF-16 buffer of size chars with its terminator; returns the chars written, not
 * counting the terminator, or -1 when it does not fit. */
long win32_utf8_to_utf16(const char *s, WCHAR *out, size_t size);
/* The path as this system has it (drive.c): a path on the removable drive into buf, other paths
 * as they are; removable tells which. */
const char *win32_host_path(const char *path, char *buf, size_t size, BOOL *removable);
/* The window that added (add) or deleted a tray icon, which drive arrivals are posted to. */
void win32_drive_window(HWND hWnd, BOOL add);

#endif
