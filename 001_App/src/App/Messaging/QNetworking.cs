/*
 * Wraps one socket, or an in-process local link, behind two byte queues: MsgOut holds bytes to
 * send and MsgIn collects bytes from the peer. Attach2 decides whether incoming messages go to a
 * separate MsgHandler and CmdResp pair or straight to MsgIn; it also names the connection from its
 * endpoints and starts the worker thread. SendPacket2 and BeginReceivePacket2 post at most one
 * asynchronous socket operation per direction. SendCallback2 and ReceiveCallback finish those
 * operations, update counters and timers, and set the done events held in the wait arrays.
 * EndConnection2 tears down the socket under a static lock and sets HaltEvent; Shutdown2 stops the
 * worker by polling RunState, then aborting. SessionToken records a name, machine GUID and session
 * id taken from authenticated credentials.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	/// <summary>
	/// Connection wraps a remote or local socket connection
	/// </summary>
	internal partial class Connection
	{
		#region Public Types
		/// <summary>
		/// Code compares these values with &lt; and &lt;=, so their numeric order matters.
		/// ReceiveCallback drops data at EndError or above, and BeginReceivePacket2 starts a
		/// receive only at Connected or below, or at End.
		/// </summary>
		public enum ConnectionState
		{
			ConnState_Disposed = 6,
			ConnState_EndError = 5,
			ConnState_End = 4,
			ConnState_Callback = 3,
			ConnState_Begin = 2,
			ConnState_Connected = 1,
			ConnState_NotConnected = 0
		}
		#endregion


		#region Fields
		public static int InstanceCount = 0;
		/// <summary>
		/// Null by default. When set, the constructor checks both I/O buffers out of it instead of
		/// allocating them, so its buffers must hold at least 4096 bytes, the size that
		/// BeginReceive and the send dequeue use.
		/// </summary>
		public static QBfrPool BufferPool = null;
		/// <summary>
		/// Static, so EndConnection2 on any connection is serialised with every other connection's
		/// teardown.
		/// </summary>
		protected static object SyncRoot = new object();

		public string ConnectionName;
		public string RemoteEndPointName;
		public volatile QThreading.ThreadRunStates RunState;
		public Thread WorkerThread;
		public ManualResetEvent ShutdownEvent;
		public ManualResetEvent ReadyEvent;
		public ManualResetEvent HaltEvent;
		public ManualResetEvent ReceiveDoneEvent;
		public ManualResetEvent SendDoneEvent;
		public Socket Socket;
		/// <summary>
		/// The first message passed to SetPeerCapabilities, cloned;
		/// HostMessageService.CheckHeartbeat reads it to choose the heartbeat command.
		/// </summary>
		public Message2 PeerCapabilities;
		protected ManualResetEvent[] WaitHandles;
		protected ManualResetEvent[] SendWaitHandles;
		protected bool IsLocal;
		protected ConnectionIdentifier ConnectionId;
		protected bool IsDestroyed;
		protected bool HasCmdResponse;
		protected bool Connected;
		/// <summary>
		/// True from BeginSend until SendCallback2 runs; while it is set, SendPacket2 starts no new
		/// send.
		/// </summary>
		protected bool IsSending;
		protected ConnectionState ReceiveState;
		public Job SessionState;
		public MessageQueue MsgOut;
		public MessageQueue MsgIn;
		public MessageQueue CmdResp;
		/// <summary>
		/// Either a queue of its own or the same object as MsgIn, depending on Attach2's argument.
		/// </summary>
		public MessageQueue MsgHandler;
		protected Message2 CurrentMessage;
		protected int ReceiveBufferSize;
		protected int SendBufferSize;
		protected byte[] ReceiveBuffer;
		protected byte[] SendBuffer;
		protected CountdownTimer IdleTimer;
		protected CountdownTimer ReceiveTimer;
		protected CountdownTimer SendTimer;
		protected ThroughputTimer SendThrottle;
		protected ThroughputTimer ReceiveThrottle;
		protected int PendingSendCount;
		/// <summary>
		/// Size of the most recent receive, added to ReceiveThrottle only when the next receive
		/// begins.
		/// </summary>
		protected int ReceivedByteCount;
		protected long TotalBytesTransferred;
		#endregion


		#region Public Static Methods
		static Connection()
		{
			InitStatics();
		}

		public static void InitStatics()
		{
		}
		#endregion


		#region CTor and DTor
		public Connection( ConnectionIdentifier pConnId, BwSetting pBwSetting )
		{
			++InstanceCount;
			PeerCapabilities = null;
			IsDestroyed = false;
			RunState = QThreading.ThreadRunStates.Startup;
			WorkerThread = null;
			HasCmdResponse = false;
			// Attach2 replaces both names once the endpoints are known.
			RemoteEndPointName = "tbd";
			ConnectionName = RemoteEndPointName;
			SessionState = Job.Sec_Wait;
			int queueSize = GetQueueSize();
			MsgIn = new MessageQueue( queueSize );
			MsgIn.Name = "MsgIn";
			MsgOut = new MessageQueue( queueSize );
			MsgOut.Name = "MsgOut";
			CmdResp = null;
			MsgHandler = null;
			// Needs MsgIn and MsgOut to exist already. With null keys, MsgOut takes MsgIn's key
			// and IV, so both directions start on the same key.
			InitEncryptors2( null );
			CurrentMessage = new Message2();
			Socket = null;
			IsSending = false;

			ReceiveBufferSize = 4096;
			SendBufferSize = 4096;
			// Because this starts at 4096, the first BeginReceivePacket2 records 4096 << 3 = 32768
			// into ReceiveThrottle before any byte has arrived.
			PendingSendCount = 4096;
			ReceivedByteCount = 4096;
			if ( null != BufferPool )
			{
				ReceiveBuffer = BufferPool.CheckOut();
				SendBuffer = BufferPool.CheckOut();
			}
			else
			{
				byte [] bytes;
				bytes = new byte[ ReceiveBufferSize ];
				bytes.Initialize();
				ReceiveBuffer = bytes;

				bytes = new byte[ SendBufferSize ];
				bytes.Initialize();
				SendBuffer = bytes;
			}

			// A setting of 0 falls back to 600000. The receive timeout is twice the idle value and
			// the send timeout eight times it: 600000 gives 1200000 and 4800000.
			int timeOut = Settings.CurrentSettings.InternalSettings.ConnectionIdleTimeoutMsec;
			if ( 0 == timeOut )
			{
				timeOut = 600000;
			}
			IdleTimer = new CountdownTimer( (double)timeOut );
			ReceiveTimer = new CountdownTimer( (double)( timeOut << 1 ) );
			SendTimer = new CountdownTimer( (double)( timeOut << 3 ) );
			TotalBytesTransferred = 0;
			// Each direction gets its own ThroughputTimer, built from the same setting or, when
			// none is given, from the global DataTransferSpeed.
			if ( null != pBwSetting )
			{
				SendThrottle = new ThroughputTimer( pBwSetting );
				ReceiveThrottle = new ThroughputTimer( pBwSetting );
			}
			else
			{
				SendThrottle = new ThroughputTimer( (double)Settings.DataTransferSpeed, "bps" );
				ReceiveThrottle = new ThroughputTimer( (double)Settings.DataTransferSpeed, "bps" );
			}
			ReadyEvent = new ManualResetEvent( false );
			ReceiveDoneEvent = new ManualResetEvent( false );
			SendDoneEvent = new ManualResetEvent( false );
			HaltEvent = new ManualResetEvent( false );
			ShutdownEvent = new ManualResetEvent( false );
			ConnectionId = pConnId;
			IsLocal = pConnId.IsLocal;
			// A local connection counts as connected from the start and never uses a socket;
			// SendPacket2 moves its bytes straight from MsgOut into MsgIn.
			if ( IsLocal )
			{
				Connected = true;
				ReceiveState = ConnectionState.ConnState_Begin;
			}
			else
			{
				Connected = false;
				ReceiveState = ConnectionState.ConnState_NotConnected;
			}
		}
		#endregion


		#region Public Methods
		public string Describe()
		{
			System.Text.StringBuilder	sb = new System.Text.StringBuilder(  );

			sb.Append( "CConnection" );
			sb.AppendFormat( " {0}", this.ConnectionName );
			sb.AppendFormat( " EndPoint:{0}", this.RemoteEndPointName );
			// Instance shows the static InstanceCount, not this object's index; the pool dump is
			// appended only when a pool is set.
			sb.AppendFormat( " Instance:{0}", InstanceCount.ToString() );
			sb.AppendFormat( " RunState:{0}", RunState.ToString() );
			sb.AppendFormat( " Connected:{0}", Connected.ToString() );
			sb.AppendFormat( " RcvState:{0}", ReceiveState.ToString() );
			if ( null != BufferPool )
			{
				sb.AppendFormat( " {0}", BufferPool.Dump() );
			}
			return sb.ToString();
		}

		public void InitEncryptors2( KeyBlock pBackEndKeys )
		{
			// With no back-end keys only MsgOut changes, copying MsgIn's key and IV; with keys
			// given, both queues switch to them.
			if ( null == pBackEndKeys )
			{
				MsgOut.Encryptor.CreateEncryptor( MsgIn.Encryptor.GetKey(), MsgIn.Encryptor.GetIv() );
			}
			else
			{
				MsgIn.Encryptor.CreateEncryptor( pBackEndKeys.Key, pBackEndKeys.Iv );
				MsgOut.Encryptor.CreateEncryptor( pBackEndKeys.Key, pBackEndKeys.Iv );
				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "CConnection::InitEncryptors(): slaving encryptors to remote host." );
			}
		}

		public void Attach2( [MarshalAs( UnmanagedType.U1 )]
		bool isRcvCmdResponseQ )
		{
			int qSize;

			// With a command-response queue, MsgHandler gets a full-size queue and CmdResp half of
			// that size, e.g. 4096 and 2048. Without one, MsgHandler is MsgIn itself, so
			// HostMessageService ends up waiting on MsgIn's MessageInEvent.
			if ( isRcvCmdResponseQ )
			{
				HasCmdResponse = true;
				qSize = GetQueueSize();
				MsgHandler = new MessageQueue( qSize );
				MsgHandler.Name = "MsgHandler";
				CmdResp = new MessageQueue( qSize / 2 );
				CmdResp.Name = "CmdResp";
			}
			else
			{
				HasCmdResponse = false;
				MsgHandler = MsgIn;
			}
			if ( IsLocal )
			{
				RemoteEndPointName = "Local";
				ConnectionName = RemoteEndPointName;
			}
			else
			{
				// A remote connection needs Socket set before this call. Without it,
				// ConnectionName becomes empty and RemoteEndPointName keeps its earlier value.
				Debug.Assert( null != Socket, "CConnection::Attach()" );
				if ( null != Socket )
				{
					ConnectionName = String.Format( "{0}->{1}", Socket.LocalEndPoint.ToString(), Socket.RemoteEndPoint.ToString() );
					RemoteEndPointName = Socket.RemoteEndPoint.ToString();
				}
				else
				{
					ConnectionName = String.Empty;
				}
			}
			// Worker wait indices are 0 shutdown, 1 send finished, 2 receive finished and 3 halt;
			// the send array puts MsgOut's data-available event at index 1 instead.
			WaitHandles = new ManualResetEvent[ 4 ];
			WaitHandles[ 0 ] = ShutdownEvent;
			WaitHandles[ 1 ] = SendDoneEvent;
			WaitHandles[ 2 ] = ReceiveDoneEvent;
			WaitHandles[ 3 ] = HaltEvent;
			SendWaitHandles = new ManualResetEvent[ 4 ];
			SendWaitHandles[ 0 ] = ShutdownEvent;
			SendWaitHandles[ 1 ] = MsgOut.DataAvailableEvent;
			SendWaitHandles[ 2 ] = ReceiveDoneEvent;
			SendWaitHandles[ 3 ] = HaltEvent;

			/* Set up an according thread for this connection */
			ThreadStart ts = new ThreadStart( this.RunConnectionThread );

			// The worker starts only after the queues, names and handle arrays exist; as a
			// background thread it does not keep the process alive.
			WorkerThread = new Thread( ts );
			WorkerThread.Name = "Connection " + ConnectionName;
			WorkerThread.IsBackground = true;
			WorkerThread.Priority = ThreadPriority.BelowNormal;
			WorkerThread.Start();
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsConnected()
		{
			/* true if we're connected, false if the connection has been shut down */
			return Connected;
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		public bool IsRecentlyActive()
		{
			// IdleTimer restarts on each completed send and each non-empty receive, so this turns
			// false once 5000 ms pass with neither.
			if ( IdleTimer.ElapsedMsec() > 5000 )  // five seconds with no activity
			{
				return false;
			}
			return true;
		}

		public void EndConnection2()
		{
			try
			{
				Monitor.Enter( SyncRoot );

				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::EndConnection(): Entry.", this.ConnectionName );
				// Connected and SessionState are reset before any socket work, so other threads
				// see the end even if the shutdown below throws.
				Connected = false;
				SessionState = Job.Sec_Wait;
				// The socket is closed at most once: after closing, ReceiveState becomes Disposed
				// and later calls skip this block. Local connections have no socket to close.
				if ( !IsLocal
						&& ReceiveState < ConnectionState.ConnState_Disposed
						&& null != Socket
						)
				{
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::EndConnection(): socket shutdown.", this.ConnectionName );
					try
					{
						Socket.Shutdown( SocketShutdown.Both );
					}
					catch ( SocketException e )
					{
						// The socket is still closed below, so a peer reset does not stop teardown.
						new RetryableException( MyAppException.SetWarning(4408), this.GetLostMessage(), e );
					}
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Max, "[{0}]CConnection::EndConnection(): socket close.", this.ConnectionName );
					Socket.Close();

					ReceiveState = ConnectionState.ConnState_Disposed;
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Info, "[{0}]CConnection::EndConnection(): exit. {1}", this.ConnectionName, this.Describe() );
				}
				// HaltEvent is set on every call; it wakes the worker and HostMessageService,
				// whose wait arrays both include it.
				HaltEvent.Set();
			}
			catch ( SocketException e )
			{
				new RetryableException( MyAppException.SetWarning(4408), this.GetLostMessage(), e );
			}
			finally
			{
				// Releasing in finally keeps the static lock from staying held when teardown
				// throws.
				Monitor.Exit( SyncRoot );
			}
			TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::EndConnection(): exit. {1}", this.ConnectionName, this.Describe() );
		}

		public void Shutdown2()
		{
			TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::Shutdown(): Entry, Thread Run State:{1}.", this.ConnectionName, RunState.ToString() );
			Debug.Assert( !IsDestroyed, "CConnection::Shutdown(): object already destroyed." );
			// Nothing is stopped when the worker never started.
			if ( RunState > QThreading.ThreadRunStates.NotStarted )
			{
				// we don't want to mess with the enum if we're Dead
				if ( RunState < QThreading.ThreadRunStates.HaltRequest )
				{
					// RunState is only raised here, so a state already past HaltRequest stays in
					// place.
					RunState = QThreading.ThreadRunStates.HaltRequest;

				}
				// ShutdownEvent is index 0 in both worker wait arrays, so it wakes the worker from
				// either wait. Polling every 5 ms lasts up to 30000 ms or until SafeToKill;
				// AbortThread runs even after a timeout.
				ShutdownEvent.Set();
				CountdownTimer timeout = new CountdownTimer( 30000d );
				if ( !timeout.Done )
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

				Debug.Assert( ( QThreading.ThreadRunStates.Halted == RunState )
							, String.Format( "CConnection::Shutdown(): halt timeout. {0}", this.Describe() )
							);

				ThreadHelper.AbortThread( RunState, WorkerThread );
				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::Shutdown(): Exit. {1}", this.ConnectionName, this.Describe() );
			}
		}
		#endregion

		#region Private Methods
		protected int GetQueueSize()
		{
			// A setting of 0 falls back to eight times Message2.DefaultHeaderSize(). This size is
			// used for MsgIn, MsgOut and MsgHandler, and half of it for CmdResp.
			int qSize = Settings.CurrentSettings.InternalSettings.MsgQueueSizeRemote;
			if ( 0 == qSize )
			{
				qSize = Message2.DefaultHeaderSize() * 8;
			}
			return qSize;
		}
		#region Send Receive
		protected void SendPacket2()
		{
			/* check to see if send buffer is empty.  if not, attempt to send it and check */
			try
			{
				// With no send in flight the done event is cleared, so an earlier completion does
				// not keep it signalled.
				if ( false == IsSending )
				{
					SendDoneEvent.Reset();
				}
				Debug.Assert( null != MsgOut, "CConnection::SendPacket()" );
				// Nothing is sent while MsgOut is empty or SendThrottle reports throttling; a
				// later call tries again.
				if ( !MsgOut.IsEmpty() && false == SendThrottle.IsThrottled )
				{
					/* try to fill it up. */
					if ( IsLocal )
					{
						// A local transfer moves the smallest of MsgIn's free space, MsgOut's
						// queued bytes and the buffer size. For example, 10000 free, 300 queued
						// and a 4096 buffer move 300 bytes, synchronously and without a callback.
						int canTake = Math.Min( MsgIn.EmptySpace(), MsgOut.FullSpace() );
						canTake = Math.Min( canTake, SendBufferSize );
						if ( canTake > 0 )
						{
							int left = MsgOut.Dequeue( SendBuffer, canTake );
							Debug.Assert( left == canTake, "CConnection::SendPacket()" );
							// Byte counts are shifted left by 3, i.e. multiplied by 8, before
							// recording: 300 bytes records 2400.
							SendThrottle.RecordBytes( left << 3 );
							MsgIn.Enqueue( SendBuffer, left );
						}
					}
					else
					{
						if ( Connected )
						{
							// Only one send may be pending. Until SendTimer runs out the call just
							// returns; after that the connection is ended and a 4406 warning is
							// thrown.
							if ( IsSending )
							{
								if ( !SendTimer.Done )
								{
									return;
								}
								RetryableException e = new RetryableException( MyAppException.SetWarning( 4406 ), String.Format( "{0} Send timeout.", this.GetTerminatedMessage() ) );
								this.EndConnection2();
								throw e;
							}
							Debug.Assert( null != Socket, "CConnection::SendPacket()" );
							Debug.Assert( Socket.Connected, "CConnection::SendPacket()" );
							if ( Socket.Connected )
							{
								// Up to SendBufferSize bytes are taken from MsgOut. IsSending and
								// the timer are set before BeginSend because SendCallback2 may run
								// on another thread as soon as the send starts, and it clears
								// IsSending.
								PendingSendCount = MsgOut.Dequeue( SendBuffer, SendBufferSize );
								SendDoneEvent.Reset();
								IsSending = true;
								SendTimer.RestartNow();
								SendThrottle.RecordBytes( PendingSendCount << 3 );

								TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::SendPacket(): Begin Send, {1} bytes.", this.ConnectionName, PendingSendCount.ToString() );
								Socket.BeginSend( SendBuffer, 0, PendingSendCount, SocketFlags.None, new AsyncCallback( SendCallback2 ), Socket );
							}
						}
					}
				}
			}
			catch ( SocketException e )
			{
				// Any SocketException here ends the connection and is rethrown as a 4407 retryable
				// warning that wraps the original.
				this.EndConnection2();
				throw new RetryableException( MyAppException.SetWarning( 4407 ), this.GetLostMessage(), e );
			}
		}

		protected void BeginReceivePacket2()
		{
			Debug.Assert( null != MsgIn, "CConnection::BeginReceivePacket()" );
			try
			{
				// Local connections receive through SendPacket2, so no receive is posted for them.
				if ( !IsLocal )
				{
					if ( Connected )
					{
						// While a receive is pending this only checks for a timeout; once
						// ReceiveTimer, at twice the idle time, runs out, the connection is ended.
						if ( ReceiveState == ConnectionState.ConnState_Begin )
						{
							// At beginning, start timeout timer
							if ( ! ReceiveTimer.Done )
							{
								return;
							}
							TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Info, "[{0}]CConnection::BeginReceivePacket(): Rcv timeout.", this.ConnectionName );
							this.EndConnection2();
						}
						else
						{
							// A new receive starts from NotConnected or Connected, or after a
							// completed receive when ReceiveThrottle allows it. It also needs
							// MsgIn to have room for a full ReceiveBufferSize, so a complete
							// 4096-byte read fits.
							if ( ReceiveState <= ConnectionState.ConnState_Connected
									|| (ConnectionState.ConnState_End == ReceiveState && false == ReceiveThrottle.IsThrottled)
								)
							{
								if ( MsgIn.EmptySpace() >= ReceiveBufferSize )
								{
									Debug.Assert( null != Socket, "CConnection::BeginReceivePacket()" );

									ReceiveTimer.RestartNow();
									// This records the size of the previous receive, not of the
									// one being started.
									ReceiveThrottle.RecordBytes( ReceivedByteCount << 3 );

									// The state becomes Begin before BeginReceive, since the
									// callback can set Callback or End on another thread right
									// after the call.
									ReceiveState = ConnectionState.ConnState_Begin;
									ReceiveDoneEvent.Reset();
									TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Max, "[{0}]CConnection::BeginReceivePacket(): Begin Rcv.", this.ConnectionName );
									Socket.BeginReceive( ReceiveBuffer, 0, ReceiveBufferSize, SocketFlags.None, new AsyncCallback( ReceiveCallback ), Socket );
								}
							}
						}
					}
				}
			}
			catch ( SocketException )
			{
				// The connection is ended and the same SocketException is rethrown.
				this.EndConnection2();
				throw;
			}
		}

		protected void ReceiveCallback( IAsyncResult result )
		{
			try
			{
				Socket client = (Socket)result.AsyncState;
				// A closed handle or a disconnected socket returns at once, before EndReceive.
				if ( -1 == client.Handle.ToInt32() || !client.Connected )
				{
					return;
				}
				int bytesReceived = client.EndReceive( result );	// Properly concludes the callback
				// EndError or Disposed means teardown has started, so the bytes just read are
				// dropped.
				if ( ConnectionState.ConnState_EndError <= ReceiveState )
				{
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::RcvCallback(): connection is closed. {1} bytes received.", this.ConnectionName, bytesReceived.ToString() );
					return;
				}
				TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::RcvCallback(): {1} bytes received.", this.ConnectionName, bytesReceived.ToString() );
				ReceiveState = ConnectionState.ConnState_Callback;
				// Zero bytes means the peer closed its side, so the connection is ended.
				if ( bytesReceived > 0 )
				{
					ReceivedByteCount = bytesReceived;
					TotalBytesTransferred += bytesReceived;
					Debug.Assert( null != MsgIn, "CConnection::RcvCallback()" );
					// If MsgIn cannot take the whole read, the 4451 exception is caught by the
					// general handler below, which marks EndError and ends the connection.
					if ( MsgIn.EmptySpace() < bytesReceived )
					{
						Debug.Assert( false, "CConnection::RcvCallback()" );

						throw new RetryableException( 4451, String.Format( "RcvCallback(): {0} Input queue full.", RemoteHostName ) );
					}

					int canTake = MsgIn.Enqueue( ReceiveBuffer, bytesReceived );
					IdleTimer.RestartNow();
					Debug.Assert( canTake == bytesReceived, "CConnection::RcvCallback()" );
					// The End state lets the next BeginReceivePacket2 post another receive.
					ReceiveState = ConnectionState.ConnState_End;
				}
				else
				{
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Info, "[{0}]CConnection::RcvCallback(): 0 bytes received.", this.ConnectionName );
					this.EndConnection2();
				}
			}
			catch ( SocketException e )
			{
				new RetryableException( MyAppException.SetWarning( 4402 ), this.GetLostMessage(), e );
				this.EndConnection2();
			}
			catch ( Exception e )
			{
				new RetryableException( MyAppException.SetWarning( 4403 ), this.GetConnectionMessage(), e );
				ReceiveState = ConnectionState.ConnState_EndError;
				this.EndConnection2();
			}
			// Set after data, after a zero-byte close and after a handled failure, waking any wait
			// that includes it.
			ReceiveDoneEvent.Set();
		}

		protected void SendCallback2( IAsyncResult result )
		{
			Socket client = (Socket)result.AsyncState;
			try
			{
				// A handle of -1 skips EndSend, but IsSending and SendDoneEvent are still reset
				// below.
				if ( -1 != client.Handle.ToInt32() )
				{
					// identify the # of bytes sent
					int BytesSent = client.EndSend( result );
					TotalBytesTransferred += BytesSent;
					TraceLog.WriteSwitch( TraceLog.ConnectSwitch, QTraceLevel.Verbose, "[{0}]CConnection::SendCallback(): {1} bytes sent.", this.ConnectionName, BytesSent.ToString() );
					IdleTimer.RestartNow();
				}
			}
			catch ( SocketException e )
			{
				new RetryableException( MyAppException.SetWarning( 4400 ), this.GetLostMessage(), e );
				this.EndConnection2();
			}
			catch ( Exception e )
			{
				new RetryableException( MyAppException.SetWarning( 4401 ), this.GetConnectionMessage(), e );
				ReceiveState = ConnectionState.ConnState_EndError;
				this.EndConnection2();
			}
			// Reached on every path, so SendPacket2 can start the next send after any completion
			// or failure.
			IsSending = false;
			SendDoneEvent.Set();
		}
		#endregion


		protected void SetPeerCapabilities( Message2 pMsg )
		{
			// Only the first message is kept, as a clone; later calls change nothing.
			if ( null == PeerCapabilities )
			{
				PeerCapabilities = pMsg.Clone();
			}
		}

		[return: MarshalAs( UnmanagedType.U1 )]
		protected bool IsAwaitingReceive()
		{
			// True while a posted receive has not yet completed.
			return ( ConnectionState.ConnState_Begin == ReceiveState );
		}

		protected string GetTerminatedMessage()
		{
			// Disconnect Information
			return String.Format( "Connection to {0} terminated.", this.RemoteHostName );
		}
		protected string GetLostMessage()
		{
			return String.Format( "Connection to {0} lost.", this.RemoteHostName );
		}

		protected string GetConnectionMessage()
		{
			// Native Messages for exceptions
			return String.Format( "Connection to {0}.", this.RemoteHostName );
		}
		#endregion


		#region Public Properties
		public bool IsLocalConnection
		{
			[return: MarshalAs( UnmanagedType.I1 )]
			get
			{
				return IsLocal;
			}
		}

		public string GetRemoteAddress( [MarshalAs( UnmanagedType.U1 )]
		bool isIp )
		{
			bool isTrue = true;
			string xRet = null;
			Debug.Assert( isIp == isTrue, "CConnection::get_Address()" );  // Tautology To Avoid Unused Parameter Warning
			// Null when no socket is set or it is not connected; the cast assumes an IP endpoint.
			if ( null != Socket && Socket.Connected )
			{
				xRet = ((IPEndPoint)Socket.RemoteEndPoint).Address.ToString();
			}
			return xRet;
		}

		/// <summary>
		/// Exposed as an indexer named Port that takes a bool; it returns 0 when no socket is
		/// connected.
		/// </summary>
		[IndexerName( "Port" )]
		public int this[ [MarshalAs( UnmanagedType.I1 )]
		bool isIp ]
		{
			get
			{
				bool isTrue = true;
				Debug.Assert( isIp == isTrue, "CConnection::get_Port()" );  // Tautology To Avoid Unused Parameter Warning
				int iRet = default(int);
				if ( null != Socket && Socket.Connected )
				{
					iRet = ((IPEndPoint)Socket.RemoteEndPoint).Port;
				}
				return iRet;
			}
		}

		public long RawDataTransferBytes
		{
			get
			{
				// Sum of the byte counts reported by EndReceive and EndSend; local transfers
				// through SendPacket2 do not add to it.
				return TotalBytesTransferred;
			}
		}
		#endregion


		#region Public Misc
		public void Dispose()
		{
			// Only suppresses finalization; the socket and buffers are not released here.
			GC.SuppressFinalize( this );
		}
		#endregion
	}


	/// <summary>
	/// Quick convenience wrapper around a network user's session token
	/// </summary>
	internal class SessionToken
	{
		public SessionToken( string pName, string pGuid, uint SessionId )
		{
			this.SessionId = SessionId;
			UserName = pName;
			MachineGuid = pGuid;
		}

		public static SessionToken FromCredentials( string pName, Msg_UserCredentials pCreds )
		{
			// UserName is whatever pName the caller gives; HandleAuthCommand passes the connection
			// name.
			return new SessionToken( pName, pCreds.pMachineGUID, pCreds.SessionId );
		}

		/// <summary>
		/// Describe
		/// </summary>
		/// <returns>String representation of the session user</returns>
		public string Describe()
		{
			// Name and GUID appear only when non-empty; the session id is always formatted through
			// SessionInfo.
			System.Text.StringBuilder sb = new System.Text.StringBuilder( 128 );

			sb.Append( "SessionToken" );
			if ( SizeFormatter.IsNotEmpty( UserName ) )
			{
				sb.AppendFormat( " Name:{0}", UserName );
			}
			if ( SizeFormatter.IsNotEmpty( MachineGuid ) )
			{
				sb.AppendFormat( " Guid:{0}", MachineGuid );
			}
			sb.AppendFormat( " Session:{0}", SessionInfo.GetSessionTokenStr( SessionId ) );
			return sb.ToString();
		}

		/// <summary>
		/// IsSameSession
		/// </summary>
		[return: MarshalAs( UnmanagedType.I1 )]
		public bool IsSameSession( SessionToken pOther )
		{
			// The GUID comparison is case-sensitive and UserName is ignored, so tokens with
			// different names but the same GUID and session id match.
			return ( string.Compare( MachineGuid, pOther.MachineGuid, false ) == 0
				&& SessionId == pOther.SessionId );
		}

		public void Dispose()
		{
			GC.SuppressFinalize( this );
		}

		public string UserName;
		public string MachineGuid;
		public uint SessionId;
	}
}
