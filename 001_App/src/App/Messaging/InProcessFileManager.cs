/*
 * Keeps a list of in-process file entries tied to owners by machine identity, so that an
 * interrupted transfer can be resumed. Add2 checks its arguments, drops the owner's earlier
 * entries through Delete2, then appends a new entry. Find2 looks for the owner's first matching
 * entry and returns it only if its temporary file can be used; otherwise it discards the owner's
 * entries and returns null. Delete2 and RemoveAll2 remove entries and delete their files.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Manages a collection of in-process files,
	/// used to quickly find the in-process file for resuming
	/// a transfer.
	/// </summary>
	internal class InProcessFileManager
	{
		/// <summary>
		/// Holds InProcessFile objects only, since every reader casts items to that type; Delete2
		/// also uses this list as its lock object.
		/// </summary>
		protected System.Collections.ArrayList inProcessItems=null;

		public InProcessFileManager()
		{
			inProcessItems = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Calling Delete2 first replaces whatever entries this owner already had.
		/// </summary>
		public InProcessFile Add2 (SessionToken owner, string strTransferKey, string strFileKey)
		{
			// Counts completed steps, so a wrapped failure reports how far it got: if the
			// InProcessFile constructor throws, the message says Stage:5.
			int ISTAGE=0;
			InProcessFile RR=null;

			ISTAGE=0;
			try
			{
				ISTAGE++;
				if( !SizeFormatter.IsNonEmptyString(strFileKey))
				{
					throw new CacheException(3297, "InProcessFileMgr::Add()");
				}

				ISTAGE++;
				if( null == owner)
				{
					throw new CacheException(3298, "InProcessFileMgr::Add()");
				}

				ISTAGE++;
				if( true == SizeFormatter.DoesContainValue(strTransferKey, strFileKey))
				{
					throw new CacheException(3293, String.Format("InProcessFileMgr::Add(): Internal error {0} {1}.", strTransferKey, strFileKey));
				}

				ISTAGE++;
				Delete2(owner);

				ISTAGE++;
				RR = new InProcessFile(owner, strFileKey, strTransferKey);

				ISTAGE++;
				inProcessItems.Add(RR);

				ISTAGE++;
				TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFileMgr::Add(): {0}", RR.Describe());
			}
			catch( MyAppException)
			{
				throw;
			}
			catch( System.Exception ex)
			{
				throw new CacheException(3296, String.Format("InProcessFileMgr::Add(): Stage:{0}", ISTAGE.ToString()), ex);
			}

			return RR;
		} 

		public InProcessFile Find2 (SessionToken owner, string strFileKey)
		{
			int ISTAGE;
			InProcessFile ret=null;

			try
			{
				TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "InProcessFileMgr::Find(): Entry, {0} File:{1}", owner.Describe(), strFileKey);

				// The stage counter is reused here as the list index.
				for( ISTAGE = 0; ISTAGE < inProcessItems.Count; ISTAGE++)
				{
					int ICODE=0;
					InProcessFile rr;
					rr = (InProcessFile)inProcessItems[ISTAGE];

					if( true == rr.MatchesGuid(owner))
					{
						// A null or empty file key matches any file of this owner; otherwise names
						// are compared without regard to case.
						if((!SizeFormatter.IsNonEmptyString(strFileKey)) || (0 == String.Compare(rr.NativeFileName, strFileKey, true)))
						{
							ICODE = 1;
							rr.AddOwner2( owner);
							rr.ReleaseOwner( owner);

							// The entry is returned only if the temporary file exists, is not
							// locked and holds at least DefaultReadSize bytes. Failing any check
							// falls through to Delete2.
							if( false == FileIoManager.FileExists( rr.TmpFileName))
							{
								TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "InProcessFileMgr::Find(): missing resume file {0}", rr.Describe());
							}
							else
							{
								if( true == FileIoManager.IsFileLocked(rr.TmpFileName))
								{
									TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "InProcessFileMgr::Find(): Found locked item {0}", rr.Describe());
								}
								else
								{
									if( FileIoManager.GetFileSize(rr.TmpFileName) < InProcessFile.DefaultReadSize)
									{
										TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "InProcessFileMgr::Find(): resume item {0} below min size.", rr.Describe());
									}
									else
									{
										ICODE = 2;
										ret = rr;
										TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFileMgr::Find(): found resume file {0}, owner {1}", rr.Describe(), owner.Describe());
										break;
									}
								}
							}

							// Delete2 removes items from the list being scanned, so the loop must
							// stop at once rather than go on with shifted indices.
							Delete2(owner);
							break;
						}
					}
				}
			}
			catch( System.Exception ex)
			{
				throw new CacheException(3295, String.Format("InProcessFileMgr::Find(): Internal error {0}.", strFileKey), ex);
			}

			return ret;
		} // public InProcessFile Find2 (SessionToken owner, string strFileKey)

		// if you call this with just one param, it means find any entry for this owner
		public InProcessFile Find3 (SessionToken owner)
		{
			// Passing null as the file key makes any file name match.
			return Find2(owner, null);
		}
		public void Delete2 (SessionToken owner)
		{
			if( null == owner)
			{
				new MyAppException(MyAppException.SetWarning(3294), "No owner token.");
				return;
			}
			try
			{
				string SERIAL=owner.MachineGuid;
				TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "InProcessFileMgr::Delete(): {0}", owner.Describe());

				System.Threading.Monitor.Enter (inProcessItems) ;

				// The index advances only when nothing is removed, because RemoveAt moves the next
				// item into the current slot.
				for( int IS=0; IS < inProcessItems.Count; )
				{
					InProcessFile rr;
					rr = (InProcessFile)inProcessItems[IS];

					if( true == rr.MatchesGuid(owner))
					{
						TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFileMgr::Delete(): deleting {0}", rr.Describe());
						inProcessItems.RemoveAt(IS);
						// The entry leaves the list before its file is deleted.
						rr.DeleteFile();
					}
					else
					{
						IS++;
					}
				}
			}
			catch( System.Exception)
			{
				throw;
			}
			finally
			{
				System.Threading.Monitor.Exit (inProcessItems) ;
			}
			return;
		}  // public void Delete2(SessionToken owner)

		public void RemoveAll2 ()
		{
			TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "InProcessFileMgr::RemoveAll()");
			// Repeatedly takes the item at the front, deleting its file, until the list is empty.
			if( 0 != inProcessItems.Count)// if there is anything to delete
			{
				do
				{
					object O=inProcessItems[0];
					inProcessItems.RemoveAt(0);

					((InProcessFile)O).DeleteFile();

				} while( 0 != inProcessItems.Count);

			}
			return;
		} // RemoveAll2()

		public void Dispose()
		{
			// Only suppresses finalization; the list and its files are left as they are.
			System.GC.SuppressFinalize(this);
		}
	}
}
