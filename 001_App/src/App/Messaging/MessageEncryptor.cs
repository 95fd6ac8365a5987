using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Messaging
{
	/// <summary>
	/// The message ciphers. Each queue owns an instance: a Rijndael (AES, CBC, PKCS7) session key
	/// and IV that encrypt and decrypt whole payloads. The statics are the public-key half of the
	/// session handshake: this process's RSA key pair (2048 bit, OAEP), whose public key the
	/// client sends, and with which the host encrypts the session key and IV it hands back.
	/// </summary>
	internal class MessageEncryptor
	{
		/// <summary>
		/// The most an encrypted payload grows: PKCS7 adds one to sixteen bytes.
		/// </summary>
		public static int DfltEncryptionPadding = 16;

		private static object s_KeyLock = new object();
		private static RSACryptoServiceProvider s_KeyPair;

		protected byte[] Key;
		protected byte[] Iv;

		/// <summary>
		/// Starts with a fresh random key and IV.
		/// </summary>
		public MessageEncryptor()
		{
			using ( Rijndael cipher = Rijndael.Create() )
			{
				cipher.KeySize = 256;
				cipher.GenerateKey();
				cipher.GenerateIV();
				CreateEncryptor( cipher.Key, cipher.IV );
			}
		}

		public void CreateEncryptor( byte[] key, byte[] iv )
		{
			lock ( this )
			{
				Key = (byte[])key.Clone();
				Iv = (byte[])iv.Clone();
			}
		}

		public byte[] GetKey()
		{
			lock ( this )
			{
				return (byte[])Key.Clone();
			}
		}

		public byte[] GetIv()
		{
			lock ( this )
			{
				return (byte[])Iv.Clone();
			}
		}

		/// <summary>
		/// Encrypts the first len bytes of data.
		/// </summary>
		public byte[] Encrypt( byte[] data, int len )
		{
			return Transform( data, 0, len, true );
		}

		/// <summary>
		/// Decrypts len bytes of data starting at ofst.
		/// </summary>
		public byte[] Decrypt( byte[] data, int ofst, int len )
		{
			return Transform( data, ofst, len, false );
		}

		protected byte[] Transform( byte[] data, int ofst, int len, bool encrypt )
		{
			using ( Rijndael cipher = Rijndael.Create() )
			{
				cipher.Mode = CipherMode.CBC;
				cipher.Padding = PaddingMode.PKCS7;
				ICryptoTransform transform;
				lock ( this )
				{
					transform = encrypt ? cipher.CreateEncryptor( Key, Iv ) : cipher.CreateDecryptor( Key, Iv );
				}
				using ( transform )
				{
					return transform.TransformFinalBlock( data, ofst, len );
				}
			}
		}

		/// <summary>
		/// This process's public key, as XML.
		/// </summary>
		public static string ExportPublicKeyXml()
		{
			return KeyPair.ToXmlString( false );
		}

		/// <summary>
		/// Decrypts with this process's private key what EncryptWithPublicKey(publicKey, data) encrypted.
		/// </summary>
		public static byte[] DecryptWithPrivateKey( byte[] data )
		{
			RSACryptoServiceProvider rsa = KeyPair;
			int blockSize = rsa.KeySize / 8;
			if ( 0 != data.Length % blockSize )
			{
				throw new CryptographicException( "Invalid key exchange block length." );
			}
			MemoryStream ms = new MemoryStream( data.Length );
			for ( int i = 0; i < data.Length; i += blockSize )
			{
				byte[] block = new byte[ blockSize ];
				Array.Copy( data, i, block, 0, blockSize );
				byte[] plain;
				lock ( s_KeyLock )
				{
					plain = rsa.Decrypt( block, true );
				}
				ms.Write( plain, 0, plain.Length );
			}
			return ms.ToArray();
		}

		/// <summary>
		/// Encrypts data with the peer's public key (XML), in as many RSA blocks as it needs.
		/// </summary>
		public static byte[] EncryptWithPublicKey( string publicKey, byte[] data )
		{
			using ( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider() )
			{
				rsa.FromXmlString( publicKey );
				// OAEP with SHA-1 takes up to the modulus size less 42 bytes per block.
				int chunk = rsa.KeySize / 8 - 42;
				MemoryStream ms = new MemoryStream();
				for ( int i = 0; i < data.Length; i += chunk )
				{
					int len = Math.Min( chunk, data.Length - i );
					byte[] block = new byte[ len ];
					Array.Copy( data, i, block, 0, len );
					byte[] enc = rsa.Encrypt( block, true );
					ms.Write( enc, 0, enc.Length );
				}
				return ms.ToArray();
			}
		}

		private static RSACryptoServiceProvider KeyPair
		{
			get
			{
				lock ( s_KeyLock )
				{
					if ( null == s_KeyPair )
					{
						s_KeyPair = new RSACryptoServiceProvider( 2048 );
					}
					return s_KeyPair;
				}
			}
		}
	}
}
