namespace App.Messaging
{
    using System;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// The host side's command dispatch and the handlers it needs beside those in
    /// BackupMessageHandler.cs: starting a file save, the archive listing, and a file restore.
    /// </summary>
    internal partial class BackupMessageHandler
    {
        /// <summary>
        /// With CreateCmdResponseQueue the connection is shared with a client in this process
        /// (a local archive, or a client's own link to a remote host): commands reach this handler
        /// and responses reach the client.
        /// </summary>
        public BackupMessageHandler(Connection pConnection, bool CreateCmdResponseQueue)
            : base(pConnection, CreateCmdResponseQueue)
        {
            this.SessionStats = new ThroughputTimer("bps");
            this.FileStats = new ThroughputTimer("bps");
            this.ProgressTimer = new CountdownTimer((double)CountdownTimer.MinutesToMsec(Settings.CurrentSettings.HostSettings.ZipTempFileFlushTimeMinutes));
            this.NameComparer = new FileNameComparer();
            this.PendingQueue = new Queue();
            // A local client is not authenticated, so its saves are owned by the connection.
            if (this.IsLocalConnection)
            {
                this.Token = new SessionToken(base.ConnectionName, base.ConnectionName, 0);
            }
        }

        /// <summary>
        /// Handles every complete message waiting for the host. Session commands go to the
        /// authentication exchange; a remote peer gets nothing else served before the session is
        /// established, and the session ends. Each command gets its reply from its handler.
        /// </summary>
        protected override void CheckMessages()
        {
            while (this.RunState <= QThreading.ThreadRunStates.Stop && this.OwnerConnection.Receiver.GetMsg2(this.RequestMessage) > 0)
            {
                this.ResponseMessage = this.RequestMessage.CreateResponse();
                CommandCode cmd = this.RequestMessage.Cmd;
                if (cmd == CommandCode.ClientCreateSession)
                {
                    this.HandleAuthCommand();
                    continue;
                }
                if (!this.IsLocalConnection && !this.IsSessionEstablished)
                {
                    MyAppException authException = new MyAppException(5002, "Remote user authentication failure.");
                    this.SendMessage(this.ResponseMessage.MakeErrorFrom(authException));
                    throw authException;
                }
                switch (cmd)
                {
                    case CommandCode.Client_Heartbeat:
                    case CommandCode.Client_Heartbeat3:
                        this.HostCmdHeartbeat2();
                        break;

                    case CommandCode.AS_END_SESSION:
                        this.AbortAll2();
                        this.ResponseMessage.ResponseDone = true;
                        this.SendMessage(this.ResponseMessage);
                        break;

                    case CommandCode.PC_CANCEL_OP:
                        // The cancelled command gets no further reply.
                        this.AbortAll2();
                        break;

                    case CommandCode.BKM_SaveOpen:
                    case CommandCode.BKM_ViewOpen:
                        this.HostCmdArchiveStatus2();
                        break;

                    case CommandCode.BKM_GetFileStatus:
                        this.HostCmdGetFileStatus2();
                        break;

                    case CommandCode.BKM_ViewArchive:
                        this.HostCmdViewArchive();
                        break;

                    case CommandCode.BKM_GetFile:
                        this.HostCmdGetFile();
                        break;

                    case CommandCode.BKM_GetFileData:
                        this.HostCmdGetFileData();
                        break;

                    case CommandCode.DeleteFile:
                        this.HostCmdDeleteFile2();
                        break;

                    case CommandCode.BeginBackupSession:
                    case CommandCode.SaveFileRequest:
                    case CommandCode.SaveFileResume:
                    case CommandCode.SaveFileBlockMode:
                    case CommandCode.BeginSaveFileAck:
                    case CommandCode.SaveFileCancel:
                    case CommandCode.SaveFileChunk:
                    case CommandCode.BlockRequest:
                    case CommandCode.SaveBlock:
                    case CommandCode.SaveSendComplete:
                    case CommandCode.SaveSendFinal:
                    case CommandCode.SaveFileDone:
                    case CommandCode.EndBackupSession:
                    case CommandCode.SaveSessionComplete:
                        this.HostCmdSaveFile2();
                        break;

                    default:
                        this.SendMessage(this.ResponseMessage.MakeErrorFrom(new MyAppException(9002, string.Format("{0}Unknown command {1}.", this.HostErrorPrefix, Message2.CmdString(cmd)))));
                        break;
                }
            }
        }

        /// <summary>
        /// A host session past authentication, or, on a client's own link, the client session.
        /// </summary>
        private bool IsSessionEstablished
        {
            get
            {
                Job state = this.SessionState;
                return state == Job.Svc_Serving || state == Job.Active || state == Job.JS_BR_Running;
            }
        }

        /// <summary>
        /// Starts receiving one file (save step 1). A resume request continues the file's
        /// unfinished temp copy when there is one: its CRC is recomputed in the background, and
        /// the reply waits for BeginSaveFileAck until it is ready. Otherwise a new temp file is
        /// made. The reply carries the status with the transfer method: direct for a local
        /// client, which hands over its prepared file, else standard bursts.
        /// </summary>
        protected void BeginSaveFile()
        {
            try
            {
                if (this.SaveStep != 0)
                {
                    this.SaveFileCleanup2();
                }
                this.CurrentFileStatus = this.RequestMessage.GetFileStatus();
                this.CurrentFileStatus.ArchiveType = (ushort)this.GetArchiveType2(this.CurrentFileStatus.TheArchiveType);
                this.IsFirstChunk = true;
                this.ChunkOffset = 0L;
                this.ActiveSave = null;
                if (0 != (this.CurrentFileStatus.Action & (ushort)FileAction.FA_Resume))
                {
                    this.ActiveSave = SharedSessions.Find2(this.Token, this.CurrentFileStatus.pFileName);
                }
                ushort action;
                if (this.ActiveSave != null)
                {
                    this.ActiveSave.AddOwner2(this.Token);
                    long received = FileIoManager.GetFileSize(this.ActiveSave.TmpFileName);
                    this.CurrentFileStatus.SeekOffset = (ulong)received;
                    if (this.HostTransformMode)
                    {
                        this.ActiveSave.HostFile = new HostFile(this.CurrentFileStatus.pFileName, this.ActiveSave.TmpFileName, this.NativeArchiveName, null);
                    }
                    else
                    {
                        this.PendingChecksum = new ThreadedHostFile();
                        this.PendingChecksum.QueueRecalcCrc(this.ActiveSave.TmpFileName, received, false);
                    }
                    action = (ushort)FileAction.FA_Resume;
                }
                else
                {
                    string tmpFileName = FileIoManager.GetTempFileName2(Settings.CurrentSettings.SystemSettings.TmpDir);
                    this.ActiveSave = SharedSessions.Add2(this.Token, this.CurrentFileStatus.pFileName, tmpFileName);
                    this.CurrentFileStatus.SeekOffset = 0L;
                    if (this.HostTransformMode)
                    {
                        this.ActiveSave.HostFile = new HostFile(this.CurrentFileStatus.pFileName, tmpFileName, this.NativeArchiveName, null);
                        this.ActiveSave.HostFile.BeginEncrypt();
                    }
                    action = 0;
                }
                if (this.DirectTransferMode)
                {
                    action |= (ushort)FileAction.FA_BackupAlgDirect;
                }
                else
                {
                    action |= (ushort)FileAction.FA_BackupAlgStd;
                }
                this.CurrentFileStatus.Action = action;
                this.SaveStep = 1;
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::BeginSaveFile(): {1} {2}", this.ConnectionName, this.CurrentFileStatus.Dump(), this.ActiveSave.Describe());
                this.ResponseMessage = this.RequestMessage.CreateResponseWith("Msg_FileStatus", this.CurrentFileStatus);
                // A resume waits for the ack: it takes the recomputed CRC, or, in transform mode,
                // readies the host file to go on encrypting.
                this.ResponseMessage.ResponseDone = (0 == (action & (ushort)FileAction.FA_Resume));
            }
            catch (MyAppException)
            {
                this.SaveFileCleanup2();
                throw;
            }
            catch (Exception exception)
            {
                this.SaveFileCleanup2();
                throw new MyAppException(3254, BackupErrorPrefix, exception);
            }
        }

        /// <summary>
        /// Opens the zip master at pArchiveName, keeping it when it is the one already open.
        /// </summary>
        protected void OpenMasterArchive(string pArchiveName)
        {
            if (this.MasterArchive != null && string.Compare(this.MasterArchive.ArchiveName, pArchiveName, true) == 0)
            {
                return;
            }
            this.ReleaseZipMaster();
            TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::OpenMasterArchive(): {1}", this.ConnectionName, pArchiveName);
            this.MasterArchive = new ZipArchiver(pArchiveName);
        }

        /// <summary>
        /// Lists the archive as a burst of one file status per message, at most Action records
        /// per request. A burst that stops at the limit ends partial, and the client's repeat of
        /// the request continues the same listing; the last burst ends complete.
        /// </summary>
        protected void HostCmdViewArchive()
        {
            MyAppException exception = null;
            try
            {
                Msg_FileStatus request = this.RequestMessage.GetFileStatus();
                request.ArchiveType = (ushort)this.GetArchiveType2(request.TheArchiveType);
                this.LastFileStatus = request;
                if (this.EntryEnumerator == null)
                {
                    if (this.CurrentArchiveType == ArchiveTypes.Packed)
                    {
                        throw new MyAppException(3240, string.Format("{0}, listing not supported for {1} archives.", ArchiveErrorPrefix, this.CurrentArchiveType));
                    }
                    ArrayList files = new ArrayList();
                    this.ArchiveDirectory = new DirectoryInfo(this.ArchiveFolder);
                    if (this.CurrentArchiveType == ArchiveTypes.Zip)
                    {
                        this.OpenMasterArchive(this.GetArchivePath(request.pArchiveName));
                        files.AddRange(this.MasterArchive.ListEntries());
                    }
                    else if (this.ArchiveDirectory.Exists)
                    {
                        this.CollectArchiveFiles(this.ArchiveDirectory, true, files);
                    }
                    this.ArchiveEntries = files.ToArray();
                    this.EntryEnumerator = this.ArchiveEntries.GetEnumerator();
                    TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]MsgHandler::ViewArchive(): {1} files in {2}.", this.ConnectionName, this.ArchiveEntries.Length.ToString("N0"), this.ArchiveFolder);
                }
                int limit = (request.Action > 0) ? request.Action : 1;
                this.SendBurst2(this.RequestMessage, new HostMessageService.CommandHandler(this.FillArchiveBurst), new TaggedCount(limit));
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                exception = new MyAppException(3239, ArchiveErrorPrefix, otherException);
            }
            if (exception != null)
            {
                this.EntryEnumerator = null;
            }
            this.SendReply(exception);
        }

        /// <summary>
        /// Adds the files under folder, sorted by name and each folder's files before its
        /// subfolders. The version folders at the archive root hold older copies and are skipped.
        /// </summary>
        private void CollectArchiveFiles(DirectoryInfo folder, bool isRoot, ArrayList files)
        {
            FileInfo[] folderFiles = folder.GetFiles();
            Array.Sort(folderFiles, this.NameComparer);
            files.AddRange(folderFiles);
            DirectoryInfo[] subFolders = folder.GetDirectories();
            Array.Sort(subFolders, this.NameComparer);
            foreach (DirectoryInfo subFolder in subFolders)
            {
                if (isRoot && subFolder.Name.StartsWith(Settings.CurrentSettings.HostSettings.VersionFolderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                this.CollectArchiveFiles(subFolder, false, files);
            }
        }

        /// <summary>
        /// Burst fill for the listing: one file status per message. Returns BurstPartial with
        /// the last record the limit allows, and BurstComplete once no file is left.
        /// </summary>
        protected int FillArchiveBurst(Message2 message, object state)
        {
            TaggedCount quota = (TaggedCount)state;
            if (this.EntryEnumerator == null || !this.EntryEnumerator.MoveNext())
            {
                this.EntryEnumerator = null;
                return (int)SubCommand.BurstComplete;
            }
            Msg_FileStatus status = new Msg_FileStatus();
            status.ArchiveType = (ushort)this.CurrentArchiveType;
            status.FileStatus = (ushort)FileStatusValues.Found;
            FileEntry entry = this.EntryEnumerator.Current as FileEntry;
            if (entry != null)
            {
                // A zip entry is the one version the archive keeps.
                QFileVersionInfo version = new QFileVersionInfo();
                status.pFileName = entry.FileName;
                status.FileSize = version.FileSize = entry.FileSize;
                status.FileAttributes = version.FileAttributes = entry.FileAttributes;
                status.pFileTimeStamp = version.pModDateUtc = entry.Timestamp;
                status.FileVersionItems = new QFileVersionInfo[] { version };
            }
            else
            {
                FileInfo file = (FileInfo)this.EntryEnumerator.Current;
                status.pFileName = this.GetNativeClientFileName2(file.FullName);
                status.FileSize = (ulong)file.Length;
                status.FileAttributes = (uint)file.Attributes;
                status.pFileTimeStamp.DT = FileIoManager.GetFileTimestamp(file, true);
                FileVersionArchive archive = this.ResolveArchive(status.pFileName, (int)this.LastFileStatus.MaxVersions, this.LastFileStatus.UseDriveSpecifier, this.LastFileStatus.UseLastWriteTime);
                status.FileVersionItems = archive.ListVersions(this.LastFileStatus.VersioningMethod > 0);
            }
            message.SetPayload(Message2.ToXmlBytes("Msg_FileStatus", status));
            quota.Count = quota.Count - 1;
            return (quota.Count > 0) ? 0 : (int)SubCommand.BurstPartial;
        }

        /// <summary>
        /// Opens the requested version of a file for restore and replies with its status. The
        /// version index is a position in the file's version list. A zip archive sends its
        /// master. The data follows with GetFileData, or a local client takes the stream's file.
        /// </summary>
        protected void HostCmdGetFile()
        {
            MyAppException exception = null;
            try
            {
                Msg_FileStatus status = this.RequestMessage.GetFileStatus();
                status.ArchiveType = (ushort)this.GetArchiveType2(status.TheArchiveType);
                this.LastFileStatus = status;
                if (this.RestoreStream != null)
                {
                    this.RestoreStream.Close();
                    this.RestoreStream = null;
                }
                string path;
                if (this.CurrentArchiveType == ArchiveTypes.Zip || this.CurrentArchiveType == ArchiveTypes.Packed)
                {
                    path = this.GetArchivePath(status.pArchiveName);
                    status = this.BuildFileStatus(status);
                    status.Action = this.LastFileStatus.Action;
                    this.LastFileStatus = status;
                }
                else
                {
                    FileVersionArchive archive = this.ResolveArchive(status.pFileName, (int)status.MaxVersions, status.UseDriveSpecifier, status.UseLastWriteTime);
                    QFileVersionInfo[] versions = archive.ListVersions(true);
                    if (status.VersionIndex >= versions.Length)
                    {
                        throw new MyAppException(3354, string.Format("File {0} not found in archive.", status.pFileName));
                    }
                    QFileVersionInfo version = versions[status.VersionIndex];
                    path = archive.GetVersionPath(version.Version);
                    status.FileStatus = (ushort)FileStatusValues.Found;
                    status.FileAttributes = version.FileAttributes;
                    status.pFileTimeStamp.DT = version.ModDateUtc;
                }
                this.RestoreStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                status.FileSize = (ulong)this.RestoreStream.Length;
                TraceLog.WriteSwitch(TraceLog.MsgHandlerSwitch, this.GetTraceLevel(QTraceLevel.Verbose), "[{0}]MsgHandler::GetFile(): {1} from {2}", this.ConnectionName, status.Dump(), path);
                this.ResponseMessage = this.RequestMessage.CreateResponseWith("Msg_FileStatus", status);
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                exception = new MyAppException(3239, ArchiveErrorPrefix, otherException);
            }
            this.SendReply(exception);
        }

        /// <summary>
        /// Sends the open restore file in bursts of the payload count the GetFile request named;
        /// the client asks again after each partial burst. The file is closed once sent.
        /// </summary>
        protected void HostCmdGetFileData()
        {
            MyAppException exception = null;
            try
            {
                if (this.RestoreStream == null)
                {
                    throw new MyAppException(3239, string.Format("{0}, no file open for restore.", ArchiveErrorPrefix));
                }
                int count = (this.LastFileStatus != null && this.LastFileStatus.Action > 0) ? this.LastFileStatus.Action : 1;
                int result = this.SendBurst2(this.RequestMessage, new HostMessageService.CommandHandler(this.FillRestoreBurst), new TaggedCount(count));
                if (result == (int)SubCommand.BurstComplete)
                {
                    this.RestoreStream.Close();
                    this.RestoreStream = null;
                }
            }
            catch (MyAppException appException)
            {
                exception = appException;
            }
            catch (Exception otherException)
            {
                exception = new MyAppException(3239, ArchiveErrorPrefix, otherException);
            }
            this.SendReply(exception);
        }

        /// <summary>
        /// Sends the response, or, after a failed command, the error named as the host's.
        /// </summary>
        private void SendReply(MyAppException exception)
        {
            if (exception != null)
            {
                exception.Message = this.HostErrorPrefix + exception.Message;
                this.ResponseMessage = this.ResponseMessage.MakeErrorFrom(exception);
            }
            this.SendMessage(this.ResponseMessage);
        }
    }
}
