using System;
using System.Collections;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// A byte buffer that grows on demand. Count is the number of bytes appended; Length is the
	/// size of Bfr, and setting it makes Bfr at least that large. With PreserveData set a grown
	/// buffer keeps its contents, otherwise it starts zeroed.
	/// </summary>
	internal class QBfr
	{
		protected byte[] Buffer;
		protected int Used;
		protected bool Preserve;

		public QBfr( int Size, bool PreserveData )
		{
			Buffer = new byte[ Math.Max( Size, 0 ) ];
			Used = 0;
			Preserve = PreserveData;
		}

		public byte[] Bfr
		{
			get { return Buffer; }
		}

		public int Length
		{
			get { return Buffer.Length; }
			set
			{
				if ( value > Buffer.Length )
				{
					byte[] bytes = new byte[ value ];
					if ( Preserve )
					{
						Array.Copy( Buffer, 0, bytes, 0, Used );
					}
					else
					{
						Used = 0;
					}
					Buffer = bytes;
				}
			}
		}

		public int Count
		{
			get { return Used; }
		}

		public int SpaceRemaining
		{
			get { return Buffer.Length - Used; }
		}

		public void Clear()
		{
			Used = 0;
		}

		/// <summary>
		/// Appends len bytes of src from idx, growing the buffer if they do not fit.
		/// </summary>
		public void Append( byte[] src, int idx, int len )
		{
			if ( len > SpaceRemaining )
			{
				byte[] bytes = new byte[ Used + len ];
				Array.Copy( Buffer, 0, bytes, 0, Used );
				Buffer = bytes;
			}
			Array.Copy( src, idx, Buffer, Used, len );
			Used += len;
		}
	}

	/// <summary>
	/// A pool of equal-sized byte buffers. It starts with InitialCount buffers and keeps at most
	/// MaxCount checked in. CheckOut hands out a new buffer when the pool is dry, and CheckIn drops
	/// buffers of another size or beyond MaxCount.
	/// </summary>
	internal class QBfrPool
	{
		protected int BufferSize;
		protected int MaxCount;
		protected Stack Pool;
		protected int OutCount;

		public QBfrPool( int BufferSize, int InitialCount, int MaxCount )
		{
			this.BufferSize = BufferSize;
			this.MaxCount = Math.Max( MaxCount, InitialCount );
			Pool = new Stack( this.MaxCount );
			for ( int i = 0; i < InitialCount; i++ )
			{
				Pool.Push( new byte[ BufferSize ] );
			}
			OutCount = 0;
		}

		public int PoolCount
		{
			get
			{
				lock ( Pool )
				{
					return Pool.Count;
				}
			}
		}

		public byte[] CheckOut()
		{
			lock ( Pool )
			{
				OutCount++;
				if ( Pool.Count > 0 )
				{
					return (byte[])Pool.Pop();
				}
				return new byte[ BufferSize ];
			}
		}

		public void CheckIn( byte[] bfr )
		{
			lock ( Pool )
			{
				OutCount--;
				if ( null != bfr && bfr.Length == BufferSize && Pool.Count < MaxCount )
				{
					Pool.Push( bfr );
				}
			}
		}

		public string Dump()
		{
			StringBuilder sb = new StringBuilder( 64 );
			lock ( Pool )
			{
				sb.AppendFormat( "BfrPool Size:{0}", BufferSize.ToString( "N0" ) );
				sb.AppendFormat( " Avail:{0}", Pool.Count.ToString() );
				sb.AppendFormat( " Out:{0}", OutCount.ToString() );
			}
			return sb.ToString();
		}
	}
}
