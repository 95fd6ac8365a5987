using System.Runtime.InteropServices;

namespace App.Messaging
{
	/// <summary>
	/// The 32-byte message header, little-endian, as Message2 and AppSupport.MessageBuffer read it
	/// by offset. Cmd: bits 0-7 command code, bit 10 burst, 11 cancel, 12 encrypted, 13 response
	/// done, 14 reply (directory service), 15 response. HdrLen is the payload length plus 24, so a
	/// whole message is HdrLen + 8 bytes. PayloadUnits: low 8 bits the payload limit in 4 KB
	/// units. Version: bits 0-14 the protocol level, bit 15 set on a new session request.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, Pack = 1 )]
	internal struct MsgHeaderType
	{
		public ushort Cmd;			// 0
		public ushort SubCmd;		// 2
		public int HdrLen;			// 4
		public int Reserved;		// 8
		public int SessionId;		// 12
		public ushort PayloadUnits;	// 16
		public ushort Version;		// 18
		public int Sequence;		// 20
		public uint Crc;			// 24, CRC-32 of the payload
		public uint Marker;			// 28, 0xF000F000 below protocol level 15
	}

	/// <summary>
	/// The header as raw bytes or as fields.
	/// </summary>
	[StructLayout( LayoutKind.Explicit, Size = 32 )]
	internal unsafe struct MessageUnion
	{
		[FieldOffset( 0 )]
		public MsgHeaderType Header;
		[FieldOffset( 0 )]
		public fixed byte Bytes[ 32 ];
	}
}
