/*
 * Holds one archive entry's name, size, attribute bits, modification time and per-version info.
 * Every constructor first resets the fields through InitializeDefaults, then copies what it was
 * given. Entries are matched by name alone through Equals, and IsDir reads the directory flag from
 * Attributes.
 */
using System;
using System.Text;
using App.Messaging;

public class FileHeader 
{
	public String pFileName;
	public UInt64 FileSize;
	public UInt32 Attributes;

	protected QDateTime fileTime;

	public QFileVersionInfo[] m_pFileVersionInfo;

	public int m_SelectedVersionIndex;

	public int m_Tag;                    // App Defined value.

	public int Tag
	{
		get
		{
			return m_Tag;
		}
		set
		{
			m_Tag = value;

		} // End set()

	} // End Tag

	public FileHeader(FileItem pFileItem) 
	{
		InitializeDefaults();
		Attributes = (uint)pFileItem.m_Attributes;
		FileSize = (ulong)pFileItem.m_FileSize;
		fileTime.DT = pFileItem.m_LastModTime;
		pFileName = pFileItem.m_pFileName;
	} // End FileHeader()


	public FileHeader(String pTheFileName)
	{
		InitializeDefaults();
		pFileName = pTheFileName;
	} // End FileHeader()


	public FileHeader() 
	{
		InitializeDefaults();
	}


	public String Dump() 
	{
		StringBuilder pSB = new StringBuilder(256);
		pSB.Append("FileHeader ");
		pSB.AppendFormat(" FileName:{0}", pFileName);
		pSB.AppendFormat( " Attr:0x{0}", Attributes.ToString("X4") );

		return pSB.ToString();

	} // End String Dump()

	public bool IsDir
	{
		get
		{
			// Tests bit 4 of Attributes: a value of 0x10 gives true, and 0x01 gives false.
			return ((Attributes >> 4 & 0x01) != 0);
		}

	} // End IsDir

	/// <summary>
	/// Ignores size and time and compares names case-insensitively, e.g. "Dir\A.TXT" equals
	/// "dir\a.txt". This is an overload taking FileHeader, not an override of object.Equals.
	/// </summary>
	public bool Equals(FileHeader pOther) 
	{
		return (String.Compare(pFileName, pOther.pFileName, true) == 0);
	} // End bool Equals()

	public QDateTime FileTimeUtc 
	{
		get 
		{
			return fileTime;
		}
		set 
		{
			DateTime T = value.DT;
			fileTime.DT = T;
		} // End set FileTimeUtc

	} // End FileTimeUtc

	public DateTime GetFileTimeUtc(int VersionIndex)
	{
		DateTime Result = new DateTime();

		// Index 0 uses fileTime; any other index reads the version array, which holds one slot by
		// default, so callers must keep VersionIndex below Versions.
		if (VersionIndex == 0)
		{
			DateTime TV = FileTimeUtc.DT;
			Result = TV;
		}
		else
		{
			DateTime TV = m_pFileVersionInfo[VersionIndex].ModDateUtc;
			Result = TV;
		}

		return Result;
	} // End DateTime GetFileTimeUtc()

	protected void InitializeDefaults()
	{
		pFileName = String.Empty;
		FileSize = 0;
		Attributes = 0;
		fileTime = new QDateTime();
		m_pFileVersionInfo = new QFileVersionInfo[1];
		m_SelectedVersionIndex = FileVersionArchive.CurrentVersion;
		m_Tag = 0;
		
	} // End InitializeDefaults()

	public int Versions
	{
		get
		{
			return m_pFileVersionInfo.Length;
		}
	} // End Versions

} // End class FileHeader
