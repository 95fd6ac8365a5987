/*
 * Holds a set of folder entries whose sizes and file counts come from one CFileCalc shared by
 * every CFileSet. Adding a folder registers a FolderItem with that calculator, which returns an
 * integer ID. The set keeps only those IDs, stored as strings, in m_FolderList, and get_Item turns
 * a list index back into its FolderItem through the calculator. Most aggregate properties walk the
 * list under a Monitor lock on m_FolderList and sum or combine the items' values. To get fresh
 * numbers, callers mark items dirty and then call GetTotalFileSize(true) or read FileItems. Both
 * poll until no item is stale or a time limit passes.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Diagnostics;
using App.Messaging;

/* ---------------------------------------------------------------- */

[Serializable]
public class CFileSet
{
    // Used by XMLSerializer and BSocket 'object stream' marshaller.
    [XmlElement("FileInformation")]
    public ArrayList m_pFileList;

    // Shared among all items
    protected static CFileCalc m_Calc = new CFileCalc();

    // Maintained in 2 lists, one holds the ID, regardsless of FolderItem churn,
    // the other, just an array of FolderItems.
    protected ArrayList m_FolderList;

    /* ---------------------------------------------------------------- */

    public CFileSet(string pPath, FileAttributes attr, bool EnbFileItems)
    {
        // The lists must exist before AddFile appends to m_FolderList.
        init_data();
        AddFile(pPath, attr, EnbFileItems);
    } 

    /* ---------------------------------------------------------------- */

    public CFileSet()
    {
        init_data();
    }

 
    /* ---------------------------------------------------------------- */
    public int AddFile(string pPath, FileAttributes attr, bool EnbFileItems)
    {
        // Returns the list index of the new entry, e.g. 0 for the first folder added to an empty
        // set.
        FolderItem pFolderItem = new FolderItem(pPath, attr, DateTime.MinValue);
        pFolderItem.FileItemsEnabled = EnbFileItems;
        return TransactionAdd(pFolderItem);
    }

    
    /* ---------------------------------------------------------------- */
    public void RemoveFile(FolderItem pFolderItem)
    {
        int iLocation;
        // The Id is searched as a string because m_FolderList stores IDs that way;
        // ArrayList.IndexOf compares strings by value, and only the first match is removed.
        int ItemId = pFolderItem.Id;
        
	    // Should be just one of the same.
        iLocation = m_FolderList.IndexOf(ItemId.ToString());
        
	    Debug.Assert(iLocation >= 0, "CFileSet::RemoveFile()");

        if (iLocation >= 0)
        {
            // Reads the ID back from the list before the entry is dropped, so the calculator is
            // told which item to release.
            int xItemId = this[iLocation];
            m_FolderList.RemoveAt(iLocation);
            m_Calc.RemoveItem(xItemId);
        }
    }
    
    /* ---------------------------------------------------------------- */
    public bool Equals(CFileSet pOther)
    {
        // Compares the stored ID strings and ignores order; the sets are equal when the counts
        // match and every ID of this set is in the other.
        if (m_FolderList.Count != pOther.m_FolderList.Count)
            return false;

        for (int i = 0; i < m_FolderList.Count; i++)
        {
            if (!pOther.m_FolderList.Contains(m_FolderList[i]))
                return false;
        }

        return true;
    }
    
    /* ---------------------------------------------------------------- */
    public bool ContainsContainsFileOrFolder(string pFileName)
    {
        bool Matches = false;
        // Compares each item's FolderName with pFileName, ignoring case, and stops at the first
        // match; runs without the list lock.
        for (int i = 0; i < m_FolderList.Count; i++)
        {
            // Inefficient, to get the same Hash IDs, we get both items in list,
            // which is cheap due to list caching, and then extract the name, to scan each one.
            FolderItem pFolderItem = get_Item(i);
            if (String.Compare(pFolderItem.FolderName, pFileName, true) == 0)
            {
                Matches = true;
                break;
            }
        }

        return Matches;
    }
    

    /* ---------------------------------------------------------------- */
    public long GetTotalFileSize(bool Wait)
    {
        // Waits up to FolderItem.m_MaxSizeCalcTimeMsec for stale items. The sum below is taken
        // whether or not the wait finished in time, and an empty set gives 0.
        if (Wait)
            WaitCalcComplete(FolderItem.m_MaxSizeCalcTimeMsec);

        long TotalSize = 0;
        // Released in a finally block, so a throw from get_Item while enumerating does not leave
        // the list locked.
        Monitor.Enter(m_FolderList);
        try
        {
            for (int i = 0; i < m_FolderList.Count; i++)
            {
                FolderItem pItem = get_Item(i);
                TotalSize += pItem.Size;
            }
        }
        finally
        {
            Monitor.Exit(m_FolderList);
        }

        return TotalSize;
    }


    /* ---------------------------------------------------------------- */
    public string GetTotalFileSizeStr()
    {
        // Never waits, so it reports whatever sizes are current.
        return SizeFormatter.ByteToMegaByte(GetTotalFileSize(false));
    }


    /* ---------------------------------------------------------------- */
    protected void init_data()
    {
        m_pFileList = new ArrayList();
        m_FolderList = new ArrayList();
    }


    /* ---------------------------------------------------------------- */
    protected int TransactionAdd(FolderItem pFolderItem)
    {
        // Pass along this member function:
        int ItemId = m_Calc.AddItem(pFolderItem);

        // Stored as text; the ItemId indexer converts it back to an int.
        m_FolderList.Add(ItemId.ToString());

        // The new entry was appended, so its index is the last one.
        return m_FolderList.Count - 1;
    }


    /* ---------------------------------------------------------------- */
    protected bool WaitCalcComplete(int MaxWaitMsec)
    {
        TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max, "CFileSet::WaitCalcComplete(): Entry.");

        bool DirtyStatus;

        // Example: with an item that turns fresh 250 ms in, the first two 100 ms polls still see
        // it stale, the third sees it fresh, and true is returned.
        CountdownTimer tm = new CountdownTimer((uint)MaxWaitMsec, true);

        // If nothing is stale on entry, the loop is skipped and true is returned at once without
        // sleeping.
        DirtyStatus = this.IsStale;

        // No need to wait?
        if(DirtyStatus)
        {
            // Wait until calculations are complete or timeout.
            while (!tm.Done)
            {
                Thread.Sleep(100);

                DirtyStatus = this.IsStale;

                // No more need to wait?
                if (!DirtyStatus) break;
            }
        }

        // True if no item was stale at the last check, false if time ran out first.
        return !DirtyStatus;
    }


    /* ---------------------------------------------------------------- */

    [XmlArray()]
    [XmlArrayItem(typeof(FolderItem))]
    public FolderItem[] FolderItems
    {
        // Builds the array in list order through get_Item, without taking the list lock.
        get
        {
            // Return all items from index list to m_FolderList
            FolderItem[] fis = new FolderItem[m_FolderList.Count];
            
            for (int i = 0; i < m_FolderList.Count; i++)
            {
                FolderItem pItem = get_Item(i);
                fis[i] = pItem;
            }

            return fis;
        }
        // Appends each item through TransactionAdd, registering it with the shared calculator;
        // entries already in the set stay.
        set
        {
            TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "CFileSet::set_FolderItems(): Entry.");
            
			// Will call TransactionAdd()
            for (int i = 0; i < value.Length; i++)
                TransactionAdd(value[i]);
        }
    }
	
    /* ---------------------------------------------------------------- */
	
	[XmlIgnore()]
	public FileAttributes SkipAttributes
	{
		// Write-only; pushes the same attributes to every item under the lock.
		set
		{
            TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max, "CFileSet::set_SkipAttributes(): Entry.");

			Monitor.Enter(m_FolderList);
			try
			{
				// Update all
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    get_Item(i).SkipAttributes = value;
                }
			}
			finally
			{
				Monitor.Exit(m_FolderList);
			}
			
		}
	}
	
    /* ---------------------------------------------------------------- */
    
    [XmlIgnore()]
    public int ItemCount
    {
        get
        {
            // Number of folder entries, not files.
            return m_FolderList.Count;
        }
    }

    /* ---------------------------------------------------------------- */

    public FolderItem get_Item(int Index)
    {
		// Index must be below ItemCount; the ID at that position is looked up in the shared
		// calculator.
		int iHashId = this[Index];
			
		FolderItem pTargetFolderItem;
			
		// Find FolderItem of id
		pTargetFolderItem = m_Calc.FindFolderItem(iHashId);
		Debug.Assert(pTargetFolderItem != null, "CFileSet::get_Item()");
		    
		return pTargetFolderItem;
    }

    /* ---------------------------------------------------------------- */
	
	// Returns the cached hash index to an item

	[IndexerName("ItemId")]
	[XmlIgnore()]
	protected int this[int Index]
	{
		get
		{
			int iFolderTag;
			Debug.Assert(Index < m_FolderList.Count, "CFileSet::get_ItemId()");
			// Convert.ToInt32 parses the stored text, e.g. "17" gives 17.
			iFolderTag = Convert.ToInt32(m_FolderList[Index]);
			return iFolderTag;
		}
	}

    /* ---------------------------------------------------------------- */
	[XmlIgnore()]
	public bool Dirty
	{
		// Write-only; marks every item dirty. HostedUserInfo.InvalidateStorageUsed2 uses this to
		// force a rescan before the next size read.
		set
		{

            TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max, "CFileSet::set_Dirty(): Entry.");

			Monitor.Enter(m_FolderList);
			try
			{
				// Mark all FolderItems dirty!
				for (int i = 0; i < m_FolderList.Count; i++)
				{
					FolderItem pItem = get_Item(i);
					pItem.Dirty = true;
				
				}
			}
			finally
			{
				Monitor.Exit(m_FolderList);
			}
	
		}

	}
	

    /* ---------------------------------------------------------------- */
    [XmlIgnore()]
    protected bool IsStale
    {
        get
        {
            // False on an empty set; true as soon as any item reports stale.
            bool IsStale = false;
            
            Monitor.Enter(m_FolderList);
            try
            {
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    FolderItem pItem = get_Item(i);
                    if (pItem.IsStale)
                    {
                        IsStale = true;
                        break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }

            return IsStale;
        }
    }


    /* ---------------------------------------------------------------- */
    
    [XmlIgnore()]
    public bool InitialCalcDone
    {
        get
        {
            // True on an empty set; otherwise every ID must have its initial calculation done in
            // the shared calculator.
            bool Done = true;

            Monitor.Enter(m_FolderList);
            try
            {
                for(int i = 0; i<m_FolderList.Count; i++)
                {
                    if(!m_Calc.InitialCalcDone(this[i]))
                    {
                        Done = false;
						break;
					}
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }

            return Done;
        }
    }


    /* ---------------------------------------------------------------- */
    [XmlIgnore()]
    public DateTime ChangeReferenceTime
    {
        // Write-only; sets the same reference time on every item under the lock.
        set
        {
            TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max, "CFileSet::set_ChangeReferenceTime(): {0}.", value.ToString(QDateTime.DfltDateFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo));

            Monitor.Enter(m_FolderList);
            try
            {
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    get_Item(i).ChangeReferenceTime = value;
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }
        }
    }

    /* ---------------------------------------------------------------- */

    [XmlIgnore()]
    public long ChangedFileCount
    {
        get
        {
            // Sum of each item's ChangedFileCount; 0 on an empty set.
            long Count = 0;

            Monitor.Enter(m_FolderList);
            try
            {
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    FolderItem pItem = get_Item(i);
                    Count = Count + pItem.ChangedFileCount;
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }

            return Count;
        }
    }

    /* ---------------------------------------------------------------- */
    

	[XmlIgnore()]
	public long ChangedFileSize
	{
		get
		{
			// Adds up each item's ChangedFileSize; 0 on an empty set.
			long MaxLen = 0;
			Monitor.Enter(m_FolderList);
			try
			{
				for(int i = 0; i<m_FolderList.Count; i++)
				{
                    FolderItem pItem = get_Item(i);
                    MaxLen = MaxLen + pItem.ChangedFileSize;
				}
			}
			finally
			{
				Monitor.Exit(m_FolderList);
			}

			return MaxLen;
		}
	}

    /* ---------------------------------------------------------------- */
    

    [XmlIgnore()]
    public long TotalFileCount
    {
        get
        {
            // Sum of each item's Count; HostedUserInfo caches this as the user's file count.
            long Count = 0;

            Monitor.Enter(m_FolderList);
            try
            {
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    FolderItem pItem = get_Item(i);
                    Count = Count + pItem.Count;
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }

            return Count;
        }
    }

    /* ---------------------------------------------------------------- */
	
	[XmlIgnore()]
	public long LargestFileSize
	{
        get
        {
            // Largest single value across items via Math.Max; 0 on an empty set.
            long MaxSize = 0;

            Monitor.Enter(m_FolderList);
            try
            {
                for (int i = 0; i < m_FolderList.Count; i++)
                {
                    FolderItem pItem = get_Item(i);
                    MaxSize = Math.Max(MaxSize, pItem.LargestFileSize);
                }
            }
            finally
            {
                Monitor.Exit(m_FolderList);
            }

            return MaxSize;
        }
	}
	
    /* ---------------------------------------------------------------- */
    
    [XmlIgnore()]
    public ArrayList FolderList
    {
        get
        {
            // Returns the live list and not a copy, so changes by the caller alter this set; its
            // entries are ID strings.
            return m_FolderList;
        }
    }

    /* ---------------------------------------------------------------- */

    [XmlIgnore()]
    public ArrayList FileItems
	{
        get
        {
            int i;
            // Turns on per-file entries for any item that lacks them and marks it dirty, so that
            // the wait below lets them be filled.
            for (i = 0; i < m_FolderList.Count; i++)
            {
                FolderItem pEnableItem = get_Item(i);
                if (!pEnableItem.FileItemsEnabled)
                {
                    pEnableItem.FileItemsEnabled = true;
                    pEnableItem.Dirty = true;
                }
            }

            // Wait for dirty items
            WaitCalcComplete(FolderItem.m_MaxSizeCalcTimeMsec);

            // Build data set
            ArrayList FileItems = new ArrayList();
            for (i = 0; i < m_FolderList.Count; i++)
            {
                // Calls to lazy items start calculations as necessary.
                FolderItem pItem = get_Item(i);
                FileItems.AddRange(pItem.FileItems);
            }

            // When settings exist and the file-items cache is off, every item is switched back off
            // after collecting; with no settings they stay enabled.
            if (Settings.AreSettingsDefined() && !Settings.CurrentSettings.InternalSettings.FileItemsCache)
                for (i = 0; i < m_FolderList.Count; i++)
                    get_Item(i).FileItemsEnabled = false;

            // return filled array
            return FileItems;
        }
    }

    /// <summary>
    /// Copies each item's Warnings into one typed array in list order; an element that is not a
    /// MyAppException makes the cast throw InvalidCastException.
    /// </summary>
    [XmlIgnore()]
    public MyAppException[] FolderWarnings
    {
        get
        {
            int i, j;
            ArrayList FolderWarnings = new ArrayList();

            for (i = 0; i < m_FolderList.Count; i++)
            {
                ArrayList Warnings = get_Item(i).Warnings;
                FolderWarnings.AddRange(Warnings);
            }

            MyAppException[] FWs = new MyAppException[FolderWarnings.Count];

            for (j = 0; j < FolderWarnings.Count; j++)
                FWs[j] = (MyAppException)FolderWarnings[j];

            // return filled array
            return FWs;
        }
    }
}
