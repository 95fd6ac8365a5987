/*
 * Carries out the application's file-system work: existence, size and timestamp checks, disk-space
 * tests, deletes, copies and moves, temp files, downloads, shadow copies, version rotation and CRC
 * recalculation. The static helpers do their work on the calling thread. Each one either falls
 * back to a quiet default or throws a MyAppException whose number tells where it failed. The
 * instance methods store a command and its arguments in protected fields, start the job through
 * the JobThread base with StartJob2 and can wait for it. JobHandler then reads those same fields
 * and hands the work to the static helpers. Because the fields hold one command, each queueing
 * call overwrites what the previous one left, while the temp-name counter and its lock are shared
 * by every instance.
 */
namespace App.Messaging
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    internal partial class FileIoManager : JobThread
    {
        /// <summary>
        /// At 1,000 ms a second, 10,800,000 ms comes to three hours.
        /// </summary>
        public const int DefaultTimeoutMs = 10800000;
        /// <summary>
        /// How long CopyOrMove waits for another process to release a destination file.
        /// </summary>
        public const int UnlockWaitMs = 5000;
        /// <summary>
        /// Lock for TempFileCounter; the static constructor creates it and GetTempFileName2 holds
        /// it while incrementing and formatting the counter, so concurrent callers in this process
        /// get distinct names.
        /// </summary>
        protected static object SyncRoot;
        protected static MethodInfo ReflectedMethod;
        /// <summary>
        /// Process-wide counter behind the ts####.tmp names from GetTempFileName2; it starts at 0
        /// in the static constructor and is only changed under SyncRoot.
        /// </summary>
        protected static int TempFileCounter;
        /// <summary>
        /// Command and the path, stream, progress, CRC and archive fields below are written by the
        /// queueing instance methods and read by JobHandler, so an instance holds the arguments of
        /// one command at a time.
        /// </summary>
        protected FileIoCommand Command;
        /// <summary>
        /// Delegate that SetProgressInfo registers on ProgressInfo; JobHandler's finally removes it
        /// and sets the field back to null.
        /// </summary>
        protected QProgressInfo.QProgressCallback ProgressCallback;
        protected object CrcContext;
        protected QProgressInfo ProgressInfo;
        /// <summary>
        /// Only CopyFromStream sets this; JobHandler clears the reference when the job ends, and
        /// the stream itself is closed by CopyOrMove's block copy.
        /// </summary>
        protected FileStream SourceStream;
        protected string SourcePath;
        protected string DestinationPath;
        protected string ScratchPath;
        /// <summary>
        /// Path of the last completed download; a later download or ClearTempFile deletes that file
        /// before the field changes.
        /// </summary>
        protected string TempFilePath;
        protected FileVersionArchive VersionInfo;

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool FileExists(string pFileItemName)
        {
            // Any exception leaves the result false, so a name that can't be checked reads as a
            // missing file rather than an error.
            bool exists = false;
            try
            {
                exists = File.Exists(pFileItemName);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
            }
            return exists;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool PathExists(string pFileItemName)
        {
            bool exists;
            // CPath.IsDir picks the test: a directory path goes to Directory.Exists, which is
            // false for a file of that name, and anything else to FileExists.
            if (CPath.IsDir(pFileItemName))
            {
                exists = Directory.Exists(pFileItemName);
            }
            else
            {
                exists = FileExists(pFileItemName);
            }
            return exists;
        }

        public static long GetFileSize(string fileName)
        {
            // A missing file makes FileInfo.Length throw, which lands in the handlers below, so 0
            // means empty, missing or unreadable alike.
            long length = 0L;
            try
            {
                length = new FileInfo(fileName).Length;
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
            }
            return length;
        }

        public static DateTime GetFileTimestamp(string fileName, [MarshalAs(UnmanagedType.U1)] bool utc)
        {
            // A default DateTime is returned only when building the FileInfo fails, for example on
            // an invalid path; failures while reading the time return the minimum from the
            // overload below instead.
            DateTime result = new DateTime();
            try
            {
                DateTime time = GetFileTimestamp(new FileInfo(fileName), utc);
                return time;
            }
            catch (Exception exception)
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::FileTimestamp(): Exception File:{0} {1}", fileName, MyAppException.DumpException(exception, TraceLog.UtilSwitch));
            }
            return result;
        }

        public static DateTime GetFileTimestamp(FileInfo file, [MarshalAs(UnmanagedType.U1)] bool utc)
        {
            // Fallback if reading the time throws. For a missing file .NET returns the file-time
            // base value instead of throwing, so this fallback covers errors such as denied
            // access.
            DateTime minFileTimestamp = QDateTime.m_MinFileTimestamp;
            try
            {
                if (utc)
                {
                    minFileTimestamp = file.LastWriteTimeUtc;
                }
                else
                {
                    minFileTimestamp = file.LastWriteTime;
                }
            }
            catch (Exception exception)
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::FileTimestamp(): Exception File:{0} {1}", file.FullName, MyAppException.DumpException(exception, TraceLog.UtilSwitch));
            }
            return minFileTimestamp;
        }

        public static void SetFileTimestamp(string fileName, DateTime timestamp, [MarshalAs(UnmanagedType.U1)] bool utc)
        {
            try
            {
                QDateTime time = new QDateTime(timestamp);
                // A timestamp QDateTime rejects for files is replaced by m_MinFileTimestamp before
                // it reaches the file system; any failure, such as a missing file, is swallowed.
                if (!time.IsValidFileTimestamp())
                {
                    time.DT = QDateTime.m_MinFileTimestamp;
                }
                if (utc)
                {
                    File.SetLastWriteTimeUtc(fileName, time.DT);
                }
                else
                {
                    File.SetLastWriteTime(fileName, time.DT);
                }
            }
            catch (Exception)
            {
            }
        }

        public static long GetFreeDiskSpace(string fileName)
        {
            long diskFree = 0L;
            try
            {
                // The existing file's size counts as free because the copy and move paths delete
                // the destination before writing; with 10 GB free and a 2 GB old file the result
                // is 12 GB.
                long existingSize = 0L;
                if (SizeFormatter.IsNotEmpty(fileName))
                {
                    existingSize = GetFileSize(fileName);
                }
                // If GetDiskFree throws, diskFree stays 0, so CheckDiskSpace then fails any
                // positive requirement.
                diskFree = Win32Call.DiskManagement.GetDiskFree(fileName);
                diskFree += existingSize;
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Max, "FileIoMgr::DiskSpace(): File:{0}, Space:{1}", fileName, diskFree.ToString());
            }
            catch (Exception exception)
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::DiskSpace(): Exception File:{0} {1}", fileName, exception);
            }
            return diskFree;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckDiskSpace(string fileName, long requiredSize, int errorCode, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            StringBuilder builder;
            bool enoughSpace;
            long freeSpace = GetFreeDiskSpace(fileName);
            // Equal values pass: 500 bytes required with 500 free gives true.
            if (requiredSize > freeSpace)
            {
                enoughSpace = false;
            }
            else
            {
                enoughSpace = true;
            }
            // With Throw set the caller's errorCode is used, so each caller chooses the code;
            // CopyOrMove passes 10205.
            if (Throw && !enoughSpace)
            {
                builder = new StringBuilder();
                builder.AppendFormat("Insufficient disk space available for {0} ({1}).", fileName, SizeFormatter.FormatSize(requiredSize));
                builder.AppendFormat(" Free space: {0}", SizeFormatter.FormatSize(freeSpace));
                throw new MyAppException(errorCode, builder.ToString());
            }
            return enoughSpace;
        }

        public void CopyFromStream(FileStream source, string destination, QProgressInfo progress, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // The fields are set before StartJob2 so JobHandler finds the command and arguments in
            // place; source.Name fills SourcePath, which CopyOrMove uses for its messages and
            // sizes.
            this.Command = FileIoCommand.FIOC_CopyFileFromStream;
            this.SourceStream = source;
            this.SourcePath = source.Name;
            this.DestinationPath = destination;
            SetProgressInfo(progress);
            this.StartJob2();
            // With Throw false the call returns without waiting, and the check below throws only
            // if ErrorCode is already nonzero at that moment.
            if (Throw)
            {
                this.WaitForJobComplete2(10203);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        public void CopyFile(string source, string destination, QProgressInfo progress, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Same queueing pattern as CopyFromStream, but CopyOrMove opens the source by name.
            this.Command = FileIoCommand.FIOC_Cmd_CopyFile;
            this.SourcePath = source;
            this.DestinationPath = destination;
            SetProgressInfo(progress);
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10203);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        /// <summary>
        /// Runs the copy on the calling thread, without progress or the job machinery, so
        /// CopyOrMove's exceptions reach the caller directly.
        /// </summary>
        public static void CopyFile(string source, string destination)
        {
            CopyOrMove(true, source, (FileStream) null, destination, null);
        }

        public static FileStream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share)
        {
            string errorText;
            string shownName;
            FileStream stream = null;
            // Built up front so every handler below shares the same message.
            errorText = string.Format("Unable to open file {0}.", fileName);
            try
            {
                // Only read access is checked for an existing file first; other access modes go
                // straight to File.Open so FileMode can create the file.
                if (access == FileAccess.Read)
                {
                    if (!(SizeFormatter.IsNotEmpty(fileName) && FileExists(fileName)))
                    {
                        if (SizeFormatter.IsNotEmpty(fileName))
                        {
                            shownName = fileName;
                        }
                        else
                        {
                            shownName = string.Empty;
                        }
                        // Raised inside the try, so it passes through the handlers below before
                        // reaching the caller.
                        throw new MyAppException(10244, string.Format("Unable to open file {0}.", shownName));
                    }
                }
                // An IOException from this open, such as a sharing violation or
                // FileNotFoundException, is swallowed and null is returned, so callers must allow
                // for a null stream.
                stream = File.Open(fileName, mode, access, share);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException exception)
            {
                throw new MyAppException(10245, errorText, exception);
            }
            catch (System.Security.SecurityException exception2)
            {
                throw new MyAppException(10247, errorText, exception2);
            }
            catch (ArgumentException exception3)
            {
                throw new MyAppException(10247, errorText, exception3);
            }
            catch (Exception exception4)
            {
                throw new MyAppException(10243, errorText, exception4);
            }
            return stream;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsFileLocked(string pFileName)
        {
            FileStream stream;
            // Probes by opening with FileShare.None, which fails with an IOException while any
            // other handle is open on the file.
            bool locked = false;
            stream = null;
            try
            {
                // An empty or missing name counts as not locked. A file deleted between this check
                // and the open raises FileNotFoundException, an IOException, and so counts as
                // locked.
                if (SizeFormatter.IsNotEmpty(pFileName) && FileExists(pFileName))
                {
                    stream = File.Open(pFileName, FileMode.Open, FileAccess.Read, FileShare.None);
                }
            }
            catch (IOException)
            {
                // Only IOException marks the file locked; any other exception, such as
                // UnauthorizedAccessException, propagates to the caller.
                locked = true;
            }
            finally
            {
                // The probe handle is closed at once so the check itself doesn't keep the file
                // open.
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return locked;
        }

        public static FileAttributes GetFileAttributes(string fileName, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Zero, no flags, is what a swallowed failure returns, so with Throw false a missing
            // file and a file with no attributes look the same.
            FileAttributes attributes = (FileAttributes) 0;
            try
            {
                // Both checks sit inside the try, so their exceptions also pass through the
                // handlers below. With Throw false neither check stops the call and
                // File.GetAttributes decides the outcome.
                if (!SizeFormatter.IsNotEmpty(fileName) && Throw)
                {
                    throw new MyAppException(10239, "FileIoMgr::GetAttributes(): missing file.");
                }
                if (!File.Exists(fileName) && Throw)
                {
                    throw new MyAppException(10240, string.Format("FileIoMgr::GetAttributes(): File {0} not found.", fileName));
                }
                attributes = File.GetAttributes(fileName);
            }
            catch (ArgumentException exception)
            {
                if (Throw)
                {
                    throw new MyAppException(10241, string.Format("FileIoMgr::GetAttributes(): Unable to obtain attributes for file {0} not found.", fileName), exception);
                }
            }
            catch (Exception exception2)
            {
                if (Throw)
                {
                    throw new MyAppException(10242, string.Format("FileIoMgr::GetAttributes(): Unable to obtain attributes for file {0} not found.", fileName), exception2);
                }
            }
            return attributes;
        }

        public static void DeleteFile2(string fileName)
        {
            ForceDeleteFile(fileName, true);
        }

        public static void ForceDeleteFile(string fileName, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            FileAttributes attributes = default(FileAttributes);
            FileAttributes newAttributes = default(FileAttributes);
            // An empty name or a missing file makes the delete a no-op, even with Throw set.
            if (SizeFormatter.IsNotEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    attributes = GetFileAttributes(fileName, Throw);
                    // File.Delete refuses a read-only file with UnauthorizedAccessException, so
                    // the flag is cleared first; 0x21, ReadOnly plus Archive, becomes 0x20.
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        newAttributes = attributes & ~FileAttributes.ReadOnly;
                        File.SetAttributes(fileName, newAttributes);
                    }
                }
                catch (MyAppException)
                {
                    // With Throw false an attribute failure doesn't stop the delete attempt below.
                    if (Throw)
                    {
                        throw;
                    }
                }
                catch (ArgumentException exception)
                {
                    if (Throw)
                    {
                        // The message gives the attributes before and after the clear in hex;
                        // newAttributes stays 0 if the failure came before it was computed.
                        throw new MyAppException(10223, string.Format("FileIoMgr::DeleteFile(): Error deleting {0}. Attr 0x{1}->0x{2}", fileName, attributes.ToString("X"), newAttributes.ToString("X")), exception);
                    }
                }
                catch (Exception exception2)
                {
                    if (Throw)
                    {
                        throw new MyAppException(10224, string.Format("FileIoMgr::DeleteFile(): Error deleting {0}. Attr 0x{1}->0x{2}", fileName, attributes.ToString("X"), newAttributes.ToString("X")), exception2);
                    }
                }
                try
                {
                    // File.Delete raises no error for a missing file, so a file removed since the
                    // check above goes through quietly.
                    File.Delete(fileName);
                }
                catch (UnauthorizedAccessException exception3)
                {
                    if (Throw)
                    {
                        throw new MyAppException(10218, string.Format("FileIoMgr::DeleteFile(): Error deleting {0}.", fileName), exception3);
                    }
                }
                catch (Exception exception4)
                {
                    if (Throw)
                    {
                        throw new MyAppException(10219, string.Format("FileIoMgr::DeleteFile(): Error deleting {0}.", fileName), exception4);
                    }
                }
            }
        }

        /// <summary>
        /// Works on the calling thread; when srcFileStrm is given it is read instead of opening
        /// srcFile, and progress, if not null, receives byte totals during the block copy.
        /// </summary>
        public static void CopyOrMove([MarshalAs(UnmanagedType.U1)] bool Copy, string srcFile, FileStream srcFileStrm, string destFile, QProgressInfo progress)
        {
            string operation;
            string description;
            string createError;
            bool failed;
            // Taken first so the closing trace's time covers the checks and deletes as well as the
            // copy.
            DateTime startTime = DateTime.Now;
            if (Copy)
            {
                operation = "copy";
            }
            else
            {
                operation = "move";
            }
            description = string.Format("{0} of {1} to {2}", operation, srcFile, destFile);
            // The size here is only for the text; a source that can't be measured is shown as 0.
            description = string.Format("{0} ({1})", description, SizeFormatter.FormatSize(GetFileSize(srcFile)));
            // Message for the destination-open failures below, built before the work so it names
            // the operation.
            createError = string.Format("Error trying to create destination file during {0}.", description);
            // Set only by errors in the block copy; it makes the finally delete the partial
            // destination and stops a move from deleting its source.
            failed = false;
            // Names are compared ignoring case, so copying or moving a file onto itself does
            // nothing at all: no check, no delete and no trace.
            if (string.Compare(srcFile, destFile, true) != 0)
            {
                long sourceSize = GetFileSize(srcFile);
                // The source size, 0 if unreadable, is tested against the free space at destFile
                // plus any old file there; a shortage throws 10205 before anything changes.
                CheckDiskSpace(destFile, sourceSize, 10205, true);
                // The destination is removed up front, after waiting for other processes to let go
                // of it, so both paths below write a fresh file; DeleteFile2 throws if it can't be
                // removed.
                WaitForUnlock(destFile);
                DeleteFile2(destFile);
                // Volumes are compared ignoring case, so a move within one volume can take the
                // rename path below.
                bool crossVolume = string.Compare(CPath.GetVolume(srcFile), CPath.GetVolume(destFile), true) != 0;
                // Rename only for a move within one volume with no stream given; every copy and
                // any cross-volume or stream move takes the block copy.
                if (!Copy && !crossVolume && srcFileStrm == null)
                {
                    try
                    {
                        File.Move(srcFile, destFile);
                        // After the rename, polls every 1 ms for up to 100 ms until the source
                        // name disappears; if it is still there, only a trace line is written and
                        // the move still counts as done.
                        CountdownTimer moveTimer = new CountdownTimer(100.0);
                        bool stillPresent = false;
                        while (!moveTimer.Done && File.Exists(srcFile))
                        {
                            Thread.Sleep(1);
                        }
                        stillPresent = File.Exists(srcFile);
                        if (stillPresent)
                        {
                            TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Info, "FileIoMgr::CopyMove(): Src file for move {0}->{1} is still present.", srcFile, destFile);
                        }
                    }
                    catch (UnauthorizedAccessException exception4)
                    {
                        throw new MyAppException(10212, string.Format("FileIoMgr::CopyMove(): Error in {0}.", description), exception4);
                    }
                    catch (PathTooLongException exception5)
                    {
                        throw new MyAppException(10220, string.Format("FileIoMgr::CopyMove(): Error in {0}.", description), exception5);
                    }
                    catch (Exception exception)
                    {
                        // The size in this message is measured again at the time of failure, after
                        // the rename attempt.
                        throw new MyAppException(10217, string.Format("FileIoMgr::CopyMove(): Error in {0} ({1}).", description, SizeFormatter.FormatSize(GetFileSize(srcFile))), exception);
                    }
                }
                else
                {
                    FileStream destStream = null;
                    try
                    {
                        // FileMode.Create creates or truncates, and FileShare.None keeps other
                        // processes out while the copy runs.
                        destStream = File.Open(destFile, FileMode.Create, FileAccess.Write, FileShare.None);
                    }
                    catch (UnauthorizedAccessException exception7)
                    {
                        throw new MyAppException(10211, createError, exception7);
                    }
                    catch (PathTooLongException exception8)
                    {
                        throw new MyAppException(10220, createError, exception8);
                    }
                    catch (IOException exception9)
                    {
                        throw new MyAppException(10254, createError, exception9);
                    }
                    catch (Exception exception2)
                    {
                        throw new MyAppException(10236, createError, exception2);
                    }
                    try
                    {
                        // A passed-in stream is read from its current position; only a null stream
                        // makes this method open srcFile, with FileShare.Read so other readers can
                        // continue.
                        if (srcFileStrm == null)
                        {
                            srcFileStrm = File.Open(srcFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                    }
                    catch (Exception exception3)
                    {
                        // The destination is already open at this point, so it is closed before
                        // the error leaves.
                        if (destStream != null)
                        {
                            destStream.Close();
                        }
                        throw new MyAppException(10237, string.Format("Error trying to open source file during {0}.", description), exception3);
                    }
                    long totalBytesRead = 0L;
                    int blocksRead = 0;
                    // Stage records how far the copy got for the error text: it reaches 4 after
                    // setup, and each block raises it to 5 while writing and drops it back to 4,
                    // so a write failure reports Stage:5 and a read failure Stage:4.
                    int stage = 0;
                    try
                    {
                        try
                        {
                            stage++;
                            // A 32 KB buffer (0x8000 = 32,768 bytes) serves each read and write.
                            byte[] buffer = new byte[0x8000];
                            buffer.Initialize();
                            stage++;
                            // Progress is reported at most once per 250 ms of copying, not once
                            // per block.
                            CountdownTimer progressTimer = new CountdownTimer(250.0);
                            stage++;
                            if (progress != null)
                            {
                                // Total is set to the stream's length before the first block is
                                // read.
                                progress.Total.Count = srcFileStrm.Length;
                            }
                            stage++;
                            while (true)
                            {
                                // A read of 0 bytes marks the end of the stream and ends the loop.
                                int bytesRead = srcFileStrm.Read(buffer, 0, buffer.Length);
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                stage++;
                                try
                                {
                                    destStream.Write(buffer, 0, bytesRead);
                                }
                                catch (IOException exception10)
                                {
                                    // A write IOException, such as a full disk, becomes 10253; the
                                    // MyAppException handler below passes it on unchanged so it
                                    // isn't rewrapped as 10238.
                                    failed = true;
                                    StringBuilder writeError = new StringBuilder();
                                    writeError.AppendFormat("An error occurred in {0}.", description);
                                    writeError.AppendFormat(" Stage:{0}", stage.ToString());
                                    writeError.AppendFormat(" BlocksRead:{0}", blocksRead.ToString());
                                    writeError.AppendFormat(" TotalBytesRead:{0}", totalBytesRead.ToString("N0"));
                                    throw new MyAppException(10253, writeError.ToString(), exception10);
                                }
                                // Counters are updated only after a successful write, so an error
                                // text gives what was fully copied.
                                totalBytesRead += bytesRead;
                                blocksRead++;
                                // When the 250 ms timer has run out it is restarted and Processed
                                // gets the running total before the callback; a copy that finishes
                                // within 250 ms reports no progress from the loop.
                                if ((progress != null) && progressTimer.Done)
                                {
                                    progressTimer.Restart();
                                    progress.Processed.Count = totalBytesRead;
                                    progress.DoProgressCallback(true);
                                }
                                stage--;
                            }
                        }
                        catch (ArchiveException)
                        {
                            // ArchiveException passes through as it is, but the partial
                            // destination is still removed.
                            failed = true;
                            throw;
                        }
                        catch (MyAppException)
                        {
                            throw;
                        }
                        catch (Exception exception)
                        {
                            // Any other failure, such as a read error, is wrapped as 10238 with
                            // the stage and counts.
                            failed = true;
                            StringBuilder copyError = new StringBuilder();
                            copyError.AppendFormat("An error occurred in {0}.", description);
                            copyError.AppendFormat(" Stage:{0}", stage.ToString());
                            copyError.AppendFormat(" BlocksRead:{0}", blocksRead.ToString());
                            copyError.AppendFormat(" TotalBytesRead:{0}", totalBytesRead.ToString("N0"));
                            throw new MyAppException(10238, copyError.ToString(), exception);
                        }
                    }
                    finally
                    {
                        // Both streams are closed whatever happened, including a stream the caller
                        // passed in; a failed copy then has its destination deleted quietly, so
                        // the original error is the one that propagates.
                        if (srcFileStrm != null)
                        {
                            srcFileStrm.Close();
                        }
                        if (destStream != null)
                        {
                            destStream.Close();
                        }
                        if (failed)
                        {
                            ForceDeleteFile(destFile, false);
                        }
                    }
                    // The source of a streamed move is removed only after a successful copy. An
                    // ArchiveException is thrown on before this, so the source is kept.
                    if (!Copy && !failed)
                    {
                        ForceDeleteFile(srcFile, true);
                    }
                }
                // The summary trace is guarded so that an error while building it can't turn a
                // finished copy or move into a failure.
                try
                {
                    TimeSpan elapsed = DateTime.Now - startTime;
                    StringBuilder summary = new StringBuilder(256);
                    summary.AppendFormat("FileIoMgr::CopyMove(): Completed {0}.", description);
                    summary.AppendFormat(" Sz:{0}", SizeFormatter.FormatSize(GetFileSize(srcFile)));
                    // Example: 90 seconds elapsed gives Time:1.50 min.
                    double minutes = elapsed.TotalMinutes;
                    summary.AppendFormat(" Time:{0} min", minutes.ToString("0.00"));
                    TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, summary.ToString());
                }
                catch (Exception exception6)
                {
                    new MyAppException(10252, "FileIoMgr::CopyMove()", exception6);
                }
            }
        }

        public void MoveFile(string source, string destination, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Queues a move for JobHandler, which runs it through CopyOrMove with Copy false.
            this.Command = FileIoCommand.FIOC_MoveFile;
            this.SourcePath = source;
            this.DestinationPath = destination;
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10201);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        public static void MoveFile(string source, string destination)
        {
            // Synchronous move on the caller's thread; the rename path applies when both names are
            // on the same volume.
            CopyOrMove(false, source, (FileStream) null, destination, null);
        }

        public static void MoveFile(string source, string destination, QProgressInfo progress)
        {
            CopyOrMove(false, source, (FileStream) null, destination, progress);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool VolumeExists2(string pFileName)
        {
            // Null or empty is a parameter error, 10225, rather than false. Otherwise only the
            // root is tested, so D:\missing\file.txt gives true whenever D:\ exists.
            if ((pFileName != null) && (pFileName.Length != 0))
            {
                return Directory.Exists(new DirectoryInfo(pFileName).Root.FullName);
            }
            throw new MyAppException(10225, "FileIoMgr::VolumeExists(): bad parameter");
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool DirectoryExists(string pDirName)
        {
            bool exists = false;
            try
            {
                exists = Directory.Exists(pDirName);
            }
            catch (Exception)
            {
            }
            return exists;
        }

        public static FileInfo[] GetFiles(string pathSpec)
        {
            FileInfo[] files = null;
            string pattern;
            DirectoryInfo folder;
            // The folder is taken outside the try, so an exception from CPath.GetPath is not
            // wrapped as 10229.
            string folderPath = CPath.GetPath(pathSpec);
            try
            {
                folder = new DirectoryInfo(folderPath);
                // The last path segment is the search pattern: for C:\logs\*.txt it is *.txt, and
                // an empty pattern lists every file in the folder.
                pattern = Path.GetFileName(pathSpec);
                if (SizeFormatter.IsNotEmpty(pattern))
                {
                    files = folder.GetFiles(pattern);
                }
                else
                {
                    files = folder.GetFiles();
                }
            }
            catch (Exception exception)
            {
                throw new MyAppException(10229, string.Format("Unable to access folder {0}.", folderPath), exception);
            }
            return files;
        }

        public static void LogMessage(string message)
        {
            TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "{0}", message);
        }

        public static void CopyLockedFile2(string source, string destination)
        {
            try
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::CopyLockedFile(): Entry, shadow copy file {0}->{1}.", source, destination);
                // The source's volume is passed along with both paths; any nonzero return is
                // treated as a failure code.
                int code = ShadowInterface.ShadowCopyFile(CPath.GetVolume(source), source, destination);
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::CopyLockedFile(): Shadow return. File={0}, Code=0x{1}.", source, code.ToString("X"));
                if (code != 0)
                {
                    // The partial destination is removed first; if that delete fails, its
                    // MyAppException replaces the shadow copy error.
                    DeleteFile2(destination);
                    string errorMessage = Win32Call.MiscWin32.GetWindowsErrorMessageStr(code);
                    // Code 112 gets a message with the source size and the free space reported for
                    // the source path; every other code gets the text GetWindowsErrorMessageStr
                    // gives for it. Both are marked with SetWarning.
                    if (code != 112)
                    {
                        throw new MyAppException(MyAppException.SetWarning(10227), string.Format("Shadow copy failure on file {0}, code:0x{1} {2}", source, code.ToString("X"), errorMessage));
                    }
                    StringBuilder builder = new StringBuilder(512);
                    builder.AppendFormat("Shadow copy failure on file {0}, size {1}.", source, SizeFormatter.FormatSize(GetFileSize(source)));
                    builder.AppendFormat(" Insufficient {0}, {1} available.", "temporary disk space", SizeFormatter.FormatSize(GetFreeDiskSpace(source)));
                    throw new MyAppException(MyAppException.SetWarning(10228), builder.ToString());
                }
            }
            catch (MyAppException)
            {
                // A MyAppException from above passes unchanged so its warning code survives;
                // anything else is wrapped as warning 10226 with only the inner message in the
                // text.
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(MyAppException.SetWarning(10226), string.Format("Shadow copy failure on file {0}, {1}", source, exception.Message), false);
            }
        }

        public void DownloadFile(string url, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Queues a download; JobHandler stores the resulting temp path in TempFilePath after
            // deleting an earlier one.
            this.Command = FileIoCommand.Cmd_DownloadFile;
            this.SourcePath = url;
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10210);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        public static string DownloadToTempFile(string url)
        {
            string path;
            int bytesRead;
            WebResponse response;
            path = string.Empty;
            response = null;
            try
            {
                string extension;
                string message;
                FileStream fileStream;
                long totalBytes;
                byte[] buffer;
                Stream responseStream;
                string statusText;
                try
                {
                    // The whole response body is streamed to disk in 1 MB blocks (0x100000 =
                    // 1,048,576 bytes).
                    response = WebRequest.Create(url).GetResponse();
                    responseStream = response.GetResponseStream();
                    int length = 0x100000;
                    buffer = new byte[0x100000];
                    buffer.Initialize();
                    totalBytes = 0L;
                    bytesRead = 0;
                    // GetTempFileName creates an empty file with a unique name in the temp folder;
                    // it is deleted here so the name can be used again, possibly with a new
                    // extension.
                    path = Path.GetTempFileName();
                    DeleteFile2(path);
                    extension = Path.GetExtension(url);
                    // GetExtension keeps the dot, so the limit of 3 admits .gz or .7z but not
                    // .zip, which keeps the .tmp name.
                    if ((extension.Length > 0) && (extension.Length <= 3))
                    {
                        path = CPath.SetExt(path, extension);
                    }
                    // FileMode.Create makes the file again at the chosen path.
                    fileStream = new FileStream(path, FileMode.Create);
                    while (true)
                    {
                        bytesRead = responseStream.Read(buffer, 0, length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        totalBytes += bytesRead;
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                    responseStream.Close();
                    fileStream.Close();
                }
                catch (WebException exception)
                {
                    WebExceptionStatus status = exception.Status;
                    statusText = exception.Status.ToString();
                    message = string.Format("Unable to download {0}. [{1}] {2}", url, statusText, exception.Message);
                    // ProtocolError, an HTTP error status from the server, gives 10208; other
                    // failures such as name resolution or timeouts give 10207.
                    if (status != WebExceptionStatus.ProtocolError)
                    {
                        throw new MyAppException(10207, message);
                    }
                    throw new MyAppException(10208, message);
                }
                catch (Exception exception3)
                {
                    throw new MyAppException(10209, string.Format("Unable to download {0}.", url), exception3);
                }
            }
            finally
            {
                // The response is closed on every path, failures included.
                if (response != null)
                {
                    response.Close();
                }
            }
            return path;
        }

        public static string GetTempFileName2(string folder)
        {
            string fileName = null;
            string errorText;
            try
            {
                if (SizeFormatter.IsNotEmpty(folder))
                {
                    // The increment and the formatting both happen under SyncRoot, so two threads
                    // never format the same value. X4 pads to at least four hex digits: 26 gives
                    // ts001A.tmp and 65536 gives ts10000.tmp.
                    Monitor.Enter(SyncRoot);
                    TempFileCounter++;
                    fileName = string.Format("ts{0}.tmp", TempFileCounter.ToString("X4"));
                    Monitor.Exit(SyncRoot);
                    fileName = CPath.MakeFullPath(folder, fileName);
                    // The file is created at once so the name is taken on disk; since the counter
                    // restarts at 0 in each process, FileMode.Create empties a leftover file of
                    // the same name.
                    OpenFile(fileName, FileMode.Create, FileAccess.Write, FileShare.None).Close();
                }
                else
                {
                    // Without a folder, the system temp folder and its own unique naming are used.
                    fileName = Path.GetTempFileName();
                }
            }
            catch (Exception exception)
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Warning, "FileIoMgr::GetTempFileName(): Exception {0}", MyAppException.DumpException(exception, TraceLog.UtilSwitch));
            }
            // An empty name at this point means no file was made, which is reported as 10255 with
            // the folder when one was given.
            if (!SizeFormatter.IsNotEmpty(fileName))
            {
                errorText = "FileIoMgr::GetTempFileName(): unable to create temp file.";
                if (SizeFormatter.IsNotEmpty(folder))
                {
                    errorText = string.Format("{0} Folder:{1}", errorText, folder);
                }
                throw new MyAppException(10255, errorText);
            }
            return fileName;
        }

        public void RecalcCrc2(CrcRecalcJob job, QProgressInfo progress, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // The job travels in CrcContext and is cast back in JobHandler; its m_pOutputCrc holds
            // the result once the job has run.
            this.Command = FileIoCommand.FIOC_RecalcCrc;
            this.CrcContext = job;
            SetProgressInfo(progress);
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10235);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        public static void RecalcCrcCore(CrcRecalcJob job, QProgressInfo progress)
        {
            try
            {
                // The output starts as a copy of the input CRC, whose Length is treated as the
                // number of bytes from m_StartSeekIndex it already covers, so only the rest is
                // read.
                job.m_pOutputCrc = new QCrc();
                job.m_pOutputCrc.Set(job.m_pInputCrc);
                // The range is m_Count bytes from m_StartSeekIndex, or to the end of the file when
                // m_Count is 0 or less. Example: start 100, count 0, file of 5,000 bytes and input
                // Length 4,900 leave nothing to do.
                if (((job.m_Count > 0L) && (job.m_pOutputCrc.Length == job.m_Count)) || ((job.m_Count <= 0L) && (job.m_pOutputCrc.Length == (job.Source.Length - job.m_StartSeekIndex))))
                {
                    TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::RecalcCrc(): recalc unnecessary.");
                    return;
                }
                // An input covering more than the requested count can't be cut back, so it is
                // cleared and the whole range is read again.
                if ((job.m_Count > 0L) && (job.m_pOutputCrc.Length > job.m_Count))
                {
                    job.m_pOutputCrc.Clear();
                    TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::RecalcCrc(): must perform full recalc.");
                }
                // Seeks past the part already covered: start 100 with input Length 400 seeks to
                // 500.
                job.Source.Seek(job.m_pOutputCrc.Length + job.m_StartSeekIndex, SeekOrigin.Begin);
                StringBuilder builder = new StringBuilder(0x100);
                builder.Append("FileIoMgr::RecalcCrc(): ");
                builder.AppendFormat(" {0}", job.Source.Name);
                builder.AppendFormat(" InputCrc:{0}", job.m_pInputCrc.Dump());
                builder.AppendFormat(" StartSeekIndex:{0}", job.m_StartSeekIndex.ToString("N0"));
                builder.AppendFormat(" Count:{0}", job.m_Count.ToString("N0"));
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, builder.ToString());
                int bytesRead;
                byte[] buffer = new byte[0x100000];
                buffer.Initialize();
                // With a count, remaining is what is still missing: count 1,000 minus 400 covered
                // gives 600. Without one, long.MaxValue lets the loop run until end of file.
                long remaining = (job.m_Count > 0L) ? (job.m_Count - job.m_pOutputCrc.Length) : long.MaxValue;
                while (remaining > 0L)
                {
                    if (job.m_Count > 0L)
                    {
                        // Each read is capped by the remaining count, so 600 remaining reads 600
                        // bytes rather than a full 1 MB block.
                        bytesRead = (int) Math.Min(remaining, (long) buffer.Length);
                    }
                    else
                    {
                        bytesRead = buffer.Length;
                    }
                    bytesRead = job.Source.Read(buffer, 0, bytesRead);
                    // A file shorter than the range ends the loop early, and the CRC then covers
                    // only the bytes that exist.
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                    remaining -= bytesRead;
                    job.m_pOutputCrc.UpdateCRC32(buffer, 0, bytesRead);
                    // The callback runs after every block, without the 250 ms throttle CopyOrMove
                    // uses.
                    if (progress != null)
                    {
                        progress.DoProgressCallback(true);
                    }
                }
            }
            catch (ArchiveException)
            {
                // ArchiveException and MyAppException pass through unchanged; other failures
                // become 10234 naming the stream.
                throw;
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new MyAppException(10234, string.Format("Error recalculating crc of  {0}.", job.Source.Name), exception);
            }
            TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::RecalcCrc(): done. {0}", job.m_pOutputCrc.Dump());
        }

        public void VersionFile(string fileName, FileVersionArchive archive, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Queues version rotation of fileName into the given archive for JobHandler.
            this.Command = FileIoCommand.Cmd_VersionFile;
            this.SourcePath = fileName;
            this.VersionInfo = archive;
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10206);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        public void ShadowCopy(string source, string destination, [MarshalAs(UnmanagedType.U1)] bool Throw)
        {
            // Queues a shadow copy, which JobHandler runs through CopyLockedFile2.
            this.Command = FileIoCommand.Cmd_ShadowCopy;
            this.SourcePath = source;
            this.DestinationPath = destination;
            this.StartJob2();
            if (Throw)
            {
                this.WaitForJobComplete2(10202);
            }
            if (this.ErrorCode != 0)
            {
                throw this.TakeLastError();
            }
        }

        protected int ProgressHook(QProgressInfo progress)
        {
            // Reached through the hook SetProgressInfo installs, so each progress report from a
            // running job calls CheckRunning(true); the return value is always 0.
            this.CheckRunning(true);
            return 0;
        }

        protected void ClearTempFile()
        {
            // DeleteFile2 throws if the file can't be removed, and TempFilePath then keeps the old
            // path.
            DeleteFile2(this.TempFilePath);
            this.TempFilePath = string.Empty;
        }

        /// <summary>
        /// A hook is added on every call; JobHandler removes it again when the job ends, so the
        /// progress object can be used on after the job.
        /// </summary>
        protected void SetProgressInfo(QProgressInfo progress)
        {
            this.ProgressInfo = progress;
            if (progress != null)
            {
                // A new delegate is made each time and kept, so JobHandler can remove exactly this
                // one.
                this.ProgressCallback = new QProgressInfo.QProgressCallback(ProgressHook);
                progress.AddHook(this.ProgressCallback);
            }
        }

        /// <summary>
        /// Runs the command the last queueing call stored. Errors are kept for the caller, who
        /// reaps them through WaitForJobComplete2, WaitReady or WaitWithProgress.
        /// </summary>
        protected override void JobHandler()
        {
            try
            {
                TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::JobHandler(): Start Cmd={0}, {1}->{2}", this.Command.ToString(), this.SourcePath, this.DestinationPath);
                switch (this.Command)
                {
                    case FileIoCommand.FIOC_CopyFileFromStream:
                        // Copies from the stream CopyFromStream stored; SourcePath is that
                        // stream's name.
                        CopyOrMove(true, this.SourcePath, this.SourceStream, this.DestinationPath, this.ProgressInfo);
                        break;

                    case FileIoCommand.FIOC_Cmd_CopyFile:
                        CopyOrMove(true, this.SourcePath, (FileStream) null, this.DestinationPath, this.ProgressInfo);
                        break;

                    case FileIoCommand.FIOC_MoveFile:
                        CopyOrMove(false, this.SourcePath, (FileStream) null, this.DestinationPath, this.ProgressInfo);
                        break;

                    case FileIoCommand.Cmd_VersionFile:
                        VersionFileCore(this.SourcePath, this.VersionInfo);
                        break;

                    case FileIoCommand.Cmd_ShadowCopy:
                        CopyLockedFile2(this.SourcePath, this.DestinationPath);
                        break;

                    case FileIoCommand.Cmd_DownloadFile:
                        // The file of an earlier download is removed before the new one is kept.
                        if (SizeFormatter.IsNotEmpty(this.TempFilePath))
                        {
                            ClearTempFile();
                        }
                        // The path is stored only on success, so a failed download leaves
                        // TempFilePath empty.
                        this.TempFilePath = DownloadToTempFile(this.SourcePath);
                        break;

                    case FileIoCommand.FIOC_RecalcCrc:
                        // The cast expects the CrcRecalcJob that RecalcCrc2 stored in CrcContext.
                        RecalcCrcCore((CrcRecalcJob) this.CrcContext, this.ProgressInfo);
                        break;

                    // FIOC_None, nFileIoCmds or any other value ends up here as 10204.
                    default:
                        throw new MyAppException(10204, string.Format("FileIoMgr::JobHandler(): unknown command {0}.", this.Command.ToString()));
                }
            }
            catch (MyAppException exception)
            {
                // A MyAppException is kept as it is, so its code reaches the caller unchanged.
                this.Error = exception;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception2)
            {
                // A thread abort is caught without recording an error; the runtime raises it again
                // after that handler, so the finally runs but the exit trace does not. Other
                // exceptions are wrapped as 10213 with the job's Name.
                this.Error = new MyAppException(10213, string.Format("FileIoMgr::JobHandler() {0}", this.Name), exception2);
            }
            finally
            {
                // The hook SetProgressInfo added checks this job, so it goes once the job ends.
                if ((this.ProgressInfo != null) && (this.ProgressCallback != null))
                {
                    this.ProgressInfo.RemoveHook(this.ProgressCallback);
                }
                this.ProgressCallback = null;
                // The reference is dropped so the instance holds no reference to the caller's
                // stream after the job.
                this.SourceStream = null;
            }
            TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::JobHandler(): {0} Exit.", this.Command.ToString());
        }

        /// <summary>
        /// Moves fileName in as the current version of the archive. The older copies each move
        /// up one version first, and the oldest one that MaxVersions allows is dropped; with a
        /// MaxVersions of 1 the current copy is only replaced.
        /// </summary>
        protected static void VersionFileCore(string fileName, FileVersionArchive archive)
        {
            string source;
            string target;
            // A MaxVersions of 0 or less falls back to DefaultMaxVersions.
            int maxVersions = (archive.MaxVersions > 0) ? archive.MaxVersions : FileVersionArchive.DefaultMaxVersions;
            int version = maxVersions - 1;
            // Work goes from the top slot down: the top one, maxVersions - 1, is deleted first, so
            // each lower slot's file moves into a slot just emptied and none is overwritten.
            if (version > FileVersionArchive.CurrentVersion)
            {
                // Throw is set, so a top version that can't be deleted stops the rotation before
                // any file has moved.
                ForceDeleteFile(archive.GetVersionPath(version), true);
                for (version = maxVersions - 2; version >= FileVersionArchive.CurrentVersion; version--)
                {
                    source = archive.GetVersionPath(version);
                    // Empty slots are skipped, so a gap doesn't stop the versions below it from
                    // moving up.
                    if (FileExists(source))
                    {
                        // The archive's folder for the higher slot and the target's parent folder
                        // are both ensured before the move.
                        archive.EnsureFolder(version + 1);
                        target = archive.GetVersionPath(version + 1);
                        EnsureDirectory(target);
                        MoveFile(source, target);
                    }
                }
            }
            target = archive.GetVersionPath(FileVersionArchive.CurrentVersion);
            EnsureDirectory(target);
            // The incoming file goes into the current slot last, after the older copies have made
            // room.
            MoveFile(fileName, target);
            TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::VersionFile(): {0} is now {1}, MaxVersions:{2}.", fileName, target, maxVersions.ToString());
        }

        /// <summary>
        /// Creates the folder with any missing parents; an existing folder is left as it is. A
        /// path too long gives 10220, denied access 10221 and any other failure 10222.
        /// </summary>
        public static void CreateDirectory(string pDirName)
        {
            string errorText = string.Format("FileIoMgr::CreateDirectory(): Unable to create folder {0}.", pDirName);
            try
            {
                // Only newly created folders are traced. DirectoryExists swallows errors, so a
                // folder that can't be checked is still attempted and fails here with the real
                // exception.
                if (!DirectoryExists(pDirName))
                {
                    Directory.CreateDirectory(pDirName);
                    TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Verbose, "FileIoMgr::CreateDirectory(): {0}", pDirName);
                }
            }
            catch (PathTooLongException exception)
            {
                throw new MyAppException(10220, errorText, exception);
            }
            catch (UnauthorizedAccessException exception2)
            {
                throw new MyAppException(10221, errorText, exception2);
            }
            catch (Exception exception3)
            {
                throw new MyAppException(10222, errorText, exception3);
            }
        }

        /// <summary>
        /// Creates the folder part of a path, so a file can be written there. A path that ends in
        /// a separator is taken as the folder itself.
        /// </summary>
        public static void EnsureDirectory(string pPathName)
        {
            string folder = CPath.GetPath(pPathName);
            // An empty folder part is skipped rather than passed to CreateDirectory.
            if (SizeFormatter.IsNotEmpty(folder))
            {
                CreateDirectory(folder);
            }
        }

        /// <summary>
        /// Makes sure the folder a restored file goes to exists.
        /// </summary>
        public static void CreateTargetFolder(string pFolderName)
        {
            // Empty names are skipped; a creation failure surfaces from CreateDirectory with its
            // code.
            if (SizeFormatter.IsNotEmpty(pFolderName))
            {
                CreateDirectory(pFolderName);
            }
        }

        /// <summary>
        /// Waits up to UnlockWaitMs for another process to release fileName. It returns false if
        /// the file is still locked then, and leaves the failure to the write that follows. A
        /// missing file is not locked.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool WaitForUnlock(string fileName)
        {
            // Polls IsFileLocked every 100 ms, so with UnlockWaitMs at 5,000 that is about 50
            // checks before giving up.
            CountdownTimer timer = new CountdownTimer((double) UnlockWaitMs);
            while (IsFileLocked(fileName))
            {
                if (timer.Done)
                {
                    TraceLog.WriteSwitch(TraceLog.FileIOSwitch, QTraceLevel.Info, "FileIoMgr::WaitForUnlock(): {0} is still locked.", fileName);
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
        public void Dispose3()
        {
            // Only suppresses finalization; no field or handle is released here.
            GC.SuppressFinalize(this);
        }

        static FileIoManager()
        {
            // Runs before the class is first used, so SyncRoot exists before GetTempFileName2
            // locks on it.
            SyncRoot = new object();
            ReflectedMethod = null;
            TempFileCounter = 0;
        }

        /// <summary>
        /// Inputs and result of one CRC recalculation: Source is read from m_StartSeekIndex for
        /// m_Count bytes, or to its end when m_Count is 0 or less. RecalcCrcCore moves the stream's
        /// position but doesn't close it.
        /// </summary>
        public class CrcRecalcJob
        {
            public FileStream Source;
            public long m_StartSeekIndex;
            public long m_Count;
            public QCrc m_pInputCrc;
            /// <summary>
            /// Left null by the constructor; RecalcCrcCore sets it at the start, so a run that
            /// fails partway leaves a partial CRC here.
            /// </summary>
            public QCrc m_pOutputCrc;

            public CrcRecalcJob(FileStream pFS, QCrc pInputCrc, long StartSeekIndex, long Count)
            {
                // Defaults are set first, then each field is overwritten from the arguments.
                this.ResetFields();
                this.Source = pFS;
                this.m_pInputCrc = pInputCrc;
                this.m_StartSeekIndex = StartSeekIndex;
                this.m_Count = Count;
            }

            protected void ResetFields()
            {
                this.Source = null;
                this.m_StartSeekIndex = 0L;
                this.m_Count = 0L;
                this.m_pInputCrc = null;
                this.m_pOutputCrc = null;
            }

            public void __dtor()
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Values 0 to 7 are the commands; nFileIoCmds is their count, 8, and JobHandler rejects it
        /// like FIOC_None, which is Command's value before any queueing call.
        /// </summary>
        public enum FileIoCommand
        {
            nFileIoCmds = 8,
            FIOC_CopyFileFromStream = 7,
            FIOC_MoveFile = 6,
            FIOC_RecalcCrc = 5,
            Cmd_DownloadFile = 4,
            Cmd_VersionFile = 3,
            FIOC_Cmd_CopyFile = 2,
            Cmd_ShadowCopy = 1,
            FIOC_None = 0
        }
    }
}
