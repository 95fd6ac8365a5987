/*
 * Serializable archive status message. Its numeric type fields are also exposed as ArchiveTypes
 * enum views, which XML serialization skips, so only the raw ushort fields are written.
 */
using System;
using System.Text;
using App.Messaging;

/// <summary>
/// Data structure for the Host status message.
/// </summary>
[Serializable()]
public class Msg_ArchiveStatus
{
	#region "Constructor"

	public Msg_ArchiveStatus()
	{
		this.pArchiveName = string.Empty;
		this.ArchiveType = 0;
		this.ArchiveSize = 0;
		this.ArchiveFileCount = 0;
		this.ArchiveSpaceAllocated = 0;
		this.ArchiveSpaceRemaining = 0;
		this.pEK = string.Empty;
		this.TransmitMethod = 0;
	}

	#endregion

	#region "Method"

	/// <summary>
	/// Builds a one-line trace summary: the transmit method appears only when nonzero, the key only
	/// as set or not set, and the file count only when positive, formatted with group separators
	/// (e.g. 12345 as 12,345 in an English culture).
	/// </summary>
	public string Dump()
	{
		StringBuilder Result = new StringBuilder();

		Result.Append ("Msg_ArchiveStatus");
		Result.AppendFormat (" ArchiveType:{0}", 
			CHostSettings.GetArchiveTypeStr((ArchiveTypes) this.ArchiveType));

		if (this.TransmitMethod > 0)
		{
			Result.AppendFormat (" TransmitMethod:{0}", 
				CHostSettings.GetArchiveTypeStr((ArchiveTypes) this.TransmitMethod));
		}
		
		Result.AppendFormat (" EK:{0}", 
			(SizeFormatter.IsNotEmpty(this.pEK))?"set":"not set"); 


		if (this.ArchiveFileCount > 0)
		{
			Result.AppendFormat(" FileCnt:{0}", this.ArchiveFileCount.ToString("N0"));
		}

		return Result.ToString();
	}
	#endregion

	#region "Data"
	
	public string	pArchiveName;
	public ushort	ArchiveType;
	public ulong	ArchiveSize;
	public ulong	ArchiveSizeCompressed;
	public uint		ArchiveFileCount;
	public ulong	ArchiveSpaceAllocated;
	public ulong	ArchiveSpaceRemaining;
	public string	pEK;
	public ushort	TransmitMethod;
	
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
	[System.Xml.Serialization.XmlIgnore()]
	public ArchiveTypes TheTransmitMethod
	{
		get
		{
			return (ArchiveTypes) this.TransmitMethod;
		}
		// Setting the enum stores its numeric value in the ushort field that gets serialized.
		set
		{
			this.TransmitMethod = (ushort) value;
		}
	}
	#endregion
}
