/*
 * Byte-packed file status record: action and status codes, a name of up to 255 characters, size,
 * attributes and timestamp.
 */
using System;
using System.Runtime.InteropServices;

[Serializable()]
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
public class MsgStruct_FileStatus
{
	public ushort	Action;
	[MarshalAs(UnmanagedType.ByValTStr,SizeConst=255)]
	public string	pFileName;
	public ushort	FileStatus;
	public ulong	FileSize;	
	public uint		Attributes;
	public System.DateTime	FileTimeStamp;
}
