/*
 * Checks QUtils helpers: the CRC-32 of the standard check string, whole and as a slice of a larger
 * buffer; a byte sum over a range; and a tri-state parsed from text that answers with the caller's
 * default while undefined.
 */
using System.Text;
using QUtils;
using Xunit;

namespace AlbeTec.Tests
{
    public class ChecksumTests
    {
        [Fact]
        public void Crc32_OfCheckString_IsTheStandardValue()
        {
            Assert.Equal(0xCBF43926u, QCrc.CRC32("123456789"));
            byte[] data = Encoding.ASCII.GetBytes("xx123456789");
            // Offset 2 and length 9 skip the "xx" prefix, so the slice is exactly the check
            // string.
            Assert.Equal(0xCBF43926u, QCrc.CRC32(data, 2, 9));

            // An instance that reports the inverted register gives back the value it was set to.
            QCrc crc = new QCrc(data);
            crc.Crc = 0x12345678u;
            Assert.Equal(0x12345678u, crc.Crc);
        }

        [Fact]
        public void Checksum_AddsTheBytesOfTheRange()
        {
            // Start 1, count 3 covers bytes 1, 2 and 250 (253), leaving out both 9s.
            Assert.Equal(1u + 2u + 250u, QChecksum.GetChecksum(new byte[] { 9, 1, 2, 250, 9 }, 1, 3));
        }

        [Fact]
        public void TriState_ParsesItsValueAndFallsBackToTheDefault()
        {
            QTriState undefined = new QTriState();
            Assert.Equal("Undefined", undefined.Value);
            Assert.True(undefined.GetState(true));
            QTriState st = new QTriState();
            // Upper case "TRUE" and lower case "false" both parse.
            st.Value = "TRUE";
            Assert.True(st.GetState(false));
            st.Value = "false";
            Assert.False(st.GetState(true));
        }
    }
}
