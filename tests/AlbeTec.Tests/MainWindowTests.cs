using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// The program's start sets the shared manager, tray icon and settings, so these tests run
    /// alone.
    /// </summary>
    [CollectionDefinition("MainWindow", DisableParallelization = true)]
    public class MainWindowCollection { }

    [Collection("MainWindow")]
    public class MainWindowTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A manual profile of the test's own in the data folder, so that the start opens no
        /// new-profile wizard.
        /// </summary>
        static BackupProfile SaveManualProfile()
        {
            BackupProfile profile = new BackupProfile();
            profile.Title = "i13-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            profile.IsLocalBackup = true;
            profile.ArchivePath = Path.GetTempPath();
            profile.IsManualBackup = true;
            profile.Save(null);
            return profile;
        }

        /// <summary>
        /// Starts the program through Main on a UI thread of its own, with a profile of the test's
        /// own so that no new-profile wizard opens, cancels the sign-in the start asks for without a
        /// stored account, hands the main window to the test once the message loop runs, and ends
        /// the program as File, Exit does.
        /// </summary>
        static void Run(string[] args, Action<MainWdw> test)
        {
            AppEnvironment.RegMode = RegistryStore.RegistryMode2.RM_User;
            Settings.Load(string.Empty);
            BackupProfile profile = SaveManualProfile();

            // As in a new process: an earlier start's exit froze the manager (SetCurrentState Off).
            typeof(BackupManager).GetField("m_bSleepFlag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            MainWdw.WindowHandle = IntPtr.Zero;
            Thread ui = new Thread(() => Module.Main(args));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            MainWdw wdw = null;
            try
            {
                bool running = false;
                for (int i = 0; i < 600 && !running; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form f in OpenForms())
                    {
                        if (f is LoginDlg && f.Modal && f.IsHandleCreated)
                            f.BeginInvoke(new MethodInvoker(() => f.DialogResult = DialogResult.Cancel));
                    }
                    // The window's handle, which it keeps in WindowHandle (a hidden window is not
                    // among the open forms).
                    if (wdw == null && MainWdw.WindowHandle != IntPtr.Zero)
                        wdw = (MainWdw)Control.FromHandle(MainWdw.WindowHandle);
                    // In the message loop: past the constructor, no modal window open.
                    if (wdw != null && wdw.IsHandleCreated)
                    {
                        IAsyncResult r = wdw.BeginInvoke(new Func<bool>(() => !HasModal()
                            && !new StackTrace().ToString().Contains("MainWdw..ctor")));
                        running = r.AsyncWaitHandle.WaitOne(2000) && (bool)wdw.EndInvoke(r);
                    }
                }
                Assert.True(running, "the main window's message loop did not start");
                test(wdw);
            }
            finally
            {
                if (wdw != null && ui.IsAlive)
                    OnUi(wdw, () => typeof(MainWdw).GetMethod("TerminateApp2", Hidden).Invoke(wdw, null));
                ui.Join(40000);
                // Deleting a profile keeps its run history (.tsh).
                foreach (string left in Directory.GetFiles(AppEnvironment.AppDataFolder, profile.Title + ".*"))
                    File.Delete(left);
            }
        }

        static void OnUi(MainWdw wdw, Action a)
        {
            wdw.Invoke(a);
        }

        static ArrayList OpenForms()
        {
            for (int i = 0; ; i++)
            {
                try { return new ArrayList(Application.OpenForms); }
                catch (InvalidOperationException) when (i < 10) { Thread.Sleep(10); }
            }
        }

        static bool HasModal()
        {
            foreach (Form f in OpenForms())
                if (f.Modal && f.Visible)
                    return true;
            return false;
        }

        /// <summary>
        /// The program, started as a process of its own from a copy of its folder (a profile
        /// there keeps its data in that folder), signs in to the directory stand-in with the
        /// stored account, takes the build that the stand-in announces and hands it to the updater
        /// stand-in beside it, which records it in TrueUpdater.log, and exits.
        /// </summary>
        [Fact]
        public void UpdateAnnouncedByTheDirectoryServer_IsDownloadedAndHandedToTheUpdater()
        {
            byte[] build = Encoding.ASCII.GetBytes("new build");
            int port = Shared.FreePort();
            HttpListener web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            web.BeginGetContext(delegate (IAsyncResult ar)
            {
                HttpListenerContext ctx = web.EndGetContext(ar);
                ctx.Response.OutputStream.Write(build, 0, build.Length);
                ctx.Response.Close();
            }, null);

            AppEnvironment.RegMode = RegistryStore.RegistryMode2.RM_User;
            string user = RegistryHelper.GetValue("UserName"), hash = RegistryHelper.GetValue("_drowssap");
            string app = Path.Combine(Path.GetTempPath(), "albetec-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            Process program = null;
            using (DirectoryServerFixture server = new DirectoryServerFixture())
            {
                try
                {
                    // The stand-in announces version.txt's build; the heartbeat tells when it was written.
                    string version = Path.Combine(server.DataFolder, "version.txt");
                    File.WriteAllText(version, "99.0.0.1\thttp://127.0.0.1:" + port + "/Setup.exe\n");
                    File.SetLastWriteTimeUtc(version, DateTime.UtcNow.AddMinutes(-1));

                    foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                        File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
                    BackupProfile profile = SaveManualProfile();
                    File.Move(Path.Combine(AppEnvironment.AppDataFolder, profile.Title + ".tsf"), Path.Combine(app, profile.Title + ".tsf"));
                    int dsPort = Settings.CurrentSettings.DirectoryServerPort;
                    Settings.Load(Path.Combine(app, "Settings.xml"));
                    Settings.CurrentSettings.DirectoryServerPort = dsPort;
                    Settings.CurrentSettings.RegistryMode = (int)RegistryStore.RegistryMode2.RM_User;
                    Settings.CurrentSettings.Save();
                    // The account that the sign-in dialog stores.
                    RegistryHelper.SetValue(new QProperty("UserName", DirectoryServerFixture.Owner));
                    RegistryHelper.SetValue(new QProperty("_drowssap", TestUser.Hash(DirectoryServerFixture.OwnerPassword)));

                    ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "AlbeTec.exe") + "\"");
                    start.UseShellExecute = false;
                    program = Process.Start(start);
                    Assert.True(program.WaitForExit(120000), "the program did not hand over to the updater and exit");
                    string[] handed = File.ReadAllLines(Path.Combine(app, "TrueUpdater.log"));
                    Assert.Single(handed);
                    Assert.Equal(build, File.ReadAllBytes(handed[0]));
                }
                finally
                {
                    if (program != null && !program.HasExited)
                        program.Kill();
                    RegistryHelper.SetValue(new QProperty("UserName", user));
                    RegistryHelper.SetValue(new QProperty("_drowssap", hash));
                    web.Stop();
                    Directory.Delete(app, true);
                }
            }
        }

        [Fact]
        public void Main_WithH_StartsHidden_WithoutIt_Shown()
        {
            Run(new[] { "-h" }, wdw => OnUi(wdw, () =>
            {
                Assert.False(wdw.Visible);
                // A double click on the tray icon brings it back.
                Message dblclk = Message.Create(wdw.Handle, Win32Call.TrayIcon.m_CallbackMessage, IntPtr.Zero, new IntPtr(0x203));
                typeof(MainWdw).GetMethod("WndProc", Hidden).Invoke(wdw, new object[] { dblclk });
                Assert.True(wdw.Visible);
            }));
            Run(new string[0], wdw => OnUi(wdw, () => Assert.True(wdw.Visible)));
        }

        [Fact]
        public void Start_LoadsTheModulesIcons_IntoTheTrayAndTheStatusBar()
        {
            Run(new string[0], wdw => OnUi(wdw, () =>
            {
                Assert.True(Win32Call.TrayIcon.Ready);
                Assert.Equal(new System.Drawing.Size(16, 16), Win32Call.DSStsIcon.Main.GetIcon(ProcessingStage.stsPending).Size);
            }));
        }

        [Fact]
        public void ProfileFramePath_StaysInsideItsBounds_WhereverTheyStart()
        {
            using (System.Drawing.Drawing2D.GraphicsPath path = QGraphics.GetRoundedRectPath(new System.Drawing.Rectangle(20, 2, 100, 40), 4))
            {
                System.Drawing.RectangleF bounds = path.GetBounds();
                Assert.True(bounds.Left >= 20 && bounds.Right <= 120, bounds.ToString());
            }
        }

        [Fact]
        public void Disable_FromTheTrayMenuAndTheMenuItem_TogglesBackups()
        {
            Run(new string[0], wdw => OnUi(wdw, () =>
            {
                MenuItem disable = (MenuItem)typeof(MainWdw).GetField("m_pMnuDisable", Hidden).GetValue(wdw);
                bool enabled = BackupProfile.BackupsEnabled;

                // The tray popup's third item: command 900 + 2.
                Message cmd = Message.Create(wdw.Handle, 0x111, new IntPtr(902), IntPtr.Zero);
                typeof(MainWdw).GetMethod("WndProc", Hidden).Invoke(wdw, new object[] { cmd });
                Assert.Equal(!enabled, BackupProfile.BackupsEnabled);
                Assert.Equal(enabled ? "Enable" : "Disable", disable.Text);

                disable.PerformClick();
                Assert.Equal(enabled, BackupProfile.BackupsEnabled);
                Assert.Equal(enabled ? "Disable" : "Enable", disable.Text);
            }));
        }

        /// <summary>
        /// The Windows stand-in's removable drive Q stands for a folder that is absent at the
        /// start; once it is created the stand-in posts the drive's arrival to the main window,
        /// and the refresh thread's CheckStatus takes the drive letter that WndProc queued.
        /// </summary>
        [Fact]
        public void DriveFolderCreated_ArrivesThroughTheMessageLoop_AtCheckStatus()
        {
            string drive = Path.Combine(Path.GetTempPath(), "albetec-q-" + Guid.NewGuid().ToString("N"));
            var logged = new ConcurrentQueue<string>();
            TraceLog.TraceHandler handler = (sw, level, text) => { logged.Enqueue(text); return 0; };
            Environment.SetEnvironmentVariable("WIN32_REMOVABLE_DRIVE", "Q:" + drive);
            TraceLog.AddHandler(handler);
            try
            {
                Run(new string[0], wdw =>
                {
                    Directory.CreateDirectory(drive);
                    for (int i = 0; i < 100 && !logged.Contains("Manager::CheckStatus(): drive Q arrived."); i++)
                        Thread.Sleep(100);
                    Assert.Contains("Manager::CheckStatus(): drive Q arrived.", logged);
                    Assert.True(CPath.IsRemovableMedia(@"Q:\Backup", true));
                });
            }
            finally
            {
                TraceLog.RemoveHandler(handler);
                Environment.SetEnvironmentVariable("WIN32_REMOVABLE_DRIVE", null);
                Directory.Delete(drive);
            }
        }
    }
}
