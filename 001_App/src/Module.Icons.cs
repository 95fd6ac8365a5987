using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// Small (16x16) shell icons for the file lists of the wizard and the restore window.
/// </summary>
internal partial class Module
{
	protected const uint SHGFI_ICON					= 0x100;
	protected const uint SHGFI_SMALLICON			= 0x1;
	protected const uint SHGFI_USEFILEATTRIBUTES	= 0x10;
	protected const uint FILE_ATTRIBUTE_NORMAL		= 0x80;

	/// <summary>
	/// An icon of shell32.dll by its index, e.g. 3 a closed folder, 8 a fixed drive, 10 a
	/// drive that is not connected, 15 the computer.
	/// </summary>
	public static unsafe Icon GetStockIcon(int nIconIndex)
	{
		HICON__* hIcon = null;
		IntPtr pszFile = Marshal.StringToHGlobalAnsi("shell32.dll");
		try
		{
			ExtractIconExA((sbyte*)pszFile.ToPointer(), nIconIndex, null, &hIcon, 1);
		}
		finally
		{
			Marshal.FreeHGlobal(pszFile);
		}
		return TakeIcon(hIcon);
	}

	/// <summary>
	/// The icon the shell shows for an existing file.
	/// </summary>
	public static Icon GetFileIcon(string pFileName)
	{
		return GetShellIcon(pFileName, 0, SHGFI_ICON | SHGFI_SMALLICON);
	}

	/// <summary>
	/// The icon the shell shows for files of this name's type; the file need not exist, so it
	/// serves the archived files of the restore window.
	/// </summary>
	public static Icon GetFileTypeIcon(string pFileName)
	{
		return GetShellIcon(pFileName, FILE_ATTRIBUTE_NORMAL, SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
	}

	protected static unsafe Icon GetShellIcon(string pFileName, uint dwFileAttributes, uint uFlags)
	{
		_SHFILEINFOA sfi = new _SHFILEINFOA();
		IntPtr pszPath = Marshal.StringToHGlobalAnsi(pFileName);
		try
		{
			SHGetFileInfoA((sbyte*)pszPath.ToPointer(), dwFileAttributes, &sfi, (uint)sizeof(_SHFILEINFOA), uFlags);
		}
		finally
		{
			Marshal.FreeHGlobal(pszPath);
		}
		return TakeIcon(sfi.hIcon);
	}

	/// <summary>
	/// Copies the native icon into a managed one and frees the handle. With no icon from the
	/// shell the application icon stands in, so the lists always get an image to add.
	/// </summary>
	protected static unsafe Icon TakeIcon(HICON__* hIcon)
	{
		if (hIcon == null)
			return new Icon(SystemIcons.Application, 16, 16);

		return Win32Call.TrayIcon.CreateIconFromHandle(new IntPtr(hIcon));
	}
}
