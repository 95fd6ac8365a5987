namespace AppSupport
{
	using System;
	using App.Messaging;

	/// <summary>
	/// Header set-up and body coding of MessageBuffer. The header layout is Message2's
	/// (App.Messaging.MsgHeaderType); bodies are XML under the root element named by the key,
	/// as Message2 codes them.
	/// </summary>
	internal partial class MessageBuffer
	{
		private static int s_Sequence = 1;

		/// <summary>
		/// Clears the header for a new command: empty body, no session, the protocol version and
		/// the next sequence number.
		/// </summary>
		public unsafe void InitCmd()
		{
			byte* hdr = (byte*)this.RawMessage;
			for (int i = 0; i < 32; i++)
			{
				hdr[i] = 0;
			}
			*(int*)(hdr + 4) = 24;
			*(int*)(hdr + 12) = -1;
			*(ushort*)(hdr + 18) = (ushort)ProtocolVersion;
			*(int*)(hdr + 20) = System.Threading.Interlocked.Increment(ref s_Sequence);
			*(uint*)(hdr + 28) = 0xF000F000;
		}

		protected void Serialize(string id, object pObj)
		{
			byte[] body = Message2.ToXmlBytes(id, pObj);
			this.WriteBody(body, body.Length);
		}

		// The body types of the keys; a body under any other name is read as the class so named.
		private static readonly System.Collections.Hashtable s_BodyTypes = new System.Collections.Hashtable
		{
			{ StringTable.FileStatusKey(), typeof(Msg_FileStatus) },
			{ StringTable.DecodeText1002Len40(), typeof(MsgStruct_FileStatus) },
			{ StringTable.ArchiveStatusKey(), typeof(Msg_ArchiveStatus) },
			{ StringTable.LegacyArchiveStatusKey(), typeof(MsgStruct_ArchiveStatus) },
			{ StringTable.ErrorKey(), typeof(MsgStruct_Error) },
			{ StringTable.HeartbeatKey(), typeof(Msg_Heartbeat) },
			{ StringTable.HostedUserKey(), typeof(Msg_HostedUser) },
			{ StringTable.LicenseRequestKey(), typeof(Msg_LicenseRequest) },
			{ StringTable.HostInfoKey(), typeof(Msg_HostInfo) },
			{ StringTable.RemoteHostKey(), typeof(Msg_RemoteHost) },
			{ StringTable.UserCredentialsKey(), typeof(Msg_UserCredentials) },
			{ StringTable.LicenseInfoKey(), typeof(Msg_LicenseInfo) },
			{ StringTable.MachineInfoKey(), typeof(Msg_MachineInfo) },
			{ StringTable.JobStatusKey(), typeof(Msg_JobStatus) },
			{ StringTable.VersionInfoKey(), typeof(Msg_VersionInfo) },
			{ StringTable.BackupStatsKey(), typeof(Msg_BackupStats) }
		};

		protected object Deserialize(string id)
		{
			byte[] body = this.ReadBody();
			Type type = (Type)s_BodyTypes[id];
			if (type == null)
				return Message2.FromXmlBytes(id, body, 0, body.Length);
			return Message2.FromXmlBytes(type, id, body, 0, body.Length);
		}
	}
}
