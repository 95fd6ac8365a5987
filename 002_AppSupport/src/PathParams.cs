using System;
using System.IO;
using System.Collections;

// library parameters, for library calls into the filesystem, or our own API, or both
public class PathParams
{
	public PathParams() : base()
	{
		InitDefaults();
	}
	protected void InitDefaults()
	{
		m_pPathName					= string.Empty;
		m_IsFolder					= true;
		m_Recurse					= true;

		// Zero means no attribute causes a skip.
		m_SkipAttrs					= 0;

		// MinValue stands for no reference time.
		m_RefTime					= DateTime.MinValue;
		m_CallbackFreqMsec			= 500;					// MSEC = interrupt period

		m_pCallbackDelegate			= null;
		m_pFileItemCallbackDelegate	= null;

		// create the lists here, so callers never see them unallocated
		m_pIncludeList				= new ArrayList();
		m_pExcludeList				= new ArrayList();
		m_pFolderExcludeList		= new ArrayList();


		m_FolderOk					= true;

		// create to be safe
		m_pErrorList				= new System.Collections.ArrayList();
	}


	/// <summary>
	/// Only suppresses finalization; nothing else is released.
	/// </summary>
	public void __dtor()
	{
		System.GC.SuppressFinalize(this);
	}


	public string						m_pPathName;			// full path of search domain

	// state flags:
	public bool							m_Recurse;				// Recurse search into child folders
	public System.IO.FileAttributes		m_SkipAttrs;			// skip file or folder if it has any of these attributes

	// state parameters
	// these are more or less filters on the list of items which are enumerated:
	public ArrayList					m_pIncludeList;			// file extensions to target
	public ArrayList					m_pExcludeList;			// file extensions to exclude
	public ArrayList					m_pFolderExcludeList;	// folders to exclude
    public System.DateTime				m_RefTime;				// reference time of interest


	// callback handler:
	public int							m_CallbackFreqMsec;		// callback frequency
	public CPath.NotifyCallback			m_pCallbackDelegate;			// timer function
	public CPath.FileItemCallback		m_pFileItemCallbackDelegate;	// callback for each file item


	// search statistics:
	public bool							m_IsFolder;				// target is folder
	/// <summary>
	/// The totals are not set in InitDefaults, so they start at zero and add up over every scan
	/// that uses this object.
	/// </summary>
	public Int64						m_TotalFileCount;
	public Int64						m_TotalFileSize;
	public Int64						m_TotalChangedFileCount;

	// CreateDirectory return value:
	// only "false" means something *bad* happened -the drive/folder path may be invalid...
	public bool							m_FolderOk;

	// error list to accumulate warnings
	public ArrayList					m_pErrorList;			// errors
}
