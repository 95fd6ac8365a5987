using System;
using System.IO;

namespace App.Messaging
{
	internal partial class ClientMessageService
	{
		/// <summary>
		/// Starts the session on the attached connection. A local host is this program itself,
		/// so its capabilities are this program's. A remote host is logged in to first: the
		/// client's public key goes out and the host's comes back; the login, encrypted with the
		/// host's key, is answered with the session key and IV encrypted with the client's key;
		/// from then on both directions are encrypted, and the shared pass-phrase is exchanged.
		/// The host's last reply holds its capabilities.
		/// </summary>
		protected void StartSession2( Msg_UserCredentials pCredentials )
		{
			TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::StartSession(): {0}", ConnectionName );
			if ( ActiveConnection.IsLocalConnection )
			{
				m_HostMsg = new Message2();
			}
			else
			{
				// Public keys.
				Message2 msg = new Message2();
				msg.SetAuthenticate( true, true );
				AuthenticateInfo hostKey = new AuthenticateInfo();
				SendAndReceive( msg ).ReadAuthenticate( true, hostKey );

				// Login; the host answers with the session key.
				byte[] login = EncodeLogin( pCredentials );
				msg.SetCommandWithPayload( CommandCode.ClientCreateSession, MessageEncryptor.EncryptWithPublicKey( hostKey.PublicKey, login ) );
				msg.SubCmd = (SubCommand)CommandCode.Client_Auth_ChallengeResponse;
				KeyBlock sessionKey = new KeyBlock();
				SendAndReceive( msg ).ReadSessionId( sessionKey );
				ActiveConnection.InitEncryptors2( sessionKey );
				ActiveConnection.MsgOut.SetRole( QueueRole.TransferToMobile );
				SessionNumber = sessionKey.Checksum;

				// Pass-phrase.
				msg.SetAuthAck( true, true );
				Message2 ack = SendAndReceive( msg );
				if ( 0 != string.Compare( ack.GetSessionAck( true ).pSecretPhrase, Message2.SessionPassPhrase ) )
				{
					throw new MyAppException( 5007, string.Format( "Invalid host passphrase. Connection {0}.", ConnectionName ) );
				}
				m_HostMsg = ack.Clone();
			}
			SessionStartStamp.DT = DateTime.Now;
			SessionState = Job.Active;
			TraceLog.WriteSwitch( TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientMsgSvc::StartSession(): Session {0} with {1} started.", SessionInfo.GetSessionTokenStr( SessionNumber ), ConnectionName );
		}

		/// <summary>
		/// The six login strings, each in BinaryFormatter form, as the host's
		/// Message2.GetClientLogin reads them: user, password hash, machine name, machine GUID,
		/// host GUID and port.
		/// </summary>
		private static byte[] EncodeLogin( Msg_UserCredentials pCredentials )
		{
			string[] values = new string[] { pCredentials.pUserName, pCredentials.pPwdHash, pCredentials.pMachineName, pCredentials.pMachineGUID, pCredentials.pRemoteHostGUID, pCredentials.Port };
			MemoryStream ms = new MemoryStream();
			foreach ( string value in values )
			{
				byte[] bytes = Module.Serialize( ( null != value ) ? value : string.Empty );
				ms.Write( bytes, 0, bytes.Length );
			}
			return ms.ToArray();
		}
	}
}
