/*
 * Serializable per-version record with version number, size, attributes and UTC modification time;
 * ModDateUtc unwraps the stored QDateTime and is excluded from XML.
 */
using System;
using System.IO;

[Serializable]
public class QFileVersionInfo
{
	#region "Constructor"
	public QFileVersionInfo()
	{
		this.Version = 0;
		this.pModDateUtc = new QDateTime(DateTime.MinValue);
		this.FileSize = 0;
		this.FileAttributes = 0;
	}

	#endregion

	#region "Data"
	public int Version;
	public QDateTime	pModDateUtc;
	public ulong FileSize;
	public uint FileAttributes;
	#endregion

	#region "Property"

	[System.Xml.Serialization.XmlIgnore ()]
	public DateTime ModDateUtc
	{
		get
		{
			DateTime Result = pModDateUtc.DT;

			return Result;
		}
	}

	#endregion
}
