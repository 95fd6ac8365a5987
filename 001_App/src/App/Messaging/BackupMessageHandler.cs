/*
 * Serves the host side of a backup connection. It answers heartbeat, archive-status, file-status
 * and purge requests, and receives files into an archive folder. Files go either into a zip
 * archive or into a tree of versioned files. HostCmdSaveFile2 routes each save command to a step
 * handler, and SaveStep records how far the current file has got: 1 before the acknowledgement, 2
 * once data has arrived, 3 after the send is complete, and 0 when idle. When ZipTempFileEnabled is
 * set, zip saves also run the BackupSessionState machine: the master zip is copied to a temporary
 * zip, files are added there, and the temporary zip is later copied back over the master. The
 * handlers share per-file state in ActiveSave, CurrentFileStatus and CurrentArchiveType, and each
 * one sends back either a reply or an error built from MyAppException.
 */
namespace App.Messaging
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;

    internal partial class BackupMessageHandler : HostMessageService
    {
        /// <summary>
        /// Prefixes for error messages. Save-path failures use the backup prefix; the command check
        /// and the purge failures in HostCmdDeleteFile2 use the archive prefix.
        /// </summary>
        protected static string BackupErrorPrefix = "Backup Error";
        protected static string ArchiveErrorPrefix = "Archive Error";

        /// <summary>
        /// Path of the temporary copy of the master zip used while ZipTempFileEnabled is set. It is
        /// empty while no copy exists, and ResetBackupSession deletes the file and empties the
        /// field again.
        /// </summary>
        protected string TempMasterPath = string.Empty;
        /// <summary>
        /// Current state of the temporary-zip session. StartAddFileToArchive, WaitForSaveComplete
        /// and MasterZipUpdate2 move it forward, and ResetBackupSession puts it back to
        /// BUS_Startup.
        /// </summary>
        protected BackupSessionState SessionState2 = BackupSessionState.BUS_Startup;
            
        /// <summary>
        /// Progress of the current file save. BeginSaveFileAck2 requires 1. The chunk, block and
        /// send-complete handlers accept 1 or 2, and the chunk and block handlers set it to 2.
        /// SaveSendComplete2 sets 3, which CompleteSaveFile requires before setting 0.
        /// SaveFileCleanup2 also resets it to 0.
        /// </summary>
        protected int SaveStep;
        /// <summary>
        /// Set back to zero by SaveFileCleanup2 at the end of every save.
        /// </summary>
        protected long ChunkOffset;
        /// <summary>
        /// Status of the file being saved. Its name, archive name, versioning settings, timestamp,
        /// attributes and CRC decide where the file is placed and what the error messages say.
        /// </summary>
        protected Msg_FileStatus CurrentFileStatus;
        /// <summary>
        /// True until the first payload of a file is handled. Outside transform mode, the first
        /// chunk leaves HostFile.DfltHdrSize bytes out of the running CRC, and SaveBlock2 refuses
        /// to copy blocks while the flag is still set.
        /// </summary>
        protected bool IsFirstChunk;
        protected SaveFileState SaveState = SaveFileState.Idle;
        /// <summary>
        /// Credentials returned by AuthenticateUser. The field is null before authentication or
        /// when the host lookup finds nothing, and then ConnectionName and ClientUserName fall back
        /// to their defaults.
        /// </summary>
        protected Msg_UserCredentials Credentials2;
        /// <summary>
        /// Shared receive and read buffer. It starts empty, so the first call to GetReadBuffer
        /// allocates it, and after that it only grows.
        /// </summary>
        protected byte[] ReadBuffer = new byte[0];
        /// <summary>
        /// Archive type resolved by GetArchiveType2 on each status and purge request.
        /// HostTransformMode, the zip-versus-versioned branch and the CRC checks all read this
        /// cached value, so it has to be set before the save commands arrive.
        /// </summary>
        protected ArchiveTypes CurrentArchiveType;
        protected string ArchiveFolder;
        /// <summary>
        /// How the client sends data. It is Native when native block mode was negotiated for an
        /// Encrypted archive, and otherwise it equals CurrentArchiveType.
        /// </summary>
        protected ArchiveTypes TransmitMethod;
        /// <summary>
        /// Value taken from the archive-status request's pEK when native block mode is chosen.
        /// </summary>
        protected string NativeArchiveName;

        /// <summary>
        /// Session byte counters. BeginBackupSession sets them to zero and EndBackupSession logs
        /// them.
        /// </summary>
        protected long NativeByteCount;
        protected long TransmitByteCount;
        /// <summary>
        /// Throughput for the whole session. It is reset at BeginBackupSession, and
        /// CompleteSaveFile adds each saved file's uncompressed size in bits.
        /// </summary>
        protected ThroughputTimer SessionStats;
        /// <summary>
        /// Zeroed at BeginBackupSession and reported at EndBackupSession.
        /// </summary>
        protected long FilesTransferred;
        /// <summary>
        /// Per-file throughput, fed the same bit counts as SessionStats when a save completes.
        /// </summary>
        protected ThroughputTimer FileStats;

        /// <summary>
        /// Background worker for copy, move and versioning jobs. LoadFileIoManager creates it on
        /// first use, callers poll IsReady for completion, and AbortAll2 stops it and drops it.
        /// </summary>
        protected FileIoManager FileIo;
        /// <summary>
        /// Background checksum job. BeginSaveFileAck2 waits for IsReady and then reads its Result
        /// as a QCrc.
        /// </summary>
        protected ThreadedHostFile PendingChecksum;
        /// <summary>
        /// Zip archive opened by OpenMasterArchive for the requested archive name. ReleaseZipMaster
        /// stops its thread and drops it.
        /// </summary>
        protected ZipArchiver MasterArchive;
        /// <summary>
        /// Where MasterZipUpdate2 copies the temporary zip. This is normally a file of the same
        /// name in the archive folder, or the master zip itself when that disk lacks room for a
        /// separate copy.
        /// </summary>
        protected string TargetPath;
        /// <summary>
        /// Temporary zip that receives files while the session is capturing. ResetBackupSession
        /// discards it.
        /// </summary>
        protected ZipArchiver TempArchive;
        protected Queue PendingQueue;
        protected DirectoryInfo ArchiveDirectory;
        protected string RestoreFolder;
        protected IComparer NameComparer;
        protected object[] ArchiveEntries;
        protected IEnumerator EntryEnumerator;
        protected uint ReceivedCrc;
        protected Msg_FileStatus LastFileStatus;
        /// <summary>
        /// Holds the blocks of the existing file for block matching. BlockRequestHandler2 reads
        /// signatures from it, SaveBlock2 copies blocks out of it, and ReleaseBlockResources closes
        /// it.
        /// </summary>
        protected TransformBlockManager BlockSource2;
        /// <summary>
        /// Timer restarted at session start, when the temporary zip is first created, and after
        /// every master update. A master update starts only once it reports Done; until then,
        /// finished captures are acknowledged without updating the master.
        /// </summary>
        protected CountdownTimer ProgressTimer;
        /// <summary>
        /// Stream that FillRestoreBurst reads from. SaveFileCleanup2 closes it and sets it to null.
        /// </summary>
        protected FileStream RestoreStream;
        protected int RetryCount;
        /// <summary>
        /// Buffer for one block in SaveBlock2. ReleaseBlockResources drops it.
        /// </summary>
        protected byte[] BlockBuffer;

        /// <summary>
        /// Static, so every handler instance uses the same manager. WaitForSaveComplete deletes
        /// this handler's Token entry after a completed save, and ShutdownSessionManager removes
        /// every entry.
        /// </summary>
        protected static InProcessFileManager SharedSessions = new InProcessFileManager();
        /// <summary>
        /// In-process record of the file being received. It holds the temporary file name, the open
        /// stream, the running CRC and, in transform mode, the HostFile that encrypts the data.
        /// Ownership is tied to this handler's Token.
        /// </summary>
        protected InProcessFile ActiveSave;

        /// <summary>
        /// Clears the shared session manager. Because the manager is static, this affects every
        /// handler, not only this one.
        /// </summary>
        public static void ShutdownSessionManager()
        {
            SharedSessions.RemoveAll2();
            return;
        }

        /// <summary>
        /// Sets ArchiveFolder, always ending with a backslash. A path that has an extension is
        /// treated as a file, so only its directory part is kept. Only the root of the path has to
        /// exist, otherwise error 3241 is thrown; the folder itself, and any missing folders above
        /// it, are then created.
        /// </summary>
        public void SetArchiveFolder2(string archivePath)
        {
            string rootPath;
            string path = archivePath;
            String extension = Path.GetExtension(archivePath);
            // Path.GetExtension returns an empty string for a path ending in a separator, which is
            // why callers pass folders with the separator already added. For "D:\Backups\" the
            // whole path is kept; for "D:\Backups\set.zip" only its directory part is used.
            if (extension.Length > 0)
            {
                path = CPath.GetPath(archivePath);
            }
            this.ArchiveFolder = CPath.SetBackslashSuffix(path);
            DirectoryInfo info = new DirectoryInfo(this.ArchiveFolder);
            rootPath = info.Root.FullName;
            // Only the drive or share root is checked. A missing sub-folder is not an error,
            // because CreateDirectory below builds it.
            if (!FileIoManager.DirectoryExists(rootPath))
            {
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Error, "MsgHandler::SetArchiveFolder(): unable to access {0}.", rootPath);
                throw new MyAppException(3241, string.Format("{0} {1} unavailable.", "Remote Host", "Storage"));
            }
            FileIoManager.CreateDirectory(this.ArchiveFolder);
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "MsgHandler::SetArchiveFolder(): {0}", this.ArchiveFolder);
            return;
        }

        /// <summary>
        /// Replaces the stream of the active save under this handler's Token. ActiveSave must
        /// already be set, or the call fails.
        /// </summary>
        public void AttachStream2(FileStream stream)
        {
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "CMsgHandler::AttachStream(): {0}.", stream.Name);
            this.ActiveSave.ReplaceFile(this.Token, stream);
            return;
        }

        /// <summary>
        /// Local connections get the archive type the client asked for. Remote connections always
        /// get the type configured for the host, whatever they asked for. The result is cached in
        /// CurrentArchiveType, which later save steps read.
        /// </summary>
        protected ArchiveTypes GetArchiveType2(ArchiveTypes requestedType)
        {
            if (this.IsLocalConnection)
            {
                this.CurrentArchiveType = requestedType;
            }
            else
            {
                this.CurrentArchiveType = Settings.CurrentSettings.HostSettings.ArchiveTypeCode;
            }
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::GetArchiveType(): archive type {0}", this.CurrentArchiveType);
            return this.CurrentArchiveType;
        }
        /// <summary>
        /// Halts the base service first and then releases all per-file save resources.
        /// </summary>
        protected override void HaltRequest()
        {
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::HaltRequest(): Entry.");
            base.HaltRequest();
            this.SaveFileCleanup2();
            return;
        }

        /// <summary>
        /// Hosted remote users who authenticate get their archive folder set here. Credentials may
        /// be null, and then no archive folder is set.
        /// </summary>
        protected override Msg_UserCredentials AuthenticateUser(Msg_UserCredentials pUserCredentials)
        {
            this.Credentials2 = HostManager.GetHostCredentials(pUserCredentials);
            // This flag feeds only the debug assertion below. In release builds a failed lookup
            // passes through, and null is returned to the caller.
            int num = 1;
            if (this.Credentials2 == null)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            Debug.Assert(num != 0, "CMsgHandler::AuthenticateUser()");
            // The archive folder is set only for remote connections whose AuthResults is 1. Local
            // connections keep whatever ArchiveFolder they already had.
            if (!this.IsLocalConnection && (this.Credentials2 != null) && (this.Credentials2.AuthResults == 1))
            {
                // The folder is passed with its separator, so a host folder name with a dot (an
                // e-mail user name) is not taken for a file name's extension.
                string hostArchiveFolder = CPath.SetBackslashSuffix(HostManager.GetHostedArchivePath2(this.Credentials2));
                this.SetArchiveFolder2(hostArchiveFolder);
            }
            return this.Credentials2;
        }

        /// <summary>
        /// Replies to a heartbeat by marking the current response and sending it back unchanged.
        /// </summary>
        protected void HostCmdHeartbeat2()
        {
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "[{0}]CMsgHandler::HostCmdHeartbeat(): Rcvd Heartbeat", this.ConnectionName);
            this.ResponseMessage.MarkResponse();
            this.SendMessage(this.ResponseMessage);
            return;
        }

        /// <summary>
        /// Answers an archive-status request and settles the archive type and the transmit method
        /// for the next save. Any failure is sent back as an error response, with the host prefix
        /// added, instead of a status.
        /// </summary>
        protected void HostCmdArchiveStatus2()
        {
            MyAppException exception = null;
            Msg_ArchiveStatus archiveStatus = this.RequestMessage.GetArchiveStatus();
            try
            {
                string msg;
                // This check is made only for remote clients that can receive archive-status
                // errors. If the connection's user name is not a hosted user, the request fails
                // with 3243.
                if (!this.IsLocalConnection && this.RequestMessage.SupportsArchiveStsErr && (HostManager.GetHostedUser(this.ClientUserName) == null))
                {
                    msg = string.Format("User {0} is not an authorized {1}.", this.ClientUserName, "Hosted User");
                    throw new CacheException(3243, msg);
                }
                archiveStatus.ArchiveType = (ushort) this.GetArchiveType2(archiveStatus.TheArchiveType);
                // These are constant replies: no archive is read here to report its size or file
                // count.
                archiveStatus.ArchiveSize = 0L;
                archiveStatus.ArchiveFileCount = 99;
                // Native block transmission is chosen only when all of the following hold: the
                // client supports it, the archive is Encrypted, beta mode and block mode are both
                // enabled, and Block_Method is not 2. This combination is what makes
                // HostTransformMode true for the save.
                if (((this.RequestMessage.SupportsNativeBlockMode && (this.CurrentArchiveType == ArchiveTypes.Encrypted)) && (Settings.CurrentSettings.InternalSettings.Mode_Beta && Settings.CurrentSettings.InternalSettings.BlockModeEnabled)) && (Settings.CurrentSettings.InternalSettings.Block_Method != 2))
                {
                    this.TransmitMethod = ArchiveTypes.Native;
                    this.NativeArchiveName = archiveStatus.pEK;
                }
                else
                {
                    this.TransmitMethod = this.CurrentArchiveType;
                }
                archiveStatus.TheTransmitMethod = this.TransmitMethod;
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "CMsgHandler::HostCmdArchiveStatus(): {0}", archiveStatus.Dump());
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                // Exceptions that are not MyAppException are wrapped as 3239 with their message
                // kept, so every failure gets the same error reply.
                exception = new MyAppException(3239, otherException.Message);
            }
            if (exception == null)
            {
                this.ResponseMessage.SetArchiveStatus(this.RequestMessage.Cmd, archiveStatus);
            }
            else
            {
                // On a remote link the client receives, for example, "(Host Error) User x is not
                // an authorized Hosted User."; a local link gets the message with no prefix.
                string errorMessage = this.HostErrorPrefix + exception.Message;
                exception.Message = errorMessage;
                this.ResponseMessage = this.ResponseMessage.MakeErrorFrom(exception);
            }
            this.SendMessage(this.ResponseMessage);
            return;
        }

        /// <summary>
        /// Purges versions of one file, which only Encrypted and Native archives allow. The
        /// response defaults to ResponseMessage, so a failure while reading the request body still
        /// produces an error reply built on it.
        /// </summary>
        protected void HostCmdDeleteFile2()
        {
            Msg_DeleteFile request;
            MyAppException exception = null;
            Message2 response = this.ResponseMessage;
            try
            {
                FileVersionArchive archive;
                string msg;
                if (this.RequestMessage.Cmd != CommandCode.DeleteFile)
                {
                    Debug.Assert(false, "CMsgHandler::HostCmdDeleteFile(): unknown command.");
                    // A command other than DeleteFile fails with 3451, and its message includes
                    // the numeric command code.
                    throw new CacheException(3451, string.Format("{0}, unknown command {1}", ArchiveErrorPrefix, ((int) this.RequestMessage.Cmd).ToString()));
                }
                try
                {
                    request = (Msg_DeleteFile) this.RequestMessage.GetMessageBody("Msg_DeleteFile");
                    request.ArchiveType = (short) this.GetArchiveType2(request.TheArchiveType);
                    if (!((this.CurrentArchiveType == ArchiveTypes.Encrypted) || (this.CurrentArchiveType == ArchiveTypes.Native)))
                    {
                        msg = string.Format("{0}, purge not support for {1} archives.", ArchiveErrorPrefix, request.TheArchiveType);
                        throw new CacheException(3453, msg);
                    }
                    // Uses 0 as the maximum version count, with drive specifier and
                    // last-write-time both on. ResolveArchive rejects a name whose path leads
                    // outside the archive folder, with error 1003.
                    archive = this.ResolveArchive(request.pFileName, 0, true, true);
                    // The statistics returned by PurgeVersions are copied into the request body,
                    // which is then sent back as the response.
                    request.pStats = archive.PurgeVersions(request.Versions);
                    TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, this.GetTraceLevel(QTraceLevel.Verbose), "[{0}] Purged File:{1} {2}", this.ConnectionName, request.pFileName, request.pStats.Dump());
                    response = this.RequestMessage.CreateResponseWith("Msg_DeleteFile", request);
                }
                catch (MyAppException)
                {
                    throw;
                }
                catch (Exception innerException)
                {
                    // MyAppException passes through unchanged. Any other failure inside the purge
                    // becomes 3450, with the original exception kept as its inner exception.
                    throw new CacheException(3450, ArchiveErrorPrefix, innerException);
                }
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                exception = new CacheException(3452, ArchiveErrorPrefix, otherException);
            }
            if (exception != null)
            {
                exception.Message = this.HostErrorPrefix + exception.Message;
                response = response.MakeErrorFrom(exception);
            }
            this.SendMessage(response);
            return;
        }

        /// <summary>
        /// Returns RestoreStream as it is, which may be null. When it is null, a debug build raises
        /// the assertion first; a release build simply returns null.
        /// </summary>
        public FileStream GetRestoreStream2()
        {
            int num = 0;
            if (this.RestoreStream != null)
            {
                num = 1;
            }
            else
            {
                if (this.RestoreStream == null)
                {
                    num = 0;
                }
                else
                {
                    num = 1;
                }
                Debug.Assert(num != 0, "CMsgHandler::GetRestoreStream()");
            }
            return this.RestoreStream;
        }

        /// <summary>
        /// Fills one message of a restore burst. The TaggedCount state holds how many payloads
        /// remain. The method returns 0 after setting a payload and decrementing the count, 22 when
        /// the stream has no more bytes, and 20 when the count is exhausted. For example, with a
        /// count of 2, a maximum payload of 8192 bytes and a 10000-byte stream: the first call
        /// sends 8192 bytes, the second sends 1808, and the third returns 20.
        /// </summary>
        protected int FillRestoreBurst(Message2 message, object state)
        {
            int num = 0;
            int maxPayloadSize = message.MaxPayloadSize;
            byte[] array = this.GetReadBuffer(maxPayloadSize);
            if (((TaggedCount) state).Count <= 0)
            {
                num = 20;
                // A client that supports message bursts receives BurstComplete; any other client
                // receives TransferComplete.
                if (this.RequestMessage.SupportsMsgBurst)
                {
                    this.ResponseMessage.SubCmd = SubCommand.BurstComplete;
                }
                else
                {
                    this.ResponseMessage.SubCmd = SubCommand.TransferComplete;
                }
            }
            else
            {
                int count = this.RestoreStream.Read(array, 0, maxPayloadSize);
                if (count <= 0)
                {
                    num = 22;
                }
                else
                {
                    message.SetPayload(array, count);
                    ((TaggedCount) state).Count = ((TaggedCount) state).Count - 1;
                }
            }
            return num;
        }

        /// <summary>
        /// Answers a file-status request. Native, Encrypted and Packed archives are filled in place
        /// by PrepareFileStatus. Any other type is accepted only when its numeric code is 2, and is
        /// answered by BuildFileStatus with a new status object. Every other code is rejected with
        /// 3240.
        /// </summary>
        protected void HostCmdGetFileStatus2()
        {
            Msg_FileStatus status;
            MyAppException exception = null;
            Msg_FileStatus status2 = null;
            try
            {
                status = this.RequestMessage.GetFileStatus();
                status2 = status;
                // The resolved archive type is written back into the status, so the branch below
                // tests the type this host chose, not the one the client sent.
                status.ArchiveType = (ushort) this.GetArchiveType2(status.TheArchiveType);
                if (!(((this.CurrentArchiveType == ArchiveTypes.Native) || (this.CurrentArchiveType == ArchiveTypes.Encrypted)) || (this.CurrentArchiveType == ArchiveTypes.Packed)))
                {
                    if (status.ArchiveType == 2)
                    {
                        status2 = this.BuildFileStatus(status);
                    }
                    else
                    {
                        Debug.Assert(false, "CMsgHandler::HostCmdGetFileStatus(): invalid archive type specified.");
                        throw new MyAppException(3240, "CMsgHandler::HostCmdGetFileStatus(): invalid archive type specified.");
                    }
                }
                else
                {
                    // An Encrypted archive requires a client that supports encrypted archives;
                    // otherwise the request fails with 3242 and an update message.
                    if ((this.CurrentArchiveType == ArchiveTypes.Encrypted) && !this.RequestMessage.SupportsEncryptedArchive)
                    {
                        string msg = string.Format("Your version of {0} is not supported by this Host. Please update your application and try again.", Settings.CurrentSettings.AppTitle);
                        throw new MyAppException(3242, msg);
                    }
                    this.PrepareFileStatus(status);
                }
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                exception = new MyAppException(3239, otherException.Message);
            }
            if (exception == null)
            {
                // status2 is the request's own status object, filled in place, for versioned
                // archives, or a new object from BuildFileStatus for a zip.
                this.ResponseMessage = this.RequestMessage.CreateResponseWith("Msg_FileStatus", status2);
            }
            else
            {
                string errorMessage = this.HostErrorPrefix + exception.Message;
                exception.Message = errorMessage;
                this.ResponseMessage = this.ResponseMessage.MakeErrorFrom(exception);
            }
            this.SendMessage(this.ResponseMessage);
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]CMsgHandler::HostCmdGetFileStatus(): {1}.", this.ConnectionName, status2.Dump());
        }
    
        /// <summary>
        /// Clears Action and then fills the status from the versioned archive. Failures that are
        /// not MyAppException become 3209.
        /// </summary>
        protected void PrepareFileStatus(Msg_FileStatus status)
        {
            try
            {
                status.Action = 0;
                this.FillFileStatus(status);
                return;
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3209, "Error obtaining file status", exception);
            }
        }

        /// <summary>
        /// Looks up a file in the master zip for the requested archive name. An entry that is found
        /// is copied into a new status with FileStatus 1; a missing entry gives a status with
        /// FileStatus 2 and nothing else set. The method also builds ResponseMessage itself, but
        /// HostCmdGetFileStatus2 replaces that response with its own.
        /// </summary>
        protected Msg_FileStatus BuildFileStatus(Msg_FileStatus requestStatus)
        {
            Msg_FileStatus status = null;
            try
            {
                FileEntry entry;
                DateTime time;
                DateTime time2;
                string archivePath;
                string fileName;
                Message2 request = this.RequestMessage;
                fileName = requestStatus.pFileName;
                status = new Msg_FileStatus();
                // GetArchivePath adds the zip extension and checks the path stays inside the
                // archive folder before the master archive is opened.
                archivePath = this.GetArchivePath(requestStatus.pArchiveName);
                this.OpenMasterArchive(archivePath);
                entry = this.MasterArchive.FindEntry(fileName);
                if (entry != null)
                {
                    status.pFileName = entry.FileName;
                    status.FileStatus = 1;
                    status.FileSize = entry.FileSize;
                    status.FileAttributes = entry.FileAttributes;
                    time2 = entry.Timestamp.DT;
                    time = time2;
                    status.pFileTimeStamp.DT = time;
                    status.EncryptionMethod = (ushort) entry.EncryptionMethod;
                    status.CompressionLevel = (ushort) entry.CompressionLevel;
                    this.ResponseMessage = request.CreateResponseWith("Msg_FileStatus", status);
                }
                else
                {
                    status.FileStatus = 2;
                    this.ResponseMessage = request.CreateResponseWith("Msg_FileStatus", status);
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3208, exception.Message);
            }
            return status;
        }

        /// <summary>
        /// Fills a status from the current version of a file in a versioned archive and returns
        /// that archive, even when the file is missing. A missing file gets FileStatus 2, size 0,
        /// attributes 0 and DateTime.MinValue. A file that exists gets FileStatus 1 and its size,
        /// attributes, timestamp and version list.
        /// </summary>
        protected FileVersionArchive FillFileStatus(Msg_FileStatus status)
        {
            string errorText;
            FileVersionArchive archive = null;
            string fileName = status.pFileName;
            string fullName = string.Empty;
            try
            {
                // Path errors from resolving the archive that are not MyAppException are reported
                // as 3227.
                archive = this.ResolveArchive(fileName, (int) status.MaxVersions, status.UseDriveSpecifier, status.UseLastWriteTime);
                fullName = archive.GetVersionPath(FileVersionArchive.CurrentVersion);
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3227, "Error generating host file name.", exception);
            }
            bool exists = false;
            errorText = "Error obtaining file status";
            try
            {
                exists = File.Exists(fullName);
            }
            catch (IOException ioException)
            {
                throw new MyAppException(3224, string.Format("{0} for {1}.", errorText, fullName), ioException);
            }
            catch (Exception otherException)
            {
                throw new MyAppException(3225, string.Format("{0} for {1}.", errorText, fullName), otherException);
            }
            if (!exists)
            {
                status.FileStatus = 2;
                status.FileSize = 0L;
                status.FileAttributes = 0;
                status.pFileTimeStamp.DT = DateTime.MinValue;
            }
            else
            {
                // Counts the steps that have succeeded, so a 3226 message shows where reading
                // stopped. State:0 means FileInfo could not be created; State:2 means reading the
                // length failed; State:4 means reading the timestamp failed.
                int num = 0;
                try
                {
                    FileInfo info = new FileInfo(fullName);
                    num++;
                    status.FileStatus = 1;
                    num++;
                    status.FileSize = (ulong) info.Length;
                    num++;
                    status.FileAttributes = (uint) info.Attributes;
                    num++;
                    DateTime time2 = FileIoManager.GetFileTimestamp(info, true);
                    DateTime time = time2;
                    status.pFileTimeStamp.DT = time;
                    num++;
                }
                catch (Exception infoException)
                {
                    throw new MyAppException(3226, string.Format("{0} for {1}. State:{2}", errorText, fullName, num), infoException);
                }
                // For Encrypted archives with the file-type verification flag set, the stored file
                // is opened as a HostFile. If that throws AppErrorException2, FileStatus becomes
                // 2, while the size, attributes and timestamp read above stay in the status.
                if (((this.CurrentArchiveType == ArchiveTypes.Encrypted) && (((Settings.CurrentSettings.HostSettings.ArchiveVerificationSettingCode & CHostSettings.ArchiveVerificationSettingT.AVST_Verify_FileType)) != (CHostSettings.ArchiveVerificationSettingT)0)))
                {
                    try
                    {
                        HostFile verifiedFile = new HostFile(fullName);
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "CMsgHandler::SetFileStatus(): Verification of archive item {0} passed.", fullName);
                    }
                    catch (AppErrorException2)
                    {
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "CMsgHandler::SetFileStatus(): Verification of archive item {0} failed.", fullName);
                        status.FileStatus = 2;
                    }
                }
                // A VersioningMethod above zero passes true to ListVersions; zero passes false.
                if (status.VersioningMethod > 0)
                {
                    status.FileVersionItems = archive.ListVersions(true);
                }
                else
                {
                    status.FileVersionItems = archive.ListVersions(false);
                }
            }
            return archive;
        }

        /// <summary>
        /// Tears down all work for the connection. Any FileIo job is stopped first, including a
        /// background copy into the temporary master path, and only then do the save cleanup and
        /// the session reset run; the reset discards the temporary zip and deletes its file.
        /// </summary>
        protected void AbortAll2()
        {
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::AbortAll(): Entry", this.ConnectionName);
            if (this.FileIo != null)
            {
                this.FileIo.StopThread(false);
                this.FileIo = null;
            }
            this.SaveFileCleanup2();
            this.ResetBackupSession();
            this.EntryEnumerator = null;
            return;
        }

        /// <summary>
        /// Returns true only when the connection's receiver has pending data and the header length
        /// it peeks is a valid message header length.
        /// </summary>
        protected bool IsArchiveAvailable()
        {
            bool flag = false;
            if (((this.OwnerConnection.Receiver.PendingCount() != 0) && Message2.IsValidMsgHdrLen(this.OwnerConnection.Receiver.PeekHeaderLength())))
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// On halt cleanup, the base service calls this; it runs the full AbortAll2 teardown.
        /// </summary>
        protected override void HaltCleanup()
        {
            this.AbortAll2();
            return;
        }

        /// <summary>
        /// Returns the shared buffer, allocating a new one only when the current one is smaller
        /// than the requested size. The buffer can be longer than asked for, so callers must use
        /// the counts they read and not the buffer's Length.
        /// </summary>
        protected byte[] GetReadBuffer(int size)
        {
            if (this.ReadBuffer.Length < size)
            {
                byte[] buffer = new byte[size];
                buffer.Initialize();
                this.ReadBuffer = buffer;
            }
            return this.ReadBuffer;
        }

        /// <summary>
        /// Remote connections get Off and local ones get the requested level. This is how per-file
        /// trace lines are limited for hosted users.
        /// </summary>
        protected QTraceLevel GetTraceLevel(QTraceLevel requestedLevel)
        {
            QTraceLevel level;
            if (!this.IsLocalConnection)
            {
                level = QTraceLevel.Off;
            }
            else
            {
                level = requestedLevel;
            }
            return level;
        }

        /// <summary>
        /// Creates the background FileIo worker only once, with a job timeout of 12 hours in
        /// milliseconds. Later calls reuse the same worker.
        /// </summary>
        protected void LoadFileIoManager()
        {
            if (this.FileIo == null)
            {
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "MsgHandler::LoadFileIoMgr(): loading.");
                this.FileIo = new FileIoManager();
                this.FileIo.JobTimeoutMsec = CountdownTimer.HoursToMsec(12);
            }
            return;
        }

        /// <summary>
        /// Stops the master zip's worker thread and drops the reference. Calls made when no master
        /// is open do nothing.
        /// </summary>
        protected void ReleaseZipMaster()
        {
            if (this.MasterArchive != null)
            {
                this.MasterArchive.StopThread(false);
                this.MasterArchive = null;
            }
            return;
        }

        /// <summary>
        /// Builds the zip path for an archive name inside ArchiveFolder and rejects names that
        /// would lead outside it. For example, "Docs" with folder "D:\Backups\" becomes
        /// D:\Backups\Docs followed by the zip extension.
        /// </summary>
        protected string GetArchivePath(string archiveName)
        {
            string archivePath = CPath.SetExt(CPath.MakeFullPath(this.ArchiveFolder, archiveName), ZipArchiver.ArchiveExtension);
            this.CheckWithinArchiveFolder(archivePath, archiveName);
            return archivePath;
        }

        /// <summary>
        /// Creates the versioned archive for a file using the cached CurrentArchiveType, then
        /// checks that its current-version path stays under ArchiveFolder.
        /// </summary>
        protected FileVersionArchive ResolveArchive(string fileName, int maxVersions, bool useDriveSpecifier, bool useLastWriteTime)
        {
            FileVersionArchive archive = new FileVersionArchive(this.CurrentArchiveType, this.ArchiveFolder, fileName, maxVersions, useDriveSpecifier, useLastWriteTime);
            this.CheckWithinArchiveFolder(archive.GetVersionPath(FileVersionArchive.CurrentVersion), fileName);
            return archive;
        }

        /// <summary>
        /// Throws 1003 when a path leads outside ArchiveFolder; when no archive folder is set, no
        /// check is made. Both paths are made absolute first, so ".." segments are resolved before
        /// the test, and the root is given a trailing separator. For example, with root
        /// "D:\Backups\", the name "..\x" resolves to "D:\x" and is rejected. "D:\Backups2\x" is
        /// also rejected, because it does not start with "D:\Backups\". The comparison ignores
        /// case.
        /// </summary>
        private void CheckWithinArchiveFolder(string path, string requestedName)
        {
            if (string.IsNullOrEmpty(this.ArchiveFolder))
            {
                return;
            }
            string root = Path.GetFullPath(this.ArchiveFolder);
            if (root[root.Length - 1] != Path.DirectorySeparatorChar)
            {
                root = root + Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new MyAppException(1003, string.Format("Invalid file name {0}.", requestedName));
            }
        }

        /// <summary>
        /// Returns the current-version path for a file, using the default maximum version count and
        /// no last-write-time option.
        /// </summary>
        protected string ResolveHostFileName(string fileName, bool useDriveSpecifier)
        {
            FileVersionArchive archive = this.ResolveArchive(fileName, FileVersionArchive.DefaultMaxVersions, useDriveSpecifier, false);
            return archive.GetVersionPath(FileVersionArchive.CurrentVersion);
        }

        /// <summary>
        /// Cuts the ArchiveFolder prefix off an archive path by length, so archiveFileName must
        /// start with that folder, which must end with a separator. For example,
        /// "D:\Backups\C\Docs\a.txt" with folder "D:\Backups\" gives "C\Docs\a.txt". The remainder,
        /// with the configured drive suffix, is then turned into a client path.
        /// </summary>
        protected string GetNativeClientFileName2(string archiveFileName)
        {
            Debug.Assert(this.ArchiveFolder[this.ArchiveFolder.Length - 1] == Path.DirectorySeparatorChar, "CMsgHandler::GetNativeClientFileName()");
            int length = this.ArchiveFolder.Length;
            string path = archiveFileName.Substring(length);
            string clientPath = CPath.MakeClientPath(path, Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix);
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("[{0}]MsgHandler::GetNativeClientFileName():", this.ConnectionName);
            builder.AppendFormat(" Archive:{0} ({1})", archiveFileName, path);
            builder.AppendFormat(", Native:{0}", clientPath);
            if (Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix.Length > 0)
            {
                builder.AppendFormat(", DriveSuffix:{0}", Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix);
            }
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, builder.ToString());
            return clientPath;
        }

        /// <summary>
        /// Routes every save-related command to its step handler and always finishes with a single
        /// reply decision. Errors are turned into an error response with the host prefix. The reply
        /// is withheld only when SaveFileChunk2 reports that more chunks of the burst are still due
        /// and no error occurred.
        /// </summary>
        protected void HostCmdSaveFile2()
        {
            MyAppException exception = null;
            StringBuilder builder;
            bool flag = true;
            try
            {
                switch (this.RequestMessage.Cmd)
                {
                    case CommandCode.SaveFileRequest:
                    case CommandCode.SaveFileResume:
                    case CommandCode.SaveFileBlockMode:
                        this.BeginSaveFile();
                        break;

                    case CommandCode.SaveFileChunk:
                        flag = this.SaveFileChunk2();
                        break;

                    case CommandCode.SaveSendComplete:
                    case CommandCode.SaveSendFinal:
                        this.SaveSendComplete2();
                        break;

                    case CommandCode.BeginBackupSession:
                        // Starts a session: counters go to zero, the progress timer and session
                        // stats restart, and any leftover temporary zip from an earlier session is
                        // discarded.
                        this.NativeByteCount = this.TransmitByteCount = this.FilesTransferred = 0L;
                        this.ProgressTimer.RestartNow();
                        this.SessionStats.Reset();
                        this.ResetBackupSession();
                        break;

                    case CommandCode.SaveFileDone:
                        this.CompleteSaveFile();
                        break;

                    case CommandCode.EndBackupSession:
                        // The result is not checked. When the state is Ready, this call only
                        // starts copying the temporary zip to the master, and the session summary
                        // is logged while that copy may still be running.
                        this.MasterZipUpdate2(false);
                        // A failure while building the summary is only traced, so it can never
                        // turn the end of a session into an error reply.
                        try
                        {
                            QTraceLevel level = this.GetTraceLevel(QTraceLevel.Info);
                            builder = new StringBuilder(0x100);
                            builder.Append(string.Format("[{0}]End Backup Session", this.ConnectionName));
                            builder.Append(string.Format(", Data Transferred: {0} files", this.FilesTransferred.ToString("N0")));
                            builder.Append(string.Format(", Native Sz:{0}", SizeFormatter.FormatSize(this.NativeByteCount)));
                            builder.Append(string.Format(", Transmit Sz:{0}", SizeFormatter.FormatSize(this.TransmitByteCount)));
                            builder.Append(string.Format(", {0}", this.SessionStats.Describe()));
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, level, builder.ToString());
                        }
                        catch (Exception statsException)
                        {
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "MsgHandler::HostCmdSaveFile(): End Backup Session stats exception. {0}", MyAppException.DumpException(statsException, TraceLog.MsgHandlerSwitch));
                        }
                        break;

                    case CommandCode.SaveSessionComplete:
                        try
                        {
                            // In temporary-zip mode, while the master is still being updated,
                            // ResponseDone is set only once MasterZipUpdate2 finishes, and then
                            // the session is reset. In every other case the session is reported
                            // done at once.
                            if (Settings.CurrentSettings.HostSettings.ZipTempFileEnabled && (this.SessionState2 == BackupSessionState.BUS_UpdatingMaster))
                            {
                                if (this.MasterZipUpdate2(false))
                                {
                                    this.ResetBackupSession();
                                    this.ResponseMessage.ResponseDone = true;
                                }
                            }
                            else
                            {
                                this.ResponseMessage.ResponseDone = true;
                            }
                        }
                        catch (MyAppException)
                        {
                            throw;
                        }
                        catch (Exception updateException)
                        {
                            throw new MyAppException(3219, BackupErrorPrefix, updateException);
                        }
                        break;

                    case CommandCode.SaveBlock:
                        this.SaveBlock2();
                        break;

                    case CommandCode.BlockRequest:
                        this.BlockRequest2();
                        break;

                    case CommandCode.SaveFileCancel:
                        this.SaveFileCleanup2();
                        break;

                    case CommandCode.BeginSaveFileAck:
                        this.BeginSaveFileAck2();
                        break;

                    default:
                        Debug.Assert(false, "CMsgHandler::HostCmdSaveFile(): unknown command.");
                        throw new MyAppException(9002, "Unknown command");
                }
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                // Any failure that is not MyAppException, from any step, becomes 3250 with the
                // backup prefix.
                exception = new MyAppException(3250, "Backup Error", otherException);
            }
            if (exception != null)
            {
                string errorMessage = this.HostErrorPrefix + exception.Message;
                exception.Message = errorMessage;
                this.ResponseMessage = this.ResponseMessage.MakeErrorFrom(exception);
            }
            // The reply is sent when flag is true or an error occurred; flag is false only for a
            // mid-burst chunk.
            if (flag || (exception != null))
            {
                this.SendMessage(this.ResponseMessage);
            }
            return;
        }

        /// <summary>
        /// Acknowledges the start of a file save and requires SaveStep 1. While a checksum job is
        /// still running, nothing is marked done and the caller sends the unfinished response. Once
        /// the checksum is ready, its CRC goes into ActiveSave, and the reply carries the file
        /// status with ResponseDone set.
        /// </summary>
        protected void BeginSaveFileAck2()
        {
            try
            {
                if (this.SaveStep != 1)
                {
                    this.SaveFileCleanup2();
                    throw new MyAppException(3271, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                bool ready = false;
                if (this.PendingChecksum != null)
                {
                    if (this.PendingChecksum.IsReady())
                    {
                        this.PendingChecksum.StopThread(false);
                        QCrc result = (QCrc)this.PendingChecksum.Result;
                        this.ActiveSave.Crc.Set(result);
                        ready = true;
                    }
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    // In transform mode, encryption is resumed and the reply's CRC is the
                    // decrypted CRC kept by the host file.
                    if (this.HostTransformMode)
                    {
                        this.ActiveSave.HostFile.ResumeEncrypt();
                        this.CurrentFileStatus.Crc = this.ActiveSave.HostFile.DecryptedCrcValue;
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::BeginSaveFileAck(): ready {1} {2}", this.ConnectionName, this.ActiveSave.Describe(), this.ActiveSave.HostFile.DecryptedCrc.Dump());
                    }
                    else
                    {
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::BeginSaveFileAck(): ready {1}", this.ConnectionName, this.ActiveSave.Describe());
                        // Clients that support the header CRC keep their own value; other clients
                        // receive the CRC this host computed for the data it already has.
                        if (!this.RequestMessage.SupportsFileSaveUseHdrCrc)
                        {
                            this.CurrentFileStatus.Crc = this.ActiveSave.Crc.Crc;
                        }
                        FileStream stream = this.ActiveSave.OpenFile();
                        long length = this.ActiveSave.Crc.Length;
                        int num3 = 0;
                        if (this.CurrentFileStatus.SeekOffset > 0L)
                        {
                            num3 = 1;
                        }
                        else
                        {
                            num3 = 0;
                        }
                        Debug.Assert(num3 != 0, "CMsgHandler::BeginFileSaveAck(): seek offset");
                        int num4 = 0;
                        if (length > 0L)
                        {
                            num4 = 1;
                        }
                        else
                        {
                            num4 = 0;
                        }
                        Debug.Assert(num4 != 0, "CMsgHandler::BeginFileSaveAck(): seek offset");
                        // Positions the temporary file at the length already covered by the CRC,
                        // so new chunks are appended after data that has already arrived. For
                        // example, a CRC length of 65536 puts the next write at byte 65536. The
                        // seek is made even when the debug assertions above would fail.
                        stream.Seek(length, SeekOrigin.Begin);
                    }
                    this.ResponseMessage = this.RequestMessage.CreateResponseWith("Msg_FileStatus", this.CurrentFileStatus);
                    this.ResponseMessage.ResponseDone = true;
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3270, BackupErrorPrefix, exception);
            }
        }

        /// <summary>
        /// Answers a block request with a burst of block signatures. SaveStep must be 1 or 2, and
        /// BlockRequestHandler2 fills each message from the QBlockMatchInfo.
        /// </summary>
        protected void BlockRequest2()
        {
            try
            {
                if ((this.SaveStep != 1) && (this.SaveStep != 2))
                {
                    this.SaveFileCleanup2();
                    throw new MyAppException(3255, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                QBlockMatchInfo matchInfo = (QBlockMatchInfo)this.RequestMessage.GetMessageBody("QBlockMatchInfo");
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::BlockRequest(): Block Request {1}.", this.ConnectionName, matchInfo.Dump());
                HostMessageService.CommandHandler handler = new HostMessageService.CommandHandler(this.BlockRequestHandler2);
                this.SendBurst2(this.RequestMessage, handler, matchInfo);
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "[{0}]MsgHandler::BlockRequest(): Complete {1}.", this.ConnectionName, matchInfo.Dump());
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3256, BackupErrorPrefix, exception);
            }
        }

        /// <summary>
        /// Fills one message of block signatures. It packs as many QBlockInfo entries as the header
        /// limit allows, moving the seek index forward by one block size and decrementing the
        /// remaining count for each entry. It returns 22 once the count reaches zero, including on
        /// the call that takes the last entry. For example, 1000 blocks with room for 300 per
        /// message give messages of 300, 300, 300 and 100, and the fourth call returns 22.
        /// </summary>
        protected int BlockRequestHandler2(Message2 message, object state)
        {
            int num = 0;
            if (((QBlockMatchInfo) state).m_Count != 0)
            {
                int maxItems = QBlockInfoArr.GetMaxSerializeItems(Message2.HeaderLimitFor(message));
                int itemCount = Math.Min(maxItems, ((QBlockMatchInfo) state).m_Count);
                QBlockInfoArr array = new QBlockInfoArr(itemCount);
                for (int i = 0; i < itemCount; i++)
                {
                    QBlockInfo info;
                    this.BlockSource2.LoadBlockAt(((QBlockMatchInfo) state).m_SeekIndex);
                    uint checkSum = this.BlockSource2.CheckSum;
                    uint crc = this.BlockSource2.CRC;
                    info = new QBlockInfo(this.BlockSource2.SeekIndex, checkSum, crc);
                    // Block-algorithm testing mode also computes a checksum and CRC of the raw
                    // block, but only to trace them beside the stored values.
                    if (Settings.CurrentSettings.InternalSettings.Mode_BlockAlgTesting)
                    {
                        byte[] buffer = new byte[this.BlockSource2.TransformBlockSize];
                        buffer.Initialize();
                        this.BlockSource2.ReadBlock(((QBlockMatchInfo) state).m_SeekIndex, buffer);
                        QChecksum _checksum = new QChecksum(buffer);
                        QCrc _crc = new QCrc(buffer);
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::BlockRequestHandler(): {0} RawCS:{1} RawCrc:{2}", info.Dump(), _checksum.Dump(), _crc.Dump());
                    }
                    array[i] = info;
                    ((QBlockMatchInfo) state).m_SeekIndex += this.BlockSource2.TransformBlockSize;
                    ((QBlockMatchInfo) state).m_Count--;
                }
                message.SetPayload(array.Items);
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::BlockRequestHandler(): prepared {0} items, {1} remaining.", itemCount.ToString("N0"), ((QBlockMatchInfo) state).m_Count.ToString("N0"));
            }
            if (((QBlockMatchInfo) state).m_Count == 0)
            {
                num = 22;
            }
            return num;
        }

        /// <summary>
        /// Stores one received payload. In transform mode it is passed to the host file's
        /// encryptor; otherwise it is written to the temporary file and added to the running CRC.
        /// SaveStep becomes 2 even when the payload is empty. The method returns false while the
        /// burst continues, so the caller sends no reply until the request carries ResponseDone.
        /// </summary>
        protected bool SaveFileChunk2()
        {
            int count;
            StringBuilder builder;
            byte[] buffer;
            int offset;
            int length2;
            bool flag = true;
            try
            {
                if ((this.SaveStep != 1) && (this.SaveStep != 2))
                {
                    this.SaveFileCleanup2();
                    throw new MyAppException(3259, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                buffer = this.GetReadBuffer(this.RequestMessage.PayloadSize);
                count = this.RequestMessage.ReadPayload(buffer);
                if (count > 0)
                {
                    if (this.HostTransformMode)
                    {
                        this.ActiveSave.HostFile.EncryptNext2(buffer, 0, count);
                        if (this.IsFirstChunk)
                        {
                            this.IsFirstChunk = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            this.ActiveSave.OpenFile().Write(buffer, 0, count);
                        }
                        catch (Exception exception)
                        {
                            throw new MyAppException(3210, string.Format("{0} saving file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName), exception);
                        }
                        if (this.IsFirstChunk)
                        {
                            this.IsFirstChunk = false;
                            // The first raw chunk starts with the file header, which is left out
                            // of the CRC. For example, a first chunk of 4096 bytes adds bytes
                            // DfltHdrSize through 4095 to the CRC; later chunks add all of their
                            // bytes.
                            int hdrSize = HostFile.DfltHdrSize;
                            offset = hdrSize;
                            length2 = count - hdrSize;
                        }
                        else
                        {
                            offset = 0;
                            length2 = count;
                        }
                        this.ActiveSave.Crc.UpdateCRC32(buffer, offset, length2);
                    }
                }
                this.SaveStep = 2;
                // ResponseDone on the incoming request marks the last chunk of a burst. Only then
                // is the progress traced and a reply sent.
                if (this.RequestMessage.ResponseDone)
                {
                    builder = new StringBuilder(0x100);
                    builder.AppendFormat("[{0}]MsgHandler::SaveFileChunk(): Burst complete for", this.ConnectionName);
                    builder.AppendFormat(" {0} ({1})", this.CurrentFileStatus.pFileName, this.ActiveSave.TmpFileName);
                    long length;
                    if (this.HostTransformMode)
                    {
                        length = this.ActiveSave.HostFile.CompletedCount;
                    }
                    else
                    {
                        length = this.ActiveSave.OpenFile().Length;
                    }
                    builder.AppendFormat(" {0} of {1}", length.ToString("N0"), this.CurrentFileStatus.FileSize.ToString("N0"));
                    TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, builder.ToString());
                }
                else
                {
                    flag = false;
                    TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "[{0}]MsgHandler::SaveFileChunk(): File:{1}, processed payload.", this.ConnectionName, this.CurrentFileStatus.pFileName);
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception2)
            {
                throw new MyAppException(3258, BackupErrorPrefix, exception2);
            }
            return flag;
        }

        /// <summary>
        /// Copies blocks that the client says are unchanged from the existing file into the new
        /// one. The copy starts at m_SeekIndex and steps one TransformBlockSize at a time for
        /// m_Count blocks; for example, seek 8192, count 3 and block size 4096 read at 8192, 12288
        /// and 16384. Transform mode re-encrypts each decrypted block. Raw mode writes whole blocks
        /// and adds them to the CRC, which is allowed only after the first chunk has supplied the
        /// header.
        /// </summary>
        protected void SaveBlock2()
        {
            try
            {
                if ((this.SaveStep != 1) && (this.SaveStep != 2))
                {
                    this.SaveFileCleanup2();
                    throw new MyAppException(3260, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                this.SaveStep = 2;
                QBlockMatchInfo matchInfo = (QBlockMatchInfo)this.RequestMessage.GetMessageBody("QBlockMatchInfo");
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::SaveBlock(): {1}", this.ConnectionName, matchInfo.Dump());
                long seekIndex = matchInfo.m_SeekIndex;
                for (int i = 0; i < matchInfo.m_Count; i++)
                {
                    if (this.HostTransformMode)
                    {
                        int count = this.BlockSource2.GetDecryptedBlock(seekIndex, this.BlockBuffer);
                        // A decrypted block shorter than the transform block size fails with 3273.
                        if (count >= this.BlockSource2.TransformBlockSize)
                        {
                            this.ActiveSave.HostFile.EncryptNext2(this.BlockBuffer, 0, count);
                            if (TraceLog.MsgHandlerSwitch.Level >= QTraceLevel.Max)
                            {
                                StringBuilder builder = new StringBuilder(0x100);
                                builder.AppendFormat("[{0}]MsgHandler::SaveBlock():", this.ConnectionName);
                                builder.AppendFormat(" SeekIndex:{0}", seekIndex.ToString("N0"));
                                QCrc _crc = new QCrc(this.BlockBuffer);
                                builder.AppendFormat(" BlkCrc:{0}", _crc.Dump());
                                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, builder.ToString());
                            }
                        }
                        else
                        {
                            throw new MyAppException(3273, string.Format("{0} processing file {1}, invalid block size {2}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName, this.BlockSource2.TransformBlockSize.ToString()));
                        }
                    }
                    else
                    {
                        if (this.IsFirstChunk)
                        {
                            throw new MyAppException(3261, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                        }
                        this.BlockSource2.ReadBlock(seekIndex, this.BlockBuffer);
                        this.ActiveSave.OpenFile().Write(this.BlockBuffer, 0, this.BlockBuffer.Length);
                        this.ActiveSave.Crc.UpdateCRC32(this.BlockBuffer);
                    }
                    seekIndex += this.BlockSource2.TransformBlockSize;
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3268, BackupErrorPrefix, exception);
            }
        }

        /// <summary>
        /// Finishes receiving a file. Encryption is ended or the written length is read, ownership
        /// is released, and for Encrypted archives the CRC is checked. The file is then handed to
        /// the archive, unless backup is only being simulated, and SaveStep is set to 3. Any
        /// failure runs SaveFileCleanup2 in the finally block and is rethrown to the caller.
        /// </summary>
        protected void SaveSendComplete2()
        {
            StringBuilder builder2;
            StringBuilder builder3;
            MyAppException exception = null;
            try
            {
                if ((this.SaveStep != 1) && (this.SaveStep != 2))
                {
                    throw new MyAppException(3263, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                long num;
                if (this.HostTransformMode)
                {
                    this.ActiveSave.HostFile.EndEncryption();
                    num = this.ActiveSave.HostFile.CompletedCount;
                }
                else
                {
                    num = this.ActiveSave.OpenFile().Length;
                }
                // Ownership of the active save is given up before the CRC check, so a CRC failure
                // still leaves the save released.
                this.ActiveSave.ReleaseOwner(this.Token);
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::SaveSendComplete(): File:{1} Len:{2}.", this.ConnectionName, this.CurrentFileStatus.pFileName, num.ToString("N0"));
                if (this.CurrentArchiveType == ArchiveTypes.Encrypted)
                {
                    // Block-matching resources are freed for Encrypted archives once all data has
                    // arrived.
                    this.ReleaseBlockResources();
                    string str = string.Format("{0} Crc mismatch receiving file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName);
                    if (this.HostTransformMode)
                    {
                        Msg_FileStatus status = this.RequestMessage.GetFileStatus();
                        // In transform mode, the CRC the host computed is compared with the CRC in
                        // the status that arrives with the completion command.
                        if (this.ActiveSave.HostFile.CRC != status.Crc)
                        {
                            builder2 = new StringBuilder(0x200);
                            builder2.Append(str);
                            builder2.Append(string.Format(" CRC Expected:0x{0}", this.ActiveSave.HostFile.CRC.ToString("X")));
                            builder2.Append(string.Format(" ({0})", this.ActiveSave.HostFile.DecryptedCrc.Dump()));
                            builder2.Append(string.Format(" CRC Rcvd:0x{0}", status.Crc.ToString("X")));
                            builder2.Append(string.Format(" Host {0}", this.ActiveSave.HostFile.Describe()));
                            builder2.Append(string.Format(" Client {0}", status.Dump()));
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Error, builder2.ToString());
                            throw new MyAppException(3272, str);
                        }
                    }
                    else
                    {
                        // Outside transform mode, the temporary file is reopened as a HostFile.
                        // For header version 2 or later, the CRC stored in the header must match
                        // the running CRC, unless Action is 0x66. Optionally the whole file's CRC
                        // is recomputed and compared as well.
                        HostFile hostFile = new HostFile(this.ActiveSave.TmpFileName);
                        if (hostFile.Version >= 2)
                        {
                            if ((this.CurrentFileStatus.Action != 0x66) && (hostFile.EncryptedCrc != this.ActiveSave.Crc.Crc))
                            {
                                builder3 = new StringBuilder(0x200);
                                builder3.Append(str);
                                builder3.Append(string.Format(" CRC Expected:{0}", this.ActiveSave.Crc.Dump()));
                                builder3.Append(string.Format(" Expected {0}", this.CurrentFileStatus.Dump()));
                                builder3.Append(string.Format(" Rcvd {0}", hostFile.Describe()));
                                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Error, builder3.ToString());
                                throw new MyAppException(3264, str);
                            }
                            if (Settings.CurrentSettings.InternalSettings.Mode_HostCrcRecalc)
                            {
                                QCrc _crc = hostFile.ComputeCrc(0L);
                                if (hostFile.EncryptedCrc != _crc.Crc)
                                {
                                    throw new MyAppException(3269, string.Format("{0} Crc mismatch receiving file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                                }
                            }
                        }
                    }
                }
                if (!Settings.CurrentSettings.InternalSettings.Mode_TM_SimulateBackup)
                {
                    this.StartAddFileToArchive();
                }
                // Step 3 is set only after every check has passed and the archive step has
                // started; CompleteSaveFile depends on it.
                this.SaveStep = 3;
            }
            catch (MyAppException appException)
            {
                exception = appException;
                throw;
            }
            catch (Exception otherException)
            {
                exception = new MyAppException(3262, BackupErrorPrefix, otherException);
                throw exception;
            }
            finally
            {
                // exception is set in both catch blocks, so cleanup runs only when the
                // send-complete step has failed.
                if (exception != null)
                {
                    this.SaveFileCleanup2();
                }
            }
            return;
        }

        /// <summary>
        /// Finishes a save once the archive work is done, and requires SaveStep 3. It polls
        /// WaitForSaveComplete once without waiting. While that poll reports false, ResponseDone
        /// stays unset and SaveStep stays 3, so a later SaveFileDone can poll again. When the save
        /// is finished, the reply is marked done and SaveStep goes back to 0.
        /// </summary>
        protected void CompleteSaveFile()
        {
            try
            {
                if (this.SaveStep != 3)
                {
                    this.SaveFileCleanup2();
                    throw new MyAppException(3266, string.Format("{0} bad state, processing file {1}.", BackupErrorPrefix, this.CurrentFileStatus.pFileName));
                }
                if (Settings.CurrentSettings.InternalSettings.Mode_TM_SimulateBackup || this.WaitForSaveComplete(this.RequestMessage.CancelOp, false))
                {
                    this.ResponseMessage.ResponseDone = true;
                    this.SaveStep = 0;
                    try
                    {
                        StringBuilder builder = new StringBuilder();
                        // Remote connections traced at Warning or quieter get a short log line,
                        // and the session and file stats are not updated in that case.
                        if (!this.IsLocalConnection && (TraceLog.MsgHandlerSwitch.Level <= QTraceLevel.Warning))
                        {
                            builder.AppendFormat("[{0}] Saved file {1}", this.ConnectionName, this.CurrentFileStatus.pFileName);
                            builder.AppendFormat(" ({0})", SizeFormatter.FormatSize(this.CurrentFileStatus.FileSize));
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, this.GetTraceLevel(QTraceLevel.Info), builder.ToString());
                        }
                        else
                        {
                            long nativeSize = (long)this.CurrentFileStatus.UncompressedFileSize;
                            // Throughput is recorded in bits; for example, an uncompressed size of
                            // 1,000 bytes adds 8,000.
                            long bitCount = nativeSize * 8L;
                            this.SessionStats.RecordBytes(bitCount);
                            this.FileStats.RecordBytes(bitCount);
                            QTraceLevel level;
                            if (!this.IsLocalConnection)
                            {
                                level = QTraceLevel.Info;
                            }
                            else
                            {
                                level = QTraceLevel.Verbose;
                            }
                            builder.Append(string.Format("[{0}]MsgHandler::HostCmdSaveFile(): Saved file {1}", this.ConnectionName, this.CurrentFileStatus.Dump()));
                            builder.Append(string.Format(", Native Sz:{0}", SizeFormatter.FormatSize(nativeSize)));
                            builder.Append(string.Format(", {0}", this.FileStats.Describe()));
                            builder.Append(string.Format(", Session {0}", this.SessionStats.Describe()));
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, level, builder.ToString());
                        }
                    }
                    catch (Exception statsException)
                    {
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "MsgHandler::HostCmdSaveFile(): stats exception. {0}", MyAppException.DumpException(statsException, TraceLog.MsgHandlerSwitch));
                    }
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(3267, BackupErrorPrefix, exception);
            }
        }

        /// <summary>
        /// Hands the received temporary file to its archive. Zip archives rename the file to the
        /// zip extension and either add it to the master directly, or, in temporary-zip mode, add
        /// it to the temporary zip. Other archive types have the target folder created, and the
        /// file is then versioned or moved in the background by FileIo. WaitForSaveComplete later
        /// polls for completion.
        /// </summary>
        protected void StartAddFileToArchive()
        {
            int errorCode;
            try
            {
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::HostStartAddFileToArchive(): Entry.", this.ConnectionName);
                if (this.CurrentArchiveType == ArchiveTypes.Zip)
                {
                    string destFileName;
                    string pArchiveName = this.GetArchivePath(this.CurrentFileStatus.pArchiveName);
                    this.OpenMasterArchive(pArchiveName);
                    destFileName = Path.ChangeExtension(this.ActiveSave.TmpFileName, ZipArchiver.ArchiveExtension);
                    FileIoManager.MoveFile(this.ActiveSave.TmpFileName, destFileName);
                    this.ActiveSave.TmpFileName = destFileName;
                    if (Settings.CurrentSettings.HostSettings.ZipTempFileEnabled)
                    {
                        // BUS_Startup is the lowest state, so this branch runs only at the first
                        // file of a session.
                        if (this.SessionState2 <= BackupSessionState.BUS_Startup)
                        {
                            this.TempMasterPath = ZipArchiver.CreateTempArchiveName();
                            this.ProgressTimer.RestartNow();
                            // Without an existing master, a fresh temporary zip takes the file at
                            // once. With a master, it is first copied to the temporary path in the
                            // background, and the file is added later by WaitForSaveComplete when
                            // the state is CreatingTemp.
                            if (!this.MasterArchive.ArchiveExists())
                            {
                                this.TempArchive = new ZipArchiver(this.TempMasterPath);
                                this.TempArchive.AddFile(this.ActiveSave.TmpFileName, this.CurrentFileStatus.pFileName, false);
                                this.SessionState2 = BackupSessionState.BUS_Capturing;
                            }
                            else
                            {
                                this.SessionState2 = BackupSessionState.BUS_CreatingTemp;
                                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "MsgHandler::HostStartAddFileToArchive(): creating TempMasterZip {0}.", this.TempMasterPath);
                                this.LoadFileIoManager();
                                this.FileIo.CopyFile(this.MasterArchive.ArchiveName, this.TempMasterPath, null, false);
                            }
                        }
                        else
                        {
                            // Later files in the same session go straight into the existing
                            // temporary zip.
                            this.TempArchive.AddFile(this.ActiveSave.TmpFileName, this.CurrentFileStatus.pFileName, false);
                            this.SessionState2 = BackupSessionState.BUS_Capturing;
                        }
                    }
                    else
                    {
                        this.MasterArchive.AddFile(this.ActiveSave.TmpFileName, this.CurrentFileStatus.pFileName, false);
                    }
                }
                else
                {
                    FileVersionArchive archive = this.ResolveArchive(this.CurrentFileStatus.pFileName, (int) this.CurrentFileStatus.MaxVersions, this.CurrentFileStatus.UseDriveSpecifier, false);
                    string targetFile = archive.GetVersionPath(FileVersionArchive.CurrentVersion);
                    string directoryName = Path.GetDirectoryName(targetFile);
                    FileIoManager.CreateDirectory(directoryName);
                    this.LoadFileIoManager();
                    // A VersioningMethod above zero keeps older versions through VersionFile;
                    // otherwise the file simply replaces the current version.
                    if (this.CurrentFileStatus.VersioningMethod > 0)
                    {
                        this.FileIo.VersionFile(this.ActiveSave.TmpFileName, archive, false);
                    }
                    else
                    {
                        this.FileIo.MoveFile(this.ActiveSave.TmpFileName, targetFile, false);
                    }
                }
                return;
            }
            catch (PathTooLongException pathException)
            {
                // Path-length and argument failures become app errors 1032 and 1003, so the client
                // receives a coded error.
                throw new MyAppException(1032, pathException.Message);
            }
            catch (ArgumentException argumentException)
            {
                throw new MyAppException(1003, argumentException.Message);
            }
            catch (MyAppException exception)
            {
                errorCode = exception.ErrorCode;
                // Errors 10220 to 10222 are marked as warnings before being rethrown.
                if (((errorCode >= 10220) && (errorCode <= 10222)))
                {
                    exception.Warning = true;
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Polls the background archive work for the current file and returns true once it is
        /// complete. On completion, the finally block also runs cleanup and removes this handler's
        /// entry from the shared sessions. With Wait false, as CompleteSaveFile passes it, the loop
        /// body runs exactly once, so a temporary-zip save needs several polls as the state moves
        /// from CreatingTemp to Capturing to Ready.
        /// </summary>
        protected bool WaitForSaveComplete(bool cancel, bool Wait)
        {
            bool flag = false;
            try
            {
                do
                {
                    if (this.CurrentArchiveType == ArchiveTypes.Zip)
                    {
                        if (Settings.CurrentSettings.HostSettings.ZipTempFileEnabled)
                        {
                            // When the master copy finishes, the state moves to Capturing and the
                            // deferred file is added to the temporary zip; when cancelling, the
                            // method returns without adding it.
                            if (this.SessionState2 == BackupSessionState.BUS_CreatingTemp)
                            {
                                if (!this.FileIo.IsReady())
                                {
                                    if (cancel)
                                    {
                                        this.FileIo.CancelJob2(Wait);
                                    }
                                }
                                else
                                {
                                    TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Info, string.Format("MsgHandler::HostCmdSaveComplete(): TempMasterZip {0} ready.", this.TempMasterPath));
                                    if (cancel)
                                    {
                                        break;
                                    }
                                    this.SessionState2 = BackupSessionState.BUS_Capturing;
                                    this.TempArchive = new ZipArchiver(this.TempMasterPath);
                                    this.TempArchive.AddFile(this.ActiveSave.TmpFileName, this.CurrentFileStatus.pFileName, false);
                                }
                            }
                            else if (this.SessionState2 == BackupSessionState.BUS_Capturing)
                            {
                                // When the temporary zip is idle the state becomes Ready. A master
                                // update starts only if the progress timer is Done; otherwise the
                                // save counts as complete and the master is updated later.
                                if (this.TempArchive.IsReady())
                                {
                                    this.SessionState2 = BackupSessionState.BUS_Ready;
                                    if (this.ProgressTimer.Done)
                                    {
                                        flag = this.MasterZipUpdate2(cancel);
                                    }
                                    else
                                    {
                                        flag = true;
                                    }
                                }
                                else if (cancel)
                                {
                                    this.TempArchive.CancelJob2(Wait);
                                }
                            }
                            else if (this.SessionState2 == BackupSessionState.BUS_UpdatingMaster)
                            {
                                flag = this.MasterZipUpdate2(cancel);
                            }
                            else
                            {
                                Debug.Assert(false, string.Format("CMsgHandler::HostCmdSaveComplete(): invalid BackupSessionState {0}", this.SessionState2));
                                throw new MyAppException(3415, string.Format("Bad session state {0} for archive at {1}.", this.SessionState2, this.ArchiveFolder));
                            }
                        }
                        else
                        {
                            if (this.MasterArchive.IsReady())
                            {
                                flag = true;
                            }
                            else if (cancel)
                            {
                                this.MasterArchive.CancelJob2(Wait);
                            }
                        }
                    }
                    else if (this.FileIo.IsReady())
                    {
                        this.ActiveSave.ReleaseFile(this.Token, true);
                        string fullPath = this.ResolveHostFileName(this.CurrentFileStatus.pFileName, this.CurrentFileStatus.UseDriveSpecifier);
                        TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::HostCmdSaveComplete(): Save of file {0} to {1} complete.", this.CurrentFileStatus.pFileName, fullPath);
                        QDateTime time = new QDateTime(this.CurrentFileStatus.pFileTimeStamp.DT);
                        if (!time.IsValidFileTimestamp())
                        {
                            time.DT = QDateTime.m_MinFileTimestamp;
                        }
                        try
                        {
                            DateTime dT = time.DT;
                            DateTime time2 = dT;
                            File.SetLastWriteTimeUtc(fullPath, time2);
                            File.SetAttributes(fullPath, (FileAttributes)this.CurrentFileStatus.FileAttributes);
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::HostCmdSaveComplete(): Attributes complete for file {0}. Mod Date {1}.", fullPath, time.ToDfltString());
                        }
                        catch (Exception attributeException)
                        {
                            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "Exception completing save of file {0}: {1} {2}", fullPath, attributeException.Message, attributeException.ToString());
                        }
                        flag = true;
                    }
                    if (!Wait)
                    {
                        break;
                    }
                    Thread.Sleep(250);
                }
                while (!cancel);
            }
            catch (MyAppException appException)
            {
                // 10205 raised while the temporary master is being created is reported as 3216, a
                // shortage of temporary disk space. 10219, 10223 and 10224 are marked as warnings.
                switch (appException.ErrorCode)
                {
                    case 10205:
                        if (this.SessionState2 == BackupSessionState.BUS_CreatingTemp)
                        {
                            appException = new MyAppException(3216, "Insufficient temporary disk space available. {0}", appException);
                        }
                        break;

                    case 10219:
                    case 10223:
                    case 10224:
                        appException.Warning = true;
                        break;
                }
                throw appException;
            }
            catch (Exception otherException)
            {
                throw new MyAppException(3265, BackupErrorPrefix, otherException);
            }
            finally
            {
                if (flag)
                {
                    this.SaveFileCleanup2();
                    SharedSessions.Delete2(this.Token);
                }
            }
            if (flag)
            {
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::HostCmdSaveComplete(): Exit, done.");
            }
            return flag;
        }

        /// <summary>
        /// Drops the block buffer, and closes and disposes the block source. Once both are null,
        /// repeat calls do nothing.
        /// </summary>
        protected void ReleaseBlockResources()
        {
            if (this.BlockBuffer != null)
            {
                this.BlockBuffer = null;
                this.BlockBuffer = null;
            }
            if (this.BlockSource2 != null)
            {
                this.BlockSource2.Close();
                this.BlockSource2.Dispose5();
                this.BlockSource2 = null;
            }
        }

        /// <summary>
        /// Releases per-file resources after a save or a failure. An unfinished master zip job is
        /// stopped and the master released, any checksum job is stopped, ownership of the active
        /// save is given up, and the restore stream is closed. The hosted user is refreshed,
        /// SaveStep goes to 0, and block resources are freed. The temporary-zip session state is
        /// not changed here; ResetBackupSession does that.
        /// </summary>
        protected void SaveFileCleanup2()
        {
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "CMsgHandler::SaveFileCleanup(): Entry.");
            if ((this.MasterArchive != null) && !this.MasterArchive.Ready)
            {
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Info, "MsgHandler::SaveFileCleanup(): stopping previous zip operation.");
                this.MasterArchive.StopThread(false);
                this.ReleaseZipMaster();
            }
            if (this.PendingChecksum != null)
            {
                this.PendingChecksum.StopThread(false);
                this.PendingChecksum = null;
            }
            if (this.ActiveSave != null)
            {
                this.ActiveSave.ReleaseOwner(this.Token);
            }
            this.ChunkOffset = 0L;
            if (this.RestoreStream != null)
            {
                this.RestoreStream.Close();
                this.RestoreStream = null;
            }
            if (this.Credentials2 != null)
            {
                HostManager.RefreshHostedUser(this.Credentials2);
            }
            this.SaveStep = 0;
            this.ReleaseBlockResources();
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Max, "CMsgHandler::SaveFileCleanup(): Exit.");
        }
        /// <summary>
        /// Moves the temporary zip back into the master and returns true when no update is pending.
        /// From Ready, it validates the temporary zip, starts a background copy, sets
        /// UpdatingMaster and returns false. From UpdatingMaster, once the copy is done it moves
        /// the copy over the master if needed, reopens the master, returns to Ready and returns
        /// true. Any other state, including Ready when Cancel is set, throws 3414.
        /// </summary>
        protected bool MasterZipUpdate2(bool Cancel)
        {
            bool flag = false;
            if (!Settings.CurrentSettings.HostSettings.ZipTempFileEnabled)
            {
                return true;
            }
            if ((this.SessionState2 == BackupSessionState.BUS_Ready) && !Cancel)
            {
                int num3;
                if (this.TempArchive == null)
                {
                    num3 = 0;
                }
                else
                {
                    num3 = 1;
                }
                Debug.Assert(num3 != 0, "CMsgHandler::MasterZipUpdate()");
                if (!this.TempArchive.IsValidArchive())
                {
                    throw new MyAppException(3413, string.Format("Invalid temp zip {0} for archive at {1}.", this.TempArchive.ArchiveName, this.ArchiveFolder));
                }
                this.LoadFileIoManager();
                this.TargetPath = CPath.MakeFullPath(this.ArchiveFolder, CPath.GetFileName(this.TempArchive.ArchiveName));
                long freeSpace = FileIoManager.GetFreeDiskSpace(this.TargetPath);
                long tempSize = FileIoManager.GetFileSize(this.TempArchive.ArchiveName);
                // The copy normally goes beside the master under the temporary zip's name. If that
                // disk cannot hold the temporary zip, it overwrites the master directly, provided
                // the master's disk has room; otherwise error 3046 is thrown. For example, with a
                // 600 MB temporary zip and 500 MB free, the master's disk is checked next.
                if (freeSpace < tempSize)
                {
                    long masterFreeSpace = FileIoManager.GetFreeDiskSpace(this.MasterArchive.ArchiveName);
                    if (masterFreeSpace < tempSize)
                    {
                        throw new MyAppException(3046, string.Format("Insufficient disk space available to save {0} ({1}). {2} disk space available.", this.MasterArchive.ArchiveName, SizeFormatter.FormatSize(FileIoManager.GetFileSize(this.MasterArchive.ArchiveName)), SizeFormatter.FormatSize(masterFreeSpace)));
                    }
                    this.TargetPath = this.MasterArchive.ArchiveName;
                }
                this.FileIo.CopyFile(this.TempArchive.ArchiveName, this.TargetPath, null, false);
                this.SessionState2 = BackupSessionState.BUS_UpdatingMaster;
            }
            else if (this.SessionState2 == BackupSessionState.BUS_UpdatingMaster)
            {
                if (this.FileIo.IsReady())
                {
                    // The move happens only when the copy went to a separate file. The path
                    // comparison ignores case.
                    if (string.Compare(this.TargetPath, this.MasterArchive.ArchiveName, true) != 0)
                    {
                        FileIoManager.MoveFile(this.TargetPath, this.MasterArchive.ArchiveName);
                    }
                    this.ReleaseZipMaster();
                    this.OpenMasterArchive(this.GetArchivePath(this.CurrentFileStatus.pArchiveName));
                    this.SessionState2 = BackupSessionState.BUS_Ready;
                    this.ProgressTimer.RestartNow();
                    flag = true;
                }
                else if (Cancel)
                {
                    this.FileIo.CancelJob2(false);
                }
            }
            else if (this.SessionState2 == BackupSessionState.BUS_Startup)
            {
                flag = true;
            }
            else
            {
                Debug.Assert(false, string.Format("CMsgHandler::MasterZipUpdate(): invalid BackupSessionState {0}", this.SessionState2));
                throw new MyAppException(3414, string.Format("Bad session state {0} for archive at {1}.", this.SessionState2, this.ArchiveFolder));
            }
            return flag;
        }

        /// <summary>
        /// Returns the session to BUS_Startup. It discards the temporary zip, force-deletes the
        /// temporary master file when a path is recorded, empties that path and releases the master
        /// zip.
        /// </summary>
        protected void ResetBackupSession()
        {
            this.SessionState2 = BackupSessionState.BUS_Startup;
            if (this.TempArchive != null)
            {
                this.TempArchive.Discard();
                this.TempArchive = null;
            }
            if ((this.TempMasterPath != null) && (this.TempMasterPath.Length > 0))
            {
                FileIoManager.ForceDeleteFile(this.TempMasterPath, false);
            }
            this.TempMasterPath = string.Empty;
            this.ReleaseZipMaster();
        }

        /// <summary>
        /// Uses the authenticated host name when credentials are present, and the base connection
        /// name otherwise.
        /// </summary>
        public override string ConnectionName
        {
            get
            {
                string fullHostName;
                if (this.Credentials2 != null)
                {
                    fullHostName = this.Credentials2.FullHostName;
                }
                else
                {
                    fullHostName = base.ConnectionName;
                }
                return fullHostName;
            }
        }

        /// <summary>
        /// True only for local connections when Mode_LocalHost is off.
        /// </summary>
        protected bool DirectTransferMode
        {
            get
            {
                int num;
                if (this.IsLocalConnection && !Settings.CurrentSettings.InternalSettings.Mode_LocalHost)
                {
                    num = 1;
                }
                else
                {
                    num = 0;
                }
                return (num != 0);
            }
        }

        /// <summary>
        /// The authenticated user name, or an empty string before authentication.
        /// HostCmdArchiveStatus2 looks this name up as a hosted user.
        /// </summary>
        protected string ClientUserName
        {
            get
            {
                string str = string.Empty;
                if (this.Credentials2 != null)
                {
                    str = this.Credentials2.pUserName;
                }
                return str;
            }
        }

        /// <summary>
        /// Put in front of error messages sent to remote clients; local clients get no prefix.
        /// </summary>
        protected string HostErrorPrefix
        {
            get
            {
                string str;
                if (this.IsLocalConnection)
                {
                    str = string.Empty;
                }
                else
                {
                    str = "(Host Error) ";
                }
                return str;
            }
        }

        /// <summary>
        /// True when an Encrypted archive is being fed native data. In that mode the host encrypts
        /// incoming data through ActiveSave.HostFile instead of writing the client's bytes as they
        /// are.
        /// </summary>
        protected bool HostTransformMode
        {
            get
            {
                int num;
                if ((this.CurrentArchiveType == ArchiveTypes.Encrypted) && (this.TransmitMethod == ArchiveTypes.Native))
                {
                    num = 1;
                }
                else
                {
                    num = 0;
                }
                return (num != 0);
            }
        }

        /// <summary>
        /// Counts as local when there is no owner connection, as well as when the owner reports a
        /// local connection.
        /// </summary>
        protected bool IsLocalConnection
        {
            get
            {
                int num;
                if ((this.OwnerConnection != null) && !this.OwnerConnection.IsLocalConnection)
                {
                    num = 0;
                }
                else
                {
                    num = 1;
                }
                return (num != 0);
            }
        }

        public enum SaveFileState
        {
            Close = 3,
            Chunking = 2,
            Initialized = 1,
            Idle = 0
        }

        /// <summary>
        /// States of the temporary-zip session. The numeric order matters, because
        /// StartAddFileToArchive treats any value at or below BUS_Startup as the start of a
        /// session. nBackupSessionStates equals the number of states above it.
        /// </summary>
        public enum BackupSessionState
        {
            nBackupSessionStates = 5,
            BUS_UpdatingMaster = 4,
            BUS_Capturing = 3,
            BUS_Ready = 2,
            BUS_CreatingTemp = 1,
            BUS_Startup = 0
        }
    }
}
