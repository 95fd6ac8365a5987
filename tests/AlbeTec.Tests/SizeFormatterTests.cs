/*
 * Tests SizeFormatter's text conversions: byte sizes stepping by 1024, rates stepping by 1000 with
 * three significant digits, hex encoding and parsing, and CSV quoting. Checks whose output depends
 * on number formatting run inside Invariant, which switches the thread culture and restores it
 * afterwards.
 */
using System;
using System.Globalization;
using System.Threading;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class SizeFormatterTests
    {
        // The formatters use the current culture; the expected texts are written for the invariant one.
        static void Invariant(Action check)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The finally block restores the saved culture even when an assertion throws, so later
            // tests on this thread keep their culture.
            try { check(); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Fact]
        public void Sizes_StepBy1024_WithBytesBelowOneKilobyte()
        {
            Invariant(() =>
            {
                // 1023 stays in bytes with a group separator, 1024 is the first value shown as 1.0
                // KB, and 1536 = 1.5 × 1024 gives 1.5 KB.
                Assert.Equal("1,023 bytes", SizeFormatter.FormatSize(1023L));
                Assert.Equal("1.0 KB", SizeFormatter.FormatSize(1024));
                Assert.Equal("1.5 KB", SizeFormatter.FormatSize(1536L));
                Assert.Equal("1.0 MB", SizeFormatter.ConvFileSizeToStr(1048576L));
                // 3UL << 30 is 3 × 1024³. The status string below gets 2048 × 1048576 = 2³¹ bytes
                // with 2 decimals, hence 2.00 GB.
                Assert.Equal("3.0 GB", SizeFormatter.FormatSize(3UL << 30));
                Assert.Equal("2.00 GB", SizeFormatter.FormatByteStatusString(2048L * 1048576, 2, null));
                Assert.Equal("2.5 MB", SizeFormatter.ByteToMegaByte(2621440L));
            });
        }

        [Fact]
        public void Numbers_KeepThreeSignificantDigits_AndRatesStepBy1000()
        {
            // The decimals needed for the given significant digits: 1.234 needs 2 for 1.23, 1234
            // needs none, and 0.0123 with 2 digits needs 3 for 0.012.
            Assert.Equal(2, SizeFormatter.SignificantDecimals(1.234, 3));
            Assert.Equal(0, SizeFormatter.SignificantDecimals(1234.0, 3));
            Assert.Equal(3, SizeFormatter.SignificantDecimals(0.0123, 2));
            Invariant(() =>
            {
                // 12345 / 1000 = 12.345, cut to three significant digits as 12.3 KBps; 512 is
                // under 1000 and keeps the bare unit.
                Assert.Equal("12.3 KBps", SizeFormatter.FormatRate(12345.0, "Bps"));
                Assert.Equal("512 Bps", SizeFormatter.FormatRate(512.0, "Bps"));
            });
        }

        [Fact]
        public void Hex_IsUpperCaseWithoutSeparators_AndParsesBack()
        {
            byte[] guid = new byte[16];
            guid[0] = 0xAB;
            guid[15] = 0x01;
            string text = SizeFormatter.GuidBytesToString(guid);
            Assert.Equal(32, text.Length);
            Assert.Equal("AB000000000000000000000000000001", text);
            Assert.Equal("0A1B", SizeFormatter.ToHexStr(new byte[] { 0x0A, 0x1B }));
            Assert.Equal(0xFEDCBA9876543210UL, SizeFormatter.ParseHexQword(0xFEDCBA9876543210UL.ToString("X")));
            Assert.Equal(0x1Au, SizeFormatter.ParseHex("1a"));
            // Text that is not hex parses to 0, as does null for ParseHexQword.
            Assert.Equal(0u, SizeFormatter.ParseHex("zz"));
            Assert.Equal(0UL, SizeFormatter.ParseHexQword(null));
        }

        [Fact]
        public void CsvField_IsQuotedOnlyWhenItHoldsACommaQuoteOrLineBreak()
        {
            Assert.Equal("plain text", SizeFormatter.CsvField("plain text"));
            Assert.Equal("\"a,b\"", SizeFormatter.CsvField("a,b"));
            Assert.Equal("\"say \"\"hi\"\"\"", SizeFormatter.CsvField("say \"hi\""));
            Assert.Equal("\"two\nlines\"", SizeFormatter.CsvField("two\nlines"));
            Assert.Equal("", SizeFormatter.CsvField(null));
        }
    }
}
