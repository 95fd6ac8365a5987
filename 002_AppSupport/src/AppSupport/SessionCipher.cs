namespace AppSupport
{
	using System;
	using App.Messaging;

	/// <summary>
	/// MessageBuffer's session cipher: the same Rijndael session key and RSA key exchange as
	/// App.Messaging.MessageEncryptor, under the names MessageBuffer uses.
	/// </summary>
	internal class SessionCipher : MessageEncryptor
	{
		public byte[] EncryptFinalBlock( byte[] Buffer, int Length )
		{
			return this.abz( Buffer, Length );
		}

		/// <summary>
		/// Decrypts the first Length bytes of Buffer in place and returns the plain length.
		/// </summary>
		public int DecryptFinalBlock( byte[] Buffer, int Length )
		{
			byte[] plain = this.abz( Buffer, 0, Length );
			Array.Copy( plain, 0, Buffer, 0, plain.Length );
			return plain.Length;
		}

		public static string ExportPublicKeyXml()
		{
			return MessageEncryptor.aby();
		}

		public static byte[] EncryptWithPublicKey( string PublicKeyXml, byte[] Data )
		{
			return MessageEncryptor.abz( PublicKeyXml, Data );
		}

		public static byte[] DecryptWithPrivateKey( byte[] Data )
		{
			return MessageEncryptor.abz( Data );
		}
	}
}
