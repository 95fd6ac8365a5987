/*
 * Tests the Win32Call helpers against what .NET reports: the free space and drive type of a
 * temporary folder, a non-empty OS version string, a machine GUID that is stable between calls,
 * and a WTimer that becomes signaled after its due time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Win32Call;
using Xunit;

namespace AlbeTec.Tests
{
    public class Win32CallTests
    {
        [Fact]
        public void DiskManagement_GivesTheFreeSpaceAndTypeOfAFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Of the drives whose root prefixes the folder, the one with the longest root is
                // the most specific volume, the one that holds the folder.
                DriveInfo drive = DriveInfo.GetDrives()
                    .Where(d => folder.StartsWith(d.RootDirectory.FullName))
                    .OrderBy(d => d.RootDirectory.FullName.Length).Last();
                // 64L << 20 is 64 MiB (67,108,864 bytes) of slack, since other processes may
                // change the free space between the two readings.
                long slack = 64L << 20;
                // A file not yet made there counts on the folder's volume too.
                Assert.InRange(DiskManagement.GetDiskFree(folder), drive.TotalFreeSpace - slack, drive.TotalFreeSpace + slack);
                Assert.InRange(DiskManagement.GetDiskFree(Path.Combine(folder, "new", "file.dat")), drive.TotalFreeSpace - slack, drive.TotalFreeSpace + slack);
                Assert.Equal(0, DiskManagement.GetDiskFree("relative"));

                Assert.Equal(3, DiskManagement.GetDiskType(folder)); // fixed
                Assert.Equal(1, DiskManagement.GetDiskType(Path.Combine(folder, "missing"))); // no root dir
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void COSVersion_GivesAVersionString()
        {
            Assert.False(string.IsNullOrWhiteSpace(COSVersion.GetOSVerStr()));
        }

        [Fact]
        public void MiscWin32_MachineGuid_IsTheNodeHalfOfASequentialUuid_InHex()
        {
            // Bytes 8 to 15 (clock sequence and node) of the UUID, two hex digits each.
            string guid = MiscWin32.GetComputerGuid();
            Assert.Matches(new Regex("^[0-9A-F]{16}$"), guid);
            Assert.Equal(guid, MiscWin32.GetComputerGuid());
        }

        private class ProbeTimer : WTimer
        {
            public ProbeTimer(DateTime date) : base(date) { }
            /// <summary>
            /// ProbeTimer exists only to expose WTimer's m_Signaled field to the test.
            /// </summary>
            public bool Signaled => m_Signaled;
        }

        [Fact]
        public void WTimer_SetASecondAhead_Fires()
        {
            // WTimer adds a second of its own, so this one is due in about two.
            var timer = new ProbeTimer(DateTime.Now.AddSeconds(1));
            Assert.False(timer.Signaled);
            // SpinUntil polls for up to 10000 ms, well past the two seconds the timer should need.
            Assert.True(SpinWait.SpinUntil(() => timer.Signaled, 10000));
        }
    }
}
