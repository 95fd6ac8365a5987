/*
 * Runs the program's directory-service client against a local directory server process. It checks
 * sign-in, host listing, hosted-user checks, licence refusal and job-status reporting. A shared
 * fixture writes the server's account and hosted-user files, starts the server on a free port,
 * points the settings at it, and installs a DirectoryServices whose stage callback feeds a
 * blocking queue. Sign-in is driven by changing the credentials through TestUser, and its result
 * is the next stage taken from that queue. Each test first signs in as the user it needs, because
 * the fixture and its signed-in user are shared by all tests of the class.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// Sets the credentials UserManager keeps, as its sign-in dialog does, without the registry.
    /// </summary>
    internal class TestUser : UserManager
    {
        /// <summary>
        /// Returns a hex string of the SHA-1 of the password's ASCII bytes. The same function fills
        /// both the server's accounts file and the client's credentials, so the two agree.
        /// </summary>
        public static string Hash(string password)
        {
            return SizeFormatter.ToHexString(new SHA1Managed().ComputeHash(Encoding.ASCII.GetBytes(password)));
        }

        public static void Set(string user, string password)
        {
            // The credentials are set first and the event is raised last, so whatever answers the
            // event sees the new user and hash.
            CurrentUserName = user;
            PasswordHash = Hash(password);
            PasswordMask = "********";
            RaiseUserMgrEvent(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The directory server stand-in (DirectoryServer.exe, from stubs/DirectoryServer) on
    /// 127.0.0.1 with a data folder of its own: three accounts, the second a hosted user of the
    /// first one's machine (this machine). The program's client is pointed at it.
    /// </summary>
    public sealed class DirectoryServerFixture : IDisposable
    {
        public const string Owner = "owner@example.test";
        public const string OwnerPassword = "owner-secret";
        public const string Guest = "guest@example.test";
        public const string GuestPassword = "guest-secret";
        public const string Stranger = "stranger@example.test";
        public const string StrangerPassword = "stranger-secret";

        public readonly string DataFolder;
        private readonly Process m_Server;
        private readonly BlockingCollection<ProcessingStage> m_Stages = new BlockingCollection<ProcessingStage>();
        private readonly ManualResetEvent m_Listening = new ManualResetEvent(false);

        public DirectoryServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "albetec-ds-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            // One account per line, with the user and the password hash separated by a tab.
            File.WriteAllText(Path.Combine(DataFolder, "accounts.txt"),
                Owner + "\t" + TestUser.Hash(OwnerPassword) + "\n" + Guest + "\t" + TestUser.Hash(GuestPassword) + "\n"
                + Stranger + "\t" + TestUser.Hash(StrangerPassword) + "\n");
            // Makes Guest a hosted user of Owner on this machine. The 500 comes back in the host
            // list as 500 × 1024 × 1024 bytes of allocated space.
            File.WriteAllText(Path.Combine(DataFolder, "hostedusers.txt"),
                Owner + "\t" + UserManager.ComputerName + "\t" + Guest + "\t" + UserManager.ComputerName + "\t500\n");

            int port = Shared.FreePort();

            // The server executable, next to the test assembly, is run under mono with the port
            // and the data folder as arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono",
                string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DirectoryServer.exe"), port, DataFolder));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            m_Server = Process.Start(start);
            // The handler is attached before BeginOutputReadLine so that no output line is missed.
            // The line containing "listening" releases the wait below, which gives up after 20
            // seconds.
            m_Server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) m_Listening.Set(); };
            m_Server.BeginOutputReadLine();
            Assert.True(m_Listening.WaitOne(20000), "the directory server did not start");

            Settings.Load(Path.Combine(DataFolder, "Settings.xml"));
            Settings.CurrentSettings.DirectoryServerAddress = "127.0.0.1";
            Settings.CurrentSettings.DirectoryServerPort = port;
            // Each stage the client reports goes into m_Stages, which SignInAs and
            // NextSignInResult read.
            DirectoryServices.DSManager = new DirectoryServices(stage => m_Stages.Add(stage));
            // Its link thread signs in at once with the credentials it finds: that ends first, so
            // that each sign-in below is answered by its own result.
            NextSignInResult();
            SignInAs(Owner, OwnerPassword);
        }

        /// <summary>
        /// Changes the credentials and returns how the sign-in that follows ended.
        /// </summary>
        internal ProcessingStage SignInAs(string user, string password)
        {
            ProcessingStage stage;
            // Drains stages left from earlier work, so the next one taken belongs to the sign-in
            // that these credentials start.
            while (m_Stages.TryTake(out stage))
            {
            }
            TestUser.Set(user, password);
            return NextSignInResult();
        }

        private ProcessingStage NextSignInResult()
        {
            ProcessingStage stage;
            // Waits up to 20 seconds for each stage and skips Connecting and stsNoCmd. The loop
            // therefore ends on the first other stage, such as SignedIn or SignInError.
            do
                Assert.True(m_Stages.TryTake(out stage, 20000), "no sign-in result");
            while (stage == ProcessingStage.Connecting || stage == ProcessingStage.stsNoCmd);
            return stage;
        }

        public string ReadRecord(string file)
        {
            string path = Path.Combine(DataFolder, file);
            // A missing file reads as an empty string, which is how the tests tell that the server
            // wrote no record.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void Dispose()
        {
            // Disconnects the client first, then stops the server if it is still running and waits
            // up to 5 seconds for it before deleting its data folder.
            DirectoryServices.DSManager.DisconnectHost();
            if (!m_Server.HasExited)
                m_Server.Kill();
            m_Server.WaitForExit(5000);
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// One server and one signed-in client serve all tests here. The Settings collection keeps the
    /// other settings-loading classes from running alongside.
    /// </summary>
    [Collection("Settings")]
    public class DirectoryServicesTests : IClassFixture<DirectoryServerFixture>
    {
        private readonly DirectoryServerFixture m_Server;

        public DirectoryServicesTests(DirectoryServerFixture server)
        {
            m_Server = server;
        }

        private static DirectoryServices DS
        {
            get { return DirectoryServices.DSManager; }
        }

        [Fact]
        public void SignIn_AcceptsAnAccountOfTheServer_AndRefusesAWrongPassword()
        {
            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Owner, DirectoryServerFixture.OwnerPassword));
            Assert.True(DS.IsSignedIn);
            Assert.True(DS.IsOnline);
            Assert.False(DS.AuthFailed);

            Assert.Equal(ProcessingStage.SignInError, m_Server.SignInAs(DirectoryServerFixture.Owner, "wrong"));
            Assert.False(DS.IsSignedIn);
            Assert.True(DS.AuthFailed);
            Assert.True(DS.SignInFailed);
            Assert.NotEqual(0, DS.SignInErrCode);
            Assert.NotEmpty(DS.SignInErrMsg);
            // After a failed sign-in, requests to the server throw ServiceException.
            Assert.Throws<ServiceException>(() => DS.GetHostInfo());
        }

        [Fact]
        public void HostMachineInfo_ShowsInTheRemoteHostListOfItsHostedUser()
        {
            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Owner, DirectoryServerFixture.OwnerPassword));
            Msg_MachineInfo info = new Msg_MachineInfo();
            info.HostModeEnb = true;
            info.LocalIPAddress = "127.0.0.1";
            info.LocalPort = "11037";
            DS.UpdateMachineInfo(info);

            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Guest, DirectoryServerFixture.GuestPassword));
            // Signed in as Guest, the list must hold Owner's machine with the address and port
            // that Owner published above.
            ArrayList hosts = HostManager.GetRemoteHostList(false);

            Msg_RemoteHost host = null;
            foreach (Msg_RemoteHost h in hosts)
                if (h.pUserName == DirectoryServerFixture.Owner)
                    host = h;
            Assert.NotNull(host);
            Assert.Equal(UserManager.ComputerName, host.pMachineName);
            Assert.Equal("127.0.0.1", host.Address);
            Assert.Equal("11037", host.Port);
            Assert.Equal(500L * 1024 * 1024, host.SpaceAllocated);
        }

        [Fact]
        public void HostedUserCheck_GivesTheHostFolder_AndRefusesAWrongPasswordOrAnotherUser()
        {
            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Owner, DirectoryServerFixture.OwnerPassword));
            Msg_UserCredentials guest = new Msg_UserCredentials();
            guest.pUserName = DirectoryServerFixture.Guest;
            guest.pPwdHash = TestUser.Hash(DirectoryServerFixture.GuestPassword);
            guest.pMachineName = UserManager.ComputerName;
            guest.pMachineGUID = UserManager.ComputerGuid;

            // Checked while signed in as Owner. Success gives AuthResults 1 and the guest's own
            // name as the host folder.
            Msg_UserCredentials result = HostManager.GetHostCredentials(guest);
            Assert.Equal(1, result.AuthResults);
            Assert.Equal(DirectoryServerFixture.Guest, result.HostFolderName);

            guest.pPwdHash = TestUser.Hash("wrong");
            result = HostManager.GetHostCredentials(guest);
            Assert.NotEqual(1, result.AuthResults);
            Assert.NotEqual(0, result.AuthErrCode);

            Msg_UserCredentials stranger = new Msg_UserCredentials();
            stranger.pUserName = DirectoryServerFixture.Stranger;
            stranger.pPwdHash = TestUser.Hash(DirectoryServerFixture.StrangerPassword);
            stranger.pMachineName = UserManager.ComputerName;
            stranger.pMachineGUID = UserManager.ComputerGuid;
            // Stranger has a valid account but no hosted-user record, so the refusal comes with a
            // message saying so.
            result = HostManager.GetHostCredentials(stranger);
            Assert.NotEqual(1, result.AuthResults);
            Assert.Contains("not a hosted user", result.AuthResultsMsg);
        }

        [Fact]
        public void TrialLicenceRequest_IsRefused()
        {
            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Owner, DirectoryServerFixture.OwnerPassword));
            Msg_LicenseRequest request = new Msg_LicenseRequest();
            request.UuidCrc = 0x1234;

            ServiceException ex = Assert.Throws<ServiceException>(() => DS.GetLicense_NoLic(request));
            Assert.NotEqual(0, ex.ErrorCode);
            // The refusal leaves the session signed in.
            Assert.True(DS.IsSignedIn);
        }

        [Fact]
        public void FinishedJobStatus_ReachesTheServer_AndIsMailedWhenItsNotificationsAreOn()
        {
            Assert.Equal(ProcessingStage.SignedIn, m_Server.SignInAs(DirectoryServerFixture.Owner, DirectoryServerFixture.OwnerPassword));
            Msg_JobStatus status = new Msg_JobStatus();
            status.m_pProfileInfo.m_pProfileName = "Documents";
            status.m_pJobStatus.m_JobAction = JobActions.Backup;
            status.m_pJobStatus.m_JobRunState = JobRunStates.Finished;
            status.m_pJobStatus.m_ProcessedFileCount = 12;
            status.m_Notify = 1;
            status.m_pProfileInfo.m_pNotificationSettings.Enabled = false;

            // m_Notify is 1 on both sends, so only the profile's notification setting decides
            // whether mail.log gets a message to Owner.
            DS.SendJobStatus(status);

            string record = m_Server.ReadRecord("jobstatus.log");
            Assert.Contains("Documents", record);
            Assert.Contains("Finished", record);
            Assert.Equal(string.Empty, m_Server.ReadRecord("mail.log"));

            status.m_pProfileInfo.m_pNotificationSettings.Enabled = true;
            DS.SendJobStatus(status);
            Assert.Contains("To: " + DirectoryServerFixture.Owner, m_Server.ReadRecord("mail.log"));
        }
    }
}
