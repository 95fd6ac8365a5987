/*
 * Serializable authentication message; defaults are version 0, cipher 1 and empty key and phrase
 * strings.
 */
using System;

[Serializable()]
public class Msg_Authenticate
{
	public Msg_Authenticate()
	{
		this.SSLVersion = 0;
		this.Cipher = 1;
		this.pPublicKey = string.Empty;
		this.pSecretPhrase = string.Empty;
	}

	public ushort	SSLVersion;
	public ushort	Cipher;
	public string	pPublicKey;
	public string	pSecretPhrase;
}
