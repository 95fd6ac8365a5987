/*
 * Tests the seeding sync of ThreadedHostFile. Files of random bytes are encrypted with HostFile
 * into a source folder and then synced to a target folder with a key, and each test reads the
 * outcome from the last progress report. A sync with the matching key must decrypt every file, and
 * a repeat must skip copies that are already current. An empty key must copy the encrypted bytes
 * as they are, and a different key must end with status 1.
 */
using System;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class SeedingSyncTests
    {
        const string Key = "0123456789abcdef0123456789ABCDEF";

        static string Encrypted(string plainFolder, string encryptedFolder, string relativeName, int size)
        {
            byte[] data = new byte[size];
            // Seeding Random with the size makes the content repeatable for each size, so the two
            // files of the first test, 20000 and 70001 bytes, also differ in content.
            new Random(size).NextBytes(data);
            string plain = Path.Combine(plainFolder, relativeName);
            Directory.CreateDirectory(Path.GetDirectoryName(plain));
            File.WriteAllBytes(plain, data);
            string encrypted = Path.Combine(encryptedFolder, relativeName);
            Directory.CreateDirectory(Path.GetDirectoryName(encrypted));
            // The plain file is kept and its path returned, so a test can compare a decrypted copy
            // with it byte for byte.
            new HostFile(plain, encrypted, Key, null).EncryptFile();
            return plain;
        }

        static ThreadedHostFile.FileProgress Sync(string source, string target, string key)
        {
            ThreadedHostFile.FileProgress last = null;
            ThreadedHostFile seeding = new ThreadedHostFile();
            try
            {
                // The callback keeps only the latest progress and returns 0; a MyAppException is
                // swallowed so a failed sync is judged by the status in that last report.
                seeding.QueueSync(source, target, key, p => { last = p; return 0; }, true);
            }
            catch (MyAppException)
            {
            }
            seeding.StopThread(true);
            return last;
        }

        [Fact]
        public void SeedingSync_CopiesTheFolder_DecryptingWithTheKey_AndSkipsCurrentCopies()
        {
            string root = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N"));
            string plain = Path.Combine(root, "plain");
            string source = Path.Combine(root, "host");
            string target = Path.Combine(root, "restored");
            string first = Encrypted(plain, source, "a.doc", 20000);
            string second = Encrypted(plain, source, Path.Combine("sub", "b.doc"), 70001);

            ThreadedHostFile.FileProgress done = Sync(source, target, Key);
            Assert.True(done.Done);
            Assert.Equal(0, done.m_Status);
            Assert.Equal(2, done.m_Touched.Count);
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(target, "a.doc")));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(Path.Combine(target, "sub", "b.doc")));

            // The second run over the same target processes both files but touches neither, since
            // the restored copies are already current.
            done = Sync(source, target, Key);
            Assert.Equal(0, done.m_Status);
            Assert.Equal(2, done.m_Processed.Count);
            Assert.Equal(0, done.m_Touched.Count);
        }

        [Fact]
        public void SeedingSync_WithoutKeyCopies_AndAWrongKeyEndsWithErrorStatus()
        {
            string root = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "host");
            Encrypted(Path.Combine(root, "plain"), source, "a.doc", 5000);

            ThreadedHostFile.FileProgress copied = Sync(source, Path.Combine(root, "copy"), string.Empty);
            Assert.Equal(0, copied.m_Status);
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, "a.doc")), File.ReadAllBytes(Path.Combine(root, "copy", "a.doc")));

            // A key other than the one used in Encrypted makes decryption fail: Done is still set,
            // status is 1, and no file counts as touched.
            ThreadedHostFile.FileProgress failed = Sync(source, Path.Combine(root, "wrong"), "ZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZZ");
            Assert.True(failed.Done);
            Assert.Equal(1, failed.m_Status);
            Assert.Equal(0, failed.m_Touched.Count);
        }
    }
}
