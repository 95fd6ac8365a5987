using System.IO;
using System.Windows.Forms;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Settings")]
    public class SettingsWindowTests
    {
        internal class Window : SettingsWindow
        {
            public Window(Settings s) : base(s) { }
            /// <summary>"Hide the window when it is minimized" (Settings.HideWhenMinimized).</summary>
            public CheckBox HideCheck { get { return IncludeSystemCheck; } }
            public void Ok() { AddExclusionButton.PerformClick(); }
            public void Cancel() { BrowseButton.PerformClick(); }
        }

        [Fact]
        public void Ok_SavesTheChangedSetting_Cancel_KeepsTheOldOne()
        {
            // The program loads its settings at start (MainWdw.Initialize) before any window opens.
            Settings.Load(Path.Combine(Path.GetTempPath(), "albetec-settings-window.xml"));
            bool old = Settings.LoadCopy().HideWhenMinimized;
            string oldSound = RegistryHelper.GetAppEventKeyValue2("BackupStart");
            try
            {
                // Cancel after a change: the window asks, the answer Yes closes it, nothing is saved.
                Settings copy = Settings.LoadCopy();
                using (var ask = new DialogAnswerer(f => DialogAnswerer.Click(f, "Yes")))
                using (var window = new Window(copy))
                {
                    window.Show();
                    window.HideCheck.Checked = !old;
                    window.Cancel();
                    Assert.Single(ask.Answered);
                    Assert.Equal(DialogResult.Cancel, window.DialogResult);
                }
                Assert.Equal(old, Settings.LoadCopy().HideWhenMinimized);

                // Cancel with sounds off writes no sound path: the chosen sounds stay.
                RegistryHelper.SetAppEventKeyValue("BackupStart", "start.wav");
                copy = Settings.LoadCopy();
                copy.SoundsOn = false;
                using (new DialogAnswerer(f => DialogAnswerer.Click(f, "Yes")))
                using (var window = new Window(copy))
                {
                    window.Show();
                    window.Cancel();
                }
                Assert.Equal("start.wav", RegistryHelper.GetAppEventKeyValue2("BackupStart"));

                // OK: the change is in the edited copy, which the caller saves as MainWdw does.
                copy = Settings.LoadCopy();
                using (var window = new Window(copy))
                {
                    window.Show();
                    window.HideCheck.Checked = !old;
                    window.Ok();
                    Assert.Equal(DialogResult.OK, window.DialogResult);
                }
                copy.Save();
                Assert.Equal(!old, Settings.LoadCopy().HideWhenMinimized);
            }
            finally
            {
                Settings restore = Settings.LoadCopy();
                restore.HideWhenMinimized = old;
                restore.Save();
                RegistryHelper.SetAppEventKeyValue("BackupStart", oldSound);
            }
        }
    }
}
