/*
 * Reads, writes and checks a fixed 256-byte header, and encrypts or decrypts the file data after
 * it in fixed-size blocks with Rijndael in CBC mode. FileHeader2 holds the header fields and turns
 * them into bytes and back. HostFile opens a host file, parses and validates that header, and
 * compares a SHA-1 of the key with the hash the header stores. Encryption runs BeginEncrypt, then
 * EncryptNext2 any number of times, then EndEncryption or EndEncrypt, which writes the last block
 * and rewrites the header with the CRCs and size; EncryptFile runs that sequence over a source
 * file. Decryption runs BeginDecrypt2, DecryptBlocks and EndDecryption, or DecryptToFile for a
 * whole file, and each plain block of BlockSize bytes becomes one separately finalized encrypted
 * block of PaddedBlockSize bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// Header fields are kept in memory, and SerializeHeader writes them in the same order
    /// ParseHeader reads them; SetDefaults fills a new instance with the values a fresh file starts
    /// with.
    /// </summary>
    class FileHeader2
    {
        /// <summary>
        /// Size of the whole serialized header; ValidateHeader requires HeaderLength to equal it,
        /// and also requires KeyBits to equal this same number 256.
        /// </summary>
        public const int DefaultHdrSize = 256;
        /// <summary>
        /// Expected first field of every host file; ValidateHeader returns 1 when it differs.
        /// </summary>
        public const uint Magic = 0xDEADFACE;
        /// <summary>
        /// SetDefaults writes this as the format version; CheckKey compares the stored key hash
        /// only for headers of this version or later, and SupportsWriteTime is true only above it.
        /// </summary>
        public const int KeyedVersion = 3;
        /// <summary>
        /// Length of the InitVector field, 20 bytes, the size of the SHA-1 hash that
        /// HostFile.ComputeKeyHash stores there.
        /// </summary>
        public const int IvSize = 20;

        // Serialized values
        protected uint Signature;
        protected ushort HeaderLength; // hdrsz
        protected ushort FormatVersion; // ver
        protected ushort Algorithm; // cipher
        protected ushort KeyBits; // keysz
        protected uint BlockLength; // blocksz
        protected uint Reserved;
        protected ushort Flags;
        /// <summary>
        /// Plain-data CRC; it is 0 in the header BeginEncrypt writes first and is set by
        /// HostFile.FinishEncrypt before the header is written again.
        /// </summary>
        protected internal uint Crc; // crc
        /// <summary>
        /// CRC of the encrypted bytes after the header, which HostFile.ComputeCrc can recompute
        /// from the file.
        /// </summary>
        protected internal uint EncryptedCrc; // enc crc
        /// <summary>
        /// Filled by SetDefaults from LicenseUtils.NewGuidBytes; its length sets how many bytes
        /// ParseHeader and SerializeHeader copy, so parsing uses the length of the array already
        /// held.
        /// </summary>
        protected byte[] Salt; // salt
        /// <summary>
        /// -1 from SetDefaults until BeginEncrypt stores the source file size; FinishEncrypt then
        /// replaces it with the count of plain bytes actually encrypted.
        /// </summary>
        protected long DecryptedSize; // size
        /// <summary>
        /// Holds the key hash rather than a cipher IV: BeginEncrypt stores the SHA-1 of the key
        /// here and CheckKey compares against it, while CreateTransform uses an all-zero IV.
        /// </summary>
        protected byte[] InitVector; // sig
        /// <summary>
        /// DateTime ticks; 0 means no write time, which BuildDescription omits and IsWriteTimeValid
        /// accepts.
        /// </summary>
        protected long WriteTimeTicks; // write time

        public FileHeader2()
        {
            SetDefaults();
        }

        public string Describe()
        {
            return BuildDescription(0);
        }

        public string BuildDescription(int level)
        {
            StringBuilder sb = new StringBuilder(512);
            sb.Append("QHostFileHdr");
            sb.Append(string.Format(" V:0x{0}", FormatVersion.ToString()));
            sb.Append(string.Format(" BlkSz:0x{0}", BlockLength.ToString()));
            sb.Append(string.Format(" CrcEncrypted:0x{0}", EncryptedCrc.ToString("X")));
            sb.AppendFormat(" Crc:0x{0}", Crc.ToString("X"));
            if (WriteTimeTicks > 0)
            {
                DateTime dt = WriteTimeUtc;
                sb.AppendFormat(" WriteTimeUtc:{0}", QDateTime.ToDfltString(dt));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads fields at fixed offsets through CMath: signature at 0, header length 4, version 6,
        /// algorithm 8, key bits 10, block length 12, reserved 16, flags 20, CRC 22, encrypted CRC
        /// 26, then the salt from 30, the size, the key hash and the write-time ticks. An exception
        /// from a short array or from CMath becomes error 3360.
        /// </summary>
        public void ParseHeader(byte[] data)
        {
            try
            {
                var offset = 0;
                int size = sizeof(uint);
                Signature = CMath.GetUInt32(data, 0, sizeof(uint));
                offset = offset + sizeof(uint);

                size = sizeof(ushort);
                HeaderLength = (ushort)CMath.GetUInt32(data, offset, sizeof(ushort));
                offset = offset + sizeof(ushort);

                size = sizeof(ushort);
                FormatVersion = (ushort)CMath.GetUInt32(data, offset, sizeof(ushort));
                offset = offset + sizeof(ushort);

                size = sizeof(ushort);
                Algorithm = (ushort)CMath.GetUInt32(data, offset, sizeof(ushort));
                offset = offset + sizeof(ushort);

                size = sizeof(ushort);
                KeyBits = (ushort)CMath.GetUInt32(data, offset, sizeof(ushort));
                offset = offset + sizeof(ushort);

                size = sizeof(uint);
                BlockLength = CMath.GetUInt32(data, offset, sizeof(uint));
                offset = offset + sizeof(uint);

                size = sizeof(uint);
                // The four reserved bytes are stepped over; the Reserved field keeps whatever it
                // held.
                offset = offset + sizeof(uint);

                size = sizeof(ushort);
                Flags = (ushort)CMath.GetUInt32(data, offset, sizeof(ushort));
                offset = offset + sizeof(ushort);

                size = sizeof(uint);
                Crc = CMath.GetUInt32(data, offset, sizeof(uint));
                offset = offset + sizeof(uint);

                size = sizeof(uint);
                EncryptedCrc = CMath.GetUInt32(data, offset, sizeof(uint));
                offset = offset + sizeof(uint);

                // Copies into the arrays already held, so Salt and InitVector must be allocated
                // before parsing, as SetDefaults does.
                for (int i = 0; i < Salt.Length; ++i)
                {
                    Salt[i] = data[offset];
                    offset += 1;
                }

                size = sizeof(ulong);
                DecryptedSize = (long)CMath.GetUInt64(data, offset);
                offset = offset + sizeof(ulong);

                for (int i = 0; i < InitVector.Length; ++i)
                {
                    InitVector[i] = data[offset];
                    offset += 1;
                }

                // Write time added in v4.
                size = sizeof(long);
                // Read from every header whatever its version; zero bytes there give 0 ticks,
                // meaning no write time.
                WriteTimeTicks = CMath.GetInt64(data, offset);
                offset = offset + sizeof(long);
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3360,
                    "QHostFileHdr::SetHdr()",
                    ex);
            }
        }

        /// <summary>
        /// Writes the layout ParseHeader reads into a zero-filled array of HeaderLength bytes, so
        /// bytes after the write time stay zero. An exception, for example from an InitVector
        /// shorter than IvSize, becomes error 3371.
        /// </summary>
        public byte[] SerializeHeader()
        {
            byte[] buffer = new byte[HeaderLength];
            buffer.Initialize();
            byte[] result = buffer;
            try
            {
                int offset = 0;
                int i = 0;
                for (i = 0; i < sizeof(uint); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(Signature, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(ushort); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(HeaderLength, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(ushort); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(FormatVersion, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(ushort); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(Algorithm, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(ushort); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(KeyBits, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(uint); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(BlockLength, i);
                    offset += 1;
                }

                // The reserved field is always written as zeros, not from the Reserved member.
                for (i = 0; i < sizeof(uint); ++i)
                {
                    result[offset] = 0;
                    offset += 1;
                }

                for (i = 0; i < sizeof(ushort); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(Flags, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(uint); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(Crc, i);
                    offset += 1;
                }

                for (i = 0; i < sizeof(uint); ++i)
                {
                    result[offset] = CMath.GetUInt32Byte(EncryptedCrc, i);
                    offset += 1;
                }

                for (i = 0; i < Salt.Length; ++i)
                {
                    result[offset] = Salt[i];
                    offset += 1;
                }

                for (i = 0; i < sizeof(ulong); ++i)
                {
                    result[offset] = CMath.GetUInt64Byte((ulong)DecryptedSize, i);
                    offset += 1;
                }

                // Copies exactly IvSize bytes, so InitVector must hold at least 20.
                for (i = 0; i < IvSize; ++i)
                {
                    result[offset] = InitVector[i];
                    offset += 1;
                }

                // Write time added in v4.
                for (i = 0; i < sizeof(long); ++i)
                {
                    result[offset] = CMath.GetUInt64Byte((ulong)WriteTimeTicks, i);
                    offset += 1;
                }

                // Checked only in debug builds: the fields must end before HeaderLength.
                Debug.Assert(offset < HeaderLength, "QHostFileHdr::GetHdr()");

                return result;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3371,
                    "QHostFileHdr::GetHdr()",
                    ex);
            }
        }

        /// <summary>
        /// Returns the number of the first failing check, or 0 when all pass: 1 signature, 2 header
        /// length not 256, 3 algorithm not 2, 4 key bits not 256, 5 flags above 1, 6 write time out
        /// of range. For example a header with the right signature and length but algorithm 1
        /// returns 3; HostFile.OpenHostFile2 rejects any nonzero code.
        /// </summary>
        public int ValidateHeader()
        {
            var code = 1;
            if (Signature == Magic)
            {
                code = 2;
                if (HeaderLength == DefaultHdrSize)
                {
                    code = 3;
                    if (Algorithm == 2)
                    {
                        code = 4;
                        if (KeyBits == DefaultHdrSize)
                        {
                            code = 5;
                            if (Flags <= 1)
                            {
                                code = 6;
                                if (IsWriteTimeValid())
                                {
                                    code = 0;
                                }
                            }
                        }
                    }
                }
            }
            return code;
        }

        // returns 0 if equal, 1 if not
        public int CheckKey(byte[] keyHash)
        {
            // Headers below KeyedVersion always pass. Otherwise the first InitVector.Length bytes
            // of keyHash must match the stored hash, so keyHash must be at least that long or
            // indexing throws.
            int result = 0;

            // Signature added v3.
            if (Version >= FileHeader2.KeyedVersion)
            {
                var differentByte = -1;
                for (var i = 0; i < InitVector.Length; i++)
                {
                    if (InitVector[i] != keyHash[i])
                    {
                        differentByte = i;
                        break;
                    }
                }

                if (differentByte >= 0)
                {
                    result = 1;
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the array reference itself, so later changes to that array show in the header.
        /// </summary>
        public void SetIv(byte[] iv)
        {
            InitVector = iv;
        }

        protected void SetDefaults()
        {
            Signature = Magic;
            HeaderLength = DefaultHdrSize;
            FormatVersion = FileHeader2.KeyedVersion;
            Algorithm = 2;
            KeyBits = DefaultHdrSize;
            // Taken from HostFile, so a new header and the HostFile buffers sized from it agree on
            // 8192 bytes.
            BlockLength = HostFile.DefaultBlockSize;
            Reserved = 0;
            Flags = 1;
            Crc = 0;
            EncryptedCrc = 0;
            Salt = LicenseUtils.NewGuidBytes();
            // -1 marks a size not yet known.
            DecryptedSize = -1;
            byte[] sig = new byte[FileHeader2.IvSize];
            sig.Initialize();
            InitVector = sig;
            WriteTimeTicks = 0;
        }

        /// <summary>
        /// Zero or negative ticks count as valid; positive ticks must fall within DateTime's range
        /// as CMath.InRange judges it.
        /// </summary>
        protected bool IsWriteTimeValid()
        {
            var valid = true;
            if (WriteTimeTicks > 0)
            {
                if (!CMath.InRange(WriteTimeTicks, DateTime.MinValue.Ticks, DateTime.MaxValue.Ticks))
                {
                    valid = false;
                }
            }
            return valid;
        }

        public ushort Version => FormatVersion;
        public ushort HdrSize => HeaderLength;
        public ushort EncryptionKeySize => KeyBits;
        public uint BlockSize => BlockLength;
        public long FileSize
        {
            get => DecryptedSize;
            set => DecryptedSize = value;
        }

        /// <summary>
        /// The getter throws for ticks beyond DateTime's range, while ParseHeader stores whatever
        /// ticks the file holds.
        /// </summary>
        public DateTime WriteTimeUtc
        {
            get => new DateTime(WriteTimeTicks, DateTimeKind.Utc);
            set => WriteTimeTicks = value.Ticks;
        }

        /// <summary>
        /// SetDefaults writes version 3, so a header built here reports false.
        /// </summary>
        public bool SupportsWriteTime
        {
            get => FormatVersion > FileHeader2.KeyedVersion ? true : false;
        }
    }
    partial class HostFile
    {
        /// <summary>
        /// Plain bytes per block; each full block is encrypted into PaddedBlockSize bytes, 8224
        /// with the default header.
        /// </summary>
        public const uint DefaultBlockSize = 0x2000;//8192;
        public const int DefaultReadSize = 256;

        protected string DecryptedFileName;
        protected string EncryptedFileName;
        protected string EncryptionKey;
        protected FileStream DecryptedStream;
        protected FileStream EncryptedStream;
        protected long PendingBytes;
        /// <summary>
        /// File length as seen by OpenHostFile2 or set by FinishEncrypt; used as the progress total
        /// while decrypting and recomputing CRCs.
        /// </summary>
        protected long EncryptedLength;
        /// <summary>
        /// Created anew by CreateTransform for each run and disposed by ReleaseStreams.
        /// </summary>
        protected ICryptoTransform CryptoTransform;
        /// <summary>
        /// Running CRC of plain bytes, fed by EncryptBlock and by DecryptToFile; GetResumeOffset
        /// also uses its length.
        /// </summary>
        protected QCrc DataCrc;
        /// <summary>
        /// Running CRC of the encrypted bytes EncryptBlock writes; FinishEncrypt stores it in the
        /// header.
        /// </summary>
        protected QCrc EncryptedDataCrc;
        /// <summary>
        /// Holds up to BlockSize plain bytes that EncryptNext2 has not yet encrypted; BufferedCount
        /// says how many are pending.
        /// </summary>
        protected byte[] BlockBuffer;
        /// <summary>
        /// Receives one encrypted block, up to PaddedBlockSize bytes, per DecryptNextBlock call.
        /// </summary>
        protected byte[] ReadBuffer;
        protected int BufferedCount;
        /// <summary>
        /// Limits ReportProgress to one callback per one-second period.
        /// </summary>
        protected CountdownTimer Throttle;
        protected ProgressCallback Progress;

        /// <summary>
        /// Plain bytes handled in the current run, except in ComputeCrc, where it counts file bytes
        /// from the start of the header.
        /// </summary>
        protected long ProcessedBytes;
        protected FileHeader2 HeaderData;

        /// <summary>
        /// The header is not read here, because Initialize gets an empty name; with the key set,
        /// each later open of the file also checks the key hash.
        /// </summary>
        public HostFile(string pEncryptedFileName, string pEncryptionKey, ProgressCallback pCallback)
        {
            Initialize(string.Empty, pCallback);
            EncryptedFileName = pEncryptedFileName;
            EncryptionKey = pEncryptionKey;
        }

        /// <summary>
        /// Like the constructor above, with a plain file name used by EncryptFile, DecryptToFile
        /// and the error texts.
        /// </summary>
        public HostFile(string pDecryptedFileName, string pEncryptedFileName, string pEncryptionKey, ProgressCallback pCallback)
        {
            Initialize(string.Empty, pCallback);
            DecryptedFileName = pDecryptedFileName;
            EncryptedFileName = pEncryptedFileName;
            EncryptionKey = pEncryptionKey;
        }

        /// <summary>
        /// Without a key, Initialize reads and validates the header at once but skips the key
        /// check; BeginEncrypt and BeginDecrypt2 then fail for want of a key.
        /// </summary>
        public HostFile(string pEncryptedFileName, ProgressCallback pCallback)
        {
            Initialize(pEncryptedFileName, pCallback);
        }

        public HostFile(string pEncryptedFileName)
        {
            Initialize(pEncryptedFileName, null);
        }

        public string Describe()
        {
            return BuildDescription(0);
        }

        /// <summary>
        /// Reads HeaderData, which holds defaults until a header has been parsed.
        /// </summary>
        public string BuildDescription(int level)
        {
            StringBuilder sb = new StringBuilder(512);
            sb.Append("HostFile");
            sb.Append(string.Format(" {0}", EncryptedFileName));
            sb.Append(string.Format(" EncryptedSz:{0}", EncryptedLength.ToString("N0")));
            sb.Append(string.Format(" {0}", HeaderData.BuildDescription(level)));
            return sb.ToString();
        }

        /// <summary>
        /// OpenHostFile2 leaves the stream just past the header, so the first DecryptNextBlock
        /// reads the first encrypted block. On any failure all streams are released and the
        /// exception goes on, wrapped as 3377 unless it is already a MyAppException.
        /// </summary>
        public void BeginDecrypt2()
        {
            bool bCleanup = false;
            try
            {
                TraceLog.WriteSwitch(
                    TraceLog.UtilSwitch,
                    QTraceLevel.Verbose,
                    "QHostFile::BeginDecrypt(): Decrypting {0}->{1}.",
                    EncryptedFileName,
                    DecryptedFileName);
                string sError = string.Format("Error decrypting file {0}({1}).", EncryptedFileName, DecryptedFileName);
                ProcessedBytes = 0;
                if (!SizeFormatter.HasValue(EncryptionKey))
                {
                    throw new AppErrorException2(
                        3376,
                        string.Format("{0}. Missing encryption key.", sError));
                }
                EncryptedStream = OpenHostFile2();
                DataCrc = new QCrc();
                EncryptedDataCrc = new QCrc();
                CryptoTransform = CreateTransform(false);
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3377,
                    string.Format("Error preparing decryption {0}->{1}.", EncryptedFileName, DecryptedFileName),
                    ex);
            }
            finally
            {
                if (bCleanup)
                {
                    ReleaseStreams();
                }
            }
        }

        // returns bytes decrypted
        public int DecryptBlocks(long seekIndex, byte[] buffer, int offset, int blockCount)
        {
            // Decrypts up to blockCount blocks into buffer from offset, so buffer needs room for
            // blockCount × BlockSize bytes there. DataCrc is not updated. On failure the streams
            // are released, so BeginDecrypt2 must run again before further calls.
            bool bCleanup = false;
            int i = 0;
            int iTotal = 0;
            try
            {
                // A negative seekIndex continues from the current position. Otherwise it is an
                // encrypted-file offset that must start a block: with a 256-byte header and
                // 8224-byte blocks, 16704 (256 + 2 × 8224) is accepted and 16705 throws 3379.
                if (seekIndex >= 0)
                {
                    Debug.Assert(EncryptedStream.CanSeek, "QHostFile::Decrypt(): can't seek.");
                    // Make sure we are seeking to an encrypted block boundary.
                    if ((seekIndex - HeaderData.HdrSize) % PaddedBlockSize != 0)
                    {
                        throw new AppErrorException2(
                            3379,
                            string.Format("Invalid SeekIndex {0}", seekIndex.ToString("N0")));
                    }
                    EncryptedStream.Seek(seekIndex, SeekOrigin.Begin);
                }


                // Stops early at end of file; the last block may be shorter than BlockSize.
                for (i = 0; i < blockCount; ++i)
                {
                    var block = DecryptNextBlock();
                    if (block == null)
                    {
                        break;
                    }
                    Array.Copy(block, 0, buffer, offset, block.Length);
                    offset = block.Length + offset;
                    iTotal = block.Length + iTotal;
                }
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3378,
                    string.Format("Error decrypting {0}->{1}.", EncryptedFileName, DecryptedFileName),
                    ex);
            }
            finally
            {
                if (bCleanup)
                {
                    ReleaseStreams();
                }
            }

            TraceLog.WriteSwitch(
                TraceLog.UtilSwitch,
                QTraceLevel.Verbose,
                "QHostFile::Decrypt(): Blocks:{0} Bytes:{1}",
                i.ToString("N0"),
                iTotal.ToString("N0"));

            return iTotal;
        }

        /// <summary>
        /// Releases the streams without deleting any plain file.
        /// </summary>
        public void EndDecryption()
        {
            FinishDecrypt(false);
        }

        /// <summary>
        /// Creates or truncates the plain file before BeginDecrypt2, then writes every decrypted
        /// block to it while feeding DataCrc, and finally compares that CRC with the header's
        /// plain-data CRC.
        /// </summary>
        public void DecryptToFile()
        {
            string sError = string.Format("Error decrypting {0}->{1}.", EncryptedFileName, DecryptedFileName);
            try
            {
                FileIoManager.EnsureDirectory(DecryptedFileName);
                DecryptedStream = File.Open(DecryptedFileName, FileMode.Create, FileAccess.Write, FileShare.None);
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3382,
                    string.Format("Error creating file {0}.", DecryptedFileName),
                    ex);
            }
            bool bCleanup = false;
            try
            {
                int iDone = 0;
                BeginDecrypt2();
                // Loops until end of file or until the progress callback returns nonzero.
                while (0 == iDone)
                {
                    var block = DecryptNextBlock();
                    if (block == null)
                    {
                        break;
                    }
                    DecryptedStream.Write(block, 0, block.Length);
                    DataCrc.UpdateCRC32(block, 0, block.Length);
                    ProcessedBytes += block.Length;
                    iDone = ReportProgress(ProcessedBytes, EncryptedLength);
                }
                // This check also runs after an abort by the callback, so a stopped run whose
                // partial CRC differs from the header's ends in error 3359.
                if (DataCrc.Crc != HeaderData.Crc)
                {
                    throw new AppErrorException2(
                        3359,
                        string.Format("{0} Incorrect CRC.", sError));
                }
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3354,
                    sError,
                    ex);
            }
            finally
            {
                // On failure FinishDecrypt deletes the partly written plain file; on success it
                // only closes the streams.
                FinishDecrypt(bCleanup);
            }
            TraceLog.WriteSwitch(
                TraceLog.UtilSwitch,
                QTraceLevel.Verbose,
                "QHostFile::DecryptFile(): Decryption of {0}->{1} complete.",
                EncryptedFileName,
                DecryptedFileName);
        }

        public QCrc RecalculateCrc()
        {
            return ComputeCrc(0);
        }

        /// <summary>
        /// A length of 0 covers the whole file; a positive length is an encrypted-file length that
        /// includes the header, so only length minus HdrSize bytes after the header are read.
        /// Example: 8480 reads 8224 bytes, one full encrypted block. The result is a CRC of
        /// encrypted bytes, comparable with the header's EncryptedCrc, and the progress callback
        /// can stop it early.
        /// </summary>
        public QCrc ComputeCrc(long length)
        {
            QCrc result = new QCrc();

            FileStream fs = null;

            int abort = 0;
            try
            {
                // Starting at HdrSize makes progress comparable with EncryptedLength, the full
                // file length.
                ProcessedBytes = HeaderData.HdrSize;
                // Opens and validates the file, checking the key if one is set, and leaves the
                // position just past the header.
                fs = OpenHostFile2();
                TraceLog.WriteSwitch(
                    TraceLog.UtilSwitch,
                    QTraceLevel.Verbose,
                    "QHostFile::RecalcCrc(): Entry {0}, Sz:{1}.",
                    EncryptedFileName,
                    EncryptedLength.ToString("N0")
                    );

                // Reads in chunks of 1048576 bytes.
                var af = new byte[1048576];
                af.Initialize();
                var buffer = af;

                var remaining = length > 0 ? length - HeaderData.HdrSize : long.MaxValue;
                var read = default(int);
                while (remaining > 0 && 0 == abort)
                {
                    if (length > 0)
                    {
                        read = (int)Math.Min(remaining, buffer.Length);
                    }
                    else
                    {
                        read = buffer.Length;
                    }

                    read = fs.Read(buffer, 0, read);
                    if (read <= 0)
                    {
                        break;
                    }
                    var count = read;
                    remaining = remaining - count;
                    result.UpdateCRC32(buffer, 0, read);
                    ProcessedBytes += count;
                    abort = ReportProgress(ProcessedBytes, EncryptedLength);
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3365,
                    "QHostFile::RecalcCrc()",
                    ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            TraceLog.WriteSwitch(
                TraceLog.UtilSwitch,
                QTraceLevel.Verbose,
                "QHostFile::RecalcCrc(): Complete {0}, Sz:{1}.",
                EncryptedFileName,
                EncryptedLength.ToString("N0"));

            return result;
        }

        /// <summary>
        /// Creates or truncates the encrypted file and writes a first header holding the source
        /// size and key hash, with both CRCs still 0; FinishEncrypt rewrites it at the end. Plain
        /// data then goes in through EncryptNext2.
        /// </summary>
        public void BeginEncrypt()
        {
            bool bCleanup = false;
            byte[] hdr;
            string sO = "encrypting file";
            try
            {
                ProcessedBytes = 0;
                if (!SizeFormatter.HasValue(EncryptionKey))
                {
                    throw new AppErrorException2(
                        3352,
                        string.Format("Error {0} {1}. Missing key.", sO, DecryptedFileName));
                }
                TraceLog.WriteSwitch(
                    TraceLog.UtilSwitch,
                    QTraceLevel.Verbose,
                    "QHostFile::Encrypt(): Begin encryption of {0}->{1} Sz:{2}",
                    DecryptedFileName,
                    EncryptedFileName,
                    SizeFormatter.FormatSize(FileIoManager.GetFileSize(DecryptedFileName)));
                FileIoManager.EnsureDirectory(EncryptedFileName);
                EncryptedStream = OpenFile(true, EncryptedFileName);
                HeaderData.FileSize = FileIoManager.GetFileSize(DecryptedFileName);
                // The header's 20-byte InitVector field gets the SHA-1 of the key, which
                // OpenHostFile2 later compares.
                HeaderData.SetIv(ComputeKeyHash(EncryptionKey));
                hdr = HeaderData.SerializeHeader();
                EncryptedStream.Write(hdr, 0, hdr.Length);
                DataCrc = new QCrc();
                EncryptedDataCrc = new QCrc();
                CryptoTransform = CreateTransform(true);
                BufferedCount = 0;
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3372,
                    string.Format("Error preparing encryption {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }
            finally
            {
                if (bCleanup)
                {
                    ReleaseStreams();
                }
            }
        }

        /// <summary>
        /// Continues an interrupted run of the same object: ReleaseStreams drops any pending
        /// partial block, the header and key are checked again, and the existing file is reopened
        /// for writing without truncation. The caller must then feed plain data from CompletedCount
        /// on through EncryptNext2.
        /// </summary>
        public void ResumeEncrypt()
        {
            try
            {
                ReleaseStreams();

                // Only validates the file; the returned stream is closed at once.
                OpenHostFile2().Close();

                EncryptedStream = OpenFile(false, EncryptedFileName);
                // Example: with 16384 plain bytes counted in DataCrc the target is 256 + 2 × 8224
                // = 16704, and ToPlainOffset turns it back into 16384.
                var seekTarget = GetResumeOffset();
                EncryptedStream.Seek(seekTarget, SeekOrigin.Begin);

                ProcessedBytes = ToPlainOffset(seekTarget);
                CryptoTransform = CreateTransform(true);
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3385,
                    string.Format("Error resuming encryption {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }
        }

        /// <summary>
        /// Encrypts whole blocks and holds any tail in BlockBuffer until the next call or
        /// FinishEncrypt. With offset 0: end 20000 and nothing pending encrypts two 8192-byte
        /// blocks and keeps 3616; a following call with end 8192 takes 4576 bytes to complete that
        /// block, encrypts it, then keeps the remaining 3616.
        /// </summary>
        public void EncryptNext2(byte[] buffer, int offset, int end)
        {
            int blockSize, count, filled;
            bool bCleanup = false;
            try
            {
                blockSize = (int)HeaderData.BlockSize;

                Debug.Assert(BufferedCount < blockSize, "QHostFile::EncryptNext()");
                if (BufferedCount > 0)
                {
                    count = Math.Min(blockSize - BufferedCount, end);
                    filled = BufferedCount + count;
                    if (filled > blockSize)
                    {
                        throw new AppErrorException2(
                            3386,
                            string.Format("Error encrypting {0}->{1}.", DecryptedFileName, EncryptedFileName));
                    }
                    if (filled == blockSize)
                    {
                        Array.Copy(buffer, offset, BlockBuffer, BufferedCount, count);
                        EncryptBlock(BlockBuffer, 0, blockSize);
                        BufferedCount = 0;
                    }
                    else
                    {
                        Array.Copy(buffer, offset, BlockBuffer, BufferedCount, count);
                        BufferedCount = filled;
                    }
                    offset = count + offset;
                }

                // Full blocks are encrypted straight from the caller's buffer without copying.
                while (offset < end && end - offset >= blockSize)
                {
                    EncryptBlock(buffer, offset, blockSize);
                    offset = blockSize + offset;
                }

                var remaining = end - offset;
                if (remaining > 0)
                {
                    Debug.Assert(0 == BufferedCount, "QHostFile::EncryptNext()");
                    BufferedCount = remaining;
                    Array.Copy(buffer, offset, BlockBuffer, 0, BufferedCount);
                }
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3373,
                    string.Format("Error encrypting {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }
            finally
            {
              if (bCleanup)
              {
                ReleaseStreams();
              }
            }
        }

        public void EndEncryption()
        {
            FinishEncrypt(false);
        }

        /// <summary>
        /// Opens the source for reading, runs BeginEncrypt, feeds the source through EncryptNext2
        /// in BlockSize chunks and ends with FinishEncrypt, which on failure keeps only the whole
        /// blocks already written.
        /// </summary>
        public void EncryptFile()
        {
            try
            {
                if (!File.Exists(DecryptedFileName))
                {
                    throw new AppErrorException2(
                        3351,
                        string.Format("Encryption error. Source file {0} not found.", DecryptedFileName));
                }
                DecryptedStream = File.Open(DecryptedFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3353,
                    string.Format("Encryption error. Unable to open source file {0}.", DecryptedFileName),
                    ex);
            }
            bool bCleanup = false;
            try
            {
                int abort = 0;
                BeginEncrypt();

                var af = new byte[HeaderData.BlockSize];
                af.Initialize();
                var buffer = af;
                while (0 == abort)
                {
                    int read = DecryptedStream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    EncryptNext2(buffer, 0, read);
                    // Progress counts bytes already encrypted, not bytes still pending in
                    // BlockBuffer.
                    abort = ReportProgress(ProcessedBytes, HeaderData.FileSize);
                }
            }
            catch (MyAppException)
            {
                bCleanup = true;
                throw;
            }
            catch (Exception ex)
            {
                bCleanup = true;
                throw new AppErrorException2(
                    3350,
                    string.Format("Error encrypting {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }
            finally
            {
                // Also runs after an abort by the callback; bCleanup is then false, so the file is
                // completed as if the source had ended at that point.
                FinishEncrypt(bCleanup);
            }
        }

        public void Close2()
        {
            ReleaseStreams();
        }

        /// <summary>
        /// Plain offset to block index, for example 20000 / 8192 = 2.
        /// </summary>
        public long ToBlockNumber(long position)
        {
            return position / BlockSize;
        }

        /// <summary>
        /// Rounds an encrypted-file offset down to the start of its block: 9000 gives 9000 − ((9000
        /// − 256) mod 8224) = 8480.
        /// </summary>
        public long AlignToBlock(long position)
        {
            return position - ((position - HeaderData.HdrSize) % PaddedBlockSize);
        }

        /// <summary>
        /// Example: 16704 gives 8192 × ((16704 − 256) / 8224) = 16384; an offset not at a block
        /// start throws 3383.
        /// </summary>
        public long ToPlainOffset(long position)
        {
            if (AlignToBlock(position) != position)
            {
                throw new AppErrorException2(
                    3383,
                    string.Format("Invalid SeekIndex {0}", position.ToString("N0")));
            }
            return HeaderData.BlockSize * ((position - HdrSize) / PaddedBlockSize);
        }

        /// <summary>
        /// Plain offset to the encrypted offset of its block: 10000 lies in block 1 and maps to
        /// 8224 + 256 = 8480, while with checkAlignment set 10000 throws 3384 and 8192 maps to
        /// 8480.
        /// </summary>
        public long ToEncryptedOffset(long position, bool checkAlignment)
        {
            long blockNumber = position / BlockSize;
            if (checkAlignment && position % BlockSize != 0)
            {
                throw new AppErrorException2(
                    3384,
                    string.Format("Invalid SeekIndex {0}", position.ToString("N0")));
            }

            return (PaddedBlockSize * blockNumber) + (long)HdrSize;
        }

        // Called by the constructors
        protected void Initialize(string encryptedFileName, ProgressCallback callback)
        {
            // The buffers are sized from the default header, 8192 and 8224 bytes, before any file
            // header is read. When a name is given, the header is read and validated once and the
            // stream closed, which fills HeaderData and EncryptedLength.
            DecryptedFileName = string.Empty;
            EncryptedFileName = encryptedFileName;
            EncryptionKey = string.Empty;
            Progress = callback;
            DecryptedStream = null;
            EncryptedStream = null;
            HeaderData = new FileHeader2();
            BlockBuffer = new byte[HeaderData.BlockSize];
            BlockBuffer.Initialize();
            BufferedCount = 0;
            ReadBuffer = new byte[PaddedBlockSize];
            ReadBuffer.Initialize();
            Throttle = new CountdownTimer(CountdownTimer.SecondsToMsec(1));
            ProcessedBytes = 0;
            if (SizeFormatter.HasValue(EncryptedFileName))
            {
                FileStream fs = OpenHostFile2();
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Each step checks for null, so a second call does nothing more; resetting BufferedCount
        /// discards plain bytes still pending in BlockBuffer.
        /// </summary>
        protected void ReleaseStreams()
        {
            if (DecryptedStream != null)
            {
                DecryptedStream.Close();
                DecryptedStream = null;
            }
            if (EncryptedStream != null)
            {
                EncryptedStream.Close();
                EncryptedStream = null;
            }
            if (CryptoTransform != null)
            {
                CryptoTransform.Dispose();
                CryptoTransform = null;
            }
            BufferedCount = 0;
        }

        /// <summary>
        /// Key size and block size both come from the header's key bits, 256, so the cipher works
        /// on 32-byte blocks; the key is the key string's ASCII bytes and the IV is all zeros. The
        /// default PKCS7 padding is why a full 8192-byte block grows by one cipher block to 8224
        /// bytes.
        /// </summary>
        protected ICryptoTransform CreateTransform(bool encrypt)
        {
            RijndaelManaged rjm;
            int i;
            byte[] iv;
            ICryptoTransform ict = null;

            try
            {
                var Signature = GetKeyBytes(EncryptionKey);
                rjm = new RijndaelManaged();
                rjm.KeySize = (int)HeaderData.EncryptionKeySize;
                rjm.BlockSize = (int)HeaderData.EncryptionKeySize;
                rjm.Mode = CipherMode.CBC;
                iv = rjm.IV;
                for (i = 0; i < iv.Length; ++i)
                {
                    iv[i] = 0;
                }

                if (encrypt)
                {
                    ict = rjm.CreateEncryptor(Signature, iv);
                }
                else
                {
                    ict = rjm.CreateDecryptor(Signature, iv);
                }
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3375,
                    string.Format("GetCryptoTransform() {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }

            return ict;
        }

        protected byte[] GetKeyBytes(string key)
        {
            return Encoding.ASCII.GetBytes(key);
        }

        /// <summary>
        /// The 20-byte SHA-1 of the ASCII key bytes; BeginEncrypt stores it in the header and
        /// CheckKey compares it.
        /// </summary>
        protected byte[] ComputeKeyHash(string key)
        {
            byte[] keyBytes = GetKeyBytes(key);
            SHA1 sha1 = new SHA1Managed();
            return sha1.ComputeHash(keyBytes);
        }

        /// <summary>
        /// The caller owns the returned stream, opened read-only with shared reading and positioned
        /// just past the header. It also refreshes HeaderData and EncryptedLength; after the stream
        /// is opened, any failure closes it before throwing.
        /// </summary>
        protected FileStream OpenHostFile2()
        {
            FileStream fs = null;

            if (!File.Exists(EncryptedFileName))
            {
                throw new AppErrorException2(
                    3355,
                    string.Format("{0} {1} not found.",
                        "Host File", EncryptedFileName));
            }
            try
            {
                fs = File.Open(EncryptedFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3356,
                    string.Format("Error accessing file {0}.", EncryptedFileName),
                    ex);
            }

            try
            {
                EncryptedLength = fs.Length;

                byte[] hdr = new byte[HeaderData.HdrSize];
                hdr.Initialize();
                byte[] c = hdr;

                // Read and parse the header
                if (fs.Read(hdr, 0, hdr.Length) < HeaderData.HdrSize)
                {
                    // A file shorter than the header, or a short read, fails here.
                    throw new AppErrorException2(
                        3357,
                        string.Format("Decryption Error. Encryption hdr for {0} not found.", EncryptedFileName));
                }
                // Overwrites HeaderData, so block size, CRCs and size used afterwards come from
                // the file.
                HeaderData.ParseHeader(hdr);

                // Confirm this is a valid host file
                int iCode = HeaderData.ValidateHeader();
                if (iCode != 0)
                {
                    TraceLog.WriteSwitch(
                        TraceLog.UtilSwitch,
                        QTraceLevel.Verbose,
                        "QHostFile::OpenHostFile(): Invalid Host File {0} Code:{1} {2}.",
                        Describe(), iCode.ToString(), CMath.DumpBytes(hdr));

                    throw new AppErrorException2(
                        3358,
                        string.Format(
                            "File {0} is not a valid host file ({1}).", EncryptedFileName, iCode.ToString()));
                }

                // cannot validate key if plaintext is supplied
                if (SizeFormatter.HasValue(EncryptionKey))
                {
                    // Headers below KeyedVersion pass this check whatever the key.
                    var Sig = ComputeKeyHash(EncryptionKey);
                    if (0 != HeaderData.CheckKey(Sig))
                    {
                        throw new AppErrorException2(
                            3367,
                            string.Format("Incorrect Encryption Key for file {0}.", EncryptedFileName));
                    }
                }
            }
            catch (MyAppException)
            {
                fs.Close();
                throw;
            }
            catch (Exception ex)
            {
                fs.Close();
                throw new AppErrorException2(
                    3364,
                    "QHostFile::OpenHostFile()",
                    ex);
            }
            return fs;
        }

        /// <summary>
        /// Calls the callback at most once per throttle period; between calls, or with no callback,
        /// it returns 0 so loops continue. The timer restarts even when no callback is set.
        /// </summary>
        protected int ReportProgress(long done, long total)
        {
            int i = 0; // Return 0 = continue
            if (Throttle.Done)
            {
                if (Progress != null)
                {
                    i = Progress(done, total);
                }
                Throttle.Restart();
            }
            return i;
        }

        /// <summary>
        /// With create the file is created or truncated; otherwise it must already exist. Both open
        /// write-only and unshared.
        /// </summary>
        protected FileStream OpenFile(bool create, string fileName)
        {
            FileStream fs = null;
            try
            {
                if (create)
                {
                    fs = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                else
                {
                    fs = File.Open(fileName, FileMode.Open, FileAccess.Write, FileShare.None);
                }
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3370,
                    string.Format("Error trying to create {0} {1}.",
                        "Host File", fileName),
                    ex);
            }
            return fs;
        }

        /// <summary>
        /// Each call finalizes one block on its own: a full 8192-byte block becomes 8224 bytes, and
        /// a short last block of 100 bytes becomes 128. ProcessedBytes counts the plain bytes.
        /// </summary>
        protected void EncryptBlock(byte[] buffer, int offset, int count)
        {
            DataCrc.UpdateCRC32(buffer, offset, count);
            var encrypted = CryptoTransform.TransformFinalBlock(buffer, offset, count);

            EncryptedDataCrc.UpdateCRC32(encrypted);
            EncryptedStream.Write(encrypted, 0, encrypted.Length);
            ProcessedBytes += count;
        }

        protected byte[] DecryptNextBlock()
        {
            int read;
            byte[] block = null;
            try
            {
                // Reads at most one padded block; at end of file null is returned, which ends the
                // DecryptBlocks and DecryptToFile loops.
                read = EncryptedStream.Read(ReadBuffer, 0, PaddedBlockSize);
                if (read > 0)
                {
                    block = CryptoTransform.TransformFinalBlock(ReadBuffer, 0, read);
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (CryptographicException ex)
            {
                // A CryptographicException, such as invalid padding from a wrong key or damaged
                // data, becomes 3366.
                throw new AppErrorException2(
                    3366,
                    $"{EncryptedFileName}",
                    ex);
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3381,
                    string.Format("Error decrypting {0}->{1}.", EncryptedFileName, DecryptedFileName),
                    ex);
            }
            return block;
        }

        // the block expansion factor
        public static double DfltBlockOverhead => 1.00390625;
        public FileHeader2 Hdr => HeaderData;

        public ushort Version => HeaderData.Version;
        public ushort HdrSize => HeaderData.HdrSize;
        public int BlockSize => (int)HeaderData.BlockSize;
        /// <summary>
        /// 256 key bits shifted right by 3 give 32 bytes of padding room, plus 8192 gives 8224.
        /// </summary>
        public int PaddedBlockSize => (HeaderData.EncryptionKeySize >> 3) + (int)HeaderData.BlockSize;
        public QCrc DecryptedCrc => DataCrc;

        public void Dispose4()
        {
            // Prevent finalization code for this object from
            // executing a second time.
            GC.SuppressFinalize(this);

            ReleaseStreams();
        }

        public const int DfltHdrSize = FileHeader2.DefaultHdrSize;

        // The plain-data CRC in the header; FinishEncrypt stores the running CRC there.
        public uint CRC => HeaderData.Crc;
        // The CRC of the encrypted data after the header, as the header records it.
        public uint EncryptedCrc => HeaderData.EncryptedCrc;
        // The running CRC of the plain data encrypted or decrypted so far.
        public uint DecryptedCrcValue => DataCrc.Crc;
        public long DecryptedLength => HeaderData.FileSize;
        public long Length => EncryptedLength;
        // Plain bytes encrypted or decrypted so far.
        public long CompletedCount => ProcessedBytes;

        /// <summary>
        /// cancel true keeps only the whole blocks already written and leaves the first header in
        /// place.
        /// </summary>
        public void EndEncrypt(bool cancel)
        {
            FinishEncrypt(cancel);
        }

        // A finished encryption writes the last, short block and the final header. A cancelled
        // or failed one keeps the whole blocks already written, so that ResumeEncrypt can go on
        // after them.
        protected void FinishEncrypt(bool cancel)
        {
            try
            {
                if (!cancel && EncryptedStream != null)
                {
                    if (BufferedCount > 0)
                    {
                        EncryptBlock(BlockBuffer, 0, BufferedCount);
                        BufferedCount = 0;
                    }
                    // A resumed file may have held more than was written again.
                    EncryptedStream.SetLength(EncryptedStream.Position);
                    EncryptedLength = EncryptedStream.Length;
                    HeaderData.Crc = DataCrc.Crc;
                    HeaderData.EncryptedCrc = EncryptedDataCrc.Crc;
                    HeaderData.FileSize = ProcessedBytes;
                    byte[] hdr = HeaderData.SerializeHeader();
                    // Seeks back to rewrite the first header in place; its length is unchanged, so
                    // no data moves.
                    EncryptedStream.Seek(0, SeekOrigin.Begin);
                    EncryptedStream.Write(hdr, 0, hdr.Length);
                }
            }
            catch (MyAppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppErrorException2(
                    3374,
                    string.Format("Error completing encryption {0}->{1}.", DecryptedFileName, EncryptedFileName),
                    ex);
            }
            finally
            {
                ReleaseStreams();
            }
        }

        // A failed decryption to a file (DecryptToFile) removes the partly written plain copy.
        protected void FinishDecrypt(bool cancel)
        {
            ReleaseStreams();
            if (cancel && SizeFormatter.HasValue(DecryptedFileName))
            {
                FileIoManager.ForceDeleteFile(DecryptedFileName, false);
            }
        }

        // The running CRCs cover the whole blocks written before the interruption, so the
        // encryption goes on after them. A HostFile that did not begin the file has none and
        // starts again after the header.
        protected long GetResumeOffset()
        {
            if (DataCrc == null || EncryptedDataCrc == null)
            {
                DataCrc = new QCrc();
                EncryptedDataCrc = new QCrc();
                return HdrSize;
            }
            // Example: a DataCrc length of 8192 gives block 1 and offset 8224 + 256 = 8480; a
            // length that is not a multiple of BlockSize throws 3384.
            return ToEncryptedOffset(DataCrc.Length, true);
        }

        // Called to provide information about decompression progress.
        // Return value:
        //    0 -  Continue
        //    1 -  Abort
        public delegate int ProgressCallback(long SzDone, long SzTotal);
    }
}
