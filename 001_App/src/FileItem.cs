using System;
using System.IO;

/// <summary>
/// FolderItem's cached record of one file: its name, size, time and attributes, and a tag that
/// marks it as still found.
/// </summary>
public class FileItem
{
	public string			m_pFileName;
	public int				m_Tag;
	public DateTime			m_LastModTime;
	public long				m_FileSize;
	public FileAttributes	m_Attributes;

	/// <summary>
	/// Reads the file's data; a file that isn't there leaves them empty.
	/// </summary>
	public FileItem(string pFullName)
	{
		m_pFileName = pFullName;
		FileInfo fi = new FileInfo(pFullName);
		if (fi.Exists)
		{
			m_LastModTime	= fi.LastWriteTime;
			m_FileSize		= fi.Length;
			m_Attributes	= fi.Attributes;
		}
	}
}
