/*
 * Static wrappers over Win32 calls made through Module. They cover restoring and focusing a
 * window, setting thread execution state, beeping, and mapping error codes to text. They also post
 * WM_COMMAND to a window and build a machine identifier from a sequential UUID.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

using App.Messaging;


namespace Win32Call
{
	internal class MiscWin32
	{
		/// <summary>
		/// Restores a minimized window with OpenIcon, then brings it to the front. Returns false
		/// without any call for a zero handle.
		/// </summary>
		public static unsafe bool ShowWindow( System.IntPtr hWnd )
		{
			bool res = default(bool);

			if (hWnd != new IntPtr(0))
			{
				Module.OpenIcon((void*)hWnd);
				res = Module.SetForegroundWindow2((void*)hWnd);
			}
			return res;
		}

		public static long SetThreadExecState(ThreadExecStates ExecState)
		{
			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose,
				"SetThreadExecState(): state={0}.",
				ExecState.ToString());
			return Module.SetThreadExecutionState((int)ExecState);
		}

		public static bool Sound( int frequency, int duration )
		{
			return Module.Beep( frequency, duration );

		}

		public static string GetWindowsErrorMessageStr(int ErrCode)
		{
			string str = string.Empty;
			// Only codes 112 and 995 have text here; any other code gives an empty string.
			switch (ErrCode)
			{
				case 112: // ERR_DISK_FULL
					str = "Insufficient temporary disk space.";
					break;
				case 995: // ERROR_OPERATION_ABORTED 
					str = "Operation aborted.";
					break;
			}
			return str;
		}

		public static unsafe string GetLastErrorMsg(uint MsgId)
		{
			string str = string.Empty;
			ushort* pMsgBuf;
			if (MsgId != 0)
			{
				// The 512-byte buffer holds 256 UTF-16 characters, which matches the size of 256
				// passed to FormatMessageW. Language id 0x0400 selects the user default language.
				// The result is empty for MsgId 0 or when formatting fails.
				pMsgBuf = (ushort*) System.Runtime.InteropServices.Marshal.AllocHGlobal(512);

				if ((int) Module.FormatMessageW(FORMAT_FLAGS.FORMAT_MESSAGE_FROM_SYSTEM,
					null, MsgId, 0x0400, // 1024
					pMsgBuf, 256, null) > 0)
				{
					IntPtr p = new IntPtr(pMsgBuf);
					str = System.Runtime.InteropServices.Marshal.PtrToStringUni(p);
				}
				System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr) pMsgBuf);
			}

			return str;
		}

		public static unsafe bool SendWindowsCmdMsg(IntPtr hMainWnd, uint MenuId)
		{
			// Posts the message and does not wait for it to be handled; always returns false
			// whatever the post does.
			Module.PostMessageA2((void*)hMainWnd, (uint) MSG_TYPE.WM_COMMAND, MenuId, 0);
			return false;

		}

		public static unsafe bool SendWindowsCmdMsg(uint MenuId)
		{
			// Targets the main window of the current process, which is zero when that process has
			// no main window.
			IntPtr hMainWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
			Debug.Assert(hMainWnd != new IntPtr(0), "MiscWin32::SendWindowsCmdMsg()");
			Module.PostMessageA2((void*)hMainWnd, (uint) MSG_TYPE.WM_COMMAND, MenuId, 0);
			return false;

		}

		// Method
		public static int SetSecurity()
		{
			int res = 0;

			return res;
		}

		// Helpers:
		public static unsafe string GetComputerGuid()
		{
			string Guid = string.Empty;
			_GUID* UID;
			UID = (_GUID*) System.Runtime.InteropServices.Marshal.AllocHGlobal(16);

			int iRes = Module.UuidCreateSequential(UID);
			// Zero is success, and 0x0720 means the UUID is unique only to this machine; both are
			// accepted. For any other result the string stays empty.
			if (iRes == 0 || iRes == 0x0720) // RPC_S_UUID_LOCAL_ONLY
			{
				// get lower 64 bit which is MAC no
				// ref RFC 4122.
				byte[] bytes = new byte[8];
				bytes.Initialize();

				// Bytes 8 to 15 of the UUID, which hold the clock-sequence and node fields, are
				// copied and then hex-encoded.
				byte* pNode = (byte*) UID + 8;
				for (int i = 0; i < 8; i++)
				{
					bytes[i] = pNode[i];
				}

				Guid = SizeFormatter.ToHexStr(bytes);
			}

			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr) UID);
			return Guid;
		}
	}
}
