namespace AppSupport
{
	using System;
	using System.Text;

	/// <summary>
	/// Packs strings into a byte buffer, each as one length byte and its UTF-8 bytes, and
	/// unpacks them again: the credential block of the login message.
	/// </summary>
	internal static class ByteEncoding
	{
		/// <returns>the number of bytes written at Offset</returns>
		public static int SerializeString( string Text, byte[] Buffer, int Offset )
		{
			byte[] bytes = Encoding.UTF8.GetBytes( Text == null ? string.Empty : Text );
			if ( bytes.Length > 255 )
				throw new ArgumentException( "string too long", "Text" );
			Buffer[Offset] = (byte)bytes.Length;
			Array.Copy( bytes, 0, Buffer, Offset + 1, bytes.Length );
			return bytes.Length + 1;
		}

		public static string[] SerializeStrings( byte[] Buffer, int Count )
		{
			string[] values = new string[Count];
			int offset = 0;
			for ( int i = 0; i < Count; i++ )
			{
				int length = Buffer[offset];
				values[i] = Encoding.UTF8.GetString( Buffer, offset + 1, length );
				offset += length + 1;
			}
			return values;
		}
	}
}
