using System;
using System.Xml.Serialization;
using App.Messaging;

/// <summary>
/// Settings for where and how a backup archive is stored. Public properties and fields are written
/// to XML; members marked XmlIgnore are kept out of it.
/// </summary>
[Serializable]
public class ArchiveSettings
{
	public ArchiveSettings()
	{
		PromptToInsertMedia = false;
		localBackup = true;
		archiveTypeCode = ArchiveTypes.Native;
		relay = false;
		options = 0;
		// The default path names a file, "MyArchive.zip" inside the default folder, so the default
		// suits the Zip type rather than Native.
		archiveFullName = CPath.MakeFullPath(GetDfltArchiveFolder(), m_ArchiveName);
		computerGuid = string.Empty;
		encrypted = false;
		compressed = true;
		m_pPurgeSettings = new QPurgeSettings();
	}

	public static string GetDfltArchiveFolder()
	{
		return "C:\\MyArchive";
	}

	/// <summary>
	/// Brings the path in line with the archive type. A local Zip archive needs a file name, so if
	/// the path is an existing folder or has no extension, the default archive name is set on
	/// it. Other local types need a folder, so a trailing file part is removed. Remote paths are
	/// left as they are.
	/// </summary>
	public string FixArchiveName()
	{
		if (localBackup)
		{
			if (archiveTypeCode == ArchiveTypes.Zip)
			{
				if (SizeFormatter.DirExists(archiveFullName) || System.IO.Path.GetExtension(archiveFullName).Length == 0)
					ArchiveFileName = m_ArchiveName;
			}
			else
			{
				if (!SizeFormatter.DirExists(archiveFullName) || System.IO.Path.GetExtension(archiveFullName).Length > 0)
					archiveFullName = CPath.GetPath(archiveFullName);
			}
		}
		return archiveFullName;
	}

	/// <summary>
	/// Starts from true, so any type not named in the switch, and any remote archive, counts as
	/// encrypted. Native is never encrypted, and Zip follows the Encrypted flag. Relay turns the
	/// result off whatever else is set.
	/// </summary>
	public bool IsEncryptedArchive()
	{
		bool bEncrypted = true;
		if (localBackup)
		{
			switch (archiveTypeCode)
			{
				case ArchiveTypes.Native:
					bEncrypted = false;
					break;
				case ArchiveTypes.Zip:
					if (!encrypted)
						bEncrypted = false;
					break;
			}
		}
		if (relay)
			bEncrypted = false;

		return bEncrypted;
	}

	/// \brief Returns the archive type.
	/// Just a lil' utility function
	public string ArchiveType
	{
		get { return CHostSettings.GetArchiveTypeStr(archiveTypeCode); }
		set
		{
			ArchiveTypes newCode = CHostSettings.GetArchiveTypeCode(value);
			ArchiveTypeCode = newCode;
		}
	}

	public bool IsLocalBackup
	{
		set
		{
			if ((localBackup == true) && (value == false))
			{
				localBackup = false;
			}
			else if ((localBackup == false) && (value == true))
			{
				localBackup = value;
			}
		}
		get { return localBackup; }
	}

	/// \brief This property defines whether we relay the data directly
	/// to the remote archive (true) or do that to a temporary local archive 
	/// and then transfer it there in one piece!
	public bool Relay
	{
		set { relay = value; }
		get { return relay; }
	}

	/// \brief Returns the archive options
	public short Options
	{
		get { return options; }
		set { options = value; }
	}

	public string ArchivePath
	{
		get { return ArchiveFullName; }
		set { ArchiveFullName = value; }
	}
	/// \brief Returns whether the archive has encrypted content.
	public bool Encrypted
	{
		set { encrypted = value; }
		get { return encrypted; }
	}
	/// \brief Returns whether the archive has compressed content
	public bool Compressed
	{
		set { compressed = value; }
		get { return compressed; }
	}

	// these properties makes sense when IsLocalBackup == false
	public string ComputerGuid
	{
		set { computerGuid = value; }
		get { return computerGuid; }
	}

	/// <summary>
	/// Full comparison, including the media prompt and purge settings.
	/// </summary>
	public bool Equals(ArchiveSettings pOther)
	{
		return this.Equals(pOther, false);
	}

	/// <summary>
	/// Two settings match when both are local or both remote and the path matches, ignoring case.
	/// For remote settings a matching computer GUID is also enough. With DestOnly set, the prompt
	/// and purge settings are not compared. pOther must not be null.
	/// </summary>
	public bool Equals(ArchiveSettings pOther, bool DestOnly)
	{
		bool equals = false;
		if (IsLocalBackup == pOther.IsLocalBackup)
		{
			if ((String.Compare(archiveFullName, pOther.archiveFullName, true) == 0) ||
				(!IsLocalBackup && (String.Compare(computerGuid, pOther.computerGuid, true) == 0)))
			{
				if (DestOnly)
					equals = true;
				// these settings are only relevant to source media
				else if (PromptToInsertMedia == pOther.PromptToInsertMedia && m_pPurgeSettings.Equals(pOther.m_pPurgeSettings))
					equals = true;
			}
		}
		return equals;
	}

	/// <summary>
	/// Only a class instance is passed to Equals here, so PurgeSettings must stay non-null.
	/// </summary>
	public bool PromptToInsertMedia;
	[XmlElement("PurgeSettings")]
	public QPurgeSettings m_pPurgeSettings;


	protected static string m_ArchiveName = ("MyArchive" + ".zip");

	protected bool localBackup;
	protected bool relay;
	protected short options;
	protected string archiveFullName;
	protected ArchiveTypes archiveTypeCode;
	protected bool encrypted;
	protected bool compressed;
	protected string computerGuid;


	[XmlIgnore()]
	public ArchiveTypes ArchiveTypeCode
	{
		set
		{
			if (value != archiveTypeCode)
				archiveTypeCode = value;
		}
		get { return archiveTypeCode; }
	}

	[XmlIgnore()]
	public string ArchiveFileName
	{
		protected set
		{
			archiveFullName = CPath.SetFileName(archiveFullName, value);
		}
		get
		{
			string name;
			if (localBackup)
				name = System.IO.Path.GetFileName(archiveFullName);
			else
				name = m_ArchiveName;
			return name;
		}
	}

	/// <summary>
	/// The setter does nothing on purpose, so an ArchiveName element read from older XML is
	/// accepted and dropped. The name is taken from ArchivePath instead.
	/// </summary>
	public string ArchiveName
	{
		// this is a lie, for backward compatibility we need to parse the name from the ArchivePath
		set { }
	}
	[XmlIgnore()]
	public string ArchiveFolder
	{
		get
		{
			if (archiveTypeCode == ArchiveTypes.Zip)
				return CPath.GetPath(archiveFullName);
			return archiveFullName;
		}
	}
	[XmlIgnore()]
	public string ArchiveFullName
	{
		get { return archiveFullName; }
		set { archiveFullName = value; }
	}
	[XmlIgnore()]
	public string RemoteComputerGuid
	{
		set { computerGuid = value; }
		get { return computerGuid; }
	}
	[XmlIgnore()]
	public bool DropSrcRoot
	{
		// Bit 2 of Options, the value 4. For example, Options = 5 gives true and Options = 3 gives
		// false.
		get { return ((options >> 2) & 0x00000001) == 0 ? false : true; }
	}
	[XmlIgnore()]
	public QPurgeSettings PurgeSettings
	{
		set { m_pPurgeSettings = value; }
		get { return m_pPurgeSettings; }
	}
}
