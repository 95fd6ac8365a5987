/*
 * Describes file blocks by offset, checksum and CRC, and packs them for exchange. QBlockInfo holds
 * one block's three values. QBlockInfoArr converts an array of them to and from 16-byte records
 * through its Items property, the one public member XML serialization sees. QBlockMatchInfo is a
 * message whose Action says how to read its fields: either a request for a run of block records or
 * a payload buffer.
 */
using System;
using System.Text;
using System.Xml.Serialization;

//============================================================================
	#region class QBlockInfo
	[System.Serializable]
	public class QBlockInfo
	{
		protected long	SeekIndexValue;
		protected UInt32 CheckSumValue;
		protected UInt32 CrcValue;

		//----------------------------------------------------------------------------
		public string Dump()
		{
			StringBuilder sb = new StringBuilder( 128 );
			sb.Append( "QBlockInfo" );
			sb.AppendFormat( " SeekIndex:{0}", SeekIndexValue.ToString( "N0" ) );
			sb.AppendFormat( " CS:{0}", QChecksum.DumpChecksum(CheckSumValue) );
			sb.AppendFormat( " Crc:{0}", QCrc.DumpCrc(CrcValue) );
			return sb.ToString();
		}

		//============================================================================
		public long SeekIndex
		{
			get { return SeekIndexValue; }
			set { SeekIndexValue = value; }
		}

		public UInt32 CheckSum
		{
			get { return CheckSumValue; }
			set { CheckSumValue = value; }
		}

		public UInt32 CRC
		{
			get { return CrcValue; }
			set { CrcValue = value; }
		}

		//Static member function
		[XmlIgnore()]
		public static int BinarySize
		{
			// 8 + 4 + 4 = 16 bytes: seek offset, checksum and CRC, in that order within Items.
			get { return sizeof(UInt64) + sizeof(UInt32) + sizeof(UInt32); }
		}

		//----------------------------------------------------------------------------
		public QBlockInfo( long SeekIndex, UInt32 ChkSum, UInt32 crc )
		{
			   SeekIndexValue = SeekIndex;
			   CheckSumValue = ChkSum;
			   CrcValue = crc;
		}
		public QBlockInfo() {}

		//----------------------------------------------------------------------------
		public void __dtor()
		{
			System.GC.SuppressFinalize(this);
		}

	}

#endregion QBlockInfo

//============================================================================
#region class QBlockInfoArr
	[System.Serializable]
	public class QBlockInfoArr
	{
		protected QBlockInfo [] BlockInfos;

		//============================================================================
		public static int GetMaxSerializeItems( int PayloadSize )
		{
			// Counts the whole records that fit; 8192 bytes give 512 and an 8 MB buffer gives
			// 524,288, with any remainder dropped.
			return PayloadSize/QBlockInfo.BinarySize;
		}

		//============================================================================
		public byte [] Items
		{
			set
			{
				// Expects a length that is a multiple of BinarySize; each record is read at
				// offsets 0, 8 and 12 within its 16 bytes, and the offset is converted from UInt64
				// to long.
				int nItemSz = QBlockInfo.BinarySize;
				BlockInfos = new QBlockInfo[ value.Length/nItemSz ];
				int k = 0;
				for( int i=0; i<value.Length; i = i+nItemSz )
				{
					QBlockInfo pbi = new QBlockInfo( (long)CMath.GetUInt64(value,i),
							CMath.GetUInt32( value, i+8 ),
							CMath.GetUInt32( value, i+12 ) );
					BlockInfos[k] = pbi;
					k = k + 1;
				}
			}
			get
			{
				int i;
				// Writes the layout the setter reads: eight bytes of offset, then four of
				// checksum, then four of CRC per record, one byte at a time through CMath.
				byte [] DataArr = new byte [ BlockInfos.Length * QBlockInfo.BinarySize ];
				DataArr.Initialize();
				i = 0;
				for( int k=0; k<BlockInfos.Length; k = k+1 )
				{
					QBlockInfo pbi = BlockInfos[k];
					for( int m=0; m<8; m = m+1, i = i+1 )
						DataArr[i] = CMath.GetUInt64Byte( (UInt64)pbi.SeekIndex, m );
					for( int m=0; m<4; m = m+1, i = i+1 )
						DataArr[i] = CMath.GetUInt32Byte( pbi.CheckSum, m );
					for( int m=0; m<4; m = m+1, i = i+1 )
						DataArr[i] = CMath.GetUInt32Byte( pbi.CRC, m );
				}
				return DataArr;
			}
		}

		//============================================================================
		[XmlIgnore()]
		public QBlockInfo [] BlockInfoArr
		{ get { return BlockInfos; } }

		//----------------------------------------------------------------------------
		[XmlIgnore()]
		public QBlockInfo this[int i]
		{ get { return BlockInfos[i]; } set { BlockInfos[i] = value; } }

		//============================================================================
		public QBlockInfoArr( byte [] TheItems )
		{
			// Parses the packed bytes through the Items setter.
			Items = TheItems;
		}
		public QBlockInfoArr( int Size )
		{
			   // Entries start out null and have to be filled through the indexer before Items is
			   // read.
			   BlockInfos = new QBlockInfo[Size];
		}
		/// <summary>
		/// Leaves BlockInfos null; XmlSerializer uses this constructor and then fills the array
		/// through Items.
		/// </summary>
		public QBlockInfoArr() {}

		//----------------------------------------------------------------------------
		public void __dtor()
		{
			System.GC.SuppressFinalize(this);
		}

	}
#endregion QBlockInfoArr
//----------------------------------------------------------------------------
	#region class QBlockMatchInfo
	[System.Serializable]
	public class QBlockMatchInfo
	{
		//========================================================
		public enum BlockMatchAction { BMA_None=0, BMA_Miss=1, BMA_Hit=2, BMA_Done=3, BMA_Request=10 };
		public BlockMatchAction m_Action;
		public long m_SeekIndex;
		/// <summary>
		/// Holds a block count for BMA_Request and a payload byte count for BMA_Miss.
		/// </summary>
		public int m_Count;
		[XmlIgnore()]
		public byte [] m_pData;		//Payload, not serialized as need smaller blocks

		//----------------------------------------------------------------------------
		public string Dump()
		{
			StringBuilder sb = new StringBuilder( 512 );
			sb.Append( "QBlockMatchInfo" );
			sb.Append( string.Format( " Action:{0}", m_Action.ToString() ) );
			sb.Append( string.Format( " SeekIndex:{0}", m_SeekIndex.ToString( "N0" ) ) );
			sb.Append( string.Format( " Count:{0}", m_Count.ToString( "N0" ) ) );
			return sb.ToString();
		}

		//----------------------------------------------------------------------------
		protected void InitializeData( int PayloadSize )
		{
			m_Action = BlockMatchAction.BMA_None;
			m_SeekIndex = 0;
			// m_Count becomes the payload size, and zeroed bytes are allocated only when it is
			// positive; 0 or less leaves m_pData null.
			m_Count = PayloadSize;
			m_pData = null;
			if( m_Count > 0 )
			{
				byte [] bytes = new byte[m_Count];
				bytes.Initialize();
				m_pData = bytes;	//Alloc Payload Chunk
			}
		}

		//----------------------------------------------------------------------------
		//Copy Constructor, payload not copied
		public QBlockMatchInfo( QBlockMatchInfo pOther )
		{
			InitializeData( 0 );
			m_Action = pOther.m_Action;
			m_SeekIndex = pOther.m_SeekIndex;
			m_Count = pOther.m_Count;	//Payload count only valid with some Actions
		}

		//----------------------------------------------------------------------------
		//Other Constructors
		public QBlockMatchInfo( long SeekIndex, int BlockCount )
		{
			InitializeData( 0 );
			// Used for block-info requests; GetBlockRequest2 builds one for up to a full burst of
			// blocks at the request cursor, with no payload allocated.
			m_Action = BlockMatchAction.BMA_Request;
			m_SeekIndex = SeekIndex;
			m_Count = BlockCount;
		}

		//----------------------------------------------------------------------------
		public QBlockMatchInfo( int DataCount )
		{
			// Allocates DataCount bytes and marks the message as a miss that carries that payload.
			InitializeData( DataCount );
			m_Action = BlockMatchAction.BMA_Miss;
		}

		//----------------------------------------------------------------------------
		public QBlockMatchInfo()
		{
			// Sets all defaults: BMA_None, offset 0, count 0 and no payload.
			InitializeData( 0 );
		}

		//----------------------------------------------------------------------------
		public void __dtor()
		{
			System.GC.SuppressFinalize(this);
		}
	}
	#endregion QBlockMatchInfo

//****************************EndOfFile***************************************
