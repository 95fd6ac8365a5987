/*
 * Input and result block for CPath.GetFileCount. The caller sets the path, filters, timeout and
 * callbacks; the scan adds to the totals, m_LargestFileSize, m_FolderOk and m_pErrorList.
 */
using System;
using System.IO;
using System.Collections;

/// <summary>
/// Parameters and results of a folder scan.
/// </summary>
public class PathParams
{
    public String   m_pPathName;
    public bool m_Recurse;
    public FileAttributes   m_SkipAttrs;
    public ArrayList    m_pIncludeList;
    public ArrayList    m_pExcludeList;
    public ArrayList    m_pFolderExcludeList;
    public int  m_CalcTimeoutMsec;
    public DateTime m_RefTime;
    public int  m_CallbackFreqMsec;
    public CPath.NotifyCallback m_pCallbackDelegate;
    public CPath.FileItemCallback   m_pFileItemCallbackDelegate;
    public bool m_IsFolder;
    public long m_TotalFileCount;
    public long m_TotalFileSize;
    public long m_TotalChangedFileCount;
    public long m_TotalChangedFileSize;
    public long m_LargestFileSize;
    public bool m_FolderOk;
    public ArrayList    m_pErrorList;

    public PathParams()
    {
        // The totals are not set here and start at the field default of zero.
        ResetDefaults();
    }

    protected void ResetDefaults()
    {
        m_pPathName = String.Empty;
        m_IsFolder = true;
        m_Recurse = true;
        m_SkipAttrs = 0;
        // MinValue turns off changed-file counting in GetFileCount.
        m_RefTime = DateTime.MinValue;
        // Minimum gap between progress calls to m_pCallbackDelegate.
        m_CallbackFreqMsec = 500;
        m_pCallbackDelegate = null;
        m_pFileItemCallbackDelegate = null;
        m_pIncludeList = new ArrayList();
        m_pExcludeList = new ArrayList();
        m_pFolderExcludeList = new ArrayList();
        m_LargestFileSize = 0;
        m_FolderOk = true;
        m_pErrorList = new ArrayList();
        // A scan that runs longer stops and adds a timeout warning.
        m_CalcTimeoutMsec = 86400000; // One day.
    }
}
