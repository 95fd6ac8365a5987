/*
 * Carries a path together with an id and a skip-attribute mask; both constructors first reset
 * these to -1, an empty path and FolderItem's default mask, and the three-argument one then sets
 * path and mask.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;


public class FileInformation
{
	protected int		fileId;
	protected string	filePath;
	protected FileAttributes	skipAttributes;


	// Public instance methods

	public FileInformation(
			string			pFolderName,
			FileAttributes	SkipAttr,
			DateTime		RefTime
			)
	{
		commonConstruct();

		this.filePath = pFolderName;
		this.skipAttributes = SkipAttr;
	}


	public FileInformation()
	{
		commonConstruct();
	}


	private void commonConstruct()
	{
		fileId = -1;
		filePath = String.Empty;
		skipAttributes = FolderItem.m_DfltSkipAttrs;
	}

	
	public string FullName
	{
		get
		{
			return filePath;
		}

		set
		{
			filePath = value;
		}
	}
}
