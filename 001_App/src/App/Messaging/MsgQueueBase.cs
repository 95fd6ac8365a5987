using System;
using System.Text;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// Thread-safe circular byte queue under MessageQueue. Head is the index of the oldest byte,
	/// and every operation runs under SyncRoot. The three events follow the content after each
	/// change: DataAvailable while any byte is queued, SpaceAvailable while one whole default
	/// message fits, MsgReady while a complete message waits at the head.
	/// </summary>
	internal class MsgQueueBase
	{
		public object SyncRoot;
		public string QueueName;
		public int Head;
		protected byte[] Buffer;
		protected int Used;

		protected ManualResetEvent DataEvent;
		protected ManualResetEvent SpaceEvent;
		protected ManualResetEvent ReadyEvent;

		public MsgQueueBase( int size )
		{
			SyncRoot = new object();
			QueueName = string.Empty;
			Buffer = new byte[ size ];
			Head = 0;
			Used = 0;
			DataEvent = new ManualResetEvent( false );
			SpaceEvent = new ManualResetEvent( true );
			ReadyEvent = new ManualResetEvent( false );
		}

		public int Count()
		{
			lock ( SyncRoot )
			{
				return Used;
			}
		}

		public int FreeSpace()
		{
			lock ( SyncRoot )
			{
				return Buffer.Length - Used;
			}
		}

		/// <summary>
		/// The byte at offset ofst from the head. The caller checks that it is queued.
		/// </summary>
		public byte PeekByte( uint ofst )
		{
			lock ( SyncRoot )
			{
				return Buffer[ ( Head + (int)ofst ) % Buffer.Length ];
			}
		}

		/// <summary>
		/// The byte at position start + ofst of the ring, as an int.
		/// </summary>
		public int PeekAt( int start, int ofst )
		{
			lock ( SyncRoot )
			{
				return Buffer[ ( start + ofst ) % Buffer.Length ];
			}
		}

		/// <summary>
		/// Little-endian int at offset ofst from the head.
		/// </summary>
		protected int PeekInt( int ofst )
		{
			int value = 0;
			for ( int i = 3; i >= 0; i-- )
			{
				value = ( value << 8 ) | Buffer[ ( Head + ofst + i ) % Buffer.Length ];
			}
			return value;
		}

		/// <summary>
		/// Appends all of bytes or nothing. Returns the count queued, or -1 when it does not fit.
		/// </summary>
		public int Put( byte[] bytes )
		{
			return Put( bytes, bytes.Length );
		}

		public int Put( byte[] bytes, int len )
		{
			lock ( SyncRoot )
			{
				if ( len > Buffer.Length - Used )
				{
					return -1;
				}
				int tail = ( Head + Used ) % Buffer.Length;
				int first = Math.Min( len, Buffer.Length - tail );
				Array.Copy( bytes, 0, Buffer, tail, first );
				Array.Copy( bytes, first, Buffer, 0, len - first );
				Used += len;
				UpdateEvents();
				return len;
			}
		}

		/// <summary>
		/// Removes up to len bytes into bytes and returns the count removed.
		/// </summary>
		public int Get( byte[] bytes, int len )
		{
			return Read( bytes, len, true, 0 );
		}

		/// <summary>
		/// Copies up to len bytes starting ofst bytes after the head. With remove set the bytes
		/// from the head up to the end of the copy leave the queue.
		/// </summary>
		public int Read( byte[] bytes, int len, bool remove, int ofst )
		{
			lock ( SyncRoot )
			{
				int count = Math.Max( 0, Math.Min( len, Used - ofst ) );
				int start = ( Head + ofst ) % Buffer.Length;
				int first = Math.Min( count, Buffer.Length - start );
				Array.Copy( Buffer, start, bytes, 0, first );
				Array.Copy( Buffer, 0, bytes, first, count - first );
				if ( remove )
				{
					Skip( ofst + count );
				}
				return count;
			}
		}

		protected void Skip( int len )
		{
			Head = ( Head + len ) % Buffer.Length;
			Used -= len;
			if ( 0 == Used )
			{
				Head = 0;
			}
			UpdateEvents();
		}

		/// <summary>
		/// The size of the message at the head, header length field plus trailer, when the whole
		/// message is queued; otherwise 0.
		/// </summary>
		public int GetMsgSize()
		{
			lock ( SyncRoot )
			{
				int msgSize = 0;
				if ( Used >= Message2.MinMsgSize )
				{
					int msgLen = Message2.AddTrailerSize( PeekInt( Message2.MsgHdrLenOffset ) );
					if ( msgLen >= Message2.MinMsgSize && Used >= msgLen )
					{
						msgSize = msgLen;
					}
				}
				return msgSize;
			}
		}

		protected void UpdateEvents()
		{
			if ( Used > 0 )
				DataEvent.Set();
			else
				DataEvent.Reset();

			if ( Buffer.Length - Used >= Math.Min( Buffer.Length, Message2.DefaultHeaderSize() ) )
				SpaceEvent.Set();
			else
				SpaceEvent.Reset();

			if ( GetMsgSize() > 0 )
				ReadyEvent.Set();
			else
				ReadyEvent.Reset();
		}

		public QTraceSwitch GetTraceSwitch()
		{
			return TraceLog.ConnectSwitch;
		}

		public string Describe()
		{
			StringBuilder sb = new StringBuilder( 128 );
			lock ( SyncRoot )
			{
				sb.AppendFormat( "Queue {0}", QueueName );
				sb.AppendFormat( " Cnt:{0}", Used.ToString( "N0" ) );
				sb.AppendFormat( " Free:{0}", ( Buffer.Length - Used ).ToString( "N0" ) );
				sb.AppendFormat( " Head:{0}", Head.ToString() );
			}
			return sb.ToString();
		}
	}
}
