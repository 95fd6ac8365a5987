/*
 * Builds, parses, checks and encrypts framed protocol messages made of a 32-byte header held in
 * unmanaged memory and a managed payload array. Header fields are read and written through pointer
 * offsets: a command word with flag bits at 0, a subcommand at 2, a length field at 4, a session
 * id at 12, payload tuning and version at 16, a sequence field at 20, a payload CRC at 24 and a
 * marker at 28. SetPayload grows the payload array via GetPayloadBfr, updates the length field and
 * stores the CRC, while ToBytes and FromBytes turn the frame into a single array and back, each
 * calling Validate. The command, archive, authentication and error helpers build on these
 * primitives together with the class's serialization helpers. The static sequence counter and CRC
 * switch are shared by every instance, and Dispose or the finalizer frees the unmanaged header.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;

#endregion



namespace App.Messaging
{
#region Types

/// <summary>
/// Message frame: a 32 byte unmanaged header followed by a managed payload buffer.
/// </summary>
internal partial class Message2
{
        #region Public Data

        /// <summary>
        /// Shared by all instances; each header initialized on the non-extended path of InitHeader
        /// takes the current value as its sequence field at offset 20 and advances it, so values
        /// start at 1.
        /// </summary>
        public static uint SequenceCounter = 1;

        #endregion

        #region Statics/Constants
    
        /// <summary>
        /// Static switch read by Validate; when false the payload CRC check is skipped for every
        /// message. Set through CrcEnb.
        /// </summary>
        protected static bool CrcActive = true;

        #endregion
        #region Non-Public Data

        /// <summary>
        /// Unsafe Pointer to the unmanaged message header.
        /// </summary>
        protected unsafe MessageUnion* MessageBuffer;
        /// <summary>
        /// Payload Data Length.
        /// </summary>
        protected int PayloadCapacity;

        /// <summary>
        /// Managed byte array holding the message payload.
        /// </summary>
        protected byte[] PayloadBuffer;


        #endregion

        #region Static Methods

        /// <summary>
        /// Payload ceiling for an existing message, chosen by whether its header version is 15 or
        /// more.
        /// </summary>
        protected static int PayloadLimitFor( Message2 msg )
        {
            return PayloadLimitFor( msg.SupportsMsgEnh4 );
        }

        /// <summary>
        /// Example: true gives 1044480 bytes (255 units of 4096), false gives the 4032-byte
        /// default.
        /// </summary>
        protected static int PayloadLimitFor( [MarshalAs( UnmanagedType.U1 )] bool useExtendedPayload )
        {
            return useExtendedPayload ? 1044480 : 4032;
        }

        public static int HeaderLimitFor( Message2 msg )
        {
            return HeaderLimitFor( msg.SupportsMsgEnh4 );
        }

        /// <summary>
        /// Unlike PayloadLimitFor, the extended case here is 32768 rather than 1044480;
        /// GetPayloadBfr compares requests against this value to decide when to add encryption
        /// padding.
        /// </summary>
        public static int HeaderLimitFor( [MarshalAs( UnmanagedType.U1 )] bool useExtendedPayload )
        {
            return useExtendedPayload ? 32768 : 4032;
        }

        /// <summary>
        /// Example: 32768 + 32, plus the encryptor's default padding.
        /// </summary>
        public static int DefaultHeaderSize()
        {
            return TotalHeaderSize( true, true );
        }

        /// <summary>
        /// Adds the 32-byte frame header and, when encrypted, the encryptor's padding to the limit.
        /// Example: TotalHeaderSize(false, false) is 4032 + 32 = 4064.
        /// </summary>
        public static int TotalHeaderSize( [MarshalAs( UnmanagedType.U1 )] bool useExtendedPayload, [MarshalAs( UnmanagedType.U1 )] bool encrypted )
        {
            int maxMsgSize = HeaderLimitFor( useExtendedPayload ) + 32;
            if( encrypted )
                maxMsgSize += MessageEncryptor.DfltEncryptionPadding;
            return maxMsgSize;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public static bool IsValidCmdHeader( ushort CmdHdr )
        {
            // Only the low byte carries the command code; flag bits in the high byte are masked
            // off. The code must lie at or above EndInternal, below Max, and outside the response
            // range tested by CMath.InRange.
            CommandCode cmdCode = ( CommandCode )( CmdHdr & 0x00FF );
            var isValid = ( cmdCode >= CommandCode.EndInternal )
                && ( cmdCode < CommandCode.Max )
                && !( CMath.InRange( ( int )cmdCode, ( int )CommandCode.ResponseLow, ( int )CommandCode.ResponseHigh ) );

            return isValid;
            
        }

        /// <summary>
        /// The length field leaves out 8 bytes of the frame, so adding 8 gives the whole frame.
        /// Example: length field 124 gives a 132-byte frame.
        /// </summary>
        public static int AddTrailerSize( int payloadLen )
        {
            return payloadLen + 8;
        }

        /// <summary>
        /// The length field counts the payload plus 24; with the 8 added by AddTrailerSize this
        /// makes the payload plus the 32-byte header. Example: a 100-byte payload gives 124; an
        /// empty payload gives 24.
        /// </summary>
        protected static int AddHeaderSize( int payloadLen )
        {
            return payloadLen + 24;    
        }

        protected static int SubtractHeaderSize( int msgSize )
        {
            return msgSize - 24;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        protected static bool IsValidMsgLength( ushort MsgLen )
        {
            var valid = true;
            // Accepts 24 (an empty payload) through 24 + 1044480.
            if( MsgLen < AddHeaderSize( 0 ) || MsgLen > AddHeaderSize( 1044480 ) )
                valid = false;
            return valid;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public static bool IsValidMsgHdrLen( ushort MsgLen )
        {
            // Takes a whole-frame size, removes the 8 bytes not counted by the length field and
            // applies IsValidMsgLength; a 32-byte frame therefore passes as an empty message.
            return IsValidMsgLength( ( ushort )( MsgLen - 8 ) );
        }



        [return: MarshalAs( UnmanagedType.U1 )]
        public static bool HasResponseFlag( CommandCode Cmd )
        {
            // Flag bits in the 16-bit command word: 15 response, 10 burst, 11 cancel, the same
            // bits read by Response, HasBurstBit and CancelOp on an instance.
            return ( ( ( int )Cmd >> 15 ) & 0x0001 ) > 0;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public static bool HasBurstFlag( CommandCode Cmd )
        {
            return ( ( ( int )Cmd >> 10 ) & 0x0001 ) > 0;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public static bool HasCancelFlag( CommandCode Cmd )
        {
            return ( ( ( int )Cmd >> 11 ) & 0x0001 ) > 0;
        }


        #endregion

        #region Setup/Teardown

        /// <summary>
        /// Allocates the header and sets the payload tuning from MaxPayload; throws
        /// MsgQueueException 4223 above 1044480.
        /// </summary>
        public Message2( int MaxPayload )
        {
            AllocateMessage( MaxPayload );
        }

        public Message2()
        {
            // Default payload ceiling of 4032 bytes.
            AllocateMessage( HeaderLimitFor( false ) );
        }

        protected void ReleasePayload()
        {
            if( PayloadBuffer != null )
            {
                PayloadBuffer = null;
                PayloadBuffer = null;
            }
        }



        /// <summary>
        /// The unmanaged header is allocated first and owned by this instance until Dispose. The
        /// size check follows; on success the header is zeroed and initialized on the non-extended
        /// path, which assigns the next sequence number, sets version 15 and stores maxPayload in
        /// 4K units.
        /// </summary>
        protected unsafe void AllocateMessage( int maxPayload )
        {
            Debug.Assert( true, "CMsg::Init(): Msg Hdr size too big." );

            // Create Message Memory
            MessageBuffer = ( MessageUnion* )( Marshal.AllocHGlobal( 32 ).ToPointer() );

            if( maxPayload > 1044480 )
            {
                int maxSize = 1044480;
                throw new MsgQueueException( 4223, string.Format( "CMsg(): payload {0} exceeds max of {1}.", maxPayload.ToString(), maxSize.ToString() ) );
            }

            // Allocate Payload Memory
            PayloadBuffer = new byte[32];
            // The payload starts as a 32-byte array; GetPayloadBfr replaces it only when a longer
            // payload is stored.
            PayloadBuffer.Initialize();

            // Zero Header
            for( var i = 0; i < 32; ++i )
                ( ( byte* )MessageBuffer )[i] = 0;

            // Set to Regular Size payload
            ApplyHeader( false, maxPayload );

        }


        /// <summary>
        /// Clears the command word and subcommand, sets the length to 24 (empty payload), the
        /// session id to -1, offset 8 and the CRC to 0 and writes the marker at 28. The low 16 bits
        /// at offset 16, which hold the payload tuning, are written only when maxPayloadLength is
        /// positive, because MsgVersion writes just the upper half of that int.
        /// </summary>
        protected unsafe void InitHeader([MarshalAs( UnmanagedType.U1 )] bool gen4, int maxPayloadLength)
        {
            var hdr = ( byte* )MessageBuffer;

            // Clear Hdr
            *( short* )hdr = 0;
            *( short* )( hdr + 2 ) = 0;
            *( int* )( hdr + 4 ) = AddHeaderSize( 0 );
            *( int* )( hdr + 12 ) = -1;

            // The gen4 path zeroes both the version and the sequence field and leaves
            // SequenceCounter untouched; the other path consumes a sequence number and sets
            // version 15.
            if( gen4 )
            {
                *( int* )( hdr + 8 ) = 0;
                MsgVersion = 0;
                *( int* )( hdr + 20 ) = 0;
            }
            else
            {
                *( int* )( hdr + 8 ) = 0;
                *( int* )( hdr + 20 ) = ( int )( SequenceCounter++ );
                MsgVersion = 15;
            }

            // Zero or negative keeps the existing tuning, which is how ResetHeader preserves a
            // message's payload ceiling.
            if( maxPayloadLength > 0 )
                MaxPayloadSize = maxPayloadLength;

            *( int* )( hdr + 24 ) = 0;
            *( int* )( hdr + 28 ) = unchecked( ( int )0xF000F000 );
        }


        /// <summary>
        /// Reinitializes the header while keeping the payload ceiling; the payload array is left as
        /// it is but the length field drops to an empty payload.
        /// </summary>
        protected void ResetHeader([MarshalAs( UnmanagedType.U1 )] bool useExtendedPayload)
        {
            ApplyHeader( useExtendedPayload, 0 );
        }

        protected void ApplyHeader([MarshalAs( UnmanagedType.U1 )] bool useExtendedPayload, int maxPayloadLength)
        {
            InitHeader( useExtendedPayload, maxPayloadLength );
        }


        #endregion

        #region Public Methods

        public string GetPayloadText()
        {
            return GetString( 0 );
        }

        /// <summary>
        /// Builds a fresh default-sized message, copies into it with CopyTo and then forces its
        /// length field to 24, so the clone reports an empty payload whatever CopyTo transferred.
        /// Encrypt and CreateResponseWith write their own payload afterwards. Creating the clone
        /// advances SequenceCounter.
        /// </summary>
        public Message2 Clone()
        {
            var cloned = new Message2();
            CopyTo( cloned );
            cloned.ResetHdrLength();
            return cloned;
        }

        /// <summary>
        /// Compares the command word, subcommand, length, version, offset 20 and CRC, then the
        /// payload bytes; the session id, offset 8, the tuning byte and the marker are not
        /// compared. Both messages need live headers, since the pointers are read directly.
        /// </summary>
        [return: MarshalAs( UnmanagedType.U1 )]
        public unsafe bool IsEquivalentTo( Message2 pOther )
        {
            var hdr = ( byte* )MessageBuffer;
            var otherHdr = ( byte* )pOther.MessageBuffer;

            // quick compare of Header area
            if( *( ushort* )hdr == *( ushort* )otherHdr
                && *( ushort* )( hdr + 2 ) == *( ushort* )( otherHdr + 2 )
                && MsgHdrLen == pOther.MsgHdrLen
                && MsgVersion == pOther.MsgVersion
                && this.Cmd == pOther.Cmd
                && *( int* )( hdr + 20 ) == *( int* )( otherHdr + 20 )
                && *( int* )( hdr + 24 ) == *( int* )( otherHdr + 24 ) )
            {
                // compare payloads byte-wise
                var payloadSize = PayloadSize;
                var i = 0;
                // The loop exits on the first differing byte; i reaches payloadSize only when
                // every byte matched, and an empty payload matches at once.
                if( i < payloadSize )
                {
                    do
                    {
                        if( PayloadBuffer[i] != pOther.PayloadBuffer[i] )
                            break;
                        i += 1;
                    } while( i < payloadSize );
                }

                // all good..
                if( i >= payloadSize )
                    return true;
            }

            // oops, not a match
            return false;
        }

        /// <summary>
        /// Resets the header on the extended path, which clears command, flags and subcommand and
        /// sets version 0; the payload ceiling is kept.
        /// </summary>
        public void PrepareResponse()
        {
            ResetHeader( true );
        }

        /// <summary>
        /// Sets the length to 24, meaning no payload; the payload array itself is not cleared.
        /// </summary>
        public void ResetHdrLength()
        {
            MsgHdrLen = AddHeaderSize( 0 );
        }

        public void CopyTo( Message2 msg )
        {
            CopyCore( msg );
        }

        /// <summary>
        /// Checks run in this order and throw MsgQueueException with these codes: command code
        /// 4214, length field 4216, marker at offset 28 4215, payload size against the array 4225,
        /// CRC 4218. The error text is built before any check so every failure carries it.
        /// </summary>
        public unsafe void Validate()
        {
            var hdr = ( byte* )MessageBuffer;
            string errText = string.Format( "Invalid Message. {0}", GetString( 1 ) );

            if( !IsValidCmdHeader( *( ushort* )hdr ) )
                throw new MsgQueueException( 4214, errText );

            if( !IsValidMsgLength( ( ushort )MsgHdrLen ) )
                throw new MsgQueueException( 4216, errText );

            // The marker is required only for versions below 15; from 15 on it is not checked.
            if( !SupportsMsgEnh4 && *( int* )( hdr + 28 ) != unchecked( ( int )0xF000F000 ) )
                throw new MsgQueueException( 4215, errText );

            if( PayloadSize > PayloadBuffer.Length )
                throw new MsgQueueException( 4225, errText );

            // The CRC is checked only when the static switch is on, the version is 10 or more and
            // there is a payload; SetPayloadRaw stores the value compared here.
            if( CrcActive && SupportsMsgCrc && PayloadSize > 0 )
            {
                uint crc = ComputePayloadCrc();
                uint storedCrc = ( uint )( *( int* )( hdr + 24 ) );
                if( crc != storedCrc )
                    throw new MsgQueueException( 4218, errText );
            }
        }

        /// <summary>
        /// Returns a new array with the payload from offset on. Unlike CopyPayloadTo, zero
        /// remaining bytes is an error, so GetPayload on an empty message throws 4206.
        /// </summary>
        protected byte[] GetPayloadFrom( int offset )
        {
            int length = PayloadSize - offset;
            if( length <= 0 )
                throw new MsgQueueException( 4206, string.Format( "CMsg::GetMsgPayload(): Invalid payload offset {0}. {1}", offset.ToString(), GetPayloadText() ) );

            var bytes = new byte[length];
            bytes.Initialize();
            CopyPayloadTo( bytes, offset );
            return bytes;
        }

        /// <summary>
        /// Copies PayloadSize - offset bytes to the start of buffer and returns that count; zero is
        /// allowed and copies nothing. Throws 4205 for an offset past the payload and 4201 when
        /// buffer is too short.
        /// </summary>
        protected int CopyPayloadTo( byte[] buffer, int offset )
        {
            int length = PayloadSize - offset;
            if( length < 0 )
                throw new MsgQueueException( 4205, "CMsg::GetMsgPayload(): Payload offset." );

            if( length > buffer.Length )
            {
                Debug.Assert( false, "CMsg::GetMsgPayload(): payload overrun." );
                throw new MsgQueueException( 4201, "CMsg::GetMsgPayload(): Payload overrun." );
            }

            Array.Copy( PayloadBuffer, offset, buffer, 0, length );
            return length;
        }

        public byte[] GetPayload()
        {
            return GetPayloadFrom( 0 );
        }

        public int ReadPayload( byte[] buffer )
        {
            return CopyPayloadTo( buffer, 0 );
        }

        /// <summary>
        /// CRC-32 over the first PayloadSize bytes only, so stale bytes beyond the payload in a
        /// larger array do not affect it.
        /// </summary>
        protected uint ComputePayloadCrc()
        {
            return QCrc.CRC32( PayloadBuffer, 0, PayloadSize );
        }

        public void SetPayload( byte[] bytes, int len )
        {
            SetPayload( bytes, 0, len );
        }

        public void SetPayload( byte[] bytes )
        {
            SetPayload( bytes, 0, bytes.Length );
        }

        public void SetPayload( byte[] bytes, int idx, int len )
        {
            SetPayloadRaw( bytes, idx, len, 32 );
        }

        /// <summary>
        /// Stores the bytes, which also sets the length field, and only then computes the CRC,
        /// since the CRC range comes from that new length. offset is a frame position, so 32 means
        /// the payload start.
        /// </summary>
        protected unsafe void SetPayloadRaw( byte[] bytes, int idx, int len, int offset )
        {
            StuffRawMsgBfr( bytes, idx, len, offset );
            *( int* )( ( byte* )MessageBuffer + 24 ) = ( int )ComputePayloadCrc();
        }

        protected void SerializeBody( string xmlData, object objData )
        {
            Serialize_Payload( xmlData, objData );
        }

        /// <summary>
        /// Copies the raw 32 header bytes to the start of pHdr, which must hold at least 32 bytes.
        /// </summary>
        public unsafe void CopyHeaderTo( byte[] pHdr )
        {
            var a = 0;
            do
            {
                pHdr[a] = ( ( byte* )MessageBuffer )[a];
            } while( ++a < 32 );
        }

        protected unsafe void CopyHeaderFrom( byte[] pHdr )
        {
            var i = 0;

            do
            {
                ( ( byte* )MessageBuffer )[i] = pHdr[i];
            }
            while( ++i < 32 );
        }

        /// <summary>
        /// The array is sized from the length field before Validate runs; Validate throws before
        /// anything is copied, so an invalid message yields no bytes. The payload follows the
        /// header at offset 32.
        /// </summary>
        public byte[] ToBytes()
        {
            var bytes = new byte[MsgSize];
            bytes.Initialize();
            var retVal = bytes;
            Validate();
            CopyHeaderTo( bytes );
            try
            {
                Array.Copy( PayloadBuffer, 0, bytes, 32, PayloadSize );
            }
            catch( Exception )
            {
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Loads a frame laid out as ToBytes writes it: header first, then the payload whose size
        /// comes from the header just copied, then a full Validate. The header is overwritten
        /// before the size check, so a rejected frame still leaves its header in this message.
        /// </summary>
        public void FromBytes(byte[] pHdr)
        {
            if( pHdr.Length < 32 )
                throw new MsgQueueException( 4216, "CMsg::FromBytes(): Invalid message length." );

            CopyHeaderFrom( pHdr );

            var payloadSize = PayloadSize;
            // Example: a 132-byte array whose length field is 124 holds a 100-byte payload, which
            // fits the 100 bytes after the header; a length field of 224 would claim 200 and is
            // rejected with 4216.
            if( payloadSize < 0 || payloadSize > pHdr.Length - 32 )
                throw new MsgQueueException( 4216, "CMsg::FromBytes(): Invalid message length." );

            // Grows the array if needed; the limit applied depends on the version just read from
            // the incoming header.
            GetPayloadBfr( PayloadSize );

            Array.Copy( pHdr, 32, PayloadBuffer, 0, PayloadSize );

            Validate();
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns the payload array, replacing it with a larger one when it cannot hold
        /// payloadSize bytes; it never shrinks. Requests above the version's payload limit plus the
        /// encryption padding throw 4224.
        /// </summary>
        private byte[] GetPayloadBfr(int payloadSize)
        {
            var padding = MessageEncryptor.DfltEncryptionPadding;

            // Validate
            var maxOverflow = PayloadLimitFor( this ) + padding;
            if( payloadSize > maxOverflow )
            {
                Debug.Assert( false, "CMsg::GetPayloadBfr(): Overrun" );
                throw new MsgQueueException( 4224, string.Format( "CMsg::GetPayloadBfr(): {0} exceeds max payload of {1}.", payloadSize.ToString(), maxOverflow.ToString() ) );

            }

            // Check for growth
            if( ( PayloadBuffer == null ) || ( PayloadBuffer.Length < payloadSize ) )
            {
                // Size to tuned size
                var bfrSize = payloadSize;

                // Other sizes are allocated exactly; a request of exactly 4032 gets the same
                // padding as one of exactly 32768.
                if( payloadSize == HeaderLimitFor( true ) )
                {
                    // If at the edge of max size, provide overflow memory for encrypt operations.
                    bfrSize = padding + payloadSize;
                }
                else if( payloadSize == 4032 )
                {
                    bfrSize = padding + 4032;
                }


                var oldSize = PayloadBuffer.Length;
                TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsg::GetPayloadBfr(): growing payload {0}->{1}.", oldSize.ToString(), bfrSize.ToString() );

                // The new array starts zeroed and the old payload bytes are not carried over, so
                // callers write the payload after growing.
                ReleasePayload();

                // Create Message Memory
                PayloadBuffer = new byte[bfrSize];
                PayloadBuffer.Initialize();
            }

            return PayloadBuffer;
        }

        /// <summary>
        /// offset is a frame position, so offset - 32 is the position inside the payload array;
        /// offsets below 32 throw 4204 and input ranges past the end of bytes throw 4202. The array
        /// is grown to cover that position plus len, the bytes are copied in, and the length field
        /// becomes offset + len - 8.
        /// </summary>
        private void StuffRawMsgBfr( byte[] bytes, int idx, int len, int offset)
        {
            var hdrOffset = offset - 32;

            // Example: offset 32 and len 100 give hdrOffset 0, a 100-byte requirement and a length
            // field of 124, so PayloadSize reads back as 100.
            var newHdrLen = hdrOffset + len;

            // Validate
            if( idx + len > bytes.Length )
            {
                Debug.Assert( false, "CMsg::StuffRawMsgBfr(): InputBytes" );
                throw new MsgQueueException( 4202, "CMsg::StuffRawMsgBfr(): InputBytes" );
            }

            if( hdrOffset < 0 )
            {
                Debug.Assert( false, "CMsg::StuffRawMsgBfr(): Hdr" );
                throw new MsgQueueException( 4204, "CMsg::StuffRawMsgBfr(): Hdr" );
            }


            // Expand Buffer to best fit new Hdr data.
            GetPayloadBfr( newHdrLen );

            // Transfer the payload data.
            Array.Copy( bytes, idx, PayloadBuffer, hdrOffset, len );

            // Derive the header length field.
            this.MsgHdrLen = offset + len - 8;
        }

        /// <summary>
        /// Sets bit 15 of the command word, the same bit the Response setter writes.
        /// </summary>
        public unsafe void MarkResponse()
        {
            Response = true;
            *( ushort* )MessageBuffer |= 1 << 15;
        }

        [return: MarshalAs( UnmanagedType.U1 )]
        public unsafe bool HasBurstBit()
        {
            return ( ( *( ushort* )MessageBuffer >> 10 ) & 0x0001 ) > 0;
        }

        /// <summary>
        /// Returns the whole 16-bit version field including bit 15, which MsgVersion masks off;
        /// ReadAuthenticate uses it to see the flag SetAuthenticate sets.
        /// </summary>
        protected unsafe int GetVersionField()
        {
            return *( ushort* )( ( byte* )MessageBuffer + 18 );
        }

        /// <summary>
        /// Whole-frame size: length field plus 8, which equals 32 plus the payload size.
        /// </summary>
        protected int ComputeMsgSize()
        {
            return AddTrailerSize( MsgHdrLen );
        }

        public int GetEncryptedMsgSize()
        {
            return ComputeMsgSize() + MessageEncryptor.DfltEncryptionPadding;
        }

        /// <summary>
        /// Raw int at offset 20, the field InitHeader fills with the sequence number on the
        /// non-extended path.
        /// </summary>
        public unsafe uint GetSessionIdRaw()
        {
            return ( uint )( *( int* )( ( byte* )MessageBuffer + 20 ) );
        }

        /// <summary>
        /// Leaves this message unchanged and returns an encrypted copy. The clone starts with an
        /// empty payload; when there is payload it receives the encrypted bytes through SetPayload,
        /// which sets length and CRC for the ciphertext. An empty message yields a clone with no
        /// payload and the Encrypted flag clear. Throws 4220 if this message is already encrypted.
        /// </summary>
        public Message2 Encrypt(MessageEncryptor encrypter)
        {
            // Validate
            if( Encrypted )
                throw new MsgQueueException( 4220, "Already encrypted" );

            // Clone Msg 
            Message2 enc = Clone();

            if( PayloadSize > 0 )
            {
                // Encrypt Msg payload
                byte[] resultBytes = encrypter.Encrypt( PayloadBuffer, PayloadSize );

                // Update Header/Msg
                enc.Encrypted = true;

                // Copy Payload
                enc.SetPayload( resultBytes );
            }

            return enc;

        }

        /// <summary>
        /// Decrypts in place: the flag is cleared, the plaintext replaces the payload through
        /// SetPayload, which resets length and CRC, and Validate then checks the result.
        /// </summary>
        public void Decrypt(MessageEncryptor encrypter)
        {
            // Decrypt Msg payload
            if( PayloadSize > 0 )
            {
                byte[] resultBytes = encrypter.Decrypt( PayloadBuffer, 0, PayloadSize );

                Encrypted = false;

                SetPayload( resultBytes );

                // Sanity Check
                Validate();
            }
            else // empty msg
            {
                Debug.Assert( !Encrypted, "CMsg::DecryptMsg(): encryption set, but no payload." );
            }
        }



        // <summary>
        // Make a message with code 'Code', serializing 'objData' under the 'xmlData' tag.
        // </summary>
        public void SetCommandWithBody(CommandCode Code, string xmlData, object objData)
        {
            // Resets the header on the non-extended path, consuming a sequence number, then sets
            // the command, which also forces version 15; a null objData leaves an empty payload.
            ResetHeader( false );
            this.Cmd = Code;
            if( objData != null )
                Serialize_Payload( xmlData, objData );
        }

        // <summary>
        // Make a message with code 'Code' and no payload.
        // </summary>
        public void SetCommandOnly(CommandCode cmd)
        {
            SetCommandWithBody( cmd, string.Empty, null );
        }

        /// <summary>
        /// The header reset inside SetCommandOnly happens before the payload is stored, so the
        /// final length and CRC belong to these bytes.
        /// </summary>
        public void SetCommandWithPayload( CommandCode cmd, byte[] bytes, int idx, int len )
        {
            SetCommandOnly( cmd );

            this.SetPayload( bytes, idx, len );
        }

        // <summary>
        // Make a message with code 'Code' attached to the 'bytes[]' array.
        // </summary>
        public void SetCommandWithPayload(CommandCode code, byte[] bytes)
        {
            this.SetCommandWithPayload( code, bytes, 0, bytes.Length );
        }

        /// <summary>
        /// Error responses are turned into MyAppException first. Deserialization failures are
        /// wrapped: InvalidOperationException as 4207 and anything else as 4208, while
        /// MsgQueueException passes through unchanged.
        /// </summary>
        public object GetMessageBody( string xmlTag)
        {
            object unpacked = null;

            // Check if Error Msg
            CheckError();

            // Unmarshall the data

            try
            {
                unpacked = Unpack_Payload( xmlTag );
            }
            catch( MsgQueueException )
            {
                throw;
            }
            catch( InvalidOperationException ex )
            {
                throw new MsgQueueException( 4207, string.Format( "CMsg::GetMsg(): Error deserializing payload for {0}", xmlTag ), ex );
            }
            catch( Exception ex )
            {
                throw new MsgQueueException( 4208, string.Format( "CMsg::GetMsg(): Error deserializing payload for {0}", xmlTag ), ex );
            }
            return ( unpacked );
        }


        public Message2 CreateResponse()
        {
            return CreateResponseWith( string.Empty, null );
        }

        /// <summary>
        /// The clone carries no payload, so CreateResponse gives an empty response; with objData
        /// the body is serialized in. The response bit is set and the version forced to 15.
        /// </summary>
        public Message2 CreateResponseWith(string xmlData, object objData)
        {
            var resp = Clone();
            resp.Response = true;
            resp.MsgVersion = 15;
            if( objData != null )
                resp.Serialize_Payload( xmlData, objData );
            return resp;
        }






        public Msg_FileStatus GetFileStatus()
        {
            CheckError();

            return ( Msg_FileStatus )GetMessageBody( "Msg_FileStatus" );
        }

        /** Archive Stuff **/
        public void SetArchiveStatus(CommandCode Cmd, Msg_ArchiveStatus ArchiveSts)
        {
            this.Cmd = Cmd;

            // Commands at or above ApldMsgStart carry the object as given; lower commands get a
            // MsgStruct_ArchiveStatus copy, with the archive name placed in its path field,
            // serialized under that type's tag.
            if( this.Cmd >= CommandCode.ApldMsgStart )
            {
                // Tuned Messages.
                Serialize_Payload( "Msg_ArchiveStatus", ArchiveSts );
            }
            else
            {
                var msgTx = new MsgStruct_ArchiveStatus();

                msgTx.pArchivePath = ArchiveSts.pArchiveName;

                msgTx.ArchiveSize = ArchiveSts.ArchiveSize;
                msgTx.ArchiveFileCount = ArchiveSts.ArchiveFileCount;
                msgTx.ArchiveSpaceAllocated = ArchiveSts.ArchiveSpaceAllocated;
                msgTx.ArchiveSpaceRemaining = ArchiveSts.ArchiveSpaceRemaining;

                Serialize_Payload( "MsgStruct_ArchiveStatus", msgTx );
            }
        }


        public Msg_ArchiveStatus GetArchiveStatus()
        {
            CheckError();

            return (Msg_ArchiveStatus)GetMessageBody( "Msg_ArchiveStatus" );
        }


        // Authorization messages
        public void SetAuthenticate([MarshalAs( UnmanagedType.U1 )] bool isNewConnection, [MarshalAs( UnmanagedType.U1 )] bool encryptedAuthentication)
        {
            // New connections reset the header, set ClientCreateSession and mark bit 15 of the
            // version field; resumed connections keep the current header and only change the
            // subcommand. The secure or plain subcommand is picked by encryptedAuthentication.
            SubCommand subCmd;
            if( isNewConnection )
            {
                if( !encryptedAuthentication )
                {
                    subCmd = SubCommand.ClientRegInitialize;
                }
                else
                {
                    subCmd = SubCommand.ClientSecureRegInit;
                }

                // Init the message
                ResetHeader( false );

                this.Cmd = CommandCode.ClientCreateSession;
                // Cmd has just set version 15, so the raw field becomes 0x800F; the MsgVersion
                // getter still reads 15 because it masks bit 15.
                MsgVersion = MsgVersion | 0x8000;
            }
            else
            {
                if( !encryptedAuthentication )
                {
                    subCmd = SubCommand.ClientResumeBasic;
                }
                else
                {
                    subCmd = SubCommand.ClientSecureResume;
                }
            }

            this.SubCmd = subCmd;

            if( encryptedAuthentication )
            {
                Msg_Authenticate secureMsg = new Msg_Authenticate();
                secureMsg.SSLVersion = 0;
                secureMsg.Cipher = 1;
                secureMsg.pPublicKey = MessageEncryptor.ExportPublicKeyXml();
                SerializeBody( "Msg_Authenticate", secureMsg );
            }
            else
            {
                // Build/Encode Payload
                var publicKeyBytes = Module.Serialize( MessageEncryptor.ExportPublicKeyXml() );

                // Plain layout read back by ReadAuthenticate: bytes 0-1 hold an SSL version of 0,
                // bytes 2-3 the two bytes CMath.GetUInt32Byte gives for the value 1 as the cipher,
                // then the serialized public key from byte 4; these match the values the secure
                // branch puts in Msg_Authenticate. The payload length is the key length plus 4.
                var bytesPayload = new byte[publicKeyBytes.Length + 4];
                bytesPayload.Initialize();

                var n = 0;
                do
                {
                    bytesPayload[n] = 0;
                    ++n;
                } while( n < 2 );

                var m = 0;
                do
                {
                    bytesPayload[n] = CMath.GetUInt32Byte( 1u, m );
                    ++n;
                    ++m;
                } while( m < 2 );

                Array.Copy( publicKeyBytes, 0, bytesPayload, n, publicKeyBytes.Length );

                SetPayloadRaw( bytesPayload, 0, publicKeyBytes.Length + n, 32 );
            }
        }


        /// <summary>
        /// Reverses SetAuthenticate. For a new connection carrying the bit 15 flag, the version is
        /// rewritten to 5, which also clears the flag. Secure subcommands read a Msg_Authenticate
        /// body; the others read the plain layout, with SSL version from bytes 0-1, cipher from 2-3
        /// and the key from 4.
        /// </summary>
        public void ReadAuthenticate([MarshalAs( UnmanagedType.U1 )] bool isNewConnection, AuthenticateInfo loginResult)
        {
            if( isNewConnection && ( GetVersionField() & 0x8000 ) != 0 )
                MsgVersion = 5;

            if( SubCmd != SubCommand.ClientSecureRegInit && SubCmd != SubCommand.ClientSecureResume )
            {
                var content = GetPayload();
                loginResult.Cipher = ( ushort )CMath.GetUInt32( content, 2, 2 );
                loginResult.SslVersion = ( ushort )CMath.GetUInt32( content, 0, 2 );
                loginResult.PublicKey = Module.Deserialize( content, 4 ) as string;
            }
            else
            {
                Msg_Authenticate secureMsg = ( Msg_Authenticate )GetMessageBody( "Msg_Authenticate" );

                loginResult.SslVersion = secureMsg.SSLVersion;
                loginResult.Cipher = secureMsg.Cipher;
                loginResult.PublicKey = secureMsg.pPublicKey;
            }
        }

        public Msg_UserCredentials GetClientLogin()
        {
            Msg_UserCredentials userCreds;

            // Decrypts the payload with the private key and splits it into six strings; the first
            // five fill the credentials in order and the sixth is not read. The length checks are
            // debug assertions only.
            string[] aValue = SizeFormatter.DeserializeStrings( MessageEncryptor.DecryptWithPrivateKey( GetPayloadFrom( 0 ) ), 6 );

            Debug.Assert( aValue.Length == 6, "CMsg::AuthGetClientLoginMsg()" );

            userCreds = new Msg_UserCredentials();

            userCreds.pUserName = aValue[0];
            userCreds.pPwdHash = aValue[1];
            userCreds.pMachineName = aValue[2];
            userCreds.pMachineGUID = aValue[3];
            userCreds.pRemoteHostGUID = aValue[4];

            Debug.Assert( userCreds.pMachineGUID.Length == 32, "CMsg::AuthGetClientLoginMsg()" );

            return userCreds;
        }

        /// <summary>
        /// Stores the credential checksum as the session id, serializes the key and then the IV
        /// back to back into a 128-byte buffer, and encrypts that buffer through
        /// EncryptWithPublicKey with sessionMagic. ReadSessionId reverses the steps.
        /// </summary>
        public void BuildSessionId(string sessionMagic, KeyBlock credentials)
        {
            SubCmd = SubCommand.ServerCreateSession;

            MsgSessionId = ( int )( credentials.Checksum );

            // Build an array for holding two byte arrays
            byte[] bytesPayload = new byte[128];
            bytesPayload.Initialize();

            var oneLen = Module.SerializeToBuffer( credentials.Key, bytesPayload, 0 );
            // The second call writes right after the key, and oneLen becomes the total bytes used
            // by both.
            oneLen = Module.SerializeToBuffer( credentials.Iv, bytesPayload, oneLen ) + oneLen;

            var testLen = 0;
            // testLen is 0 only when that total exceeds 1024, so the debug assertion fires in that
            // case.
            if( oneLen > 1024 )
                testLen = 0;
            else
                testLen = 1;

            Debug.Assert( testLen != 0, "CMsg::AuthMakeSessionIdMsg" );

            byte[] encSrvBytes = MessageEncryptor.EncryptWithPublicKey( sessionMagic, bytesPayload );

            SetPayload( encSrvBytes, 0, encSrvBytes.Length );

        }

        public void ReadSessionId(KeyBlock xCreds)
        {
            // Decrypts with the private key, expects two serialized values, key then IV, and takes
            // the checksum back from the session id field set by BuildSessionId.
            object[] clientCredsArray = Module.DeserializeMany( MessageEncryptor.DecryptWithPrivateKey( GetPayloadFrom( 0 ) ), 2 );

            xCreds.Key = clientCredsArray[0] as byte[];
            xCreds.Iv = clientCredsArray[1] as byte[];

            xCreds.Checksum = ( uint )( MsgSessionId );
        }

        /// <summary>
        /// Same split as SetAuthenticate: a new connection resets the header and sets
        /// ClientCreateSession, a resumed one keeps the header and changes only the subcommand. The
        /// passphrase goes out as a Msg_Authenticate body when encrypted, or as a plain serialized
        /// value otherwise.
        /// </summary>
        public void SetAuthAck([MarshalAs( UnmanagedType.U1 )] bool isNewConnection, [MarshalAs( UnmanagedType.U1 )] bool encryptedAuthentication)
        {
            // Initialize Message
            if( isNewConnection )
            {
                ResetHeader( false );
                this.Cmd = CommandCode.ClientCreateSession;

                //SubCommand
                if( !encryptedAuthentication )
                {
                    SubCmd = SubCommand.ClientRegForCreate;
                }
                else
                {
                    SubCmd = SubCommand.ClientSecureRegForCreate;
                }
            }
            else
            {
                if( !encryptedAuthentication )
                {
                    SubCmd = SubCommand.ClientResumeForValidate;
                }
                else
                {
                    SubCmd = SubCommand.ClientSecureResumeForValidate;
                }
            }

            // Build/Encode Payload
            if( encryptedAuthentication )
            {
                Msg_Authenticate secureMsg = new Msg_Authenticate();
                secureMsg.pSecretPhrase = SessionPassPhrase;
                SerializeBody( "Msg_Authenticate", secureMsg );
            }
            else
            {
                byte[] sessionMsg = Module.Serialize( SessionPassPhrase );
                Debug.Assert( sessionMsg.Length <= this.MaxPayloadSize, "CMsg::AuthMakeSessionAckMsg()" );

                SetPayload( sessionMsg, 0, sessionMsg.Length );
            }
        }

        /// <summary>
        /// Accepts only the two secure acknowledgement subcommands: when isNewSession is true the
        /// subcommand must be ClientSecureResumeForValidate (else 4222), otherwise
        /// ClientSecureRegForCreate (else 4221).
        /// </summary>
        public Msg_Authenticate GetSessionAck([MarshalAs( UnmanagedType.U1 )] bool isNewSession)
        {
            if( isNewSession )
            {
                if( SubCmd != SubCommand.ClientSecureResumeForValidate )
                    throw new MsgQueueException( 4222, "CMsg::AuthGetSessionAckMsg()");
            }
            else if( SubCmd != SubCommand.ClientSecureRegForCreate )
                throw new MsgQueueException( 4221, "CMsg::AuthGetSessionAckMsg()");

            return ( Msg_Authenticate )GetMessageBody( "Msg_Authenticate" );
        }

        /// <summary>
        /// Reads a plain acknowledgement; GetPayloadFrom throws 4206 when the payload is empty.
        /// </summary>
        public void ReadAckText( SecretPhraseInfo loginResult )
        {
            byte[] bytesPayload = GetPayloadFrom( 0 );
            
            loginResult.Phrase = Module.Deserialize( bytesPayload, 0 ) as String;
        }


        /// <summary>
        /// Warnings get their code passed through MyAppException.SetWarning before the error
        /// response is built.
        /// </summary>
        public Message2 MakeErrorFrom(MyAppException xcheck)
        {
            int errCode;
            if( xcheck.Warning )
            {
                errCode = MyAppException.SetWarning( xcheck.ErrorCode );
            }
            else
            {
                errCode = xcheck.ErrorCode;
            }

            return MakeErrorMsg2( errCode, xcheck.Message );
        }


        // Make an error response carrying the error code and a message text
        // trimmed to fit the payload.
        public Message2 MakeErrorMsg2(int ErrorCode, string ErrorMsg)
        {
            TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "CMsg::MakeErrorMsg(): ErrorCode:{0}, Msg:{1}", ErrorCode.ToString(), ErrorMsg );

            MsgStruct_Error errMsg = new MsgStruct_Error();

            errMsg.ErrorCode = ErrorCode;
            Debug.Assert( ErrorMsg.Length < MaxPayloadSize, "CMsg::MakeErrorMsg()" );

            // Example: with the 4032 default ceiling at most 3776 characters are kept; shorter
            // text is kept whole.
            var msgLen = Math.Min( ErrorMsg.Length, MaxPayloadSize - 256 );
            errMsg.ErrorMsg = ErrorMsg.Substring( 0, msgLen );


            Message2 retVal = CreateResponseWith( "MsgStruct_Error", errMsg );
            // The response keeps the request's command, which again forces version 15, and is
            // marked as an error by its subcommand and as finished by ResponseDone.
            retVal.Cmd = Cmd;
            retVal.SubCmd = SubCommand.CmdErrMsg;
            retVal.ResponseDone = true;
            return retVal;
        }

        // Return the error msg payload.
        protected MsgStruct_Error GetErrorPayload()
        {
            // Returns null when the subcommand is not CmdErrMsg, since the payload is unpacked
            // only for error responses.
            object errMsg = null;

            Debug.Assert( SubCmd == SubCommand.CmdErrMsg, "CMsg::GetErrorMsg()" );

            if( SubCmd == SubCommand.CmdErrMsg )
                errMsg = Unpack_Payload( "MsgStruct_Error" );

            return ( MsgStruct_Error )errMsg;
        }

        /// <summary>
        /// Converts an error response into a MyAppException carrying its code and text; other
        /// messages pass unchanged.
        /// </summary>
        public void ThrowIfError()
        {
            if( IsErrorMsg )
            {
                // We didn't expect this message and cannot process the payload.
                MsgStruct_Error rxMsg = GetErrorPayload();

                throw new MyAppException( rxMsg.ErrorCode, rxMsg.ErrorMsg );
            }
        }

        public void CheckError()
        {
            ThrowIfError();
        }

        #endregion

        #region Payload Retrieval Messages

        /// <summary>
        /// Each getter in this region asserts the expected command where one is given, raises any
        /// error response, then deserializes the body with the type's name as tag.
        /// </summary>
        public Msg_Heartbeat GetHeartbeat()
        {
            Debug.Assert( Cmd == CommandCode.HEARTBEAT, "CMsg::GetHeartbeatDSMsg()" );

            ThrowIfError();

            return ( Msg_Heartbeat )GetMessageBody( "Msg_Heartbeat" );
        }

        public Msg_LicenseRequest GetLicenseRequest()
        {
            Debug.Assert( Cmd == CommandCode.LICENSE, "CMsg::GetLicenseRequestDSMsg()" );

            ThrowIfError();


            return ( Msg_LicenseRequest )GetMessageBody( "Msg_LicenseRequest" );
        }

        public Msg_HostInfo GetHostInfo()
        {

            ThrowIfError();

            return ( Msg_HostInfo )GetMessageBody( "Msg_HostInfo" );
        }

        public Msg_UserCredentials GetUserCredentials()
        {

            ThrowIfError();

            return ( Msg_UserCredentials )GetMessageBody( "Msg_UserCredentials" );
        }

        public Msg_AccountInfo GetAccountInfo()
        {
            Debug.Assert( Cmd == CommandCode.AccountInfo, "CMsg::GetAccountInfoDSMsg()" );

            ThrowIfError();

            return ( Msg_AccountInfo )GetMessageBody( "Msg_AccountInfo" );
        }

        public Msg_VersionInfo GetVersionInfo()
        {
            Debug.Assert( Cmd == CommandCode.VersionInfo, "CMsg::GetVersionInfoDSMsg()" );

            ThrowIfError();

            return ( Msg_VersionInfo )GetMessageBody( "Msg_VersionInfo" );
        }


        #endregion


        #region Properties

        #region Msg Struct Properties

        /// <summary>
        /// Matches the offset the MsgHdrLen accessor reads.
        /// </summary>
        public static int MsgHdrLenOffset
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Size of a frame with no payload.
        /// </summary>
        public static int MinMsgSize
        {
            get
            {
                return 32;
            }
        }

        /// <summary>
        /// Write-only switch for the static CRC flag; it affects Validate for every instance.
        /// </summary>
        public static bool CrcEnb
        {
            [param: MarshalAs( UnmanagedType.U1 )]
            set
            {
                CrcActive = value;
            }
        }


        #region Message Header
        /// <summary>
        /// Points at the same unmanaged header memory, so it is no longer usable after Dispose.
        /// </summary>
        public unsafe MsgHeaderType* MsgHdr
        {
            get
            {
                return ( ( MsgHeaderType* )MessageBuffer );
            }
        }


        /// <summary>
        /// Only the low byte holds the code; the getter masks out the flags.
        /// </summary>
        public unsafe CommandCode Cmd
        {
            get
            {
                return ( CommandCode )( *( ushort* )MessageBuffer & 0x00FF );
            }
            // Clears just the byte at offset 0, the low byte of the word on little-endian
            // platforms, so the flag bits survive, then ORs in the code. Every set also forces
            // version 15, which is why SetAuthenticate sets Cmd before adding its version flag.
            set
            {
                Debug.Assert( value > CommandCode.EndInternal && value < CommandCode.Max, "CMsg::set_Cmd()" );

                Debug.Assert( ( int )( value ) < 0x100, "CMsg::SetCmd()" );

                // Reset Code
                *( byte* )MessageBuffer = 0;

                // Set Code
                *( ushort* )MessageBuffer |= ( ushort )value;

                // Set Version
                MsgVersion = 0xF;
            }
        }

        /// <summary>
        /// Passes the whole command word, flags included, to GetCmdString, unlike Cmd which masks
        /// them.
        /// </summary>
        public unsafe string CmdStr
        {
            get
            {
                return GetCmdString( ( CommandCode )( *( ushort* )MessageBuffer ) );
            }
        }

        /// <summary>
        /// Bit 11 of the command word; the masks touch only that bit.
        /// </summary>
        public unsafe bool CancelOp
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return ( ( ( *( ushort* )MessageBuffer >> 11 ) & 0x0001 ) > 0 );
            }

            [param: MarshalAs( UnmanagedType.U1 )]
            set
            {
                // Set/Clear Flag
                if( value )
                    *( ushort* )MessageBuffer |= 0x0800;
                else
                    *( ushort* )MessageBuffer &= 0xF7FF;
            }
        }

        /// <summary>
        /// Bit 15 of the command word, also set by MarkResponse.
        /// </summary>
        public unsafe bool Response
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return ( ( ( *( ushort* )MessageBuffer >> 15 ) & 0x0001 ) > 0 );
            }

            [param: MarshalAs( UnmanagedType.U1 )]
            set
            {
                // Set/Clear Flag
                if( value )
                    *( ushort* )MessageBuffer |= 0x8000;
                else
                    *( ushort* )MessageBuffer &= 0x7FFF;
            }
        }

        /// <summary>
        /// Bit 13 of the command word; MakeErrorMsg2 sets it on error responses.
        /// </summary>
        public unsafe bool ResponseDone
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return ( ( ( *( ushort* )MessageBuffer >> 13 ) & 0x0001 ) > 0 );
            }

            [param: MarshalAs( UnmanagedType.U1 )]
            set
            {
                // Set/Clear Flag
                if( value )
                    *( ushort* )MessageBuffer |= 0x2000;
                else
                    *( ushort* )MessageBuffer &= 0xDFFF;
            }
        }

        /// <summary>
        /// Bit 12 of the command word; Encrypt sets it on the copy and Decrypt clears it.
        /// </summary>
        public unsafe bool Encrypted
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return ( ( ( *( ushort* )MessageBuffer >> 12 ) & 0x0001 ) > 0 );
            }

            [param: MarshalAs( UnmanagedType.U1 )]
            set
            {
                // Set/Clear Flag
                if( value )
                    *( ushort* )MessageBuffer |= 0x1000;
                else
                    *( ushort* )MessageBuffer &= 0xEFFF;
            }
        }

        /// <summary>
        /// Raw 16-bit value at offset 2; InitHeader clears it.
        /// </summary>
        public unsafe SubCommand SubCmd
        {
            get
            {
                return ( SubCommand )( *( ushort* )( ( byte* )MessageBuffer + 2 ) );
            }
            set
            {
                *( short* )( ( byte* )MessageBuffer + 2 ) = ( short )( value );
            }
        }

        public bool IsErrorMsg
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return SubCmd == SubCommand.CmdErrMsg;
            }
        }

        /// <summary>
        /// Raw length field at offset 4: payload size plus 24. Setting it changes PayloadSize and
        /// MsgSize without touching the payload array.
        /// </summary>
        public unsafe int MsgHdrLen
        {
            get
            {
                return *( int* )( ( byte* )MessageBuffer + 4 );
            }
            set
            {
                *( int* )( ( byte* )MessageBuffer + 4 ) = value;
            }
        }

        public int MsgSize
        {
            get
            {
                return ComputeMsgSize();
            }
        }

        /// <summary>
        /// Example: a length field of 24 gives 0; a field below 24 gives a negative size, which
        /// FromBytes rejects.
        /// </summary>
        public int PayloadSize
        {
            get
            {
                return SubtractHeaderSize( MsgHdrLen );
            }
        }

        public bool HasPayload
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return ( PayloadSize > 0 );
            }
        }

        /// <summary>
        /// The low byte at offset 16 stores the ceiling in 4096-byte units. A stored 0 or 1 reads
        /// as the 4032 default; higher values read as units times 4096, capped at 1044480. Example:
        /// 16 reads as 65536 and 255 as 1044480.
        /// </summary>
        public unsafe int MaxPayloadSize
        {
            get
            {
                var val = Math.Max( ( *( int* )( ( byte* )MessageBuffer + 16 ) & 0xFF ), 1 );

                if( val == 1 )
                {
                    // Default and Minimum.
                    val = 4032;
                }
                else
                {
                    // Max Value
                    val = Math.Min( val * 4096, 1044480 );
                }
                return val;
            }

            // Values round down to whole units. Example: 4032 >> 12 is 0, raised to 1, read back
            // as 4032; 8191 also stores 1; 65536 stores 16.
            protected set
            {
                // Payload tuning in 4K units with a minimum of one unit
                var val = Math.Max( value >> 12, 1 );

                // Reset low 8 bits, use Max'ed & Shifted Value
                *( int* )( ( byte* )MessageBuffer + 16 ) = ( *( int* )( ( byte* )MessageBuffer + 16 ) & ~0xFF ) | val;
            }
        }

        /// <summary>
        /// Int at offset 12; InitHeader sets it to -1 and BuildSessionId stores the credential
        /// checksum here.
        /// </summary>
        public unsafe int MsgSessionId
        {
            get
            {
                return *( int* )( ( byte* )MessageBuffer + 12 );
            }
            set
            {
                *( int* )( ( byte* )MessageBuffer + 12 ) = value;
            }
        }

        /// <summary>
        /// Upper 16 bits of the int at offset 16; the getter drops bit 15, which SetAuthenticate
        /// uses as a flag.
        /// </summary>
        protected unsafe int MsgVersion
        {
            get
            {
                return *( ushort* )( ( byte* )MessageBuffer + 18 ) & 0x7FFF;
            }
            set
            {
                // The setter replaces all 16 upper bits, so writing a version also clears that
                // flag, as happens in ReadAuthenticate.
                Debug.Assert( ( value & ~0xFFFF ) == 0, "CMsg::set_MsgVersion()" );

                // Reset high 16 bits, keep low 16 bits.
                *( int* )( ( byte* )MessageBuffer + 16 ) = ( *( int* )( ( byte* )MessageBuffer + 16 ) & 0x0000FFFF ) | ( value << 16 );
            }
        }

        /// <summary>
        /// Each Supports property below is a threshold on MsgVersion; a message whose command was
        /// set through Cmd carries 15 and passes them all, while the extended InitHeader path
        /// leaves 0 and passes none.
        /// </summary>
        public bool SupportsMsgVersion
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 6;
            }
        }

        public bool SupportsHeartbeat3
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 5;
            }
        }

        public bool SupportsEncryptedArchive
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 6;
            }
        }

        public bool SupportsBackupAlg
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 6;
            }
        }

        public bool SupportsArchiveStsErr
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 7;
            }
        }

        public bool SupportsBlockMode
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 7;
            }
        }

        public bool SupportsMsgBurst
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 7;
            }
        }

        public bool SupportsResumeMode
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 8;
            }
        }

        public bool SupportsCancelOp
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 8;
            }
        }

        public bool SupportsFileSaveStartAck
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 9;
            }
        }

        public bool SupportsFileSaveUseHdrCrc
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 11;
            }
        }

        /// <summary>
        /// Gates the CRC check in Validate.
        /// </summary>
        public bool SupportsMsgCrc
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 10;
            }
        }

        public bool SupportsTransmitType
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 12;
            }
        }

        public bool SupportsEndBurstPayload
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 12;
            }
        }

        public bool SupportsPurge
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 13;
            }
        }

        public bool SupportsNativeBlockMode
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 14;
            }
        }

        /// <summary>
        /// Also selects the 1044480-byte limit in PayloadLimitFor and turns off the marker check in
        /// Validate.
        /// </summary>
        public bool SupportsMsgEnh4
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 15;
            }
        }

        public bool SupportsAuthGen4
        {
            [return: MarshalAs( UnmanagedType.U1 )]
            get
            {
                return MsgVersion >= 15;
            }
        }


        #endregion
        #endregion

        #endregion

        #region Implement Finalizable


        /// <summary>
        /// Frees the unmanaged header once; a second call finds the pointer null and does nothing.
        /// Header accessors dereference the pointer, so they must not be used afterwards.
        /// </summary>
        public unsafe void Dispose()
        {
            if( MessageBuffer != null )
            {
                Marshal.FreeHGlobal( new IntPtr( MessageBuffer ) );
                MessageBuffer = null;
            }
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Runs Dispose for an instance that was never disposed; a completed Dispose suppresses
        /// this finalizer.
        /// </summary>
        ~Message2()
        {
            Dispose();
        }

        #endregion
}
#endregion
}
