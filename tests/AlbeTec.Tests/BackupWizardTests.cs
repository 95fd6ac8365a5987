/*
 * Walks the backup wizard through all four of its steps, as a user would, and checks the profile
 * it builds. A subclass reaches the form's protected controls: a folder is dropped on the file
 * list, then the destination and title are typed and a weekly schedule is set. Each Next or Finish
 * is a button click. Settings are loaded from a fresh temporary file first. A DialogAnswerer
 * clicks OK on any modal box, so an unexpected prompt shows up as a failed assertion rather than a
 * hung test.
 */
using System;
using System.IO;
using System.Windows.Forms;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// Shares the xUnit "Settings" collection with the other classes that load settings, so xUnit
    /// runs none of them in parallel with this one.
    /// </summary>
    [Collection("Settings")]
    public class BackupWizardTests
    {
        /// <summary>
        /// Drives the wizard's own controls; a folder is added the way a drop on the list adds it.
        /// </summary>
        internal class Wizard : BackupWizardForm
        {
            public Wizard() : base(null, code => 0, false, "Profile 1") { }

            public void DropFolder(string path)
            {
                var data = new DataObject(DataFormats.FileDrop, new[] { path });
                // The file list is passed as the sender, and the drop carries one path in FileDrop
                // format with Copy as both the allowed and the chosen effect.
                OnDragDrop(FileBrowser_FileList, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            }

            public void Next() { btn__Next.PerformClick(); }
            public void Finish() { btn__Finish.PerformClick(); }
            public WizardSteps Step { get { return CurrentStep; } }
            public TextBox Destination { get { return FullArchiveFolderName; } }
            public TextBox Title { get { return ProfileTitle; } }

            public void ScheduleWeekly(DayOfWeek day, DateTime time)
            {
                piScheduledBackup.Checked = true;
                // Index 2 of the interval list must come out as the "Week" interval in the
                // profile. Only the Sunday and Monday boxes are set here; the other day boxes keep
                // whatever the form shows.
                ScheduleIntervals.SelectedIndex = 2;
                cbSun.Checked = day == DayOfWeek.Sunday;
                cbMon.Checked = day == DayOfWeek.Monday;
                ScheduledTime.Value = time;
            }
        }

        [Fact]
        public void WizardDrivenThroughItsPages_MakesTheProfile()
        {
            string src = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string dest = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(src, "a.txt"), "some data");
            // The program loads its settings at start (MainWdw.Initialize); a profile reads them.
            string settings = Path.Combine(Path.GetTempPath(), "albetec-settings-wizard.xml");
            // Deleted so that Settings.Load does not read what an earlier run saved.
            File.Delete(settings);
            Settings.Load(settings);
            try
            {
                // Any message box on the way (free space, temp space) is answered and makes the test fail.
                using (var boxes = new DialogAnswerer(f => DialogAnswerer.Click(f, "OK")))
                using (var wizard = new Wizard())
                {
                    wizard.Show();
                    Assert.Equal(WizardSteps.Step1, wizard.Step);

                    wizard.DropFolder(src);
                    wizard.Next();
                    Assert.Equal(WizardSteps.Step2, wizard.Step);

                    wizard.Destination.Text = dest;
                    wizard.Next();
                    Assert.Equal(WizardSteps.Step3, wizard.Step);

                    // 21.5 hours after midnight is the 9:30 PM that the profile's schedule time is
                    // expected to read.
                    wizard.ScheduleWeekly(DayOfWeek.Monday, DateTime.Today.AddHours(21.5));
                    wizard.Next();
                    Assert.Equal(WizardSteps.Step4, wizard.Step);

                    wizard.Title.Text = "Docs";
                    wizard.Finish();

                    Assert.Empty(boxes.Answered);
                    Assert.Equal(DialogResult.OK, wizard.DialogResult);
                    BackupProfile p = wizard.Profile;
                    Assert.Equal(1, p.SrcFiles.FileSet.ItemCount);
                    Assert.Equal(src, p.SrcFiles.FileSet.get_Item(0).FolderName);
                    Assert.True(p.IsLocalBackup);
                    Assert.Equal(dest, p.DestSettings.ArchiveFullName);
                    Assert.False(p.IsManualBackup);
                    Assert.Equal("Week", p.Sched.Interval);
                    Assert.Equal("9:30 PM", p.Sched.Time);
                    Assert.True(Schedule.DayIsSet(p.Sched.DayCode, Schedule.ScheduleDays.Monday));
                    Assert.False(Schedule.DayIsSet(p.Sched.DayCode, Schedule.ScheduleDays.Sunday));
                    Assert.Equal("Docs", p.Title);
                }
            }
            finally
            {
                Directory.Delete(src, true);
                Directory.Delete(dest, true);
            }
        }
    }
}
