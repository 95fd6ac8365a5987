using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using AppSupport;
using App.Messaging;

public class JobStatus
{
	public JobStatus()
	{
		this.m_JobAction = JobActions.Undefined;
		this.m_JobRunState = JobRunStates.Idle;
		this.m_JobEvent = JobEventType.None;
		this.m_pCurrentFileName = string.Empty;
		this.m_CurrentFileSize = 0L;
		this.m_ProcessedFileSize = 0L;
		this.m_ProcessedFileCount = 0;
		this.m_UpdatedFileSize = 0L;
		this.m_UpdatedFileCount = 0;
		this.m_JobFileSize = 0L;
		this.m_JobFileCount = 0;
		this.m_ErrorCode = 0;
		this.m_pErrorMsg = string.Empty;
	}

	public JobActions m_JobAction;

	public JobRunStates m_JobRunState;

	public JobEventType m_JobEvent;

	public string m_pCurrentFileName;

	public long m_CurrentFileSize;

	public long m_ProcessedFileSize;

	public int m_ProcessedFileCount;

	public long m_UpdatedFileSize;

	public int m_UpdatedFileCount;

	public long m_JobFileSize;

	public int m_JobFileCount;

	public int m_ErrorCode;

	public string m_pErrorMsg;

	public FileStsItem m_pJobFileInfoNative;
}

public class SessionInfo
{
	public SessionInfo()
	{
		this.m_pHostGuid = string.Empty;
		this.m_pHostName = string.Empty;
		this.m_SessionId = 0U;
		this.m_SessionStartTimeUtc = new QDateTime(DateTime.UtcNow);
		this.m_SessionEndTimeUtc = new QDateTime(DateTime.MinValue);
		this.m_RawDataTransferBytes = 0L;
	}

	public string m_pHostName;

	public string m_pHostGuid;

	public uint m_SessionId;

	public QDateTime m_SessionStartTimeUtc;

	public QDateTime m_SessionEndTimeUtc;

	public long m_RawDataTransferBytes;

	/// <summary>
	/// A session id as the token text traces and logs show, eight hex digits.
	/// </summary>
	public static string GetSessionTokenStr(uint SessionId)
	{
		return SessionId.ToString("X8");
	}
}

[Serializable]
public class Msg_JobStatus
{
	public Msg_JobStatus(SessionInfo pSessionInfo, ProfileInfo pProfileInfo, JobStatus pJobStatus)
	{
		this.m_pSessionInfo = pSessionInfo;
		this.m_pProfileInfo = pProfileInfo;
		this.m_pJobStatus = pJobStatus;
		this.m_Notify = 0;
	}

	public Msg_JobStatus()
	{
		this.m_pSessionInfo = new SessionInfo();
		this.m_pProfileInfo = new ProfileInfo();
		this.m_pJobStatus = new JobStatus();
		this.m_Notify = 0;
	}

	public int m_Notify;

	public SessionInfo m_pSessionInfo;

	public ProfileInfo m_pProfileInfo;

	public JobStatus m_pJobStatus;
}

[Serializable]
public class Msg_LicenseRequest
{
	public Msg_LicenseRequest()
	{
		this.pRegCode = string.Empty;
		this.UuidCrc = 0U;
	}

	public uint UuidCrc;

	public string pRegCode;
}

#if DUPLICATE_TYPES // duplicates of the 001_App copies, which are built (README)
[Serializable]
public class MsgStruct_Error
{
	public int ErrorCode;

	public string ErrorMsg;
}
#endif

namespace AppSupport
{
	internal class ReplyHeader
	{
		public ushort ResultCode;

		public ushort ResultCount;

		public string ResultText;
	}

	internal class SecureBlob
	{
		public byte[] Salt;

		public byte[] Digest;

		public uint Sequence;
	}

	internal class TextPayload
	{
		public string Text;
	}
}

#if DUPLICATE_TYPES // duplicates of the 001_App copies, which are built (README)
[Serializable]
public class Msg_FileStatus
{
	public Msg_FileStatus()
	{
		this.Action = 0;
		this.ArchiveType = 0;
		this.pArchiveName = string.Empty;
		this.pFileName = string.Empty;
		this.FileStatus = 4;
		this.FileSize = 0UL;
		this.UncompressedFileSize = 0UL;
		this.FileAttributes = 0U;
		this.pFileTimeStamp = new QDateTime(DateTime.MinValue);
		this.EncryptionMethod = 0;
		this.CompressionLevel = 0;
		this.VersioningMethod = 0;
		this.MaxVersions = 1;
		this.VersionIndex = (ushort)VersionedFile.RootVersion;
		this.FileVersionItems = new QFileVersionInfo[1];
	}

	public string Dump()
	{
		StringBuilder stringBuilder = new StringBuilder(256);
		Priorities fileStatus = (Priorities)this.FileStatus;
		stringBuilder.Append(string.Format(StringTable.DecodeText7006Len32(), this.pFileName, fileStatus.ToString()));
		stringBuilder.Append(string.Format(StringTable.DecodeText5696Len44(), this.FileSize.ToString(), this.pFileTimeStamp.ToDfltString()));
		return stringBuilder.ToString();
	}

	[XmlArray]
	[XmlArrayItem(typeof(QFileVersionInfo))]
	public QFileVersionInfo[] FileVersionItems
	{
		get
		{
			return this.VersionInfoArray;
		}
		set
		{
			this.VersionInfoArray = value;
		}
	}

	public ushort Action;

	public ushort ArchiveType;

	public string pArchiveName;

	public string pFileName;

	public ushort FileStatus;

	public ulong FileSize;

	public uint FileAttributes;

	public QDateTime pFileTimeStamp;

	public ushort EncryptionMethod;

	public ushort CompressionLevel;

	public ushort VersioningMethod;

	public ushort MaxVersions;

	public ushort VersionIndex;

	public ulong UncompressedFileSize;

	protected QFileVersionInfo[] VersionInfoArray;
}

[Serializable]
public class MsgStruct_FileStatus
{
	public ushort Action;

	public string pFileName;

	public ushort FileStatus;

	public ulong FileSize;

	public uint Attributes;

	public DateTime FileTimeStamp;
}

[Serializable]
public class MsgStruct_ArchiveStatus
{
	public string pArchivePath;

	public ulong ArchiveSize;

	public uint ArchiveFileCount;

	public ulong ArchiveSpaceAllocated;

	public ulong ArchiveSpaceRemaining;
}

[Serializable]
public class Msg_ArchiveStatus
{
	public Msg_ArchiveStatus()
	{
		this.pArchiveName = string.Empty;
		this.ArchiveType = 0;
		this.ArchiveSize = 0UL;
		this.ArchiveFileCount = 0U;
		this.ArchiveSpaceAllocated = 0UL;
		this.ArchiveSpaceRemaining = 0UL;
	}

	public string pArchiveName;

	public ushort ArchiveType;

	public ulong ArchiveSize;

	public ulong ArchiveSizeCompressed;

	public uint ArchiveFileCount;

	public ulong ArchiveSpaceAllocated;

	public ulong ArchiveSpaceRemaining;
}
#endif

namespace AppSupport
{
	internal partial class MessageBuffer
	{
		public static uint ProtocolVersion = 1U;

		public unsafe MessageUnion* RawMessage;

		private byte[] m_TxBuf;

		public static string MessageTypeName(ByteCodes code)
		{
			switch (code)
			{
			case ByteCodes.MSG_16:
				return StringTable.DecodeText5578Len20();
			case ByteCodes.MSG_33:
			case ByteCodes.MSG_75:
			case ByteCodes.MSG_90:
				return StringTable.DecodeText7774Len52();
			case ByteCodes.MSG_34:
			case ByteCodes.MSG_76:
			case ByteCodes.MSG_88:
				return StringTable.DecodeText2612Len52();
			case ByteCodes.MSG_64:
			case ByteCodes.MSG_72:
			case ByteCodes.MSG_81:
				return StringTable.DecodeText1172Len14();
			case ByteCodes.MSG_65:
			case ByteCodes.MSG_73:
			case ByteCodes.MSG_83:
				return StringTable.DecodeText3066Len28();
			case ByteCodes.MSG_66:
				return StringTable.DecodeText15210Len28();
			case ByteCodes.MSG_67:
				return StringTable.DecodeText14204Len34();
			case ByteCodes.MSG_68:
			case ByteCodes.MSG_77:
			case ByteCodes.MSG_87:
				return StringTable.DecodeText13336Len26();
			case ByteCodes.MSG_69:
				return StringTable.DecodeText6800Len26();
			case ByteCodes.SMSG_LOGIN:
				return StringTable.DecodeText6776Len24();
			case ByteCodes.MSG_82:
				return StringTable.DecodeText544Len36();
			case ByteCodes.MSG_84:
				return StringTable.DecodeText10276Len42();
			case ByteCodes.MSG_85:
				return StringTable.DecodeText9074Len42();
			case ByteCodes.MSG_86:
				return StringTable.DecodeText1450Len32();
			case ByteCodes.MSG_89:
				return StringTable.DecodeText5098Len22();
			case ByteCodes.MSG_91:
				return StringTable.DecodeText3478Len18();
			case ByteCodes.MSG_92:
				return StringTable.DecodeText1450Len38();
			default:
				return StringTable.DecodeText5120Len16();
			}
		}

		public unsafe MessageBuffer()
		{
			this.RawMessage = (MessageUnion*)((void*)Marshal.AllocHGlobal(4128));
			this.m_TxBuf = new byte[4096];
			this.InitCmd();
		}

		public unsafe int CopyBody(byte[] pBuffer)
		{
			int length = *(int*)((byte*)this.RawMessage + 4) - 24;
			Debug.Assert(length <= 4096, StringTable.DecodeText1666Len42());
			if (length < 0 || length > 4096 || length > pBuffer.Length)
			{
				throw new InvalidOperationException(StringTable.DecodeText1666Len42());
			}
			for (int i = 0; i < length; i++)
			{
				pBuffer[i] = *(byte*)(i + (byte*)this.RawMessage + 32);
			}
			return length;
		}

		public byte[] ReadBody()
		{
			return this.ReadBody(32);
		}

		public void WriteBody(byte[] pBuffer, int BufLength)
		{
			this.WriteBody(pBuffer, BufLength, 32);
		}

		public unsafe bool IsEncrypted()
		{
			return ((*(short*)this.RawMessage & 4096) >> 12 & 1) != 0;
		}

		public unsafe void SetBodyLength(ushort Length)
		{
			*(int*)((byte*)this.RawMessage + 4) = (int)Length + 24;
		}

		public unsafe int GetBodyLength()
		{
			return *(int*)((byte*)this.RawMessage + 4) - 24;
		}

		public unsafe bool IsExtended()
		{
			return ((*(short*)this.RawMessage & 32768) >> 15 & 1) != 0;
		}

		public unsafe bool IsDeferred()
		{
			return ((*(short*)this.RawMessage & 8192) >> 13 & 1) != 0;
		}

		public unsafe ByteCodes GetMessageCode()
		{
			ushort code = (ushort)(*(ushort*)this.RawMessage & 255);
			if (code <= 15 || code >= 255)
			{
				Debug.Assert(false, StringTable.DecodeText7644Len28());
				return default(ByteCodes);
			}
			return (ByteCodes)code;
		}

		public unsafe void SetSubCommand(SubCommand Channel)
		{
			*(short*)((byte*)this.RawMessage + 2) = (short)Channel;
		}

		public unsafe ushort GetRawSubCommand()
		{
			return *(ushort*)((byte*)this.RawMessage + 2);
		}

		public unsafe int GetTotalLength()
		{
			return *(int*)((byte*)this.RawMessage + 4) + 8;
		}

		public unsafe void SetMessageCode(ByteCodes cmd)
		{
			Debug.Assert((int)cmd > 15 && (int)cmd < 255, StringTable.DecodeText11776Len28());
			Debug.Assert((int)cmd < 256, StringTable.DecodeText11776Len28());
			*(sbyte*)this.RawMessage = 0;
			*(short*)this.RawMessage = (short)(*(ushort*)this.RawMessage | (ushort)cmd);
		}

		public unsafe uint GetSequenceNumber()
		{
			return (uint)(*(int*)((byte*)this.RawMessage + 20));
		}

		public unsafe void EncryptBody(SessionCipher cipher)
		{
			int length = this.CopyBody(this.m_TxBuf);
			if (length > 0)
			{
				*(short*)this.RawMessage = (short)(*(ushort*)this.RawMessage | 4096);
				byte[] encrypted = cipher.EncryptFinalBlock(this.m_TxBuf, length);
				this.WriteBody(encrypted, encrypted.Length);
			}
		}

		public unsafe void DecryptBody(SessionCipher cipher)
		{
			int length = this.CopyBody(this.m_TxBuf);
			length = cipher.DecryptFinalBlock(this.m_TxBuf, length);
			*(short*)this.RawMessage = (short)(*(ushort*)this.RawMessage & 61439);
			this.WriteBody(this.m_TxBuf, length);
		}

		public void WriteFileStatus(ByteCodes cmd, Msg_FileStatus pObj)
		{
			this.SetMessageCode(cmd);
			if (this.GetMessageCode() >= ByteCodes.SMSG_LOGIN)
			{
				this.Serialize(StringTable.FileStatusKey(), pObj);
			}
			else
			{
				MsgStruct_FileStatus legacyStatus = new MsgStruct_FileStatus();
				legacyStatus.Action = pObj.Action;
				legacyStatus.pFileName = pObj.pFileName;
				legacyStatus.FileStatus = pObj.FileStatus;
				legacyStatus.FileSize = pObj.FileSize;
				legacyStatus.Attributes = pObj.FileAttributes;
				legacyStatus.FileTimeStamp = pObj.pFileTimeStamp.DT;
				this.Serialize(StringTable.DecodeText1002Len40(), legacyStatus);
			}
		}

		public Msg_FileStatus ReadFileStatus()
		{
			Msg_FileStatus result;
			if (this.GetMessageCode() >= ByteCodes.SMSG_LOGIN)
			{
				result = (Msg_FileStatus)this.Deserialize(StringTable.FileStatusKey());
			}
			else
			{
				MsgStruct_FileStatus legacyStatus = (MsgStruct_FileStatus)this.Deserialize(StringTable.DecodeText1002Len40());
				result = new Msg_FileStatus();
				result.Action = legacyStatus.Action;
				result.ArchiveType = 1;
				result.pFileName = legacyStatus.pFileName;
				result.FileStatus = legacyStatus.FileStatus;
				result.FileSize = legacyStatus.FileSize;
				result.FileAttributes = legacyStatus.Attributes;
				result.pFileTimeStamp.DT = legacyStatus.FileTimeStamp;
			}
			return result;
		}

		public void WriteMessage(ByteCodes cmd, string id, object pObj)
		{
			this.SetMessageCode(cmd);
			this.Serialize(id, pObj);
		}

		public void WriteArchiveStatus(ByteCodes cmd, Msg_ArchiveStatus pObj)
		{
			this.SetMessageCode(cmd);
			if (this.GetMessageCode() >= ByteCodes.SMSG_LOGIN)
			{
				this.Serialize(StringTable.ArchiveStatusKey(), pObj);
			}
			else
			{
				MsgStruct_ArchiveStatus legacyStatus = new MsgStruct_ArchiveStatus();
				legacyStatus.pArchivePath = pObj.pArchiveName;
				legacyStatus.ArchiveSize = pObj.ArchiveSize;
				legacyStatus.ArchiveFileCount = pObj.ArchiveFileCount;
				legacyStatus.ArchiveSpaceAllocated = pObj.ArchiveSpaceAllocated;
				legacyStatus.ArchiveSpaceRemaining = pObj.ArchiveSpaceRemaining;
				this.Serialize(StringTable.LegacyArchiveStatusKey(), legacyStatus);
			}
		}

		public Msg_ArchiveStatus ReadArchiveStatus()
		{
			Msg_ArchiveStatus result;
			if (this.GetMessageCode() >= ByteCodes.SMSG_LOGIN)
			{
				result = (Msg_ArchiveStatus)this.Deserialize(StringTable.ArchiveStatusKey());
			}
			else
			{
				MsgStruct_ArchiveStatus legacyStatus = (MsgStruct_ArchiveStatus)this.Deserialize(StringTable.LegacyArchiveStatusKey());
				result = new Msg_ArchiveStatus();
				result.pArchiveName = legacyStatus.pArchivePath;
				result.ArchiveType = 1;
				result.ArchiveSize = legacyStatus.ArchiveSize;
				result.ArchiveFileCount = legacyStatus.ArchiveFileCount;
				result.ArchiveSpaceAllocated = legacyStatus.ArchiveSpaceAllocated;
				result.ArchiveSpaceRemaining = legacyStatus.ArchiveSpaceRemaining;
			}
			return result;
		}

		public string ReadString(int packetOffset)
		{
			return Module.Deserialize(this.ReadBody(packetOffset), 0) as string;
		}

		public unsafe void BeginRequest(bool Enabled)
		{
			if (Enabled)
			{
				this.InitCmd();
				this.SetMessageCode(ByteCodes.SMSG_LOGIN);
				*(short*)((byte*)this.RawMessage + 2) = 256;
			}
			else
			{
				*(short*)((byte*)this.RawMessage + 2) = 257;
			}
			*(short*)((byte*)this.RawMessage + 32) = 0;
			*(short*)((byte*)this.RawMessage + 34) = 1;
			byte[] keyData = Module.Serialize(SessionCipher.ExportPublicKeyXml());
			Debug.Assert(keyData.Length <= 4032, StringTable.KeyTooLargeText());
			this.WriteBody(keyData, keyData.Length, 36);
		}

		public unsafe void ReadHeader(ReplyHeader header)
		{
			header.ResultCount = *(ushort*)((byte*)this.RawMessage + 34);
			header.ResultCode = *(ushort*)((byte*)this.RawMessage + 32);
			header.ResultText = this.ReadString(36);
		}

		public unsafe void WriteUserCredentials(string Response, Msg_UserCredentials Creds)
		{
			this.InitCmd();
			this.SetMessageCode(ByteCodes.SMSG_LOGIN);
			*(short*)((byte*)this.RawMessage + 2) = 258;
			byte[] buffer = new byte[192];
			int length = ByteEncoding.SerializeString(Creds.pUserName, buffer, 0);
			length += ByteEncoding.SerializeString(Creds.pPwdHash, buffer, length);
			length += ByteEncoding.SerializeString(Creds.pMachineName, buffer, length);
			length += ByteEncoding.SerializeString(Creds.pMachineGUID, buffer, length);
			length += ByteEncoding.SerializeString(Creds.Address, buffer, length);
			length += ByteEncoding.SerializeString(Creds.Port, buffer, length);
			Debug.Assert(length <= 192, StringTable.CredentialsTooLargeText());
			byte[] encrypted = SessionCipher.EncryptWithPublicKey(Response, buffer);
			this.WriteBody(encrypted, encrypted.Length);
		}

		public Msg_UserCredentials ReadUserCredentials()
		{
			string[] values = ByteEncoding.SerializeStrings(SessionCipher.DecryptWithPrivateKey(this.ReadBody()), 6);
			Debug.Assert(values.Length == 6, StringTable.InvalidCredentialsText());
			Msg_UserCredentials result = new Msg_UserCredentials
			{
				pUserName = values[0],
				pPwdHash = values[1],
				pMachineName = values[2],
				pMachineGUID = values[3],
				Address = values[4],
				Port = values[5]
			};
			Debug.Assert(result.pMachineGUID.Length == 32, StringTable.InvalidCredentialsText());
			return result;
		}

		public unsafe void WriteSecureBlob(string Response, SecureBlob Result)
		{
			*(short*)((byte*)this.RawMessage + 2) = 259;
			*(int*)((byte*)this.RawMessage + 12) = (int)Result.Sequence;
			byte[] buffer = new byte[128];
			int length = Module.SerializeToBuffer(Result.Salt, buffer, 0);
			length += Module.SerializeToBuffer(Result.Digest, buffer, length);
			Debug.Assert(length <= 1024, StringTable.BlobTooLargeText());
			byte[] encrypted = SessionCipher.EncryptWithPublicKey(Response, buffer);
			this.WriteBody(encrypted, encrypted.Length, 32);
		}

		public unsafe void ReadSecureBlob(SecureBlob Result)
		{
			object[] values = Module.DeserializeMany(SessionCipher.DecryptWithPrivateKey(this.ReadBody(32)), 2);
			Result.Salt = (values[0] as byte[]);
			Result.Digest = (values[1] as byte[]);
			Result.Sequence = (uint)(*(int*)((byte*)this.RawMessage + 12));
		}

		public unsafe void BeginTextMessage(bool pRequest)
		{
			if (pRequest)
			{
				this.InitCmd();
				this.SetMessageCode(ByteCodes.SMSG_LOGIN);
				*(short*)((byte*)this.RawMessage + 2) = 260;
			}
			else
			{
				*(short*)((byte*)this.RawMessage + 2) = 261;
			}
			byte[] data = Module.Serialize(StringTable.VersionText());
			Debug.Assert(data.Length <= 4032, StringTable.VersionTooLargeText());
			this.WriteBody(data, data.Length, 32);
		}

		public void ReadTextPayload(TextPayload pMsg)
		{
			pMsg.Text = this.ReadString(32);
		}

		public void WriteError(int ErrorCode, string ErrorMsg)
		{
			TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Info, StringTable.WriteErrorText(), ErrorCode.ToString(), ErrorMsg);
			this.SetSubCommand(SubCommand.SyncErrorChannel);
			Debug.Assert(ErrorMsg.Length < 4032, StringTable.ErrorTooLongText());
			MsgStruct_Error msgStruct_Error = new MsgStruct_Error();
			msgStruct_Error.ErrorCode = ErrorCode;
			int length = Math.Min(ErrorMsg.Length, 3776);
			msgStruct_Error.ErrorMsg = ErrorMsg.Substring(0, length);
			this.Serialize(StringTable.ErrorKey(), msgStruct_Error);
		}

		public MsgStruct_Error ReadError()
		{
			object obj = null;
			Debug.Assert(this.SubCmd == SubCommand.SyncErrorChannel, StringTable.InvalidErrorCommandText());
			if (this.SubCmd == SubCommand.SyncErrorChannel)
			{
				obj = this.Deserialize(StringTable.ErrorKey());
			}
			return (MsgStruct_Error)obj;
		}

		protected void ReservedHook(string id)
		{
		}

		public void WriteHeartbeat(Msg_Heartbeat pObj)
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_HEARTBEAT, StringTable.HeartbeatWriteText());
			this.Serialize(StringTable.HeartbeatKey(), pObj);
		}

		public Msg_Heartbeat ReadHeartbeat()
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_HEARTBEAT, StringTable.HeartbeatReadText());
			if (this.SubCmd == SubCommand.SyncErrorChannel)
			{
				MsgStruct_Error error = this.ReadError();
				throw new MyAppException(error.ErrorCode, error.ErrorMsg);
			}
			return (Msg_Heartbeat)this.Deserialize(StringTable.HeartbeatKey());
		}

		public void WriteHostedUser(Msg_HostedUser pObj)
		{
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				this.Serialize(StringTable.HostedUserKey(), pObj);
				return;
			}
			Debug.Assert(false, StringTable.HostedUserWriteText());
		}

		public Msg_HostedUser ReadHostedUser()
		{
			Msg_HostedUser result = null;
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				result = (Msg_HostedUser)this.Deserialize(StringTable.HostedUserKey());
			}
			else
			{
				Debug.Assert(false, StringTable.HostedUserReadText());
			}
			return result;
		}

		public Msg_LicenseRequest ReadLicenseRequest()
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_LICENSE, StringTable.LicenseRequestReadText());
			if (this.SubCmd == SubCommand.SyncErrorChannel)
			{
				MsgStruct_Error error = this.ReadError();
				throw new MyAppException(error.ErrorCode, error.ErrorMsg);
			}
			return (Msg_LicenseRequest)this.Deserialize(StringTable.LicenseRequestKey());
		}

		public void WriteLicenseRequest(Msg_LicenseRequest pObj)
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_LICENSE, StringTable.LicenseRequestWriteText());
			this.Serialize(StringTable.LicenseRequestKey(), pObj);
		}

		public Msg_HostInfo ReadHostInfo()
		{
			Msg_HostInfo result = null;
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				result = (Msg_HostInfo)this.Deserialize(StringTable.HostInfoKey());
			}
			else
			{
				Debug.Assert(false, StringTable.HostInfoReadText());
			}
			return result;
		}

		public Msg_RemoteHost ReadRemoteHost()
		{
			Msg_RemoteHost result = null;
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				result = (Msg_RemoteHost)this.Deserialize(StringTable.RemoteHostKey());
			}
			else
			{
				Debug.Assert(false, StringTable.RemoteHostReadText());
			}
			return result;
		}

		public void WriteCredentials(Msg_UserCredentials pObj)
		{
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				this.Serialize(StringTable.UserCredentialsKey(), pObj);
				return;
			}
			Debug.Assert(false, StringTable.UserCredentialsWriteText());
		}

		public Msg_UserCredentials ReadCredentials()
		{
			Msg_UserCredentials result = null;
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				result = (Msg_UserCredentials)this.Deserialize(StringTable.UserCredentialsKey());
			}
			else
			{
				Debug.Assert(false, StringTable.UserCredentialsReadText());
			}
			return result;
		}

		public void WriteLicenseInfo(Msg_LicenseInfo pObj)
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_LICENSE_INFO);
			if (this.GetMessageCode() >= ByteCodes.CMSG_LICENSE_INFO)
			{
				this.Serialize(StringTable.LicenseInfoKey(), pObj);
				return;
			}
			Debug.Assert(false, StringTable.LicenseInfoWriteText());
		}

		public void WriteMachineInfo(Msg_MachineInfo pObj)
		{
			if (this.GetMessageCode() >= ByteCodes.CMSG_CREATE_REMOTE_HOST)
			{
				this.Serialize(StringTable.MachineInfoKey(), pObj);
				return;
			}
			Debug.Assert(false, StringTable.MachineInfoWriteText());
		}

		public void WriteJobStatus(Msg_JobStatus pObj)
		{
			this.Serialize(StringTable.JobStatusKey(), pObj);
		}

		public void WriteVersionInfo(Msg_VersionInfo pObj)
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_VERSION_INFO, StringTable.VersionInfoWriteText());
			this.Serialize(StringTable.VersionInfoKey(), pObj);
		}

		public Msg_VersionInfo ReadVersionInfo()
		{
			Debug.Assert(this.GetMessageCode() == ByteCodes.CMSG_VERSION_INFO, StringTable.VersionInfoReadText());
			if (this.SubCmd == SubCommand.SyncErrorChannel)
			{
				MsgStruct_Error error = this.ReadError();
				throw new MyAppException(error.ErrorCode, error.ErrorMsg);
			}
			return (Msg_VersionInfo)this.Deserialize(StringTable.VersionInfoKey());
		}

		public void WriteBackupStats(Msg_BackupStats pObj)
		{
			this.Serialize(StringTable.BackupStatsKey(), pObj);
		}

		private unsafe byte[] ReadBody(int packet_offset)
		{
			int length = *(int*)((byte*)this.RawMessage + 4) - packet_offset + 8;
			if (packet_offset < 0 || length < 0 || length > 4128 - packet_offset)
			{
				throw new InvalidOperationException(StringTable.ReadBoundsText());
			}
			byte[] buffer = new byte[length];
			Debug.Assert(length + packet_offset <= 4032, StringTable.ReadBoundsText());
			Debug.Assert(packet_offset >= 32, StringTable.ReadBoundsText());
			for (int i = 0; i < length; i++)
			{
				buffer[i] = *(byte*)((byte*)this.RawMessage + i + packet_offset);
			}
			return buffer;
		}

		private unsafe void WriteBody(byte[] buffer, int bufLen, int packetOffset)
		{
			Debug.Assert(buffer.Length >= bufLen, StringTable.WriteBoundsText());
			int end = packetOffset + bufLen;
			Debug.Assert(end <= 4096, StringTable.WriteBoundsText());
			Debug.Assert(packetOffset >= 32, StringTable.WriteBoundsText());
			if (bufLen < 0 || bufLen > buffer.Length || packetOffset < 0 || bufLen > 4128 - packetOffset)
			{
				throw new InvalidOperationException(StringTable.WriteBoundsText());
			}
			for (int i = 0; i < bufLen; i++)
			{
				*(byte*)((byte*)this.RawMessage + i + packetOffset) = buffer[i];
			}
			*(int*)((byte*)this.RawMessage + 4) = end - 8;
		}

		public static unsafe void SetReplyFlag(MessageUnion* s)
		{
			*(short*)s = (short)(*(ushort*)s | 16384);
		}

		public static void CopyCredentials(Msg_UserCredentials pSource, Msg_UserCredentials pDest)
		{
			pDest.pUserName = pSource.pUserName;
			pDest.pPwdHash = pSource.pPwdHash;
			pDest.pMachineName = pSource.pMachineName;
			pDest.pMachineGUID = pSource.pMachineGUID;
			pDest.AuthResults = pSource.AuthResults;
			pDest.AuthResultsMsg = pSource.AuthResultsMsg;
		}

		public unsafe SubCommand SubCmd
		{
			get
			{
				return (SubCommand)(*(ushort*)((byte*)this.RawMessage + 2));
			}
		}

		public void ReleaseState()
		{
			GC.SuppressFinalize(this);
		}
	}
}

#if DUPLICATE_TYPES // duplicates of the 001_App copies, which are built (README)
[Serializable]
public class QColor
{
	public QColor(int r, int g, int b)
	{
		this.BaseColor = default(Color);
		if (r < 0)
		{
			r = 0;
		}
		if (g < 0)
		{
			g = 0;
		}
		if (b < 0)
		{
			b = 0;
		}
		Color color = Color.FromArgb(r, g, b);
		this.BaseColor = color;
	}

	public QColor(QColor pOther)
	{
		this.BaseColor = default(Color);
		this.BaseColor = pOther.BaseColor;
	}

	public QColor(Color c)
	{
		this.BaseColor = default(Color);
		this.BaseColor = c;
	}

	public QColor()
	{
		this.BaseColor = default(Color);
		Color color = Color.White;
		this.BaseColor = color;
	}

	[XmlIgnore]
	public Color Color
	{
		get
		{
			Color color = this.BaseColor;
			return color;
		}
	}

	public string ColorCode
	{
		get
		{
			Color color = this.BaseColor;
			return string.Format("{0}{4}{1}{4}{2}{4}{3}", color.A, color.R, color.G, color.B, QColor.ColorSeparator);
		}
		set
		{
			string[] parts = value.Split(new char[]
			{
				QColor.ColorSeparator
			});
			int alpha = 255;
			int red = 255;
			int green = 255;
			int blue = 255;
			if (parts.Length == 4)
			{
				alpha = Convert.ToInt16(parts[0]);
				red = Convert.ToInt16(parts[1]);
				green = Convert.ToInt16(parts[2]);
				blue = Convert.ToInt16(parts[3]);
			}
			Color color = Color.FromArgb(alpha, red, green, blue);
			this.BaseColor = color;
		}
	}

	protected Color BaseColor;

	protected const char ColorSeparator = ':';
}

[Serializable]
public class CUISettings
{
	public CUISettings()
	{
		this.WindowSnapDistance = 15;
		Color systemColors = SystemColors.Window;
		this.WindowBackgroundColor = new QColor(systemColors);
		Color systemColors2 = SystemColors.Menu;
		this.MenuBackgroundColor = new QColor(systemColors2);
		this.RightPanelColor = new QColor(this.WindowBackgroundColor);
		this.ProfileColor = new QColor(this.WindowBackgroundColor);
		Color color = this.ProfileColor.Color;
		this.ProfileAltColor = new QColor(color.R - 10, color.G - 10, color.B - 10);
		Color systemColors3 = SystemColors.Highlight;
		this.ProfileSelColor = new QColor(systemColors3);
		Color systemColors4 = SystemColors.MenuText;
		this.ProfileTextColor = new QColor(systemColors4);
		Color systemColors5 = SystemColors.HighlightText;
		this.ProfileSelTextColor = new QColor(systemColors5);
		Color systemColors6 = SystemColors.ActiveCaption;
		this.MenuPanelColor = new QColor(systemColors6);
		Color systemColors7 = SystemColors.ActiveCaptionText;
		this.MenuLinkColor = new QColor(systemColors7);
	}

	public bool Equals(CUISettings pOther)
	{
		bool result = true;
		return result;
	}

	public int WindowSnapDistance;

	public QColor WindowBackgroundColor;

	public QColor MenuBackgroundColor;

	public QColor ProfileColor;

	public QColor ProfileAltColor;

	public QColor ProfileSelColor;

	public QColor ProfileTextColor;

	public QColor ProfileSelTextColor;

	public QColor MenuPanelColor;

	public QColor MenuLinkColor;

	public QColor RightPanelColor;
}
#endif
