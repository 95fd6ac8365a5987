using System;

using System.Diagnostics;
using System.IO;
using System.Text;
using AppSupport;

public partial class CPath
{
	/// <summary>
	/// Decides folder versus file: an existing file wins, then an existing folder, and a name that
	/// exists as neither is a folder only when it has no extension. Null or empty input counts as a
	/// folder.
	/// </summary>
	public static bool IsDir(string pPath)
	{
		bool fRetVal = true;

		if( pPath != null && pPath.Length > 0 )
		{
			// The result is discarded; the call still throws if the name holds characters
			// Path.GetFileName rejects.
			HasWildcards(pPath);

			// file name might not exist, and not have an extension, either, but really be a directory tree
			if( File.Exists(pPath) )
			{
				fRetVal = false;
			}
			else if( Directory.Exists(pPath) )
			{
				fRetVal = true;
			}
			else
			{
				// file names have extensions. Folders generally don't, as it destroys self-documenting folder trees
				if( Path.GetExtension(pPath).Length <= 0 )
				{
					fRetVal = true;
				}
				else
				{
					fRetVal = false;
				}
			}
		}

		return(fRetVal);
	}

	// test for UNC format
	public static bool IsUncPath(string pPath)
	{
		bool fRetVal;

		// Only the first two characters are tested, so "\\" alone counts as UNC. A null argument
		// throws.
		if(pPath.Length >= 2)
		{
			if(pPath[0] == '\\'  &&  pPath[1] == '\\')
			{
				fRetVal = true;
			}
			else
			{
				fRetVal = false;
			}
		}
		else
		{
			fRetVal = false;
		}

		return( fRetVal );
	}

	public static bool DriveAvailable(string pPath)
	{
		DirectoryInfo	D;
		bool			fRetVal;

		D = new DirectoryInfo(pPath);

		// Tests only the root of the path, so "e:\missing\dir" is true whenever e:\ exists.
		fRetVal = Directory.Exists(D.Root.FullName);

		return( fRetVal );
	}

	// returns the parent folder
	public static string GetPath(string pFullName)
	{
		string	sRetVal = string.Empty;
		int		i;

		// special case drive root 
		if( !IsUncPath(pFullName) )
		{
			// avoid GetDirectoryName "bug"
			if(pFullName.Length > 0)
			{
				sRetVal = Path.GetDirectoryName(pFullName);
			}

			// avoid GetDirectoryName "bug"; "d:\" returns null, rather than d:\ or ""
			if(sRetVal == null  ||  sRetVal.Length <= 0)
			{
				sRetVal = string.Empty;
			}
			else if(sRetVal.Length <= 3)
			{
				// magic number specifies drive+":"+'\\'+<terminating null> '\0
				StringBuilder	S;

				S = new StringBuilder(8);

				// keep only the drive letter and volume separator
				S.Append(pFullName, 0, 2);

				sRetVal = S.ToString();
			}
		}
		else
		{
			// else UncPath; seek the last path separator
			i = pFullName.LastIndexOf(Path.DirectorySeparatorChar);

			// nothing left of the leading "\\" means no parent folder
			if(i > 1)
			{
				sRetVal = pFullName.Substring(0, i);
			}
			else
			{
				sRetVal = string.Empty;
			}
		}

		return( sRetVal );
	}


	public static string AppendPath(string pPath, string pFolderName)
	{
		string	NewPath;

		NewPath = SetBackslashSuffix(pPath);

		// The name must be relative; a leading backslash would give a doubled separator after the
		// suffix is added.
		Debug.Assert(pFolderName[0] != Path.DirectorySeparatorChar, StringTable.DecodeText15346Len38());

		NewPath = NewPath + pFolderName;

		return( NewPath );
	}


	public static string SetFileName(string pFullName, string pFileName)
	{
		string	SimpleName;
		string	NewFileName;

		SimpleName = Path.GetFileName(pFileName);

		// is the target pathname a drive root name x:\? Those are strange...
		if( Path.GetExtension(pFullName).Length == 0 )
		{
			NewFileName = MakeFullPath(pFullName, SimpleName);
		}
		else
		{
			NewFileName	= MakeFullPath(GetPath(pFullName), SimpleName);
		}

		return(NewFileName);
	}


	public static string GetFileName(string pFullName)
	{
		string	sRetVal;

		sRetVal = Path.GetFileName(pFullName);

		// An empty name means the path ends in a separator, as with "d:\"; the first two
		// characters, "d:", are returned instead.
		if( sRetVal == null  ||  sRetVal.Length <= 0 )
		{
			// file name start
			int		iStart = 2;

			StringBuilder	S;

			S = new StringBuilder(8);

			S.Append(pFullName, 0, iStart);

			sRetVal = S.ToString();
		}

		return(sRetVal);
	}


	public static string GetFileNameNoExt(string pFullName)
	{
		string	sRetVal;
		string	sExt;

		// For "c:\a\b.txt" the name is "b.txt" and the extension ".txt", so four characters are
		// cut, giving "b".
		sRetVal = GetFileName(pFullName);
		sExt    = Path.GetExtension(pFullName);

		if(sExt != null && sExt.Length > 0)
		{
			// no need to trim extension, if there is no extension!
			sRetVal = sRetVal.Substring(0, sRetVal.Length-sExt.Length);
		}

		return(sRetVal);
	}


	public static string GetRoot(string pFullName)
	{
		string	sRetVal = string.Empty;

		if( IsUncPath(pFullName) )
		{
			// A UNC path has no drive root, so this is always empty and GetDriveLetter returns
			// '\0' for it.
			sRetVal = pFullName.Substring(0, 0);
		}
		else if( Path.IsPathRooted(pFullName) )
		{
			Debug.Assert(pFullName[1] == Path.VolumeSeparatorChar,	StringTable.DecodeText11398Len32());

			// magic number specifies drive+":"+'\\'
			Int32	iSize = Math.Min(3, pFullName.Length);

			sRetVal = pFullName.Substring(0, iSize);
		}

		return(sRetVal);
	}


	public static string GetVolume(string pFullName)
	{
		string	sRetVal;

		char	chSep;

		// the directory separator char, not the path list separator Path.PathSeparator
		chSep = Path.DirectorySeparatorChar;

		if( IsUncPath(pFullName) )
		{
			int		slash;
			int		iStart;

			StringBuilder	S;

			// Holds only because IsUncPath already checked the second character.
			Debug.Assert(pFullName[1] == chSep, StringTable.DecodeText6114Len36());

			// at this point, we're only validating the server segment: "\\server\" seach start after "\\" at position 2
			slash = pFullName.IndexOf(chSep, 2);

			if(slash < 0)
			{
				throw new MyAppException(10001, string.Format(StringTable.DecodeText9268Len96(), pFullName));
			}

			S = new StringBuilder(2048);

			// Searching past the server separator finds the one after the share, so the result is
			// "\\server\share\", which includes the trailing separator.
			iStart = pFullName.IndexOf(chSep, slash+1);

			if(iStart < 0)
			{
				throw new MyAppException(10001, string.Format(StringTable.DecodeText9268Len96(), pFullName));
			}

			S.Append(pFullName, 0, iStart+1);

			sRetVal = S.ToString();
		}
		else if( Path.IsPathRooted(pFullName) )
		{
			Debug.Assert(pFullName[1] == Path.VolumeSeparatorChar,	StringTable.DecodeText6114Len36());

			Int32	iSize = Math.Min(3, pFullName.Length);

			sRetVal = pFullName.Substring(0, iSize);
		}
		else // relative path
		{
			throw new MyAppException(10001, string.Format(StringTable.DecodeText6114Len120(),  pFullName));
		}


		// The volume is logged at verbose level for every call.
		Logger.gb(Logger.fr, QTraceLevel.Verbose, string.Format(StringTable.DecodeText12174Len100(), pFullName, sRetVal));

		return(sRetVal);
	}


	public static char GetDriveLetter(string pFullName)
	{
		string	sRoot;
		char	chRetVal;

		sRoot	 = GetRoot(pFullName);
		chRetVal = '\0';

		if(sRoot.Length > 0)
		{
			chRetVal = sRoot[0];
		}

		return( chRetVal );
	}


	public static string GetFullNameNoRoot(string pFullName)
	{
		int		iStart;

		// For UNC paths only the "\\" is dropped, so the server name stays at the front.
		if( IsUncPath(pFullName) )
		{
			// beginning of server path
			iStart = 2;
		}
		else if( Path.IsPathRooted(pFullName) )
		{
			Debug.Assert(pFullName[1]	== Path.VolumeSeparatorChar,	StringTable.DecodeText7826Len52());

			// root length
			iStart = 3;
		}
		else
		{
			// relative path; no root element
			iStart = 0;
		}


		return(pFullName.Substring(iStart));
	}


	// append path separator char

	public static string SetBackslashSuffix(string pPathName)
	{
		string	sRetVal;

		// The last character is indexed, so an empty or null path throws.
		if(pPathName[pPathName.Length-1] != '\\')
		{
			sRetVal	= pPathName + StringTable.DecodeText4438Len2();
		}
		else
		{
			sRetVal	= pPathName;
		}

		Debug.Assert(sRetVal[sRetVal.Length-1] == '\\', StringTable.DecodeText12704Len54());

		return(sRetVal);
	}


	// if the path name doesn't already end with '\'
	// then add '\' between path and full name
	// and catenate the bloody thing
	public static string MakeFullPath(string pPathName, string pFullName)
	{
		string		sRetVal;

	// path name is always required
		Debug.Assert(pPathName != null, StringTable.DecodeText10692Len42());

	// full name could be just a file name
		Debug.Assert(pFullName != null, StringTable.DecodeText10692Len42());

		// An empty path leaves the name unchanged, so the result stays relative.
		if(pPathName.Length > 0  &&  pPathName[pPathName.Length-1]  !=  '\\')
		{
			sRetVal = pPathName + StringTable.DecodeText4438Len2() + pFullName;
		}
		else
		{
			sRetVal = pPathName + pFullName;
		}

		return(sRetVal);
	}

	// ok, sort of...: have to handle PathParams parameters as "drive:\path" or " "-nothing"-,  or "\path"...
	// so we try to create a composite of the two strings
	public static string ConcatPath(string pPathName1, string pPathName2)
	{
		StringBuilder	Path;
		string			sRetVal;

		if(pPathName1 != null && pPathName1.Length > 0)
		{
			int		ch;

			Path = new StringBuilder(1024);


			if(pPathName1[pPathName1.Length-1] == '\\')
			{
				// omit trailing \ for this part of the path
				ch = pPathName1.Length - 1;
			}
			else
			{
				ch = pPathName1.Length;
			}

			Path.Append(pPathName1,0,ch);


			// note that we test only on "[1]" -- detect PathParams of beginning "d:\"
			// note duplication: d:\dir1   d:\dir2 -> .Concat("d:\\dir1", "d:\\dir2")
			if(pPathName2[1] == System.IO.Path.VolumeSeparatorChar)
			{
				// special case, remove drive and volume separator

				Debug.Assert(pPathName2[1] == System.IO.Path.VolumeSeparatorChar,	StringTable.DecodeText9508Len38());
				Debug.Assert(pPathName2[2] == '\\',						StringTable.DecodeText9508Len38());

				string pathname;
				int		count;

				pathname = GetPath(pPathName2);

				// the parent path carries no trailing backslash: |"d:\dir1"|
				Debug.Assert(pathname[pathname.Length-1] != '\\', StringTable.DecodeText9508Len38());

				// Skips the two "d:" characters and keeps the rest of the parent from its leading
				// backslash onward.
				count = pathname.Length - 2;

				Path.Append(pathname, 2, count);


				sRetVal = Path.ToString();
			}
			else
			{
				Debug.Assert(pPathName2[0] != '\\',	StringTable.DecodeText9508Len38());

				if(pPathName2[0] != '\\')
				{
					Path.Append(StringTable.DecodeText4438Len2());
				}

				Path.Append(pPathName2);

				// sanitize input, stripping parent path after cat is made;
				// will also filter wayward file names
				sRetVal = GetPath(Path.ToString());
			}
		}
		else
		{
			// make sure that the given path doesn't include a file name anyway; strip off the parent path
			sRetVal = GetPath(pPathName2);
		}

		return(sRetVal);
	}

	// here to provide "complete" interface (consistency) for these functions
	public static string SetExt(string pFullName, string pExt)
	{
		return(Path.ChangeExtension(pFullName, pExt));
	}

	public delegate void FileItemCallback(PathParams pParams, FileInfo pFI);

	public delegate void NotifyCallback(PathParams pParams);

	/// <summary>
	/// The result is the byte total that GetFileCount adds up in PathParams.
	/// </summary>
	public static long GetDiskSpaceUsed(string pPathName, bool Recurse)
	{
		PathParams	P;

		P = new PathParams();

		P.m_pPathName = pPathName;
		P.m_Recurse = Recurse;

		GetFileCount(P);

		return(P.m_TotalFileSize);
	}

	// property testers
	public static bool HasWildcards(string pPath)
	{
		bool fRetVal;
		char[]	WildChars;

		WildChars = new char[] { '*', '?' };

		if(Path.GetFileName(pPath).IndexOfAny(WildChars) >= 0)
		{
			fRetVal = true;
		}
		else
		{
			fRetVal = false;
		}

		return(fRetVal);
	}

	public static bool IsValidName(string pFullPath)
	{
		bool	fRetVal = true;

		// Leading or trailing spaces make a name invalid even though GetFullPath accepts it.
		char	[]	mask	= {' ',};

		try
		{
			string temp;
			// The value is not used; the call is made only to see whether it throws.
			temp = Path.GetFullPath(pFullPath);

			if(pFullPath.Trim(mask).Length != pFullPath.Length)
			{
				fRetVal = false;
			}
		}
		catch(ArgumentException)
		{
			fRetVal = false;
		}
		catch(PathTooLongException)
		{
			fRetVal = false;
		}
		catch(NotSupportedException)
		{
			fRetVal = false;
		}

		return(fRetVal);
	}


	// hopefully covers LFN and non-LFN cases...
	public static bool IsValidPathLength(string pFullPath)
	{
		bool	fRetVal;

		int		iLen;

		iLen = pFullPath.Length;

		// 260 is the classic MAX_PATH, which counts the terminating null, so the longest allowed
		// name is 259 characters.
		if(iLen+1 > 260)
		{
			Logger.gb(Logger.fr, QTraceLevel.Verbose,	StringTable.DecodeText8268Len108(), pFullPath, iLen.ToString());

			fRetVal = false;
		}
		else
		{
			Logger.gb(Logger.fr, QTraceLevel.Max, StringTable.DecodeText4808Len90(), pFullPath, iLen.ToString());

			fRetVal = true;
		}

		return(fRetVal);
	}


	public static string MakeAlbeTecPath(string pFileName, string pDriveSuffix)
	{
		string	sRetVal;

		if( !IsUncPath(pFileName) )
		{
			StringBuilder	S;
			char			Letter;

			// target is an ordinary, local filename (like "c:\path\name")
			// convert to backup target name
			Debug.Assert(pFileName[1] == Path.VolumeSeparatorChar,	StringTable.DecodeText14382Len50());
			Debug.Assert(pFileName[2] == '\\',						StringTable.DecodeText14382Len50());

			S = new StringBuilder(2048);

			// create a "drive:" name for a rooted path
			Letter = pFileName[0];
			Letter = char.ToUpper(Letter);
			S.Append(Letter);
			// "c:\data\x" with suffix "$" gives "C$\data\x"; the separator is copied with the rest
			// of the name.
			S.Append(pDriveSuffix);

			// subtract: "D:\    " -> "D$\    " == "D$\    "
			//					-2 -2 +2
			Int32	iCt;

			iCt = pFileName.Length - 2;
			S.Append(pFileName, 2, iCt);

			// done
			sRetVal = S.ToString();
		}
		else
		{
			StringBuilder	S;

			Debug.Assert(pFileName[1] == '\\',						StringTable.DecodeText14382Len50());

			S = new StringBuilder(2048);

			// A UNC name keeps its server and share but loses the "\\", so "\\srv\share\x" becomes
			// "srv\share\x".
			S.Append(pFileName, 2, pFileName.Length-2);

			// done
			sRetVal = S.ToString();
		}


		// throw an exception for this
		if( !IsValidPathLength(sRetVal) )
		{
			int			iLen = 260;

			throw new MyAppException(3044, string.Format(StringTable.DecodeText13098Len122(), pFileName, iLen.ToString()));
		}

		return(sRetVal);
	}
}
