using System;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// The raw-byte side of the message queue (what a connection moves between sockets and
	/// queues) and its wait events. Each queue gets its own session cipher with a fresh key and
	/// IV; the connection later keys both directions alike.
	/// </summary>
	internal partial class MessageQueue
	{
		public MessageQueue( int size )
			: base( size )
		{
			MsgBuffer = new byte[ Message2.DefaultHeaderSize() ];
			Encryptor = new MessageEncryptor();
		}

		public string Name
		{
			get { return QueueName; }
			set { QueueName = value; }
		}

		/// <summary>
		/// Set while any byte is queued.
		/// </summary>
		public ManualResetEvent DataAvailableEvent
		{
			get { return DataEvent; }
		}

		/// <summary>
		/// Set while a whole default-size message fits.
		/// </summary>
		public ManualResetEvent SpaceAvailableEvent
		{
			get { return SpaceEvent; }
		}

		/// <summary>
		/// Set while a complete message waits at the head.
		/// </summary>
		public ManualResetEvent MsgReadyEvent
		{
			get { return ReadyEvent; }
		}

		/// <summary>
		/// The host side's name for MsgReadyEvent.
		/// </summary>
		public ManualResetEvent MessageInEvent
		{
			get { return ReadyEvent; }
		}

		/// <summary>
		/// Queues the first len bytes of bytes, all or nothing; returns the count queued or -1.
		/// </summary>
		public int Enqueue( byte[] bytes, int len )
		{
			return Put( bytes, len );
		}

		/// <summary>
		/// Removes up to len bytes, whole messages or not, and returns the count removed.
		/// </summary>
		public int Dequeue( byte[] bytes, int len )
		{
			return Get( bytes, len );
		}

		public bool IsEmpty()
		{
			return 0 == Count();
		}

		public int EmptySpace()
		{
			return FreeSpace();
		}

		public int FullSpace()
		{
			return Count();
		}

		public int SpaceAvailable()
		{
			return FreeSpace();
		}

		/// <summary>
		/// The number of complete messages queued.
		/// </summary>
		public int PendingCount()
		{
			lock ( SyncRoot )
			{
				int count = 0;
				int ofst = 0;
				while ( Used - ofst >= Message2.MinMsgSize )
				{
					int msgLen = Message2.AddTrailerSize( PeekInt( ofst + Message2.MsgHdrLenOffset ) );
					if ( msgLen < Message2.MinMsgSize || msgLen > Used - ofst )
					{
						break;
					}
					count++;
					ofst += msgLen;
				}
				return count;
			}
		}

		/// <summary>
		/// Header length field plus trailer of the message at the head, complete or not.
		/// </summary>
		public ushort PeekHeaderLength()
		{
			lock ( SyncRoot )
			{
				if ( Used < Message2.MinMsgSize )
				{
					return 0;
				}
				return (ushort)Message2.AddTrailerSize( PeekInt( Message2.MsgHdrLenOffset ) );
			}
		}

		/// <summary>
		/// Drops the complete message at the head, if there is one.
		/// </summary>
		public void DiscardMsg()
		{
			lock ( SyncRoot )
			{
				int msgSize = GetMsgSize();
				if ( msgSize > 0 )
				{
					Skip( msgSize );
				}
			}
		}
	}
}
