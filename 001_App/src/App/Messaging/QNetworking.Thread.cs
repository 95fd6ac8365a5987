using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	/// <summary>
	/// The connection's worker thread, its TCP link and its names. A local connection is a loop:
	/// what is put in MsgOut arrives in MsgIn. With a command-response queue (Attach2(true)) the
	/// worker sorts what arrives in MsgIn: commands go to MsgHandler for the host service,
	/// responses to CmdResp for the client, so one local connection carries both ends.
	/// </summary>
	internal partial class Connection
	{
		/// <summary>
		/// The peer's name for messages: the host named in the connection identifier, else the
		/// remote end point ("Local" for a local connection).
		/// </summary>
		public string RemoteHostName
		{
			get
			{
				if ( null != ConnectionId && !IsLocal && SizeFormatter.IsNotEmpty( ConnectionId.Host ) )
				{
					return ConnectionId.Host;
				}
				return RemoteEndPointName;
			}
		}

		/// <summary>
		/// The queue the host service reads its commands from.
		/// </summary>
		public MessageQueue Receiver
		{
			get { return MsgHandler; }
		}

		/// <summary>
		/// True while the link is up and the worker has not been asked to halt.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsLinkActive()
		{
			return Connected && RunState < QThreading.ThreadRunStates.HaltRequest;
		}

		/// <summary>
		/// True while the link is up and its worker thread runs.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsLinkRunning()
		{
			return Connected && null != WorkerThread && WorkerThread.IsAlive;
		}

		/// <summary>
		/// Opens the TCP link to a remote host. Call before Attach2.
		/// </summary>
		public void ConnectTo( string pAddress, int nPort )
		{
			Debug.Assert( !IsLocal, "CConnection::Connect()" );
			TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "CConnection::Connect(): {0}:{1}.", pAddress, nPort.ToString() );
			Socket socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
			try
			{
				socket.Connect( pAddress, nPort );
			}
			catch ( SocketException e )
			{
				socket.Close();
				throw new RetryableException( MyAppException.SetWarning( 4404 ), String.Format( "Unable to connect to {0}:{1}.", pAddress, nPort.ToString() ), e );
			}
			AssignSocket( socket );
		}

		/// <summary>
		/// Takes a connected socket (one ConnectTo opened, or one the listener accepted). Call
		/// before Attach2.
		/// </summary>
		public void AssignSocket( Socket pSocket )
		{
			Socket = pSocket;
			Socket.NoDelay = true;
			RemoteEndPointName = Socket.RemoteEndPoint.ToString();
			ConnectionName = RemoteEndPointName;
			Connected = true;
			ReceiveState = ConnectionState.ConnState_Connected;
			IdleTimer.RestartNow();
		}

		/// <summary>
		/// Moves data until the connection ends or a halt is requested: sends MsgOut, receives
		/// into MsgIn and sorts arrived messages. It waits on the send handles while idle and on
		/// the completion handles while nothing could move.
		/// </summary>
		protected void RunConnectionThread()
		{
			RunState = QThreading.ThreadRunStates.Run;
			ReadyEvent.Set();
			TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::RunConnectionThread(): Entry.", this.ConnectionName );
			try
			{
				while ( RunState < QThreading.ThreadRunStates.HaltRequest && Connected )
				{
					int outBefore = MsgOut.Count();
					int inBefore = MsgIn.Count();

					SendPacket2();
					BeginReceivePacket2();
					SortMessages();

					if ( !IsLocal && IdleTimer.Done )
					{
						TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Info, "[{0}]CConnection::RunConnectionThread(): idle timeout.", this.ConnectionName );
						this.EndConnection2();
						break;
					}

					if ( MsgOut.Count() != outBefore || MsgIn.Count() != inBefore )
					{
						continue;
					}
					if ( ReceiveState != ConnectionState.ConnState_Begin && ReceiveDoneEvent.WaitOne( 0, false ) )
					{
						// No read could start (MsgIn full or throttled), so the receive event is
						// left set and would end any wait at once: pause instead.
						Thread.Sleep( 10 );
					}
					else if ( IsSending || !MsgOut.IsEmpty() )
					{
						WaitHandle.WaitAny( WaitHandles, 20, false );
					}
					else
					{
						WaitHandle.WaitAny( SendWaitHandles, 250, false );
					}
				}
			}
			catch ( ThreadAbortException )
			{
				throw;
			}
			catch ( Exception e )
			{
				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Warning, "[{0}]CConnection::RunConnectionThread(): {1}", this.ConnectionName, e.Message );
				this.EndConnection2();
			}
			finally
			{
				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::RunConnectionThread(): Exit. {1}", this.ConnectionName, this.Describe() );
				RunState = QThreading.ThreadRunStates.Halted;
			}
		}

		/// <summary>
		/// Keeps the first message's header as the peer's capabilities and, with a
		/// command-response queue, moves each complete message from MsgIn to MsgHandler (commands)
		/// or CmdResp (responses). Heartbeat responses only keep the link alive and are dropped.
		/// A message stays in MsgIn while its target queue is full.
		/// </summary>
		protected void SortMessages()
		{
			int msgSize;
			while ( ( msgSize = MsgIn.GetMsgSize() ) > 0 )
			{
				if ( null == PeerCapabilities )
				{
					// Read under the queue lock: without a command-response queue the host
					// service takes messages from MsgIn itself.
					lock ( MsgIn.SyncRoot )
					{
						msgSize = MsgIn.GetMsgSize();
						if ( msgSize > 0 )
						{
							byte[] bytes = new byte[ msgSize ];
							MsgIn.Read( bytes, msgSize, false, 0 );
							CurrentMessage.FromBytes( bytes );
							SetPeerCapabilities( CurrentMessage );
						}
					}
				}
				if ( !HasCmdResponse )
				{
					break;
				}
				bool isResponse = Message2.HasResponseFlag( MsgIn.PeekCmd2() );
				MessageQueue target = isResponse ? CmdResp : MsgHandler;
				if ( target.FreeSpace() < msgSize + MessageEncryptor.DfltEncryptionPadding )
				{
					break;
				}
				MsgIn.GetMsg2( CurrentMessage );
				if ( isResponse && ( CommandCode.Client_Heartbeat == CurrentMessage.Cmd || CommandCode.Client_Heartbeat3 == CurrentMessage.Cmd ) )
				{
					continue;
				}
				target.PutMsg2( CurrentMessage );
			}
		}
	}
}
