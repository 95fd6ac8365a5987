using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace App.Messaging
{
	/// <summary>
	/// Payload coding and text of the message frame. A body travels as XML whose root element is
	/// the tag the sender names (the class name: "Msg_FileStatus", "MsgStruct_Error", ...), so the
	/// receiver finds the class from the tag it expects.
	/// </summary>
	internal partial class Message2
	{
		/// <summary>
		/// The pass-phrase both ends exchange as the last step of the session handshake.
		/// </summary>
		public const string SessionPassPhrase = "<secret-phrase>";

		private static Hashtable s_Serializers = new Hashtable();
		private static Hashtable s_PayloadTypes = null;

		#region Payload

		protected void Serialize_Payload( string xmlData, object objData )
		{
			byte[] bytes = ToXmlBytes( xmlData, objData );
			SetPayload( bytes, 0, bytes.Length );
		}

		protected object Unpack_Payload( string xmlTag )
		{
			return FromXmlBytes( xmlTag, PayloadBuffer, 0, PayloadSize );
		}

		/// <summary>
		/// objData as XML under the root element xmlTag, UTF-8 without declaration.
		/// </summary>
		public static byte[] ToXmlBytes( string xmlTag, object objData )
		{
			XmlSerializer serializer = GetSerializer( objData.GetType(), xmlTag );
			MemoryStream ms = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding( false );
			settings.OmitXmlDeclaration = true;
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add( string.Empty, string.Empty );
			using ( XmlWriter writer = XmlWriter.Create( ms, settings ) )
			{
				serializer.Serialize( writer, objData, ns );
			}
			return ms.ToArray();
		}

		/// <summary>
		/// The object of the class named xmlTag read from len bytes of XML at ofst. Throws
		/// InvalidOperationException when the XML is not such an object.
		/// </summary>
		public static object FromXmlBytes( string xmlTag, byte[] bytes, int ofst, int len )
		{
			Type type = FindPayloadType( xmlTag );
			if ( null == type )
			{
				throw new InvalidOperationException( string.Format( "No message body type {0}.", xmlTag ) );
			}
			return FromXmlBytes( type, xmlTag, bytes, ofst, len );
		}

		public static object FromXmlBytes( Type type, string xmlTag, byte[] bytes, int ofst, int len )
		{
			XmlSerializer serializer = GetSerializer( type, xmlTag );
			using ( MemoryStream ms = new MemoryStream( bytes, ofst, len, false ) )
			{
				return serializer.Deserialize( ms );
			}
		}

		private static XmlSerializer GetSerializer( Type type, string xmlTag )
		{
			string key = type.FullName + "/" + xmlTag;
			lock ( s_Serializers )
			{
				XmlSerializer serializer = (XmlSerializer)s_Serializers[ key ];
				if ( null == serializer )
				{
					serializer = new XmlSerializer( type, new XmlRootAttribute( xmlTag ) );
					s_Serializers[ key ] = serializer;
				}
				return serializer;
			}
		}

		private static Type FindPayloadType( string xmlTag )
		{
			lock ( s_Serializers )
			{
				if ( null == s_PayloadTypes )
				{
					s_PayloadTypes = new Hashtable();
					foreach ( Type type in typeof( Message2 ).Assembly.GetTypes() )
					{
						if ( type.IsPublic && type.IsClass && !type.IsAbstract && !s_PayloadTypes.ContainsKey( type.Name ) )
						{
							s_PayloadTypes[ type.Name ] = type;
						}
					}
				}
				return (Type)s_PayloadTypes[ xmlTag ];
			}
		}

		#endregion

		#region Copy and Text

		/// <summary>
		/// Copies the header and the payload into msg.
		/// </summary>
		protected unsafe void CopyCore( Message2 msg )
		{
			int payloadSize = PayloadSize;
			for ( int i = 0; i < 32; i++ )
			{
				( (byte*)msg.MessageBuffer )[ i ] = ( (byte*)MessageBuffer )[ i ];
			}
			if ( payloadSize > 0 )
			{
				msg.GetPayloadBfr( payloadSize );
				Array.Copy( PayloadBuffer, 0, msg.PayloadBuffer, 0, payloadSize );
			}
		}

		/// <summary>
		/// The command name and number, for example "BKM_GetFile(130)".
		/// </summary>
		public static string CmdString( CommandCode Cmd )
		{
			int code = (int)Cmd & 0x00FF;
			string name = Enum.GetName( typeof( CommandCode ), code );
			return string.Format( "{0}({1})", ( null != name ) ? name : "Cmd", code.ToString() );
		}

		/// <summary>
		/// The command word with its flag bits spelled out.
		/// </summary>
		protected static string GetCmdString( CommandCode CmdWord )
		{
			int word = (int)CmdWord;
			StringBuilder sb = new StringBuilder( CmdString( CmdWord ) );
			if ( HasResponseFlag( CmdWord ) )
				sb.Append( "|Rsp" );
			if ( ( ( word >> 13 ) & 1 ) != 0 )
				sb.Append( "|Done" );
			if ( ( ( word >> 12 ) & 1 ) != 0 )
				sb.Append( "|Enc" );
			if ( HasCancelFlag( CmdWord ) )
				sb.Append( "|Cancel" );
			if ( HasBurstFlag( CmdWord ) )
				sb.Append( "|Burst" );
			return sb.ToString();
		}

		/// <summary>
		/// One line about the message: command, sub-command and payload length, and with Detail
		/// above 0 also version, session, sequence and CRC.
		/// </summary>
		public unsafe string GetString( int Detail )
		{
			byte* hdr = (byte*)MessageBuffer;
			StringBuilder sb = new StringBuilder( 128 );
			sb.AppendFormat( "Msg {0}", CmdStr );
			sb.AppendFormat( " Sub:{0}", ( *(ushort*)( hdr + 2 ) ).ToString() );
			sb.AppendFormat( " Len:{0}", PayloadSize.ToString() );
			if ( Detail > 0 )
			{
				sb.AppendFormat( " Ver:{0}", MsgVersion.ToString() );
				sb.AppendFormat( " Ses:{0}", MsgSessionId.ToString() );
				sb.AppendFormat( " Seq:{0}", ( *(int*)( hdr + 20 ) ).ToString() );
				sb.AppendFormat( " Crc:{0}", ( *(uint*)( hdr + 24 ) ).ToString( "X8" ) );
			}
			return sb.ToString();
		}

		/// <summary>
		/// GetString( Detail ), and with Detail above 0 the first 32 payload bytes in hex.
		/// </summary>
		public string Dump( int Detail )
		{
			StringBuilder sb = new StringBuilder( GetString( Detail ) );
			if ( Detail > 0 && PayloadSize > 0 && null != PayloadBuffer )
			{
				int count = Math.Min( Math.Min( PayloadSize, PayloadBuffer.Length ), 32 );
				sb.Append( " Data:" );
				for ( int i = 0; i < count; i++ )
				{
					sb.Append( PayloadBuffer[ i ].ToString( "X2" ) );
				}
			}
			return sb.ToString();
		}

		#endregion
	}
}
