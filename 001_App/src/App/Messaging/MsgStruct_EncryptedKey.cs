/*
 * Byte-packed fixed-layout records: an 8-byte key and 8-byte IV with a checksum, and a phrase of
 * up to 255 characters.
 */
using System.Runtime.InteropServices;

namespace App.Messaging
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
	internal class KeyBlock
	{
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
		public byte[]		Key;
		
		[MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
		public byte[]		Iv;

		public uint			Checksum;
	}

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
	internal class SecretPhraseInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=255)]
		public string	Phrase;
	}
}
