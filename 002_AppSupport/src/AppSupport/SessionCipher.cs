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
			return this.Encrypt( Buffer, Length );
		}

		/// <summary>
		/// Decrypts the first Length bytes of Buffer in place and returns the plain length.
		/// </summary>
		public int DecryptFinalBlock( byte[] Buffer, int Length )
		{
			byte[] plain = this.Decrypt( Buffer, 0, Length );
			Array.Copy( plain, 0, Buffer, 0, plain.Length );
			return plain.Length;
		}
	}
}
