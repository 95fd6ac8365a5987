/*
 * Encrypts a random file with a key and checks that the encrypted file reports the original
 * length. The file is then decrypted back to identical bytes. Decrypting with another key must
 * throw a MyAppException and leave no output file behind.
 */
using System;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class HostFileTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "albetec-host-" + Guid.NewGuid().ToString("N"));

        public HostFileTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void FileEncryptedWithKey_ReadsBackIdentical_AndAWrongKeyFails()
        {
            byte[] data = new byte[50000];     // six whole blocks and a short one
            new Random(7).NextBytes(data);
            string plain = Path.Combine(dir, "plain.bin");
            string encrypted = Path.Combine(dir, "plain.bin.enc");
            string decrypted = Path.Combine(dir, "decrypted.bin");
            File.WriteAllBytes(plain, data);
            // The key bytes are the 256-bit cipher key, so a key has 32 characters.
            string key = "6f1c2a9e0b7d4c3e8a5f1b2c9d0e7a64", otherKey = "0b7d4c3e8a5f1b2c9d0e7a646f1c2a9e";

            new HostFile(plain, encrypted, key, null).EncryptFile();
            // The length is read from the encrypted file alone, with no key given.
            Assert.Equal(data.Length, new HostFile(encrypted).DecryptedLength);

            new HostFile(decrypted, encrypted, key, null).DecryptToFile();
            Assert.Equal(data, File.ReadAllBytes(decrypted));

            string wrong = Path.Combine(dir, "wrong.bin");
            MyAppException error = Assert.ThrowsAny<MyAppException>(() => new HostFile(wrong, encrypted, otherKey, null).DecryptToFile());
            Assert.Equal(3367, error.ErrorCode);
            // The failed decryption leaves no partial output file.
            Assert.False(File.Exists(wrong));
        }
    }
}
