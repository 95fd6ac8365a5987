/*
 * Supplies the string keys and message texts of the messaging code, each as a static method that
 * returns a constant string. The *Key methods fill MessageBuffer's table of body types, which maps
 * each key to the class its XML body is read into. DirectoryServer passes the same methods when it
 * reads requests and writes replies, so client and server agree on a key only while both take it
 * from here. The key strings must stay pairwise different, because that table is built with
 * Hashtable.Add, which throws on a duplicate and fails MessageBuffer's static set-up.
 */
namespace AppSupport
{
	/// <summary>
	/// The table of the strings that the code hides. The encoded table is not part of this
	/// source, and nothing here decodes it: each method returns its own name as a placeholder,
	/// which keeps the keys that the message codec uses apart.
	/// </summary>
	internal static class StringTable
	{
		/// <summary>
		/// Maps to Msg_ArchiveStatus, while LegacyArchiveStatusKey maps to MsgStruct_ArchiveStatus;
		/// giving both the same string would make the second Add throw.
		/// </summary>
		public static string ArchiveStatusKey() { return "ArchiveStatusKey"; }
		/// <summary>
		/// DirectoryServer reads a BackupStats request with this key and casts the result to
		/// Msg_BackupStats, which holds only because MessageBuffer maps this key to that type.
		/// </summary>
		public static string BackupStatsKey() { return "BackupStatsKey"; }
		public static string BlobTooLargeText() { return "BlobTooLargeText"; }
		public static string CredentialsTooLargeText() { return "CredentialsTooLargeText"; }
		public static string DecodeText0Len14() { return "DecodeText0Len14"; }
		public static string DecodeText0Len76() { return "DecodeText0Len76"; }
		public static string DecodeText384Len88() { return "DecodeText384Len88"; }
		public static string DecodeText472Len72() { return "DecodeText472Len72"; }
		public static string DecodeText544Len36() { return "DecodeText544Len36"; }
		/// <summary>
		/// MessageBuffer maps this key to MsgStruct_FileStatus, beside FileStatusKey for
		/// Msg_FileStatus, so its string must differ from every other key in that table.
		/// </summary>
		public static string DecodeText1002Len40() { return "DecodeText1002Len40"; }
		public static string DecodeText1172Len14() { return "DecodeText1172Len14"; }
		public static string DecodeText1450Len32() { return "DecodeText1450Len32"; }
		public static string DecodeText1450Len38() { return "DecodeText1450Len38"; }
		public static string DecodeText1624Len42() { return "DecodeText1624Len42"; }
		public static string DecodeText1666Len42() { return "DecodeText1666Len42"; }
		public static string DecodeText1760Len80() { return "DecodeText1760Len80"; }
		public static string DecodeText2612Len52() { return "DecodeText2612Len52"; }
		public static string DecodeText2914Len50() { return "DecodeText2914Len50"; }
		public static string DecodeText2914Len92() { return "DecodeText2914Len92"; }
		public static string DecodeText3066Len28() { return "DecodeText3066Len28"; }
		public static string DecodeText3478Len18() { return "DecodeText3478Len18"; }
		public static string DecodeText4548Len78() { return "DecodeText4548Len78"; }
		public static string DecodeText4910Len112() { return "DecodeText4910Len112"; }
		public static string DecodeText5022Len76() { return "DecodeText5022Len76"; }
		public static string DecodeText5098Len22() { return "DecodeText5098Len22"; }
		public static string DecodeText5120Len16() { return "DecodeText5120Len16"; }
		public static string DecodeText5578Len20() { return "DecodeText5578Len20"; }
		public static string DecodeText5764Len56() { return "DecodeText5764Len56"; }
		public static string DecodeText5820Len156() { return "DecodeText5820Len156"; }
		public static string DecodeText5976Len70() { return "DecodeText5976Len70"; }
		public static string DecodeText6498Len6() { return "DecodeText6498Len6"; }
		public static string DecodeText6776Len24() { return "DecodeText6776Len24"; }
		public static string DecodeText6800Len26() { return "DecodeText6800Len26"; }
		public static string DecodeText6854Len14() { return "DecodeText6854Len14"; }
		public static string DecodeText6890Len24() { return "DecodeText6890Len24"; }
		public static string DecodeText7150Len48() { return "DecodeText7150Len48"; }
		public static string DecodeText7286Len12() { return "DecodeText7286Len12"; }
		public static string DecodeText7644Len28() { return "DecodeText7644Len28"; }
		public static string DecodeText7774Len52() { return "DecodeText7774Len52"; }
		public static string DecodeText8208Len28() { return "DecodeText8208Len28"; }
		public static string DecodeText9074Len42() { return "DecodeText9074Len42"; }
		public static string DecodeText9676Len132() { return "DecodeText9676Len132"; }
		public static string DecodeText9942Len14() { return "DecodeText9942Len14"; }
		public static string DecodeText10138Len22() { return "DecodeText10138Len22"; }
		public static string DecodeText10276Len42() { return "DecodeText10276Len42"; }
		public static string DecodeText10318Len28() { return "DecodeText10318Len28"; }
		public static string DecodeText10346Len8() { return "DecodeText10346Len8"; }
		public static string DecodeText11228Len108() { return "DecodeText11228Len108"; }
		public static string DecodeText11574Len68() { return "DecodeText11574Len68"; }
		public static string DecodeText11776Len28() { return "DecodeText11776Len28"; }
		public static string DecodeText12786Len56() { return "DecodeText12786Len56"; }
		public static string DecodeText12912Len50() { return "DecodeText12912Len50"; }
		public static string DecodeText13336Len26() { return "DecodeText13336Len26"; }
		public static string DecodeText13362Len44() { return "DecodeText13362Len44"; }
		public static string DecodeText13740Len40() { return "DecodeText13740Len40"; }
		public static string DecodeText14204Len34() { return "DecodeText14204Len34"; }
		public static string DecodeText14256Len120() { return "DecodeText14256Len120"; }
		public static string DecodeText14784Len138() { return "DecodeText14784Len138"; }
		public static string DecodeText15210Len28() { return "DecodeText15210Len28"; }
		public static string DecodeText15484Len76() { return "DecodeText15484Len76"; }
		public static string DecodeText15704Len2() { return "DecodeText15704Len2"; }
		public static string DecodeVersionFolderFormat() { return "DecodeVersionFolderFormat"; }
		/// <summary>
		/// Maps to MsgStruct_Error; a body under a name missing from the table is read as the class
		/// of that name instead.
		/// </summary>
		public static string ErrorKey() { return "ErrorKey"; }
		public static string ErrorTooLongText() { return "ErrorTooLongText"; }
		/// <summary>
		/// Maps to Msg_FileStatus, the other file status body type.
		/// </summary>
		public static string FileStatusKey() { return "FileStatusKey"; }
		/// <summary>
		/// Serve writes the Msg_Heartbeat reply under this key; the request itself is read by
		/// ReadHeartbeat, not through the key table.
		/// </summary>
		public static string HeartbeatKey() { return "HeartbeatKey"; }
		public static string HeartbeatReadText() { return "HeartbeatReadText"; }
		public static string HeartbeatWriteText() { return "HeartbeatWriteText"; }
		/// <summary>
		/// The HostInfo reply carries a Msg_HostInfo under this key, and MessageBuffer maps the key
		/// back to that type on read.
		/// </summary>
		public static string HostInfoKey() { return "HostInfoKey"; }
		public static string HostInfoReadText() { return "HostInfoReadText"; }
		/// <summary>
		/// ReplyList writes each hosted user as its own Rs_Burst message under this key, followed
		/// by an empty BurstComplete.
		/// </summary>
		public static string HostedUserKey() { return "HostedUserKey"; }
		public static string HostedUserReadText() { return "HostedUserReadText"; }
		public static string HostedUserWriteText() { return "HostedUserWriteText"; }
		public static string InvalidCredentialsText() { return "InvalidCredentialsText"; }
		public static string InvalidErrorCommandText() { return "InvalidErrorCommandText"; }
		/// <summary>
		/// ServerMessage.Read returns object and Serve casts it to Msg_JobStatus; with a different
		/// mapping the cast throws, Serve's catch logs it and answers error 3613.
		/// </summary>
		public static string JobStatusKey() { return "JobStatusKey"; }
		public static string KeyTooLargeText() { return "KeyTooLargeText"; }
		public static string LegacyArchiveStatusKey() { return "LegacyArchiveStatusKey"; }
		/// <summary>
		/// Read and cast to Msg_LicenseInfo by Serve, then stored on the machine record; the reply
		/// has no body.
		/// </summary>
		public static string LicenseInfoKey() { return "LicenseInfoKey"; }
		public static string LicenseInfoWriteText() { return "LicenseInfoWriteText"; }
		/// <summary>
		/// Maps to Msg_LicenseRequest; the server refuses every licence request whatever the body
		/// holds.
		/// </summary>
		public static string LicenseRequestKey() { return "LicenseRequestKey"; }
		public static string LicenseRequestReadText() { return "LicenseRequestReadText"; }
		public static string LicenseRequestWriteText() { return "LicenseRequestWriteText"; }
		/// <summary>
		/// Serve casts the body read under this key to Msg_MachineInfo, and its address and port
		/// later appear in HostInfo, RemoteHosts and HostTest replies.
		/// </summary>
		public static string MachineInfoKey() { return "MachineInfoKey"; }
		public static string MachineInfoWriteText() { return "MachineInfoWriteText"; }
		public static string ReadBoundsText() { return "ReadBoundsText"; }
		/// <summary>
		/// ReplyList sends each Msg_RemoteHost under this key as one Rs_Burst message; an empty
		/// list gives only the BurstComplete.
		/// </summary>
		public static string RemoteHostKey() { return "RemoteHostKey"; }
		public static string RemoteHostReadText() { return "RemoteHostReadText"; }
		/// <summary>
		/// Both the HostCredentials and the HostTest replies carry a Msg_UserCredentials under this
		/// key.
		/// </summary>
		public static string UserCredentialsKey() { return "UserCredentialsKey"; }
		public static string UserCredentialsReadText() { return "UserCredentialsReadText"; }
		public static string UserCredentialsWriteText() { return "UserCredentialsWriteText"; }
		/// <summary>
		/// The VersionInfo reply uses this key only when version.txt yields a version; otherwise
		/// the server answers error 3614 with no body under any key.
		/// </summary>
		public static string VersionInfoKey() { return "VersionInfoKey"; }
		public static string VersionInfoReadText() { return "VersionInfoReadText"; }
		public static string VersionInfoWriteText() { return "VersionInfoWriteText"; }
		public static string VersionText() { return "VersionText"; }
		public static string VersionTooLargeText() { return "VersionTooLargeText"; }
		public static string WriteBoundsText() { return "WriteBoundsText"; }
		public static string WriteErrorText() { return "WriteErrorText"; }
	}
}
