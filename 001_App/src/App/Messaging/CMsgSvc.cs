using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace App.Messaging
{
	#region class ClientMessageService
	internal partial class ClientMessageService
	{
		#region public: Class Definitions

		//------------------------------------------------------------------------------
		//public class TransferBuffer
		//------------------------------------------------------------------------------
		public class TransferBuffer
		{
			//protected variables
			protected string BufferName;
			protected byte[] Data;
			protected int StartIndex;
			protected int TotalCount;
			protected int CurrentIndex;

			//Constructor
			public TransferBuffer(string pName, byte[] Bfr, int Offset, int Count)
			{
				BufferName = pName;
				Data = Bfr;
				CurrentIndex = Offset;
				StartIndex = Offset;
				TotalCount = Count;
			}

			//property accessors
			public string Name { get { return BufferName; } }
			public byte[] Bfr { get { return Data; } }
			public int Index { get { return CurrentIndex; } set { CurrentIndex = value; } }
			public int Count { get { return TotalCount; } set { TotalCount = value; } }

			/// <summary>
			/// The number of bytes that have been transmitted thus far.
			/// </summary>
			public int TransmitCount { get { return CurrentIndex - StartIndex; } }

			/// <summary>
			/// The number of bytes remaining to transfer.
			/// </summary>
			public int RemainingCount { get { return StartIndex - CurrentIndex + TotalCount; } }

			public void Dispose()
			{
				GC.SuppressFinalize(this);
			}
		}; //end class TransferBuffer

		// delegate for sending additional data within a burst
		public delegate int BurstCallback(Message2 pMsg, Object pParams);
		#endregion

		#region Constructor
		//------------------------------------------------------------------------------
		//ClientMessageService::ClientMessageService()
		//------------------------------------------------------------------------------
		public ClientMessageService()
		{
			// allocate channel classes.
			Initialized = false;
			ActiveConnection = null;
			Channel = null;

			// allocate and initialize shared channel members.
			AbortState = ReportLevel.Inactive;
			SendMessage = new Message2();
			ReceiveMessage = new Message2();
			m_HostMsg = null;
			AbortEvent = new ManualResetEvent(false);
			// The arrays have a fixed size of three. Slots 0 and 1 are set in Attach and WaitAny
			// must not run before that.
			SendWaitHandles = new ManualResetEvent[3];
			SendWaitHandles[2] = AbortEvent;
			ReceiveWaitHandles = new ManualResetEvent[3];
			ReceiveWaitHandles[2] = AbortEvent;
			SessionNumber = 0;
			SessionStartStamp = new QDateTime();
			SessionEndTime = new QDateTime();

		} //end function ClientMessageService::ClientMessageService()

		#endregion

		#region public:  interface

		//------------------------------------------------------------------------------
		//public void EndSession2()
		//------------------------------------------------------------------------------
		public void EndSession2()
		{
			if (SessionActive)
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientMsgSvc::EndSession().");

				//
				// Send the END_SESSION and wait for the ACK.
				//
				SendMessage.SetCommandOnly(CommandCode.AS_END_SESSION);
				// This throws on timeout, disconnect or abort, in which case the end time below is
				// not recorded.
				SendEndSession();

				// record the session end time.
				DateTime now = DateTime.Now;
				SessionEndTime.DT = now;
			}
		} //end function ClientMessageService::EndSession2()

		//------------------------------------------------------------------------------
		//void Shutdown4();
		//------------------------------------------------------------------------------
		public void Shutdown4()
		{
			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientMsgSvc::Shutdown(): Entry");

			if (ActiveConnection != null)
			{
				// Only holds when attached as a client. After a local-server attach, Channel is
				// CmdResp instead.
				Debug.Assert(Channel == ActiveConnection.MsgIn, "ClientMsgSvc::Shutdown()");
				ActiveConnection.Shutdown2();
			}
		} //end function Shutdown4

		#endregion

		#region protected methods

		//------------------------------------------------------------------------
		//void Attach(Connection pConnInfo, bool useLclSvrNotClient)
		//------------------------------------------------------------------------
		protected void Attach(Connection pConnInfo, bool useLclSvrNotClient)
		{
			// This is where we copy all of the details about the connection so we do it only once.
			ActiveConnection = pConnInfo;

			if (useLclSvrNotClient)
			{
				Debug.Assert(ActiveConnection.CmdResp != null);
				// The local-server path reads from the command/response queue and skips Attach2.
				Channel = ActiveConnection.CmdResp;
			}
			else
			{
				Channel = ActiveConnection.MsgIn;
				ActiveConnection.Attach2(false);
			}

			// Slot 2 of both handle arrays already holds AbortEvent from the constructor. Only
			// slots 0 and 1 depend on the connection and are filled here.
			SendWaitHandles[0] = ActiveConnection.MsgOut.SpaceAvailableEvent;
			SendWaitHandles[1] = ActiveConnection.HaltEvent;
			ReceiveWaitHandles[0] = Channel.MsgReadyEvent;
			ReceiveWaitHandles[1] = ActiveConnection.HaltEvent;

			Initialized = true;

		} //end function ClientMessageService::Attach()

		//------------------------------------------------------------------------------
		//void ThrowIfAbortRequested()
		//------------------------------------------------------------------------------
		protected void ThrowIfAbortRequested()
		{
			if (AbortReq)
			{
				bool flushed = false;
				// Both timers start together, so the drain gives up after five seconds even while
				// messages keep arriving.
				CountdownTimer timeout = new CountdownTimer(CountdownTimer.SecondsToMsec(5));
				CountdownTimer retryTimer = new CountdownTimer(CountdownTimer.SecondsToMsec(1));

				// Drains incoming messages until the queue stays empty for one full second or five
				// seconds pass in total. Each discarded message restarts the one-second timer, so
				// a steady stream ends only on the five-second limit. The loop spins without
				// sleeping.
				while (!timeout.Done && !retryTimer.Done)
				{
					if (!Channel.IsEmpty())
					{
						flushed = true;
						Channel.DiscardMsg();
						retryTimer.Restart();
					}
				}
				string flushTimeout = timeout.Done ? "Flush Timeout" : string.Empty;

				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::ThrowIfAbort(): FlushedItems:{0} {1}", flushed.ToString(), flushTimeout);

				// The state is set before the throw so callers can tell a user cancel from a
				// failure once the exception unwinds.
				AbortState = ReportLevel.Aborted;
				throw new ArchiveException(MyAppException.SetWarning(3177), "Operation Canceled.");
			}
		} //end function ClientMessageService::ThrowIfAbortRequested()

		//------------------------------------------------------------------------------
		//	void ThrowIfDisconnected(int pWarningType)
		//------------------------------------------------------------------------------
		protected void ThrowIfDisconnected(int pWarningType)
		{
			if (!IsConnected)
			{
				String errString;

				// ActiveConnection may be null here, since IsConnected is also false before
				// Attach.
				if (ActiveConnection != null && !ActiveConnection.IsLocalConnection)
				{
					errString = string.Format("Connection to {0} {1} was lost.", "Remote Host", ActiveConnection.RemoteHostName);
				}
				else
				{
					errString = "Connection lost.";
				}

				throw new BackupException(pWarningType, errString);
			}
		} //end function ClientMessageService::ThrowIfDisconnected()

		//------------------------------------------------------------------------------
		//void SendMsg2(Message2 pMsg)
		//------------------------------------------------------------------------------
		protected void SendMsg2(Message2 pMsg)
		{
			bool abortChecked = false;
			int result = -1;
			bool firstAttempt = true;

			ThrowIfDisconnected(2005);
			if (IsConnected)
			{
				do
				{
					abortChecked = AbortReq;

					if (abortChecked)
					{
						// Give precedence to the CANCEL_OP message.
						if (m_HostMsg != null && !m_HostMsg.SupportsCancelOp)
							ThrowIfAbortRequested();

						TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::SendMsg(): sending CancelOp.");
						pMsg.CancelOp = true;
					}

					// Hosts without MsgEnh4 accept only the smaller payload limit. The check runs
					// only while a session is active, because HostMsg throws when no host
					// configuration has been received.
					if (SessionActive && !HostMsg.SupportsMsgEnh4 && pMsg.PayloadSize > Message2.HeaderLimitFor(false))
						throw new MyAppException(3179, string.Format("{0} exceeds max payload. {1}", pMsg.PayloadSize.ToString(), pMsg.GetPayloadText()));

					// A negative result means the outbound queue is full. The loop then waits up
					// to 200 ms for space, a halt or an abort, and retries for as long as the link
					// stays up.
					result = ActiveConnection.MsgOut.PutMsg2(pMsg);
					if (result >= 0)
					{
						break;
					}
					else if (firstAttempt)
					{
						// Only the first full-queue attempt is traced, so a long wait does not
						// flood the log.
						TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientMsgSvc::SendMsg(): MsgOutQueue Full (Sp:{0}), sleeping. {1}", ActiveConnection.MsgOut.SpaceAvailable().ToString(), pMsg.GetPayloadText());
						firstAttempt = false;
					}

					//WaitAny Blocks until one of the specified synchronization handles is signaled or times out.
					WaitHandle.WaitAny(SendWaitHandles, 200, false);

					// Just check for this at the bottom of the loop instead of the IF statement above.
					// This avoid two timeout problems.
					if (abortChecked)
						ThrowIfAbortRequested();

				} while (IsConnected);
			} //end if (IsConnected)

			// Reached when the loop exits through a disconnect. A pending abort still takes
			// precedence over the disconnect error below.
			if (abortChecked)
				ThrowIfAbortRequested();

			//ASSERT: MsgOutQueue operations shouldn't fail unless the socket is down and
			//we have already let the user know that. So, we just do standard checking
			//and return standard warnings. 
			if (result < 0)
			{
				ThrowIfDisconnected(2017);
				throw new MyAppException(2018, "Unable to send message.");
			}

			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientMsgSvc::SendMsg(): Sent {0}.", pMsg.GetPayloadText());

		} //end function ClientMessageService::SendMsg2()

		//------------------------------------------------------------------------------
		//void SendEndSession
		//	A little simple because we don't need to return anything.
		//------------------------------------------------------------------------------
		protected void SendEndSession()
		{
			SendMsg2(SendMessage);
			GetResponseMsg(SendMessage);
		} //end function ClientMessageService::SendEndSession

		//------------------------------------------------------------------------------
		//Message2 SendAndReceive(Message2 pMsg)
		//------------------------------------------------------------------------------
		protected Message2 SendAndReceive(Message2 pMsg)
		{
			SendMsg2(pMsg);
			return GetResponseMsg(pMsg);
		} //end function ClientMessageService::SendAndReceive

		//------------------------------------------------------------------------------
		//Message2 SendCommand(CommandCode cmd, string key, object body)
		//------------------------------------------------------------------------------
		protected Message2 SendCommand(CommandCode cmd, string key, object body)
		{
			SendMessage.SetCommandWithBody(cmd, key, body);
			SendMsg2(SendMessage);
			return GetResponseMsg(SendMessage);
		} //end function ClientMessageService::SendCommand

		//------------------------------------------------------------------------------
		//Message2 WaitForAck2(Message2 pMsg)
		//	Repeats the command until the host reports the operation done.
		//------------------------------------------------------------------------------
		protected Message2 WaitForAck2(Message2 pMsg)
		{
			try
			{
				// The limit is 43200 seconds, which is 12 hours. Polling every 125 ms gives up to
				// about 345,600 round trips.
				CountdownTimer timeout = new CountdownTimer(CountdownTimer.SecondsToMsec(43200));
				do
				{
					// The same command is resent every time, so the host has to treat a repeat as
					// a status query rather than a new operation.
					Message2 response = SendAndReceive(pMsg);
					if (response.ResponseDone)
						return response;

					Thread.Sleep(125);
				} while (!timeout.Done);

				throw new MyAppException(3113, "Timeout waiting for operation to complete.");
			}
			catch (MyAppException)
			{
				throw;
			}
			catch (Exception exc)
			{
				// Non-application exceptions are wrapped so callers only have to catch
				// MyAppException. Application exceptions are rethrown unchanged by the clause
				// above.
				throw new MyAppException(3114, "ClientMsgSvc::WaitForAck()", exc);
			}
		} //end function ClientMessageService::WaitForAck2

		/// <summary>
		/// return the maximum payload size your message can carry.
		/// </summary>
		protected int GetPayloadSize()
		{
			return Message2.HeaderLimitFor(HostMsg.SupportsMsgEnh4);
		}

		/// <summary>
		/// return the maximum data size requested by the client in bytes within a burst
		/// </summary>
		protected int GetMaxBurstSize()
		{
			return 196608;
		}

		/// <summary>
		/// return the maximum number of payloads a message burst can carry.  We round up so
		/// that we get enough payloads
		/// </summary>
		protected int GetBurstPayloadCount()
		{
			// The count rounds up so the payloads cover at least the full burst size. For example,
			// 196608 bytes with a 60000-byte payload gives 3.28, which rounds to 4 payloads.
			return CMath.RoundUp((double)GetMaxBurstSize() / GetPayloadSize());
		}

		//------------------------------------------------------------------------------
		//void GetBurst2(Message2 pMsg, BurstCallback callback, bool continueBurst)
		//------------------------------------------------------------------------------
		protected void GetBurst2(Message2 pMsg, BurstCallback callback, bool continueBurst)
		{
			int burstCount = 0;

			try
			{
				bool sendRequest = true;
				bool done = false;
				int callbackResult = 0;

				while (!done)
				{
					if (sendRequest)
					{
						TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientMsgSvc::GetBurst(): Send {0}.", pMsg.GetPayloadText());
						burstCount++;
						SendMsg2(pMsg);
						sendRequest = false;
					}

					Message2 response = GetResponseMsg(pMsg);

					// Once the callback returns nonzero it is not called again, but the burst is
					// still read until the host marks it done so the replies stay in sync.
					if (ReceiveMessage.HasPayload && callback != null && callbackResult == 0)
					{
						// The final done reply is passed to the callback only when the host says
						// that reply carries burst data.
						if (!response.ResponseDone || response.SupportsEndBurstPayload)
							callbackResult = callback(ReceiveMessage, null);
					}

					if (response.ResponseDone)
					{
						switch (response.SubCmd)
						{
							case SubCommand.BurstComplete:
							case SubCommand.DirBurstComplete:
							case SubCommand.FileBurstComplete:
								done = true;
								break;

							case SubCommand.BurstPartial:
							case SubCommand.DirBurstPartial:
							case SubCommand.FileBurstPartial:
								// A partial burst is re-requested only when continuation is asked
								// for and the callback has not stopped it. Each re-request is
								// counted in burstCount.
								if (!continueBurst || callbackResult != 0)
									done = true;
								else
									sendRequest = true;
								break;

							default:
								throw new MyAppException(3175, "ClientMsgSvc::GetBurst(): Invalid Subcommand.");
						}
					}
				}
			}
			catch (MyAppException)
			{
				throw;
			}
			catch (Exception exc)
			{
				throw new MyAppException(3176, "CClientCmds::GetBurst()", exc);
			}

			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::GetBurst(): Exit, {0} bursts.", burstCount.ToString("N0"));
		} //end function ClientMessageService::GetBurst2

		//------------------------------------------------------------------------------
		//void GetBurst3(Message2 pMsg, BurstCallback callback)
		//------------------------------------------------------------------------------
		protected void GetBurst3(Message2 pMsg, BurstCallback callback)
		{
			GetBurst2(pMsg, callback, false);
		}

		//------------------------------------------------------------------------------
		//int SendBurst3(Message2 pMsg, BurstCallback callback, object callbackParams)
		//------------------------------------------------------------------------------
		protected int SendBurst3(Message2 pMsg, BurstCallback callback, object callbackParams)
		{
			// The scratch message is sized to the host's payload limit and is reused for every
			// payload. Each pass copies the header from pMsg again.
			Message2 burstMsg = new Message2(GetPayloadSize());
			int result = 0;
			int totalBytes = 0;
			int payloadsSent = 0;

			try
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientMsgSvc::SendBurst(): Entry, Dest:{0} {1}", ConnectionName, pMsg.GetPayloadText());

				do
				{
					pMsg.CopyTo(burstMsg);
					result = callback(burstMsg, callbackParams);

					if (result == 0)
					{
						// When a reply is already waiting, sending through SendAndReceive consumes
						// it, so replies do not pile up behind fire-and-forget payloads.
						if (HasPendingResponse())
							SendAndReceive(burstMsg);
						else
							SendMsg2(burstMsg);
					}
					else
					{
						// A nonzero callback result becomes the closing subcommand. This last
						// message always waits for a reply and ends the loop.
						burstMsg.ResponseDone = true;
						burstMsg.SubCmd = (SubCommand)result;
						SendAndReceive(burstMsg);
					}

					// The closing message is counted as well, so payloadsSent includes it.
					payloadsSent++;
					totalBytes += burstMsg.PayloadSize;
				} while (result == 0);
			}
			catch (MyAppException)
			{
				throw;
			}
			catch (Exception exc)
			{
				throw new MyAppException(3180, "Error trying to send burst.", exc);
			}

			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::SendBurst(): Exit, PayloadsSent:{0} ({1}), Dest:{2} ", payloadsSent.ToString(), SizeFormatter.FormatSize(totalBytes), ConnectionName);
			return result;
		} //end function ClientMessageService::SendBurst3

		#endregion

		#region private & helper functions

		//------------------------------------------------------------------------------
		//void TrySendCancelOpMsg()
		//------------------------------------------------------------------------------
		private void TrySendCancelOpMsg()
		{
			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "ClientMsgSvc::TrySendCancelOpMsg()");

			Debug.Assert(AbortReq, "ClientMsgSvc::TrySendCancelOpMsg()");

			//use a local msg because the txqueue will be full (that's why we're here)
			Message2 msgOut = new Message2();
			msgOut.Cmd = CommandCode.PC_CANCEL_OP;
			msgOut.CancelOp = true;

			// With AbortReq set, SendMsg2 either throws straight away or flags the message as a
			// cancel and throws after its wait. A normal return is not expected.
			SendMsg2(msgOut);

			// if the message was dequeued quickly enough, the subtask will have called ThrowIfAbort,
			// and we won't be here. However, if we ARE here, the subtask has not yet called ThrowIfAbort
			// because we were able to enqueue the CancelOp message successfully.
			Debug.Assert(false, "ClientMsgSvc::TrySendCancelOpMsg(): didn't throw");

			//handle case where message was successfully put into msgout and the subtask has not answered
			//the abort yet.
			ThrowIfAbortRequested();
		} //end function ClientMessageService::TrySendCancelOpMsg

		//------------------------------------------------------------------------------
		//bool HasPendingResponse()
		//------------------------------------------------------------------------------
		private bool HasPendingResponse()
		{
			return Channel.PendingCount() > 0;
		}

		#region GetResponseMsg
		//------------------------------------------------------------------------------
		//Message2 GetResponseMsg(Message2 pMsg)
		//------------------------------------------------------------------------------
		private Message2 GetResponseMsg(Message2 pMsg)
		{
			int status = -1;

			// Set the Response Timeout for the first response message.
			int responseTimeoutMsec = Settings.CurrentSettings.InternalSettings.MsgResponseTimeoutMsec;
			// A setting of zero or a negative value falls back to 1,200,000 ms, which is 20
			// minutes.
			if( responseTimeoutMsec <= 0 )
				responseTimeoutMsec = 1200000;
			CountdownTimer timeoutTimer = new CountdownTimer(responseTimeoutMsec);
			// After an abort, the wait for a reply continues for up to 2 seconds so a reply that
			// is already on its way can still arrive.
			CountdownTimer retryTimer = new CountdownTimer(CountdownTimer.SecondsToMsec(2));

			while (!timeoutTimer.Done)
			{
				if (!IsConnected)
					break;

				// A positive status means a message was taken. Zero or a negative value means none
				// was ready, and the loop waits up to 200 ms for the ready event, a halt or an
				// abort.
				status = Channel.GetMsg2(ReceiveMessage);
				if(status > 0)
					break;

				WaitHandle.WaitAny(ReceiveWaitHandles, 200, false);

				if (AbortReq && retryTimer.Done)
					break;

			} //end while

			if( status > 0 )
			{
				// Host returned an error.
				if( !ReceiveMessage.Response )
				{
					//ASSERT:CLIENT BUG, UNEXPECTED COMMAND
					Debug.Assert(false, "ClientMsgSvc::GetResponseMsg().");
					throw new MyAppException(2009, "Expected a response message.");
				}

				//
				// Check for message errors.
				// 

				if ( pMsg.Cmd != ReceiveMessage.Cmd)
				{
					Debug.Assert(false, "ClientMsgSvc::GetResponseMsg(): Cmd response mismatch.");
					throw new MyAppException(2010, string.Format("Cmd response mismatch. Sent {0}, Received {1}.", Message2.CmdString(pMsg.Cmd), Message2.CmdString(ReceiveMessage.Cmd)));
				}

				// Replies must echo the session id of the request. A stale reply from an earlier
				// exchange is rejected here.
				if (pMsg.GetSessionIdRaw() != ReceiveMessage.GetSessionIdRaw())
				{
					Debug.Assert(false, "ClientMsgSvc::GetResponseMsg(): Sequence mismatch.");
					throw new MyAppException(2011, "Out of sequence response message.");
				}

				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Max, "ClientMsgSvc::GetResponseMsg(): Msg Rcvd {0}.", ReceiveMessage.GetPayloadText());
			}

			//
			// Do Final Tests
			//

			if (AbortReq)
			{
				// An abort takes precedence over a timeout or disconnect error, and this call does
				// not return normally.
				TrySendCancelOpMsg();
			}

			if (status <= 0)
			{
				if (!IsConnected)
				{
					// For remote links, a general internet check tells apart a loss of the local
					// network from the host dropping the connection.
					if (!ActiveConnection.IsLocalConnection)
					{
						//If we are here it was an internet connection loss.
						if (!LinkOpener.IsInternetConnected())
							throw new MyAppException(2013, string.Format("Internet connection lost. Disconnected from {0} {1}.", "Remote Host", ConnectionName));

						throw new MyAppException(2014, string.Format("Disconnected by {0} {1}.", "Remote Host", ConnectionName));
					}

					//Local connection lost, backup is disconnected.
					throw new MyAppException(9014, "Connection lost on local backup.");
				}

				throw new MyAppException(2004, string.Format("Message receive timeout. Connection {0}.", ConnectionName));
			}

			// The returned message is the shared ReceiveMessage. It is overwritten by the next
			// receive, so callers must copy anything they need to keep.
			ReceiveMessage.CheckError();

			// return the message.
			return ReceiveMessage;
		} //end function ClientMessageService::GetResponseMsg()
		#endregion

		#endregion

		#region public properties

		//------------------------------------------------------------------------------
		//IsConnected
		//------------------------------------------------------------------------------
		public bool IsConnected { get { return (null != ActiveConnection) && ActiveConnection.IsConnected(); } }

		//------------------------------------------------------------------------------
		//SessionActive
		//------------------------------------------------------------------------------
		public bool SessionActive { get { return (null != ActiveConnection) && ActiveConnection.IsConnected() && (Job.Active == SessionState); } }

		//------------------------------------------------------------------------------
		//Connection
		//------------------------------------------------------------------------------
		public Connection Connection { get { return ActiveConnection; } }

		//------------------------------------------------------------------------------
		//IsLocalConn
		//------------------------------------------------------------------------------
		public bool IsLocalConn { get { return (ActiveConnection != null) ? ActiveConnection.IsLocalConnection : false; } }

		/// <summary>
		/// The network name of the connected peer. Often a host name or IP address.
		/// </summary>
		public string ConnectionName { get { return (null != ActiveConnection) ? ActiveConnection.RemoteHostName : string.Empty; } }

		//------------------------------------------------------------------------------
		//SessionState
		//	Note: both set and get properties are public.
		//------------------------------------------------------------------------------
		public Job SessionState
		{
			get { return (ActiveConnection != null) ? ActiveConnection.SessionState : Job.None; }
			set { if (ActiveConnection != null) ActiveConnection.SessionState = value; }
		}

		//------------------------------------------------------------------------------
		//SessionId
		//------------------------------------------------------------------------------
		public uint SessionId { get { return SessionNumber; } }

		//------------------------------------------------------------------------------
		//AbortReq
		//------------------------------------------------------------------------------
		public bool AbortReq { get { bool result = (AbortState >= ReportLevel.Aborting); if (result) { TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "ClientMsgSvc::get_AbortReq(): abort requested."); } return result; } }

		//------------------------------------------------------------------------------
		//SessionStartTime
		//------------------------------------------------------------------------------
		public QDateTime SessionStartTime { get { return SessionStartStamp; } }

		//------------------------------------------------------------------------------
		//HostMsg
		//------------------------------------------------------------------------------
		public Message2 HostMsg
		{
			get
			{
				if (m_HostMsg == null)
					throw new MyAppException(3178, "Host messaging configuration not found.");
				return m_HostMsg;
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		#endregion

		#region private members

		//internal fields that are used for the connection
		public MessageQueue Channel;
		/// <summary>
		/// This is volatile because another thread sets the abort state while this thread is
		/// blocked in a send or receive loop.
		/// </summary>
		protected volatile ReportLevel AbortState;

		// set once a connection has been attached
		protected bool Initialized;

		protected Connection ActiveConnection;
		protected Message2 SendMessage;
		protected Message2 ReceiveMessage;
		private Message2 m_HostMsg;

		protected uint SessionNumber;
		protected QDateTime SessionStartStamp;	// Keeps track of the session start time
		protected QDateTime SessionEndTime;	// Keeps track of the session end time
		protected ManualResetEvent[] SendWaitHandles;
		protected ManualResetEvent AbortEvent;
		protected ManualResetEvent[] ReceiveWaitHandles;
		#endregion
	};
	#endregion
}

public class RestoreOptions
{
	public string m_pRestorePath;
	public bool m_RestoreNewerOnly;
	public bool m_IgnoreErrors;

	public RestoreOptions()
	{
		m_pRestorePath = string.Empty;
		m_RestoreNewerOnly = false;
		m_IgnoreErrors = false;
	}

	public void Dispose()
	{
		System.GC.SuppressFinalize(this);
	}
}
