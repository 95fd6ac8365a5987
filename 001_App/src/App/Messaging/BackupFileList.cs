/*
 * Wraps a list of FileItem objects, each in a BackupFileListItem whose processed flag starts at 0,
 * and builds a case-insensitive index from file name to list position so GetItem finds an entry
 * without scanning. Items are read by position through the indexer or List. ModTimeComparer and
 * FileSizeComparer order such items by last-modified time or size, ascending. The sort method
 * number is only stored and returned here.
 */
using System;
using System.Collections;

public class BackupFileList 
{
	public class BackupFileListItem
	{
		public FileItem m_pFileItem;
		public byte	m_Processed;		// Indicator used flag files processed by backup operation.

		public BackupFileListItem( FileItem pFileItem )
		{
			m_pFileItem = pFileItem;
			m_Processed = 0;
		} // End BackupFileListItem()


	} // End class BackupFileListItem


	protected int sortMethod;

	protected ArrayList			items;

	/// <summary>
	/// Maps a lower-cased file name to its boxed uint position in items; positions are set once in
	/// the constructor, so GetItem assumes items keep that order.
	/// </summary>
	protected Hashtable			itemIndexByName;

	public FileStsItem			m_pStaleFileInfo;


	public BackupFileList( ArrayList pFileItemsList )
	{
		sortMethod = -1;

		items = new ArrayList( pFileItemsList.Count );
		itemIndexByName = new Hashtable();

		for( int LoopIdx = 0; LoopIdx < pFileItemsList.Count; LoopIdx++ )
		{
			FileItem pFileItem = (FileItem) pFileItemsList[ LoopIdx ];

			items.Add( new BackupFileListItem( pFileItem ));

			// Key is all lower case for optimized compare.
			string   Key = pFileItem.m_pFileName.ToLower();
			// For duplicate names, even ones that differ only by case, the later position
			// overwrites the earlier; e.g. "A.txt" at 0 and "a.TXT" at 1 leave key "a.txt" mapped
			// to 1.
			uint	Val = (uint)LoopIdx;

			// Add to index.
			itemIndexByName[Key] = Val;
		}

		m_pStaleFileInfo = new FileStsItem();

	} // End BackupFileList()


	// Find item and return it.
	public BackupFileListItem GetItem(string pName)
	{
		BackupFileListItem Result = null;
		Object Temp;
		uint Index;

		// Find the item in the hashtable.
		string Key = pName.ToLower();
		Temp = itemIndexByName[Key];

		if( Temp != null )
		{
			 // The stored value is a boxed uint and is converted back before indexing; e.g.
			 // GetItem("B.Txt") looks up "b.txt", finds 1 and returns items[1].
			 Index = Convert.ToUInt32(Temp);
			Result = this[(int)Index];
		}
		return Result;

	} // End GetItem()


	public int Count
	{
		get
		{
			return items.Count;
		}
	} // End Count


	public BackupFileListItem this[ int i ]
	{
		get
		{
			return (BackupFileListItem) items[i];
		}
	}


	public ArrayList List
	{
		get
		{
			return items;
		}
	}


	public int SortMethod
	{
		get
		{
			return sortMethod;
		}
		set
		{
			sortMethod = value;
		}
	} // End SortMethod


} // End class BackupFileList 


namespace App.Messaging
{
	/// <summary>
	/// Both comparers cast their arguments to BackupFileListItem, so they only fit lists of those
	/// items, and return 1, -1 or 0 for ascending order.
	/// </summary>
	internal class ModTimeComparer : IComparer
	{
		public virtual int Compare(Object pObject1, Object pObject2)
		{
			int Result;

			if(((BackupFileList.BackupFileListItem)pObject1).m_pFileItem.m_LastModTime > 
			  ((BackupFileList.BackupFileListItem)pObject2).m_pFileItem.m_LastModTime) 
			{	
				Result = 1;
			} 
			else if(((BackupFileList.BackupFileListItem)pObject1).m_pFileItem.m_LastModTime < 
						      ((BackupFileList.BackupFileListItem)pObject2).m_pFileItem.m_LastModTime) 
			{
				Result = -1;
			} 
			else 
			{
				Result = 0;
			}

			return Result;
		} // End Compare()


	} // End class ModTimeComparer

	internal class FileSizeComparer : IComparer
	{
		public virtual int Compare(Object pObject1, Object pObject2)
		{
			int Result;

			if(((BackupFileList.BackupFileListItem)pObject1).m_pFileItem.m_FileSize > 
			  ((BackupFileList.BackupFileListItem)pObject2).m_pFileItem.m_FileSize) 
			{	
				Result = 1;
			} 
			else if(((BackupFileList.BackupFileListItem)pObject1).m_pFileItem.m_FileSize < 
						      ((BackupFileList.BackupFileListItem)pObject2).m_pFileItem.m_FileSize) 
			{
				Result = -1;
			} 
			else 
			{
				Result = 0;
			}

			return Result;
		} // End Compare()

	} // End class FileSizeComparer
}
