/*
 * Stand-in for Windows: winmm's PlaySoundA. There is no sound device here, so nothing is played
 * and the call succeeds; each sound asked for is recorded, one line of name and flags (hex), in
 * $ALBETEC_SOUND_LOG (default: /tmp/albetec-sound.log). See win32.h.
 */
#include "win32.h"

#include <stdio.h>
#include <stdlib.h>

EXPORT BOOL WINAPI PlaySoundA(const char *pszSound, HINSTANCE hmod, DWORD fdwSound)
{
	const char *path = getenv("ALBETEC_SOUND_LOG");
	FILE *log = fopen(path != NULL ? path : "/tmp/albetec-sound.log", "a");
	if (log != NULL)
	{
		fprintf(log, "%s 0x%x\n", pszSound, fdwSound);
		fclose(log);
	}
	return TRUE;
}
