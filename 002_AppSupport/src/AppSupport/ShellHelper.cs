namespace AppSupport
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Net;
	using System.Net.Sockets;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using QUtils;
	using QThreading;

	internal partial class ShellHelper
	{
		/// <summary>
		/// Null or empty targets are ignored. A launch failure is reported through MyAppException
		/// with log and dialog flags, not rethrown.
		/// </summary>
		public static void OpenTarget( string target )
		{
			string message;
			try
			{
				if ( !IsDesktopShellPresent() )
					MessageBox.Show(StringTable.DecodeText14256Len120(), StringTable.DecodeText13362Len44(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				else if ( target != null && target.Length > 0 )
				{
					// Mono's shell execute does not hand a target to the desktop's opener, so on
					// Unix the target goes to xdg-open itself.
					if ( Environment.OSVersion.Platform == PlatformID.Unix )
						Process.Start( "xdg-open", "\"" + target + "\"" );
					else
						Process.Start( target );		// best we can do?  not much error trapping here...
				}
			}
			catch( Win32Exception e )
			{
				message = String.Format( StringTable.DecodeText1624Len42(), target );
				new MyAppException( 3019, message, e,
					MyAppException.ExceptionNotificationType.Log | MyAppException.ExceptionNotificationType.Dialog,
					StringTable.DecodeText10318Len28() );
			}
		}

		/// <summary>
		/// Returns an empty string when there is no desktop shell, the lookup finds no address, or
		/// it throws SocketException; otherwise the first address found.
		/// </summary>
		public static string GetLocalIpAddress()
		{
			IPHostEntry	entry;
			string s = String.Empty;
			try
			{
				if ( IsDesktopShellPresent() )
				{
					entry = Dns.GetHostByName( Dns.GetHostName() );
					if ( entry.AddressList.Length > 0 )
						s = entry.AddressList[0].ToString();
				}
			}
			catch( SocketException )
			{
			}

			return s;
		}

		/// <summary>
		/// A desktop to open documents and links on: on Windows an interactive session, elsewhere
		/// an X or Wayland display.
		/// </summary>
		public static bool IsDesktopShellPresent()
		{
			if ( Environment.OSVersion.Platform == PlatformID.Unix )
				return Environment.GetEnvironmentVariable( "DISPLAY" ) != null || Environment.GetEnvironmentVariable( "WAYLAND_DISPLAY" ) != null;
			return Environment.UserInteractive;
		}
	}
}
