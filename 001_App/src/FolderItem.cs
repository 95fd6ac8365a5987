/*
 * Describes one folder or single file to be sized, with its filters (recursion, skipped
 * attributes, include and exclude patterns), and keeps the results of its last walk: file count,
 * total size, largest file, files changed since a reference time and, optionally, a sorted
 * per-file FileItem list. Recalc fills a PathParams and hands it to CPath.GetFileCount with the
 * two-argument FileItemCallback as the per-file delegate, then copies the totals back. The state
 * goes Stale, Calculating, Current; several filter setters mark the item Dirty, which returns it
 * to Stale.
 */
using System;
using System.Timers;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;


using App.Messaging;



[Serializable()]
public partial class FolderItem
{
	// Sub class
	public enum FICalcSts
	{
		/// <summary>
		/// The order is relied on: Dirty counts None, Stale and Calculating as dirty, and Recalc
		/// moves to Current only from Calculating or later.
		/// </summary>
		None = 0,
		Stale,
		Calculating,
		Current,
		nCalcStsTypes,
	}


	// Static members
	public static FileAttributes	m_DfltSkipAttrs;

	public static int	m_MaxSizeCalcTimeMsec;

	private static uint				m_GblId;
	private static readonly int		m_MaxSizeCalcTimeLimitMsec 
			= 30000;

	private static readonly TimeSpan	m_MaxSizeCalcTime
				= new TimeSpan( 0, 0, 0, 0,	// 30 seconds
						m_MaxSizeCalcTimeLimitMsec );

	/// <summary>
	/// Orders fileItemList for BinarySearch and Insert in FileItemCallback, so the list must stay
	/// sorted by this comparer.
	/// </summary>
	private static FileItemComparer m_CaseInsensitiveComparer
				= new FileItemComparer();



	protected string		folderName;
	protected bool			recurse;
	protected ArrayList		includeList;
	protected ArrayList		excludeList;
	protected ArrayList		folderExcludeList;
	protected FileAttributes	skipAttributes;
	protected int			itemId;
	protected int			refCount;
	protected bool			useIncludes;
	protected bool			useExcludes;
	protected bool			trackFileItems;

	protected FICalcSts		calcState;
	protected DateTime		lastCalcTime;
	protected long			size;
	protected long			count;

	protected DateTime		changeRefTime;
	protected long			changedCount;
	protected long			changedSize;

	protected PathParams	pathParams;

	protected long			largestSize;
	protected ArrayList		fileItemList;

	protected bool			isFolder;


	/// <summary>
	/// Skips no attributes, and for a non-empty pFileIncludeExt turns includes on with that single
	/// pattern; for an empty one useIncludes keeps the Edition2 default set in InitDefaults.
	/// </summary>
	public FolderItem(
			string	pFolderName,
			string	pFileIncludeExt			
			)
	{
		InitDefaults();

		skipAttributes = (FileAttributes) 0;

		this.FolderName = pFolderName;

		refCount = 1;

		if( pFileIncludeExt.Length != 0 )
		{
			useIncludes = true;
			includeList.Add( pFileIncludeExt );
		}
	}


	public FolderItem(
			string			pFolderName,
			FileAttributes	SkipAttributes,
			DateTime		RefTime
			)
	{
		InitDefaults();

		this.FolderName		= pFolderName;
		skipAttributes	= SkipAttributes;

		refCount = 1;

		changeRefTime	= RefTime;
	}


	public FolderItem()
	{
		InitDefaults();
	}


	/// <summary>
	/// Folder names compare case-insensitively; the pattern lists themselves and the change
	/// reference time are not compared, and a null pOther throws NullReferenceException.
	/// </summary>
	public bool Equals( FolderItem pOther )
	{
		bool	bResult = false;

		if(		( String.Compare( folderName, pOther.folderName, true )
															== 0 )
				&& ( recurse == pOther.recurse )
				&& ( skipAttributes == pOther.skipAttributes )
				&& ( useIncludes == pOther.useIncludes )
				&& ( useExcludes == pOther.useExcludes ) )
		{
			bResult = true;
		}

		return bResult;
	}


	/// <summary>
	/// Marks the item Calculating, walks the folder through CPath.GetFileCount (an existing file
	/// counts as its one file) and copies the totals back; a path that does not exist yields
	/// zero count and size.
	/// </summary>
	public void Recalc()
	{
		CalcSts = FICalcSts.Calculating;

		if( SizeFormatter.IsDirectory( folderName ) == true || File.Exists( folderName ) == true )
		{
			if( trackFileItems == true )
			{
				// Every known file is tagged 0 here, FileItemCallback tags each file it visits
				// with 1, and the loop after the walk removes those still at 0. For example, a
				// list {a, b} and a walk visiting a and c leave {a, c}.
				for( int i = 0; i < fileItemList.Count; i++ )
				{
					FileItem	FItem = (FileItem) fileItemList[i];

					FItem.m_Tag = 0;	// Assume for now all files gone
				}
			}

			// An exception skips the totals copy and the removal pass, so size and count keep the
			// previous results, yet the item is still stamped below and normally marked Current.
			try
			{
				PathParams	PP	= new PathParams();

				PP.m_pPathName = folderName;
				PP.m_SkipAttrs = skipAttributes;
				PP.m_Recurse = recurse;

				if( useIncludes == true )
				{
					PP.m_pIncludeList = this.includeList;
				}

				if( useExcludes == true )
				{
					PP.m_pExcludeList = excludeList;
					PP.m_pFolderExcludeList = folderExcludeList;
				}

				PP.m_RefTime = changeRefTime;

				PP.m_pFileItemCallbackDelegate
						= new CPath.FileItemCallback( FileItemCallback );

				if( lastCalcTime == DateTime.MinValue )
				{
					PP.m_pCallbackDelegate
						= new CPath.NotifyCallback( FileItemCallback );
				}

				// A path naming a file is fed straight to the per-file overload, so it counts as
				// one file; the one-argument call then copies the totals from PP into this item.
				if( File.Exists( folderName ) == true )
					FileItemCallback( PP, new FileInfo( folderName ) );
				else
					CPath.GetFileCount( PP );
				FileItemCallback( PP );

				pathParams = PP;

				if( trackFileItems == true )
				{
					for( int i = 0; i < fileItemList.Count; i++ )
					{
						if( ((FileItem) fileItemList[i]).m_Tag == 0 )
						{
							fileItemList.RemoveAt(i);	// File gone
							// Step back so the element shifted into slot i is checked too.
							i--;
						}
					}
				}
			}
			catch( IOException )
			{
			}
			catch( Exception e )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Warning, "FolderItem::Recalc(): {0}", e.Message );
			}
		}
		else
		{
			// A missing path zeroes count and size only; the largest size, the changed totals and
			// the file list keep their old values.
			count	=
			size	= 0;
		}

		lastCalcTime = DateTime.Now;

		// Only Calculating or Current end as Current: if the item was marked Dirty (Stale) during
		// the walk, it stays Stale so the next pass recalculates it.
		if( calcState >= FICalcSts.Calculating )
		{
			CalcSts = FICalcSts.Current;
		}

		TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::Recalc(): Calc for {0} complete.", folderName );

		return;
	}


	public void Dump()
	{
		TraceLog.WriteSwitch(
			TraceLog.UtilSwitch, QTraceLevel.Verbose,
			"FolderItem::Dump(): {0} Id={1}, RefCount={2}",
			folderName,
			itemId.ToString(), refCount.ToString()
			);
	}


	protected void InitDefaults()
	{
		// The static counter gives each new instance the next id, starting at 1.
		m_GblId += 1;
		itemId = (int) m_GblId;

		refCount = 0;

		calcState = FICalcSts.Stale;

		lastCalcTime = DateTime.MinValue;

		size			=
		count		= 0;
		largestSize		= 0;

		folderName = String.Empty;

		skipAttributes = m_DfltSkipAttrs;
		recurse = true;
		useIncludes	= Edition2.EnbFileIncludes;
		useExcludes	= Edition2.EnbFileExcludes;

		includeList		= new ArrayList();
		excludeList		= new ArrayList();
		folderExcludeList = new ArrayList();

		isFolder = true;

		changeRefTime = DateTime.MinValue;
		changedCount	= 0;

		pathParams = new PathParams();

		fileItemList = null;

		FileItemsEnabled
				= ( Settings.AreSettingsDefined()
						? Settings.CurrentSettings.InternalSettings.FileItemsCache : true );
	}


	public string Name
	{
		get
		{
			return folderName;
		}
	}

	public string FolderName
	{
		get
		{
			return folderName;
		}

		set
		{
			folderName = value;

			// isFolder is fixed when the name is set and is not checked again later.
			isFolder = CPath.IsDir( value );
		}
	}


	public bool Recurse
	{
		get
		{
			return recurse;
		}

		set
		{
			recurse = value;
		}
	}


	/// <summary>
	/// The getter returns a copy, so editing the array changes nothing; assigning replaces the list
	/// contents in place without marking the item Dirty, and Excludes and FolderExcludes behave the
	/// same way.
	/// </summary>
	public string[] Includes
	{
		get
		{
			return ArrayListToStringArray( includeList );
		}

		set
		{
			StringArrayIntoArrayList( includeList, value );
		}
	}


	public string[] Excludes
	{
		get
		{
			return ArrayListToStringArray( excludeList );
		}

		set
		{
			StringArrayIntoArrayList( excludeList, value );
		}
	}


	public string[] FolderExcludes
	{
		get
		{
			return ArrayListToStringArray( folderExcludeList );
		}

		set
		{
			StringArrayIntoArrayList( folderExcludeList, value );
		}
	}


	public bool IncludeHiddenFiles
	{
		get
		{
			return InclAttrSet(
					FileAttributes.Hidden );
		}

		set
		{
			SetIncludeAttribute(
					FileAttributes.Hidden,
					value
					);
		}
	}


	public bool IncludeSystemFiles
	{
		get
		{
			return InclAttrSet(
					FileAttributes.System );
		}

		set
		{
			SetIncludeAttribute(
					FileAttributes.System,
					value
					);
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool InitialCalcDone
	{
		get
		{
			return ( lastCalcTime > DateTime.MinValue );
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool IsStale
	{
		get
		{
			TimeSpan	TSpan;
			DateTime	DtNow = DateTime.Now;

			TSpan = DtNow - lastCalcTime;

			// The item is stale when more than 30 s have passed since the last calculation, or
			// while the state is Stale or Calculating, and a new item with lastCalcTime at
			// MinValue is always stale; a Current item is not stale 20 s after Recalc but is at 31
			// s.
			if(		( TSpan <= m_MaxSizeCalcTime )
					&& ( calcState != FICalcSts.Stale )
					&& ( calcState != FICalcSts.Calculating ) )
			{
				return false;
			}

			return true;
		}
	}


	[ XmlIgnoreAttribute() ]
	public long Size
	{
		get
		{
			return size;
		}
	}


	[ XmlIgnoreAttribute() ]
	public long Count
	{
		get
		{
			return count;
		}
	}


	[ XmlIgnoreAttribute() ]
	public long LargestFileSize
	{
		get
		{
			return largestSize;
		}
	}


	[ XmlIgnoreAttribute() ]
	public long ChangedFileCount
	{
		get
		{
			return changedCount;
		}
	}


	[ XmlIgnoreAttribute() ]
	public long ChangedFileSize
	{
		get
		{
			return changedSize;
		}
	}


	[ XmlIgnoreAttribute() ]
	public FileAttributes SkipAttributes
	{
		get
		{
			return skipAttributes;
		}

		set
		{
			if( value != skipAttributes )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_SkipAttributes(): {0}.", Name );

				skipAttributes = value;
				Dirty = true;
			}
		}
	}


	[ XmlIgnoreAttribute() ]
	public FileAttributes Attributes
	{
		get
		{
			FileAttributes	Attrs;

			try
			{
				FileInfo	FI = new FileInfo( folderName );

				Attrs = FI.Attributes;
			}
			catch( IOException )
			{
				// Any failure falls back to Directory when CPath.IsDir reports a folder, and
				// otherwise to no attributes.
				if( CPath.IsDir( folderName ) == true )
					Attrs = FileAttributes.Directory;
				else
					Attrs = 0;
			}
			catch( Exception )
			{
				if( CPath.IsDir( folderName ) == true )
					Attrs = FileAttributes.Directory;
				else
					Attrs = 0;
			}

			return Attrs;
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool Dirty
	{
		get
		{
			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::get_Dirty(): {0}.", Name );

			// True for None, Stale and Calculating; the setter maps true to Stale and false to
			// Current.
			return ( calcState <= FICalcSts.Calculating );
		}

		set
		{
			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_Dirty(): {0} {1}.", Name, value.ToString() );

			if( value == true )
				CalcSts = FICalcSts.Stale;
			else
				CalcSts = FICalcSts.Current;
		}
	}


	[ XmlIgnoreAttribute() ]
	public DateTime ChangeReferenceTime
	{
		set
		{
			// Only a later time takes effect: it clears the changed totals and marks the item
			// Stale, and an equal or earlier value is ignored.
			if( value > changeRefTime )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_ChangeReferenceTime(): {0}", Name );

				Dirty = true;
			
				changeRefTime = value;
				changedCount	= 0;
				changedSize = 0;
			}
		}

		get
		{
			return changeRefTime;
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool ExcludesEnabled
	{
		get { return useExcludes; }
		set
		{
			if( useExcludes != value )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_ExcludesEnabled(): {0}", Name );

				useExcludes = value;
				Dirty = true;
			}
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool IncludesEnabled
	{
		get { return useIncludes; }
		set
		{
			if( useIncludes != value )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_IncludesEnabled(): {0}", Name );

				useIncludes = value;
				Dirty = true;
			}
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool FileItemsEnabled
	{
		set
		{
			// Disabling drops the list; enabling again starts from an empty one, which the next
			// Recalc fills.
			if( trackFileItems != value )
			{
				if( value == true )
				{
					fileItemList = new ArrayList();
					trackFileItems = value;
				}
				else
				{
					trackFileItems = false;
					fileItemList = null;
				}
			}
		}

		get
		{
			return trackFileItems;
		}
	}


	[ XmlIgnoreAttribute() ]
	public ArrayList FileItems
	{
		get
		{
			// This is a shallow copy, so the FileItem objects are shared with this item; when
			// tracking is off the list is null and this throws.
			return (ArrayList) fileItemList.Clone();
		}
	}


	[ XmlIgnoreAttribute() ]
	public int Id
	{
		get
		{
			return itemId;
		}
	}


	[ XmlIgnoreAttribute() ]
	public int RefCount
	{
		get
		{
			return refCount;
		}
	
		set
		{
			refCount = value;
		}
	}


	[ XmlIgnoreAttribute() ]
	public System.IO.DirectoryInfo Parent
	{
		get
		{
			FileInfo	FI = new FileInfo( folderName );

			return ( FI != null ? FI.Directory : null );
		}
	}


	[ XmlIgnoreAttribute() ]
	public ArrayList Warnings
	{
		get
		{
			return pathParams.m_pErrorList;
		}
	}


	[ XmlIgnoreAttribute() ]
	public bool IsFolder
	{
		get
		{
			return isFolder;
		}
	}


	[ XmlIgnoreAttribute() ]
	private FICalcSts CalcSts
	{
		set
		{
			if( value !=  calcState )
			{
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::set_CalcSts(): {0} {1}->{2}.",
						Name, calcState.ToString(), value.ToString() );

				calcState = value;
			}
		}
	}


	/// <summary>
	/// Copies the totals accumulated in PP into this item's fields; Recalc calls it once the walk
	/// ends.
	/// </summary>
	private void FileItemCallback( PathParams PP )
	{
		changedCount	= PP.m_TotalChangedFileCount;
		changedSize	= PP.m_TotalChangedFileSize;
		size			= PP.m_TotalFileSize;
		count		= PP.m_TotalFileCount;
		largestSize		= PP.m_LargestFileSize;

		return;
	}


	private void FileItemCallback(
			PathParams	pPathParams,
			FileInfo	pFileInfo
			)
	{
		string	FullName = pFileInfo.FullName;

		pPathParams.m_TotalFileCount
					= pPathParams.m_TotalFileCount + 1;

		pPathParams.m_TotalFileSize
					= ( pFileInfo.Length
						+ pPathParams.m_TotalFileSize );

		// Changed totals grow only when a reference time is set and the file was written strictly
		// after it; such a 100-byte file adds 1 to the changed count and 100 to the changed size.
		if( pPathParams.m_RefTime > DateTime.MinValue )
		{
			DateTime LastWriteTime = pFileInfo.LastWriteTime;

			if( LastWriteTime > pPathParams.m_RefTime )
			{
				pPathParams.m_TotalChangedFileCount
					= pPathParams.m_TotalChangedFileCount + 1;

				pPathParams.m_TotalChangedFileSize
					= ( pFileInfo.Length
						+ pPathParams.m_TotalChangedFileSize );
			}
		}

		if( pFileInfo.Length > pPathParams.m_LargestFileSize )
		{
			pPathParams.m_LargestFileSize = pFileInfo.Length;
		}

		if( trackFileItems == true )
		{
			FileItem	FI;
			// BinarySearch returns the complement of the insertion index when the name is absent:
			// in [a, c], looking up b gives -2, and ~-2 = 1 inserts b between them.
			int			i = fileItemList.BinarySearch( new FileItem( FullName ), m_CaseInsensitiveComparer );
			if( i < 0 )
			{
				FI = new FileItem( FullName );

				i = ~i;
				fileItemList.Insert( i, FI );
			}
			else
				FI = (FileItem) fileItemList[i];

			FI.m_Tag = 1;

			FI.m_LastModTime = pFileInfo.LastWriteTime;
			FI.m_FileSize = pFileInfo.Length;
			FI.m_Attributes = pFileInfo.Attributes;
		}
	}


	private string[] ArrayListToStringArray( ArrayList pAL )
	{
		int i;
		string[]	sA = new string [pAL.Count];

		for( i = 0; i < pAL.Count; i++ )
		{
			string	s = (string) pAL[i];
			sA[i] = s;
		}

		return sA;
	}


	private void StringArrayIntoArrayList( ArrayList pAL, string[] sA )
	{
		pAL.Clear();
		for( int i = 0; i < sA.Length; i++ )
		{
			string	s = sA[i];
			pAL.Add(s);
		}
	}


	private void SetIncludeAttribute(
			FileAttributes	attr,
			bool			flag
			)
	{
		TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, "FolderItem::SetIncludeAttribute(): {0}.", Name );

		// Excluding an attribute sets its bit in skipAttributes and including clears it; Dirty is
		// set only when the bit actually changes, so turning IncludeHiddenFiles off while Hidden
		// is clear makes the item Stale.
		if( flag == false )
		{
			if( (    skipAttributes
				   & attr ) == 0 )
			{
				skipAttributes = (FileAttributes) CMath.SetBits(
						(uint) skipAttributes, (uint) attr );

				Dirty = true;
			}
		}
		else
		{
			if( (    skipAttributes
				   & attr ) != 0 )
			{
				skipAttributes = (FileAttributes) CMath.ResetBits(
						(uint) skipAttributes, (uint) attr );

				Dirty = true;
			}
		}
	}


	private bool InclAttrSet(
			FileAttributes	attr
			)
	{
		// An attribute counts as included when its skip bit is clear.
		return ( ( skipAttributes & attr ) == 0 );
	}
}
