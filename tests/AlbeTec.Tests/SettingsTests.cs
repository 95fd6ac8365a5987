/*
 * Tests Settings defaults and the save-and-reload round trip through an XML file. Settings.Load
 * makes the settings in the given file current, CurrentSettings returns them, and Save writes them
 * back. LoadCopy reads the saved file into a separate instance, which the second test compares
 * field by field and through Equals.
 */
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters because
    /// CurrentSettings is static state that each test replaces through Load.
    /// </summary>
    [Collection("Settings")]
    public class SettingsTests
    {
        [Fact]
        public void NoFile_GivesTheDefaults_PointingAtThisMachine()
        {
            string file = Path.Combine(Path.GetTempPath(), "albetec-settings-none.xml");
            // File.Delete does nothing when the file is absent, so Load always starts from a
            // missing file and must fall back to the defaults without creating it.
            File.Delete(file);

            Settings.Load(file);

            Settings s = Settings.CurrentSettings;
            Assert.True(Settings.AreSettingsDefined());
            Assert.Equal(file, s.FileName);
            Assert.False(File.Exists(file));
            Assert.Equal("127.0.0.1", s.DirectoryServerAddress);
            // The help URL carries the same loopback address as DirectoryServerAddress, with port
            // 11038 rather than the host port 11037.
            Assert.Equal("http://127.0.0.1:11038/help/settings", Settings.GetDSUrl(TSWebLinkT.TSWL_Help_Settings));
            Assert.Equal("Normal", s.LogSettings.ReportingLevel);
            Assert.Equal((ulong)TraceLog.DefaultTraceLevel, s.LogSettings.TraceLevelCode);
            Assert.Equal(8000000L, s.LogSettings.MaxLogFileSize);
            Assert.Equal(11037, s.HostSettings.HostPort);
            Assert.True(s.InternalSettings.FileItemsCache);
            Assert.Equal(Path.GetTempPath(), s.SystemSettings.GetEffectiveTmpDir());
            Assert.Equal(4096, Settings.GetEffectiveSetting(s.InternalSettings.Block_BlockSize, 4096));
        }

        [Fact]
        public void SavedSettings_LoadBackThroughTheXmlFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "albetec-settings-saved.xml");
            File.Delete(file);
            Settings.Load(file);
            Settings s = Settings.CurrentSettings;
            s.SoundsOn = false;
            s.DataTransferSpeedBps = 80000;
            s.SystemSettings.TmpDir = "/tmp/albetec-tmp";
            // ChangeReportingLevel sets both the level name and the trace code, here 0x1234, and
            // the reloaded copy must report both.
            s.LogSettings.ChangeReportingLevel("Trace", 0x1234);
            s.HostSettings.ArchiveType = "Zip";
            s.HostSettings.OtherRemoteHosts.Add("hostA");
            s.UISettings.ProfileTextColor = new QColor(10, 20, 30);
            s.InternalSettings.Block_SearchDecayRate = 0.25;
            s.InternalSettings.BandwidthSchedule = new BwSchedule(BwSchedule.BwScheduleTemplate.Weekday);
            s.Save();

            Settings copy = Settings.LoadCopy();

            Assert.NotSame(s, copy);
            Assert.True(copy.Equals(s));
            Assert.False(copy.SoundsOn);
            Assert.Equal("Trace", copy.LogSettings.ReportingLevel);
            Assert.Equal(0x1234UL, copy.LogSettings.TraceLevelCode);
            Assert.Equal(ArchiveTypes.Zip, copy.HostSettings.ArchiveTypeCode);
            Assert.Equal("hostA", copy.HostSettings.OtherRemoteHosts[0]);
            // QColor is compared through its ARGB value and the bandwidth schedule through its
            // Dump text, rather than as objects.
            Assert.Equal(new QColor(10, 20, 30).Color.ToArgb(), copy.UISettings.ProfileTextColor.Color.ToArgb());
            Assert.Equal(0.25, copy.InternalSettings.Block_SearchDecayRate);
            Assert.Equal(s.InternalSettings.BandwidthSchedule.Dump(), copy.InternalSettings.BandwidthSchedule.Dump());

            // Changing only the reporting level on the copy makes Equals false, so Equals covers
            // the log settings.
            copy.LogSettings.ChangeReportingLevel("Minimal", 0);
            Assert.False(copy.Equals(s));
        }
    }
}
