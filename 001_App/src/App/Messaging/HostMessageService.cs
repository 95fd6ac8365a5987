/*
 * Holds the host side of one Connection: a background thread, the current request and response
 * messages, heartbeat timing, and the authentication handshake that moves SessionState toward
 * serving. The constructor takes an instance id under a shared lock and attaches the connection,
 * which starts the connection's own worker thread. It then builds wait-handle arrays that mix
 * connection events with a local stop event, and starts the host thread last. Outbound traffic
 * goes through SendMessage, which waits on MsgOut's space event while the queue is full;
 * SendBurst2 and HandleAuthCommand build replies from RequestMessage and send them through it.
 * Shutdown3 raises the halt state, sets the stop event, polls RunState for up to 30000 ms, then
 * passes the thread to ThreadHelper.AbortThread.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	/**
	 * HostMessageService wraps a Connection.  It provides brokered message support to the remote host.
	 */
	internal abstract partial class HostMessageService
	{
		#region Public Types
		/// <summary>
		/// SendBurst2 calls this repeatedly, each time with a fresh response and the caller's state
		/// object. Returning 0 asks for another round; any other value ends the burst and becomes
		/// the final SubCommand.
		/// </summary>
		public delegate int CommandHandler( Message2 pMsg, object pParams );
		#endregion

		#region Public Static Data
		/// <summary>
		/// Both counters change only inside the constructor, while SyncRoot is held; Describe
		/// reports ActiveInstances.
		/// </summary>
		public static int NextInstanceId = 0;
		public static int ActiveInstances = 0;

		protected static Object SyncRoot = new Object();
		#endregion

		#region Fields
		public int InstanceId;
		/// <summary>
		/// Volatile because Shutdown3 polls it from a different thread than the host thread. The
		/// enum's order matters, since SendMessage and Shutdown3 compare it with &lt;= and &lt;.
		/// </summary>
		public volatile QThreading.ThreadRunStates RunState;
		public Connection OwnerConnection;
		public CreateCmdTicket.CallState CurrentPhase;
		protected Thread HostThread;
		protected ManualResetEvent StopEvent;
		protected ManualResetEvent[] WaitHandles;
		protected ManualResetEvent[] SendWaitHandles;
		/// <summary>
		/// The inbound command being served. HandleAuthCommand reads its SubCmd and
		/// SendMessageWithParams builds replies from it, so both assume it still holds the message
		/// they answer.
		/// </summary>
		protected Message2 RequestMessage;
		/// <summary>
		/// Reused by SendBurst2 and HandleAuthCommand; SendBurst2 leaves its final, unsent
		/// end-of-burst message here for the caller.
		/// </summary>
		protected Message2 ResponseMessage;
		protected bool HeartbeatEnabled;
		protected CountdownTimer HeartbeatTimer;
		/// <summary>
		/// Filled by ReadAuthenticate in the first handshake step; its PublicKey is needed later by
		/// BuildSessionId in the challenge-response step.
		/// </summary>
		protected AuthenticateInfo AuthState;
		protected Msg_UserCredentials Credentials;
		protected SessionToken Token;
		#endregion

		#region Abstract Methods
		/// <summary>
		/// HandleAuthCommand treats AuthResults == 1 as success. A LogonFailure or MyAppException
		/// thrown from here is turned into an error reply to the peer before it is rethrown.
		/// </summary>
		protected abstract Msg_UserCredentials AuthenticateUser( Msg_UserCredentials pRequest );
		protected abstract void CheckMessages();
		#endregion

		#region CTor and DTor
		public HostMessageService( Connection pTheConnection, [MarshalAs( UnmanagedType.U1 )]
		bool CreateCmdResponseQueue )
		{
			// Id assignment and the counter increment share one lock, so two constructors running
			// at once never get the same InstanceId.
			Monitor.Enter( HostMessageService.SyncRoot );
			HostMessageService.ActiveInstances += 1;
			this.InstanceId = HostMessageService.NextInstanceId;
			HostMessageService.NextInstanceId += 1;
			Monitor.Exit( HostMessageService.SyncRoot );
			CurrentPhase = CreateCmdTicket.CallState.Finished;
			RunState = QThreading.ThreadRunStates.Startup;

			StopEvent = new ManualResetEvent( false );

			OwnerConnection = pTheConnection;

			// The SessionState setter writes through to OwnerConnection, so it must follow the
			// assignment above; before that assignment the setter would do nothing.
			SessionState = Job.Sec_Wait;
			// Attach2 must run before the wait handles are built, because it creates MsgHandler or
			// points it at MsgIn; it also starts the connection's worker thread.
			OwnerConnection.Attach2( CreateCmdResponseQueue );
			RequestMessage = new Message2();
			ResponseMessage = new Message2();
			AuthState = new AuthenticateInfo();
			Credentials = null;
			Token = null;

			HeartbeatEnabled = false;

			// A setting of 0 falls back to 150000; any other value is used as given.
			int heartbeatTimeout = Settings.CurrentSettings.InternalSettings.HostHeartbeatPeriodMsec;
			if ( 0 == heartbeatTimeout )
			{
				heartbeatTimeout = 150000;
			}
			HeartbeatTimer = new CountdownTimer( (uint)heartbeatTimeout, true );
			// WaitAny on this array returns 0 for an incoming message, 1 when the connection
			// halts, and 2 when Shutdown3 sets StopEvent.
			WaitHandles = new ManualResetEvent[3];
			WaitHandles[ 0 ] = OwnerConnection.MsgHandler.MessageInEvent;
			WaitHandles[ 1 ] = OwnerConnection.HaltEvent;
			WaitHandles[ 2 ] = StopEvent;

			// SendMessage waits on these when MsgOut is full. Freed space, a halted connection or
			// a stopping service each wake it.
			SendWaitHandles = new ManualResetEvent[3];
			SendWaitHandles[ 0 ] = OwnerConnection.MsgOut.SpaceAvailableEvent;
			SendWaitHandles[ 1 ] = OwnerConnection.HaltEvent;
			SendWaitHandles[ 2 ] = StopEvent;

			// The thread starts only after every field is set, since RunHostThread may run at
			// once. As a background thread at below-normal priority it cannot keep the process
			// alive, and its name carries the peer's host name for traces.
			ThreadStart ts = new ThreadStart( this.RunHostThread );
			HostThread = new Thread( ts );

			HostThread.Name = "HostMsgSvc " + this.ConnectionName;
			HostThread.IsBackground = true;
			HostThread.Priority = ThreadPriority.BelowNormal;

			HostThread.Start();
		}
		#endregion

		#region Public Methods

		public string Describe()
		{
			// InstCnt shows the static ActiveInstances shared by every instance, not a per-object
			// number.
			System.Text.StringBuilder	sb = new System.Text.StringBuilder(  );

			sb.Append( "HostMsgSvc" );

			int j = this.Id;
			sb.AppendFormat( " Id:{0}", j.ToString() );
			sb.AppendFormat( " Name:{0}", this.ConnectionName );
			sb.AppendFormat( " InstCnt:{0}", HostMessageService.ActiveInstances.ToString() );
			return sb.ToString();
		}

		/// <summary>
		/// HaltRequest runs before StopEvent is set, so a host thread woken by the stop event
		/// already sees the raised RunState. Polling every 5 ms continues until RunState reaches
		/// SafeToKill or 30000 ms pass. AbortThread is called in both cases with the final
		/// RunState; a timeout only adds a warning trace.
		/// </summary>
		public void Shutdown3()
		{
			TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]HostMsgSvc::Shutdown(): Entry", this.ConnectionName );
			HaltRequest();
			StopEvent.Set();

			CountdownTimer	timeout = new CountdownTimer( 30000d );

			if ( ! timeout.Done )
			{
				while ( RunState < QThreading.ThreadRunStates.SafeToKill )
				{
					Thread.Sleep( 5 );
					if ( timeout.Done )
					{
						break;
					}
				}
			}

			if ( timeout.Done )
			{
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "[{0}]HostMsgSvc::Shutdown(): shutdown timeout. Run State:{1}", this.ConnectionName, RunState.ToString() );
			}

			ThreadHelper.AbortThread( RunState, HostThread );

			// The null check only guards the closing trace, which calls OwnerConnection.Describe.
			if ( null != OwnerConnection )
			{
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "[{0}]HostMsgSvc::Shutdown(): Exit, Thread Run State:{1} {2}", this.ConnectionName, RunState.ToString(), OwnerConnection.Describe() );
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Sends only when heartbeats are enabled and HeartbeatTimer has run out. Client_Heartbeat3
		/// is chosen only when the peer's recorded capabilities allow it; with no capabilities
		/// recorded yet, the older Client_Heartbeat goes out. The timer restarts whatever
		/// SendMessage returns, so the next heartbeat comes one full period later.
		/// </summary>
		protected void CheckHeartbeat()
		{
			if ( true == HeartbeatEnabled && HeartbeatTimer.Done )
			{
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]HostMsgSvc::ChkHeartbeat(): sending heartbeat.", this.ConnectionName );

				Message2 heartbeatMsg = new Message2();

				if ( null != OwnerConnection.PeerCapabilities && OwnerConnection.PeerCapabilities.SupportsHeartbeat3 )
				{
					heartbeatMsg.Cmd = CommandCode.Client_Heartbeat3;
				}
				else
				{
					heartbeatMsg.Cmd = CommandCode.Client_Heartbeat;
				}
				SendMessage( heartbeatMsg );
				HeartbeatTimer.RestartNow();
			}
		}

		/// <summary>
		/// Returns the PutMsg2 result: 0 or more once the message is queued, or -1 if the
		/// connection is down, RunState is past Stop, or the message is cancelled before any
		/// attempt. A negative PutMsg2 result means MsgOut is full; the loop then waits up to 30000
		/// ms on SendWaitHandles and throws 2007 on timeout. After a wake it stops if the
		/// connection dropped; otherwise it re-checks RunState and CancelOp and tries again,
		/// returning the last negative result if those checks end the loop.
		/// </summary>
		protected int SendMessage( Message2 pMsg )
		{
			int	nRet = -1;

			if ( OwnerConnection.IsConnected() )
			{
				while ( RunState <= QThreading.ThreadRunStates.Stop && ! pMsg.CancelOp )
				{
					nRet = OwnerConnection.MsgOut.PutMsg2( pMsg );	// throws
					if ( 0 <= nRet )
					{
						break;
					}
					else if ( WaitHandle.WaitTimeout == WaitHandle.WaitAny( SendWaitHandles, 30000, false ) )
					{
						throw new MyAppException( 2007, "HostMsgSvc:TrySendMessage() timeout waiting to send." );
					}
					else if ( !OwnerConnection.IsConnected() )
					{
						break;
					}
				}
			}
			return nRet;
		}

		protected void SendMessageWithParams( string subCmd, object subCmdParams )
		{
			// The reply is built from RequestMessage, so this only answers the command currently
			// held there; the send result is not checked.
			Message2 msg = RequestMessage.CreateResponseWith( subCmd, subCmdParams );	// throws
			SendMessage( msg );
		}

		/// <summary>
		/// Used to send a potential unlimited stream of records to a remote query host, format responding appropriate
		/// Note: this is a boundary function that will catch any transmit exceptions
		/// </summary>
		/// <param name="inboundMsg">the command as received from remote host</param>
		/// <returns>an appropriate subcmd code to designate the result</returns>
		protected int SendBurst2( Message2 inboundMsg, CommandHandler pAss, object pTickAsObj )
		{
			// Each round builds a fresh Rs_Burst reply and lets the handler fill it; a 0 result
			// sends it and loops. A non-zero result ends the loop and marks the last message with
			// ResponseDone, with that result as SubCmd; that message is left in ResponseMessage
			// and not sent here. Example: results 0, 0, 7, with payload on the third round, send
			// two bursts. If the inbound message supports an end-burst payload, the third payload
			// stays on the final message; otherwise it is sent as a burst and an empty reply
			// carries code 7.
			int nRet = 0;
			try
			{
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]CMsgHandler::SendBurst()", this.ConnectionName );
				do
				{
					ResponseMessage = inboundMsg.CreateResponse();
					ResponseMessage.SubCmd = SubCommand.Rs_Burst;

					nRet = pAss( ResponseMessage, pTickAsObj );
					// subclass tickets should check to see if a different nRet is here and change their internal state as appropriate

					if ( 0 == nRet )
					{
						SendMessage( ResponseMessage );
					}
					else
					{
						if ( true == ResponseMessage.HasPayload )
						{
							if ( inboundMsg.SupportsEndBurstPayload )
							{
								ResponseMessage.ResponseDone = true;
								ResponseMessage.SubCmd = (SubCommand)nRet;
								break;
							}

							SendMessage( ResponseMessage );
							ResponseMessage = inboundMsg.CreateResponse();
						}
						ResponseMessage.ResponseDone = true;
						ResponseMessage.SubCmd = (SubCommand)nRet;
					}
				}
				while ( 0 == nRet );
			}
			catch ( MyAppException )
			{
				// MyAppException passes through untouched; any other failure is wrapped as 3257,
				// with the original kept as the inner exception.
				throw;
			}
			catch ( Exception e )
			{
				throw new MyAppException( 3257, "Error trying to send data.", e );
			}
			return nRet;   // serviced correctly
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Runs one handshake step, chosen by RequestMessage.SubCmd, with SessionState enforcing
		/// the order. Client_Authenticate or Client_Authenticate2 sets Ser_Begin_Auth. The
		/// challenge response needs that state and sets Ser_Continue_Auth. The share step needs
		/// Ser_Continue_Auth and ends in Svc_Serving. A step out of order throws 5002.
		/// </summary>
		protected void HandleAuthCommand()
		{
			Msg_UserCredentials creds = null;

			try
			{
				KeyBlock	peerChall;
				SecretPhraseInfo	phraseInfo;
				bool		isAuthGen2;
				// The sub-command is switched on as a CommandCode value, not as a SubCommand.
				int		subCmd = (int)RequestMessage.SubCmd;
				string		passPhrase;
				Msg_UserCredentials	reqResult;


				switch ( (CommandCode)subCmd )
				{
				case CommandCode.Client_Authenticate:
				case CommandCode.Client_Authenticate2:
					SessionState = Job.Ser_Begin_Auth;
					// ReadAuthenticate stores the peer's data, including the public key, in
					// AuthState for the next step; the reply echoes whether the request supports
					// AuthGen4.
					RequestMessage.ReadAuthenticate( false, AuthState );
					ResponseMessage = RequestMessage.CreateResponse();

					bool supportsAuthGen4 = RequestMessage.SupportsAuthGen4;
					ResponseMessage.SetAuthenticate( false, supportsAuthGen4 );

					this.SendMessage( ResponseMessage );

					break;

				case CommandCode.Client_Auth_ChallengeResponse:

					if ( SessionState != Job.Ser_Begin_Auth )
					{
						Debug.Assert( false, "HostMsgSvc::HostCmdAuthenticate(): bad state" );
						throw new MyAppException( 5002, "Remote user authentication failure.");
					}

					// Get the inbound Response Payload
					SessionState = Job.Ser_Continue_Auth;
					// The reply is created before AuthenticateUser runs, so the error replies
					// below answer this same request.
					ResponseMessage = RequestMessage.CreateResponse();

					reqResult = RequestMessage.GetClientLogin();
					try
					{
						creds = this.AuthenticateUser( reqResult );
					}
					catch ( LogonFailure ff )
					{
						#region LogonFailure
						// The message is replaced before the error reply is built, so the peer
						// gets only the generic text; the same exception object is rethrown, so
						// the caller sees the replaced message too.
						ff.Message = "Authentication failure. Please try again later.";
						ResponseMessage = ResponseMessage.MakeErrorFrom( ff );
						SendMessage( ResponseMessage );
						throw;
						#endregion
					}
					catch ( MyAppException X )
					{
						#region MyAppException
						// Only error code 3241 keeps its own message in the reply; every other
						// MyAppException is reported to the peer as an internal host error. In
						// both cases the exception is rethrown after the reply is sent.
						if ( X.ErrorCode != 3241 )
						{
							X.Message = "Internal error on host.";
							ResponseMessage = ResponseMessage.MakeErrorFrom( X );
						}
						else
						{
							ResponseMessage = ResponseMessage.MakeErrorFrom( X );
						}
						SendMessage( ResponseMessage );
						throw;
						#endregion
					}

					// Any AuthResults other than 1 is a refusal. The peer gets AuthErrCode and
					// AuthResultsMsg, the thread sleeps 5000 ms, and then the code is thrown as a
					// MyAppException.
					if ( creds.AuthResults != 1 )
					{
						Debug.Assert( 0 != creds.AuthErrCode, "HostMsgSvc:HostCmdAuthenticate(): missing AuthErrCode" );
						// Return the message back to the client
						ResponseMessage = ResponseMessage.MakeErrorMsg2( (int)creds.AuthErrCode, creds.AuthResultsMsg );
						SendMessage( ResponseMessage );
						Thread.Sleep( 5000 );
						TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "HostMsgSvc:HostCmdAuthenticate(): Auth Failed, User {0} not authorized, {1} [{2}]", creds.pUserName, creds.AuthResultsMsg, creds.AuthErrCode.ToString() );
						throw new MyAppException( (int)creds.AuthErrCode, "Remote user authentication failed." );
					}

					// Save the results and send back
					Credentials = creds;
					// The token's UserName is the connection name passed here, not the user name
					// from the credentials.
					Token = SessionToken.FromCredentials( this.ConnectionName, Credentials );

					Debug.Assert( null != AuthState.PublicKey, "HostMsgSvc::HostCmdAuthenticate()" );

					// The challenge block carries the inbound encryptor's key and IV, with the new
					// session id in Checksum; BuildSessionId receives it together with the public
					// key saved in the first step.
					peerChall = new KeyBlock();
					peerChall.Key = OwnerConnection.MsgIn.Encryptor.GetKey();
					peerChall.Iv = OwnerConnection.MsgIn.Encryptor.GetIv();
					peerChall.Checksum = Credentials.SessionId;

					ResponseMessage.BuildSessionId( AuthState.PublicKey, peerChall );
					SendMessage( ResponseMessage );
					break;

				case CommandCode.Client_Auth_Share:
				case CommandCode.Client_Auth_Share2:

					// The share step is accepted only right after a successful challenge response.
					if ( SessionState != Job.Ser_Continue_Auth )
					{
						Debug.Assert( false, "HostMsgSvc::HostCmdAuthenticate()" );
						throw new MyAppException( 5002, "Remote user authentication failure");
					}
					SessionState = Job.Ser_GotFinal_Auth;

					OwnerConnection.MsgOut.SetRole( QueueRole.Receiver );
					// Client_Auth_Share2 carries the phrase in the session ack and fails with
					// 5007; the older Client_Auth_Share carries it as ack text and fails with
					// 5003. Both forms are compared case-sensitively against
					// Message2.SessionPassPhrase.
					isAuthGen2 = ((CommandCode)subCmd == CommandCode.Client_Auth_Share2);
					if ( isAuthGen2 )
					{
						// Check the passphrase

						if ( 0 != String.Compare( RequestMessage.GetSessionAck( false ).pSecretPhrase, Message2.SessionPassPhrase ) )
						{
							Debug.Assert( false, "HostMsgSvc::HostCmdAuthenticate()" );
							throw new MyAppException( 5007, "HostCmdAuthenticate(): Invalid passphrase.");
						}
					}
					else
					{
						phraseInfo = new SecretPhraseInfo();
						RequestMessage.ReadAckText( phraseInfo );

						passPhrase = Message2.SessionPassPhrase;
						if ( 0 != String.Compare( phraseInfo.Phrase, passPhrase ) )
						{
							Debug.Assert( false, "HostMsgSvc::HostCmdAuthenticate()" );
							throw new MyAppException( 5003, "HostCmdAuthenticate(): Invalid passphrase.");
						}
					}

					ResponseMessage = RequestMessage.CreateResponse();
					ResponseMessage.SetAuthAck( false, isAuthGen2 );
					SendMessage( ResponseMessage );

					// Svc_Serving is set only after the acknowledgement has gone through
					// SendMessage.
					SessionState = Job.Svc_Serving;

					TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "[{0}]HostMsgSvc:HostCmdAuthenticate(): Session {1} established.", this.ConnectionName, SessionInfo.GetSessionTokenStr( Credentials.SessionId ) );
					break;

				default:
					throw new MyAppException( 9008, String.Format( "{0} HostCmdAuthenticate(): Invalid SubCmd {1}." , this.ConnectionName, subCmd.ToString() ) );
				}
			}
			catch ( MyAppException )
			{
				throw;
			}
			catch ( CryptographicException e )
			{
				throw new MyAppException( 4301, "HostMsgSvc:HostCmdAuthenticate(): Crypto", e );
			}
			catch ( Exception e )
			{
				throw new MyAppException( 4300, "HostMsgSvc:HostCmdAuthenticate()", e );
			}
		}

		/// <summary>
		/// Halt request is only allowed if it won't overwrite the enum of thread status
		/// </summary>
		protected virtual void HaltRequest()
		{
			// Shutdown3 calls this before setting StopEvent; subclasses can override it to add
			// their own halt handling.
			if ( QThreading.ThreadRunStates.HaltRequest > RunState )
			{
				RunState = QThreading.ThreadRunStates.HaltRequest;
			}
		}

		protected virtual void HaltCleanup()
		{
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// HostState.  This is a state to manage entry into the system
		/// </summary>
		public Job SessionState
		{
			get
			{
				// The value lives on the Connection, so EndConnection2 resetting it to Sec_Wait
				// shows up here without notifying this service.
				return OwnerConnection.SessionState;
			}
			set
			{
				if ( null != OwnerConnection )
				{
					OwnerConnection.SessionState = value;
				}
			}
		}

		/// <summary>
		/// Heartbeat
		/// </summary>
		public bool Heartbeat
		{
			[param: MarshalAs ( UnmanagedType.U1 )] set
			{
				// Only the flag changes here; CheckHeartbeat reads it each time it runs, and
				// HeartbeatTimer is not restarted.
				HeartbeatEnabled = value;
				string offOn;
				if ( true == value )
				{
					offOn = "On";
				}
				else
				{
					offOn = "Off";
				}
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "[{0}]HostMsgSvc::set_Heartbeat() {1}", this.ConnectionName, offOn );
			}
		}

		/// <summary>
		/// Connection
		/// </summary>
		public Connection Connection
		{
			get
			{
				return OwnerConnection;
			}
		}

		public virtual string ConnectionName
		{
			get
			{
				String	endPointName;

				// Used as the prefix of every trace line and in the thread name; without a
				// connection it is an empty string.
				if ( null != OwnerConnection )
				{
					endPointName = OwnerConnection.RemoteHostName;
				}
				else
				{
					endPointName = string.Empty;
				}
				return endPointName;
			}
		}
		#endregion

		#region Public Misc
		public void Dispose(  )
		{
			// Only suppresses finalization; stopping the thread and the connection is left to
			// Shutdown3.
			GC.SuppressFinalize( this );
		}
		#endregion
	}
}
