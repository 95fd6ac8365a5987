using System;
using System.IO;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// The search itself: the local file is matched block by block against the checksums of the
	/// host's copy, which arrive in Source as ClientCommands requests them. The result is a queue
	/// of misses (local bytes to send), hits (host blocks to reuse) and a done marker.
	/// </summary>
	internal partial class BlockSearchJob
	{
		/// <param name="pSourceStream">the local file to send</param>
		/// <param name="SeekOffset">where the transfer starts; the host has the bytes before it</param>
		/// <param name="HostFileSize">size of the host's copy</param>
		/// <param name="BlockSize">block size of the host's checksums</param>
		/// <param name="RequestBlockCount">host blocks asked for per request</param>
		/// <param name="bCompressedArchive">the data is compressed or encrypted by block</param>
		/// <param name="MaxChunkSize">largest miss sent in one piece</param>
		public BlockSearchJob( FileStream pSourceStream, long SeekOffset, long HostFileSize, int BlockSize, int RequestBlockCount, bool bCompressedArchive, int MaxChunkSize ) {
			this.Name = "QBlockSearch";
			this.BlockSizeBytes = BlockSize;
			this.ChunkSize = MaxChunkSize;
			this.ProcessedOffset = SeekOffset;
			this.MaxSearchRange = (long) BlockManager.DefaultRangeBytes;
			this.Searching = false;
			this.FileCrc = new QCrc();
			this.MatchQueue = System.Collections.Queue.Synchronized( new System.Collections.Queue() );
			this.MatchAvailable = new AutoResetEvent( false );
			// The search should keep up with the link, whose speed is set in bits per second.
			this.Options = new ThroughputTimer( (double) Settings.DataTransferSpeed / 8, "Bps" );
			this.BlockMgr = new BlockManager( pSourceStream, BlockSize, new BlockManager.WatchdogCallback( this.CheckWatchdog ) );
			// Compressed or encrypted data only lines up at block boundaries, so there the search
			// steps a block at a time; plain data is searched at every byte.
			if( !bCompressedArchive ) {
				this.BlockMgr.SearchOffsetIncr = 1;
			}
			// One block cached beyond the current one is enough for the search, and keeps the next
			// request going out while the current one is in use.
			this.Source = new HostBlockManager( HostFileSize, BlockSize, SeekOffset, RequestBlockCount, 1 );
			// A search runs up to five minutes between watchdog resets.
			this.JobTimeoutMsec = CountdownTimer.MinutesToMsec( 5 );
			this.TimeoutExceptionCode = 3553;
		}

		/// <summary>
		/// Takes the host's blocks in order and looks for each in the local file, first at the
		/// current offset and then up to MaxSearchRange bytes ahead. The local bytes passed over
		/// before a found block go out as misses and the block as a hit on the host's copy; a host
		/// block that is not found is dropped. What is left after the last host block goes out as
		/// misses, then the done marker. Crc covers the whole local file.
		/// </summary>
		protected void SearchBlocks() {
			long fileSize;
			long found;
			long range;

			this.Searching = true;
			try {
				fileSize = this.BlockMgr.FileSize;
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockSearch::Search(): Start, File Sz:{0} Host {1}", fileSize.ToString( "N0" ), this.Source.DumpState() );
				this.AddToCrc( 0L, this.ProcessedOffset );
				while( true ) {
					while( this.Source.IsCacheDry() ) {
						Thread.Sleep( 10 );
						this.CheckWatchdog( false );
					}
					if( this.Source.NextBlock2() <= 0 ) {
						break;
					}
					found = -1;
					if( fileSize - this.ProcessedOffset >= (long) this.BlockSizeBytes ) {
						// The block in place is the common case and is checked before the search.
						this.BlockMgr.LoadBlockAt( this.ProcessedOffset );
						if( this.BlockMgr.MatchesBlock( this.Source ) ) {
							found = this.ProcessedOffset;
						}
						else {
							range = this.ClampRange( this.BlockMgr, this.MaxSearchRange );
							found = this.BlockMgr.FindMatch( this.Source, range, this.Options );
						}
					}
					if( found >= 0 ) {
						this.SendMisses( found );
						this.SendHit( found );
					}
					this.CheckWatchdog( true );
				}
				this.SendMisses( fileSize );
				QBlockMatchInfo done = new QBlockMatchInfo();
				done.m_Action = QBlockMatchInfo.BlockMatchAction.BMA_Done;
				done.m_SeekIndex = fileSize;
				this.EnqueueMatch( done );
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockSearch::Search(): Done, {0} {1}", QCrc.DumpCrc( this.FileCrc.Crc ), this.Options.Describe() );
			}
			finally {
				// Gives the shared read buffer back to the pool; the file is read no further.
				this.BlockMgr.Close();
				this.Searching = false;
			}
		}

		/// <summary>
		/// The watchdog the block manager calls during a long search, and the check between
		/// queued matches: throws once the job is canceled or its clock has run out, and restarts
		/// the clock when asked.
		/// </summary>
		protected void CheckWatchdog( bool ResetWatchdogTimer ) {
			this.CheckRunning( ResetWatchdogTimer );
		}

		/// <summary>
		/// Queues the local bytes from ProcessedOffset up to EndOffset as misses of at most
		/// ChunkSize bytes each.
		/// </summary>
		protected void SendMisses( long EndOffset ) {
			QBlockMatchInfo miss;
			int count;

			while( this.ProcessedOffset < EndOffset ) {
				miss = new QBlockMatchInfo( (int) Math.Min( (long) this.ChunkSize, EndOffset - this.ProcessedOffset ) );
				miss.m_SeekIndex = this.ProcessedOffset;
				count = this.BlockMgr.ReadBlock( this.ProcessedOffset, miss.m_pData );
				if( count <= 0 ) {
					throw new BlockMgrException( 3554, String.Format( "QBlockSearch::SendMisses(): No data at {0} of {1}.", this.ProcessedOffset.ToString( "N0" ), EndOffset.ToString( "N0" ) ) );
				}
				miss.m_Count = count;
				this.FileCrc.UpdateCRC32( miss.m_pData, 0, count );
				this.Options.RecordBytes( count );
				this.ProcessedOffset += count;
				this.EnqueueMatch( miss );
			}
		}

		/// <summary>
		/// Queues the host's current block as a hit for the local block at FoundOffset.
		/// </summary>
		protected void SendHit( long FoundOffset ) {
			QBlockMatchInfo hit = new QBlockMatchInfo();

			hit.m_Action = QBlockMatchInfo.BlockMatchAction.BMA_Hit;
			hit.m_SeekIndex = this.Source.SeekIndex;
			hit.m_Count = 1;
			this.BlockMgr.LoadBlockAt( FoundOffset );
			this.BlockMgr.UpdateCrc( this.FileCrc );
			this.Options.RecordBytes( this.BlockSizeBytes );
			this.ProcessedOffset = FoundOffset + this.BlockSizeBytes;
			this.EnqueueMatch( hit );
		}

		/// <summary>
		/// Adds the local bytes from StartOffset to EndOffset to Crc without sending them.
		/// </summary>
		protected void AddToCrc( long StartOffset, long EndOffset ) {
			byte[] buffer;
			int count;

			while( StartOffset < EndOffset ) {
				buffer = new byte[(int) Math.Min( (long) this.ChunkSize, EndOffset - StartOffset )];
				count = this.BlockMgr.ReadBlock( StartOffset, buffer );
				if( count <= 0 ) {
					throw new BlockMgrException( 3554, String.Format( "QBlockSearch::AddToCrc(): No data at {0} of {1}.", StartOffset.ToString( "N0" ), EndOffset.ToString( "N0" ) ) );
				}
				this.FileCrc.UpdateCRC32( buffer, 0, count );
				StartOffset += count;
			}
		}
	}
}
