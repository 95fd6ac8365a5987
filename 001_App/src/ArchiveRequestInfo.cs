/*
 * Carries a profile GUID, the selected tree items and the restore options; the ArchiveController
 * constructor copies the items and the options.
 */
using System.Windows.Forms;

public class ArchiveRequestInfo
{
    public TreeNode[] ArchiveItems;

    public string pProfileGuid;

    public RestoreOptions m_pRestoreOptions;

    public ArchiveRequestInfo(string pGuid, TreeNode[] archiveItems, RestoreOptions pRestoreOptions)
    {
        this.pProfileGuid = pGuid;
        this.ArchiveItems = archiveItems;
        this.m_pRestoreOptions = pRestoreOptions;
    }
}
