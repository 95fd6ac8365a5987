using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// One manager for the tests below, set up as the main window does. It needs a stored sign-in
    /// the directory stand-in accepts, so that no sign-in dialog opens: the stand-in's
    /// fixture starts it, loads the settings pointing at it and signs in as its owner account.
    /// </summary>
    public sealed class ManagerFixture : IDisposable
    {
        internal BackupManager Manager;
        public string Folder;
        internal readonly DirectoryServerFixture Server;

        public ManagerFixture()
        {
            AppEnvironment.RegMode = RegistryStore.RegistryMode2.RM_User;
            Server = new DirectoryServerFixture();
            // No licence key is stored: the start's SetLicense leaves the unlicensed edition.
            License.ClearCurrentLicense();
            Manager = new BackupManager(800);
            Folder = Path.Combine(Path.GetTempPath(), "i11-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
            // Deleting a profile keeps its run history (.tsh).
            foreach (string left in Directory.GetFiles(AppEnvironment.AppDataFolder, Path.GetFileName(Folder) + "-*"))
                File.Delete(left);
        }

        /// <summary>
        /// A manual profile backing up a folder with one file to a local folder.
        /// </summary>
        public BackupProfile NewProfile(string name)
        {
            string src = Path.Combine(Folder, name + "-src");
            string dest = Path.Combine(Folder, name + "-dest");
            Directory.CreateDirectory(src);
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(src, "a.txt"), "data");

            BackupProfile p = new BackupProfile();
            p.Title = Path.GetFileName(Folder) + "-" + name;
            p.SrcFiles.FileSet.AddFile(src, FolderItem.m_DfltSkipAttrs, true);
            p.IsLocalBackup = true;
            p.ArchivePath = dest;
            p.IsManualBackup = true;
            return p;
        }
    }

    // The manager replaces the directory client and the settings that the other tests of the
    // "Settings" collection use, so it runs in that collection, not beside it.
    [Collection("Settings")]
    public class BackupManagerTests : IClassFixture<ManagerFixture>
    {
        readonly ManagerFixture Fx;

        public BackupManagerTests(ManagerFixture fx)
        {
            Fx = fx;
        }

        static DateTime SecondsNow()
        {
            DateTime t = DateTime.Now;
            return t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void ProfileIsSavedLoadedRenamedAndDeletedAsATsfFile()
        {
            BackupProfile p = Fx.NewProfile("file");
            p.Description = "photos";
            // Differs from the default the schedule interval gives, so a load must keep it.
            p.Notifications.OverduePeriod = TimeSpan.FromDays(3).Ticks;
            p.Algorithm.BackupAlgMethod = "Random";
            BackupProfile saved = Fx.Manager.SaveProfile(p);
            string file = Path.Combine(AppEnvironment.AppDataFolder, p.Title + ".tsf");
            Assert.True(File.Exists(file));

            BackupProfile copy = BackupProfile.Load(p.Title, false);
            Assert.True(copy.Equals(saved, true));
            Assert.Equal(saved.ProfileGuid, copy.ProfileGuid);
            Assert.Equal(TimeSpan.FromDays(3).Ticks, copy.Notifications.OverduePeriod);
            Assert.Equal(BackupAlgSettings.BackupMethod.Random, copy.Algorithm.BackupAlgMethodCode);

            copy.Title = p.Title + "-renamed";
            Fx.Manager.UpdateBackupProfile2(saved.ProfileGuid, copy);
            string renamed = Path.Combine(AppEnvironment.AppDataFolder, copy.Title + ".tsf");
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(renamed));
            Assert.Equal(copy.Title, Fx.Manager.ProfileByGuid(saved.ProfileGuid).Title);

            Fx.Manager.RemoveBackupProfile(saved.ProfileGuid);
            Assert.False(File.Exists(renamed));
            foreach (BackupProfile left in Fx.Manager.BackupProfiles)
                Assert.False(left.GuidMatch(saved.ProfileGuid));
        }

        [Fact]
        public void ProfileHistoryIsKeptByTheNextStart()
        {
            BackupProfile p = Fx.Manager.SaveProfile(Fx.NewProfile("History"));
            try
            {
                p.BackupCompleteStartTime = SecondsNow();
                Fx.Manager = new BackupManager(800);
                Assert.Equal(p.get_BackupCompleteStartTime(false), p.get_BackupCompleteStartTime(true));
            }
            finally
            {
                Fx.Manager.RemoveBackupProfile(p.ProfileGuid);
            }
        }

        [Fact]
        public void QueuedManualRequestIsRunByCheckStatus()
        {
            BackupProfile p = Fx.Manager.SaveProfile(Fx.NewProfile("manual"));
            try
            {
                DateTime before = SecondsNow();
                Fx.Manager.ManualBackupRequest2(p.ProfileGuid, false);
                Assert.Equal(DateTime.MinValue, p.BackupStartTime);

                Fx.Manager.CheckStatus();
                Assert.True(p.BackupStartTime >= before);

                // The pass after the run sends its statistics, ending with the files, the archive's
                // size and file count, and the files and bytes updated (none here).
                WaitFor(() => p.RunState != BackupRunStates.Running);
                // The panel's count of the sources runs in the background.
                WaitFor(() => p.TotalFileCount == 1);
                Fx.Manager.CheckStatus();
                string stats = Fx.Server.ReadRecord("backupstats.log").Split('\n').Last(line => line.Contains(p.ProfileGuid));
                Assert.EndsWith("\t1\t4\t1\t0\t0", stats);
            }
            finally
            {
                Fx.Manager.RemoveBackupProfile(p.ProfileGuid);
            }
        }

        /// <summary>
        /// A daily profile that runs when overdue, last backed up 30 days ago.
        /// </summary>
        BackupProfile SaveOverdueProfile(string name)
        {
            BackupProfile p = Fx.NewProfile(name);
            p.IsManualBackup = false;
            p.ScheduleInterval = "Day";
            p.Sched.RunIfOverdue = true;
            p = Fx.Manager.SaveProfile(p);
            p.BackupCompleteStartTime = DateTime.Now.AddDays(-30);
            p.LastBackup = DateTime.Now.AddDays(-30);
            return p;
        }

        [Fact]
        public void DueScheduleStartsARun_DisabledManagerStartsNone()
        {
            Fx.Manager.EnableBackups(false);
            BackupProfile off = SaveOverdueProfile("off");
            try
            {
                Fx.Manager.CheckStatus();
                Fx.Manager.CheckStatus();
                Assert.Equal(BackupRunStates.Disabled, off.RunState);
                Assert.Equal(DateTime.MinValue, off.BackupStartTime);
            }
            finally
            {
                Fx.Manager.RemoveBackupProfile(off.ProfileGuid);
                Fx.Manager.EnableBackups(true);
            }

            BackupProfile due = SaveOverdueProfile("due");
            try
            {
                DateTime before = SecondsNow();
                // The first pass schedules the overdue run for now, the next one starts it.
                Fx.Manager.CheckStatus();
                WaitFor(() => due.RunState == BackupRunStates.TimeToRun);
                Fx.Manager.CheckStatus();
                Assert.True(due.BackupStartTime >= before);
            }
            finally
            {
                Fx.Manager.RemoveBackupProfile(due.ProfileGuid);
            }
        }

        [Fact]
        public void QueuedDriveKeyStartsTheProfileWhoseTaggedDestinationIsOnIt()
        {
            BackupProfile p = Fx.NewProfile("media");
            p.Sched.ActivateOnMediaInsertState = QUtils.TriStates.True;
            BackupProfile tagged = Fx.Manager.SaveProfile(p);
            try
            {
                // A drive whose archive folder holds no tag of the profile starts nothing.
                Fx.Manager.EnqueueKey(CPath.GetDriveLetter(tagged.ArchivePath));
                Fx.Manager.CheckStatus();
                Assert.Equal(DateTime.MinValue, tagged.BackupStartTime);

                // The device was backed up to before: its archive folder holds the profile's tag.
                using (StreamWriter sw = new StreamWriter(Path.Combine(tagged.ArchivePath, BackupProfile.m_pTagFileName)))
                    new XmlSerializer(typeof(MediaTagFile)).Serialize(sw, new MediaTagFile(tagged.ProfileGuid));

                DateTime before = SecondsNow();
                Fx.Manager.EnqueueKey(CPath.GetDriveLetter(tagged.ArchivePath));
                Fx.Manager.CheckStatus();
                Assert.True(tagged.BackupStartTime >= before);
            }
            finally
            {
                Fx.Manager.RemoveBackupProfile(tagged.ProfileGuid);
            }
        }
    }
}
