using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using App.Messaging;

/// <summary>
/// Path string conversion functions.
/// </summary>
public partial class CPath
{
    public delegate void FileItemCallback(PathParams pParams,FileInfo pFI);
    public delegate void NotifyCallback(PathParams pParams);

    #region Path Parsing and Construction Functions

    /// <summary>
    /// Null or empty input counts as a folder. An existing file gives false and an existing folder
    /// gives true. A path that does not exist is judged by its extension: "c:\data" gives true and
    /// "c:\a.txt" gives false.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public static bool IsDir(String pPath)
    {
        bool    Val = true;

        if ( pPath != null && pPath.Length > 0 )
        {
            HasWildcards(pPath);

            if ( File.Exists(pPath) )
                Val = false;
            else if ( Directory.Exists(pPath) )
                Val = true;
            else
                Val = Path.GetExtension(pPath).Length <= 0;
        }

        return Val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public static bool IsUncPath(String pPath)
    {
        char  cPathSep = Path.DirectorySeparatorChar;
        bool            IsUnc;

        IsUnc = false;
        // A path is UNC only when it starts with two separators, as in "\\server\share". A null
        // argument throws, because Length is read first.
        if ( pPath.Length >= 2 && pPath[0] == cPathSep && pPath[1] == cPathSep )
        {
            IsUnc = true;
        }

        return IsUnc;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public static bool DriveAvailable(string pPath)
    {
        DirectoryInfo   DI = new DirectoryInfo(pPath);
        // Only the root is tested, so "d:\x\y" is available whenever "d:\" exists, even if the
        // folders under it do not.
        return Directory.Exists(DI.Root.FullName);
    }

    /// <summary>
    /// Returns the folder part without a trailing separator. A file in a drive root gives the bare
    /// drive: "c:\a.txt" gives "c:". Errors are rethrown as PathException 10712 for an over-long
    /// path and 10713 for anything else.
    /// </summary>
    public static String GetPath(String pFullName)
    {
        String  Val = String.Empty;
        int     SepIndex;

        try
        {
            if ( false == IsUncPath(pFullName) )
            {
                if ( pFullName.Length > 0 )
                    Val = Path.GetDirectoryName(pFullName);

                if ( Val != null && Val.Length > 0 )
                {
                    // Path.GetDirectoryName returns the root with its separator ("c:\", length 3).
                    // Keeping only the first two characters turns it into "c:".
                    if ( Val.Length <= 3 )
                    {
                        StringBuilder   sb = new StringBuilder(8);
                        sb.Append(pFullName,0,2);
                        Val = sb.ToString();
                    }
                }
                else 
                    Val = String.Empty;
            }
            else
            {
                // UNC paths are cut at the last separator: "\\server\share\f.txt" gives
                // "\\server\share". "\\server" has its last separator at index 1, so it gives
                // empty.
                SepIndex = pFullName.LastIndexOf(Path.DirectorySeparatorChar);
            
                if ( SepIndex > 1 )
                    Val = pFullName.Substring(0,SepIndex);
                else
                    Val = String.Empty;
            }
        }
        catch (PathTooLongException ex)
        {
            throw new PathException(10712,String.Format("Path too long for {0}",pFullName),ex);
        }
        catch (Exception ex)
        {
            throw new PathException(10713, String.Format("CPath::GetPath(): {0}",pFullName),ex);
        }

        return Val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public static bool HasPath(String pFullName)
    {
        bool    HasPath;

        // Empty means no folder part. A file in a drive root still has a path ("c:").
        if ( "" == GetPath(pFullName) )
            HasPath = false;
        else
            HasPath = true;

        return HasPath;
    }

    public static String GetFileName(String pFullName)
    {
        String  Val;

        String  PathRem = Path.GetFileName(pFullName);

        // Input rejected by IsString gives empty. A name part rejected by IsString, as for a bare
        // root, gives the first two characters of the input, which is the drive.
        if ( ! SizeFormatter.IsString(pFullName) )
            Val = String.Empty;
        else if ( ! SizeFormatter.IsString(PathRem) )
        {
            StringBuilder   Temp = new StringBuilder();
            Temp.Append(pFullName,0,2);
            Val = Temp.ToString();
        }
        else
            Val = PathRem;

        return Val;
    }

    public static String GetExt(String pFullName)
    {
        return Path.GetExtension(pFullName);
    }

    public static String GetFileNameNoExt(String pFullName)
    {
        String  Val;
        String  Ext;

        Val = GetFileName(pFullName);
        Ext = Path.GetExtension(pFullName);

        // The extension length is cut from the name's end: "c:\a\b.txt" gives "b".
        if ( Ext != null && Ext.Length > 0 )
            Val = Val.Substring(0,Val.Length-Ext.Length);


        return Val;
    }

    /// <summary>
    /// Get the root for a rooted drive path.
    /// </summary>
    /// <remarks>
    ///     1) GetRoot("\\\\a\\b.txt")  = ""
    ///     2) GetRoot("c\\d.txt") = ""
    ///     3) GetRoot("c:\\d.txt") = "c:\"
    /// </remarks>
    public static String GetRoot(String pFullName)
    {
        String  Val = string.Empty;

        if ( IsUncPath(pFullName) )
        {
            // UNC paths have no drive root here, so the result is empty.
            Val = pFullName.Substring(0,0);
        }
        else if ( IsRooted(pFullName) )
        {
            // This assumes the "x:" form. Taking at most 3 characters lets "c:" come back as "c:".
            Debug.Assert(pFullName[1] == ':', "CPath::GetRoot()");
            int Len = Math.Min(3,pFullName.Length);
            Val = pFullName.Substring(0,Len);
        }

        return Val;
    }



    // Rooted as on Windows: a drive-letter path ("x:\") is rooted here too, beside one at '/'.
    static bool IsRooted(String pFullName)
    {
        return Path.IsPathRooted(pFullName) || SizeFormatter.IsFullyQualifiedName(pFullName);
    }

    //
    // Return the volume for the path ("c:\" or the leading part of a unc path).
    // Throws if the path is not rooted.
    public static string GetVolume(String pFullName)
    {
        String  Val;
        Char    cPathSep = Path.DirectorySeparatorChar;

        if ( IsUncPath(pFullName) )
        {
            Int32       Index;
            int         Pos;
            StringBuilder    Temp;

            Debug.Assert(pFullName[1] == cPathSep, "CPath::GetVolume()");

            Index = pFullName.IndexOf(cPathSep,2);

            if ( Index < 0 )
                throw new PathException(10704,String.Format("CPath::GetVolume(): Invalid unc volume name {0}.",pFullName));

            Temp = new StringBuilder(2048);
            Pos = pFullName.IndexOf(cPathSep,Index+1);

            if ( Pos < 0 )
                throw new PathException(10704,String.Format("CPath::GetVolume(): Invalid unc volume name {0}.",pFullName));

            // Pos+1 keeps the separator that ends the volume.
            Temp.Append(pFullName,0,Pos+1);
            Val = Temp.ToString();
        }
        else if ( IsRooted(pFullName) )
        {
            Debug.Assert(pFullName[1] == ':', "CPath::GetVolume()");
            int Len = Math.Min(3,pFullName.Length);
            Val = pFullName.Substring(0,Len);
        }
        else
        {
            // Relative paths have no volume and are rejected with code 10704.
            throw new PathException(10704,String.Format("CPath::GetVolume(): Invalid volume name {0}. Must be rooted.",pFullName));
        }
        TraceLog.WriteSwitch(TraceLog.UtilSwitch,QTraceLevel.Max,String.Format("CPath::GetVolume(): Exit, Path={0}, VolumeName={1}",pFullName,Val));

        return Val;
    }


    //
    // Return the drive letter if a rooted drive
    // If the file is a unc then the function will return (char)0
    [return:MarshalAs(UnmanagedType.U2)]
    public static char GetDriveLetter(String pFullName)
    {
        char        Val;
        String  Volume;
        
        // The letter keeps its case as written. It is (char)0 for UNC and relative paths.
        Volume = GetRoot(pFullName);
        Val = (char)0;
        if ( Volume.Length > 0 )
            Val = Volume[0];

        return Val; 
    }


    //
    // Returns Full name with full path, but no volume name or root.
    public static String GetFullNameNoRoot(String pFullName)
    {
        int Pos;

        // UNC drops only the two leading separators: "\\server\vault\image.gif" gives
        // "server\vault\image.gif". A drive path drops three characters: "d:\images\image.gif"
        // gives "images\image.gif".
        if ( IsUncPath(pFullName) )
            // "\\\\server\\vault\\image.gif"
            Pos = 2;
        else if ( IsRooted(pFullName) )
        {
            // "d:\\images\\image.gif"
            Debug.Assert(pFullName[1] == ':', "CPath::GetFullNameNoRoot()");
            Pos = 3;
        }
        else
            Pos = 0;

        return pFullName.Substring(Pos);
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public static bool IsSubdir(String pFullName, String pParentFolder)
    {
        // This is a prefix test over the parent's length and ignores case. There is no check that
        // a separator follows the prefix.
        return 0 == String.Compare(pFullName, 0, pParentFolder, 0, pParentFolder.Length, true);
    }


    public static String[] Split(String pFullName)
    {
        String[]    Parts;
        char[]      Seps = new char[1];
        Seps.Initialize();
        Seps[0] = Path.DirectorySeparatorChar;

        Parts = pFullName.Split(Seps);

        // Splitting "\\srv\share\f" gives "", "", "srv", "share", "f". The two empty leading parts
        // are dropped and "\\" is put back on the server part.
        if ( IsUncPath(pFullName) )
        {
            if ( Parts.Length < 2 )
                throw new PathException(10709,String.Format("CPath::Split() error splitting {0}",pFullName));

            int Num = Parts.Length - 2;
            String[] TempParts = new String[Num];
            Array.Copy(Parts,2,TempParts,0,Num);

            Parts = TempParts;
            TempParts[0] = string.Format(@"\\{0}",TempParts[0]);
        }

        return Parts;
    }

    public static String MakeFullPath(String pDir, String pFileName, String pExt)
    {
        return CPath.SetExt(CPath.MakeFullPath(pDir, pFileName), pExt);
    }



    //
    // Make a full name from a prefix path, and a suffix.
    public static String MakeFullPath(String pPrefixDir, String pFullName)
    {
        // Null prefix or suffix throws 10705 or 10706. The asserts also stop debug builds.
        if ( pPrefixDir == null )
        {
            Debug.Assert(false, "CPath::MakeFullPath(): Missing prefix");
            throw new PathException(10705, "CPath::MakeFullPath(): Missing prefix");
        }

        if ( pFullName == null )
        {
            Debug.Assert(false, "CPath::MakeFullPath(): Missing suffix");
            throw new PathException(10706, "CPath::MakeFullPath(): Missing suffix");
        }

        StringBuilder   sb;

        // Leave slash if one there else delete it.
        int len1;     // String len.
        // Exactly one backslash joins the parts: ("c:\a\", "\b.txt") and ("c:\a", "b.txt") both
        // give "c:\a\b.txt".
        if( pPrefixDir[pPrefixDir.Length-1] == '\\' )
            len1 = pPrefixDir.Length-1;
        else
            len1 = pPrefixDir.Length;

        sb = new StringBuilder(256);
        sb.Append(pPrefixDir,0,len1);
        sb.Append(@"\");

        int start = 0;
        if( pFullName.Length > 0  && pFullName[0] == '\\' )
            start = 1;
        sb.Append(pFullName,start,pFullName.Length-start);

        return sb.ToString();
    }



    public static String SetFileName(String pCurFullName, String pNewFileName)
    {
        return SetFileName(pCurFullName,pNewFileName,true);
    }

    public static String SetFileName
    (
        String  pCurFullName,
        String  pNewFileName,
        [MarshalAs(UnmanagedType.U1)]
        bool    UseNewExt
    )
    {
        String  NewFileName;

        // Any folder part of the new name is discarded. Only its file name is used.
        NewFileName = Path.GetFileName(pNewFileName);

        if ( !UseNewExt )
        {
            // With UseNewExt false the current extension is kept: ("c:\a\x.txt", "y.doc") gives
            // "c:\a\y.txt".
            NewFileName = GetFileNameNoExt(NewFileName);
            NewFileName += GetExt(pCurFullName);
        }

        String  BasePath;

        // A current name without an extension is taken to be the folder itself, so the new name
        // goes inside it.
        if ( Path.GetExtension(pCurFullName).Length > 0 )
            BasePath = CPath.GetPath(pCurFullName);
        else
            BasePath = pCurFullName;


        return MakeFullPath(BasePath, NewFileName);
    }




    public static String SetFilePath(String pFullName, String pNewDir)
    {
        return MakeFullPath(pNewDir, GetFileName(pFullName));
    }


    public static String SetBackslashSuffix(String pPathName)
    {
        String  Val;

        if ( pPathName[pPathName.Length-1] != '\\' )
            Val = pPathName + '\\';
        else
            Val = pPathName;

        Debug.Assert(Val[Val.Length-1] == '\\', "CPath::SetBackslashSuffix()");
        return Val;
    }

    public static String AppendPath(String pPath, String pFolderName)
    {
        int     Val;
        String  NewPath;

        NewPath = SetBackslashSuffix(pPath);

        if ( pFolderName[0] != Path.DirectorySeparatorChar )
            Val = 1;
        else
            Val = 0;

        // Debug builds stop if the folder name starts with a separator. Release builds append it
        // as is, giving a doubled separator.
        Debug.Assert(Val != 0, "CPath::AppendPath()");

        return NewPath + pFolderName;
    }



    //
    // Append file folder to the first path.
    // Build a path string. Given a dir in pPathName1 (\Dir) and a full path
    // in pPathName2 (\scr\foo.txt) then concat a path string from the dir passed
    // and the one returned with a file name \Dir\scr\foo.txt. If the second
    // path has a drive (d:\src\foo.txt) then the drive is skipped and the rest
    // is appended, Ie, for \Dir and d:\src\foo.txt result is \Dir\src\foo.txt.
    public static String ConcatPath
    (
        String  pPathName1,
        String  pPathName2,
        [MarshalAs(UnmanagedType.U1)]
        bool    InclFileName
    )
    {
        String  FullPath;

        // With no first path, this returns the second path, or only its folder when InclFileName
        // is false.
        if ( SizeFormatter.IsString(pPathName1) )
        {
            int     Len;
            StringBuilder    FullPathBuilder;

            // Copy PathName1 (left side).
            FullPathBuilder = new StringBuilder(1024);
            if ( pPathName1[pPathName1.Length-1] == '\\' )
                Len = pPathName1.Length-1;  // Don't put in any training slashes.
            else
                Len = pPathName1.Length;
            FullPathBuilder.Append(pPathName1,0,Len);

            // Copy PathName2.
            if ( pPathName2[1] == Path.VolumeSeparatorChar )
            {
                String TrainingSeps;

                Debug.Assert(pPathName2[1] == Path.VolumeSeparatorChar, "CPath::ConcatPath()");
                Debug.Assert(pPathName2[2] == '\\', "CPath::ConcatPath()");

                // If Implicit ("\src\foo.txt") then get only the
                // path name without including the trailing file name (foo.txt)
                if ( InclFileName )
                    TrainingSeps = pPathName2;
                else
                    TrainingSeps = CPath.GetPath(pPathName2);

                Debug.Assert(TrainingSeps[TrainingSeps.Length-1] != '\\', "CPath::ConcatPath()");

                // Skip "c:"
                Len = TrainingSeps.Length - 2;
                FullPathBuilder.Append(TrainingSeps,2,Len);
                FullPath = FullPathBuilder.ToString();
            }
            else
            {
                // Relative second parts get a separator so that the two names do not run together.
                if ( pPathName2[0] != '\\' )
                    FullPathBuilder.Append(@"\");

                FullPathBuilder.Append(pPathName2);
                if ( InclFileName )
                    FullPath = FullPathBuilder.ToString();
                else
                    FullPath = CPath.GetPath(FullPathBuilder.ToString());
            }
        }
        else if ( InclFileName )
            FullPath = pPathName2;
        else
            FullPath = CPath.GetPath(pPathName2);

        return FullPath;
    }



    //
    // Set the drive letter for a rooted (non-unc) path.
    public static String SetVolume
    (
        String  pFullName,
        [MarshalAs(UnmanagedType.U2)]
        char    Volume
    )
    {
        // UNC and relative paths are rejected. Only the first character is replaced: ('d',
        // "c:\temp\x") gives "d:\temp\x".
        if ( IsUncPath(pFullName) )
            throw new PathException(10710,String.Format("CPath::SetVolume(): Invalid path {0}.",pFullName));
        if ( ! IsRooted(pFullName) )
            throw new PathException(10711,String.Format("CPath::SetVolume(): Invalid path {0}.",pFullName));

        StringBuilder   Temp;

        Temp = new StringBuilder(256);
        Temp.AppendFormat("{0}",Volume.ToString());  // e.g., c
        Temp.AppendFormat("{0}",pFullName.Substring(1));  //"\\temp\\CrashDump.dmp"
        return Temp.ToString();
    }

    //
    // Remove the common path prefix from the file path and put the volume of the file in its place.
    // For example, "E:\\Archive\\$V0000000\\Tools\\image.bmp" with prefix "E:\\Archive\\$V0000000"
    // gives "E:\\Tools\\image.bmp".
    //
    // Throws if the prefix does not match.
    public static String Reparent(String pFullName, String pRemovePathPrefix)
    {
        String  FullName;
        String  Val;
        String  VolumeName;

        // The prefix must match ignoring case, or this throws 10707. The volume is read from the
        // full name before the prefix is cut.
        if ( 0 != String.Compare(pFullName, 0, pRemovePathPrefix, 0, pRemovePathPrefix.Length, true) )
        {
            Debug.Assert(false, "CPath::Reparent()");
            throw new PathException(10707, "CPath::Reparent()");
        }

        VolumeName = CPath.GetVolume(pFullName);
        FullName = pFullName.Substring(pRemovePathPrefix.Length);

        // The remainder starts with a separator, and MakeFullPath drops it so the join is not
        // doubled.
        Val = CPath.MakeFullPath(VolumeName,FullName);


        return Val;
    }

    public static String SetExt(String pFullName, String pExt)
    {
        return Path.ChangeExtension(pFullName,pExt);
    }


    //
    // Return 0 for valid file names, else an error code.
    public static int IsValidFileName(String pFullPath)
    {
        return IsValidFileName(pFullPath,0);
    }

    /// <summary>
    /// The result codes are 2 when Path.GetFullPath fails, 1 when the whole path or its file name
    /// has leading or trailing spaces, and 0 when valid. ThrowLevel 0 never throws. Level 1 throws
    /// 10703 for GetFullPath failures and returns 1 for space problems. Level 2 and above throw
    /// both.
    /// </summary>
    public static int IsValidFileName(String pFullPath, int ThrowLevel)
    {
        char[]  SpaceArray;
        int     Val = 2; //File name is the problem.

        SpaceArray = new Char[1] { ' ' };

        String  sFullPath = string.Format(@"Invalid File Name ""{0}""",pFullPath);

        try
        {
            String FullName = Path.GetFullPath(pFullPath);
            // From here on, any failure is a space problem, so the code drops to 1.
            Val = 1; // Directory name is the problem.
            bool    Rethrow = ThrowLevel > 1;

            // Only space characters are tested. Tabs and other whitespace pass.
            if ( pFullPath.Trim(SpaceArray).Length != pFullPath.Length )
                throw new PathException(10701,sFullPath,Rethrow);

            String  FileName = Path.GetFileName(pFullPath);
            if ( SizeFormatter.IsString(FileName) )
            {
                if ( FileName.Trim(SpaceArray).Length != FileName.Length )
                    throw new PathException(10702,sFullPath,Rethrow);
            }

            Val = 0; // Everything ok.
        }
        catch (MyAppException)
        {
            if (ThrowLevel > 1 || (ThrowLevel == 1 && Val > 1))
                throw;
        }
        catch (Exception ex)
        {
            if ( ThrowLevel != 0 )
                throw new PathException(10703,sFullPath,ex);
        }


        return Val;
    }




    //
    // Return the original name if ok, or a cleaned up version.
    public static String RepairFileName
    (
        String  pFileName,
        [MarshalAs(UnmanagedType.U1)]
        bool    ThrowOnError
    )
    {
        String  Val;
        
        bool    Repaired;

        Repaired = false;
        Val = String.Empty;
        try
        {
            
            // Level 1 makes space problems return nonzero and makes GetFullPath failures throw
            // into the catch blocks below.
            if ( IsValidFileName(pFileName,1) == 0 )
            {
                Val = pFileName;  // Name is ok.
            }
            else
            {
                int         i;
                StringBuilder    NewName;
                String[]    Parts;

                NewName = new StringBuilder(256);
                Parts = Split(pFileName);

                for ( i = 0; i < Parts.Length; i++ )
                {
                    if ( i > 0 )
                        NewName.AppendFormat(@"{0}",Path.DirectorySeparatorChar.ToString());

                    // Trim() removes all surrounding whitespace from each segment. "c:\ a \b.txt "
                    // gives "c:\a\b.txt".
                    NewName.Append(Parts[i].Trim());
                }

                Val = NewName.ToString();

                // It counts as repaired only if trimming shortened the name. The trimmed name is
                // then checked again and throws if still invalid.
                if ( Val.Length != pFileName.Length )
                {
                    Repaired = true;
                    IsValidFileName(Val,1);
                }
            }
        }
        catch (MyAppException)
        {
            // Without ThrowOnError, a failure in the first check returns empty. A failure in the
            // recheck returns the trimmed name.
            if ( ThrowOnError )
                throw;
        }
        catch (Exception ex)
        {
            String  sFileName = String.Format(@"Invalid File Name ""{0}""",pFileName);
            if ( ThrowOnError )
              throw new PathException(10708,sFileName, ex);
        }

        if ( Repaired )
            TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "CPath::RepairFileName(): {0}->{1}", pFileName,Val);

        return Val;
    }




    //
    // Is the path length less than or equal to MAXPATH?
    [return:MarshalAs(UnmanagedType.U1)]
    public static bool IsValidPathLength(String pFullPath)
    {
        bool    IsValid;

        // 260 includes the terminating null. A length of 259 passes and 260 fails.
        if ( pFullPath.Length+1 > 260 )
        {
            int len = pFullPath.Length;
            TraceLog.WriteSwitch(TraceLog.UtilSwitch,QTraceLevel.Verbose,"CPath::IsValidPathLength(): Invalid. Path={0}, Len={1}",pFullPath, len.ToString());
            IsValid = false;
        }
        else
        {
            int len = pFullPath.Length;
            TraceLog.WriteSwitch(TraceLog.UtilSwitch,QTraceLevel.Max,"CPath::IsValidPathLength(): Valid. Path={0}, Len={1}",pFullPath, len.ToString());
            IsValid = true;
        }


        return IsValid;
    }




    // Calc the size of all files in dir, and of the subdir contents if Recurse is set.
    public static long GetDiskSpaceUsed
        (
        String  pPathName,
        [MarshalAs(UnmanagedType.U1)]
        bool    Recurse
        )
    {
        // PathParams starts with recursion on, no skipped attributes and no filters. The total is
        // read back from m_TotalFileSize.
        PathParams  Params = new PathParams();

        Params.m_pPathName = pPathName;
        Params.m_Recurse = Recurse;

        GetFileCount(Params);

        return Params.m_TotalFileSize;
    }


    /// <summary>
    /// Walks m_pPathName, and its subfolders when m_Recurse is set. A file counts when it has
    /// none of m_SkipAttrs, its name matches an include pattern (any name when the list is empty)
    /// and no exclude pattern; folders whose name or full path matches a folder exclude are not
    /// entered. Patterns take * and ? and ignore case. Each file goes to
    /// m_pFileItemCallbackDelegate when set, which keeps the totals; otherwise they are added
    /// here, changes counted against m_RefTime. m_pCallbackDelegate is called every
    /// m_CallbackFreqMsec. A folder that cannot be read adds a warning to m_pErrorList (the root
    /// also clears m_FolderOk), and the walk stops after m_CalcTimeoutMsec.
    /// </summary>
    public static void GetFileCount(PathParams Params)
    {
        DateTime    Start = DateTime.Now;
        DateTime    NextNotify = Start.AddMilliseconds(Params.m_CallbackFreqMsec);
        Stack       Folders = new Stack();
        DirectoryInfo   Root = new DirectoryInfo(Params.m_pPathName);

        Folders.Push(Root);
        while ( Folders.Count > 0 )
        {
            DirectoryInfo   Folder = (DirectoryInfo)Folders.Pop();
            FileInfo[]      Files;
            DirectoryInfo[] SubFolders;

            if ( (DateTime.Now - Start).TotalMilliseconds > Params.m_CalcTimeoutMsec )
            {
                Params.m_pErrorList.Add(new PathException(MyAppException.SetWarning(10715), String.Format("Calculation of {0} timed out.", Params.m_pPathName)));
                break;
            }

            try
            {
                Files = Folder.GetFiles();
                SubFolders = Params.m_Recurse ? Folder.GetDirectories() : new DirectoryInfo[0];
            }
            catch (Exception ex)
            {
                if ( Folder == Root )
                    Params.m_FolderOk = false;
                Params.m_pErrorList.Add(new PathException(MyAppException.SetWarning(10714), String.Format("Unable to read folder {0}. {1}", Folder.FullName, ex.Message), ex));
                continue;
            }

            foreach ( FileInfo Item in Files )
            {
                if ( (Item.Attributes & Params.m_SkipAttrs) != 0 )
                    continue;
                if ( Params.m_pIncludeList.Count > 0 && !MatchesAny(Item.Name, null, Params.m_pIncludeList) )
                    continue;
                if ( MatchesAny(Item.Name, null, Params.m_pExcludeList) )
                    continue;

                if ( Params.m_pFileItemCallbackDelegate != null )
                    Params.m_pFileItemCallbackDelegate(Params, Item);
                else
                {
                    Params.m_TotalFileCount++;
                    Params.m_TotalFileSize += Item.Length;
                    if ( Params.m_RefTime > DateTime.MinValue && Item.LastWriteTime > Params.m_RefTime )
                    {
                        Params.m_TotalChangedFileCount++;
                        Params.m_TotalChangedFileSize += Item.Length;
                    }
                    Params.m_LargestFileSize = Math.Max(Params.m_LargestFileSize, Item.Length);
                }

                if ( Params.m_pCallbackDelegate != null && DateTime.Now >= NextNotify )
                {
                    Params.m_pCallbackDelegate(Params);
                    NextNotify = DateTime.Now.AddMilliseconds(Params.m_CallbackFreqMsec);
                }
            }

            foreach ( DirectoryInfo SubFolder in SubFolders )
            {
                if ( !MatchesAny(SubFolder.Name, SubFolder.FullName, Params.m_pFolderExcludeList) )
                    Folders.Push(SubFolder);
            }
        }
    }

    // True when the name, or the full path when given, matches one of the patterns.
    protected static bool MatchesAny(String pName, String pFullName, ArrayList pPatterns)
    {
        foreach ( String Pattern in pPatterns )
        {
            String  Expr = "^" + Regex.Escape(Pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

            if ( Regex.IsMatch(pName, Expr, RegexOptions.IgnoreCase)
                || ( pFullName != null && Regex.IsMatch(pFullName, Expr, RegexOptions.IgnoreCase) ) )
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when the path's volume is a removable drive (GetDriveType code 2). A path with no
    /// volume throws when Throw is set and otherwise gives false.
    /// </summary>
    [return:MarshalAs(UnmanagedType.U1)]
    public static bool IsRemovableMedia(String pPath, [MarshalAs(UnmanagedType.U1)] bool Throw)
    {
        bool    IsRemovable = false;

        try
        {
            IsRemovable = ( 2 == Win32Call.DiskManagement.GetDiskType(GetVolume(pPath)) );
        }
        catch (MyAppException)
        {
            if ( Throw )
                throw;
        }

        return IsRemovable;
    }

    /// <summary>
    /// The reverse of MakeAlbeTecPath with SetDrive: "E_\image.gif" with suffix "_" gives
    /// "E:\image.gif". A first part that is not a letter followed by the suffix was a UNC path:
    /// "server\Data\image.gif" gives "\\server\Data\image.gif"; where paths have no drives it
    /// was rooted at '/': "data/image.gif" gives "/data/image.gif".
    /// </summary>
    public static String MakeClientPath(String pArchivePath, String pDriveSuffix)
    {
        String  Val;
        int     SepIndex = pArchivePath.IndexOf('\\');
        String  FirstPart = ( SepIndex < 0 ) ? pArchivePath : pArchivePath.Substring(0, SepIndex);

        if ( FirstPart.Length == 1 + pDriveSuffix.Length
            && Char.IsLetter(FirstPart[0])
            && 0 == String.Compare(FirstPart, 1, pDriveSuffix, 0, pDriveSuffix.Length, true) )
            Val = Char.ToUpper(FirstPart[0]) + ":" + pArchivePath.Substring(FirstPart.Length);
        else if ( Path.DirectorySeparatorChar == '/' )
            Val = "/" + pArchivePath;
        else
            Val = @"\\" + pArchivePath;

        return Val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    public static bool HasWildcards(String pPath)
    {
        bool        HasWildCard;
        char[]      WildCards = new char[2];
        WildCards.Initialize();

        WildCards[0] = '*';
        WildCards[1] = '?';

        // Only the file name part is searched, so "c:\*\a.txt" gives false.
        if ( -1 == (Path.GetFileName(pPath)).IndexOfAny(WildCards) )
            HasWildCard = false;
        else
            HasWildCard = true;

        return HasWildCard;
    }

    /// <summary>
    /// MakeAlbeTecPath with SetDrive.
    /// </summary>
    public static String MakeAlbeTecPath(String pFileName, String pDriveSuffix)
    {
        return MakeAlbeTecPath(pFileName, true, pDriveSuffix);
    }

    /// <summary>
    /// Make the archive path for a source file.
    /// </summary>
    /// <remarks>
    /// 1) E:\\image.gif. The drive part "E:" is dropped. If SetDrive is set it is
    ///     replaced by the upper case drive letter followed by pDriveSuffix.
    /// 2) \\\\server\\Data\\image.gif. The leading \\\\ is dropped.
    /// Throws if the result is longer than the max path length.
    /// </remarks>
    public static String MakeAlbeTecPath
        (
        String  pFileName,
        [MarshalAs(UnmanagedType.U1)]
        bool    SetDrive,
        String  pDriveSuffix
        )
    {
        String  Val;

        // "e:\image.gif" with SetDrive and suffix "_" gives "E_\image.gif". Without SetDrive it
        // gives "\image.gif". The input must be in "x:\" form, or rooted at '/' where there are
        // no drives: "/data/image.gif" gives "data/image.gif" either way.
        if ( pFileName[0] == '/' && false == IsUncPath(pFileName) )
            Val = pFileName.Substring(1);
        else if ( false == IsUncPath(pFileName) )
        {
            int Len;
            char        Letter;
            StringBuilder    SafePath;

            Debug.Assert(pFileName[1] == Path.VolumeSeparatorChar, "CPath::MakeAlbeTecPath()");
            Debug.Assert(pFileName[2] == '\\', "CPath::MakeAlbeTecPath()");

            SafePath = new StringBuilder(2048);
            
            Letter = pFileName[0];
            Letter = Char.ToUpper(Letter);
            if ( SetDrive )
            {
                SafePath.Append(Letter);
                SafePath.Append(pDriveSuffix);
            }
            Len = SafePath.Length;
            SafePath.Append(pFileName,2,pFileName.Length-2);

            Val = SafePath.ToString();
        }
        else
        {
            StringBuilder    SafePath;

            Debug.Assert(pFileName[1] == '\\', "CPath::MakeAlbeTecPath()");

            SafePath = new StringBuilder(2048);
            // "\\server\Data\image.gif" gives "server\Data\image.gif".
            SafePath.Append(pFileName,2,pFileName.Length-2); // Skip the \\ part.

            Val = SafePath.ToString();
        }

        // The result is held to the same 260-character limit as IsValidPathLength and throws 3044
        // when longer.
        if ( false == IsValidPathLength(Val) )
        {
            int tmp = 260;
            throw new PathException(3044,String.Format("File path too long for file {0}. Max file name length is {1}.",pFileName,tmp.ToString()));
        }

        return Val;
    }

    [return:MarshalAs(UnmanagedType.U1)]
    protected static bool IsInTempFolder(String pFileName)
    {
        String  TempPath;
        bool    ByPass = false;
        try // Any errors, don't worry keep going.
        {
            // Path.GetTempPath ends with a separator. GetPath removes it so the compares below
            // match folder names without one.
            TempPath = Path.GetTempPath();
            TempPath = CPath.GetPath(TempPath);

            // If a folder then is the temp folder.
            if ( CPath.IsDir(pFileName) )
            {
                if ( 0 == String.Compare(pFileName, TempPath, true) )
                    ByPass = true;

                // The long form is also compared, since the temp path may come back in short 8.3
                // form.
                String  LongPath = Win32Call.DiskManagement.LongPathName(TempPath);
                if ( 0 == String.Compare(pFileName, LongPath, true) )
                    ByPass = true;
            }
            else // File, not folder.
            {
                String  FolderPath;
                
                FolderPath = CPath.GetPath(pFileName);

                // Is under temp folder?
                if(CPath.IsSubdir(FolderPath, TempPath) )
                    ByPass = true;

                // Also check longfile names.
                String  LongPath = Win32Call.DiskManagement.LongPathName(TempPath);
                if(CPath.IsSubdir(FolderPath, LongPath) )
                    ByPass = true;
            }
        }
        catch (Exception)
        {
        }

        // Any error leaves the result false.
        return ByPass;
    }
    #endregion
}
