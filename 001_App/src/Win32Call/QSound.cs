/*
 * Plays sounds asynchronously through PlaySoundA. PlayWaveFile treats the name as a file path.
 * PlayAppEventSound treats it as an application event with no default fallback and skips empty
 * names. PlayIt marshals the name to an ANSI string that it frees after the call.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32Call
{
	internal class QSound
{
	public static int PlayWaveFile(string pWaveFileName)
	{
		return PlayIt( pWaveFileName, Flags.SND_FILENAME | Flags.SND_ASYNC );
	}

	public static void PlayAppEventSound(string pEventName)
	{
		if (pEventName.Length != 0)
		{
			PlayIt( pEventName,
				Flags.SND_APPLICATION | Flags.SND_NODEFAULT | Flags.SND_ASYNC );
		}
	}
	
	// probably can't support:
	public static int PlayWaveResource(string pWaveFileName)
	{
		// Always returns 0 without playing anything.
		return 0;
	}

	// helpers:
	protected static unsafe int PlayIt(string pSoundName, uint Flags)
	{
		int res;
		IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pSoundName);
		void* ptr = p.ToPointer();

		res = Module.PlaySoundA((sbyte*) ptr, null, Flags);
		System.Runtime.InteropServices.Marshal.FreeHGlobal( p );
		return res;
	}
}
}
