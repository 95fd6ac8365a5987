using System.Runtime.InteropServices;

// The Windows types and constants that the native imports in Module.cs and the Win32Call
// helpers name. Handles are opaque: the code only passes pointers to them.

internal struct HWND__ { public int unused; }
internal struct HICON__ { public int unused; }
internal struct HMENU__ { public int unused; }
internal struct HINSTANCE__ { public int unused; }
internal struct _s__ThrowInfo { public int unused; }

internal struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

/// <summary>
/// 16-byte GUID (the framework's own _GUID is internal to it).
/// </summary>
internal struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public unsafe fixed byte Data4[8];
}

/// <summary>
/// The extended version record (OSVERSIONINFOEXA): COSVersion reads wProductType at byte 154.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal unsafe struct _OSVERSIONINFOA
{
	public uint dwOSVersionInfoSize;
	public uint dwMajorVersion;
	public uint dwMinorVersion;
	public uint dwBuildNumber;
	public uint dwPlatformId;
	public fixed sbyte szCSDVersion[128];
	public ushort wServicePackMajor;
	public ushort wServicePackMinor;
	public ushort wSuiteMask;
	public byte wProductType;
	public byte wReserved;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SHFILEINFOA
{
	public HICON__* hIcon;
	public int iIcon;
	public uint dwAttributes;
	public fixed sbyte szDisplayName[260];
	public fixed sbyte szTypeName[80];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _NOTIFYICONDATAA
{
	public uint cbSize;
	public HWND__* hWnd;
	public uint uID;
	public uint uFlags;
	public uint uCallbackMessage;
	public HICON__* hIcon;
	public fixed sbyte szTip[64];
}

internal static class UFileAttrs
{
	public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
}

/// <summary>
/// Error codes of the helpers that report a failed call.
/// </summary>
internal static class ERR_CODE
{
	public const int ERR_QUEUEEMPTY		= 11250;
	public const int ERR_QUEUEPUT		= 11251;
	public const int ERR_OUTOFRANGE		= 11252;
	public const int ERR_INVALIDPARAMS	= 11253;
	public const int ERR_WAKEUPTIMERSET	= 11254;
}

namespace Win32Call
{
	internal static class VER_CONST
	{
		public const byte VER_NT_WORKSTATION		= 1;
		public const byte VER_NT_DOMAIN_CONTROLLER	= 2;
		public const byte VER_NT_SERVER				= 3;
	}

	internal static class FORMAT_FLAGS
	{
		public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;
	}

	internal static class MSG_TYPE
	{
		public const uint WM_COMMAND = 0x111;
	}

	internal static class Flags
	{
		public const uint SND_ASYNC			= 0x0001;
		public const uint SND_NODEFAULT		= 0x0002;
		public const uint SND_APPLICATION	= 0x0080;
		public const uint SND_FILENAME		= 0x20000;
	}
}
