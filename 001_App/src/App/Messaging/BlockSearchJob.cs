/*
 * Runs a block search as a background job whose matches are passed to a consumer through a queue.
 * JobHandler runs SearchBlocks and turns every failure into the job's Error, so the thread ends
 * without throwing. EnqueueMatch holds the producer back while MatchQueue holds MaxQueueLength
 * entries. Once there is space, it adds the match and signals MatchAvailable. Input blocks go into
 * Source's BlockQueue through EnqueueBlock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Messaging
{
	internal partial class BlockSearchJob : JobThread
	{
		/// <summary>
		/// Hides the base class value; EnqueueMatch waits while MatchQueue holds 16,384 entries.
		/// </summary>
		protected new static int MaxQueueLength = 0x4000;
		protected static int QueueBatchSize = 256;

		protected CountdownTimer TimeoutTimer;
		protected BlockSearchJob.CancelCheck CancelCheckCallback;
		protected int ChunkSize;
		protected int SearchChunkCount;
		protected bool Searching;
		protected int BlockSizeBytes;
		protected long ProcessedOffset;
		protected BlockManager BlockMgr;
		protected HostBlockManager Source;
		protected long MaxSearchRange;
		protected long LastSearchOffset;
		protected long FoundOffset;
		protected ThroughputTimer Options;
		protected QCrc FileCrc;
		public System.Collections.Queue MatchQueue;
		public System.Threading.AutoResetEvent MatchAvailable;

		protected int GetCancelFlag() {
			// Adapts CancelRequest to the int returned by CancelCheck: 1 when cancelled, else 0.
			return CancelRequest ? 1 : 0;
		}

		protected override void JobHandler() {
			try {
				this.SearchBlocks();
			}
			catch( MyAppException appError ) {
				// Application errors are kept as they are; any other exception is wrapped as 3552
				// with the job name.
				this.Error = appError;
			}
			catch( System.Exception ex ) {
				this.Error = new MyAppException( 3552, String.Format( "QBlockSearch::JobHandler() {0}", this.Name ), ex );
			}
			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose, "QBlockSearch::JobHandler(): {0} Exit.", this.Name );
		}

		/// <summary>
		/// Narrows MaxSearchRange to the bytes between the manager's position and end of file, and
		/// keeps the result, so the range can only shrink. FileSize 10,000,000 at SeekIndex
		/// 9,900,000 caps it at 100,000.
		/// </summary>
		protected long ClampRange( BlockManager manager, long range ) {
			this.MaxSearchRange = Math.Min( this.MaxSearchRange, manager.FileSize - manager.SeekIndex );
			return this.MaxSearchRange;
		}

		/// <summary>
		/// Returns 0 when total is zero or negative, avoiding a division by zero; 3 hits of 12 give
		/// 25.
		/// </summary>
		protected double ComputeHitPercent( double hits, double total ) {
			double percent = 0;

			if( total > 0 ) {
				percent = hits / total * 100;
			}
			return percent;
		}

		protected string FormatHitRate( double hits, double total ) {
			double percent;

			percent = this.ComputeHitPercent( hits, total );
			return String.Format( "Hit Rate:{0} of {1} ({2}%)", hits.ToString( "0" ), total.ToString( "0.0" ), percent.ToString( "0.0" ) );
		}

		/// <summary>
		/// While the queue is full it sleeps in 100 ms steps and calls CheckWatchdog(false) on
		/// each. Once there is space it calls CheckWatchdog(true), enqueues the match and sets
		/// MatchAvailable so a waiting consumer wakes.
		/// </summary>
		protected void EnqueueMatch( QBlockMatchInfo match ) {
			if( this.MatchQueue.Count >= BlockSearchJob.MaxQueueLength ) {
				do {
					Thread.Sleep( 100 );
					this.CheckWatchdog( false );
				} while( this.MatchQueue.Count >= BlockSearchJob.MaxQueueLength );
			}
			this.CheckWatchdog( true );
			this.MatchQueue.Enqueue( match );
			this.MatchAvailable.Set();
		}

		public void EnqueueBlock( QBlockInfo block ) {
			this.Source.BlockQueue.Enqueue( block );
		}

		public Int32 BlockSize { get { return this.BlockSizeBytes; } }
		/// <summary>
		/// The CRC of the file data searched so far.
		/// </summary>
		public UInt32 Crc { get { return this.FileCrc.Crc; } }
		public int InQueueCount { get { return this.Source.BlockQueue.Count; } }
		/// <summary>
		/// Takes the next entry from Source through GetBlockRequest2, not from MatchQueue.
		/// </summary>
		public QBlockMatchInfo DequeueMatch() { return this.Source.GetBlockRequest2(); }

		public delegate int CancelCheck();

		public void Dispose6() {
			System.GC.SuppressFinalize( this );
		}
	}
}
