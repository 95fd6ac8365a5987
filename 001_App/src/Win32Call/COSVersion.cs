/*
 * Answers OS version questions by reading fields at fixed byte offsets from the OS information
 * block that the static constructor's Init stores in m_pOSInfo.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using App.Messaging;

namespace Win32Call
{
	internal unsafe partial class COSVersion
	{
		// field
		unsafe protected static void* m_pOSInfo;

		// static constructor
		static COSVersion()
		{
			Init();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool OSXPOrLater()
		{
			bool res = false;
			Debug.Assert(m_pOSInfo != null, "COSVersion::OSXPOrLater()");
			_OSVERSIONINFOA* pOSInto = (_OSVERSIONINFOA*) m_pOSInfo;
			// dwMajorVersion sits at byte offset 4, after the size field. The result is true for
			// 5.1 and above or any major version of 6 or more. So 5.0 gives false, while 5.1 and
			// 6.0 give true.
			uint dwMajorVersion = (uint)(*(int*)((long)pOSInto + (long)(sizeof(int)*1))); //pOSInto.dwMajorVersion
			if (dwMajorVersion == 5)
			{
				// Windows 2000 ...
				if ((uint)(*(int*)((long)pOSInto + (long)(sizeof(int)*2))) >= 1) //->dwMinorVersion
					res = true;
			}
			else if (dwMajorVersion >= 6)
			{
				// Vista and later
				res = true;
			}
			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose,
				"COSVersion::OSXPOrLater(): returning {0}.",
				res.ToString());
			return res;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsServer()
		{
			bool res = false;
			Debug.Assert(m_pOSInfo != null, "COSVersion::IsServer()");
			// The offset is 5*4 + 128 + 3*2 = 154: five 4-byte fields, the 128-byte ANSI
			// service-pack string, then three 2-byte fields. That is where the extended
			// OSVERSIONINFOEXA layout keeps wProductType.
			byte wProductType = *(byte*) ((long)m_pOSInfo + 5*sizeof(uint) + 128 + 3*sizeof(ushort));
			//pOSInto.wProductType; select VER_NT_DOMAIN_CONTROLLER, 
			//                      VER_NT_WORKSTATION, or VER_NT_SERVER.
			if (wProductType == VER_CONST.VER_NT_SERVER
				|| wProductType == VER_CONST.VER_NT_DOMAIN_CONTROLLER)
			{
				res = true;
			}
			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max,
				"COSVersion::IsServer(): returning {0}.",
				res.ToString());
			return res;
		}
	}
}
