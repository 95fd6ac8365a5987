// DataServices is the other name of this one class: BackupManager and UserManager call it so.
global using DataServices = App.Messaging.DirectoryServices;

using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using AppSupport;

namespace App.Messaging
{
	/// <summary>
	/// The directory server client. It signs in with the credentials UserManager keeps, holds the
	/// session (its status is what the status bar and the tray icon show), sends a heartbeat
	/// whose reply says when the hosted users, host info and version info were last changed, and
	/// makes the calls HostManager and BackupManager use. Each call is one request and its reply,
	/// AppSupport.MessageBuffer frames over one TCP link to the server in Settings; list replies
	/// come as one message per item (Rs_Burst) closed by an empty BurstComplete. A call that
	/// fails throws ServiceException.
	/// </summary>
	internal class DirectoryServices
	{
		/// <summary>
		/// Told of each change of ConnectionStatus.
		/// </summary>
		public delegate void DataServiceCallback(ProcessingStage stage);

		/// <summary>
		/// The message code of each request; the server answers with the same code. The codes
		/// are ByteCodes from 200 up: five have names there, the others take the free codes.
		/// </summary>
		internal enum DSRequest
		{
			Heartbeat = (int)ByteCodes.CMSG_HEARTBEAT,
			License = (int)ByteCodes.CMSG_LICENSE,
			AccountInfo = (int)ByteCodes.Code202,
			VersionInfo = (int)ByteCodes.CMSG_VERSION_INFO,
			LicenseInfo = (int)ByteCodes.CMSG_LICENSE_INFO,
			MachineInfo = (int)ByteCodes.CMSG_CREATE_REMOTE_HOST,
			HostInfo = (int)ByteCodes.Code206,
			RemoteHosts = (int)ByteCodes.Code207,
			HostedUsers = (int)ByteCodes.Code208,
			HostedUserUpdate = (int)ByteCodes.Code209,
			HostCredentials = (int)ByteCodes.Code210,
			HostTest = (int)ByteCodes.Code211,
			JobStatus = (int)ByteCodes.Code212,
			BackupStats = (int)ByteCodes.Code214
		}

		/// <summary>
		/// The XML element of the account info body, which MessageBuffer has no key for.
		/// </summary>
		internal const string AccountInfoKey = "Msg_AccountInfo";

		/// <summary>
		/// The largest frame: a MessageBuffer holds 4128 bytes, header included.
		/// </summary>
		internal const int MaxFrameLength = 4128;

		/// <summary>
		/// Seconds between tries while the server cannot be reached.
		/// </summary>
		protected const int RetrySeconds = 60;

		public static DirectoryServices DSManager;

		protected DataServiceCallback m_hConnectCallback;
		protected object m_RequestLock;
		protected DSMessage m_hMsg;
		protected TcpClient m_hLink;
		protected NetworkStream m_hLinkStream;
		protected SessionCipher m_hCipher;
		protected int m_SessionId;
		protected Thread m_hLinkThread;
		protected AutoResetEvent m_hWakeEvent;
		protected volatile bool m_bStopping;
		protected volatile bool m_bSignInRequest;
		protected volatile bool m_bHeartbeatDone;
		protected volatile bool m_bOnline;
		protected volatile bool m_bSignInFailed;
		protected volatile bool m_bAuthFailed;
		protected ProcessingStage m_eStatus;
		protected int m_SignInErrCode;
		protected string m_sSignInErrMsg;
		protected DateTime m_NextHeartbeat;
		protected DateTime m_HUReadTime;
		protected DateTime m_HostInfoReadTime;
		protected DateTime m_VersionInfoReadTime;

		/// <summary>
		/// Starts the link thread, which signs in at once and again whenever the credentials
		/// change.
		/// </summary>
		public DirectoryServices(DataServiceCallback hConnectCallback)
		{
			m_hConnectCallback = hConnectCallback;
			m_RequestLock = new object();
			m_hMsg = new DSMessage();
			m_eStatus = ProcessingStage.stsNoCmd;
			m_SignInErrCode = 0;
			m_sSignInErrMsg = string.Empty;
			m_NextHeartbeat = DateTime.MinValue;
			m_HUReadTime = DateTime.MinValue;
			m_HostInfoReadTime = DateTime.MinValue;
			m_VersionInfoReadTime = DateTime.MinValue;
			m_bSignInRequest = true;
			m_hWakeEvent = new AutoResetEvent(false);
			UserManager.OnUserMgrEvent += new UserManager.UserMgrEventHandler(OnUserMgrChanged);

			m_hLinkThread = new Thread(new ThreadStart(LinkThreadProc));
			m_hLinkThread.Name = "DSMgr";
			m_hLinkThread.IsBackground = true;
			m_hLinkThread.Start();
		}

		#region Status

		/// <summary>
		/// Signed in and the first heartbeat has told the read times, so HostManager may poll.
		/// </summary>
		public bool Ready
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return IsSignedIn && m_bHeartbeatDone; }
		}

		public bool IsSignedIn
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_eStatus == ProcessingStage.SignedIn; }
		}

		/// <summary>
		/// The server could be reached on the last try.
		/// </summary>
		public bool IsOnline
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_bOnline; }
		}

		/// <summary>
		/// The last sign-in ended without a session, for whatever reason; cleared by the next
		/// success.
		/// </summary>
		public bool SignInFailed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_bSignInFailed; }
		}

		/// <summary>
		/// The server refused the user name or password. New credentials clear it.
		/// </summary>
		public bool AuthFailed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_bAuthFailed; }
		}

		public bool SessionActive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return IsSignedIn && m_hLinkStream != null; }
		}

		public ProcessingStage ConnectionStatus
		{
			get { return m_eStatus; }
		}

		public int SignInErrCode
		{
			get { return m_SignInErrCode; }
		}

		public string SignInErrMsg
		{
			get { return m_sSignInErrMsg; }
		}

		/// <summary>
		/// When the server last changed this host's hosted users (local time); MinValue until a
		/// heartbeat tells.
		/// </summary>
		public DateTime HUReadTime
		{
			get { return m_HUReadTime; }
		}

		public DateTime HostInfoReadTime
		{
			get { return m_HostInfoReadTime; }
		}

		public DateTime VersionInfoReadTime
		{
			get { return m_VersionInfoReadTime; }
		}

		#endregion

		#region Calls

		/// <summary>
		/// Checks the credentials a remote client gave this host: the reply says whether the user
		/// is one of its hosted users, and gives the user's host folder.
		/// </summary>
		public Msg_UserCredentials GetHostCredentials(Msg_UserCredentials pCredentials)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.HostCredentials);
				m_hMsg.WriteCredentials(pCredentials);
				Exchange(DSRequest.HostCredentials);
				return m_hMsg.ReadCredentials();
			}
		}

		/// <summary>
		/// This machine's host info, with the archive password of the account.
		/// </summary>
		public Msg_HostInfo GetHostInfo()
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.HostInfo);
				Exchange(DSRequest.HostInfo);
				return m_hMsg.ReadHostInfo();
			}
		}

		/// <summary>
		/// The host access test: what the server knows of the host these credentials name.
		/// </summary>
		public Msg_UserCredentials TestHostAccess(Msg_UserCredentials pCredentials)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.HostTest);
				m_hMsg.WriteCredentials(pCredentials);
				Exchange(DSRequest.HostTest);
				return m_hMsg.ReadCredentials();
			}
		}

		/// <summary>
		/// The hosts this user may back up to, as Msg_RemoteHost items.
		/// </summary>
		public ArrayList GetRemoteHosts()
		{
			lock (m_RequestLock)
			{
				ArrayList alHosts = new ArrayList();
				BeginRequest(DSRequest.RemoteHosts);
				Exchange(DSRequest.RemoteHosts);
				while (m_hMsg.SubCmd == SubCommand.Rs_Burst)
				{
					alHosts.Add(m_hMsg.ReadRemoteHost());
					ReceiveReply(DSRequest.RemoteHosts);
				}
				return alHosts;
			}
		}

		/// <summary>
		/// Reports the space and file counts of hosted users (HostedUserInfo items).
		/// </summary>
		public void UpdateHostedUsers(ArrayList alHostedUsers)
		{
			lock (m_RequestLock)
			{
				for (int i = 0; i < alHostedUsers.Count; i++)
				{
					BeginRequest(DSRequest.HostedUserUpdate);
					m_hMsg.WriteHostedUser(((HostedUserInfo)alHostedUsers[i]).HU);
					Exchange(DSRequest.HostedUserUpdate);
				}
			}
		}

		/// <summary>
		/// Reports this machine's address, port, host mode and hosted space.
		/// </summary>
		public void UpdateMachineInfo(Msg_MachineInfo pMachineInfo)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.MachineInfo);
				m_hMsg.WriteMachineInfo(pMachineInfo);
				Exchange(DSRequest.MachineInfo);
			}
		}

		/// <summary>
		/// The users this host holds archives for, as locked HostedUserInfo items: their sizes
		/// are the ones the server last recorded.
		/// </summary>
		public ArrayList GetHostedUsers()
		{
			lock (m_RequestLock)
			{
				ArrayList alUsers = new ArrayList();
				BeginRequest(DSRequest.HostedUsers);
				Exchange(DSRequest.HostedUsers);
				while (m_hMsg.SubCmd == SubCommand.Rs_Burst)
				{
					alUsers.Add(new HostedUserInfo(m_hMsg.ReadHostedUser(), true));
					ReceiveReply(DSRequest.HostedUsers);
				}
				return alUsers;
			}
		}

		/// <summary>
		/// The newest version the server offers, against the one running.
		/// </summary>
		public Msg_VersionInfo GetVersionInfo()
		{
			Msg_VersionInfo pRunning = new Msg_VersionInfo();
			pRunning.MajorVersionOld = License.MajorVersion;
			pRunning.MinorVersionOld = License.MinorVersion;
			pRunning.pAppBuildStrOld = License.BuildStr;
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.VersionInfo);
				m_hMsg.WriteVersionInfo(pRunning);
				Exchange(DSRequest.VersionInfo);
				return m_hMsg.ReadVersionInfo();
			}
		}

		/// <summary>
		/// The account's policy and branding.
		/// </summary>
		public Msg_AccountInfo GetAccountInfo()
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.AccountInfo);
				Exchange(DSRequest.AccountInfo);
				return m_hMsg.ReadAccountInfo();
			}
		}

		/// <summary>
		/// Asks for a trial licence for this machine; the reply carries its registration code.
		/// </summary>
		public Msg_LicenseRequest GetLicense_NoLic(Msg_LicenseRequest pRequest)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.License);
				m_hMsg.WriteLicenseRequest(pRequest);
				Exchange(DSRequest.License);
				return m_hMsg.ReadLicenseRequest();
			}
		}

		/// <summary>
		/// After a licence change: tells the server the licence now in force and has the version
		/// info read again. Offline, only the second happens.
		/// </summary>
		public void TSQueryVersion()
		{
			License pLicense = License.CurLicense;
			Msg_LicenseInfo pInfo = new Msg_LicenseInfo();
			pInfo.pRegCode = pLicense.LicenseKeyStr;
			pInfo.ProductCode = pLicense.ProductNameCode;
			pInfo.EditionCode = (uint)pLicense.EditionCode;
			pInfo.FeatureCode = pLicense.FeatureCode;
			pInfo.SerialNumber = pLicense.SerialNumber;
			pInfo.MaxMajorVersion = pLicense.MaxMajorVersion;
			pInfo.MaxMinorVersion = pLicense.MaxMinorVersion;
			pInfo.MinMajorVersion = pLicense.MinMajorVersion;
			pInfo.MinMinorVersion = pLicense.MinMinorVersion;
			pInfo.MaxHostedUsers = (uint)pLicense.MaxHostedUserCount;
			pInfo.LicenseMethod = (uint)pLicense.LicenseMethod;
			pInfo.LicenseDuration = pLicense.LicenseDuration;
			pInfo.LicenseCount = (uint)pLicense.LicenseCount;
			pInfo.UuidCrc = pLicense.Uuid;
			if (SessionActive)
			{
				try
				{
					lock (m_RequestLock)
					{
						BeginRequest(DSRequest.LicenseInfo);
						m_hMsg.WriteLicenseInfo(pInfo);
						Exchange(DSRequest.LicenseInfo);
					}
				}
				catch (ServiceException)
				{
				}
			}
			m_VersionInfoReadTime = DateTime.Now;
		}

		public void SendJobStatus(Msg_JobStatus pStatus)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.JobStatus);
				m_hMsg.WriteJobStatus(pStatus);
				Exchange(DSRequest.JobStatus);
			}
		}

		public void SendBackupStats(Msg_BackupStats pStats)
		{
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.BackupStats);
				m_hMsg.WriteBackupStats(pStats);
				Exchange(DSRequest.BackupStats);
			}
		}

		/// <summary>
		/// Ends the session and the link thread, when the program ends.
		/// </summary>
		public void DisconnectHost()
		{
			TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Info, "DSMgr::DisconnectHost().");
			m_bStopping = true;
			UserManager.OnUserMgrEvent -= new UserManager.UserMgrEventHandler(OnUserMgrChanged);
			lock (m_RequestLock)
			{
				CloseLink();
			}
			m_hWakeEvent.Set();
			SetStatus(ProcessingStage.stsNoCmd);
		}

		#endregion

		#region Link

		protected void OnUserMgrChanged(object sender, EventArgs e)
		{
			m_bAuthFailed = false;
			m_bSignInRequest = true;
			m_hWakeEvent.Set();
		}

		/// <summary>
		/// Signs in when asked or when the session is gone, and sends the heartbeat when the
		/// server's last reply said it is due. A refused sign-in, or no credentials, waits for new
		/// credentials; an unreachable server is tried again every RetrySeconds.
		/// </summary>
		protected void LinkThreadProc()
		{
			while (!m_bStopping)
			{
				int waitMs;
				try
				{
					if (m_bSignInRequest || !SessionActive)
					{
						m_bSignInRequest = false;
						SignIn();
					}
					else if (DateTime.Now >= m_NextHeartbeat)
					{
						Heartbeat();
					}
				}
				catch (ServiceException)
				{
				}
				catch (Exception pEx)
				{
					new MyAppException(3909, "DSMgr::LinkThread()", pEx);
				}

				if (SessionActive)
					waitMs = (int)Math.Max(0, Math.Min((m_NextHeartbeat - DateTime.Now).TotalMilliseconds, RetrySeconds * 1000));
				else if (m_bAuthFailed || m_eStatus == ProcessingStage.NoSignIn)
					waitMs = Timeout.Infinite;
				else
					waitMs = RetrySeconds * 1000;
				m_hWakeEvent.WaitOne(waitMs, false);
			}
		}

		/// <summary>
		/// The login exchange: this process's public key for the server's, the credentials
		/// encrypted with the server's key, and in return the secure blob (the session key, its
		/// IV and the session id) encrypted with ours; the text message acknowledges it.
		/// </summary>
		protected void SignIn()
		{
			lock (m_RequestLock)
			{
				CloseLink();
			}
			m_bHeartbeatDone = false;
			if (!UserManager.HasCredentials(true))
			{
				FailSignIn(ProcessingStage.NoSignIn, 3907, "No User Name and Password have been entered.");
				return;
			}
			Msg_UserCredentials pCredentials = UserManager.GetUserCredentials2(false);
			string sAddress = Settings.CurrentSettings.DirectoryServerAddress;
			int nPort = Settings.CurrentSettings.DirectoryServerPort;
			SetStatus(ProcessingStage.Connecting);
			TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Info, "DSMgr::SignIn(): {0} at {1}:{2}.", pCredentials.pUserName, sAddress, nPort.ToString());

			TcpClient hLink = new TcpClient();
			try
			{
				hLink.Connect(sAddress, nPort);
			}
			catch (SocketException pEx)
			{
				hLink.Close();
				m_bOnline = false;
				FailSignIn(ProcessingStage.Offline, 3905, string.Format("Unable to reach the Directory Server at {0}:{1}. {2}", sAddress, nPort.ToString(), pEx.Message));
				return;
			}
			m_bOnline = true;

			lock (m_RequestLock)
			{
				if (m_bStopping)
				{
					hLink.Close();
					return;
				}
				m_hLink = hLink;
				m_hLinkStream = hLink.GetStream();
				try
				{
					m_hMsg.BeginRequest(true);
					SendReceive(m_hMsg);
					ReplyHeader pServerKey = new ReplyHeader();
					m_hMsg.ReadHeader(pServerKey);

					m_hMsg.WriteUserCredentials(pServerKey.ResultText, pCredentials);
					SendReceive(m_hMsg);
					if (m_hMsg.SubCmd == SubCommand.SyncErrorChannel)
					{
						MsgStruct_Error pError = m_hMsg.ReadError();
						CloseLink();
						m_bAuthFailed = true;
						FailSignIn(ProcessingStage.SignInError, pError.ErrorCode, pError.ErrorMsg);
						return;
					}
					SecureBlob pBlob = new SecureBlob();
					m_hMsg.ReadSecureBlob(pBlob);
					m_hCipher = new SessionCipher();
					m_hCipher.CreateEncryptor(pBlob.Salt, pBlob.Digest);
					m_SessionId = (int)pBlob.Sequence;

					m_hMsg.BeginTextMessage(true);
					SetSessionId();
					SendReceive(m_hMsg);
					if (m_hMsg.SubCmd != SubCommand.ClientResumeForValidate)
						throw new InvalidDataException(string.Format("login reply {0}", m_hMsg.GetRawSubCommand().ToString()));
				}
				catch (Exception pEx)
				{
					CloseLink();
					FailSignIn(ProcessingStage.ConnectionFailed, 3906, string.Format("Sign In to the Directory Server failed. {0}", pEx.Message));
					return;
				}
			}

			m_bAuthFailed = false;
			m_bSignInFailed = false;
			m_SignInErrCode = 0;
			m_sSignInErrMsg = string.Empty;
			m_NextHeartbeat = DateTime.MinValue;
			SetStatus(ProcessingStage.SignedIn);
			TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Info, "DSMgr::SignIn(): Signed in, session {0}.", SessionInfo.GetSessionTokenStr((uint)m_SessionId));
			Heartbeat();
		}

		/// <summary>
		/// The reply tells the server's clock, when to send the next heartbeat, and when the
		/// hosted users, the host info and the version info last changed; those times are kept in
		/// this machine's local time. A failed heartbeat is tried again after RetrySeconds.
		/// </summary>
		protected void Heartbeat()
		{
			Msg_Heartbeat pReply;
			m_NextHeartbeat = DateTime.Now.AddSeconds(RetrySeconds);
			lock (m_RequestLock)
			{
				BeginRequest(DSRequest.Heartbeat);
				m_hMsg.WriteHeartbeat(new Msg_Heartbeat());
				Exchange(DSRequest.Heartbeat);
				pReply = m_hMsg.ReadHeartbeat();
			}
			TimeSpan skew = DateTime.UtcNow - pReply.pDSTimeUtc.DT;
			m_NextHeartbeat = ServerToLocal(pReply.pNextDSHeartbeatUtc, skew);
			m_HUReadTime = ServerToLocal(pReply.pNextHUCheckUtc, skew);
			m_HostInfoReadTime = ServerToLocal(pReply.pNextHostInfoCheckUtc, skew);
			m_VersionInfoReadTime = ServerToLocal(pReply.pNextVersionInfoCheckUtc, skew);
			m_bHeartbeatDone = true;
		}

		protected static DateTime ServerToLocal(QDateTime pServerUtc, TimeSpan skew)
		{
			if (!pServerUtc.IsDefined)
				return DateTime.MinValue;
			return DateTime.SpecifyKind(pServerUtc.DT + skew, DateTimeKind.Utc).ToLocalTime();
		}

		protected void FailSignIn(ProcessingStage eStage, int nErrCode, string sErrMsg)
		{
			m_SignInErrCode = nErrCode;
			m_sSignInErrMsg = sErrMsg;
			m_bSignInFailed = true;
			TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Warning, "DSMgr::SignIn(): {0} [{1}]", sErrMsg, nErrCode.ToString());
			SetStatus(eStage);
		}

		protected void SetStatus(ProcessingStage eStage)
		{
			if (m_eStatus == eStage)
				return;
			m_eStatus = eStage;
			if (m_hConnectCallback != null)
				m_hConnectCallback(eStage);
		}

		protected void CloseLink()
		{
			if (m_hLink != null)
				m_hLink.Close();
			m_hLink = null;
			m_hLinkStream = null;
		}

		/// <summary>
		/// A lost link ends the session: the status says so and the link thread signs in again.
		/// </summary>
		protected void DropLink(Exception pEx)
		{
			CloseLink();
			m_bHeartbeatDone = false;
			m_SignInErrCode = 3906;
			m_sSignInErrMsg = string.Format("Connection to the Directory Server was lost. {0}", pEx.Message);
			SetStatus(ProcessingStage.ConnectionFailed);
			m_hWakeEvent.Set();
		}

		#endregion

		#region Messages

		/// <summary>
		/// Starts a request of the session; without one the call fails at once.
		/// </summary>
		protected void BeginRequest(DSRequest eRequest)
		{
			if (!SessionActive)
			{
				if (!m_bOnline)
					throw new ServiceException(3905, "The Directory Server cannot be reached.");
				throw new ServiceException(3903, "Not connected to Directory Server.");
			}
			m_hMsg.InitCmd();
			m_hMsg.SetMessageCode((ByteCodes)eRequest);
		}

		/// <summary>
		/// Sends the request, its body encrypted with the session key, and reads the reply. An
		/// error reply throws its code and text.
		/// </summary>
		protected void Exchange(DSRequest eRequest)
		{
			try
			{
				SetSessionId();
				if (m_hMsg.GetBodyLength() > 0)
					m_hMsg.EncryptBody(m_hCipher);
				WriteFrame(m_hLinkStream, m_hMsg);
			}
			catch (IOException pEx)
			{
				DropLink(pEx);
				throw new ServiceException(3906, "Connection to the Directory Server was lost.", pEx);
			}
			catch (Exception pEx)
			{
				throw new ServiceException(3908, string.Format("Request {0} could not be sent.", eRequest.ToString()), pEx);
			}
			ReceiveReply(eRequest);
		}

		/// <summary>
		/// Reads the next reply to eRequest into m_hMsg.
		/// </summary>
		protected void ReceiveReply(DSRequest eRequest)
		{
			try
			{
				ReadFrame(m_hLinkStream, m_hMsg);
				if (m_hMsg.IsEncrypted())
					m_hMsg.DecryptBody(m_hCipher);
			}
			catch (Exception pEx)
			{
				DropLink(pEx);
				throw new ServiceException(3906, "Connection to the Directory Server was lost.", pEx);
			}
			if (m_hMsg.GetMessageCode() != (ByteCodes)eRequest)
			{
				DropLink(new InvalidDataException(m_hMsg.GetMessageCode().ToString()));
				throw new ServiceException(3908, string.Format("Unexpected reply to request {0}.", eRequest.ToString()));
			}
			if (m_hMsg.SubCmd == SubCommand.SyncErrorChannel)
			{
				MsgStruct_Error pError = m_hMsg.ReadError();
				throw new ServiceException(pError.ErrorCode, pError.ErrorMsg);
			}
		}

		protected void SendReceive(MessageBuffer pMsg)
		{
			WriteFrame(m_hLinkStream, pMsg);
			ReadFrame(m_hLinkStream, pMsg);
		}

		protected unsafe void SetSessionId()
		{
			m_hMsg.RawMessage->Header.SessionId = m_SessionId;
		}

		/// <summary>
		/// Writes a message as it lies in memory: the 32-byte header, whose length field (bytes 4
		/// to 7) counts the bytes after its first 8, and then the body.
		/// </summary>
		internal static unsafe void WriteFrame(Stream pStream, MessageBuffer pMsg)
		{
			int length = pMsg.GetTotalLength();
			byte[] frame = new byte[length];
			Marshal.Copy((IntPtr)pMsg.RawMessage, frame, 0, length);
			pStream.Write(frame, 0, length);
			pStream.Flush();
		}

		/// <summary>
		/// Reads one message written by WriteFrame into pMsg. The end of the stream throws
		/// EndOfStreamException; a length out of bounds, InvalidDataException.
		/// </summary>
		internal static unsafe void ReadFrame(Stream pStream, MessageBuffer pMsg)
		{
			byte[] frame = new byte[MaxFrameLength];
			ReadFully(pStream, frame, 0, 8);
			int length = BitConverter.ToInt32(frame, 4) + 8;
			if (length < 32 || length > MaxFrameLength)
				throw new InvalidDataException(string.Format("message length {0}", length.ToString()));
			ReadFully(pStream, frame, 8, length - 8);
			Marshal.Copy(frame, 0, (IntPtr)pMsg.RawMessage, length);
		}

		protected static void ReadFully(Stream pStream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = pStream.Read(buffer, offset, count);
				if (n <= 0)
					throw new EndOfStreamException("The connection was closed.");
				offset += n;
				count -= n;
			}
		}

		/// <summary>
		/// MessageBuffer with the reader it lacks, for the account info.
		/// </summary>
		protected class DSMessage : MessageBuffer
		{
			public Msg_AccountInfo ReadAccountInfo()
			{
				return (Msg_AccountInfo)this.Deserialize(AccountInfoKey);
			}
		}

		#endregion
	}
}
