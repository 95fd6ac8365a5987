/*
 * Serializable delete request naming a file, its archive type and which versions to affect, with a
 * stats item serialized under the element name Stats.
 */
using System;
using System.Text;
using App.Messaging;

[Serializable()]
public class Msg_DeleteFile
{
	#region "Constructor"
	public Msg_DeleteFile()
	{
		this.Options = 0;
		this.ArchiveType = 0;
		this.pFileName = string.Empty;
		// Defaults to version 0, the file held directly in the archive root.
		this.Versions = FileVersionArchive.CurrentVersion; // Current
		this.pStats = new FileStsItem();
	}

	#endregion

	#region "Method"
	
	/// <summary>
	/// Options and stats are left out of the summary.
	/// </summary>
	public string Dump()
	{
		StringBuilder Result = new StringBuilder (128);

		Result.Append ("Msg_DeleteFile");
		Result.AppendFormat (" ArchiveType:{0}", 
			CHostSettings.GetArchiveTypeStr((ArchiveTypes) this.ArchiveType));
		Result.AppendFormat(" File:{0}", this.pFileName);
		Result.AppendFormat (" Versions:{0}", this.Versions.ToString ());
		return Result.ToString();
	}

	#endregion

	#region "Data"

	public short	Options;
	public short	ArchiveType;
	public string	pFileName;
	public int		Versions;

	[System.Xml.Serialization.XmlElement("Stats")]
	public FileStsItem pStats;

	#endregion

	#region "Property"

	[System.Xml.Serialization.XmlIgnore()]
	public ArchiveTypes TheArchiveType
	{
		get
		{
			return (ArchiveTypes) this.ArchiveType;
		}
	}

	#endregion
}
