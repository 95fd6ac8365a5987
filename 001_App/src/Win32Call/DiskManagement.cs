using System;
using System.Runtime.InteropServices;

using App.Messaging;

namespace Win32Call
{
	[StructLayout( LayoutKind.Explicit, Pack = 8)]
	internal class MyUnion
	{
		[FieldOffset(0)]
		public long QuadPart;
	}

	internal class DiskManagement
	{
		/// <summary>
		/// Queries the path's volume through its nearest existing folder and returns total free
		/// bytes, not the per-user quota. It returns 0 for a path that is not fully qualified or
		/// whose root is missing.
		/// </summary>
		public static long GetDiskFree(string pPath)
		{
			MyUnion lpFreeBytesAvailableToCaller = new MyUnion();
			MyUnion lpTotalNumberOfBytes = new MyUnion();
			MyUnion lpTotalNumberOfFreeBytes = new MyUnion();
			long freeSpace = 0;
			string Root;
			if (SizeFormatter.IsFullyQualifiedName(pPath))
			{
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(pPath);
				// Under Linux the root "/" may be another file system than the path's.
				while (!dir.Exists && dir.Parent != null)
					dir = dir.Parent;
				Root = dir.FullName;

				if ((System.IO.Directory.Exists(Root)))
				{
					Module.GetDiskFreeSpaceExA(Root,
						lpFreeBytesAvailableToCaller,
						lpTotalNumberOfBytes,
						lpTotalNumberOfFreeBytes);
					freeSpace = lpTotalNumberOfFreeBytes.QuadPart;
				}
			}
			return freeSpace;
		}

		public static byte GetDiskType(string DriveLetter)
		{
			return (byte) Module.GetDriveTypeA(DriveLetter);
		}

		/// <summary>
		/// True when the file's volume is a local fixed disk (DRIVE_FIXED), where a shadow copy
		/// can be made.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsLocalFixedDrive(string pFileName)
		{
			return GetDiskType(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(pFileName))) == 3;
		}

		public static unsafe string LongPathName(string pShortName)
		{
			string str = string.Empty;
			ushort* pLongName;
			// 602 bytes hold the 300 UTF-16 chars passed as the size, plus a terminator.
			pLongName = (ushort*) System.Runtime.InteropServices.Marshal.AllocHGlobal(602);
			
			IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(pShortName);
			void* ptr = p.ToPointer();

			if (Module.GetLongPathNameW((ushort*)ptr, pLongName, 300) != 0)
			{
				IntPtr pStr = new IntPtr(pLongName);
				str = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStr);
			}
			else
			{
				uint errCode = Module.GetLastError();                
			}
			System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
			System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr) pLongName);
			return str;
		}
		// helpers:
		static sbyte FirstDriveFromMask (uint unitmask) // 0x1 -> "A:\"
		{
			sbyte ret = (sbyte)' ';
		        
			for (sbyte i=0; i<26; ++i)
			{
				if ((unitmask & 0x1) != 0)
				{
					ret = (sbyte)(i + 'A');
					break;
				}
				unitmask = unitmask >> 1;
			}
			return ret;
		}
	}
}
