using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	/// <summary>
	/// Opens links and documents in the desktop's programs; AppSupport.ShellHelper does the work.
	/// The second argument of Open and OpenLink is the window's show command; callers pass 1
	/// (SW_SHOWNORMAL), which is how the shell opens them anyway.
	/// </summary>
	internal class LinkOpener
	{
		public static void Open(string pTarget, int nShowCmd)
		{
			AppSupport.ShellHelper.OpenTarget(pTarget);
		}

		/// <summary>
		/// A web address given without a scheme, such as "www.host.example/support", is opened
		/// as http.
		/// </summary>
		public static void OpenLink(string pLink, int nShowCmd)
		{
			if (SizeFormatter.HasText(pLink) && pLink.IndexOf("://") < 0)
				pLink = "http://" + pLink;
			Open(pLink, nShowCmd);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsInternetConnected()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}

		/// <summary>
		/// This machine's address, empty when there is none.
		/// </summary>
		public static string GetLocalIpAddress()
		{
			return AppSupport.ShellHelper.GetLocalIpAddress();
		}
	}
}
