using System;
using System.IO;
using System.Collections;

namespace App.Messaging
{
    /// <summary>
    /// Folders first, then files, each sorted by name ignoring case.
    /// </summary>
    internal class FileNameComparer : IComparer
    {
        /// <summary>
        /// Folders sort before files, and names compare ignoring case. Any non-folder is cast to
        /// FileInfo, so other types throw InvalidCastException.
        /// </summary>
        public virtual int Compare(object pFSI1, object pFSI2)
        {
            if ( pFSI1 is DirectoryInfo )
            {
                if ( pFSI2 is DirectoryInfo )
                    return String.Compare(((DirectoryInfo)pFSI1).Name, ((DirectoryInfo)pFSI2).Name, true);

                return -1;
            }

            if ( pFSI2 is DirectoryInfo )
                return 1;

            return String.Compare(((FileInfo)pFSI1).Name, ((FileInfo)pFSI2).Name, true);
        }
    }

    /// <summary>
    /// Newest last write time first.
    /// </summary>
    internal class LastWriteTimeComparer : IComparer
    {
        /// <summary>
        /// The order is descending, so the newest item comes first. Equal times give 0.
        /// </summary>
        public virtual int Compare(object pFSI1, object pFSI2)
        {
            DateTime    Time1 = ((FileSystemInfo)pFSI1).LastWriteTime;
            DateTime    Time2 = ((FileSystemInfo)pFSI2).LastWriteTime;

            if ( Time1 > Time2 )
                return -1;

            if ( Time1 < Time2 )
                return 1;

            return 0;
        }
    }
    /// <summary>
    /// FileItems by file name, ignoring case: the order of FolderItem's file list.
    /// </summary>
    internal class FileItemComparer : IComparer
    {
        public int Compare(object pItem1, object pItem2)
        {
            return String.Compare(((FileItem)pItem1).m_pFileName, ((FileItem)pItem2).m_pFileName, true);
        }
    }

    /// <summary>
    /// Backup profiles by name, ignoring case: the order of the profile list.
    /// </summary>
    internal class ProfileComparer : IComparer
    {
        public int Compare(object pProfile1, object pProfile2)
        {
            return String.Compare(((BackupProfile)pProfile1).Name, ((BackupProfile)pProfile2).Name, true);
        }
    }
}
