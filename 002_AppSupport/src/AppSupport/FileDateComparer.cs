/*
 * Sorts FileSystemInfo entries newest first by last write time.
 */
using System.Collections;
using System.IO;

namespace AppSupport
{
   internal class FileDateComparer : IComparer
   {
      public virtual int Compare(object pFSI1, object pFSI2)
      {
		  if(((FileSystemInfo)pFSI1).LastWriteTime > ((FileSystemInfo)pFSI2).LastWriteTime)
         {
            return(-1);
         }

		  int		iLTVal;

		  // The first item is not newer here, so an older one gives 1 and an equal time gives 0.
		  iLTVal = ((((FileSystemInfo)pFSI1).LastWriteTime < ((FileSystemInfo)pFSI2).LastWriteTime) ? 1 : 0);

		  return(iLTVal);
      }
   }
}
