/*
 * Checks the file queue of FileIoManager: a plain copy, a versioned store that keeps only the
 * newest copies, and the error for a missing source. Each test calls StopThread(true) on the
 * manager before reading the results.
 */
using System;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Settings")]
    public class FileIoManagerTests
    {
        public FileIoManagerTests()
        {
            // Each test gets default settings, loaded again in this constructor, which xUnit runs
            // once per test. The Settings collection keeps other settings-loading classes from
            // running at the same time.
            Shared.LoadDefaultSettings();
        }

        [Fact]
        public void CopyFile_ThroughTheQueue_WritesAnIdenticalFile()
        {
            string folder = Shared.NewDir("fileio");
            string source = Path.Combine(folder, "a.bin");
            string target = Path.Combine(folder, "sub", "b.bin");
            byte[] data = new byte[100000];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(source, data);

            // Given the target file path, this makes its folder "sub" exist before the copy.
            FileIoManager.EnsureDirectory(target);
            FileIoManager fileIo = new FileIoManager();
            fileIo.CopyFile(source, target, null, true);
            fileIo.StopThread(true);

            Assert.Equal(data, File.ReadAllBytes(target));
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void VersionFile_ThroughTheQueue_KeepsMaxVersionsNewestFirst()
        {
            string root = Shared.NewDir("fileio");
            // The archive is made to keep 3 versions of the file. The fourth upload therefore
            // pushes the oldest out: copy 4 ends at index 0, and no version 3 exists.
            FileVersionArchive archive = new FileVersionArchive(ArchiveTypes.Native, root, @"C:\data\report.txt", 3, true, false);
            FileIoManager fileIo = new FileIoManager();
            for (int i = 1; i <= 4; i++)
            {
                string upload = Path.Combine(root, "upload" + i + ".tmp");
                File.WriteAllText(upload, "copy " + i);
                fileIo.VersionFile(upload, archive, true);
                // The upload file no longer exists once VersionFile returns.
                Assert.False(File.Exists(upload));
            }
            fileIo.StopThread(true);

            Assert.Equal("copy 4", File.ReadAllText(archive.GetVersionPath(0)));
            Assert.Equal("copy 3", File.ReadAllText(archive.GetVersionPath(1)));
            Assert.Equal("copy 2", File.ReadAllText(archive.GetVersionPath(2)));
            Assert.False(File.Exists(archive.GetVersionPath(3)));
        }

        [Fact]
        public void CopyFile_OfAMissingSource_ReportsTheErrorToTheCaller()
        {
            string folder = Shared.NewDir("fileio");
            FileIoManager fileIo = new FileIoManager();
            MyAppException e = Assert.Throws<MyAppException>(() => fileIo.CopyFile(Path.Combine(folder, "none.bin"), Path.Combine(folder, "x.bin"), null, true));
            // The missing source is reported by the CopyFile call itself, as a MyAppException the
            // caller catches.
            Assert.Equal(10237, e.ErrorCode);
            fileIo.StopThread(true);
        }
    }
}
