/*
 * Runs host-file jobs through the JobThread base: encrypting, decrypting, recomputing a CRC, and
 * syncing a folder tree. Each Queue method stores its arguments and a HostFileCommand in shared
 * fields and then calls RunJob; JobHandler reads those fields and dispatches on the command,
 * putting failures in Error and a CRC in Result. A streaming encrypt needs the order BeginEncrypt,
 * any number of EncryptNext, then EndEncrypt, because the last two reuse the Worker that
 * BeginEncrypt creates. SyncFolders copies or decrypts a tree and reports FileProgress to the
 * caller's handler, while PollCancel lets each HostFile check for a cancel.
 */
using System;

//----------------------------------------------------------------------------
namespace App.Messaging
{
	#region class ThreadedHostFile : JobThread
	class ThreadedHostFile : JobThread
	{
		public enum HostFileCommand
		{ HFC_None, HFC_Encrypt, HFC_Decrypt, HFC_RecalcCrc, HFC_Sync, HFC_BeginEncrypt,
									HFC_EncryptNext, HFC_EndEncrypt };
		/// <summary>
		/// The int returned by the handler is ignored by RaiseProgress and SyncFolders.
		/// </summary>
		public delegate int ProgressHandler( FileProgress pA );

		//----------------------------------------------------------------------------
		public class FileProgress
		{
			public int m_Status;
			/// <summary>
			/// Covers the whole tree, the files handled so far, and the files actually written in
			/// this run.
			/// </summary>
			public FileStsItem m_Total;
			public FileStsItem m_Processed;
			public FileStsItem m_Touched;

			public FileProgress()
			{
				// Stays -1 while running; SyncFolders sets 0 for a clean finish or 1 after any
				// error or cancel, which makes Done true.
				m_Status = -1;
				m_Total = new FileStsItem();
				m_Processed = new FileStsItem();
				m_Touched = new FileStsItem();
			}

			public bool Done
			{
				get { return m_Status >= 0; }
			}

			public void __dtor()
			{
				System.GC.SuppressFinalize(this);
			}
		}

		protected string SourceFile;
		protected string TargetFile;
		/// <summary>
		/// Holds the DupePath or DupeDir argument; SyncFolders decrypts when it has a value and
		/// copies otherwise.
		/// </summary>
		protected string Key;
		protected byte [] Data;
		protected long SeekOffset;
		protected HostFile.ProgressCallback Options;
		protected ProgressHandler ProgressCallback;
		/// <summary>
		/// Set from QueueEndEncrypt's bCancelRequest and passed on to EndEncrypt.
		/// </summary>
		protected bool IsFinal;
		public Object Result;			//Final Result of the API call
		protected HostFileCommand Command;
		/// <summary>
		/// Created by the Encrypt, Decrypt, RecalcCrc and BeginEncrypt commands and by each decrypt
		/// in SyncFolders; EncryptNext and EndEncrypt use whichever HostFile is stored here.
		/// </summary>
		protected HostFile Worker;

		//----------------------------------------------------------------------------
		public void QueueEncryptNext( byte [] TheData, bool bFinal )
		{
			Command = HostFileCommand.HFC_EncryptNext;
			// The array itself is stored, not a copy, so changes made to it before the job runs
			// are seen by EncryptNext2.
			Data = TheData;
			RunJob( 3369, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueEncrypt( string SrcPath, string DstPath, string DupePath, bool bFinal )
		{
			Command = HostFileCommand.HFC_Encrypt;
			SourceFile = SrcPath;
			TargetFile = DstPath;
			Key = DupePath;
			RunJob( 3363, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueBeginEncrypt( string SrcPath, string DstPath, string DupePath, bool bFinal )
		{
			Command = HostFileCommand.HFC_BeginEncrypt;
			SourceFile = SrcPath;
			TargetFile = DstPath;
			Key = DupePath;
			RunJob( 3368, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueEndEncrypt( bool bCancelRequest, bool bFinal )
		{
			Command = HostFileCommand.HFC_EndEncrypt;
			IsFinal = bCancelRequest;
			RunJob( 3368, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueDecrypt( string SrcPath, string DstPath, string DupePath, bool bFinal )
		{
			Command = HostFileCommand.HFC_Decrypt;
			SourceFile = SrcPath;
			TargetFile = DstPath;
			Key = DupePath;
			RunJob( 3363, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueRecalcCrc( string SrcPath, long nBytes, bool bFinal )
		{
			Command = HostFileCommand.HFC_RecalcCrc;
			SourceFile = SrcPath;
			SeekOffset = nBytes;
			RunJob( 3393, bFinal );
		}

		//----------------------------------------------------------------------------
		public void QueueSync( string SrcDir, string DstDir, string DupeDir, ProgressHandler theDelegate, bool bFinal )
		{
			Command = HostFileCommand.HFC_Sync;
			SourceFile = SrcDir;
			TargetFile = DstDir;
			Key = DupeDir;
			ProgressCallback = theDelegate;
			JobTimeoutMsec = 3600000;		//60 min. for Sync
			RunJob( 3393, bFinal );
		}

		//----------------------------------------------------------------------------
		protected override void JobHandler()
		{
			try
			{
				// Names the thread after its command, so the trace lines and the 3361 message
				// identify the job.
				Name = "QThreadedHostFile "+Command.ToString();
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose,
					string.Format( "QThreadedHostFile::JobHandler(): Start Job, Cmd={0}, {1}->{2}",
					Command.ToString(), SourceFile, TargetFile ) );
				// Only RecalcCrc sets Result, so every other command leaves it null.
				Result = null;		//initially
				switch ( Command )
				{
					case HostFileCommand.HFC_Encrypt:
						Worker = new HostFile( SourceFile, TargetFile, Key, Options );
						Worker.EncryptFile();
						break;

					case HostFileCommand.HFC_Decrypt:
						// The paths are swapped relative to encrypt, as SyncFolders also does, so
						// the plain-side file comes first in both directions.
						Worker = new HostFile( TargetFile, SourceFile, Key, Options );
						Worker.DecryptToFile();
						break;

					case HostFileCommand.HFC_RecalcCrc:
                        Worker = new HostFile(SourceFile, Options);
                        QCrc crc = Worker.ComputeCrc(SeekOffset);
						Result = crc;
						break;

					case HostFileCommand.HFC_Sync:
						SyncFolders( SourceFile, TargetFile );
						break;

					case HostFileCommand.HFC_BeginEncrypt:
						Worker = new HostFile( SourceFile, TargetFile, Key, Options );
						Worker.BeginEncrypt();
						break;
					case HostFileCommand.HFC_EncryptNext:
						// Needs a Worker from an earlier BeginEncrypt; with none, the null access
						// is caught below and reported as 3361.
						Worker.EncryptNext2( Data, 0, Data.Length );
						break;
					case HostFileCommand.HFC_EndEncrypt:
						Worker.EndEncrypt( IsFinal );
						break;

					default:
						throw new MyAppException( 3362, "QThreadedHostFile::JobHandler(): unknown command." );
				}
			}
			catch ( MyAppException e )
			{
				// Errors are reported through Error rather than thrown, so the caller has to check
				// it after the job.
				Error = e;
			}
			catch ( System.Threading.ThreadAbortException ) {}
			catch ( System.Exception e )
			{
				// Any other failure is wrapped with code 3361 and the thread name, so it still
				// arrives as a MyAppException.
				Error = new MyAppException( 3361, string.Format("QThreadedHostFile::JobHandler() {0}", Name), e );
			}
			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose, "QThreadedHostFile::JobHandler(): {0} Exit.", Name );
			return;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// The seeding copy: every file under SrcDir is copied to the same place under DstDir,
		/// or decrypted there when a Key is set. A file whose copy already has the source's time
		/// (and, without a key, its size) is counted as processed but not copied again. A file
		/// that fails is logged and skipped; the final report then has m_Status 1 instead of 0.
		/// </summary>
		protected void SyncFolders( string SrcDir, string DstDir )
		{
			// The same FileProgress instance is passed to every report, so a handler that keeps it
			// sees later counts change.
			FileProgress Stats = new FileProgress();
			// Counts start from 0 here; a new FileStsItem marks its size unknown.
			Stats.m_Total = new FileStsItem( 0, 0 );
			Stats.m_Processed = new FileStsItem( 0, 0 );
			Stats.m_Touched = new FileStsItem( 0, 0 );
			bool Decrypt = SizeFormatter.HasValue( Key );
			// Handed to each HostFile decrypt, so a long file can stop when CancelRequest is set.
			HostFile.ProgressCallback Poll = new HostFile.ProgressCallback( PollCancel );
			int ErrorCount = 0;
			// Becomes true only if the loop ends normally; the finally block uses it to choose the
			// status.
			bool Completed = false;

			try
			{
				if ( !FileIoManager.DirectoryExists( SrcDir ) )
					throw new MyAppException( 3394, string.Format( "QThreadedHostFile::SyncFolders(): Source folder {0} not found.", SrcDir ) );

				System.IO.DirectoryInfo SrcRoot = new System.IO.DirectoryInfo( SrcDir );
				System.IO.FileInfo[] Files = SrcRoot.GetFiles( "*", System.IO.SearchOption.AllDirectories );
				// A first pass sums the count and bytes, so even the first report carries totals.
				foreach ( System.IO.FileInfo SrcFile in Files )
				{
					Stats.m_Total.Count++;
					Stats.m_Total.Size += SrcFile.Length;
				}
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, string.Format( "QThreadedHostFile::SyncFolders(): {0}->{1} Decrypt:{2} {3}",
					SrcDir, DstDir, Decrypt.ToString(), Stats.m_Total.Dump() ) );
				// This report can already throw if a cancel is pending, before any file is
				// touched.
				RaiseProgress( Stats );

				// Separators are trimmed so the root length is the same with or without a trailing
				// one: for C:\seed\ it is the length of C:\seed, 7, and C:\seed\a\b.dat then
				// yields \a\b.dat.
				int RootLength = SrcRoot.FullName.TrimEnd( System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar ).Length;
				foreach ( System.IO.FileInfo SrcFile in Files )
				{
					// The leading separator has to go, since Path.Combine returns a rooted second
					// path unchanged and would drop DstDir.
					string RelativeName = SrcFile.FullName.Substring( RootLength ).TrimStart( System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar );
					string Target = System.IO.Path.Combine( DstDir, RelativeName );
					try
					{
						// A target is rewritten when it is missing, when its time differs by 2 s
						// or more, or, for plain copies only, when the sizes differ; a same-size
						// copy 1.5 s off is skipped.
						System.IO.FileInfo TargetInfo = new System.IO.FileInfo( Target );
						// Times are compared to 2 seconds, the precision of FAT drives a seed may be
						// carried on.
						if ( !TargetInfo.Exists || Math.Abs( ( TargetInfo.LastWriteTimeUtc - SrcFile.LastWriteTimeUtc ).TotalSeconds ) >= 2.0
							|| ( !Decrypt && TargetInfo.Length != SrcFile.Length ) )
						{
							FileIoManager.EnsureDirectory( Target );
							if ( Decrypt )
							{
								Worker = new HostFile( Target, SrcFile.FullName, Key, Poll );
								Worker.DecryptToFile();
							}
							else
							{
								FileIoManager.CopyFile( SrcFile.FullName, Target );
							}
							// Stamping the source's time on the copy makes the next run's time
							// test skip this file.
							FileIoManager.SetFileTimestamp( Target, SrcFile.LastWriteTimeUtc, true );
							// Touched counts only files written in this run; a skipped file counts
							// only as processed.
							Stats.m_Touched.Count++;
							Stats.m_Touched.Size += SrcFile.Length;
						}
					}
					catch ( System.Exception e )
					{
						// A canceled decrypt ends in a CRC error; it is reported as the cancel.
						if ( CancelRequest )
							throw new ArchiveException( MyAppException.SetWarning( 3390 ), "Operation Canceled." );
						// Other failures are counted and logged, and the loop goes on with the
						// next file.
						ErrorCount++;
						TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Error, "QThreadedHostFile::SyncFolders(): {0}->{1} failed. {2}",
							SrcFile.FullName, Target, MyAppException.DumpException( e, TraceLog.UtilSwitch ) );
					}
					// Processed includes skipped and failed files, so it reaches the total once
					// the loop finishes.
					Stats.m_Processed.Count++;
					Stats.m_Processed.Size += SrcFile.Length;
					// A pending cancel throws here, outside the per-file catch, and ends the run
					// through the finally block.
					RaiseProgress( Stats );
				}
				Completed = true;
			}
			finally
			{
				// The last report is made even after a cancel or an error, so the caller sees Done.
				Stats.m_Status = ( Completed && ErrorCount == 0 ) ? 0 : 1;
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, "QThreadedHostFile::SyncFolders(): Done, Status:{0} Errors:{1} Copied {2}",
					Stats.m_Status.ToString(), ErrorCount.ToString(), Stats.m_Touched.Dump() );
				// Calls the handler directly instead of through RaiseProgress, so a pending cancel
				// does not throw again from inside finally.
				if ( ProgressCallback != null )
					ProgressCallback( Stats );
			}
		}

		//----------------------------------------------------------------------------
		protected void RaiseProgress( FileProgress e )
		{
			// The timer is reset first, so it restarts even when this report ends in the cancel
			// exception, and the handler sees the stats before the cancel check.
			ResetJobTimer();
            if( ProgressCallback != null )
            {
                ProgressCallback( e );
            }

            //Throw Exception if user canceled
            if( CancelRequest )
				throw new ArchiveException( MyAppException.SetWarning( 3390 ), "Operation Canceled." );
			return;
        }

		//----------------------------------------------------------------------------
		protected int PollCancel( long Total, long Processed )
		{
			int Status;

			// Resets the timer as RaiseProgress does; Total and Processed are ignored, and the
			// result is 1 for cancel or 0 to continue.
			ResetJobTimer();

            if( CancelRequest )
				Status = 1;		//cancel
			else
				Status = 0;

			return Status;
		}

		//----------------------------------------------------------------------------
		public void ReleaseThreadedHostFile()
		{
			System.GC.SuppressFinalize(this);
		}
	}

	#endregion ThreadedHostFile
}

//****************************EndOfFile***************************************
