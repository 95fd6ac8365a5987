/*
 * Reads a file through one large in-memory window and finds where a block described by another
 * file's checksum and CRC reappears. LoadBlock decides whether the window already covers a
 * requested position; if not, it calls the virtual ReadFileBfr. TransformBlockManager overrides
 * ReadFileBfr to fill the same window with decrypted data. FindMatch walks candidate starts at
 * SearchIncrement steps, compares a cheap additive checksum first and confirms with a CRC32, and
 * stops at a time limit that shrinks when throughput falls behind target. Unless a cache size is
 * given, windows come from a static pool shared by all instances, and Close hands them back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	internal partial class BlockManager
	{
		/// <summary>
		/// Created on first use by Initialize, which locks on the pool itself while checking a
		/// buffer out.
		/// </summary>
		protected static QBfrPool SharedBufferPool = null;
		/// <summary>
		/// Largest BlockLength that ComputeChecksum accepts (8,224 bytes); larger blocks make it
		/// throw 3504.
		/// </summary>
		protected static int MaxChecksumBlockSize = 8192 + 32;
		/// <summary>
		/// Size of every pooled or fallback window, so one read covers at most 8 MB of the file.
		/// </summary>
		protected static int PoolBufferSize = 8388608;		// 8MB
		/// <summary>
		/// Search budget used when the Block_MaxSearchTimeMsec setting is 0.
		/// </summary>
		protected static double DefaultMaxSearchTimeSec = 60;
		public static double DefaultRangeBytes = 131072;
		/// <summary>
		/// Used by FindMatch when the configured decay rate is below 0.001, so an unset rate halves
		/// the budget after each slow miss.
		/// </summary>
		protected static double DefaultSearchDecayRate = 0.50;
		public static int DefaultTransformMinSize = 131072;
		/// <summary>
		/// Minimum size used by IsBlockModeCompatible when the Block_MinFileSize setting is zero or
		/// negative.
		/// </summary>
		public static int DefaultBlockMinFileSize = 8388608;

		/// <summary>
		/// Called with false after each batch of FindMatch candidates, so a long scan keeps
		/// reporting activity.
		/// </summary>
		protected BlockManager.WatchdogCallback Watchdog = null;
		protected int BlockLength;
		protected String FileName;
		/// <summary>
		/// Null when built with only a cache size; Close closes it and clears the field.
		/// </summary>
		protected System.IO.FileStream Stream;										// input stream
		protected long TotalFileLength;
		/// <summary>
		/// The window that every index and checksum method reads; buffer index 0 holds file
		/// position BufferStart.
		/// </summary>
		protected Byte[] Buffer;
		/// <summary>
		/// Non-null only when Buffer was checked out of SharedBufferPool, which tells Close to
		/// return it; a privately allocated Buffer leaves this null.
		/// </summary>
		protected Byte[] PooledBuffer;
		/// <summary>
		/// File positions of the first and the last (inclusive) byte in Buffer; both are -1 until
		/// the first read.
		/// </summary>
		protected long BufferStart;
		protected long BufferEnd;
		/// <summary>
		/// Position most recently requested through LoadBlock; FileBfrCount, CheckSum and CRC all
		/// measure from here.
		/// </summary>
		protected long CurrentSeekIndex;
		protected long ReadOffset;
		/// <summary>
		/// Rolling checksum state: whether it is usable, the buffer index of the block it covers,
		/// and its value. Every refill of Buffer clears the valid flag.
		/// </summary>
		protected bool RollingChecksumValid;
		protected Int32 RollingChecksumIndex;
		protected UInt32 RollingChecksum;
		/// <summary>
		/// Largest distance and longest search seen for a successful FindMatch; they only feed
		/// trace output.
		/// </summary>
		protected long MaxFoundDistance;
		protected TimeSpan MaxFoundSearchTime;
		/// <summary>
		/// Budget in seconds for one FindMatch; it starts from settings and can only shrink
		/// afterwards.
		/// </summary>
		protected double SearchTimeSec;
		/// <summary>
		/// Distance between candidate starts in FindMatch; Initialize sets it to the block size.
		/// </summary>
		protected Int32 SearchIncrement;

		[return: MarshalAs( UnmanagedType.U1 )]
		public static bool IsBlockModeCompatible( String path, long NewSize ) {
			long minFileSize;
			HostFile hostFile;
			bool result = false;

			if( FileIoManager.FileExists( path ) ) {
				bool opened = true;
				try {
					hostFile = new HostFile( path );
				}
				catch( System.Exception ) {
					// A failure to open is not reported further; it only leaves the result false.
					opened = false;
				}
				if( opened ) {
					minFileSize = Settings.CurrentSettings.InternalSettings.Block_MinFileSize;
					if( minFileSize <= 0 ) {
						minFileSize = (long) BlockManager.DefaultBlockMinFileSize;
					}
					if( NewSize >= minFileSize && new FileInfo( path ).Length >= minFileSize ) {
						result = true;
					}
				}
			}

			TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::BlockModeCompatible(): {0} NewSize:{1} Result:{2}", path, NewSize.ToString( "N0" ), result.ToString() );
			return result;
		}

		/// <summary>
		/// Opens the file read-only while letting others read it, and uses a private window of
		/// CacheSize bytes.
		/// </summary>
		public BlockManager( String pEncryptedFileName, Int32 BlockSize, Int32 CacheSize ) {
			System.IO.FileStream stream;

			stream = System.IO.File.Open( pEncryptedFileName, FileMode.Open, FileAccess.Read, FileShare.Read );
			this.Initialize( stream, BlockSize, CacheSize );
		}

		public BlockManager( System.IO.FileStream pFS, Int32 BlockSize, BlockManager.WatchdogCallback pCallback ) {
			// The -1 cache size selects a pooled window. Watchdog is assigned after Initialize
			// because Initialize resets it to null.
			this.Initialize( pFS, BlockSize, -1 );
			this.Watchdog = pCallback;
		}

		public BlockManager( int CacheSize ) {
			// No stream and a block length of 0, so only the window is set up.
			this.Initialize( null, 0, CacheSize );
		}

		/// <summary>
		/// Leaves the setup to the derived class, which calls Initialize once it has its stream and
		/// block size.
		/// </summary>
		protected BlockManager() {
		}

		/// <summary>
		/// Releases the stream first. Then it returns a pooled window to SharedBufferPool or drops
		/// a private one, so no Buffer remains after Close.
		/// </summary>
		public virtual void Close() {
			if( this.Stream != null ) {
				this.Stream.Close();
				this.Stream = null;
			}
			if( this.PooledBuffer != null ) {
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::Close(): {0} {1}", this.FileName, BlockManager.SharedBufferPool.Dump() );
				this.Buffer = null;
				BlockManager.SharedBufferPool.CheckIn( this.PooledBuffer );
				this.PooledBuffer = null;
			}
			else if( this.Buffer != null ) {
				this.Buffer = null;
				this.Buffer = null;
			}
		}

		public String DescribeState() {
			System.Text.StringBuilder builder = new StringBuilder( 512 );

			builder.AppendFormat( "BlockMgr {0}", this.FileName );
			builder.AppendFormat( "Block:{0}", this.FormatBlockPosition( this.CurrentSeekIndex ) );
			builder.Append( String.Format( " SeekIndex:{0}", this.CurrentSeekIndex.ToString( "N0" ) ) );
			return builder.ToString();
		}

		/// <summary>
		/// Splits a position into block number and offset inside the block. With BlockLength 4,096,
		/// position 10,000 gives block 2 and offset 1,808 (10,000 - 8,192), shown with group
		/// separators.
		/// </summary>
		public String FormatBlockPosition( Int64 position ) {
			Int64 offset;
			Int64 block = position / (long) this.BlockLength;

			offset = position % (long) this.BlockLength;
			return String.Format( "{0}:{1}", block.ToString( "N0" ), offset.ToString( "N0" ) );
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool MatchesBlock( HostBlockManager pOther ) {
			return this.BlockMatches( this.CurrentSeekIndex, pOther, pOther.SeekIndex );
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool BlockMatches( long seekIndex, HostBlockManager other, long OtherSeekIndex ) {
			bool result;

			result = false;
			if( this.LoadBlockAt( seekIndex ) > 0 && this.CheckSum == other.GetBlockCheckSum( OtherSeekIndex ) && this.CRC == other.GetBlockCrc( OtherSeekIndex ) ) {
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns the absolute file position of the first block starting between CurrentSeekIndex
		/// and CurrentSeekIndex+maxRange whose checksum and CRC equal target's, or -1 if none is
		/// found.
		/// </summary>
		public long FindMatch( HostBlockManager target, long maxRange, ThroughputTimer throughput ) {
			string reason;
			double decayRate;
			QTraceLevel traceLevel;
			Int32 step, steps, bufferIndex;
			CountdownTimer timer;
			System.Text.StringBuilder entry, summary;
			UInt32 targetCrc;
			UInt32 targetCheckSum;
			Int32 offset;
			System.TimeSpan elapsed;
			double minSearchTime, previousSearchTime;
			TimeSpan maxFoundTime, searchTime;
			DateTime endTime, startTime, now;
			double maxFoundSec, searchSec;
			System.Text.StringBuilder found;
			long foundIndex;
			Int64 seekIndex;
			TimeSpan searchDuration;
			Int32 bufferCount;

			foundIndex = -1;
			TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Max, "QBlockSearch::Find(): Entry, {0} {1}", this.DescribeState(), target.DumpState() );
			if( maxRange > 0 ) {
				// The range can't exceed the window or an Int32, because candidate positions are
				// Int32 buffer indexes.
				maxRange = Math.Min( maxRange, this.Buffer.Length );
				maxRange = Math.Min( maxRange, Int32.MaxValue );
				// Asks LoadBlock for maxRange bytes so the whole range sits in one window; a
				// result shorter than one block means too little data remains to compare.
				if( this.LoadBlock( this.CurrentSeekIndex, maxRange ) >= this.BlockLength ) {
					targetCheckSum = target.CheckSum;
					targetCrc = target.CRC;
					entry = new StringBuilder( 512 );
					entry.Append( "QBlockSearch::Find():" );
					entry.AppendFormat( " {0}", this.DescribeState() );
					entry.AppendFormat( " MaxRange:{0}", maxRange.ToString( "N0" ) );
					entry.AppendFormat( " SearchIncr:{0}", this.SearchIncrement.ToString( "N0" ) );
					bufferCount = this.FileBfrCount;
					entry.AppendFormat( " FileBfrCnt:{0}", bufferCount.ToString( "N0" ) );
					entry.AppendFormat( " CheckSum:0x{0}", QChecksum.DumpChecksum( targetCheckSum ) );
					entry.AppendFormat( " Crc:{0}", QCrc.DumpCrc( targetCrc ) );
					entry.AppendFormat( " {0}", this.DescribeState() );
					TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Max, entry.ToString() );
					// Near the end of the buffered data the range is shortened so the last
					// candidate block still fits. For example, 20,000 bytes left with 8,192-byte
					// blocks gives a range of 11,808.
					if( this.FileBfrCount < this.BlockLength + maxRange ) {
						maxRange = (long) this.FileBfrCount - (long) this.BlockLength;
						TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockSearch::Find(): At eof, restricting MaxRange:{0}", maxRange.ToString( "N0" ) );
					}
					// The timer takes milliseconds; the budget may have been reduced by earlier
					// misses.
					timer = new CountdownTimer( this.SearchTimeSec * 1000 );
					now = DateTime.Now;
					startTime = now;
					bufferIndex = this.GetFileBufferIndex( this.SeekIndex );
					offset = 0;
					if( 0 < maxRange ) {
						do {
							// Candidates are checked in batches of at most 16,384 so the timer and
							// watchdog are polled between batches. With maxRange 131,072 and an
							// increment of 1, this gives 8 batches; with an increment of 8,192, it
							// gives one batch of 16. Zero steps means less than one increment
							// remains.
							steps = Math.Min( ( (Int32) maxRange - offset ) / this.SearchIncrement, 16384 );
							if( steps == 0 ) {
								break;
							}
							step = 0;
							if( 0 < steps ) {
								do {
									// The CRC is computed only when the cheap checksum already
									// matches. The rolling update applies only when
									// SearchIncrement is 1, because it needs starts exactly one
									// byte apart.
									if( this.RollingChecksumAt( offset + bufferIndex, this.BlockLength ) == targetCheckSum && this.ComputeCrc( offset + bufferIndex, this.BlockLength ) == targetCrc ) {
										// bufferIndex + offset is a buffer index, so adding
										// BufferStart turns it back into a file position, equal to
										// CurrentSeekIndex + offset. offset is not advanced after
										// the break, so it still gives the match distance.
										foundIndex = this.BufferStart + ( offset + bufferIndex );
										break;
									}
									offset = this.SearchIncrement + offset;
									step = step + 1;
								} while( step < steps );
							}
							if( foundIndex >= 0 || timer.Done ) {
								break;
							}
							if( this.Watchdog != null ) {
								this.Watchdog( false );
							}
						} while( offset < maxRange );
					}
					endTime = System.DateTime.Now;
					searchTime = endTime - startTime;
					searchDuration = searchTime;
					if( foundIndex >= 0 ) {
						this.MaxFoundDistance = Math.Max( this.MaxFoundDistance, foundIndex - this.SeekIndex );
						maxFoundTime = default( TimeSpan );
						maxFoundTime = new TimeSpan( Math.Max( this.MaxFoundSearchTime.Ticks, searchDuration.Ticks ) );
						this.MaxFoundSearchTime = maxFoundTime;
						found = new System.Text.StringBuilder( 512 );
						found.Append( "QBlockSearch::Find(): Found." );
						seekIndex = this.SeekIndex;
						found.Append( String.Format( " FoundSeekIndex:{0} Offset:{1} SeekIndex:{2}", foundIndex.ToString( "N0" ), offset.ToString( "N0" ), seekIndex.ToString( "N0" ) ) );
						searchSec = searchDuration.TotalSeconds;
						found.Append( String.Format( " SearchTime:{0}", searchSec.ToString( "N0" ) ) );
						maxFoundSec = this.MaxFoundSearchTime.TotalSeconds;
						found.Append( String.Format( " MaxFoundSearchTime:{0} sec MaxFoundDistance:{1}", maxFoundSec.ToString( "N0" ), this.MaxFoundDistance.ToString( "N0" ) ) );
						found.Append( String.Format( " {0}", this.FileName ) );
						TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, found.ToString() );
					}
					else {
						traceLevel = QTraceLevel.Max;
						previousSearchTime = this.SearchTimeSec;
						// A miss shrinks the budget only while throughput is below target, and
						// never below the time needed to move one block at target speed. For
						// example, starting from 60 s with decay 0.5, the budget becomes 30 s; an
						// 8,192-byte block at 1,048,576 B/s keeps a floor of about 0.008 s.
						if( throughput.BelowTargetThroughput ) {
							minSearchTime = (double) this.BlockLength / throughput.TargetThroughputUps;
							decayRate = Settings.CurrentSettings.InternalSettings.Block_SearchDecayRate;
							if( decayRate < 1e-3 ) {
								decayRate = BlockManager.DefaultSearchDecayRate;
							}
							this.SearchTimeSec = Math.Max( minSearchTime, this.SearchTimeSec * decayRate );
							traceLevel = QTraceLevel.Verbose;
						}
						if( TraceLog.BlkMgrSwitch.TraceEnb( traceLevel ) ) {
							summary = new StringBuilder( 512 );
							summary.Append( "QBlockSearch::Find(): Not Found-" );
							reason = String.Empty;
							// The reason is MaxRange when the whole range was scanned, and Timeout
							// when the budget ran out first.
							if( offset >= maxRange ) {
								reason = "MaxRange";
							}
							else if( timer.Done ) {
								elapsed = timer.TimerValue;
								reason = String.Format( "Timeout ({0})", DurationFormatter.FormatDuration( elapsed, 3 ) );
							}
							summary.Append( reason );
							if( (Double) previousSearchTime != this.SearchTimeSec ) {
								summary.Append( String.Format( " Reducing search time from {0} to {1} sec.", previousSearchTime.ToString( "0.0" ), this.SearchTimeSec.ToString( "0.0" ) ) );
							}
							summary.AppendFormat( " Offset:{0}", offset.ToString( "N0" ) );
							summary.AppendFormat( " MaxRange:{0}", maxRange.ToString( "N0" ) );
							summary.Append( String.Format( " Throughput Avg:{0}", SizeFormatter.FormatRate( throughput.GetCurrentThroughput(), "Bps" ) ) );
							summary.Append( String.Format( " Target:{0}", SizeFormatter.FormatRate( throughput.TargetThroughputUps, "Bps" ) ) );
							TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, traceLevel, summary.ToString() );
						}
					}
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// Reuses the window when it holds both the first and the last byte of the block and at
		/// least minCount bytes from seekIndex on. A minCount of -1 accepts any amount. Otherwise
		/// it refills from seekIndex. It returns bytes available from seekIndex, which is zero or
		/// negative past end of file, since the window bounds are then left unchanged.
		/// </summary>
		protected Int32 LoadBlock( Int64 seekIndex, Int64 minCount ) {
			bool needRead;
			Int64 streamLength;

			try {
				needRead = true;
				// Set before any read so that FileBfrCount and the later index lookups refer to
				// this position even when the window is reused.
				this.CurrentSeekIndex = seekIndex;
				if( CMath.InRange( seekIndex, this.BufferStart, this.BufferEnd ) && CMath.InRange( this.BlockLength + seekIndex - 1, this.BufferStart, this.BufferEnd ) ) {
					// A request larger than the whole window can never be met, so it fails with
					// 3501 instead of rereading.
					if( minCount > this.Buffer.Length ) {
						Int32 bufferLength = this.Buffer.Length;
						throw new BlockMgrException( 3501, String.Format( "QBlockMgr::GetBlock(): Cache overrun, Min Cache:{0}, Max Size:{1}", minCount.ToString(), bufferLength.ToString() ) );
					}
					if( this.FileBfrCount >= minCount ) {
						needRead = false;
					}
				}
				if( needRead ) {
					this.ReadFileBfr( seekIndex );
				}
			}
			catch( System.Exception ex ) {
				streamLength = this.Stream.Length;
				throw new BlockMgrException( 3506, String.Format( "Error obtaining block at {0} for {1} size {2}", seekIndex.ToString( "N0" ), this.FileName, streamLength.ToString( "N0" ) ), ex );
			}
			return this.FileBfrCount;
		}

		/// <summary>
		/// Copies the bytes at seekIndex into destination and returns how many were copied: the
		/// smaller of destination.Length and the bytes available in the window.
		/// </summary>
		public Int32 ReadBlock( Int64 seekIndex, Byte[] destination ) {
			Int32 count;
			Int32 available;

			available = this.LoadBlock( seekIndex, destination.Length );
			count = Math.Min( destination.Length, available );
			Array.Copy( this.Buffer, this.GetFileBufferIndex( seekIndex ), destination, 0, count );
			return count;
		}

		public Int32 LoadCurrentBlock() {
			return this.LoadBlock( this.CurrentSeekIndex, -1 );
		}

		public Int32 LoadBlockAt( Int64 seekIndex ) {
			return this.LoadBlock( seekIndex, -1 );
		}

		/// <summary>
		/// Moves exactly one block forward from the current position and loads it; it returns the
		/// same count as LoadBlockAt.
		/// </summary>
		public Int32 AdvanceBlock() {
			this.CurrentSeekIndex = (long) this.BlockLength + this.CurrentSeekIndex;
			return this.LoadBlockAt( this.CurrentSeekIndex );
		}

		public void UpdateCrc( QCrc crc ) {
			this.UpdateCrcRange( crc, this.BlockLength );
		}

		/// <summary>
		/// Adds count bytes from the current position to a running CRC, so the block must already
		/// be loaded.
		/// </summary>
		public void UpdateCrcRange( QCrc crc, Int32 count ) {
			crc.UpdateCRC32( this.Buffer, this.GetFileBufferIndex( this.CurrentSeekIndex ), count );
		}

		/// <summary>
		/// Prepares the window and resets all search state; the constructors and derived classes
		/// call it before anything else. A positive cacheSize gets a private buffer of that size.
		/// Otherwise the shared pool supplies one, and when it has none a fresh 8 MB buffer is
		/// allocated and PooledBuffer stays null, so Close won't check it in.
		/// </summary>
		protected void Initialize( System.IO.FileStream stream, Int32 blockSize, Int32 cacheSize ) {
			Byte[] fallbackBuffer;
			Byte[] cacheBuffer;

			this.FileName = String.Empty;
			this.Watchdog = null;
			this.BlockLength = blockSize;
			this.SearchIncrement = blockSize;
			if( cacheSize > 0 ) {
				this.PooledBuffer = null;
				cacheBuffer = new Byte[cacheSize];
				cacheBuffer.Initialize();
				this.Buffer = cacheBuffer;
			}
			else {
				if( BlockManager.SharedBufferPool == null ) {
					BlockManager.SharedBufferPool = new QBfrPool( BlockManager.PoolBufferSize, 1, 1 );
				}
				System.Threading.Monitor.Enter( BlockManager.SharedBufferPool );
				if( BlockManager.SharedBufferPool.PoolCount > 0 ) {
					this.PooledBuffer = BlockManager.SharedBufferPool.CheckOut();
					this.Buffer = this.PooledBuffer;
				}
				else {
					TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::Init(): {0} Bfr pool is dry. {1}", this.FileName, BlockManager.SharedBufferPool.Dump() );
					this.PooledBuffer = null;
					fallbackBuffer = new Byte[BlockManager.PoolBufferSize];
					fallbackBuffer.Initialize();
					this.Buffer = fallbackBuffer;
				}
				System.Threading.Monitor.Exit( BlockManager.SharedBufferPool );
			}
			this.BufferEnd = -1;
			this.BufferStart = -1;
			this.CurrentSeekIndex = -1;
			this.Stream = stream;
			if( this.Stream != null ) {
				System.IO.FileInfo info = new System.IO.FileInfo( this.Stream.Name );
				this.TotalFileLength = info.Length;
				this.FileName = CPath.GetFileName( this.Stream.Name );
			}
			this.ReadOffset = 0;
			this.RollingChecksumValid = false;
			this.RollingChecksumIndex = 0;
			this.MaxFoundDistance = 0;
			TimeSpan zero = default( TimeSpan );
			zero = new TimeSpan( 0 );
			this.MaxFoundSearchTime = zero;
			// The setting is in milliseconds; 15,000 gives 15 s, and 0 selects the 60 s default.
			Int32 maxSearchMsec = Settings.CurrentSettings.InternalSettings.Block_MaxSearchTimeMsec;
			if( maxSearchMsec == 0 ) {
				this.SearchTimeSec = BlockManager.DefaultMaxSearchTimeSec;
			}
			else {
				this.SearchTimeSec = (double) maxSearchMsec * 1e-3;
			}
			TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::Init(): {0} Size:{1}", this.FileName, this.TotalFileLength.ToString( "N0" ) );
		}

		/// <summary>
		/// Fills the window from SeekIndex with one Read of up to Buffer.Length bytes, so buffer
		/// index 0 becomes SeekIndex and BufferEnd is the last byte read. At or past the stream
		/// length it reads nothing, returns 0 and leaves the window as it was.
		/// </summary>
		protected virtual int ReadFileBfr( Int64 SeekIndex ) {
			int count = 0;
			System.DateTime start;

			if( SeekIndex < this.Stream.Length ) {
				// Buffer contents are about to change, so a rolling checksum from the old data
				// must not be updated incrementally.
				this.RollingChecksumValid = false;
				TimeSpan readElapsed;
				System.DateTime readEnd, readStart;
				TimeSpan seekElapsed;
				System.DateTime seekEnd;
				DateTime seekStart = System.DateTime.Now;
				start = seekStart;
				this.Stream.Seek( SeekIndex, System.IO.SeekOrigin.Begin );
				seekEnd = System.DateTime.Now;
				seekElapsed = seekEnd - start;
				Int32 bytes;
				double seekSec, readSec;
				TimeSpan readTime;
				double seekSeconds = (Double) seekElapsed.TotalSeconds;
				readStart = System.DateTime.Now;
				start = readStart;
				count = this.Stream.Read( this.Buffer, 0, this.Buffer.Length );
				readEnd = System.DateTime.Now;
				readElapsed = readEnd - start;
				readTime = readElapsed;
				this.BufferStart = SeekIndex;
				this.BufferEnd = this.BufferStart + count - 1;
				readSec = (Double) readTime.TotalSeconds;
				seekSec = (Double) seekSeconds;
				bytes = this.FileBfrCount;
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::ReadFileBfr(): Read File:{0}, SeekIndex:{1}{2}", this.FileName, SeekIndex.ToString( "N0" ), String.Format( ", #Bytes:{0}, SeekTime:{1} sec, ReadTime:{2} sec", bytes.ToString( "N0" ), seekSec.ToString( "0.00" ), readSec.ToString( "0.00" ) ) );
			}
			else {
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::ReadFileBfr(): eof {0}", this.DescribeState() );
			}
			return count;
		}

		/// <summary>
		/// Converts a file position into an index in Buffer, throwing 3508 when the result is
		/// negative or above BufferEnd.
		/// </summary>
		protected Int32 GetFileBufferIndex( Int64 position ) {
			Int32 index = (Int32) position - (Int32) this.BufferStart;

			if( !CMath.InRange( (long) index, 0L, this.BufferEnd ) ) {
				throw new BlockMgrException( 3508, String.Format( "QBlockMgr::GetFileBfrIndex(): Index out of range Index:{0}, Result:{1}", position.ToString(), index.ToString() ) );
			}
			return index;
		}

		/// <summary>
		/// Weak checksum of length bytes: the first byte times 2 plus the last byte, shifted left
		/// 22 bits, plus every byte strictly between them. For bytes a b c d, this gives ((2a + d)
		/// &lt;&lt; 22) + b + c, with UInt32 wrap-around.
		/// </summary>
		protected UInt32 ComputeChecksum( Byte[] data, Int32 start, Int32 length ) {
			UInt32 sum;
			Int32 index;
			Int32 last = length + start - 1;

			if( this.BlockLength > BlockManager.MaxChecksumBlockSize ) {
				throw new BlockMgrException( 3504, "QBlockMgr::BlockCheckSum(): illegal block size" );
			}
			sum = ( ( (UInt32) data[start] * 2 + (UInt32) data[last] ) * 4194304 );
			index = start + 1;
			if( index < last ) {
				do {
					sum = (UInt32) data[index] + sum;
					index = index + 1;
				} while( index < last );
			}
			return sum;
		}

		/// <summary>
		/// Computes the checksum for the block at buffer index start. When start is exactly one
		/// past the previous block, it updates the value instead of recomputing it: it replaces the
		/// shifted first/last terms, removes the new first byte from the middle sum and adds the
		/// old last byte to it. For a b c d becoming b c d e, this gives ((2b + e) &lt;&lt; 22) + c
		/// + d, the same as a full ComputeChecksum.
		/// </summary>
		protected UInt32 RollingChecksumAt( Int32 start, Int32 length ) {
			Int32 lastOffset = length - 1;

			if( this.RollingChecksumValid && start - this.RollingChecksumIndex == 1 ) {
				this.RollingChecksum = ( ( (UInt32) this.Buffer[start] * 2 + (UInt32) this.Buffer[length + start - 1] ) * 4194304 ) - ( (UInt32) ( this.Buffer[this.RollingChecksumIndex] ) << 23 ) - ( (UInt32) ( this.Buffer[this.RollingChecksumIndex + lastOffset] ) << 22 ) - (UInt32) this.Buffer[this.RollingChecksumIndex + 1] + (UInt32) this.Buffer[this.RollingChecksumIndex + lastOffset] + this.RollingChecksum;
				this.RollingChecksumIndex = start;
			}
			else {
				this.RollingChecksum = this.ComputeChecksum( this.Buffer, start, length );
				this.RollingChecksumValid = true;
				this.RollingChecksumIndex = start;
			}
			return this.RollingChecksum;
		}

		/// <summary>
		/// The CRC length is capped at the bytes available from the current position.
		/// </summary>
		protected UInt32 ComputeCrc( Int32 start, int length ) { return QCrc.CRC32( this.Buffer, start, Math.Min( length, this.FileBfrCount ) ); }
		/// <summary>
		/// Bytes buffered from CurrentSeekIndex to the end of the window, not from BufferStart.
		/// </summary>
		public Int32 FileBfrCount { get { return (Int32) this.BufferEnd - (Int32) this.CurrentSeekIndex + 1; } }
		/// <summary>
		/// The weak checksum and the CRC of the block at SeekIndex: TransformBlockSize bytes, or
		/// fewer at the end of the file. The block must be loaded.
		/// </summary>
		public UInt32 CheckSum { get { return this.ComputeChecksum( this.Buffer, this.GetFileBufferIndex( this.CurrentSeekIndex ), Math.Min( this.TransformBlockSize, this.FileBfrCount ) ); } }
		/// <summary>
		/// Covers TransformBlockSize bytes from the current position, capped by ComputeCrc at the
		/// bytes available.
		/// </summary>
		public UInt32 CRC { get { return this.ComputeCrc( this.GetFileBufferIndex( this.CurrentSeekIndex ), this.TransformBlockSize ); } }
		public Int64 SeekIndex { get { return this.CurrentSeekIndex; } }
		public Int32 BlockSize { get { return this.BlockLength; } }
		public virtual Int32 TransformBlockSize { get { return this.BlockLength; } }
		public Int64 FileSize { get { return this.TotalFileLength; } }
		/// <summary>
		/// Fractional when the file length is not a whole number of blocks.
		/// </summary>
		public double BlockCount { get { return (double) this.TotalFileLength / (double) this.BlockLength; } }
		public Int32 SearchOffsetIncr { get { return this.SearchIncrement; } set { this.SearchIncrement = value; } }

		/// <summary>
		/// Only suppresses finalization; it does not close anything, so Close must still be called.
		/// </summary>
		public void Dispose() {
			System.GC.SuppressFinalize( this );
		}

		public delegate void WatchdogCallback( Boolean ResetWatchdogTimer );
	}

	internal partial class TransformBlockManager : BlockManager
	{
		/// <summary>
		/// Supplies the offset conversions and decryption for both the window and single-block
		/// reads.
		/// </summary>
		protected HostFile CryptFile = null;
		protected Int32 TransformBlockLength;
		protected Byte[] DecryptBuffer;

		/// <summary>
		/// The base class releases the stream and window before decryption is ended on the host
		/// file.
		/// </summary>
		public override void Close() {
			base.Close();
			if( this.CryptFile != null ) {
				this.CryptFile.EndDecryption();
				this.CryptFile = null;
			}
		}

		/// <summary>
		/// Decrypts a single block at a plaintext position into destination through DecryptBuffer,
		/// leaving the shared window untouched. The encrypted offset is aligned down to a cipher
		/// block, and as many cipher blocks as fit DecryptBuffer are decrypted. The copy starts at
		/// the distance of seekIndex from that aligned start. For example, with the aligned block
		/// at plaintext 4,096 and seekIndex 5,000, copying starts at 904 for at most
		/// TransformBlockLength bytes.
		/// </summary>
		public Int32 GetDecryptedBlock( Int64 seekIndex, Byte[] destination ) {
			System.Text.StringBuilder trace;
			Int32 count;
			Int32 decrypted = 0;
			Int32 offset;
			Int64 alignedIndex, plainIndex;
			TimeSpan elapsed;
			System.DateTime end, start, now;
			double seconds;
			long encryptedIndex = this.CryptFile.ToEncryptedOffset( seekIndex, false );

			alignedIndex = this.CryptFile.AlignToBlock( encryptedIndex );
			// A position beyond the decrypted length fails with 3540. A position equal to the
			// length passes and yields no data when decrypted is 0.
			if( seekIndex > this.CryptFile.DecryptedLength ) {
				throw new BlockMgrException( 3540, String.Format( "QTransformBlockMgr::GetBlock2(): Illegal SeekIndex {0}.", seekIndex.ToString( "N0" ) ) );
			}
			now = System.DateTime.Now;
			start = now;
			decrypted = this.CryptFile.DecryptBlocks( alignedIndex, this.DecryptBuffer, 0, (Int32) this.CryptFile.ToBlockNumber( this.DecryptBuffer.Length ) );
			end = System.DateTime.Now;
			elapsed = end - start;
			System.TimeSpan decryptTime = elapsed;
			plainIndex = this.CryptFile.ToPlainOffset( alignedIndex );
			offset = (int) seekIndex - (int) plainIndex;
			count = Math.Min( this.TransformBlockLength, decrypted - offset );
			Debug.Assert( count + offset <= decrypted, "QTransformBlockMgr::GetBlock2(): Decrypt count" );
			Array.Copy( this.DecryptBuffer, offset, destination, 0, count );
			trace = new StringBuilder( 512 );
			trace.Append( "QTransformBlockMgr::GetBlock2():" );
			trace.AppendFormat( " File:{0}", this.FileName );
			trace.AppendFormat( " DecryptedSeekIndex:{0}", seekIndex.ToString( "N0" ) );
			trace.AppendFormat( " EcbSeekIndex:{0}", encryptedIndex.ToString( "N0" ) );
			trace.AppendFormat( " Bytes:{0}", decrypted.ToString( "N0" ) );
			seconds = decryptTime.TotalSeconds;
			trace.AppendFormat( " DecryptTime:{0}", seconds.ToString( "0.00" ) );
			TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, trace.ToString() );
			return count;
		}

		/// <summary>
		/// Fills the shared window with decrypted data instead of raw bytes. BufferStart is the
		/// plaintext offset of the aligned cipher block, which can lie before DecryptedSeekIndex,
		/// so LoadBlock's range check still finds the requested block inside the window. It returns
		/// 0 at the end of the decrypted data or of the encrypted file.
		/// </summary>
		protected override int ReadFileBfr( Int64 DecryptedSeekIndex ) {
			StringBuilder trace;
			Int64 alignedIndex;
			Int32 decrypted = 0;
			TimeSpan decryptTime, elapsed;
			DateTime end;
			Int32 blockCount;
			DateTime start, now;
			Int64 encryptedIndex = this.CryptFile.ToEncryptedOffset( DecryptedSeekIndex, false );

			alignedIndex = this.CryptFile.AlignToBlock( encryptedIndex );
			if( DecryptedSeekIndex < this.CryptFile.DecryptedLength && alignedIndex < this.CryptFile.Length ) {
				this.RollingChecksumValid = false;
				now = DateTime.Now;
				start = now;
				blockCount = (Int32) this.CryptFile.ToBlockNumber( this.Buffer.Length );
				decrypted = this.CryptFile.DecryptBlocks( alignedIndex, this.Buffer, 0, blockCount );
				end = DateTime.Now;
				elapsed = end - start;
				decryptTime = elapsed;
				this.BufferStart = this.CryptFile.ToPlainOffset( alignedIndex );
				this.BufferEnd = this.BufferStart + decrypted - 1;
				trace = new StringBuilder( 512 );
				trace.Append( "QTransformBlockMgr::ReadFileBfr():" );
				trace.AppendFormat( " File:{0}", this.FileName );
				trace.AppendFormat( " DecryptedSeekIndex:{0}", DecryptedSeekIndex.ToString( "N0" ) );
				trace.AppendFormat( " EcbSeekIndex:{0}({1})", encryptedIndex.ToString( "N0" ), alignedIndex.ToString( "N0" ) );
				Int32 bytes = this.FileBfrCount;
				trace.AppendFormat( " Bytes:{0}", bytes.ToString( "N0" ) );
				trace.AppendFormat( " DecryptTime:{0}", DurationFormatter.FormatDuration( decryptTime, 3 ) );
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, trace.ToString() );
			}
			else {
				TraceLog.WriteSwitch( TraceLog.BlkMgrSwitch, QTraceLevel.Verbose, "QBlockMgr::ReadFileBfr(): eof {0}", this.DescribeState() );
			}
			return decrypted;
		}

		public HostFile HostFile { get { return this.CryptFile; } }
		/// <summary>
		/// Lets CheckSum and CRC cover the transform block length instead of the search block
		/// length.
		/// </summary>
		public override Int32 TransformBlockSize { get { return this.TransformBlockLength; } }

		public void Dispose5() {
			System.GC.SuppressFinalize( this );
		}
	}
}
