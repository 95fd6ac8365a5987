/*
 * Stand-in for Windows: the kernel32 entry points the program calls (last error, disk space and
 * drive type, OS version, long path names, error texts, execution state, Beep), done with what
 * Linux has. The waitable timers are in timer.c. See win32.h.
 */
#define _GNU_SOURCE
#include "win32.h"

#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <sys/statvfs.h>
#include <sys/utsname.h>

#define DRIVE_NO_ROOT_DIR	1
#define DRIVE_REMOVABLE		2
#define DRIVE_FIXED			3
#define DRIVE_REMOTE		4

#define VER_PLATFORM_WIN32_NT	2
#define VER_NT_WORKSTATION		1

#define FORMAT_MESSAGE_ALLOCATE_BUFFER	0x0100
#define FORMAT_MESSAGE_FROM_STRING		0x0400
#define FORMAT_MESSAGE_FROM_SYSTEM		0x1000
#define FORMAT_MESSAGE_MAX_WIDTH_MASK	0x00FF

#define ES_SYSTEM_REQUIRED		0x00000001
#define ES_DISPLAY_REQUIRED		0x00000002
#define ES_USER_PRESENT			0x00000004
#define ES_AWAYMODE_REQUIRED	0x00000040
#define ES_CONTINUOUS			0x80000000

/* OSVERSIONINFOEXA; OSVERSIONINFOA is its first 148 bytes. */
typedef struct
{
	DWORD dwOSVersionInfoSize;
	DWORD dwMajorVersion;
	DWORD dwMinorVersion;
	DWORD dwBuildNumber;
	DWORD dwPlatformId;
	char szCSDVersion[128];
	WORD wServicePackMajor;
	WORD wServicePackMinor;
	WORD wSuiteMask;
	uint8_t wProductType;
	uint8_t wReserved;
} OSVERSIONINFOEXA;

#define OSVERSIONINFOA_SIZE		148

static __thread DWORD last_error;
static __thread DWORD exec_state = ES_CONTINUOUS;

/* Windows error codes and the errno values that mean the same; the first match wins when a C
 * error is turned into a Windows one. Codes with no errno carry their own text. */
static const struct
{
	DWORD code;
	int err;
	const char *text;
} errors[] =
{
	{ ERROR_FILE_NOT_FOUND, ENOENT, NULL },
	{ ERROR_PATH_NOT_FOUND, ENOTDIR, NULL },
	{ ERROR_ACCESS_DENIED, EACCES, NULL },
	{ ERROR_ACCESS_DENIED, EPERM, NULL },
	{ ERROR_INVALID_HANDLE, EBADF, NULL },
	{ ERROR_NOT_ENOUGH_MEMORY, ENOMEM, NULL },
	{ ERROR_WRITE_PROTECT, EROFS, NULL },
	{ ERROR_SHARING_VIOLATION, EBUSY, NULL },
	{ ERROR_NOT_SUPPORTED, EOPNOTSUPP, NULL },
	{ ERROR_FILE_EXISTS, EEXIST, NULL },
	{ ERROR_INVALID_PARAMETER, EINVAL, NULL },
	{ ERROR_DISK_FULL, ENOSPC, NULL },
	{ ERROR_INSUFFICIENT_BUFFER, ENOBUFS, NULL },
	{ ERROR_ALREADY_EXISTS, EEXIST, NULL },
	{ ERROR_FILENAME_EXCED_RANGE, ENAMETOOLONG, NULL },
	{ ERROR_OPERATION_ABORTED, ECANCELED, NULL },
	{ ERROR_TIMEOUT, ETIMEDOUT, NULL },
	{ ERROR_INVALID_WINDOW_HANDLE, 0, "Invalid window handle" },
	{ ERROR_INVALID_MENU_HANDLE, 0, "Invalid menu handle" },
	{ ERROR_INVALID_CURSOR_HANDLE, 0, "Invalid cursor handle" },
	{ ERROR_RESOURCE_TYPE_NOT_FOUND, 0, "The specified resource type cannot be found in the image file" },
};

void win32_set_last_error(DWORD error)
{
	last_error = error;
}

DWORD win32_error_from_errno(int err)
{
	size_t i;
	for (i = 0; i < sizeof(errors) / sizeof(errors[0]); i++)
		if (errors[i].err == err)
			return errors[i].code;
	return ERROR_GEN_FAILURE;
}

int64_t win32_filetime_now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	return ((int64_t)ts.tv_sec + 11644473600LL) * 10000000LL + ts.tv_nsec / 100;
}

/* UTF-16 to a new UTF-8 string (free it), or NULL when out of memory. */
static char *utf16_to_utf8(const WCHAR *s)
{
	size_t n = 0, i = 0;
	char *out, *p;
	while (s[n])
		n++;
	out = p = malloc(n * 3 + 1);
	if (out == NULL)
		return NULL;
	while (i < n)
	{
		uint32_t c = s[i++];
		if (c >= 0xD800 && c < 0xDC00 && i < n && s[i] >= 0xDC00 && s[i] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[i++] - 0xDC00);
		if (c < 0x80)
			*p++ = (char)c;
		else if (c < 0x800)
		{
			*p++ = (char)(0xC0 | (c >> 6));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			*p++ = (char)(0xE0 | (c >> 12));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			*p++ = (char)(0xF0 | (c >> 18));
			*p++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return out;
}

long win32_utf8_to_utf16(const char *s, WCHAR *out, size_t size)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p)
	{
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- && (*p & 0xC0) == 0x80)
			c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000)
		{
			if (n + 2 >= size)
				return -1;
			out[n++] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
			out[n++] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
		}
		else
		{
			if (n + 1 >= size)
				return -1;
			out[n++] = (WCHAR)c;
		}
	}
	if (size == 0)
		return -1;
	out[n] = 0;
	return (long)n;
}

EXPORT DWORD WINAPI GetLastError(void)
{
	return last_error;
}

/* Free space of the file system holding the folder (or the removable drive's, drive.c): to the
 * caller (what an unprivileged user may fill), total size and total free. Any of the three
 * pointers may be NULL. */
EXPORT BOOL WINAPI GetDiskFreeSpaceExA(const char *lpDirectoryName, uint64_t *lpFreeBytesAvailableToCaller,
	uint64_t *lpTotalNumberOfBytes, uint64_t *lpTotalNumberOfFreeBytes)
{
	struct statvfs st;
	char buf[4096];
	BOOL removable;
	if (statvfs(lpDirectoryName != NULL ? win32_host_path(lpDirectoryName, buf, sizeof(buf), &removable) : ".", &st) != 0)
	{
		win32_set_last_error(win32_error_from_errno(errno));
		return FALSE;
	}
	if (lpFreeBytesAvailableToCaller != NULL)
		*lpFreeBytesAvailableToCaller = (uint64_t)st.f_bavail * st.f_frsize;
	if (lpTotalNumberOfBytes != NULL)
		*lpTotalNumberOfBytes = (uint64_t)st.f_blocks * st.f_frsize;
	if (lpTotalNumberOfFreeBytes != NULL)
		*lpTotalNumberOfFreeBytes = (uint64_t)st.f_bfree * st.f_frsize;
	return TRUE;
}

/* An existing folder (or the removable drive's, drive.c) is on a fixed drive, on the removable one,
 * or on a remote one when a network file system holds it; anything else has no root directory. */
EXPORT UINT WINAPI GetDriveTypeA(const char *lpRootPathName)
{
	char buf[4096];
	BOOL removable = FALSE;
	const char *path = lpRootPathName != NULL ? win32_host_path(lpRootPathName, buf, sizeof(buf), &removable) : ".";
	struct stat sb;
	struct statfs sf;
	if (stat(path, &sb) != 0 || !S_ISDIR(sb.st_mode) || statfs(path, &sf) != 0)
		return DRIVE_NO_ROOT_DIR;
	if (removable)
		return DRIVE_REMOVABLE;
	switch ((uint32_t)sf.f_type)
	{
		case 0x6969:		/* NFS */
		case 0x517B:		/* SMB */
		case 0xFF534D42:	/* CIFS */
		case 0xFE534D42:	/* SMB2 */
			return DRIVE_REMOTE;
	}
	return DRIVE_FIXED;
}

/* The running kernel's version (as Mono reports it in Environment.OSVersion) on an NT-family
 * workstation; the CSD string names the system. dwOSVersionInfoSize picks the plain or the
 * extended record. */
EXPORT BOOL WINAPI GetVersionExA(OSVERSIONINFOEXA *lpVersionInformation)
{
	OSVERSIONINFOEXA *vi = lpVersionInformation;
	struct utsname u;
	unsigned major = 0, minor = 0, build = 0;
	if (vi->dwOSVersionInfoSize != OSVERSIONINFOA_SIZE
		&& vi->dwOSVersionInfoSize != sizeof(OSVERSIONINFOEXA))
	{
		win32_set_last_error(ERROR_INSUFFICIENT_BUFFER);
		return FALSE;
	}
	if (uname(&u) != 0)
	{
		win32_set_last_error(win32_error_from_errno(errno));
		return FALSE;
	}
	sscanf(u.release, "%u.%u.%u", &major, &minor, &build);
	vi->dwMajorVersion = major;
	vi->dwMinorVersion = minor;
	vi->dwBuildNumber = build;
	vi->dwPlatformId = VER_PLATFORM_WIN32_NT;
	snprintf(vi->szCSDVersion, sizeof(vi->szCSDVersion), "%.63s %.63s", u.sysname, u.release);
	if (vi->dwOSVersionInfoSize == sizeof(OSVERSIONINFOEXA))
	{
		vi->wServicePackMajor = 0;
		vi->wServicePackMinor = 0;
		vi->wSuiteMask = 0;
		vi->wProductType = VER_NT_WORKSTATION;
		vi->wReserved = 0;
	}
	return TRUE;
}

/* Linux has no short (8.3) names, so the long name of an existing path is the path itself.
 * Returns the chars copied, or the size needed (with the terminator) when the buffer is short. */
EXPORT DWORD WINAPI GetLongPathNameW(const WCHAR *lpszShortPath, WCHAR *lpszLongPath, DWORD cchBuffer)
{
	struct stat sb;
	size_t n = 0;
	char *path;
	if (lpszShortPath == NULL)
	{
		win32_set_last_error(ERROR_INVALID_PARAMETER);
		return 0;
	}
	path = utf16_to_utf8(lpszShortPath);
	if (path == NULL)
	{
		win32_set_last_error(ERROR_NOT_ENOUGH_MEMORY);
		return 0;
	}
	if (stat(path, &sb) != 0)
	{
		win32_set_last_error(win32_error_from_errno(errno));
		free(path);
		return 0;
	}
	free(path);
	while (lpszShortPath[n])
		n++;
	if (n + 1 > cchBuffer)
		return (DWORD)(n + 1);
	memmove(lpszLongPath, lpszShortPath, (n + 1) * sizeof(WCHAR));
	return (DWORD)n;
}

/* The system text of an error number (the C library's text of the matching errno) into a UTF-16
 * buffer of nSize chars, ending in CR LF unless a maximum width is given. Only system messages
 * are kept here, and none of them has inserts. */
EXPORT DWORD WINAPI FormatMessageW(DWORD dwFlags, const void *lpSource, DWORD dwMessageId,
	DWORD dwLanguageId, WCHAR *lpBuffer, DWORD nSize, void *Arguments)
{
	char buf[256], line[300];
	const char *text = NULL;
	size_t i;
	long n;
	if ((dwFlags & FORMAT_MESSAGE_FROM_SYSTEM) == 0
		|| (dwFlags & (FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_STRING)) != 0)
	{
		win32_set_last_error(ERROR_INVALID_PARAMETER);
		return 0;
	}
	for (i = 0; i < sizeof(errors) / sizeof(errors[0]) && text == NULL; i++)
		if (errors[i].code == dwMessageId)
			text = errors[i].err != 0 ? strerror_r(errors[i].err, buf, sizeof(buf)) : errors[i].text;
	if (text == NULL)
	{
		win32_set_last_error(ERROR_MR_MID_NOT_FOUND);
		return 0;
	}
	snprintf(line, sizeof(line), "%s.%s", text,
		(dwFlags & FORMAT_MESSAGE_MAX_WIDTH_MASK) != 0 ? "" : "\r\n");
	n = win32_utf8_to_utf16(line, lpBuffer, nSize);
	if (n < 0)
	{
		win32_set_last_error(ERROR_INSUFFICIENT_BUFFER);
		return 0;
	}
	return (DWORD)n;
}

/* Keeps the calling thread's continuous state and returns the one before; a request without
 * ES_CONTINUOUS is a one-off and leaves it. Nothing here puts the machine to sleep. */
EXPORT DWORD WINAPI SetThreadExecutionState(DWORD esFlags)
{
	DWORD previous = exec_state;
	if ((esFlags & ~(ES_CONTINUOUS | ES_AWAYMODE_REQUIRED | ES_USER_PRESENT | ES_DISPLAY_REQUIRED
		| ES_SYSTEM_REQUIRED)) != 0)
		return 0;
	if ((esFlags & ES_CONTINUOUS) != 0)
		exec_state = esFlags;
	return previous;
}

/* There is no speaker to sound here. */
EXPORT BOOL WINAPI Beep(DWORD dwFreq, DWORD dwDuration)
{
	return TRUE;
}
