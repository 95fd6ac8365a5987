/*
 * Stand-in for Windows: winmm's PlaySoundA. There is no sound device here, so nothing is played
 * and the call succeeds. See win32.h.
 */
#include "win32.h"

EXPORT BOOL WINAPI PlaySoundA(const char *pszSound, HINSTANCE hmod, DWORD fdwSound)
{
	return TRUE;
}
