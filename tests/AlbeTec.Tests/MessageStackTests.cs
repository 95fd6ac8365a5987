/*
 * Runs backups, archive views and restores end to end, and checks the results byte for byte
 * against the source files. Each test builds a source folder under the home folder and
 * destinations under the temp folder. It starts a profile's job, which runs on while the call
 * returns, and WaitDone then polls the run state. The remote test first fills the hosted folder
 * with a local backup, then restores through a loopback TCP session from the ConnectionManager
 * listener. The last test pipes one MessageQueue's output into a peer that holds the same key and
 * IV.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// Backup, view and restore through the message stack: a local archive through the
    /// profile's own archive controller, and a session over TCP between this process's host
    /// listener and a client from the ConnectionManager.
    /// </summary>
    [Collection("Settings")]
    public class MessageStackTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from default settings,
        /// whatever an earlier test in the collection changed, such as the hosted path and port.
        /// </summary>
        public MessageStackTests()
        {
            Shared.LoadDefaultSettings();
        }

        // The program skips sources in the system temp folder (ClientCommands.IsFolderAllowed), so
        // the source folder lies in the user's home folder (a checkout may itself be under /tmp).
        static string NewSourceDir()
        {
            // The "N" GUID format gives 32 hex digits with no dashes, so every call gets its own
            // folder and runs never share a source.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "albetec-src-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string[] MakeSource(string dir)
        {
            string sub = Path.Combine(dir, "sub");
            Directory.CreateDirectory(sub);
            // The caller relies on this order: files[0] is changed by the versioning test and
            // files[2], the one in the subfolder, is restored alone from the zip.
            string[] files = { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.bin"), Path.Combine(sub, "c.txt") };
            File.WriteAllText(files[0], "first file");
            byte[] data = new byte[300000];
            // A fixed seed gives the same 300000 bytes on every run, so a failing comparison can
            // be reproduced.
            new Random(7).NextBytes(data);
            File.WriteAllBytes(files[1], data);
            File.WriteAllText(files[2], "third file, in a subfolder");
            return files;
        }

        /// <summary>
        /// Each profile gets its own title and GUID; the GUID also goes into every restore request
        /// for it.
        /// </summary>
        static BackupProfile LocalProfile(string src, string dest)
        {
            BackupProfile profile = new BackupProfile();
            profile.Title = "MessageStackTests " + Guid.NewGuid().ToString("N");
            profile.ProfileGuid = Guid.NewGuid().ToString("N");
            profile.SrcFiles.FileSet.AddFile(src, 0, true);
            // The source is the only entry, so it sits at index 0.
            profile.SrcFiles.FileSet.FolderItems[0].Recalc();
            profile.DestSettings.IsLocalBackup = true;
            profile.DestSettings.ArchivePath = dest;
            profile.Algorithm.VersioningMethodCode = VersioningMethods.VMT_On;
            // MaxVersions 5 matches the version count that ArchivedCopy passes to
            // FileVersionArchive.
            profile.Algorithm.MaxVersions = 5;
            return profile;
        }

        /// <summary>
        /// RunNow, ViewArchive and RestoreFiles return while the job still runs, so this polls
        /// every 50 ms for up to 120000 ms. If the job is still Running when the timer ends, the
        /// first assert fails rather than hanging the test.
        /// </summary>
        static void WaitDone(BackupProfile profile)
        {
            CountdownTimer timer = new CountdownTimer(120000.0);
            while (profile.RunState == BackupRunStates.Running && !timer.Done)
                Thread.Sleep(50);
            Assert.NotEqual(BackupRunStates.Running, profile.RunState);
            Assert.False(profile.JobInfo.HasErrors);
        }

        /// <summary>
        /// Version 0 is the current copy and version 1 the first older one, as the versioning test
        /// shows.
        /// </summary>
        static string ArchivedCopy(string archive, string file, int version)
        {
            return new FileVersionArchive(ArchiveTypes.Native, archive, file, 5, true, false).GetVersionPath(version);
        }

        /// <summary>
        /// The layout under the restore folder is not fixed here, so each file is found by name
        /// anywhere below it. This works because a.txt, b.bin and c.txt are distinct names; exactly
        /// one match must exist, with the original's bytes.
        /// </summary>
        static void AssertRestored(string restoreDir, string[] files)
        {
            foreach (string file in files)
            {
                string[] found = Directory.GetFiles(restoreDir, Path.GetFileName(file), SearchOption.AllDirectories);
                Assert.Single(found);
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(found[0]));
            }
        }

        [Fact]
        public void LocalArchive_BacksUpVersionsViewsAndRestores()
        {
            // A dot in the destination folder's name is no file extension.
            string src = NewSourceDir(), dest = Shared.NewDir("dest.1"), restore = Shared.NewDir("restore");
            string[] files = MakeSource(src);
            BackupProfile profile = LocalProfile(src, dest);

            profile.RunNow();
            WaitDone(profile);
            foreach (string file in files)
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(ArchivedCopy(dest, file, 0)));

            // A changed file is saved again and its old copy moves to the first version folder.
            byte[] old = File.ReadAllBytes(files[0]);
            File.WriteAllText(files[0], "first file, changed");
            // Moving the write time two hours ahead makes the file clearly newer than its archived
            // copy, even if the rewrite falls in the same clock tick as the first run.
            File.SetLastWriteTime(files[0], DateTime.Now.AddHours(2));
            profile.RunNow();
            WaitDone(profile);
            // The job counts the file it updated, whichever backup pass saved it.
            Assert.Equal(1, profile.JobInfo.UpdatedCount);
            Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(ArchivedCopy(dest, files[0], 0)));
            Assert.Equal(old, File.ReadAllBytes(ArchivedCopy(dest, files[0], 1)));
            // The folder name is the settings' prefix followed by the version number 1.
            Assert.True(Directory.Exists(Path.Combine(dest, Settings.CurrentSettings.HostSettings.VersionFolderPrefix + "1")));

            profile.ViewArchive();
            WaitDone(profile);
            // The older copy of a.txt does not add to the count: three source files give a count
            // of 3.
            Assert.Equal(files.Length, (int)profile.m_pArchiveTree.FileStats.Count);

            RestoreOptions options = new RestoreOptions();
            options.m_pRestorePath = restore;
            // Passing the root node selects the whole archive.
            profile.RestoreFiles(new ArchiveRequestInfo(profile.ProfileGuid, new TreeNode[] { profile.m_pArchiveTree.RootNode }, options));
            WaitDone(profile);
            AssertRestored(restore, files);

            // Restoring newer files only: an older local copy is replaced, a newer one is kept.
            string older = Directory.GetFiles(restore, "a.txt", SearchOption.AllDirectories)[0];
            string newer = Directory.GetFiles(restore, "c.txt", SearchOption.AllDirectories)[0];
            File.WriteAllText(older, "older local copy");
            // A date in 2000 is older than the archived copy, so this file must be replaced.
            File.SetLastWriteTime(older, new DateTime(2000, 1, 1));
            File.WriteAllText(newer, "newer local copy");
            // A date one day ahead is newer than the archive, so this copy must survive.
            File.SetLastWriteTime(newer, DateTime.Now.AddDays(1));
            options.m_RestoreNewerOnly = true;
            profile.RestoreFiles(new ArchiveRequestInfo(profile.ProfileGuid, new TreeNode[] { profile.m_pArchiveTree.RootNode }, options));
            WaitDone(profile);
            // The replaced file now holds the current archived version, which is the changed text
            // of files[0].
            Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(older));
            Assert.Equal("newer local copy", File.ReadAllText(newer));
        }

        [Fact]
        public void FileSource_IsBackedUpAsOneFile()
        {
            string file = Path.Combine(NewSourceDir(), "added.txt"), dest = Shared.NewDir("dest");
            File.WriteAllText(file, "a file added as a source");
            // The source is a single file rather than a folder.
            BackupProfile profile = LocalProfile(file, dest);

            profile.RunNow();
            WaitDone(profile);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(ArchivedCopy(dest, file, 0)));
            // A completed run keeps its start as the schedule's completion baseline.
            Assert.NotEqual(DateTime.MinValue, profile.get_BackupCompleteStartTime(true));
        }

        [Fact]
        public void LocalZipArchive_IsListedAndAFileRestoredFromIt()
        {
            string src = NewSourceDir(), dest = Shared.NewDir("zipdest"), restore = Shared.NewDir("restore");
            string[] files = MakeSource(src);
            BackupProfile profile = LocalProfile(src, Path.Combine(dest, "Mine.zip"));
            profile.DestSettings.ArchiveTypeCode = ArchiveTypes.Zip;
            // The wizard fixes the name up; a zip file the user named keeps its name.
            profile.DestSettings.FixArchiveName();
            // The archive must still be Mine.zip in dest after FixArchiveName.
            profile.RunNow();
            WaitDone(profile);
            Assert.True(File.Exists(Path.Combine(dest, "Mine.zip")));

            profile.ViewArchive();
            WaitDone(profile);
            Assert.Equal(files.Length, (int)profile.m_pArchiveTree.FileStats.Count);

            // The node for the sub folder holds only c.txt, so only that file is restored.
            TreeNode sub = profile.m_pArchiveTree.FindFolderNode(Path.GetDirectoryName(files[2]));
            RestoreOptions options = new RestoreOptions();
            options.m_pRestorePath = restore;
            profile.RestoreFiles(new ArchiveRequestInfo(profile.ProfileGuid, new TreeNode[] { sub }, options));
            WaitDone(profile);
            AssertRestored(restore, new[] { files[2] });
        }

        [Fact]
        public void RemoteSession_OverTcp_LogsInAndRestoresFromTheHostArchive()
        {
            string src = NewSourceDir(), hosted = Shared.NewDir("hosted"), restore = Shared.NewDir("restore");
            string[] files = MakeSource(src);
            Settings.CurrentSettings.HostSettings.HostedArchivePath = hosted;
            Settings.CurrentSettings.HostSettings.ArchiveType = CHostSettings.GetArchiveTypeStr(ArchiveTypes.Native);
            // Port 0 lets the system choose a free port; the chosen one is read back from
            // ConnectionManager.ListenerPort.
            Settings.CurrentSettings.HostSettings.HostPort = 0;

            // The host keeps this user's archive in its hosted folder; fill it through a local backup.
            BackupProfile local = LocalProfile(src, hosted);
            local.RunNow();
            WaitDone(local);
            // Viewing the local archive builds the tree whose root node is later sent through the
            // session.
            local.ViewArchive();
            WaitDone(local);

            ConnectionManager.SetListening(true);
            try
            {
                // The listener starts in the background, so this waits up to 10 s for a nonzero
                // port.
                CountdownTimer timer = new CountdownTimer(10000.0);
                while (ConnectionManager.ListenerPort == 0 && !timer.Done)
                    Thread.Sleep(10);
                Assert.NotEqual(0, ConnectionManager.ListenerPort);

                ConnectionIdentifier host = new ConnectionIdentifier(false, "127.0.0.1:" + ConnectionManager.ListenerPort, string.Empty, Guid.NewGuid().ToString("N"));
                ClientCommands session = ConnectionManager.GetSession2(host);
                Assert.True(session.SessionActive);
                // Opening the session counts one remote connection; releasing it must bring the
                // count back to 0.
                Assert.Equal(1, ConnectionManager.RemoteConnectionCount);

                BackupProfile remote = LocalProfile(src, "Host");
                remote.DestSettings.IsLocalBackup = false;
                session.SetProfile(remote);
                RestoreOptions options = new RestoreOptions();
                options.m_pRestorePath = restore;
                // No WaitDone follows; the restored files are checked right after this call
                // returns.
                session.RestoreItems2(new TreeNode[] { local.m_pArchiveTree.RootNode }, options);
                Assert.False(remote.JobInfo.HasErrors);
                AssertRestored(restore, files);

                session.EndSession2();
                ConnectionManager.ReleaseSession2(session, true);
                Assert.Equal(0, ConnectionManager.RemoteConnectionCount);
            }
            finally
            {
                // Terminate runs in finally, so the listener stops even when an assertion above
                // fails.
                ConnectionManager.Terminate();
            }
            Assert.False(ConnectionManager.ListenerOn);
        }

        [Fact]
        public void MessageQueue_DecryptsWhatItsPeerEncrypted_AndRejectsACorruptedMessage()
        {
            MessageQueue sender = new MessageQueue(Message2.DefaultHeaderSize() * 2);
            MessageQueue receiver = new MessageQueue(Message2.DefaultHeaderSize() * 2);
            // The receiver takes the sender's key and IV so that it can read what the sender
            // wrote.
            receiver.Encryptor.CreateEncryptor(sender.Encryptor.GetKey(), sender.Encryptor.GetIv());
            sender.SetRole(QueueRole.TransferToMobile);

            Msg_FileStatus status = new Msg_FileStatus();
            status.pFileName = @"C:\data\report.doc";
            status.FileSize = 12345;
            Message2 msg = new Message2();
            msg.SetCommandWithBody(CommandCode.BKM_GetFile, "Msg_FileStatus", status);
            Assert.True(sender.PutMsg2(msg) > 0);

            // Count gives the bytes queued, so the whole frame is read out in one Dequeue.
            byte[] wire = new byte[sender.Count()];
            sender.Dequeue(wire, wire.Length);
            // The file name must not appear anywhere in the wire bytes, so the body is not sent as
            // plain text.
            Assert.Equal(-1, FindText(wire, "report"));
            receiver.Enqueue(wire, wire.Length);
            Message2 got = new Message2();
            Assert.True(receiver.GetMsg2(got) > 0);
            Msg_FileStatus back = got.GetFileStatus();
            Assert.Equal(status.pFileName, back.pFileName);
            Assert.Equal(status.FileSize, back.FileSize);

            // A payload byte changed on the way fails the frame's CRC check.
            Assert.True(sender.PutMsg2(msg) > 0);
            // The same message yields a frame of the same length, so the array from the first
            // round is reused.
            sender.Dequeue(wire, wire.Length);
            // XOR with a nonzero value always changes the byte, so the last byte of the frame
            // differs from what was sent.
            wire[wire.Length - 1] ^= 0x55;
            receiver.Enqueue(wire, wire.Length);
            MsgQueueException e = Assert.Throws<MsgQueueException>(() => receiver.GetMsg2(got));
            Assert.Equal(4218, e.ErrorCode);

            // The host's heartbeat reply is marked as a response, not as a burst.
            msg.MarkResponse();
            // Setting the response flag must leave the burst bit clear.
            Assert.True(msg.Response);
            Assert.False(msg.HasBurstBit());
        }

        /// <summary>
        /// This is a plain linear search that returns the first matching offset or -1. For example,
        /// "report" is 6 bytes, so in a 10-byte array it checks offsets 0 to 4.
        /// </summary>
        static int FindText(byte[] bytes, string text)
        {
            byte[] t = System.Text.Encoding.UTF8.GetBytes(text);
            for (int i = 0; i + t.Length <= bytes.Length; i++)
                if (t.SequenceEqual(bytes.Skip(i).Take(t.Length)))
                    return i;
            return -1;
        }
    }
}
