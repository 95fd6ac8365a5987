using System;
using System.Collections;

namespace App.Messaging
{
    #region Misc definitions
    internal class SharedDefaults
    {
        public static string                DefaultLabel = String.Empty;
        public static long				    DefaultOffset = 0;
    }

    internal class IntervalComparer:IComparer
    {
        /// <summary>
        /// Orders BwInterval items by StartTimeSec, earliest first: a negative result puts pObject1
        /// before pObject2. A null argument or one of another type makes the cast or member access
        /// throw.
        /// </summary>
        public virtual int Compare(object pObject1, object pObject2)
        {
            return (((BwInterval)pObject1).StartTimeSec - ((BwInterval)pObject2).StartTimeSec);
        }
    }


    /// <summary>
    /// The low 4 bits of the licence key's edition byte (License.EditionCode). The seven
    /// editions Edition2 supports are 1–4 and 6–8, in the order its switches test them; a keyless
    /// licence has edition 1. Several names share a value (Personal, Trial, EC_Base, Basic and
    /// Standard are 1), so ToString or a switch cannot tell them apart. Values such as 5 or 9–14
    /// have no name.
    /// </summary>
    internal enum Edition : int
    {
        Highest = 15,
        EnterpriseHost = 8,
        Enterprise = EnterpriseHost,        // HostManager: hosted-user limit
        Administrative = EnterpriseHost,    // License.MaxHostedUserCount allows the licence count
        OnlinePlus = 7,
        Online = 6,
        ProfessionalServer = 4,
        ProfessionalPlus = 3,
        Professional = 2,
        EC_Pro = Professional,              // the "Pro Trial" edition
        Personal = 1,
        Trial = 1,                          // the unregistered default edition
        EC_Base = Personal,                 // what a trial reverts to
        Basic = Personal,
        Standard = Personal,
        None = 0
    }


    /// <summary>
    /// The top 4 bits of LicenseDuration. Standard checks the version range and licence count;
    /// Fixed is a term licence (year in nLicenses, day in LicenseDuration). A keyless licence has
    /// method 0, so it never expires.
    /// </summary>
    internal enum LicenseMethodKind : int
    {
        Maximum = 15,
        Fixed = 1,
        Standard = 0
    }

    internal enum OnlineState : int
    {
        Off = 0,
        Online = 1
    }

    internal enum UserOperation : int
    {
        ThirdChoice = 3,
        DSAdd = 1,
        Operation_NotActive = 0,
        SecondChoice = 2
    }

    internal enum AuthStatus : int
    {
        Level3 = 3,
        HMA_AccessAuthorized = 2,
        Authorized = HMA_AccessAuthorized,
        HMA_AccessRequested = 1,
        Level0 = 0
    }

    /// <summary>
    /// The command byte of a message header. Valid commands lie in (EndInternal, Max) outside
    /// ResponseLow..ResponseHigh, which brackets the directory-service codes 200–228; from
    /// ApldMsgStart on, bodies are tuned (Msg_*) messages. The Alt members duplicate 214 and 72,
    /// and ClientCreateSession shares 80 with ApldMsgStart: parsing either name gives the same
    /// value, and ToString returns only one of them.
    /// Client and host name one message differently; each pair shares a value:
    ///   client (ClientCommands)       host (BackupMessageHandler)
    ///   BKM_SaveSessionInit      82 = BeginBackupSession
    ///   BKM_FileSaveStart        83 = SaveFileRequest (host also: SaveFileResume 84,
    ///                                 SaveFileBlockMode 85)
    ///   BKM_FileSaveStartAck     86 = BeginSaveFileAck
    ///   BKM_FileSaveStartNak     87 = SaveFileCancel
    ///   BKM_FileSaveBurst        88 = SaveFileChunk
    ///   BKM_FileSaveHitReq       89 = BlockRequest
    ///   BKM_FileSaveHit          90 = SaveBlock
    ///   BKM_FileSaveComplete     91 = SaveSendComplete (host also: SaveSendFinal 92)
    ///   BKM_FileSaveCompleteAck  93 = SaveFileDone
    ///   BKM_Save_Release         94 = EndBackupSession
    ///   BKM_SaveSessionShutdown  95 = SaveSessionComplete
    ///   BKM_ArchDelFile         132 = DeleteFile
    /// BKM_SaveOpen and BKM_ViewOpen both go to the host's archive-status handler, which answers
    /// with the request's own code. The Client_Authenticate..Client_Auth_Share2 members are
    /// sub-command values (SubCommand): HostCmdAuthenticate switches on (CommandCode)SubCmd.
    /// </summary>
    internal enum CommandCode : int
    {
        Client_Auth_Share2 = (int)SubCommand.ClientSecureRegForCreate,
        Client_Authenticate2 = (int)SubCommand.ClientSecureRegInit,
        Client_Auth_Share = (int)SubCommand.ClientRegForCreate,
        Client_Auth_ChallengeResponse = (int)SubCommand.ClientLogin,
        Client_Authenticate = (int)SubCommand.ClientRegInitialize,
        Max = 243,
        ErrorCode242 = 242,
        ErrorCode241 = 241,
        ErrorCode240 = 240,
        ResponseHigh = 229,
        ErrorCode228 = 228,
        ErrorCode227 = 227,
        ErrorCode226 = 226,
        ErrorCode225 = 225,
        ErrorCode224 = 224,
        ErrorCode223 = 223,
        ErrorCode222 = 222,
        ErrorCode221 = 221,
        ErrorCode220 = 220,
        ErrorCode219 = 219,
        ErrorCode218 = 218,
        ErrorCode217 = 217,
        ErrorCode216 = 216,
        ErrorCode215 = 215,
        ErrorCode214 = 214,
        ErrorCode214Alt = 214,
        ErrorCode212 = 212,
        ErrorCode211 = 211,
        ErrorCode210 = 210,
        ErrorCode209 = 209,
        ErrorCode208 = 208,
        ErrorCode207 = 207,
        ErrorCode206 = 206,
        ErrorCode205 = 205,
        ErrorCode204 = 204,
        VersionInfo = 203,
        AccountInfo = 202,
        LICENSE = 201,
        HEARTBEAT = 200,
        ResponseLow = 199,
        BKM_ArchDelFile = 132,
        DeleteFile = BKM_ArchDelFile,
        BKM_GetFileData = 131,
        BKM_GetFile = 130,
        BKM_ViewArchive = 129,
        BKM_ViewOpen = 128,
        BKM_GetFileStatus = 97,             // client GetHostFileStatus -> host HostCmdGetFileStatus2
        Client_Heartbeat3 = 96,
        BKM_SaveSessionShutdown = 95,
        SaveSessionComplete = BKM_SaveSessionShutdown,
        BKM_Save_Release = 94,
        EndBackupSession = BKM_Save_Release,
        BKM_FileSaveCompleteAck = 93,
        SaveFileDone = BKM_FileSaveCompleteAck,
        SaveSendFinal = 92,
        BKM_FileSaveComplete = 91,
        SaveSendComplete = BKM_FileSaveComplete,
        BKM_FileSaveHit = 90,
        SaveBlock = BKM_FileSaveHit,
        BKM_FileSaveHitReq = 89,
        BlockRequest = BKM_FileSaveHitReq,
        BKM_FileSaveBurst = 88,
        SaveFileChunk = BKM_FileSaveBurst,
        BKM_FileSaveStartNak = 87,
        SaveFileCancel = BKM_FileSaveStartNak,
        BKM_FileSaveStartAck = 86,
        BeginSaveFileAck = BKM_FileSaveStartAck,
        SaveFileBlockMode = 85,
        SaveFileResume = 84,
        BKM_FileSaveStart = 83,
        SaveFileRequest = BKM_FileSaveStart,
        BKM_SaveSessionInit = 82,
        BeginBackupSession = BKM_SaveSessionInit,
        BKM_SaveOpen = 81,
        ClientCreateSession = 80,
        ApldMsgStart = 80,
        ErrorCode77 = 77,
        ErrorCode76 = 76,
        ErrorCode75 = 75,
        ErrorCode74 = 74,
        ErrorCode73 = 73,
        ErrorCode72 = 72,
        ErrorCode72Alt = 72,
        ErrorCode69 = 69,
        ErrorCode68 = 68,
        ErrorCode67 = 67,
        ErrorCode66 = 66,
        ErrorCode65 = 65,
        ErrorCode64 = 64,
        ErrorCode34 = 34,
        PC_CANCEL_OP = 33,
        AS_END_SESSION = 32,
        Client_Heartbeat = 16,
        EndInternal = 15,
        ErrorCode0 = 0
    }


    /// <summary>
    /// The message sub-command (header bytes 2–3, Message2.SubCmd); AppSupport's MessageBuffer
    /// has the same values in StatusCodes and uses this enum. 20 ends a partial burst (the receiver asks
    /// for more), 22 ends the last one, 21 marks the burst data between. 256–261 are the login
    /// exchange (request, reply, client login, server session, ack request, ack reply) and
    /// 272–277 their encrypted twins. Rs_Burst and BKM_GetFileSend are the host and client names
    /// of one value, as are CmdErrMsg and SyncErrorChannel.
    /// </summary>
    internal enum SubCommand : int
    {
        ClientSecureResumeForValidate = 277,
        ClientSecureRegForCreate = 276,
        FlagValue275 = 275,
        FlagValue274 = 274,
        ClientSecureResume = 273,
        ClientSecureRegInit = 272,
        ClientResumeForValidate = 261,
        ClientRegForCreate = 260,
        ServerCreateSession = 259,
        ClientLogin = 258,
        ClientResumeBasic = 257,
        ClientRegInitialize = 256,
        FlagValue104 = 104,
        FileBurstComplete = 103,
        FileBurstPartial = 102,
        DirBurstComplete = 101,
        DirBurstPartial = 100,
        BurstComplete = 22,
        Rs_Burst = 21,
        BKM_GetFileSend = Rs_Burst,
        BurstPartial = 20,
        TransferComplete = 2,
        CmdErrMsg = 1,
        SyncErrorChannel = CmdErrMsg,
        FlagNone = 0
    }


    internal enum ProgressStage : int
    {
        Complete = 4,
        Finalize = 3,
        Transfer = 2,
        Prepare = 1,
        Idle = 0
    }



    internal class FileEntry
    {
        /// <summary>
        /// New entries start as Found rather than Undefined.
        /// </summary>
        public FileStatusValues     Status = FileStatusValues.Found;
        public string               FileName;
        public ulong                FileSize;
        public uint                 FileAttributes;
        /// <summary>
        /// The entry's modification time, in UTC.
        /// </summary>
        public QDateTime            Timestamp;
        /// <summary>
        /// 255 when the entry is not encrypted.
        /// </summary>
        public int                  EncryptionMethod;
        public ZipArchiver.ZipCompression CompressionLevel;
    }


    /// <summary>
    /// MessageQueue.PutMsg2 encrypts only in the TransferToMobile role. The host sets its MsgOut
    /// to Receiver once authentication has passed, so the two names share a value.
    /// </summary>
    internal enum QueueRole : int
    {
        TransferToMobile = 1,
        Receiver = TransferToMobile,
        Disabled = 0
    }


    /// <summary>
    /// Session state of a Connection. The host walks Sec_Wait, Ser_Begin_Auth, Ser_Continue_Auth,
    /// Ser_GotFinal_Auth to Svc_Serving; a client session is Active, and JS_BR_Running while a
    /// backup or restore runs.
    /// </summary>
    internal enum Job : int
    {
        None = 0,
        Sec_Wait = 1,
        Ser_Begin_Auth = 2,
        Ser_Continue_Auth = 3,
        Ser_GotFinal_Auth = 4,
        Svc_Serving = 5,
        Active = 6,
        JS_BR_Running = 7
    }


    /// <summary>
    /// Argument of BackupManager.SetCurrentState; only Off is used so far.
    /// </summary>
    internal enum ChangeState : int
    {
        Off = 0
    }


    internal partial class CreateCmdTicket
    {
        /// <summary>
        /// Phase of a command ticket; HostMessageService starts in Finished.
        /// </summary>
        internal enum CallState : int
        {
            Finished = 0
        }
    }


    internal enum SortOrder : int
    {
        Rank6 = 6,
        Rank5 = 5,
        Rank4 = 4,
        Rank3 = 3,
        Rank2 = 2,
        Rank1 = 1,
        Rank0 = 0
    }
    #endregion
}
