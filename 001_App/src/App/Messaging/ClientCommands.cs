/*
 * Drives the client side of a backup, an archive listing, a purge and a single-file restore, all
 * over a message channel to an archive host. A backup run follows a six-row state table built by
 * InitializeBackupMode2, where each row fixes a compare method and a resume flag. SaveItems2 makes
 * one pass over the files per row, and NextBackupState2 moves to the next row until it reaches row
 * 5. SaveFile2 decides each file through SkipForResume and CheckFileStale, then
 * TransmitResumableFile sends it with the block, direct or standard method. Progress counters,
 * CurrentState, BlockSearch, ReadBuffer and RestoreStream are instance fields these calls share,
 * while s_InProcessFiles is static and holds resume records for every instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace App.Messaging
{
	/////////////////////////////////////////////////////////////////////////
	// CClientCmds
	/////////////////////////////////////////////////////////////////////////
	internal partial class ClientCommands : ClientMessageService
	{
		/////////////////////////////////////////////////////////////////////////
		// Types
		/////////////////////////////////////////////////////////////////////////
		public class PurgeContext
		{
			/// <summary>
			/// Carries the purge cutoff and the running totals through CArchive.TraverseTree, which
			/// hands this object to PurgeTreeNode as an untyped parameter. A file version stamped
			/// before this UTC time is a purge candidate.
			/// </summary>
			public System.DateTime m_MaxAgeDtUtc;
			/// <summary>
			/// Accumulates the stats the host returns for each deletion; PurgeArchive3 returns this
			/// same object to its caller.
			/// </summary>
			public FileStsItem m_pPurgeStats;

			public PurgeContext(System.DateTime MaxAgeDtUtc, FileStsItem pPurgeStats)
			{
				m_MaxAgeDtUtc = MaxAgeDtUtc;
				m_pPurgeStats = pPurgeStats;
			}
		}
		/// <summary>
		/// TransmitResumableFile treats only RESLVL_ResumeRequest differently, setting the resume
		/// action flag and checking the host's CRC of the partial copy. SaveFile2 registers a
		/// stream in s_InProcessFiles only when the level is RESLVL_Resumable.
		/// </summary>
		public enum ResumeLevel : int
		{
			RESLVL_NotResumable,
			RESLVL_Resumable,
			RESLVL_ResumeRequest,
		}
		/// <summary>
		/// Stored in column 3 of StateTable and read back through ModeCompareMethod. CheckFileStale
		/// uses it to decide how a file is judged changed. nCompareMethods only counts the members.
		/// </summary>
		public enum CompareMethod : int
		{
			Compare_Exist,
			Compare_New,
			Compare_Date,
			nCompareMethods
		}
		/// <summary>
		/// Stored in column 0 of StateTable, where InitializeBackupMode2 and NextBackupState2 read
		/// it only to log the mode. nBUModes, 6, sizes the table with one row per state index 0 to
		/// 5.
		/// </summary>
		public enum BackupState : int
		{
			BU_ModeNone,
			BU_ModeA,
			BU_ModeB,
			BU_ModeC,
			BU_ModeD,
			BU_ModeE,
			nBUModes
		}
		/////////////////////////////////////////////////////////////////////////
		// Fields
		/////////////////////////////////////////////////////////////////////////
		private static InProcessFileManager s_InProcessFiles=new InProcessFileManager();

		/// <summary>
		/// IsFolderAllowed refuses any file under this archive folder when the destination is
		/// local.
		/// </summary>
		public ConnectionIdentifier DestinationArchive;
		/// <summary>
		/// Supplies the source set, destination settings, algorithm and the JobInfo that receives
		/// every progress value, event and exception. Methods here dereference it without a null
		/// check, apart from the Debug.Assert in StartOperation2, so SetProfile must run first.
		/// </summary>
		public BackupProfile Profile;

		// Msg interface
        protected BackupMessageHandler HostChannel;

        // Progress
		protected float Progress;
		/// <summary>
		/// Counts FileFinished and Purge_FileProcessed events since the last StartOperation2;
		/// UpdateProgress clamps it to TotalCount.
		/// </summary>
		protected int ProcessedCount;
		/// <summary>
		/// Denominator for Progress. A value of zero gives a progress of 0 instead of a division.
		/// </summary>
		protected int TotalCount;
		/// <summary>
		/// Files actually sent or restored since the last StartOperation2; SaveItems2 logs it on
		/// exit.
		/// </summary>
		protected int UpdatedCount;
		/// <summary>
		/// Sum in bytes of native source sizes for sent files, or of restored target sizes.
		/// </summary>
		protected long BytesTransferred;

		// Support Mgmt
		protected const int RetryLimit = 5;
		/// <summary>
		/// Rows are indexed by state 0 to 5, and the columns are mode, next state, resume flag and
		/// compare method. It stays null until InitializeBackupMode2 runs, so ModeResume and
		/// ModeCompareMethod cannot be read before that.
		/// </summary>
		protected int[,] StateTable;
		/// <summary>
		/// Row of StateTable in effect for the current pass; NextBackupState2 moves it along column
		/// 1.
		/// </summary>
		protected int CurrentState;
		/// <summary>
		/// True while a resume pass is still skipping files ahead of ResumeFileName; SkipForResume
		/// clears it when the matching file comes up.
		/// </summary>
		protected bool ResumePending;
		/// <summary>
		/// Under Compare_New, CheckFileStale treats a file stamped at or before this time as
		/// unchanged. DateTime.MinValue marks a profile with no earlier backup.
		/// </summary>
		protected System.DateTime LastBackupTime;
		/// <summary>
		/// Source path read from the profile's LastFile registry value, the file at which a resume
		/// pass starts processing again.
		/// </summary>
		protected string ResumeFileName;
		/// <summary>
		/// Incremented only when SaveFile2 catches error code 3115.
		/// </summary>
		protected int SkippedCount;

        // Backup
		protected Msg_ArchiveStatus ArchiveStatus;
		/// <summary>
		/// Created and torn down inside TransmitFileBlocks. RequestHostBlocks and ReceiveBlockInfos
		/// reach the search through this field, so they are only meaningful while that method runs.
		/// </summary>
		protected BlockSearchJob BlockSearch; // StdSearch
		/// <summary>
		/// Fed in bits, bytes shifted left by 3, by the send paths. TransmitResumableFile starts a
		/// new period for each file.
		/// </summary>
		protected ThroughputTimer TransferStats; // Statistics
        
        // View
		public CArchive ArchiveTree;
		/// <summary>
		/// Counts one unit per archive entry received during GetArchiveContents2.
		/// </summary>
		protected ThroughputTimer BurstStats; // Statistics

        // Restore

		protected string CurrentFileName;
		/// <summary>
		/// Scratch buffer resized on each use by TransmitFileStandard and ReceiveFileBurst.
		/// </summary>
		protected QBfr ReadBuffer;
		/// <summary>
		/// Open on the temporary file only while ReceiveFileData receives host bursts;
		/// ReceiveFileBurst writes through it.
		/// </summary>
		protected System.IO.FileStream RestoreStream;

		/////////////////////////////////////////////////////////////////////////
		// Methods
		/////////////////////////////////////////////////////////////////////////
		public static void FlushRegistry()
		{
            // Calls RemoveAll2 on the static registry of in-process sends, which every instance
            // shares and from which SaveFile2 looks up resume records.
            s_InProcessFiles.RemoveAll2();
		}

		public void SetProfile(BackupProfile pProfile)
		{
			Profile=pProfile;
		}

		public bool IsBackingUp()
		{
			// AbortState is set to running by StartOperation2 and back to idle by EndOperation.
			// Backup, view and purge all pass through that pair, so this is true during any of
			// them.
			return (AbortState==ReportLevel.SES_Running);
		}

		public bool IsHostConnected()
		{
			// Throws a NullReferenceException if HostChannel or its owner connection is null.
			// StartArchiveSession and EndArchiveSession send nothing unless this returns true.
			return HostChannel.OwnerConnection.IsLinkActive();
		}

		public bool IsActivityRunning()
		{
            bool bok;

            // Requires an active connection with a running link and a session state of
            // JS_BR_Running. A connected but idle link reports false.
            if( ActiveConnection!=null && ActiveConnection.IsLinkRunning()
                && SessionState==Job.JS_BR_Running ){

                bok=true;
            }
            else {
                bok=false;
            }

            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientCmds::IsActivity(): {0}", bok.ToString() );
			return bok;
		}

		public void AbortRequest2(bool bWait)
		{
			// If thread blocked, wake it up, by setting AbortEvent 
			// to active. Thread polls AbortEvent on a small interval.
			// When abort requested, the state will be set to pending.

			TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::AbortRequest(): Entry, wait:{0}", bWait.ToString() );

            // Only a running operation is signalled. When the state is not running, the call
            // changes nothing and leaves AbortEvent as it is.
            if( IsBackingUp() ){ // if op running...
                AbortState=ReportLevel.SES_AbortPending; // set to pending abort
                AbortEvent.Set();

                // The poll delay of 5 and the limit of 6000 multiply to 30000, the budget handed
                // to CountdownTimer. The loop ends early as soon as the worker leaves the running
                // state through EndOperation.
                if( bWait ){ // wait up to the 30 seconds for operation to end
                    int nIterLim=6000;
                    int nIterDly=5;

                    CountdownTimer pWaitTimer=new CountdownTimer((double)(nIterDly*nIterLim));

                    while( IsBackingUp()
                        && !pWaitTimer.Done
                        && bWait ){

                        System.Threading.Thread.Sleep( nIterDly );
                    }
                    // A timeout is only logged. The event is still reset below, and the caller
                    // continues while the operation may still be running.
                    if( bWait && IsBackingUp() ){
                        TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::AbortRequest(): not yet halted." );
                    }
                }
                // reset session AbortEvent
                AbortEvent.Reset();
            }
		}

        public void Shutdown5()
        {
            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::Shutdown(): {0}", ConnectionName );

            // The abort waits up to its timeout for the running operation to stop before the host
            // channel is shut down.
            AbortRequest2(true);
            HostChannel.Shutdown3();
        }

	/////////////////////////////////////////////////////////////////////////
	// Methods - Backup 
	/////////////////////////////////////////////////////////////////////////
        public void SaveItems2()
        {
            // Runs a whole backup. It picks the starting state, fetches the file list, has the
            // host open the archive or builds a local status, then makes one pass over the files
            // per state until NextBackupState2 returns 5. ArchiveException and MyAppException pass
            // through unchanged. Any other exception is recorded in JobInfo as code 3126 and
            // rethrown. The finally block always logs BackupOpFinish and calls EndOperation.
            try { 
                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::SaveItems(): Entry" );

                int i;
                string pPassword;
                bool bNoSaveItems=false;
                FileItem pFileItem;
                BackupFileList.BackupFileListItem pItem;
                BackupFileList pFL;
                Msg_ArchiveStatus pMsg_ArchiveStatus;
                BackupAlgSettings.BackupMethod nFileOrder;
                FolderItem pFolderItem;
                MyAppException[] pWarningsArr;
                int nAlgState;
                long nTotalCount;

                // Initialize progress meter
                StartOperation2(0);

                Profile.JobInfo.ProgressStr="Preparing items...";

                // Init archive params

                nTotalCount=Profile.SrcFiles.FileSet.TotalFileCount;

                // Must run before anything reads ModeResume, ModeCompareMethod or StateTable. For
                // example, an interrupted run with a previous backup starts in state 3 and then
                // passes through states 2, 4 and 5.
                nAlgState=InitializeBackupMode2();

                // Files are ordered by size when only their existence is compared
                nFileOrder=Profile.Algorithm.BackupAlgMethodCode;
                
                // The starting row's compare method fixes the list order for every pass. States 0
                // and 1 compare by existence, so their lists are sorted by increasing size, while
                // states 2 and 3 keep the profile's configured order.
                if( StateTable[nAlgState,3]==(int)CompareMethod.Compare_Exist ){

                    nFileOrder=BackupAlgSettings.BackupMethod.BySizeIncreasing;
                }

                // The list is fetched once and reused by every pass, so the m_Processed flag on
                // each item carries from one pass to the next.
                pFL=Profile.GetBFL(nFileOrder);

                // Initialize job event log
                Profile.JobInfo.LogOpEvent( JobEventType.BackupOpStart, 
                    Profile.Title, Profile.DestSettings.ArchiveFullName );

                // If Remote Backup
                //  start session
                //  get host settings and set archive status
                StartArchiveSession();

                // For a remote archive the host opens or creates it and replies with its actual
                // type, which overwrites the profile's archive type. A password failure is
                // rethrown as a BackupException that keeps the original error code.
                if( Profile.IsEffectiveRemoteBackup){

                    // tell host to create/open archive
                    pMsg_ArchiveStatus=new Msg_ArchiveStatus();
                    pMsg_ArchiveStatus.pArchiveName=Profile.DestSettings.ArchiveFileName;
                    pMsg_ArchiveStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
                    pPassword=string.Empty;
                    try {
                        pPassword=GetArchivePassword();
                    }
                    catch( AppErrorException e ){

                        throw new BackupException( e.ErrorCode, e.Message, e );
                    }
                    pMsg_ArchiveStatus.pEK=pPassword;
                    
                    SendMessage.SetArchiveStatus( CommandCode.BKM_SaveOpen, pMsg_ArchiveStatus );

                    SendEndSession();

                    // Reads the host's reply to the BKM_SaveOpen sent above; SendEndSession must
                    // come first so the command actually goes out.
                    ArchiveStatus=ReceiveMessage.GetArchiveStatus();

                    // From here on the profile carries the host's archive type, which later file
                    // status requests and restore logic read.
                    Profile.DestSettings.ArchiveTypeCode=(ArchiveTypes)ArchiveStatus.ArchiveType;

                    // Hosts that do not report a separate transmit type get data in the archive's
                    // own format, so TransmitMethod copies ArchiveType.
                    if( !HostMsg.SupportsTransmitType ){
                        ArchiveStatus.TransmitMethod=ArchiveStatus.ArchiveType;
                    }
                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::SaveItems(): Remote Host has Archive Type: {0}.",
                        CHostSettings.GetArchiveTypeStr(Profile.DestSettings.ArchiveTypeCode) );
                }
                else { // simulate archive status message
                    // A local destination has no host reply. Both type fields come from the
                    // profile, so later code can read ArchiveStatus the same way in both cases.
                    ArchiveStatus=new Msg_ArchiveStatus();
                    ArchiveStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
                    ArchiveStatus.TransmitMethod=(ushort)Profile.DestSettings.ArchiveTypeCode;
                }

            // Backup all folder items
                if( (int)Profile.Algorithm.BackupAlgMethodCode==0 ){

                    // Method code 0 takes this branch and backs up by folder item through
                    // SaveFile. Each pass resets the meter to the full file count and ends with a
                    // 3 second pause before the state advances.
                    do{ // for each backup state
                        StartOperation2( nTotalCount ); // reset progress meter

                        // foreach item in folder set add file set
                        for( i=0; i<Profile.SrcFiles.FileSet.ItemCount; i++ ){

                            pFolderItem=Profile.SrcFiles.FileSet.get_Item(i);
                            SaveFile( pFolderItem );
                        }

                        System.Threading.Thread.Sleep( 3000 );
                    } while( NextBackupState2() < 5 );
                }
                else {
                    // Backup all files found in the backup file list
                    pWarningsArr=Profile.SrcFiles.FileSet.FolderWarnings;
                    // Warnings collected while scanning the source folders go into the job log
                    // once, before the first pass.
                    ReportExceptions( pWarningsArr );

                    do{ // for each backup state
                        // Progress restarts at zero for each pass, so the meter shows only the
                        // current pass.
                        StartOperation2( nTotalCount ); // reset progress meter

                        for( i=0; i<pFL.Count; i++ ){

                            pItem=pFL[i];
                            pFileItem=pItem.m_pFileItem;

                            // Items already flagged by an earlier pass are not checked again.
                            // SaveFile2's result becomes the flag: 0 for a file skipped while a
                            // resume pass looks for its start file, or judged without a full
                            // compare, so a later pass checks it again; 1 otherwise. bNoSaveItems
                            // is false, so the stale check always runs.
                            if( pItem.m_Processed==0 ){
                                  
                                pItem.m_Processed=(byte)SaveFile2( pFileItem.m_pFileName, bNoSaveItems );
                            }
                            else {
                                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::SaveItems(): already processed {0}.",
                                    pFileItem.m_pFileName ); 
                            }
                            // FileFinished is reported for every list item on every pass,
                            // processed or not, and it is this event that advances ProcessedCount.
                            ReportItemEvent( JobEventType.FileFinished, // job event
                                pFileItem.m_pFileName, FileIoManager.GetFileSize(pFileItem.m_pFileName) );
                        }
                    } while( NextBackupState2() < 5 );
                }

                // Reached only after the last pass; an exception skips it.
                EndArchiveSession();
            }
            catch( ArchiveException ){

                throw;
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Exception e ){

                // Only exceptions other than ArchiveException and MyAppException reach this
                // handler, since those two are rethrown as they are above.
                MyAppException pError=new MyAppException( 3126, 
                    string.Format("Error during {0}.", "backup"), e);
                Profile.JobInfo.AddException( pError );
                throw pError;
            }
            finally{

                Profile.JobInfo.LogOpEvent( JobEventType.BackupOpFinish, 
                    Profile.Title, Profile.DestSettings.ArchiveFullName );
                EndOperation();

                // UpdatedCount and TotalCount here describe the last pass only, because
                // StartOperation2 resets them at the start of each pass.
                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::SaveItems(): Exit {0} of {1} files updated.",
                    UpdatedCount.ToString(), TotalCount.ToString() );
            }
        }

        public void SetArchiveFolder3( string pPath )
        {
            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::SetArchiveFolder(): {0}", pPath );
			HostChannel.SetArchiveFolder2(pPath);
        }

        protected void StartOperation2(long nTotalCount)
        {
            // Resets the per-operation counters, starts the meter at zero and marks the session
            // running. GetArchiveContents2 calls it twice, first with 0 and again once the host
            // reports the entry count, and PurgeArchive3 does the same after the listing.
            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::StartOperation(): Total Count={0}",
                nTotalCount.ToString() );

            // Reset counters
            Progress=0.0f;
            ProcessedCount=0;
            TotalCount=(int)nTotalCount;
            UpdatedCount=0;
            BytesTransferred=0;

            System.Diagnostics.Debug.Assert( !(Profile==null), "CClientCmds::StartOperation()" );

            // Start meter
            UpdateProgress( JobEventType.None, string.Empty, 0 );

            AbortState=ReportLevel.SES_Running;

            // sleep because status gets checked every 250 ms
            System.Threading.Thread.Sleep( 250 );

            // only client messages set heartbeat
            if( !IsLocalConn){
                // Only non-local connections turn the heartbeat on; EndOperation turns it off
                // again.
                HostChannel.Heartbeat=(true);
            }
        }

		protected void EndOperation()
		{
			// Stop meter
			AbortState = ReportLevel.SES_Idle;

			// Returning AbortState to idle is what ends the wait loop in AbortRequest2. The
			// heartbeat is cleared through MsgHandler, which raises 3166 if HostChannel is null.
			Profile.JobInfo.ProgressStr=string.Empty;
            MsgHandler.Heartbeat=false;
		}

        #region Progress Meter
		/// <summary>
		/// Only the two completion events advance ProcessedCount. Started, updating and transmit
		/// events refresh the display and event log without moving the meter.
		/// </summary>
		protected void ReportItemEvent( JobEventType e, string pFileName, long nFileLength )
		{
			if( e==JobEventType.FileFinished
				|| e==JobEventType.Purge_FileProcessed ){
				ProcessedCount++;
			}
			UpdateProgress( e, pFileName, nFileLength );
		}

		protected void UpdateProgress( JobEventType e, string pFileName, long nFileLength )
		{

			// The clamp keeps progress at or below 100 percent. For example, 13 finishes against
			// 12 files still shows 12 of 12.
			if( ProcessedCount>TotalCount ){
				ProcessedCount=TotalCount;
			}

			// Update progress meter
			if( TotalCount>0 ){
				// For example, 3 of 12 processed gives 0.25, which is stored in JobInfo as 25.
				Progress = ((float)ProcessedCount/(float)TotalCount);
			}
			else {
				Progress = (float)0.0;
			}

			// Update history job event structure
			Profile.JobInfo.ProgressStr=Path.GetFileName(pFileName);
            // GetTotalFileSize is called on every event, so this line runs once per reported file
            // event.
            Profile.JobInfo.SetItemCounts( TotalCount, Profile.SrcFiles.FileSet.GetTotalFileSize(false), ProcessedCount, UpdatedCount );
			Profile.JobInfo.Progress=(Progress*100.0f);

			// Add job event log item

			if( (int)e>0 ){
				// Events whose integer value is zero or below update the meter but write no file
				// event to the log.
				Profile.JobInfo.LogFileEvent( e, pFileName, nFileLength );
			}
		}
        #endregion

		/// <summary>
		/// Returns two bits: bit 0 says the file should be saved and bit 1 (nState) says the full
		/// comparison branch ran. With Compare_Date, a source 120 s newer than the host copy
		/// returns 3, and one within 10 s returns 2. Compare_Exist with an ordinary host file
		/// returns 0. The Compare_New early exit returns 0 without asking the host.
		/// </summary>
		protected int CheckFileStale( string pFileName, string pZipFileName )
		{
			Msg_FileStatus pMsgFileStatus;
			System.DateTime tSrcTimeUtc;
			System.DateTime tHostTimeUtc;
			bool bStale;
			double rSecDiff;
			string pHostTimeStr;
			System.DateTime tSrcTimeLocal;
			int nState=0;

			bStale=false;

			System.Diagnostics.Debug.Assert( System.IO.File.Exists(pFileName), "CClientCmds::IsFileStale()" );

			if( ModeCompareMethod==CompareMethod.Compare_New ){

				tSrcTimeLocal=FileIoManager.GetFileTimestamp(pFileName, false);

				// The local stamp from GetFileTimestamp(..., false) is compared with
				// LastBackupTime, and a file stamped exactly at that time counts as unchanged.
				if( tSrcTimeLocal<=LastBackupTime ){
					return 0;
				}
			}
				// Get the stamp of the file from the local file system
			tSrcTimeUtc=FileIoManager.GetFileTimestamp(pFileName, true);

				// Get the timestamp of the file from the host
			pMsgFileStatus=GetHostFileStatus(pZipFileName);

			if( pMsgFileStatus.FileStatus==2 ){ // exists but is an admin file
				bStale=true; // save over admin files
			}
			tHostTimeUtc=pMsgFileStatus.FileTimeUtc;

            // A host status of 2 forces a save in every mode. Otherwise Compare_Exist never
            // reaches the timestamp test and leaves bStale false.
            if( ModeCompareMethod!=CompareMethod.Compare_Exist || bStale ){ 

                nState=1;

                if( !bStale ){ // check version and encrypt attributes

                    bStale=true;

                    // when local, an encryption or compression mismatch forces a save
                    bool bFormatChanged=Profile.DestSettings.IsLocalBackup
                        && Profile.DestSettings.ArchiveTypeCode==ArchiveTypes.Zip
                        && ( Profile.DestSettings.Encrypted != (pMsgFileStatus.EncryptionMethod!=255)
                        || ( pMsgFileStatus.FileSize>1024
                        && Profile.DestSettings.Compressed != (pMsgFileStatus.CompressionLevel!=0) ) );

                    // For a local Zip archive, a mismatch forces a save regardless of dates. The
                    // mismatch can be in encryption, where a host EncryptionMethod other than 255
                    // counts as encrypted, or, for host files over 1024 bytes, in compression
                    // level. Without such a mismatch the file is stale unless the two times agree
                    // within tolerance.
                    if( !bFormatChanged ){

                        CompareMethod nDateCompareMethod=ModeCompareMethod;
                        TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, string.Format("ClientCmds::IsFileStale(): {0}", pFileName) + string.Format(" Src:{0} Ref:{1} Method:{2}.",
                                QDateTime.ToDfltString(tSrcTimeUtc), QDateTime.ToDfltString(tHostTimeUtc), nDateCompareMethod.ToString()) );
                        // Source time minus host time in seconds. Only its absolute value is
                        // tested below, so a source older than the host copy also counts as
                        // changed.
                        TimeSpan tTimeDiff=tSrcTimeUtc-tHostTimeUtc;
                        rSecDiff=tTimeDiff.TotalSeconds;

                        // if date difference is exactly one hour, then it is likely
                        // a daylight saving situation and the files do not really differ
                        if( !(System.Math.Abs(rSecDiff)>10.0)
                            || !(System.Math.Abs(System.Math.Abs(rSecDiff)-3600.0)>10.0) ){

                            // A difference within 10 s of zero, or within 10 s of exactly one hour
                            // either way, counts as the same file. For example, 3605 s is 5 s from
                            // an hour, so the file is not stale, while 120 s is stale.
                            bStale=false;
                        }
                    }
                }
            }

			// A host time of DateTime.MinValue is shown as N/A in the trace.
			if( tHostTimeUtc>System.DateTime.MinValue ){

                pHostTimeStr=QDateTime.ToDfltString(QDateTime.ToLocalTime(tHostTimeUtc));
            }
			else {
				pHostTimeStr="N/A";
			}

            CompareMethod nCompareMethod=ModeCompareMethod;
            int nStale=bStale? 1: 0;
            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, string.Format("ClientCmds::IsFileStale(): {0} Stale:{1}",
                pFileName, nStale.ToString()) + string.Format(" Src:{0} Ref:{1} Method:{2}.",
                QDateTime.ToDfltString(QDateTime.ToLocalTime(tSrcTimeUtc)), pHostTimeStr, nCompareMethod.ToString()) );

            // Packs nState into bit 1 and the stale flag into bit 0; SaveFile2 unpacks them with &
            // 1 and >> 1.
            return nState<<1|nStale;
        }


		/////////////////////////////////////////////////////////////////////////
		// Methods - Backup Support
		/////////////////////////////////////////////////////////////////////////
		protected int InitializeBackupMode2()
		{
			// Fills the six-row table, then picks the starting row from two facts. Bit 0 is set
			// when the registry still holds a LastFile from an interrupted run, and bit 1 when the
			// profile has a previous backup time. The resulting chains are 0→5, 1→0→5, 2→4→5 and
			// 3→2→4→5, and row 5 points to itself.
			int i;
            int nState=0;
            string pLastFileName;

            // columns: mode, next state, resume, compare method
			StateTable = new int[(int)BackupState.nBUModes,4];
			
            // One switch case fills each row. Indexes 0 to 4 are explicit, and index 5 falls to
            // the default final row.
            for( i = 0; i < (int)BackupState.nBUModes; i++ ){  

                switch( i ){

                case 0 : {
                    // State 0, with no interruption and no previous backup, is a single
                    // existence-compare pass.
                    StateTable[0, 0] = (int)BackupState.BU_ModeE;
                    StateTable[0, 1] = 5;
                    StateTable[0, 2] = 0;
                    StateTable[0, 3] = (int)CompareMethod.Compare_Exist;
                        break;
                }
                case 1 : {
                    // State 1, an interrupted run with no previous backup, resumes at the saved
                    // file and then falls back to a full state 0 pass.
                    StateTable[1, 0] = (int)BackupState.BU_ModeD;
                    StateTable[1, 1] = 0;
                    StateTable[1, 2] = 1;
                    StateTable[1, 3] = (int)CompareMethod.Compare_Exist;
                        break;
                }
                case 2 : {
                    // State 2, with a previous backup, first sends files modified since it and
                    // then moves to state 4.
                    StateTable[2, 0] = (int)BackupState.BU_ModeB;
                    StateTable[2, 1] = 4;
                    StateTable[2, 2] = 0;
                    StateTable[2, 3] = (int)CompareMethod.Compare_New;
                        break;
                }
                case 3 : {
                    // State 3, interrupted with a previous backup, resumes with Compare_New and
                    // then continues as state 2.
                    StateTable[3, 0] = (int)BackupState.BU_ModeA;
                    StateTable[3, 1] = 2;
                    StateTable[3, 2] = 1;
                    StateTable[3, 3] = (int)CompareMethod.Compare_New;
                        break;
                }
                case 4 : {
                    // State 4 is the date-compare pass. Leaving it is what makes NextBackupState2
                    // update Profile.LastBackup.
                    StateTable[4, 0] = (int)BackupState.BU_ModeC;
                    StateTable[4, 1] = 5;
                    StateTable[4, 2] = 0;
                    StateTable[4, 3] = (int)CompareMethod.Compare_Date;
                        break;
                }
                default : { // final state
                    // The final row points back to itself, so NextBackupState2 keeps returning 5
                    // once that row is reached.
                    StateTable[i, 0] = (int)BackupState.BU_ModeNone;
                    StateTable[i, 1] = 5;
                    StateTable[i, 2] = 0;
                    StateTable[i, 3] = (int)CompareMethod.Compare_Exist;
                        break;
                }
                }
            }

            // auto analysis
            LastBackupTime=Profile.get_LastBackup(false);
            // DateTime.MinValue is the marker for a profile that has never completed a backup.
            bool bLastBuPresent=LastBackupTime!=System.DateTime.MinValue;

            // resume support
            pLastFileName=RegistryHelper.GetValueInSubKey( Profile.Title, "LastFile" );

            bool bInterrupted;
            // A non-empty value means the previous run stopped after recording a file.
            // TransmitResumableFile writes an empty value after every completed file.
            if( pLastFileName.Length>0 ){

                ResumeFileName=pLastFileName;
                bInterrupted=true;
            }
            else {
                ResumeFileName=string.Empty;
                bInterrupted=false;
            }
            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                "ClientCmds::InitializeBackupMode(): Profile:{0}, Interrupted:{1}, File:{2}",
                Profile.Title, bInterrupted.ToString(), pLastFileName );


            // compute index for current state
            if( bInterrupted ){
                // For example, an interrupted run with a previous backup gives 1|2 = 3, and a
                // clean run with no previous backup gives 0.
                nState |= 1;
            }
            if( bLastBuPresent ){
                nState |= 2;
            }

            // set control vars
            CurrentState = nState;
            // ResumePending follows the starting row's resume flag, so only rows 1 and 3 begin by
            // skipping files up to ResumeFileName.
            ResumePending = ModeResume;

            BackupState nMode=(BackupState)StateTable[nState,0];

            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::InitializeBackupMode(): State {0}, Mode {1}",
                nState.ToString(), nMode.ToString() );

            return nState;
        }

		protected int NextBackupState2()
		{
			// Moves CurrentState along column 1 and returns the new index; SaveItems2 ends its
			// pass loop when this returns 5.
			int nNextState;
			int nPrevState=CurrentState;

			nNextState = StateTable[nPrevState,1];

			// save for next state
			CurrentState=nNextState;

            BackupState nPrevMode=(BackupState)StateTable[nPrevState,0];
            BackupState nNextMode=(BackupState)StateTable[nNextState,0];

			// ModeResume now reads the new row. Every row a transition can reach (0, 2, 4 or 5)
			// has resume flag 0, so the else branch runs each time and the registry resume record
			// is erased.
			if( ModeResume ){
				ResumePending = true;
			}
			else {
				ResumePending = false;
				SetResumeFile( string.Empty );
			}

            // Leaving state 4 stamps the profile with this run's start time. The chains from
            // states 0 and 1 never pass through 4, so they leave LastBackup unchanged.
            if( nPrevState==4 ){

                Profile.LastBackup
                    =Profile.BackupStartTime;
			}

            TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, string.Format("ClientCmds::NextBackupState(): State {0}->{1}",
               nPrevState.ToString(), nNextState.ToString()) + string.Format(", Mode {0}->{1}.",
               nPrevMode.ToString(), nNextMode.ToString()) );

			return nNextState;
		}

		/// <summary>
		/// Writes the path into the profile's LastFile registry value, which InitializeBackupMode2
		/// reads on the next run; an empty value marks a clean finish. ResumeFileName is cleared on
		/// every call.
		/// </summary>
		protected void SetResumeFile( string pLastFileSaved )
		{
			RegistryHelper.SetValueInSubKey( Profile.Title, new QProperty( "LastFile", pLastFileSaved ) );
			ResumeFileName=string.Empty;
		}

        /// <summary>
        /// Returns the path unchanged unless DropSrcRoot is set. In that case the first source
        /// folder whose name is a case-insensitive prefix of the path is passed with it to
        /// CPath.Reparent; for example, folder C:\Data matches C:\data\a.txt. When no folder
        /// matches, the path is returned unchanged.
        /// </summary>
        protected string MapDestinationPath( string pFileName )
        {
            int i;
            string pFolderName;
            string pDestPath=pFileName;

            // identify drop folder if drop rooting
            if( Profile.DestSettings.DropSrcRoot ){

                i=0;

                // The guard keeps the do-while from calling get_Item(0) on an empty folder set.
                if( 0<Profile.SrcFiles.FileSet.ItemCount ){

                    do{
                        pFolderName=Profile.SrcFiles.FileSet.get_Item(i).FolderName;

                        // get dropped root, and seek index
                        if( System.String.Compare( pFolderName, 0, pFileName, 0, pFolderName.Length, true )==0 ){

                            pDestPath=CPath.Reparent( pFileName, pFolderName );
                            break;
                        }
                        i++;
                    } while( i<Profile.SrcFiles.FileSet.ItemCount );
                }
            }
            return pDestPath;
        }

        /// <summary>
        /// During a resume pass, each file before the one named in ResumeFileName is skipped. The
        /// matching file is processed and ends skipping for the rest of the pass. If the name never
        /// appears, the whole pass is skipped. Outside resume mode this returns false.
        /// </summary>
        protected bool SkipForResume(string pFileName)
        {
            bool bSkip=false;

            if( ModeResume && ResumePending ){
            // skip this item if it is not the one we are resuming at

                if( System.String.Compare( pFileName, ResumeFileName, true )==0 ){

                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                        "ClientCmds::SkipFile(): Found file to resume:{0}.", pFileName );

                    // clear global resume state var
                    bSkip=false;
                    ResumePending=false;
                }
                else { // this is a file to skip
                
                    bSkip=true;
                }
            }
            return bSkip;
        }

		/// <summary>
		/// Handles one file and returns the value SaveItems2 stores as its processed flag. After
		/// checking the connection, abort and path, it either skips for resume, continues a partial
		/// send recorded in s_InProcessFiles, or runs the stale check and sends the file. Handled
		/// per-file errors are logged in JobInfo and the backup moves on; the others escape to
		/// SaveItems2.
		/// </summary>
		protected int SaveFile2( string pFileName, bool bForceSave )
		{
            string pDestFileName=pFileName;
            int nBSNCount=1;
            ResumeLevel nResumeLevel;

            try {
                string pPassword;
                ArchiveTypes nTransmitType;

                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientCmds::SaveFile(): Entry. File:{0}.", pFileName );

                // Each call throws when its condition holds, and the exception then passes through
                // the catch blocks below like any other.
                ThrowIfDisconnected( 3132 );
                ThrowIfAbortRequested();

                try {
                    // The result is discarded. The call is there because Path.GetDirectoryName
                    // throws ArgumentException for invalid path characters, which becomes error
                    // 1015.
                    System.IO.Path.GetDirectoryName( pFileName );
                }
                catch( System.ArgumentException ae ){

                    string pMessage=string.Format("Skipping file {0}. Invalid character(s) found. {1}", pFileName, ae.Message);
                    throw new MyAppException( 1015, pMessage );
                }

                ReportItemEvent( JobEventType.FileStarted, pFileName, FileIoManager.GetFileSize(pFileName) );

				bool bResumePending;
                // Captured before SkipForResume, which clears ResumePending on the matching file,
                // because the resume lookup below needs the value from before that call.
                bResumePending=ResumePending;
                if( SkipForResume(pFileName) ){

                    // Returning 0 leaves the item unflagged, so a later pass checks it again. A
                    // file refused by IsFileAccessible keeps the initial 1 and is not retried.
                    nBSNCount=0;
                }
            #region filename checking
                // skip any archive file
                else if( IsFileAccessible( pFileName ) ){

                    // correct invalid file names for destination files only
                    // this does not corrupt the source file names
                    try {
                        // Only the destination name is repaired, and pFileName keeps naming the
                        // real source. A PathException is marked as a warning before it is
                        // rethrown.
                        pDestFileName=CPath.RepairFileName( pFileName, true );
                    }
                    catch( PathException e ){

                        e.Warning=true;
                        throw e;
                    }

                    // Locate resume record
                    InProcessFile pResumeFile=null;
                    // A resume record is looked up only when this file was reached during a resume
                    // pass, the backup is remote and the host supports resume mode. The key holds
                    // just the profile GUID and the repaired destination name.
                    if( bResumePending && Profile.IsEffectiveRemoteBackup
                        && HostMsg.SupportsResumeMode ){

                        // identify stream by file and profile only
                        pResumeFile=s_InProcessFiles.Find2( new SessionToken( string.Empty, Profile.ProfileGuid, 0 ), pDestFileName );
                    }

                    if( pResumeFile!=null ){

                        // update stream with active file
                        pResumeFile.FS=System.IO.File.Open( pResumeFile.TmpFileName, System.IO.FileMode.Open, 
                            System.IO.FileAccess.Read, System.IO.FileShare.Read );

                        // prompt host to resume stream, else resend it
                        if( TransmitResumableFile( pResumeFile, Profile, pFileName, pDestFileName, ResumeLevel.RESLVL_ResumeRequest )!=0 ){

                            // A nonzero return, 3111, means the host's CRC did not match the
                            // partial copy. TransmitResumableFile closed the stream in its finally
                            // block, so the file is reopened here and sent again from the start as
                            // Resumable.
                            pResumeFile.FS=System.IO.File.Open( pResumeFile.TmpFileName, System.IO.FileMode.Open, 
                                System.IO.FileAccess.Read, System.IO.FileShare.Read );

                            TransmitResumableFile( pResumeFile, Profile, pFileName, pDestFileName, ResumeLevel.RESLVL_Resumable );
                        }
                    }
                    else {
                        // bForceSave bypasses the stale check; SaveItems2 passes false.
                        bool bIsAllowed=bForceSave;
                        if( !bForceSave ){

                            // If cannot save file, go to next file
                            int nStale=CheckFileStale( pFileName, pDestFileName );
                            // For example, a result of 2 means the full compare found no change,
                            // so nothing is sent and 1 is returned, flagging the file. A result of
                            // 0 leaves the file for later passes.
                            bIsAllowed=(nStale & 1)!=0;
                            nBSNCount=nStale>>1;
                        }

                        if( bIsAllowed ){

                            // Save this file to recover if interrupted
                            SetResumeFile( pFileName );

					        // The LastFile record written just above lets the next run resume at
					        // this file; a successful transmit clears it again.
					        TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::SaveFile(): Saving file {0}, size:{1}.", pFileName, 
							        SizeFormatter.FormatSize(FileIoManager.GetFileSize(pFileName)) );

                            // A file that is sent is flagged processed whatever the stale check
                            // returned in its upper bit.
                            nBSNCount=1; // set bSaveNow

                            // Any change made by RepairFileName is logged on the job as warning
                            // 3118.
                            if( !pDestFileName.Equals(pFileName) ){

                                Profile.JobInfo.AddException(
                                    new MyAppException( MyAppException.SetWarning(3118), 
                                        string.Format("Corrected invalid file name {0} to {1}", pFileName, pDestFileName) ) );
                            }

                            QProgressInfo.QProgressCallback pProgressCallback
                                =new QProgressInfo.QProgressCallback( ForwardProgress );

                            // Relay destinations always receive native data. Otherwise the host's
                            // transmit method decides the format TransmitFile prepares.
                            if( Profile.DestSettings.Relay ){

                                nTransmitType=ArchiveTypes.Native;
                            }
                            else {
                                nTransmitType=(ArchiveTypes)ArchiveStatus.TransmitMethod;
                            }

                            TransmitFile pTransmitFile=new TransmitFile( pFileName, nTransmitType, true, pProgressCallback );

                            // The password is fetched only for encrypted archives; PrepareFile2
                            // gets an empty string otherwise.
                            if( Profile.DestSettings.IsEncryptedArchive() ){

                                pPassword=GetArchivePassword();
                            }
                            else {
                                pPassword=string.Empty;
                            }

                            // setup with stream and password
                            pTransmitFile.PrepareFile2( Profile, pPassword );

                            // Only native and encrypted transmit formats are marked resumable.
                            // TransmitResumableFile can check a resumed prefix for these two and
                            // throws 3130 for any other.
                            switch( ArchiveStatus.TheTransmitMethod ){

                            case ArchiveTypes.Native: 
                            case ArchiveTypes.Encrypted: {
                                nResumeLevel=ResumeLevel.RESLVL_Resumable;
                                break;
                            }
                            default: {
                                nResumeLevel=ResumeLevel.RESLVL_NotResumable;
                                break;
                            }
                            }

                            // register subtask with manager
                            InProcessFile pInProcessFile=null;

                            // Resumable sends are registered in the static registry, so a later
                            // run can find their temporary stream. Other sends get a standalone
                            // record that is never added there.
                            if( nResumeLevel==ResumeLevel.RESLVL_Resumable ){
                                pInProcessFile=s_InProcessFiles.Add2(
                                    new SessionToken( string.Empty, Profile.ProfileGuid, 0 ), pDestFileName, pTransmitFile.Stream.Name );
                            }
                            else {
                                pInProcessFile=new InProcessFile( new SessionToken( string.Empty, Profile.ProfileGuid, 0 ), pDestFileName, pTransmitFile.Stream.Name );
                            }

                            // The record carries the prepared stream, which TransmitResumableFile
                            // sends from and then closes.
                            pInProcessFile.FS=pTransmitFile.Stream;

                            TransmitResumableFile( pInProcessFile, Profile, pFileName, pDestFileName, nResumeLevel );
                        }
                    }
                }
            #endregion
			} 
			catch( ArchiveException ){

				throw;
			}
			catch( MyAppException e ){

                // A per-file MyAppException gets a file-name prefix and is added to the job log,
                // and its code then decides what happens. Code 3115 also counts a skipped file,
                // 3264, 3269 and 3416 continue, and 3025 and 3902 become a BackupException. Any
                // other code is rethrown unless it is a warning.
                string pMessagePrefix=string.Empty;
                if( e.IsWarning() ){

					pMessagePrefix=string.Format("Unable to process file {0} during backup, skipping. ", pFileName);
                }
                else {
					pMessagePrefix=string.Format("Unable to process file {0} during backup. ",pFileName);
                }

                e.Message = pMessagePrefix + e.Message;

                Profile.JobInfo.AddException( e );
                
                int nErr=e.ErrorCode;

                switch( nErr ){

                case 3115:
                    SkippedCount++;
                    break; // Go to next file
                case 3264:
                case 3269:
                case 3416:
                    break; // Go to next file
                case 3025:
                case 3902:
                    throw new BackupException( e );
                default:
                    if( !e.IsWarning() ){

                        throw;
                    }
                    break; // Go to next file
                }
			}
			catch( System.IO.IOException e ){
	
				// IO and access errors on one file are logged and swallowed. On every path that
				// reaches these handlers nBSNCount is still 1, so the file is flagged processed.
				string pMessage=string.Format("Unable to process file {0} during backup, skipping. ", pFileName);
                Profile.JobInfo.AddException( new MyAppException( 1011, pMessage, e ));
				// Go to the next file
			}
			catch( System.UnauthorizedAccessException e ){

				string pMessage;
				pMessage=string.Format("Unable to access file {0} during backup, skipping. ", pFileName);
                Profile.JobInfo.AddException( new MyAppException( 1010, pMessage, e ));
				// Go to the next file
			}
			catch( System.Exception e ){

                // Any other exception becomes code 1025 and is logged and rethrown; SaveItems2
                // rethrows MyAppException unchanged, so the backup ends.
                string pMessage=string.Format("Unable to process file {0} during backup, skipping. ", pFileName);
				MyAppException pError=new MyAppException( 1025, pMessage, e );
                Profile.JobInfo.AddException( pError );
                throw pError;
			}

			return nBSNCount;
		}

		protected string GetProfileTitle()
		{
			return Profile.Title;
		}

		protected string GetArchivePassword()
		{
			return UserManager.GetArchivePassword();
		}

        /// <summary>
        /// Refuses files under the local destination archive, the system temp folder, or the
        /// configured TmpDir when that is set, checked in that order. The first match adds one
        /// warning to the job log and returns false.
        /// </summary>
        protected bool IsFolderAllowed(string pFileName)
        {
            bool bOK=true;
            string pPath;

            pPath=CPath.GetPath(pFileName);

            if( DestinationArchive.IsLocal && CPath.IsSubdir( pPath, DestinationArchive.Archive ) ){

                string pMessage;
                pMessage=string.Format("Backup of destination archive folder {0} is not allowed, skipping.", pPath);
                Profile.JobInfo.AddException( new MyAppException( MyAppException.SetWarning(3125), pMessage ) );
                bOK=false;
            }
            else if( CPath.IsSubdir( pPath, System.IO.Path.GetTempPath() ) ){

                string pMessage;
                pMessage=string.Format("Backup of system temp folder {0} is not allowed, skipping.", pPath );
                Profile.JobInfo.AddException( new MyAppException( MyAppException.SetWarning(3123), pMessage ) );
                bOK=false;
            }
            else if( SizeFormatter.IsNotEmpty( Settings.CurrentSettings.SystemSettings.TmpDir ) 
                && CPath.IsSubdir( pPath, Settings.CurrentSettings.SystemSettings.TmpDir ) ){

                string pMessage;
                pMessage=string.Format("Backup of temp folder {0} is not allowed, skipping.", pPath );
                Profile.JobInfo.AddException( new MyAppException( MyAppException.SetWarning(3124), pMessage ) );
                bOK=false;
            }
            return bOK;
        }

		/// <summary>
		/// Copies each warning into the job log. An empty array adds nothing, and a null one throws
		/// a NullReferenceException on its Length.
		/// </summary>
		protected void ReportExceptions(MyAppException[] pWarningsArr)
		{
			int i;
			for( i=0; i<pWarningsArr.Length; i++ ){

				Profile.JobInfo.AddException(pWarningsArr[i]);
			}
		}

		/// <summary>
		/// Tells the host to prepare a save session; when no host link is active the call sends
		/// nothing.
		/// </summary>
		protected void StartArchiveSession()
		{
			if( IsHostConnected() ){

				// Tell subordinate to setup for backup/restore
				SendMessage.SetCommandOnly( CommandCode.BKM_SaveSessionInit );
				SendEndSession();
			}
		}

		/// <summary>
		/// Releases the save, then shuts the session down, and waits for the host's acknowledgement
		/// only on the shutdown message.
		/// </summary>
		protected void EndArchiveSession()
		{
			if( IsHostConnected() ){
				// Tell subordinate to shutdown session

				SendMessage.SetCommandOnly( CommandCode.BKM_Save_Release );
				SendEndSession();

				SendMessage.SetCommandOnly( CommandCode.BKM_SaveSessionShutdown );
                WaitForAck2( SendMessage );
			}
		}

		/// <summary>
		/// Sends one prepared stream and returns 0 on success, or 3111 when a requested resume
		/// fails its CRC check. It announces the file with BKM_FileSaveStart and, where the host
		/// supports it, reads the reply to pick the method and the resume offset. It then sends,
		/// clears the resume records and updates counters. The finally block closes the stream on
		/// every exit, so callers must reopen it before another attempt.
		/// </summary>
		protected int TransmitResumableFile(InProcessFile pXFerStream, BackupProfile pProfile, string pFileName, string pDestFileName, ResumeLevel nResumeLevel)
		{
			Msg_FileStatus pReqFileStatus, pMsg_FileStatus;
			FileAction nHostXferAlg;
            FileStream pTransmitStream=pXFerStream.FS;
			StringBuilder pBeginMsg;
			StringBuilder pDoneMsg;

			long nNativeSize;
			long nByteLength;
            long nBytesTransmitted;
            FileInfo pSrcFileInfo;
			FileAction nxferAlg;
			FileIoManager.CrcRecalcJob pCrcJob;
			QCrc qCrc;
			uint nHeaderCrc;
			HostFile pTransmitHostFile;
            string pTmpFileName;

			try{

                pTmpFileName=pTransmitStream.Name;
                nByteLength=pTransmitStream.Length;
                
                pSrcFileInfo=new FileInfo( pFileName );
                // nNativeSize is the source length, and nByteLength is the length of the prepared
                // transmit stream, which may differ from it.
                nNativeSize=pSrcFileInfo.Length;
                nBytesTransmitted=0;

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "CClientCmds::TransmitFile(): Entry, transmitting {0} ({1}). ResumeLvl:{2}", 
                    pFileName, pTmpFileName, nResumeLevel.ToString() );

				TransferStats.StartPeriod();

				ReportItemEvent( JobEventType.FileTransmitStart, pFileName, nByteLength );

				// Tell server application to create the file

				pReqFileStatus=new Msg_FileStatus();

                // compute relative destination path
                pReqFileStatus.pFileName=
                    MapDestinationPath( pDestFileName );

                // Action 0 leaves the host action open. Only a resume request sets bit 16384, and
                // the same bit in the host's reply is read as acceptance.
                pReqFileStatus.Action=0; // defer till after send completes
				if(nResumeLevel==ResumeLevel.RESLVL_ResumeRequest){
					pReqFileStatus.Action=16384; // resume send
                }
				pReqFileStatus.Options=(ushort)pProfile.DestSettings.Options;
				pReqFileStatus.ArchiveType=(ushort)pProfile.DestSettings.ArchiveTypeCode;
				pReqFileStatus.pArchiveName=pProfile.DestSettings.ArchiveFileName;
                pReqFileStatus.FileStatus=1;
				// The host receives both lengths: FileSize is the transmit stream length, and
				// UncompressedFileSize is the source length.
				pReqFileStatus.FileSize=(ulong)pTransmitStream.Length;
				pReqFileStatus.UncompressedFileSize=(ulong)pSrcFileInfo.Length;
				pReqFileStatus.FileAttributes=(uint)pSrcFileInfo.Attributes;

                System.DateTime tFileTimeUtc=FileIoManager.GetFileTimestamp( pSrcFileInfo, true );
				pReqFileStatus.pFileTimeStamp.DT=tFileTimeUtc;
				pReqFileStatus.VersioningMethod=(ushort)pProfile.Algorithm.VersioningMethodCode;
				pReqFileStatus.MaxVersions=(ushort)pProfile.Algorithm.MaxVersions;
				// The block size comes from internal settings, with 0 passed to
				// GetEffectiveSetting as its default.
				pReqFileStatus.BlockSize=(uint)Settings.GetEffectiveSetting( Settings.CurrentSettings.InternalSettings.Block_BlockSize, 0 );

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "CClientCmds::TransmitFile(): Cmd_FileSaveStart {0}", pReqFileStatus.Dump() );

				// send cmd structure
				SendMessage.SetCommandWithBody( CommandCode.BKM_FileSaveStart, "Msg_FileStatus", pReqFileStatus );
				SendEndSession();

				// get the reply
				pMsg_FileStatus=null;
				// Without host support for a backup algorithm no reply is read, the standard
				// method stays selected and pMsg_FileStatus stays null. nBytesTransmitted then
				// remains 0, so a resume offset is never applied.
				nxferAlg=FileAction.FA_BackupAlgStd;

				if( HostMsg.SupportsBackupAlg ){

					pMsg_FileStatus=ReceiveMessage.GetFileStatus();
                    bool bResumeAccepted=CMath.IntToBool( pMsg_FileStatus.Action & 16384 );

                    nHostXferAlg=pMsg_FileStatus.Action_BackupMethod;

                    // Unless CMath.IsBitSet reports 1u set in the profile's transmit method code,
                    // the host's chosen method replaces the standard default.
                    if( !CMath.IsBitSet( (uint)pProfile.Algorithm.TransmitMethodCode, 1u ) ){

                        // use the method chosen by the host
                        nxferAlg=nHostXferAlg;
                    }

					// Verify resume transmit method and file match                        
					if( nResumeLevel==ResumeLevel.RESLVL_ResumeRequest && bResumeAccepted ){

						TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "CClientCmds::TransmitFile(): resume ack, resume at {0}", 
						    pMsg_FileStatus.SeekOffset.ToString("N0") );

                        // Hosts that expect an explicit start acknowledgement receive one here.
                        // Their follow-up status replaces the first reply and supplies the CRC
                        // compared below.
                        if( HostMsg.SupportsFileSaveStartAck
                            && !ReceiveMessage.ResponseDone ){

							SendMessage.SetCommandOnly( CommandCode.BKM_FileSaveStartAck );
							pMsg_FileStatus=WaitForAck2( SendMessage ).GetFileStatus();
						}

                        bool bMismatch=false;

                        // The check depends on the transmit format. Encrypted files are compared
                        // by header CRC when the host supports it, and otherwise by a CRC over the
                        // first SeekOffset bytes. Native files are compared by recomputing the CRC
                        // of the stream prefix.
                        ArchiveTypes nTransmitType=(ArchiveTypes)ArchiveStatus.TransmitMethod;
						switch( nTransmitType ){

						case ArchiveTypes.Encrypted: {
                            // compare data
                            pTransmitHostFile=new HostFile( pTransmitStream.Name );

                            if( HostMsg.SupportsFileSaveUseHdrCrc ){

                                nHeaderCrc=pTransmitHostFile.CRC;
							    if( nHeaderCrc != pMsg_FileStatus.Crc ){
                                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                                        "CClientCmds::TransmitFile(): resume file mismatch. Client:{0} Host:{1}",
                                        QCrc.DumpCrc(nHeaderCrc), QCrc.DumpCrc(pMsg_FileStatus.Crc) );
							        bMismatch=true;
                                }
                            }
                            else {
							    // For example, if the host holds 1,048,576 bytes, SeekOffset is
							    // 1,048,576 and only that many bytes of the local temporary file
							    // enter the CRC.
							    qCrc=pTransmitHostFile.ComputeCrc((long)pMsg_FileStatus.SeekOffset);

							    if( qCrc.Crc!=pMsg_FileStatus.Crc ){
							    
                                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                                        "CClientCmds::TransmitFile(): resume file mismatch. Client:{0} Host:{1}",
                                        QCrc.DumpCrc(qCrc.Crc), QCrc.DumpCrc(pMsg_FileStatus.Crc) );
							        bMismatch=true;
							    }
                            }
							break;
                        }
						case ArchiveTypes.Native: {
                            // get file crc

							QProgressInfo pProgressInfo=new QProgressInfo(
								new QProgressInfo.QProgressCallback( ForwardProgress ) );

							pCrcJob=new FileIoManager.CrcRecalcJob(
								pTransmitStream, pXFerStream.Crc, 0L, 
								(long)pMsg_FileStatus.SeekOffset );

                            FileIoManager.RecalcCrcCore(pCrcJob, pProgressInfo);

                            // The recomputed prefix CRC is stored in the record. When the standard
                            // method follows, it continues this running CRC from the seek offset.
                            pXFerStream.Crc.Set( pCrcJob.m_pOutputCrc );
							if( pXFerStream.Crc.Crc
								!= pMsg_FileStatus.Crc ){
                                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                                        "CClientCmds::TransmitFile(): resume file mismatch. Client:{0} Host:{1}",
                                        pXFerStream.Crc.Dump(),QCrc.DumpCrc(pMsg_FileStatus.Crc) );
								bMismatch=true;
							}

							break;
                        }
						default: {
							throw new MyAppException( 3130, "Invalid Resume Transmit Method" );
                        }
						}

                        // On a mismatch the host is sent a Nak and 3111 is returned; SaveFile2
                        // then reopens the file and sends it in full.
                        if( bMismatch ){
		                    // files differ, cancel the resume
                            CancelSend2();
                            return 3111;
                        }

						// The send continues from the host's offset instead of from 0.
						nBytesTransmitted=(long)pMsg_FileStatus.SeekOffset;

						TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "CClientCmds::TransmitFile(): resuming {0} ({1}) at {2}.",
							pFileName, pTmpFileName, nBytesTransmitted.ToString("N0") );
					}
                }

                pBeginMsg=new StringBuilder(512);
                pBeginMsg.AppendFormat("ClientCmds::TransmitFile(): Begin transmitting file {0} ({1})",
                    pFileName, pTransmitStream.Name);
                pBeginMsg.AppendFormat(", Native Sz:{0} Transmit Sz:{1}",
					SizeFormatter.FormatSize(nNativeSize), SizeFormatter.FormatSize(nByteLength)); 
                pBeginMsg.AppendFormat(", Host Archive Type:{0}.", 
                    CHostSettings.GetArchiveTypeStr(ArchiveStatus.TheArchiveType) );
                pBeginMsg.AppendFormat(", Trans Type:{0}.", 
                    CHostSettings.GetArchiveTypeStr(ArchiveStatus.TheTransmitMethod) );
                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, pBeginMsg.ToString() );

                // The event carries the resume offset, so a resumed file starts its update report
                // at the bytes already sent.
                ReportItemEvent( JobEventType.FileUpdating, pReqFileStatus.pFileName, nBytesTransmitted );

                // Only the block method reads the host reply. That reply is never null here,
                // because nxferAlg changes from the standard default only inside the branch that
                // reads it.
                switch( nxferAlg ){
				
                case FileAction.FA_BackupAlgBlock: {

					TransmitFileBlocks( pTransmitStream, pReqFileStatus, pMsg_FileStatus );
					break;
				}
				case FileAction.FA_BackupAlgDirect: {
					TransmitFileDirect( pTransmitStream, nBytesTransmitted, pProfile, pReqFileStatus );
					break;
                }
				default: {
					TransmitFileStandard( pXFerStream, nBytesTransmitted, pProfile, pReqFileStatus );
					break;
				}
				}

				// The stream is closed before the bookkeeping. The finally block closes it again,
				// which FileStream.Close permits.
				pTransmitStream.Close();

				// clear resume state
				s_InProcessFiles.Delete2( new SessionToken( string.Empty, pProfile.ProfileGuid, 0 ) );

				// Delete2 above is keyed by the profile token alone, not the file name. The empty
				// LastFile value tells the next run that this file completed.
				SetResumeFile( string.Empty );

				UpdatedCount++;
				// nNativeSize is the native source size, not the transmitted size nByteLength. It is what
				// BytesTransferred and the FileUpdated event report.
				BytesTransferred+=nNativeSize;

                ReportItemEvent( JobEventType.FileUpdated, pFileName, nNativeSize );

                // A failure while formatting statistics is only logged, so it cannot fail a file
                // that has already been sent.
                try {
                    pDoneMsg=new StringBuilder(256);
                    pDoneMsg.Append(string.Format("ClientCmds::SaveFile(): Completed saving file {0}", pFileName));
                    pDoneMsg.Append(string.Format(", NativeSz:{0} TransmitSz:{1}", SizeFormatter.FormatSize(nNativeSize), SizeFormatter.FormatSize(nByteLength)));
                    pDoneMsg.Append(string.Format(", {0}", TransferStats.Describe()));
                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, pDoneMsg.ToString() );
                }
                catch( System.Exception e ){

                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Warning, "ClientCmds::SaveFile(): stats exception. {0}",
                        MyAppException.DumpException(e, TraceLog.ClientCmdsSwitch) );
                }
            }
			catch( ArchiveException ){

				throw;
            }
			catch( MyAppException ){

				throw;
			}
			catch( System.Exception e ){

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Warning, "ClientCmds::TransmitFile(): Exception. {0}", 
                    MyAppException.DumpException(e, TraceLog.ClientCmdsSwitch) );
				// Other exceptions are logged and wrapped as 3100, so SaveFile2 handles them as a
				// MyAppException.
				throw new MyAppException( 3100, "CClientCmds::TransmitFile()", e );
			}
			finally {

				// this is here in the event of an exception
				pTransmitStream.Close();
			}

            return 0;
        }

		/// <summary>
		/// Hands the stream to the message handler, reports the full transmit size as updated and
		/// completes the send. Errors whose codes pass CMath.InRange(10211, 10212) are turned into
		/// warnings, so SaveFile2 logs them and moves to the next file.
		/// </summary>
		protected void TransmitFileDirect( FileStream pSS, long nSeekOffset, BackupProfile pProfile, Msg_FileStatus pReqFileStatus )
		{
            try {
				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose,
                    "CClientCmds::TransmitFileDirectMethod(): Entry, transmitting {0}.", pSS.Name );

				// Transmit the file
				MsgHandler.AttachStream2( pSS );

                ReportItemEvent( JobEventType.FileUpdating, pReqFileStatus.pFileName, (long)pReqFileStatus.FileSize );

				// signal end of file transmission to host
				CompleteFileSend( pReqFileStatus );
			}
			catch( ArchiveException ){

				throw;
			}
			catch( MyAppException e ){

                if( CMath.InRange(e.ErrorCode, 10211, 10212) ){

                    e.Warning=true;
                }
				throw;
			}
			catch( System.Exception e ){

				throw new MyAppException( 3131,
					"CClientCmds::TransmitFileDirectMethod()", e );
			}
		}

		/// <summary>
		/// Streams the file from nSeekOffset in bursts. Each block read goes to SendFileBursts and
		/// into the running CRC held by the in-process record, and the final CRC travels with the
		/// completion message.
		/// </summary>
		protected void TransmitFileStandard( InProcessFile pXFerStream, long nSeekOffset, BackupProfile pProfile, Msg_FileStatus pReqFileStatus )
		{
            try {
                int nRead;
                int nBurstLength;
                QCrc pCrc;
                FileStream pSS=pXFerStream.FS;

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose,
                    "CClientCmds::TransmitFileStdMethod(): Entry, transmitting {0}", pSS.Name );

                pSS.Seek( nSeekOffset, SeekOrigin.Begin );

                nBurstLength=Settings.CurrentSettings.InternalSettings.BurstLength;
                // A setting of zero or below falls back to the channel's largest burst, and ten
                // times that for a local archive. For example, a largest burst of 65536 bytes
                // gives 655360 for a local backup.
                if( nBurstLength<=0 ){

                    nBurstLength=GetMaxBurstSize();
                    if( !pProfile.IsEffectiveRemoteBackup ){
                        nBurstLength*=10;
                    }
                }
                ReadBuffer.Length=nBurstLength;
                pCrc=pXFerStream.Crc;

                // Read returns 0 only at end of stream; a short read is sent as it is.
                while( (nRead=pSS.Read( ReadBuffer.Bfr, 0, nBurstLength ))>0 ){

                    SendFileBursts( ReadBuffer.Bfr, nRead, pReqFileStatus );
                    pCrc.UpdateCRC32( ReadBuffer.Bfr, 0, nRead );
                }

                pReqFileStatus.Crc=pCrc.Crc;
                CompleteFileSend( pReqFileStatus );
			}
			catch( ArchiveException ){

				throw;
			}
			catch( MyAppException e ){

                int nErr=e.ErrorCode;
                // Exactly codes 10211, 10212 and 10216 become warnings, so the file is skipped
                // instead of ending the backup.
                if( nErr>=10211 && (nErr<=10212 || nErr==10216) ){

                    e.Warning=true;
                }
				throw;
			}
			catch( System.Exception e ){

				throw new MyAppException( 3102,
					"CClientCmds::TransmitFileStdMethod()", e );
			}
		}

		/// <summary>
		/// Sends a file by block matching. The host describes its copy in blocks, BlockSearch
		/// matches them against the local stream on its own thread, and this loop turns the results
		/// into hit messages for matched runs and data bursts for unmatched bytes. Pending miss
		/// data is flushed before a hit is queued and a pending hit run before a miss, keeping the
		/// output in file order.
		/// </summary>
		protected void TransmitFileBlocks(FileStream pSS, Msg_FileStatus pReqFileStatus, Msg_FileStatus pMsgFileStatus)
		{
            try {
                // init stream
				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose,
                    "CClientCmds::TransmitFileBlockMethod(): Entry, transmitting {0}", pSS.Name );
                bool bCompressedArchive;

                // Any transmit format other than native tells the search that the stream is
                // compressed.
                bCompressedArchive=(ArchiveStatus.TheTransmitMethod
					!= ArchiveTypes.Native ? true : false );

                QBlockMatchInfo pHitBlock;
				QBfr pMissBuffer;
                int nBlockInfoArrCnt, nChunk;
				QBlockMatchInfo pNextReq;
				byte flagMissData;
				int nBlockRequestCount;
                CountdownTimer pBurstTimer;

                // Init search machine
                nBlockInfoArrCnt=QBlockInfoArr.GetMaxSerializeItems( GetPayloadSize() );
                nChunk=GetMaxBurstSize();
                nBlockRequestCount=GetBurstPayloadCount()*nBlockInfoArrCnt;
                nBlockRequestCount=System.Math.Max( nBlockRequestCount, HostBlockManager.DfltBlockRequestCnt );

                BlockSearch=new BlockSearchJob(
                    pSS, 
					(long)pMsgFileStatus.SeekOffset,
                    (long)pMsgFileStatus.FileSize,
					(int)pMsgFileStatus.BlockSize, nBlockRequestCount, bCompressedArchive,
					nChunk );

				// The first batch of host block infos is requested before the search is started.
				RequestHostBlocks( nBlockRequestCount );
				BlockSearch.StartJob2(); // start search

                pHitBlock=null;

                // The 5 second timer caps how long a run of contiguous hits is held before it is
                // sent.
                pBurstTimer=new CountdownTimer( (double)CountdownTimer.SecondsToMsec(5) );
                // Miss data is gathered into a buffer the size of one maximum burst.
                pMissBuffer=new QBfr( nChunk, false );

                // The wait times out every 20 ms, so an abort or a halted search is noticed even
                // when no match arrives.
                while( !AbortReq && !BlockSearch.Halted ){

                    BlockSearch.MatchAvailable.WaitOne( 20, false );

                    if( BlockSearch.MatchQueue.Count>0 ){ // there are blocks to send

                        pNextReq=(QBlockMatchInfo)BlockSearch.MatchQueue.Dequeue();

                        if( pNextReq==null ){
                            
                            throw new MyAppException( 3104, "CClientCmds::TransmitFileBlockMethod(): Internal error." );
                        }

                        if( pNextReq.m_Action==QBlockMatchInfo.BlockMatchAction.BMA_Hit ){

                            // Buffered miss data lies before this hit in the file, so it is sent
                            // first.
                            if( pMissBuffer.Count > 0 ){
                                // flush buffered miss data

                                SendFileBursts( pMissBuffer.Bfr, pMissBuffer.Count, pReqFileStatus );
                                pMissBuffer.Clear();
                            }

                        // accumulate hits and determine size of hit burst
                            if( pHitBlock==null ){

								// Contiguous hits merge into one message. With 4096-byte blocks, a
								// run at seek 0 with count 2 ends at 8192, so a hit at 8192
								// extends it to count 3, while a hit at 16384 flushes the run and
								// starts a new one.
								pHitBlock=pNextReq;
							}
                            else if( pNextReq.m_SeekIndex==
                                BlockSearch.BlockSize*pHitBlock.m_Count
                                +pHitBlock.m_SeekIndex ){

		                        // If burst timer expired, flush hit burst
                                if( pBurstTimer.Done ){

			                        // After 5 seconds the run is sent even though the next hit is
			                        // contiguous, and a new run starts from that hit.
			                        pBurstTimer.Restart();
		                            SendHitBlock2( pHitBlock, pReqFileStatus, (int)pMsgFileStatus.BlockSize );
                                    
			                        pHitBlock=pNextReq;
                                }
                                else {
	                            // extend burst
			                        pHitBlock.m_Count=pNextReq.m_Count+pHitBlock.m_Count;
                                }
                            }
                            else {
			                    // non continuous block, flush hit block burst
			                    pBurstTimer.Restart();
		                        SendHitBlock2( pHitBlock, pReqFileStatus, (int)pMsgFileStatus.BlockSize );
                                
                                pHitBlock=pNextReq;
                            }
						}
                        else if( pNextReq.m_Action==QBlockMatchInfo.BlockMatchAction.BMA_Miss ){

                            // accumulate up to miss buffer size, send in portions
							pBurstTimer.Restart();

                            // A pending hit run lies before this miss, so it is flushed before the
                            // miss bytes are buffered.
                            if( pHitBlock!=null ){

								SendHitBlock2( pHitBlock, pReqFileStatus, (int)pMsgFileStatus.BlockSize );
								pHitBlock=null;
                            }

							// Miss data that would overflow the buffer's remaining space flushes
							// the buffer first.
							if( pNextReq.m_Count > pMissBuffer.SpaceRemaining ){
								SendFileBursts( pMissBuffer.Bfr, pMissBuffer.Count, pReqFileStatus );
								pMissBuffer.Clear();
							}

							pMissBuffer.Append( pNextReq.m_pData, 0, pNextReq.m_Count );
						}
                        else if( pNextReq.m_Action==QBlockMatchInfo.BlockMatchAction.BMA_Done ){ // end of file data marker

							// flush remaining file data
                            flagMissData=(byte)((pMissBuffer.Count>0 && pHitBlock!=null)? 0: 1);
                            // Each hit flushes pending misses and each miss flushes a pending hit,
                            // so at end of data at most one of the two is pending.
                            System.Diagnostics.Debug.Assert( flagMissData==1,
                                "CClientCmds::TransmitFileBlockMethod(): eof with both hit & miss data.");
                            
							if( pMissBuffer.Count > 0 ){
								SendFileBursts( pMissBuffer.Bfr, pMissBuffer.Count, pReqFileStatus );
								pMissBuffer.Clear();
							}

							if( pHitBlock != null ){
								SendHitBlock2( pHitBlock, pReqFileStatus, (int)pMsgFileStatus.BlockSize );
								pHitBlock = null;
							}
							break; // exit while loop
                        }
					}
                    else if( BlockSearch.IsReady() ){ // did search end?

                        System.Diagnostics.Debug.Assert( false, 
                            "CClientCmds::TransmitFileBlockMethod(): search thread termination." );
                    }

					// Get new block requests when the input queue is drained
					if( BlockSearch.InQueueCount == 0 ){

						// The input queue is refilled from the host whenever the search has taken
						// every queued block info.
						RequestHostBlocks( nBlockRequestCount );
					}
                }

                // The job is closed before the abort check. After an abort the search is
                // cancelled, and ThrowIfAbortRequested ends the file without a completion message.
                BlockSearch.CloseJob2(); // stop search

                if( AbortReq){
                    BlockSearch.CancelJob2( false ); // abort blockmatch search
				}

                ThrowIfAbortRequested();

				// Add crc
				pReqFileStatus.Crc=BlockSearch.Crc;
                // The CRC sent is the one BlockSearch computed, not a running CRC kept in this
                // method.
                CompleteFileSend( pReqFileStatus );
            }
            catch( ArchiveException ){
				throw;
			}
			catch( MyAppException ){

				throw;
			}
			catch( System.Exception e ){

				throw new MyAppException( 3103,
					"CClientCmds::TransmitFileBlockMethod()", e );
			}
            finally{

                // Stops the search thread on every exit and clears the field shared with
                // RequestHostBlocks and ReceiveBlockInfos.
                if( BlockSearch!=null ){

                    BlockSearch.StopThread(false);
                    BlockSearch=null;
                }
            }
        } // end of TransmitFileBlockMethod

		/// <summary>
		/// Splits cnt bytes of pData into as many BKM_FileSaveBurst messages as SendBurst3 needs,
		/// each filled by SendFileBurst. A count of 0 sends nothing.
		/// </summary>
		protected void SendFileBursts( byte[] pData, int cnt, Msg_FileStatus pReqFileStatus )
		{
            Message2 pMsg;
            
            ClientMessageService.TransferBuffer pTransferBuffer=new ClientMessageService.TransferBuffer( pReqFileStatus.pFileName, pData, 0, cnt );
            ClientMessageService.BurstCallback pCallback=new ClientMessageService.BurstCallback( SendFileBurst );

			pMsg=new Message2( GetPayloadSize() );
            pMsg.SetCommandOnly( CommandCode.BKM_FileSaveBurst );

			while( pTransferBuffer.RemainingCount>0 ){
                SendBurst3( pMsg, pCallback, pTransferBuffer ); 
			}
        }

		/// <summary>
		/// Burst callback that fills one message with up to MaxPayloadSize bytes from the
		/// TransferBuffer and advances its index. It returns 20 for the message that drains the
		/// buffer and 0 before that. For example, 10000 bytes with a 4096-byte payload go out as
		/// 4096, 4096 and 1808, and only the third returns 20.
		/// </summary>
		protected int SendFileBurst(Message2 pMsg, object pVoid)
		{
		    int nSetSaveCmdNumber=0;

            try {
				// send as much data per file msg as possible
				int nBurstLength=System.Math.Min(pMsg.MaxPayloadSize,((ClientMessageService.TransferBuffer)pVoid).RemainingCount);
				pMsg.SetPayload( ((ClientMessageService.TransferBuffer)pVoid).Bfr, ((ClientMessageService.TransferBuffer)pVoid).Index, nBurstLength );
				((ClientMessageService.TransferBuffer)pVoid).Index+=nBurstLength;

				if(((ClientMessageService.TransferBuffer)pVoid).RemainingCount<=0){
				    nSetSaveCmdNumber=20; 
				}

				TransferStats.RecordBytes( nBurstLength<<3 ); // bits
                ReportItemEvent( JobEventType.FileUpdating, ((ClientMessageService.TransferBuffer)pVoid).Name, nBurstLength );

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                    "CClientCmds::SendFileBurstHandler(): Msg:{0}", pMsg.GetPayloadText() );
            }
			catch( System.Exception e ){

				throw new MyAppException( 3134,
					"CClientCmds::SendFileBurstHandler()", e );
			}
            return nSetSaveCmdNumber;
		}

		/// <summary>
		/// No file data is sent, only the run's description, yet statistics and progress count the
		/// whole run. For example, 3 blocks of 4096 bytes record 12288 bytes, which is 98304 bits.
		/// </summary>
		protected void SendHitBlock2( QBlockMatchInfo pBlock, Msg_FileStatus pReqFileStatus, int nBlockSize )
		{
            try {
				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                    "CClientCmds::SendHitBlock(): {0} {1}", pBlock.Dump(), TransferStats.Describe() );

				SendMessage.SetCommandWithBody( CommandCode.BKM_FileSaveHit, "QBlockMatchInfo", pBlock );
				SendEndSession();
				int nLen=pBlock.m_Count*nBlockSize;
				TransferStats.RecordBytes( pBlock.m_Count*nBlockSize<<3 ); // bits
                ReportItemEvent( JobEventType.FileUpdating, pReqFileStatus.pFileName, nLen );
			}
            catch( MyAppException ){

                throw;
            }
			catch( System.Exception e ){

				throw new MyAppException( 3106,
					"CClientCmds::SendHitBlock()", e );
			}
		}

		/// <summary>
		/// Takes one pending request from the search and asks the host for its block infos in
		/// commands of at most nMaxRequestCount blocks, each answered by bursts that
		/// ReceiveBlockInfos handles. For example, 250 blocks with a limit of 100 go out as 100,
		/// 100 and 50, with the seek index advancing by 100 × BlockSize each time. With no pending
		/// request it does nothing.
		/// </summary>
		protected void RequestHostBlocks( int nMaxRequestCount )
		{
            QBlockMatchInfo pBlockRequest;
            
            try {

                pBlockRequest=BlockSearch.DequeueMatch();

                if( pBlockRequest!=null ){

                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                        "CClientCmds::GetHostBlocks(): Issue request {0}", pBlockRequest.Dump() );

                    // send commands to host
                    int nRemaining=pBlockRequest.m_Count;
                    long nSeekIndex=pBlockRequest.m_SeekIndex;
			        // A copy is edited for each command, so the dequeued request keeps its
			        // original values for the exit trace.
			        QBlockMatchInfo pBurstRequest=new QBlockMatchInfo( pBlockRequest );

			        // Send request as a series of maximal commands
                    while( nRemaining>0 ){

				        pBurstRequest.m_SeekIndex=nSeekIndex;
				        pBurstRequest.m_Count=System.Math.Min( nRemaining, nMaxRequestCount );

				        TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, 
                            "CClientCmds::GetHostBlocks(): Burst {0}", pBurstRequest.Dump() );

				        SendMessage.SetCommandWithBody( CommandCode.BKM_FileSaveHitReq, "QBlockMatchInfo", pBurstRequest );
				        ClientMessageService.BurstCallback pCB=new ClientMessageService.BurstCallback( ReceiveBlockInfos );
				        GetBurst3( SendMessage, pCB );
				        nSeekIndex+=BlockSearch.BlockSize*pBurstRequest.m_Count;
				        nRemaining-=pBurstRequest.m_Count;
			        }
                    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                        "CClientCmds::GetHostBlocks(): Exit {0}", pBlockRequest.Dump() );
                }
            }
            catch( MyAppException ){

                throw;
            }
			catch( System.Exception e ){

				throw new MyAppException( 3107,
					"CClientCmds::GetHostBlocks()", e );
			}
        }

		/// <summary>
		/// Decodes each received burst into block infos and enqueues them to the search in order.
		/// Returning 0 lets the burst continue.
		/// </summary>
		protected int ReceiveBlockInfos(Message2 pMsg, object pVoid)
		{
            QBlockInfoArr pBlockInfos=new QBlockInfoArr( pMsg.GetPayload() );

			if( pBlockInfos==null ){

				throw new MyAppException( 3108,
					"CClientCmds::GetHostBlockHandler(): Did not receive expected block info from host." );
			}

			int nBlockInfoCount=pBlockInfos.BlockInfoArr.Length;

			TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, 
                "CClientCmds::GetHostBlockHandler(): Received {0} block infos", nBlockInfoCount.ToString() );

			// pass block infos to block matcher

			int i;
			for( i=0; i<pBlockInfos.BlockInfoArr.Length; i++ ){	

				BlockSearch.EnqueueBlock( pBlockInfos.BlockInfoArr[i] );
			}
            
            return 0;
		}

		/// <summary>
		/// Sends the final status, including the CRC set by the caller, then requests the
		/// completion acknowledgement and waits for it before returning.
		/// </summary>
		protected void CompleteFileSend( Msg_FileStatus pReqFileStatus )
		{
            try {

				SendMessage.SetCommandWithBody( CommandCode.BKM_FileSaveComplete, "Msg_FileStatus", pReqFileStatus );

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                    "CClientCmds::FileSendComplete(): {0}", pReqFileStatus.Dump() );
				SendEndSession();

                SendMessage.SetCommandOnly( CommandCode.BKM_FileSaveCompleteAck );
                WaitForAck2( SendMessage );
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Exception e ){

				throw new MyAppException( 3109,
					"CClientCmds::FileSendComplete()", e );
			}
        }

		/// <summary>
		/// Rejects the pending save start after a failed resume check; no acknowledgement is
		/// awaited.
		/// </summary>
		protected void CancelSend2()
		{
            try {

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, 
                    "CClientCmds::CancelSend()" );
				SendMessage.SetCommandOnly( CommandCode.BKM_FileSaveStartNak );

				SendEndSession();
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Exception e ){

				throw new MyAppException( 3110,
					"CClientCmds::CancelSend()", e );
			}
        }


	/////////////////////////////////////////////////////////////////////////
	// Methods - View
	/////////////////////////////////////////////////////////////////////////
		public void GetArchiveContents2( bool bIncludeSubfolders, VersioningMethods nVersioningMethod )
        {
            // Asks the host to open the archive for viewing, then receives one status message per
            // entry and builds ArchiveTree from them. The meter is started twice, the second time
            // with the entry count the host reports. An empty tree raises 3015, and EndOperation
            // runs in finally.
            try {
                string pProgressText;
                Message2 pMsg;
                pProgressText="Accessing archive...";

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::GetArchiveContents()." );

                StartOperation2(0);
                Profile.JobInfo.ProgressStr=pProgressText;

                System.Diagnostics.Debug.Assert( SessionActive,
                    "CClientCmds::GetArchiveContents(): Session not active." );

                // Don't log the job event to the history file since this is just a view operation

                ArchiveTree=new CArchive();

                Msg_ArchiveStatus pMsg_ArchiveStatus;
                pMsg_ArchiveStatus=new Msg_ArchiveStatus();
                pMsg_ArchiveStatus.pArchiveName=Profile.DestSettings.ArchiveFileName;
                pMsg_ArchiveStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
                pMsg=new Message2();

                pMsg.SetCommandWithBody( CommandCode.BKM_ViewOpen, "Msg_ArchiveStatus", pMsg_ArchiveStatus );
                // The reply's ArchiveFileCount sizes the second run of the meter.
                pMsg_ArchiveStatus=SendAndReceive( pMsg ).GetArchiveStatus();

                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info,
                    "ClientCmds::GetArchiveContents(): {0}", pMsg_ArchiveStatus.Dump() );

                StartOperation2( (long)pMsg_ArchiveStatus.ArchiveFileCount );
                ReportItemEvent( JobEventType.FileStarted, string.Empty, 0L );

                Profile.JobInfo.ProgressStr=pProgressText;
                int nFolderRecordLimit=500;
                BurstStats=new ThroughputTimer( "ips"); // view

                Msg_FileStatus pReqFileStatus=new Msg_FileStatus();
                pReqFileStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
                pReqFileStatus.pArchiveName=Profile.DestSettings.ArchiveFileName;
                pReqFileStatus.pFileName="Default"; // dummy meta data archive parameter
                pReqFileStatus.Action=(ushort)nFolderRecordLimit; // max records
                pReqFileStatus.Options=bIncludeSubfolders? (ushort)16: (ushort)0; // include sub folders
                pReqFileStatus.VersioningMethod=(ushort)nVersioningMethod;
                pReqFileStatus.MaxVersions=(ushort)Profile.Algorithm.MaxVersions;
                pMsg.SetCommandWithBody( CommandCode.BKM_ViewArchive, "Msg_FileStatus", pReqFileStatus );

                ClientMessageService.BurstCallback pCallback=new ClientMessageService.BurstCallback( ReceiveArchiveBurst );
                // ReceiveBursts requests again after warnings, so a partly received listing can
                // still reach the empty-tree check.
                ReceiveBursts( pMsg, pCallback );

                // ArchiveTree is filled in from host

                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::GetArchiveContents() {0}.", BurstStats.Describe() );

				// A listing that adds no node under the root is reported as an archive that does
				// not exist.
				if( ArchiveTree.RootNode.Nodes.Count==0 ){

					throw new MyAppException( 
                        3015, "Archive not found." );
				}
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Threading.ThreadAbortException ){

            }
            catch( System.Exception e ){

                // A ThreadAbortException is caught above without wrapping. The runtime raises it
                // again at the end of that catch, and the finally block still runs EndOperation.
                throw new MyAppException( 3164, 
                    "CClientCmds::GetArchiveContents()", e );
            }
			finally {

				EndOperation();
			}
        }

        /// <summary>
        /// Calls GetBurst2 until it completes. A warning-level MyAppException is logged and the
        /// burst is requested again, while an ArchiveException or a non-warning MyAppException is
        /// logged and ends the loop without being rethrown. Other exceptions reach the caller.
        /// </summary>
        protected void ReceiveBursts(Message2 pMsg, ClientMessageService.BurstCallback pCallback)
        {
            bool bOK=false;
            
            do {

                try {
                    GetBurst2( pMsg, pCallback, true );

                    bOK=true;
                }
                catch( ArchiveException e ){

                    Profile.JobInfo.AddException( e );
                    break;
                }
				catch( MyAppException e ){

					Profile.JobInfo.AddException(e);
                    if( !e.IsWarning() ){

                        break;
                    }
				}
            } while( !bOK );
        }

		/// <summary>
		/// Turns one host status message into a FileHeader node in ArchiveTree. Directories are
		/// added but do not advance the processed count. Returns 1 once an abort is requested, and
		/// 0 otherwise.
		/// </summary>
		protected int ReceiveArchiveBurst( Message2 pMsg, object pVoid )
		{
            Msg_FileStatus pMsg_FileStatus=null;
            try {

                pMsg_FileStatus=pMsg.GetFileStatus();
                TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientCmds::ViewArchiveBurstHandler() {0}.", pMsg_FileStatus.pFileName );

                FileHeader pFileHeader=new FileHeader();

                pFileHeader.pFileName=pMsg_FileStatus.pFileName;
                pFileHeader.Attributes=pMsg_FileStatus.FileAttributes;
                pFileHeader.FileSize=pMsg_FileStatus.FileSize;
                System.DateTime tFileTimeUtc=pMsg_FileStatus.FileTimeUtc;
                pFileHeader.FileTimeUtc.DT=tFileTimeUtc;
                pFileHeader.m_pFileVersionInfo=pMsg_FileStatus.FileVersionItems;
                ArchiveTree.AddNode( pFileHeader );

                // log event if file hdr
                if( (pMsg_FileStatus.FileAttributes & (uint)System.IO.FileAttributes.Directory)==0 ){
                    ReportItemEvent( JobEventType.FileFinished, pFileHeader.pFileName, 
                        (long)pFileHeader.FileSize );
                }
				BurstStats.RecordBytes( 1 ); // additional file
            }
            catch( System.Exception e ){

                throw new MyAppException( 3165,
                    string.Format("Burst failed on {0}.", pMsg_FileStatus!=null? pMsg_FileStatus.pFileName: string.Empty), e );
            }
            
            return AbortReq? 1: // abort op
                0;
        }

	/////////////////////////////////////////////////////////////////////////
	// Methods - Purge
	/////////////////////////////////////////////////////////////////////////
		public FileStsItem PurgeArchive3()
		{
			// Deletes old versions of the files that BuildOrphanedArchiveItemsTree selects from a
			// fresh listing. It reads the archive with subfolders and versions, builds the purge
			// tree against the backup file list and visits every node with PurgeTreeNode, passing
			// the age cutoff and stats in a PurgeContext. Returns the stats, or null when the host
			// lacks purge support; EndOperation runs in finally in both cases.
			FileStsItem pPurgeStats=null;
            try {
                
				if( !HostMsg.SupportsPurge ){
					return null;
				}

                // Initialize job event log
                Profile.JobInfo.LogOpEvent( JobEventType.PurgeOpStart, 
                    Profile.Title, Profile.DestSettings.ArchiveFullName );

                // #1 Access archive

                GetArchiveContents2( true, VersioningMethods.VMT_On );

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::PurgeArchive(): Begin purge." );

				// Init progress meter
				StartOperation2(0);

				// Identify purge items first
				Profile.JobInfo.ProgressStr="Identifying purge items...";

				// get tree subset to be deleted
				CArchive pOrphanTree=ArchiveTree.BuildOrphanedArchiveItemsTree(Profile.GetBFL());

				// The meter is sized by the number of files in the purge tree, and PurgeTreeNode
				// reports one Purge_FileProcessed per file.
				StartOperation2( pOrphanTree.FileStats.Count );

                Profile.JobInfo.ProgressStr="Purging archive...";

                string pSummary;
                PurgeContext pContext;

				CArchive.TraverseTreeCallbackDelegate cb
					=new CArchive.TraverseTreeCallbackDelegate(
						PurgeTreeNode );

				pPurgeStats=new FileStsItem();

				// For example, a MaxAgeSec of 2592000 is 30 days, so versions stamped more than 30
				// days before the current UTC time become candidates.
				TimeSpan purgeAge=TimeSpan.FromSeconds( (double)Profile.DestSettings.PurgeSettings.MaxAgeSec );
				System.DateTime tMaxAgeUtc=System.DateTime.UtcNow.Subtract( purgeAge );
				pContext=new PurgeContext( tMaxAgeUtc, pPurgeStats );
				
				// traverse node tree
				CArchive.TraverseTree( pOrphanTree.RootNode, cb, pContext );

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::PurgeArchive(): Stats:{0}.", pPurgeStats.Dump() );

				long nCount;
				nCount=pPurgeStats.Count;
                pSummary = string.Format("Purged {0} files ({1})", 
					nCount.ToString("N0"), SizeFormatter.FormatSize(pPurgeStats.Size) );
										
                // Add job event log item
                Profile.JobInfo.LogOpEvent( JobEventType.PurgeOpFinish, 
                    Profile.Title, Profile.DestSettings.ArchiveFullName, pSummary );
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Threading.ThreadAbortException ){

            }
            catch( System.Exception e ){

                throw new MyAppException( 3140, 
                    "CClientCmds::PurgeArchive()", e );
            }
            finally {

                EndOperation();
            }
            return pPurgeStats;
        }

        /// <summary>
        /// Handles one node of the purge tree and skips directories. For a file it finds the index
        /// j of the first version older than the cutoff, optionally asks the user, and asks the
        /// host to delete with Versions set to j. For example, versions 10, 20, 40 and 50 days old
        /// with a 30-day cutoff stop at j = 2. When no version is old enough, nothing is sent.
        /// Returning TTR_Halt stops the traversal.
        /// </summary>
        protected CArchive.TreeTraverseResult PurgeTreeNode(System.Windows.Forms.TreeNode pNode, object pParams)
        {
            CArchive.TreeTraverseResult nResult
                =CArchive.TreeTraverseResult.TTR_Continue;
            long nPurgedSize=0;

			PurgeContext pContext=(PurgeContext)pParams;

            FileHeader pFileHeader;
			pFileHeader=CArchive.GetFileHeader(pNode);

			Profile.GetBFL();

			if( !pFileHeader.IsDir ){

                int j;

				// find the first version older than the max age
				for( j=0; j<pFileHeader.Versions; j++ ){
				
					if( pFileHeader.GetFileTimeUtc(j)<pContext.m_MaxAgeDtUtc ){
						break;
					}
				}

				if( j<pFileHeader.Versions ){

					bool bPurge=true;

					// Cancel halts the whole traversal, Yes purges this file, and 128 purges it
					// and turns ConfirmPurge off in the profile settings. Any other result skips
					// only this file.
					if( Profile.DestSettings.PurgeSettings.ConfirmPurge ){

						string pPrompt;
                        pPrompt=string.Format("{0} file {1} from {2}?",
                            "Purge", pFileHeader.pFileName, "Archive".ToLower());

						QProperties pDialogProps;
						pDialogProps=new QProperties();
                        pDialogProps.AddInt( "DialogMode", 2 );
                        pDialogProps.Add( "DialogTitle", string.Format("{0} File", "Purge") );
                        pDialogProps.Add( "Label1", pPrompt );

                        AlbeTec.MsgDlg pDialog;

						pDialog=new AlbeTec.MsgDlg( pDialogProps );
                        pDialog.ShowDialog();

                        switch( (int)pDialog.Result ) {

						case (int)DialogResult.Cancel: {
							nResult=CArchive.TreeTraverseResult.TTR_Halt;
							bPurge=false;
							break;
						}
						case (int)DialogResult.Yes: {
							break;
						}
						case 128: { // yes to all
							Profile.DestSettings.PurgeSettings.ConfirmPurge=false;
                            break;
                        }
						default: {
							bPurge=false;
							break;
						}
						}
					}

					if( bPurge ){

						Msg_DeleteFile pReqRetire;
						pReqRetire=new Msg_DeleteFile();
	
						pReqRetire.ArchiveType=(short)Profile.DestSettings.ArchiveTypeCode;
						pReqRetire.pFileName=pFileHeader.pFileName;

						pReqRetire.Versions=j; // versions to purge

						Message2 pMsg;
						pMsg=new Message2();
						pMsg.SetCommandWithBody( CommandCode.BKM_ArchDelFile, "Msg_DeleteFile", pReqRetire );
						Msg_DeleteFile pReply;
						pReply=(Msg_DeleteFile)SendAndReceive( pMsg ).GetMessageBody("Msg_DeleteFile");

						// The host's reply gives the bytes deleted, which go into both the running
						// stats and the file event.
						nPurgedSize=pReply.pStats.Size;
                        pContext.m_pPurgeStats.Add( pReply.pStats );

						TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::TreeTraverseHandler_Purge(): purged {0}, Stats:{1}.",
                            pReqRetire.Dump(), pReply.pStats.Dump() );
                        Profile.JobInfo.LogFileEvent( JobEventType.Purge_FilePurged,
                            pReqRetire.pFileName, nPurgedSize );
					}
				}

				// Every non-directory file advances the purge progress, whether it was purged or
				// not. nPurgedSize stays 0 when nothing was deleted.
				ReportItemEvent( JobEventType.Purge_FileProcessed, 
					pFileHeader.pFileName, nPurgedSize );
            }

			return nResult;
		}
  
	#region Restore media

		/// <summary>
		/// Puts the selected file's data in a new temporary file and returns its path; the caller
		/// deletes it. For a local archive the handler's restore stream is copied on a worker
		/// thread, polled every 50 ms. A remote file is received as bursts through
		/// ReceiveFileBurst, and its length must then equal the size the host announced, or 9012 is
		/// raised.
		/// </summary>
		protected string ReceiveFileData( Msg_FileStatus pMsgFileStatus )
		{
			string pTmpFileName=string.Empty;
            try {
            // Create a receiving file
			    pTmpFileName=FileIoManager.GetTempFileName2( Settings.CurrentSettings.SystemSettings.TmpDir );

                if( Profile.DestSettings.IsLocalBackup ){

					// local restore
					string pRestoreFileName;
					pRestoreFileName=MsgHandler.GetRestoreStream2().Name;
					FileIoManager pFS;
					pFS=new FileIoManager();

					pFS.CopyFile( pRestoreFileName, pTmpFileName, null, false );
					while( !AbortReq && !pFS.WaitReady(
						MyAppException.SetWarning(3167)) ){ 

						System.Threading.Thread.Sleep( 50 );
                    }
					pFS.StopThread(false);

					if(AbortReq){

						ThrowIfAbortRequested();
                    }
                }
                else{

				    TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::RcvFileData(): Receiving to {0}. FileSts {1}.",
                        pTmpFileName, pMsgFileStatus.Dump() );

                    // GetTempFileName2 is relied on to have created the file, since the file is
                    // opened below with FileMode.Open.
                    if( !System.IO.File.Exists( pTmpFileName ) ){

					    System.Diagnostics.Debug.Assert( false,
                            "CClientCmds::RcvFileData()" );
					    throw new MyAppException( 9006,
						    string.Format("Error creating temporary file {0} for restore.", pTmpFileName ) );
				    }
				    // Opened for exclusive writing and kept in RestoreStream, the field
				    // ReceiveFileBurst writes through.
				    RestoreStream=System.IO.File.Open( pTmpFileName, System.IO.FileMode.Open,
					    System.IO.FileAccess.Write, System.IO.FileShare.None );

				    SendMessage.SetCommandOnly( CommandCode.BKM_GetFileData );

                    ClientMessageService.BurstCallback pCallback=new ClientMessageService.BurstCallback( ReceiveFileBurst );
                    GetBurst2( SendMessage, pCallback, true );

		                // close file, file is saved later via Restore
		            RestoreStream.Close();
                    RestoreStream=null;
                    ThrowIfAbortRequested();

		            System.IO.FileInfo pTmpFileInfo;
		            pTmpFileInfo=new System.IO.FileInfo( pTmpFileName);
		            // For example, an announced 1,000 bytes and a received 998 raise 9012.
		            if(pTmpFileInfo.Length!=(long)pMsgFileStatus.FileSize){
			            System.Diagnostics.Debug.Assert( false,
                            "CClientCmds::RcvFileData(): file size mismatch." );
                        long nReceivedSize=pTmpFileInfo.Length;
					    throw new MyAppException( 9012, 
						    string.Format("File size mismatch. Expected {0}, received {1}.", 
						    pMsgFileStatus.FileSize.ToString(), nReceivedSize.ToString() ) );
                    }
                }
            }
            catch( MyAppException ){

                throw;
            }
            catch( System.Exception e ){

                throw new MyAppException( 3168,
					string.Format("{0} of {1} failed.",
					"Restore", CurrentFileName), e );
            }
            return pTmpFileName;
       	}

		/// <summary>
		/// Restores one archive entry to its original path or to a path under m_pRestorePath. After
		/// the optional newer-only skip, it requests the selected version, receives it into a
		/// temporary file, and writes the target by moving it (native), decrypting it (encrypted)
		/// or extracting it (any other type). FileFinished is reported from finally, so the meter
		/// also advances for skipped and failed files.
		/// </summary>
		protected void RestoreFile(FileHeader pFileHeader, RestoreOptions pOptions )
		{
            string pTargetFolder;
            Msg_FileStatus pReqFileStatus;
			string pTmpFileName;
            StringBuilder pMessage;
            ZipArchiver pZipArchiver;
			long nLastFileSize=0;
			bool bTargetWritten=false;
			string pTargetFileName;

        // Pull file from archive/host
            pTmpFileName=null;
            pTargetFileName=null;
            try {
                CurrentFileName=pFileHeader.pFileName;

				TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::GetFile() {0}.", CurrentFileName );
				string pBaseFileName;
                pBaseFileName=System.IO.Path.GetFileName(CurrentFileName);

				// With a restore path, the entry's relative path from CPath.MakeAlbeTecPath is
				// placed under it; without one, the file goes back to its original location.
				if( pOptions.m_pRestorePath.Length > 0 ){

					string pRelativePath;
					pRelativePath=CPath.MakeAlbeTecPath(CurrentFileName, true, 
                        Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix);

					pTargetFolder=CPath.ConcatPath(pOptions.m_pRestorePath, pRelativePath, false);
					pTargetFileName=CPath.MakeFullPath(pTargetFolder, pBaseFileName );
                }
				else { // restore to original path
					pTargetFolder=CPath.GetPath(CurrentFileName);
					pTargetFileName=CurrentFileName;
				}
				System.Diagnostics.Debug.Assert( (pBaseFileName.Length > 0), 
					string.Format("CClientCmds::GetFile(): invalid restore file name {0}", pBaseFileName ));

				ReportItemEvent( JobEventType.FileStarted, CurrentFileName, 0L );

				// With RestoreNewerOnly, an existing target is skipped unless the archived version is newer.
				if( pOptions.m_RestoreNewerOnly
					&& FileIoManager.FileExists(pTargetFileName)
					&& FileIoManager.GetFileTimestamp(pTargetFileName, true)
						>=pFileHeader.GetFileTimeUtc((int)pFileHeader.m_SelectedVersionIndex) ){

					TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::GetFile() Skipping restore of {0}.", pTargetFileName );
				}
				else {
					// tell host file is requested
					pReqFileStatus=new Msg_FileStatus();

					pReqFileStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
					pReqFileStatus.pArchiveName=Profile.DestSettings.ArchiveFileName;
					pReqFileStatus.pFileName=CurrentFileName;
	                // Action carries the burst payload count in this request.
	                pReqFileStatus.Action=(ushort)GetBurstPayloadCount();
					pReqFileStatus.VersioningMethod=(ushort)Profile.Algorithm.VersioningMethodCode;
					pReqFileStatus.MaxVersions=(ushort)Profile.Algorithm.MaxVersions;
					pReqFileStatus.VersionIndex=(ushort)pFileHeader.m_SelectedVersionIndex;

					SendMessage.SetCommandWithBody( CommandCode.BKM_GetFile, "Msg_FileStatus", pReqFileStatus );
					SendEndSession();

					// Save Response
					pReqFileStatus=ReceiveMessage.GetFileStatus();
	                // Relay destinations deliver native data, so the type is forced before it
	                // selects the write path below.
	                if( Profile.DestSettings.Relay ){

	                    pReqFileStatus.ArchiveType=(ushort)ArchiveTypes.Native;
	                }

				// receive file over the wire
					pTmpFileName=ReceiveFileData(pReqFileStatus);

	                ArchiveTypes nArchiveType;
	                nArchiveType=(ArchiveTypes)pReqFileStatus.ArchiveType;
					TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientCmds::GetFile() Rcvd file {0}, restore to {1}. Archive Type={2}.",
	                    pTmpFileName, pTargetFileName, nArchiveType.ToString() );

					FileIoManager.CreateTargetFolder(pTargetFolder);

					// Only from this point can an unexpected failure delete the target, so a
					// failure during the request or download leaves any existing file in place.
					bTargetWritten=true;

	                if( pReqFileStatus.ArchiveType==(ushort)ArchiveTypes.Native ){
					// do not change the file times/attr until restore completes

						FileIoManager.MoveFile( pTmpFileName, pTargetFileName );
				        System.Diagnostics.Debug.Assert( System.IO.File.Exists(pTargetFileName),
							string.Format("CClientCmds::GetFile(): Failed to restore file {0}", 
	                        pTargetFileName ));
						if(System.IO.File.Exists(pTargetFileName)){

							System.DateTime tFileTimeUtc=pReqFileStatus.FileTimeUtc;

	                        System.IO.File.SetLastWriteTimeUtc( pTargetFileName, tFileTimeUtc );
	                        System.IO.File.SetAttributes( pTargetFileName, (System.IO.FileAttributes)pReqFileStatus.FileAttributes );
						}
	                }
	                else if( pReqFileStatus.ArchiveType==(ushort)ArchiveTypes.Encrypted ){

						ThreadedHostFile pAsyncReceiver;
						pAsyncReceiver=new ThreadedHostFile();

						pAsyncReceiver.QueueDecrypt( pTmpFileName, pTargetFileName,
	                        GetArchivePassword(), false );
						// Polls the decrypt thread every 50 ms. An abort stops the wait, and
						// ThrowIfAbortRequested then ends the file.
						while( !AbortReq && !pAsyncReceiver.IsReady() ){

							System.Threading.Thread.Sleep( 50 );
	                    }
						pAsyncReceiver.StopThread(false);
						ThrowIfAbortRequested();
						if(System.IO.File.Exists(pTargetFileName)){

							System.DateTime tFileTimeUtc=pReqFileStatus.FileTimeUtc;
	                        System.IO.File.SetLastWriteTimeUtc( pTargetFileName, tFileTimeUtc );
	                        System.IO.File.SetAttributes( pTargetFileName, (System.IO.FileAttributes)pReqFileStatus.FileAttributes );
	                    }
	                }
	                else {
	                // extract file

						pZipArchiver=new ZipArchiver( pTmpFileName );

						// Set password to be used when decrypting the download file
						if( Profile.DestSettings.IsLocalBackup ){

							// Local archives use the password only when they are encrypted; remote
							// downloads always set it.
							if( Profile.DestSettings.Encrypted ){ 

								pZipArchiver.Password=GetArchivePassword();
	                        }
						}
						else {

							pZipArchiver.Password=GetArchivePassword();
	                    }

						pZipArchiver.QueueExtract( pTargetFileName, CurrentFileName, true );
						pZipArchiver.WaitForJob(true);
						pZipArchiver.StopThread(false);
	                }
					UpdatedCount++;

					System.IO.FileInfo pTargetFileInfo;
					pTargetFileInfo=new System.IO.FileInfo(pTargetFileName);

					// The size comes from the written target, not from the host, and feeds
					// BytesTransferred and the FileFinished event.
					nLastFileSize=pTargetFileInfo.Length;
					BytesTransferred+=nLastFileSize;

					Profile.JobInfo.LogFileEvent( JobEventType.FileUpdated, pTargetFileName, pTargetFileInfo.Length );
					
					TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientCmds::GetFile() Restore of {0} complete.", pTargetFileName );
				}
            }
			catch( MyAppException e ){

				pMessage=new StringBuilder(128);
                pMessage.AppendFormat("Unable to process file {0} during {1}", pFileHeader.pFileName, 
					"Restore".ToLower() );
                if( e.IsWarning() ){

					pMessage.Append(", skipping");
                }

                pMessage.Append(".");

				e.Message =pMessage.ToString() + e.Message;

				Profile.JobInfo.AddException(e);

				int nErr;
				nErr=e.ErrorCode;

                // Warnings and codes 3354, 3359, 3366 and 3367 let the restore move to the next
                // file; any other code is rethrown after logging.
                if( !e.IsWarning()
                    && nErr!=3354
                    && nErr!=3359
                    && nErr!=3366
                    && nErr!=3367 ){

                    throw;
                }
				// else go to next file
			}
			catch( System.Exception e ){

                MyAppException pError=new MyAppException( 3161,
					"Restore", e );

				Profile.JobInfo.AddException(pError);
				if( bTargetWritten ){
					FileIoManager.ForceDeleteFile(pTargetFileName, false);
				}

				throw pError;
			}
			finally {

				// RestoreStream is closed here but not set to null; ReceiveFileData clears it only
				// on its normal path.
				if( RestoreStream != null ){
					RestoreStream.Close();
                }
				// free local work file
				if( pTmpFileName != null ){
					FileIoManager.DeleteFile2(pTmpFileName);
                }

			    ReportItemEvent( JobEventType.FileFinished, pFileHeader.pFileName, nLastFileSize );
			}
        }

        /// <summary>
        /// Writes each received payload to RestoreStream through ReadBuffer, after resizing the
        /// buffer to the payload. Returns 1 once an abort is requested, and 0 otherwise.
        /// </summary>
        protected int ReceiveFileBurst(Message2 pMsg, object pVoid)
        {
			try {
				System.Diagnostics.Debug.Assert( ( ReceiveMessage.SubCmd
                    ==SubCommand.BKM_GetFileSend ), "CClientCmds::GetFileBurstHandler()" );

				ReadBuffer.Length=pMsg.PayloadSize;
				int nRead=pMsg.ReadPayload( ReadBuffer.Bfr );

                if( nRead>0 ){
					RestoreStream.Write( ReadBuffer.Bfr, 0, nRead );
                }
            }
        	catch( System.IO.IOException e ){

	            throw new MyAppException( 3162,
					string.Format("{0} of {1} failed.",
					"Restore", CurrentFileName), e );
        	}
			catch( System.Exception e ){

				throw new MyAppException( 3163,
					string.Format("{0} of {1} failed.",
					"Restore", CurrentFileName), e );
			}

            return AbortReq? 1: 0;
        }
	#endregion
	#region Misc

        /// <summary>
        /// A null HostChannel raises 3166 here instead of a NullReferenceException at the caller.
        /// </summary>
        protected BackupMessageHandler MsgHandler
        {
            get
            {
                if( HostChannel==null ){

                    System.Diagnostics.Debug.Assert( false,
                        "CClientCmds::get_MsgHandler()" );
                    throw new MyAppException( 
                        3166, "Invalid Message Handler" );
                }

                return HostChannel;
            }
        }

        /////////////////////////////////////////////////////////////////////////
		// Methods - Misc
		/////////////////////////////////////////////////////////////////////////
        protected int ForwardProgress( QProgressInfo pPI )
        {

            // Progress callback for file preparation and CRC work that shows the callee's text. It
            // returns 1 to request a stop once an abort is pending.
            Profile.JobInfo.ProgressStr=pPI.ProgressStr;

            return AbortReq? 1: 0;
		}

		/// <summary>
		/// Returns false for refused folders and for files that do not exist. An exception while
		/// checking is raised as warning 3119 or 3120, so SaveFile2 logs it and moves to the next
		/// file.
		/// </summary>
		protected bool IsFileAccessible(string pFileName)
		{
			bool bok=true;

			if( !IsFolderAllowed( pFileName ) )
			{
				bok=false;
			}
			else
			{
				try
				{
					if( !System.IO.File.Exists(pFileName) ){

						bok=false;
					}
				}
				catch( System.IO.IOException e )
				{
	                throw new MyAppException( MyAppException.SetWarning(3119),
	                    "Unable to access file.", e );
				}
				catch( System.UnauthorizedAccessException e )
				{
	                throw new MyAppException( MyAppException.SetWarning(3120),
	                    "Unauthorized access.", e );
				}
				catch( System.Exception e )
				{
	                throw new MyAppException( MyAppException.SetWarning(3119),
	                    "Unable to access file.", e );
				}
			}
			return bok;
		}


		/// <summary>
		/// Column 2 of the current row, which is set only in rows 1 and 3.
		/// </summary>
		protected bool ModeResume
        {

            get
            {
                return CMath.IntToBool( StateTable[CurrentState, 2] );
            }
        }

		/// <summary>
		/// Column 3 of the current row. CheckFileStale reads it on each file, so it follows each
		/// state change between passes.
		/// </summary>
		protected CompareMethod ModeCompareMethod
		{

			get
			{
				return (CompareMethod)StateTable[CurrentState, 3];
			}
		}
	#endregion

		/////////////////////////////////////////////////////////////////////////
		// Methods - Finalizer
		/////////////////////////////////////////////////////////////////////////
        public void Dispose7()
        {
            // Only suppresses finalization; nothing is released here.
            GC.SuppressFinalize( this );
        }
	}	// End CClientCmds Class
}
