/*
 * Byte-packed error record: integer code plus message of up to 255 characters.
 */
using System;
using System.Runtime.InteropServices;

[Serializable()]
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto,Pack = 1)]
public class MsgStruct_Error
{
	public int	ErrorCode;
	[MarshalAs(UnmanagedType.ByValTStr,SizeConst=255)]
	public string	ErrorMsg;
}
