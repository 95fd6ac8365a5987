/*
 * Byte-packed sequential record carrying a version, a cipher code and a fixed-size public key
 * string.
 */
using System.Runtime.InteropServices;

namespace App.Messaging
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
	internal class AuthenticateInfo
	{
		public ushort	SslVersion;
		public ushort	Cipher;
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=65535)]
		public string	PublicKey;
	}
}
