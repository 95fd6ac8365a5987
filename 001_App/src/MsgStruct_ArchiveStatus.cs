using System;
using System.Runtime.InteropServices;

/// <summary>
/// Data structure for the backup status message.
/// </summary>
[Serializable()]
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
public class MsgStruct_ArchiveStatus
{
	/// <summary>
	/// Packed marshaled layout with an inline archive path of 255 characters, followed by size and
	/// space totals.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr,SizeConst=255)]
	public string	pArchivePath;
	public ulong	ArchiveSize;
	public uint		ArchiveFileCount;
	public ulong	ArchiveSpaceAllocated;
	public ulong	ArchiveSpaceRemaining;
}
