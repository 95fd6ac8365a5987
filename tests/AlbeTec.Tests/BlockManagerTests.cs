/*
 * Checks block matching between two copies of a file. The host side describes each whole block of
 * its copy, and the client side finds those blocks in an edited copy. The test rebuilds the edited
 * file from the matched host blocks plus the bytes between them. The edited copy has 100 bytes
 * inserted and one byte flipped, so only the blocks these touch and the tail should need sending.
 */
using System;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Settings")]
    public class BlockManagerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "albetec-block-" + Guid.NewGuid().ToString("N"));

        public BlockManagerTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        // The host describes its copy block by block; the client looks for each block in its
        // edited file, sends the bytes between matches and has the host copy the matched blocks
        // from its copy.
        [Fact]
        public void EditedFile_SendsOnlyTheChangedBlocks_AndRebuildsIdentical()
        {
            const int B = 1024;
            Settings.Load(Path.Combine(dir, "settings.xml"));
            byte[] old = new byte[20 * B + 300];
            new Random(11).NextBytes(old);
            MemoryStream edit = new MemoryStream();
            edit.Write(old, 0, 5 * B + 10);
            edit.Write(new byte[100], 0, 100);                      // 100 bytes inserted in block 5
            edit.Write(old, 5 * B + 10, old.Length - 5 * B - 10);
            byte[] edited = edit.ToArray();
            edited[12 * B + 5] ^= 0xFF;                             // one byte changed in block 11
            string oldPath = Path.Combine(dir, "old.bin");
            string newPath = Path.Combine(dir, "new.bin");
            File.WriteAllBytes(oldPath, old);
            File.WriteAllBytes(newPath, edited);

            BlockManager host = new BlockManager(oldPath, B, 1 << 20);
            HostBlockManager blocks = new HostBlockManager(old.Length, B, 0, 64, 4);
            // Only whole blocks are described: with 20 × 1024 + 300 bytes that is blocks 0 to 19,
            // and the 300-byte tail is left to be sent as it is.
            for (long seek = 0; seek + B <= old.Length; seek += B)
            {
                host.LoadBlockAt(seek);
                blocks.BlockQueue.Enqueue(new QBlockInfo(host.SeekIndex, host.CheckSum, host.CRC));
            }

            BlockManager client = new BlockManager(newPath, B, 1 << 20);
            client.SearchOffsetIncr = 1;
            ThroughputTimer throughput = new ThroughputTimer("Bps");
            MemoryStream rebuilt = new MemoryStream();
            long position = 0, sent = 0;
            byte[] block = new byte[B];
            while (blocks.NextBlock2() > 0)
            {
                // A block is first tried in place at the current position and only otherwise
                // searched for within 4 × B bytes. Block 6 (old offset 6144) sits at 6244 after
                // the insertion, so the search from 5120 finds it and the 1124 bytes before it are
                // sent.
                long found = (client.LoadBlockAt(position) > 0 && client.MatchesBlock(blocks)) ? position : client.FindMatch(blocks, 4 * B, throughput);
                // A block found nowhere (block 5 with the insertion, block 11 with the flipped
                // byte) is skipped without moving the position, so its bytes go out with the gap
                // before the next match.
                if (found < 0)
                    continue;
                rebuilt.Write(edited, (int)position, (int)(found - position));
                sent += found - position;
                host.ReadBlock(blocks.SeekIndex, block);
                rebuilt.Write(block, 0, B);
                position = found + B;
            }
            rebuilt.Write(edited, (int)position, edited.Length - (int)position);
            sent += edited.Length - position;

            Assert.Equal(edited, rebuilt.ToArray());
            // block 5 with the insertion, block 11 and the 300-byte tail
            Assert.Equal(B + 100 + B + 300, sent);
        }
    }
}
