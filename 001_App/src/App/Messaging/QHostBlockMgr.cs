/*
 * Tracks the checksum and CRC records of a host file's blocks as a window that moves forward one
 * block at a time. GetBlockRequest2 issues requests for the next run of records and advances
 * RequestSeekIndex. Arriving records wait in BlockQueue until FreeAlreadyRead moves them into
 * BlockList as room allows. NextBlock2 drops the list's head, moves SeekIndex forward and checks
 * that the new head matches it; the head is the current block, whose sums CheckSum and CRC return.
 * Lookups by absolute offset are turned into list indexes relative to SeekIndex, and each
 * inconsistency raises a BlockMgrException with its own code.
 */
using System;
using System.Collections;
using System.Text;

namespace App.Messaging
{
	#region class BlockMgrException
	/// <summary>
	/// Raised by HostBlockManager below with codes 3525 through 3531; both constructors pass
	/// straight to MyAppException, one with an inner exception.
	/// </summary>
	class BlockMgrException : MyAppException
	{
		public BlockMgrException( int ErrCode, string ErrString, System.Exception e ) : base( ErrCode, ErrString, e ) {}
		public BlockMgrException( int ErrCode, string ErrString ) : base( ErrCode, ErrString ) {}
	}
	#endregion BlockMgrException

	#region class HostBlockManager
	partial class HostBlockManager
	{
		//Public Data Members
		public Queue BlockQueue;
		// Block infos asked for per request: one 8 MB pool buffer of 8192-byte blocks.
		public static int DfltBlockRequestCnt = 1024;

		//Protected Data Members
		protected int   BlockSize;
		protected long  FileLength;
		protected int   BlockListCapacity;
		protected ArrayList BlockList;
		/// <summary>
		/// MinCachedBlockCount is the fewest blocks wanted past the current one; BlockListLowCount
		/// is the count of requested-but-unconsumed blocks below which GetBlockRequest2 asks for
		/// more.
		/// </summary>
		protected int   MinCachedBlockCount, BlockListLowCount;
		protected int   MaxBurstSize;
        /// <summary>
        /// True until the first NextBlock2 call, which keeps the head already in the list instead
        /// of dropping it.
        /// </summary>
        protected bool  IsFirstRequest;
		/// <summary>
		/// Byte offset where the next block-info request starts; it runs ahead of SeekIndex by the
		/// blocks requested but not yet consumed.
		/// </summary>
		protected long  RequestSeekIndex;
		/// <summary>
		/// Byte offset of the current block, the one at BlockList index 0; every list lookup is
		/// relative to it.
		/// </summary>
		protected internal long  SeekIndex;
        

		//============================================================================
		public HostBlockManager( long HostFileSize, int BlockSize,
                    long InitialSeekOffset, int MaxRequestBurstSize, int MinCachedBlocks )
		{
			this.BlockSize = BlockSize;
			FileLength = HostFileSize;
            MaxBurstSize = MaxRequestBurstSize;
            BlockListCapacity = MaxBurstSize * 2 + MinCachedBlocks;		//room for most of 2 request bursts+overage
			BlockList = new ArrayList( BlockListCapacity );
			IsFirstRequest = true;
            // Clamped to at least 1, while the capacity above uses the raw MinCachedBlocks.
            MinCachedBlockCount = Math.Max( 1, MinCachedBlocks );
			// Example: burst 1024 and MinCachedBlocks 16 give a capacity of 2064 and a low count
			// of 16 + 1024 = 1040.
			BlockListLowCount = MinCachedBlockCount + MaxBurstSize;	
			// Queue.Synchronized locks each call, so other threads can enqueue records while
			// FreeAlreadyRead drains it; MaxBurstSize+1024 is only the starting capacity, since a
			// Queue grows on demand.
			BlockQueue = Queue.Synchronized( new Queue( MaxBurstSize+1024 ) );
			// Both cursors start at the same offset, so the first GetBlockRequest2 sees no blocks
			// in flight.
			SeekIndex = RequestSeekIndex = InitialSeekOffset;
		}

		//============================================================================
		public string DumpState()
		{
			return DumpDetails( 0 );
		}

		//============================================================================
		public string DumpDetails( int Verbose )
		{
			// Verbose 0 gives the position and remaining blocks, 1 adds the cache and request
			// counters, and 2 or more also adds the list capacity.
			StringBuilder sb = new StringBuilder( 512 );
			sb.Append( "HostBlockMgr" );
			if( Verbose >= 2 )
				sb.AppendFormat( " BlockListSize:{0}", BlockListCapacity.ToString( "N0" ) );
			sb.AppendFormat( " SeekIndex:{0}", SeekIndex.ToString( "N0" ) );
			sb.AppendFormat( " Block:{0}", FormatBlockPosition(SeekIndex) );
			long FileRemaining = FileRemainingCalc();
			sb.AppendFormat( " Remaining:{0}", FileRemaining.ToString("N0") );
			if( Verbose >= 1 )
			{
				int nBlocksInCache = this.CacheSize;
				sb.AppendFormat( " BlksInCache:{0}", nBlocksInCache.ToString() );
				// IsCacheDry drains BlockQueue into the list, so a verbose dump changes BlockList.
				bool bCacheDry = IsCacheDry();
				sb.AppendFormat( " CacheDry:{0}", bCacheDry.ToString() );
				sb.AppendFormat( " MinBlockCache:{0}", MinCachedBlockCount.ToString() );
				sb.AppendFormat( " BlockListLowCount:{0}", BlockListLowCount.ToString() );
				sb.AppendFormat( " BlockInfoRequestSeekIndex:{0}", RequestSeekIndex.ToString("N0") );
				// Blocks requested but not yet consumed; for example, RequestSeekIndex 8,388,608
				// and SeekIndex 0 with 8192-byte blocks give 1,024.
				int nBlocksInProcess = (int)((RequestSeekIndex - SeekIndex) / BlockSize);
				sb.AppendFormat( " BlksInProcess:{0}", nBlocksInProcess.ToString( "N0" ) );
				long nBlockRequestRemaining = CountRemainingBlocks( RequestSeekIndex );
				sb.AppendFormat( " BlkReqRemaining:{0}", nBlockRequestRemaining.ToString("N0") );
				sb.AppendFormat( " FileSz:{0}", FileLength.ToString("N0") );
			}
			return sb.ToString();
		}

		//============================================================================
		public QBlockMatchInfo GetBlockRequest2()
		{
			QBlockMatchInfo pReq = null;
			StringBuilder sb;

			// Counts whole blocks from the request cursor to the file end; a trailing partial
			// block is not counted, so 10,000 bytes left with 8192-byte blocks give 1.
			long FileRemaining = CountRemainingBlocks( RequestSeekIndex );
			int nBlocksRemaining = (int)((RequestSeekIndex - SeekIndex)/BlockSize);
			// With burst 1024 and low count 1040: 0 in flight requests 1024, 1024 in flight
			// requests another 1024, and 2048 in flight returns null until NextBlock2 has consumed
			// below 1040.
			if( nBlocksRemaining < BlockListLowCount )
			{
                int nRequestBlocks;
                if (FileRemaining >= MaxBurstSize)
                {
                    nRequestBlocks = MaxBurstSize;
                }
                else
                { 
                    // Near the end the request shrinks to what is left; when nothing is left the
                    // count is 0 and no request is made.
                    nRequestBlocks = (int)FileRemaining;
                }
                if (nRequestBlocks > 0)
                {
					pReq = new QBlockMatchInfo( RequestSeekIndex, nRequestBlocks );

					// Moves the cursor past the requested run, so the next request continues right
					// after it.
					RequestSeekIndex = pReq.m_Count*BlockSize + RequestSeekIndex;

					sb = new StringBuilder();
					sb.Append( "QHostBlockMgr::GetBlockRequest():" );
					sb.Append( string.Format( " {0}", pReq.Dump() ) );
					sb.Append( string.Format( " {0}", DumpDetails(2) ) );
					TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, sb.ToString() );
				}
			}
			// Null means either that no request is needed yet or that no whole blocks remain past
			// the cursor.
			return pReq;
		}

        //============================================================================
        public bool IsCacheDry()
        {
			bool b = false;
			FreeAlreadyRead();
			// Dry means fewer than MinCachedBlockCount blocks are cached past the current one
			// while at least that many remain after it; near the file end, with fewer left, it
			// stays false.
			if( CacheSize < MinCachedBlockCount  &&  FileRemainingCalc() >= MinCachedBlockCount )
				b = true;
			return b;
		}

		//============================================================================
		public int NextBlock2()
		{
			// Tops up the list from the queue before testing for an empty cache.
			FreeAlreadyRead();
			long FileRemaining;
			// The first call counts from SeekIndex, including the current block; later calls count
			// after it, which equals the blocks from the block about to become current. For a
			// 3-block file from offset 0, successive calls return 3, 2, 1, then 0, and the 0 call
			// moves nothing.
			if( IsFirstRequest )
				FileRemaining = CountRemainingBlocks( SeekIndex );	//first Block
			else
				FileRemaining = FileRemainingCalc();				//all other Blocks
			if( FileRemaining > 0 )
			{
				if( BlockList.Count == 0 )
				{
					int i = BlockList.Count;
					throw new BlockMgrException( 3529,
						string.Format("QHostBlockMgr::NextBlock(): Block cache overrun, Count:{0} {1}.",
						i.ToString(), DumpState() ) );
				}

				if( IsFirstRequest )
				{
					IsFirstRequest = false;
				}
				else
				{
					// SeekIndex has already advanced if the 3530 check below throws.
					BlockList.RemoveAt( 0 );	//delete host block info list
					SeekIndex = BlockSize + SeekIndex;

					if( BlockList.Count == 0 )
					{
						int i = BlockList.Count;
						throw new BlockMgrException( 3530,
							string.Format("QHostBlockMgr::NextBlock(): Block cache overrun, Count:{0} {1}.",
							i.ToString(), DumpState() ) );
					}
				}
				QBlockInfo pBlockInfo = this[0];
				// The new head must describe the block at SeekIndex; a mismatch means the list and
				// SeekIndex have diverged.
				if( pBlockInfo.SeekIndex != SeekIndex )
				{
					throw new BlockMgrException( 3531,
						string.Format("QHostBlockMgr::NextBlock(): Seek mismatch, Current {0} {1}.",
						pBlockInfo.Dump(), DumpState() ) );
				}
			}
			return (int)FileRemaining;		
		}

		//============================================================================
		public bool IsBlockCached( long ThisSeekIndex )
		{
			byte b;
			// Gives the offset in blocks from the current one; a misaligned offset throws 3525.
			// The result is true only for blocks ahead of the current one already in the list, so
			// offset 0 and offsets before SeekIndex give false.
			int BlockOffset = (int)(CheckBlockAlignment(ThisSeekIndex)/BlockSize);
			if( BlockOffset < BlockList.Count && BlockOffset > 0 )
				b = 1;
			else
				b = 0;
			return b!=0;
		}	

		//============================================================================
		public void Reset()
		{
		}

		//============================================================================
		public UInt32 GetBlockCheckSum( long SeekIndex )
		{
			// Looks up by absolute file offset; with SeekIndex 8192 and 8192-byte blocks, offset
			// 24,576 maps to list index 2.
			int j = GetBlockListIndex2( SeekIndex );
			return this[j].CheckSum;
		}

		//============================================================================
		public UInt32 GetBlockCrc( long SeekIndex )
		{
			int j = GetBlockListIndex2( SeekIndex );
			return this[j].CRC;
		}

		//============================================================================
		//============================================================================
		protected int GetBlockListIndex2( long SeekIndex )
		{
			// Code 3527 rejects blocks before the current one, and 3528 rejects blocks not yet
			// moved into the list.
			int BlockOffset = (int)(CheckBlockAlignment( SeekIndex )/BlockSize);
			if( BlockOffset < 0 )
				throw new BlockMgrException( 3527, string.Format( "QHostBlockMgr::GetBlockListIndex(): Illegal BlockOffset:{0}. Block Size:{1}",
					BlockOffset.ToString("N0"), BlockSize.ToString("N0") ) );
			if( BlockOffset >= BlockList.Count)
				throw new BlockMgrException( 3528, string.Format( "QHostBlockMgr::GetBlockListIndex(): Illegal BlockOffset:{0}. Block Cache Sz:{1}",
					BlockOffset.ToString("N0"), BlockList.Count.ToString("N0") ) );

			return BlockOffset;
		}

		//============================================================================
		protected long CountRemainingBlocks( long SeekIndex )
		{
			// The difference goes negative once the offset is past the file end, hence the clamp
			// to 0; integer division drops a trailing partial block.
			return Math.Max( ( FileLength-SeekIndex )/BlockSize, (long)0);
		}

		//----------------------------------------------------------------------------
		protected long CheckBlockAlignment( long SeekIndex )
		{
			long BlockOffset = SeekIndex - this.SeekIndex;
			// Alignment is checked relative to the current SeekIndex, not to offset 0; C# % keeps
			// the sign, so -8192 passes as aligned and -100 throws.
			if( BlockOffset % BlockSize != 0 )
				throw new BlockMgrException( 3525,
					string.Format( "QHostBlockMgr::GetBlockListIndex(): "+
					"Illegal SeekOffset:{0}. Block Size:{1}",
					BlockOffset.ToString("N0"), BlockSize.ToString("N0") ) );
			return BlockOffset;
		}

		//============================================================================
		protected string FormatBlockPosition( long SeekIndex )
		{
			// With 8192-byte blocks, offset 16,484 prints as 2:100 and offset 16,384 as 2.
			long Block = SeekIndex/BlockSize;
			long Extra = SeekIndex%BlockSize;
			string sy;
			if( Extra != 0 )
			  sy = string.Format( "{0}:{1}", Block.ToString("N0"), Extra.ToString("N0") );
			else
			  sy = string.Format( "{0}", Block.ToString("N0") );
			return sy;
		}

		//============================================================================
		// Whole blocks left after the current one.
		protected long FileRemainingCalc()
		{
			return CountRemainingBlocks( SeekIndex + BlockSize );
		}

		//----------------------------------------------------------------------------
		// The block infos read from the host wait in BlockQueue; they are moved into the list
		// while it has room.
		protected void FreeAlreadyRead()
		{
			// Stops once the list reaches BlockListCapacity; further records stay queued until
			// NextBlock2 frees a slot.
			while( ListSpace > 0  &&  BlockQueue.Count > 0 )
				BlockList.Add( BlockQueue.Dequeue() );
		}

		//============================================================================
		// Checksum and CRC of the current block, the one at SeekIndex.
		public UInt32 CheckSum
		{
			get { return this[0].CheckSum; }
		}

		public UInt32 CRC
		{
			get { return this[0].CRC; }
		}

		//============================================================================
		public long FileSize
		{ 
			get { return FileLength; }
		}

		//----------------------------------------------------------------------------
		protected int CacheSize
		{
			// Index 0 is the current block, so only the rest count as cached; an empty list gives
			// -1.
			get { return BlockList.Count - 1; }
		}

		//----------------------------------------------------------------------------
		protected int ListSpace
		{
			// Never negative, which lets FreeAlreadyRead's loop end at capacity.
			get { return Math.Max( BlockListCapacity - BlockList.Count, 0 ); }
		}

		//----------------------------------------------------------------------------
		[System.Runtime.CompilerServices.IndexerName( "Block" )]
		protected QBlockInfo this[int i]
		{
			get
			{
				// IndexerName names this indexer property Block, which is why the 3526 message
				// says get_Block; the cast expects every list entry to be a QBlockInfo.
				if( i >= 0  &&  i < BlockList.Count )
					return (QBlockInfo)BlockList[i];
				throw new BlockMgrException( 3526, string.Format( "QHostBlockMgr::get_Block(): Index out of range:{0}.", i.ToString() ) );
			}
		}

		//----------------------------------------------------------------------------
		public void ReleaseHostBlockManager()
		{
			System.GC.SuppressFinalize(this);
		}
	}
	#endregion HostBlockManager

}

//****************************EndOfFile***************************************
