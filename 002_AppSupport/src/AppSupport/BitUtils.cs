/*
 * Static helpers for clamping and range tests, bit masking, bool and int conversion, splitting a
 * 32-bit value into 16-bit halves, and a CRC-32 style checksum over a string. The static
 * constructor fills crcTable with fourteen bit positions. ComputeCrcTableEntry rebuilds the
 * polynomial from them on every call, and ComputeCrc32 feeds the low byte of each character
 * through it.
 */
namespace AppSupport
{
	using System;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using QUtils;
	using QThreading;

	internal class BitUtils
	{
		/// <summary>
		/// Bit positions read by ComputeCrcTableEntry: entry n sets bit 31-n of the polynomial, so
		/// 0 sets the top bit and 26 sets bit 5.
		/// </summary>
		protected static byte[] crcTable = new byte[14];


		public static int Clamp( int value, int min, int max )
		{
			if ( value < min )
				value = min;
			else if ( value > max )
				value = max;

			return value;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsInRange( int value, int lower, int Upper )
		{
			bool	inRange = false;
			if ( value >= lower && value <= Upper )
				inRange = true;
			return inRange;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsBitSet( uint value, uint Bits )
		{
			return (value & Bits) != 0;
		}

		public static uint SetBits( uint value, uint bits )
		{
			return value | bits;
		}

		public static uint ClearBits( uint value, uint bits )
		{
			return ~bits & value;
		}

		public static int BoolToInt( [MarshalAs(UnmanagedType.U1)] bool flag )
		{
			int	result = 0;
			if (flag)
				result = 1;

			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IntToBool( int Value )
		{
			bool	result = false;
			if ( Value != 0 )
				result = true;

			return result;
		}

		public static ushort HighWord( uint value )
		{
			// For 0x12345678 this gives 0x1234, and LowWord gives 0x5678.
			return (ushort)(value>>16);
		}

		public static ushort LowWord( uint value )
		{
			return (UInt16)((value)&0x0ffff);
		}

		protected static uint ComputeCrcTableEntry( byte value )
		{
			uint	entry;
			int	i;
			uint polynomial;
			uint bitCount;

			polynomial = 0;
			i = 0;
			for ( i = 0; i < crcTable.Length; i++ )
				polynomial |= (uint)1 << (31-crcTable[i]);

			entry = value;
			// Eight right shifts, one for each bit of the input byte; the polynomial is XORed in
			// whenever the bit shifted out is set.
			for ( bitCount = 8; bitCount > 0; bitCount-- )
			{
				if ( (entry&1) != 0 )
					entry = (entry>>1) ^ polynomial;
				else
					entry >>= 1;
			}

			return entry;
		}

		public static uint ComputeCrc32( string text )
		{
			int	i;
			uint	crc = UInt32.MaxValue;

			for ( i = 0; i < text.Length; i++ )
			{
				// Only the low byte of each character enters the checksum. An empty string returns
				// 0, because the final complement of UInt32.MaxValue is 0.
				byte	index = (byte)((char)text[i]^crc);
				crc = ComputeCrcTableEntry(index) ^ (crc >> 8);
			}
			return ~crc;
		}
	
		static BitUtils()
		{
			crcTable[0] = 0;
			crcTable[1] = 1;
			crcTable[2] = 2;
			crcTable[3] = 4;
			crcTable[4] = 5;
			crcTable[5] = 7;
			crcTable[6] = 8;
			crcTable[7] = 10;
			crcTable[8] = 11;
			crcTable[9] = 12;
			crcTable[10] = 16;
			crcTable[11] = 22;
			crcTable[12] = 23;
			crcTable[13] = 26;
		}
	}
}
