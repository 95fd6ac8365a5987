/*
 * Tests ZipArchiver by passing a password-protected file through a master zip and back out.
 * SaveToMaster zips a file with a password into a temporary archive and adds that archive to the
 * master under a full-path entry name. Restore copies the entry into a new archive and then
 * extracts it with the password. The tests check the entry's size, time and compression, that
 * saving again replaces only that entry, and that a wrong password throws.
 */
using System;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder, made
    /// in the constructor and deleted with its contents in Dispose.
    /// </summary>
    public class ZipArchiverTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "albetec-zip-" + Guid.NewGuid().ToString("N"));

        public ZipArchiverTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        string MakeFile(string name, int size, int seed, DateTime writtenUtc)
        {
            byte[] data = new byte[size];
            new Random(seed).NextBytes(data);
            for (int i = 0; i < size; i += 3) data[i] = (byte)'a';    // compressible, not trivially
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            // The write time is set after the data is written, so both the archive entry and the
            // extracted file can be checked against it.
            File.SetLastWriteTimeUtc(path, writtenUtc);
            return path;
        }

        // The client zips a file with a password, the host stores it in its master zip without
        // knowing the password, and a restore copies it out again and extracts it.
        string SaveToMaster(string master, string source, string entryName, string password)
        {
            // A unique name for each call keeps the transmit archives of repeated saves apart.
            ZipArchiver transmit = new ZipArchiver(Path.Combine(dir, Guid.NewGuid().ToString("N") + ZipArchiver.ArchiveExtension));
            transmit.Password = password;
            transmit.CompressionLevel = ZipArchiver.ZipCompression.Max;
            transmit.QueueCompress(source, source, true);
            new ZipArchiver(master).AddFile(transmit.ArchiveName, entryName, true);
            return transmit.ArchiveName;
        }

        string Restore(string master, string entryName, string password)
        {
            ZipArchiver single = new ZipArchiver(Path.Combine(dir, Guid.NewGuid().ToString("N") + ZipArchiver.ArchiveExtension));
            // No password is set on the archive that copies the entry out of the master; only
            // client, which extracts it, gets one.
            single.AddFile(master, entryName, true);
            ZipArchiver client = new ZipArchiver(single.ArchiveName);
            client.Password = password;
            string target = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".out");
            client.QueueExtract(target, entryName, true);
            client.WaitForJob(true);
            return target;
        }

        [Fact]
        public void FileInPasswordZip_IsRestoredIdentical_AndFindEntryReportsSizeAndDate()
        {
            // The seconds are even, a time that the two-second DOS timestamps of zip entries can
            // hold exactly.
            DateTime written = new DateTime(2021, 3, 4, 5, 6, 8, DateTimeKind.Utc);
            string source = MakeFile("report.txt", 70000, 1, written);
            string master = Path.Combine(dir, "MyArchive.zip");

            SaveToMaster(master, source, @"C:\data\report.txt", "secret");

            ZipArchiver archive = new ZipArchiver(master);
            Assert.True(archive.IsValidArchive());
            FileEntry entry = archive.FindEntry(@"C:\data\report.txt");
            Assert.Equal((ulong)70000, entry.FileSize);
            Assert.Equal(written, entry.Timestamp.DT);
            Assert.NotEqual(255, entry.EncryptionMethod);
            Assert.NotEqual(ZipArchiver.ZipCompression.NoCompression, entry.CompressionLevel);
            Assert.Null(archive.FindEntry(@"C:\data\other.txt"));

            string restored = Restore(master, @"C:\data\report.txt", "secret");
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(restored));
            Assert.Equal(written, File.GetLastWriteTimeUtc(restored));
        }

        [Fact]
        public void SavingAgain_ReplacesTheEntry_KeepsTheOthers_AndAWrongPasswordFails()
        {
            DateTime written = new DateTime(2022, 1, 2, 3, 4, 6, DateTimeKind.Utc);
            string master = Path.Combine(dir, "MyArchive.zip");
            SaveToMaster(master, MakeFile("a1.txt", 5000, 2, written), @"C:\a.txt", "pw");
            string b = MakeFile("b.txt", 9000, 3, written);
            SaveToMaster(master, b, @"C:\b.txt", "pw");
            // Saving a.txt again under the same entry name replaces it: the entry then holds the
            // 12000 bytes of the later file, while b.txt stays and restores intact.
            SaveToMaster(master, MakeFile("a2.txt", 12000, 4, written), @"C:\a.txt", "pw");

            ZipArchiver archive = new ZipArchiver(master);
            Assert.Equal((ulong)12000, archive.FindEntry(@"C:\a.txt").FileSize);
            Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(Restore(master, @"C:\b.txt", "pw")));

            // Extracting with a password other than the one used to save raises MyAppException
            // with error code 10307.
            MyAppException error = Assert.ThrowsAny<MyAppException>(() => Restore(master, @"C:\b.txt", "wrong"));
            Assert.Equal(10307, error.ErrorCode);
        }
    }
}
