/*
 * Serializable status message for a single archived file. Raw numeric fields carry the action,
 * option, type and status codes, while XmlIgnore properties decode them: option bits 1 and 4
 * select drive use and last-write-time use, and the low byte of Action gives the backup method.
 * Version details live in a protected array that XML sees through FileVersionItems.
 */
using System;
using System.Text;
using App.Messaging;

[Serializable()]
public class Msg_FileStatus
{
	#region "Constructor"
	
	public Msg_FileStatus()
	{
		this.Action = 0;
		this.Options = 0;
		this.ArchiveType = 0;
		this.pArchiveName = string.Empty;
		this.pFileName = string.Empty;
		this.FileStatus = ((ushort)FileStatusValues.Undefined);
		this.FileSize = 0;
		this.UncompressedFileSize = 0;
		this.FileAttributes = 0;
		this.pFileTimeStamp = new QDateTime(DateTime.MinValue);
		this.EncryptionMethod = 0;
		this.CompressionLevel = 0;
		this.VersioningMethod = 0;
		this.MaxVersions = 1;
		this.VersionIndex = ((ushort)FileVersionArchive.CurrentVersion);
		// One null slot until a real list is assigned.
		this.VersionList = new QFileVersionInfo[1];
		this.BlockSize = 8192;
		this.SeekOffset = 0;
		this.Crc = 0;						
	}

	#endregion

	#region "Method"
	
	/// <summary>
	/// Unknown status numbers print as the number itself, since the enum has no name for them.
	/// </summary>
	public string Dump()
	{
		StringBuilder sb = new StringBuilder(256);
		
		FileStatusValues fsv = (FileStatusValues) FileStatus;

		sb.Append (string.Format ("FileStatus File:{0} Sts:{1}",
			 pFileName, fsv.ToString()));

		sb.Append(string.Format(" Size:{0} Mod Date:{1}",
			FileSize.ToString ("N0"), 
			pFileTimeStamp.ToDfltString()));

		return sb.ToString();
	}
	#endregion

	#region "Data"

	public ushort	Action;
	public ushort	Options;
	public ushort	ArchiveType;
	public string	pArchiveName;
	public string	pFileName;
	public ushort	FileStatus;
	public ulong	FileSize;	// Current or total file size
	public uint		FileAttributes;
	public QDateTime	pFileTimeStamp;
	public ushort	EncryptionMethod;
	public ushort	CompressionLevel;
	public ushort	VersioningMethod;
	public ushort	MaxVersions;
	public ushort	VersionIndex;
	public ulong	UncompressedFileSize;	// Original or total file size
	public uint		BlockSize;
	public ulong	SeekOffset;
	public uint		Crc;

	#endregion

	#region "Non-Interface"
	protected QFileVersionInfo [] VersionList;
	
	#endregion

	#region "Property"

	/// <summary>
	/// XML serialization only handles public members, so the protected array is exposed through
	/// this property.
	/// </summary>
	[System.Xml.Serialization.XmlArrayItemAttribute(typeof(QFileVersionInfo))]
	[System.Xml.Serialization.XmlArray]
	public QFileVersionInfo[] FileVersionItems
	{
		get
		{
			return this.VersionList;
		}
		set
		{
			this.VersionList = value;
		}
	}

	[System.Xml.Serialization.XmlIgnore()]
	public bool UseDriveSpecifier
	{
		get
		{
			 byte i;

			 // Inverted sense: bit 1 clear means true, so Options 0 gives true and Options 2 gives
			 // false.
			 i = (byte) ((this.Options >> 1) & 0x01);

			 return i == 0;
		}

	}

	[System.Xml.Serialization.XmlIgnore()]
	public bool UseLastWriteTime
	{
		get
		{
			byte i;

			// Bit 4 set means true, e.g. Options 16.
			i = (byte) ((this.Options >> 4) & 0x01);

			return i > 0;
		}

	}
	
	[System.Xml.Serialization.XmlIgnore()]
	public FileAction Action_BackupMethod
	{
		get
		{
			// Only the low byte counts: Action 0x0102 yields 0x02.
			return (FileAction)(this.Action & 0xff);
		}
	}

	[System.Xml.Serialization.XmlIgnore()]
	public ArchiveTypes TheArchiveType
	{
		get
		{
			return (ArchiveTypes) this.ArchiveType;
		}
	}

	[System.Xml.Serialization.XmlIgnore()]
	public DateTime FileTimeUtc
	{
		get
		{
			DateTime Result = pFileTimeStamp.DT;
			return Result;
		}
	}
	#endregion
}
