/*
 * Collects native entry points as static externs: an archive DLL, Win32 timer, window, shell and
 * disk calls, and C runtime routines. The managed methods convert between .NET strings and
 * null-terminated ANSI byte buffers and pass the WinMain command line to handle_WinMain_input.
 * They also wrap BinaryFormatter so objects can be written to and read from byte arrays. Records
 * written back to back by SerializeToBuffer can be read back in order by DeserializeMany. The
 * class keeps no state of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Policy;
using App.Messaging;

internal partial class Module 
{
	#region Win32 Imports

	/// <summary>
	/// These are the archive DLL's entry points, marshalled with Unicode strings. Most return int
	/// codes whose meaning is set by that DLL, and several take a ConditionCheck or ItemCallback
	/// argument.
	/// </summary>
	[DllImport("TrueZip.dll",EntryPoint = "TrueZipDoNothing",CharSet = CharSet.Unicode)]	public static extern int TrueZipDoNothing();

	[DllImport("TrueZip.dll",EntryPoint = "RemoveFile",CharSet = CharSet.Unicode)]	public static extern int RemoveFile(ConditionCheck archive, string file_to_remove, string pszWorkDir, string pszErrorOut);

	[DllImport("TrueZip.dll",EntryPoint = "CreateArchive",CharSet = CharSet.Unicode)]	public static extern int CreateArchive(string archive_name, string source_folder, string source_wild_card, string pszErrorOut, int DeleteSourceFiles);

	[DllImport("TrueZip.dll",EntryPoint = "CopyArchiveFiles",CharSet = CharSet.Unicode)]	public static extern int CopyArchiveFiles( ConditionCheck source_archive, string wild_card, string pszDestinationDir, string pszWorkDir, string pszErrorOut);

	[DllImport("TrueZip.dll",EntryPoint = "SetArchiveComment",CharSet = CharSet.Unicode)]	public static extern int /*BOOL WINAPI */ SetArchiveComment(string czipName,string comment_text);
	
	[DllImport("TrueZip.dll",EntryPoint = "GetArchiveComment",CharSet = CharSet.Unicode)]	public static extern string GetArchiveComment(string czipName);
	
	[DllImport("TrueZip.dll",EntryPoint = "ExtractFile",CharSet = CharSet.Unicode)]	public static extern int ExtractFile(ConditionCheck zip_in, string file_to_remove, string target_dir, string pszWorkDir, string pszErrorOut, int DeleteAfterExtract);
	
	[DllImport("TrueZip.dll",EntryPoint = "UpdateFile",CharSet = CharSet.Unicode)]	public static extern int UpdateFile(ConditionCheck zip_in, string quality_name, string local_storage, string pszWorkDir, string pszErrorOut, int DeleteAfterExtract);

	[DllImport("TrueZip.dll",EntryPoint = "IsValidArchive",CharSet = CharSet.Unicode)]	public static extern bool IsValidArchive(string archive_name);
	
	[DllImport("TrueZip.dll",EntryPoint = "GetFileStats",CharSet = CharSet.Unicode, CallingConvention=CallingConvention.StdCall)] public static extern int GetFileStats(ItemCallback result, string full_filename);

	/// <summary>
	/// A waitable timer is used in this order: CreateWaitableTimer returns a handle (null on
	/// failure), SetWaitableTimer arms it, CancelWaitableTimer disarms it, and CloseHandle, called
	/// last, releases the handle.
	/// </summary>
	[DllImport("Kernel32",EntryPoint = "CancelWaitableTimer")]	public static extern unsafe bool CancelWaitableTimer ( void* hTimer );	
	/// <summary>
	/// A negative due time counts from now in 100-nanosecond units and a positive one is absolute.
	/// An lPeriod of zero makes the timer fire once.
	/// </summary>
	[DllImport("Kernel32",EntryPoint = "SetWaitableTimer")]	public static extern unsafe bool SetWaitableTimer ( void* hTimer , Win32Call.MyUnion pDueTime, int lPeriod, Win32Call.CallBack pfnCompletionRoutine, void* lpArgTimToCompletionRoutine, bool fResume);	
	[DllImport("Kernel32",EntryPoint = "CloseHandle")]	public static extern unsafe bool CloseHandle ( void* hObject );	
	[DllImport("Kernel32",EntryPoint = "CreateWaitableTimer")]	public static extern unsafe void* CreateWaitableTimer ( void* MySingleToken , bool bManualReset , string timerName );	
	/// <summary>
	/// Fills the pointed-to _GUID and returns an RPC status, where zero means success.
	/// </summary>
	[DllImport("rpcrt4.dll",EntryPoint = "UuidCreateSequential")]	public static extern unsafe int UuidCreateSequential(_GUID* valOid);	
	/// <summary>
	/// Queues the message for hWnd and returns without waiting for it to be handled. A false result
	/// means the message was not queued.
	/// </summary>
	[DllImport("User32.dll",EntryPoint = "PostMessageA")]	public static extern unsafe bool PostMessageA2 ( void* hWnd , uint Msg , uint wParam , int lParam );	
	[DllImport("Kernel32.dll",EntryPoint = "Beep")]	public static extern bool Beep ( int iFreq , int iDuration );
	
	/// <summary>
	/// Returns the previous execution-state flags, or zero if the call fails.
	/// </summary>
	[DllImport("Kernel32",EntryPoint = "SetThreadExecutionState")]	public static extern Int64 SetThreadExecutionState (Int64 esFlags);
	
	[DllImport("User32.dll",EntryPoint = "SetForegroundWindow")]	public static extern unsafe bool SetForegroundWindow2 ( void* hWnd);
	
	[DllImport("User32.dll",EntryPoint = "OpenIcon")]	public static extern unsafe bool OpenIcon ( void* hWnd );
	
	[DllImport("Kernel32",EntryPoint = "GetVersionExA")]	public static extern unsafe bool GetVersionExA  (_OSVERSIONINFOA* lpVersionInformation);	
	[DllImport("Kernel32",EntryPoint = "GetDriveTypeA")]	public static extern uint GetDriveTypeA (string lpRootPathName);	
	/// <summary>
	/// The three outputs are the bytes free to the calling user, the total bytes and the total free
	/// bytes.
	/// </summary>
	[DllImport("Kernel32",EntryPoint = "GetDiskFreeSpaceExA")]	public static extern bool GetDiskFreeSpaceExA ( string lpDirectoryName , Win32Call.MyUnion lpFreeBytesAvailableToCaller , Win32Call.MyUnion lpTotalNumberOfBytes , Win32Call.MyUnion lpTotalNumberOfFreeBytes );
	
	#endregion
	#region C Imports
	
	/// <summary>
	/// These externs use MethodImplOptions.Unmanaged instead of DllImport, so no library name
	/// appears with them.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void _CxxThrowException ( void* pExceptionObject , _s__ThrowInfo* pThrowInfo );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void __CxxUnregisterExceptionObject ( void* pExcept , int frameTry );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int __CxxRegisterExceptionObject ( void* pExcept , void* pRN );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern int __CxxQueryExceptionSize ();	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int __CxxDetectRethrow ( void* pExcept );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int __CxxExceptionFilter ( void* pRN , void* exceptionPointers , int isTerminating , void* pExcept );	
	[DllImport("msvcrt.dll",EntryPoint = "malloc",CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void* @new  ( uint cb );	
	[DllImport("msvcrt.dll",EntryPoint = "free",CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void delete ( void* pUserData );	
	[DllImport("User32.dll",EntryPoint = "DestroyIcon"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int DestroyIcon (HICON__* hIcon );	
	[DllImport("Kernel32",EntryPoint = "GetLastError"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern uint GetLastError ();	
	[DllImport("shell32.dll",EntryPoint = "SHGetFileInfoA"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe uint SHGetFileInfoA (sbyte* pszPath , uint dwFileAttributes , _SHFILEINFOA* psfi , uint cbFileInfo , uint uFlags );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void* malloc (uint _Size );	
	/// <summary>
	/// Icons returned by this call must each be released with DestroyIcon.
	/// </summary>
	[DllImport("shell32.dll",EntryPoint = "ExtractIconExA"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe uint ExtractIconExA ( sbyte* lpszFile , int nIconIndex , HICON__* * phiconLarge , HICON__* * phiconSmall , uint nIcons );	
	[DllImport("shell32.dll",EntryPoint = "Shell_NotifyIconA"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int Shell_NotifyIconA(uint dwMessage , _NOTIFYICONDATAA* lpData );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int PostMessageA (HWND__* hWnd , uint Msg , uint wParam , int lParam );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int TrackPopupMenu (HMENU__* hMenu , uint uFlags , int x , int y , int nReserved , HWND__* hWnd , tagRECT* prcRect );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int AppendMenuA (HMENU__* hMenu , uint uFlags , uint uIDNewItem , sbyte* lpNewItem );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int SetForegroundWindow (HWND__* hWnd );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe HMENU__* CreatePopupMenu ();	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe sbyte* strncpy ( sbyte* strDest , sbyte* strSource , uint count );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe void* LoadImageA ( HINSTANCE__* hInst , sbyte* name , uint type , int cxDesired , int cyDesired , uint fuLoad );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe HICON__* LoadIconA (HINSTANCE__* hInstance , sbyte* lpIconName );	
	[DllImport("msvcrt.dll",EntryPoint = "strlen",CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe uint strlen (sbyte* _Str );	
	/// <summary>
	/// Returns the characters written, not counting the terminator. If cchBuffer is too small it
	/// returns the size needed including the terminator, and it returns zero on failure.
	/// </summary>
	[DllImport("Kernel32",EntryPoint = "GetLongPathNameW"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe uint GetLongPathNameW ( ushort* lpwszShortPath , ushort* lpwszLongPath , uint cchBuffer );	
	[DllImport("Kernel32",EntryPoint = "FormatMessageW"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe uint FormatMessageW (uint dwFlags , void* lpSource , uint dwMessageId , uint dwLanguageId , ushort* lpBuffer , uint nSize , sbyte** Arguments );	
	[DllImport("winmm.dll",EntryPoint = "PlaySoundA"), SuppressUnmanagedCodeSecurityAttribute()]	public static extern unsafe int PlaySoundA(sbyte* pszSound , HINSTANCE__* hmod , uint fdwSound );	
	[MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurityAttribute()]	public static extern uint _WinMainCRTStartup ();	
	#endregion	

	/// <summary>
	/// Copies the null-terminated command line into a managed string and passes it, with hInst
	/// widened to long, to handle_WinMain_input. The return value is 0 whenever that call comes
	/// back.
	/// </summary>
	public static unsafe int WinMain(HINSTANCE__* hInst, HINSTANCE__* hInstance, sbyte* lpCmdLine, int nCmdShow)	
{		string my_target = System.Convert.ToString(new string(lpCmdLine));		handle_WinMain_input((long)hInst,my_target);
		return(0);	}

	/// <summary>
	/// Writes my_target into the caller's buffer z of iz bytes as a null-terminated ANSI string and
	/// returns the bytes copied, without the terminator. A temporary HGlobal copy is freed before
	/// returning, and iz must be at least 1 because the terminator is always written. With "abc",
	/// iz 10 returns 3, iz 3 copies "ab" and returns 2, and an empty string returns 0.
	/// </summary>
	public static unsafe int CopyStringToBuffer(string my_target, sbyte* z, int iz)	
{		int z1,iz_1;		sbyte* lpCmdLine_2;		int n;		IntPtr p;				p=System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(my_target);		lpCmdLine_2 = (sbyte*) p.ToPointer();
		iz_1 = my_target.Length;

		// The loop stops after iz-1 bytes or after iz_1 bytes, whichever comes first, so the
		// terminator index z1 is at most iz-1.
		z1=0;				if(0<iz_1)		{			n = iz-1;			while(z1 < n)			{				z[z1+0] = lpCmdLine_2[z1+0];				z1 += 1;				if(z1 >= iz_1)				{					break;				}			}		}				z[z1+0]=0;		IntPtr BuffPtr=new IntPtr((void*) lpCmdLine_2);		System.Runtime.InteropServices.Marshal.FreeHGlobal(BuffPtr);		return (z1);	}
	
	/// <summary>
	/// Builds a string from a null-terminated byte buffer by widening each byte to the char with
	/// the same code, so 0xE9 becomes U+00E9 and no code page is involved.
	/// </summary>
	public static unsafe string PtrToStringAnsi(sbyte *z)
	{
		int z1, n;
		sbyte ch;
		System.Text.StringBuilder si;
		// Because n includes the terminator, the loop's length limit is reached at the same point
		// as the zero byte.
		n = (int)strlen(z)+1;
		si = new System.Text.StringBuilder(n);
		z1=0;
		if(z1 < n)
		{
			for(;;)
			{
				ch = z[z1+0];
				if(ch == 0)
				{
					break;
				}
				si.Append((char)(byte)ch);
				z1 += 1;
				if(z1 >= n)
				{
					break;
				}
			}
		}
		string ret_string = si.ToString();
		return ret_string.ToString();
	}
	
	/// <summary>
	/// Serializes my_obj and copies the bytes into dest from offset onward. It returns their count
	/// so the caller can move offset past this record before writing the next.
	/// </summary>
	public static Int32 SerializeToBuffer(Object my_obj, byte[] dest, int offset)
	{
		System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		MemoryStream ms=new MemoryStream();
		bf.Serialize(ms,my_obj);
		int length_return=(int)ms.Length;
		// Only ms.Length bytes are copied, because GetBuffer can return a longer internal array.
		// Array.Copy throws if dest has too little room after offset.
		Array.Copy(ms.GetBuffer(),0,dest,offset,length_return);
		ms.Close();
		return length_return;
	}
	
	public static byte[] Serialize(Object my_obj)
	{
		System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		MemoryStream ms=new MemoryStream();
		bf.Serialize(ms,my_obj);
		// ToArray returns a new array exactly as long as the stream.
		byte[] ba=ms.ToArray();
		ms.Close();
		return ba;
	}
	
	/// <summary>
	/// Reads one object from the bytes of source starting at offset. Any bytes after that object
	/// are ignored.
	/// </summary>
	public static object Deserialize(byte[] source, int offset)
	{
		System.Object my_obj;
		System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
		MemoryStream ms=new MemoryStream();
		int length_in=source.Length - offset;
		ms.Write(source,offset,length_in);
		// Writing left the position at the end, so without this rewind Deserialize would find
		// nothing to read.
		ms.Seek(0,SeekOrigin.Begin);
		my_obj=bf.Deserialize(ms);
		ms.Close();
		return my_obj;
	}

	/// <summary>
	/// Reads num_rec objects in sequence from the start of source. Each Deserialize leaves the
	/// stream just past the record it read, so records written by repeated SerializeToBuffer calls
	/// come back in order. A num_rec of 0 gives an empty array. Too few records make Deserialize
	/// throw, and the exception is rethrown unchanged while finally closes the stream.
	/// </summary>
	public static object[] DeserializeMany(byte[] source, int num_rec)
	{
		MemoryStream ms=null;
		int i;
		object[] ret_objs=new object[num_rec];
		
		try{
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf=new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			ms=new MemoryStream();
			ms.Write(source,0,source.Length);
			ms.Seek(0,SeekOrigin.Begin);

			for(i=0;i<num_rec;++i)
			{
				ret_objs[i] = bf.Deserialize(ms);
			}

		}
		catch(System.Runtime.Serialization.SerializationException)
		{	throw;	}
		catch(Exception)
		{	throw;	}
		finally
		{
			ms.Close();
		}
		
		return ret_objs;
	}
}
