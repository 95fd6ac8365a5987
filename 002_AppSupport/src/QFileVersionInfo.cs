/*
 * Serializable record of one stored file version: its index, UTC modification time, size and
 * attribute bits, all zero or DateTime.MinValue until set, for example by
 * VersionedFile.GetVersionInfos.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

#region public class QFileVersionInfo
[Serializable]
public class QFileVersionInfo
{
	public int				Version;
	public QDateTime		pModDateUtc;
	public UInt64			FileSize;
	public UInt32			FileAttributes;

	public QFileVersionInfo()
	{
		Version = 0;
		pModDateUtc = new QDateTime( DateTime.MinValue );
		FileSize = 0;
		FileAttributes = 0;
	}
}
#endregion // QFileVersionInfo
