/*
 * Puts every directory ahead of every file and compares names case-insensitively within each
 * group.
 */
using System.Collections;
using System.IO;

namespace AppSupport
{
   internal class FileNameComparer : IComparer
   {
      public virtual int Compare(object pFSI1, object pFSI2)
      {
         // Returns -1 when only the first item is a directory and 1 when only the second is.
         if(pFSI1 is DirectoryInfo)
         {
            if(pFSI2 is DirectoryInfo)
            {
               return(string.Compare(((DirectoryInfo)pFSI1).Name, ((DirectoryInfo)pFSI2).Name, true));
            }
            else
            {
               return(-1);
            }
         }
         else if(pFSI2 is DirectoryInfo)
         {
            return(1);
         }

         // Neither item is a DirectoryInfo here, so both are cast to FileInfo.
         return(string.Compare(((FileInfo)pFSI1).Name, ((FileInfo)pFSI2).Name, true));
      }
   }
}
