using System.Runtime.InteropServices;

using App.Messaging;

namespace Win32Call
{
	internal unsafe partial class COSVersion
	{
		/// <summary>
		/// Reads the OS version once into m_pOSInfo. If the call fails the fields stay 0.
		/// </summary>
		protected static void Init()
		{
			_OSVERSIONINFOA* pOSInfo = (_OSVERSIONINFOA*) Marshal.AllocHGlobal(sizeof(_OSVERSIONINFOA));
			*pOSInfo = new _OSVERSIONINFOA();
			pOSInfo->dwOSVersionInfoSize = (uint) sizeof(_OSVERSIONINFOA);
			if (!Module.GetVersionExA(pOSInfo))
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Warning, "COSVersion::Init(): GetVersionEx failed.");
			m_pOSInfo = pOSInfo;
		}

		/// <summary>
		/// "major.minor.build", then the service pack text if there is one.
		/// </summary>
		public static string GetOSVerStr()
		{
			_OSVERSIONINFOA* pOSInfo = (_OSVERSIONINFOA*) m_pOSInfo;
			string sVer = string.Format("{0}.{1}.{2}", pOSInfo->dwMajorVersion.ToString(),
				pOSInfo->dwMinorVersion.ToString(), pOSInfo->dwBuildNumber.ToString());
			string sCSD = new string(pOSInfo->szCSDVersion);
			if (sCSD.Length > 0)
				sVer = string.Format("{0} {1}", sVer, sCSD);
			return sVer;
		}
	}
}
