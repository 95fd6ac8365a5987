using System;
using System.Runtime.InteropServices;
using System.Diagnostics;


/// <summary>
/// Field layout of a decoded key. Copy_RawTo_Data fills it from 15 bytes in declaration order, each
/// multi-byte field low byte first.
/// </summary>
[Serializable]
public class LicenseStruct
{
    /// <summary>
    /// license serial number consists of 
    ///  an ushort:(65k) and
    ///  a byte:(255)
    /// = 24 bit number == 16M
    /// </summary>
    public UInt16 SerialNumberLower;
    /// <summary>
    /// SerialNumber combines the two as Upper &lt;&lt; 16 | Lower. For example Upper 1 and Lower
    /// 0x82B8 give 99000, the highest serial ValidateAgainstUuid accepts.
    /// </summary>
    public byte SerialNumberUpper;
    //  build and version numbers are unsigned bytes
    // 

    public UInt16 VersionMin;
    public UInt16 VersionMax;

    //  specifies what feature set the license represents:
    public byte ProductNameCode;   //  feature combination
    /// <summary>
    /// The low 4 bits are the Edition and the high 4 bits the FeatureCode: 0x23 is edition 3,
    /// feature 2.
    /// </summary>
    public byte EditionCode;       //  feature combination

    // lower 12 bits: days of the license, upper 4 bits: license method
    public UInt16 LicenseDuration; 
    // how many licenses this license permits
    // for time limited licenses, the year the license applies to
    public UInt16 nLicenses;   

    /// <summary>
    /// Sum of the first 13 key bytes, compared by MatchesCrc.
    /// </summary>
    public UInt16 CRC;

}// end struct LicenseStruct


namespace App.Messaging
{
    /// <summary>
    /// Version strings and key/id generation helpers
    /// </summary>
    internal class LicenseUtils
    {
        /// <summary>
        /// NewGuidBytes returns this many bytes.
        /// </summary>
        public static int GuidByteCount = 16;

        public static string GetMajorMinorVersion()
        {
            var thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            // Minor is padded to two digits, so version 2.5 gives "2.05".
            return thisVersion.Major.ToString() + "." + thisVersion.Minor.ToString("D2");
        }// GetMajorMinorVersion()

        public static string GetBuildRevision()
        {
            var thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            return thisVersion.Build.ToString() + "." + thisVersion.Revision.ToString();
        }// GetBuildRevision()

        public static string GenerateKey()
        {
            var rijndael = new System.Security.Cryptography.RijndaelManaged();
            // After KeySize is set to 256, reading Key yields 32 newly generated random bytes.
            rijndael.KeySize = 256;
            var cryptokey = rijndael.Key;

            return SizeFormatter.BytesToString(cryptokey);
        }// GenerateKey()


        public static string GenerateId()
        {
            return SizeFormatter.GuidBytesToString(NewGuidBytes());
        }// GenerateId()

        public static byte[] NewGuidBytes()
        {
            var gid = System.Guid.NewGuid(); // a .NET random uuid from the OS

            // ToByteArray stores the first three Guid fields low byte first, so the byte order
            // differs from the Guid's text form.
            return gid.ToByteArray();
        }// NewGuidBytes()
    }// class LicenseUtils


    /// <summary>
    /// License Key decoding and validation logic
    /// </summary>
    internal partial class License
    {

        // statics..
        protected static License currentLicense = null;
        protected static int majorVersion = 0;
        protected static int minorVersion = 0;
        protected static string buildString = null; // Major.Minor.Build.Revision of this assembly



        /// <summary>
        /// Three groups of 8 chars decode to 5 bytes each, so 24 chars give 15 bytes.
        /// </summary>
        protected const int KeyDataLength = 15; // decoded key size in bytes


        protected const int KeyStringLength = 24;

        /// <summary>
        /// used in key decoding: bytes produced per group
        /// </summary>
        protected const int EncodedGroupBits = 5;

        /// <summary>
        /// used in key decoding: chars per group
        /// </summary>
        protected const int GroupSize = 8;

        protected const int DataTailLength = 7;

        protected const int AlphabetLength = 32;

        protected const int BitsPerChar = 5;


        /// <summary>
        /// Id the license is bound to. Time limited licenses must carry it in
        /// their version fields.
        /// </summary>
        protected uint uuid;


        /// <summary>
        /// The license in structured format
        /// </summary>
        protected LicenseStruct licenseData; // in-memory image


        /// <summary>
        /// The decoded key bytes
        /// </summary>
        protected byte[] keyBytes;


        protected int pendingIndex;


        /// <summary>
        /// Set if the license parsed is not in error
        /// </summary>
        protected bool isValid;


        /// <summary>
        /// for keeping the orginal key alive
        /// </summary>
        protected string keyString;


        /// <summary>
        /// How far validation got; 100 means every check passed
        /// </summary>
        protected int validationScore;


        /// <summary>
        /// When set, each char's value is taken relative to the previous char's index and its
        /// position in the group; see DecodeKey.
        /// </summary>
        protected static bool isAlternateDecoding = true;

        protected static string alphabet = "123456789ABCDEFGHIJKLMNPQRSTWXYU";

        public static void SetCurrentLicense(License rLicense)
        {
            // static initialization
            //
            CurLicense = rLicense;
            // CurLicense must be assigned first, because the edition copied into Edition2 is read
            // back through it.
            Edition2.EditionCode = CurLicense.EditionCode;
        }// SetCurrentLicense()

        // for DevLicense
        public static void ClearCurrentLicense()
        {
            // static initialization
            //
            CurLicense = new License(/*string*/null, /*uint*/0);
            // A null key keeps the defaults, so this license carries edition code 1 and Uuid 0.
            Edition2.EditionCode = CurLicense.EditionCode;
        }// ClearCurrentLicense()


        /// <summary>
        /// Ctor to initialize the object with defaults
        /// </summary>
        public License()
        {
            InitializeDefaults();
        }// License()


        /// <summary>
        /// Decode and validate a license key
        /// </summary>
        /// <param name="pKeyStr"></param>
        /// <param name="Uuid"></param>
        public License(string pKeyStr, uint Uuid)
        {

            // Defaults come first. An empty key then keeps a valid default license, and a
            // wrong-length key leaves default fields with isValid false.
            InitializeDefaults();

            // null pKeyStr is Okay, it leaves the default license
            // 
            if (SizeFormatter.HasText(pKeyStr))
            {
                if (pKeyStr.Length == KeyStringLength)
                {
                    // The key text is kept even when validation fails, so LicenseKeyStr still
                    // returns it; IsValidLicenseDefined checks isValid as well.
                    this.keyString = pKeyStr;
                    this.uuid = Uuid;

                    // From text to a byte array. Each group of 8 chars gives 5 bytes
                    keyBytes = DecodeKey(pKeyStr);

                    // Must run before validation, which reads licenseData rather than keyBytes for
                    // every check except the checksum.
                    Copy_RawTo_Data();

                    this.ValidateAgainstUuid(Uuid);
                }
                else
                {
                    isValid = false;
                }
            }

        }// License()


        /// <summary>
        /// Check the stored CRC against the checksum of the decoded key bytes
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool MatchesCrc(ushort TheCrc)
        {
            return ComputeChecksum(keyBytes) == TheCrc;

        }// MatchesCrc()

        protected void InitializeDefaults()
        {
            // A license built without a key starts out valid.
            isValid = true;

            keyString = null;
            uuid = 0;

            licenseData = new LicenseStruct();
            keyBytes = new byte[KeyDataLength];

            licenseData.ProductNameCode = 1;

            licenseData.EditionCode = 1;

            licenseData.VersionMin = (ushort)0;
            licenseData.VersionMax = (ushort)0;
            licenseData.SerialNumberLower = 0;
            licenseData.SerialNumberUpper = 0;
            licenseData.LicenseDuration = (ushort)0;
            licenseData.nLicenses = (ushort)1;

            var thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            License.majorVersion = thisVersion.Major;  // the object's static data
            License.minorVersion = thisVersion.Minor;
            string s_Build;
            var build = thisVersion.Build;
            var rev = thisVersion.Revision;
            s_Build = build.ToString() + "." + rev.ToString();

            License.buildString = String.Format("{0}.{1}.{2}", thisVersion.Major.ToString(), thisVersion.Minor.ToString(), s_Build);
        }// InitializeDefaults()


        /// <summary>
        /// Score the decoded license. It is valid only if every check passes.
        /// </summary>
        /// <param name="Uuid">the id the license must be bound to</param>
        protected void ValidateAgainstUuid(uint Uuid)
        {
            // The score records how far the checks got: 1 after the CRC, plus one per method
            // check, then reset to 10 once all method checks pass, 11 for a supported edition and
            // 100 when fully valid. A failure leaves the score where it stopped.
            bool valid = false;
            validationScore = 0;

            if (this.MatchesCrc(licenseData.CRC))
            {
                ++validationScore;
                // Checks run in order and stop at the first failure. The CRC check comes first, so
                // the other fields are judged only once the bytes add up.
                if (SerialNumber <= 99000)
                {
                    bool passed = true;

                    // Methods other than Standard and Fixed get no method checks and go on with
                    // passed still true.
                    if (this.LicenseMethod == LicenseMethodKind.Standard)
                    {
                        ++validationScore;
                        passed = MaxMajorVersion <= 10;
                        if (passed)
                        {
                            ++validationScore;
                            passed = MinMajorVersion <= 1;
                        }
                        if (passed)
                        {
                            ++validationScore;
                            passed = LicenseCount <= 2000;
                        }
                    }
                    else if (this.LicenseMethod == LicenseMethodKind.Fixed)
                    {
                        // A Fixed license is bound to one Uuid: the Uuid's low word must equal
                        // VersionMin and its high word VersionMax.
                        ++validationScore;
                        passed = licenseData.VersionMin == CMath.GetLoWord(Uuid);
                        if (passed)
                        {
                            ++validationScore;
                            passed = licenseData.VersionMax == CMath.GetHiWord(Uuid);
                        }
                        if (passed)
                        {
                            ++validationScore;
                            passed = LicenseDuration <= 365;
                        }
                        if (passed)
                        {
                            // For Fixed licenses LicenseCount holds the year, accepted from 2008
                            // to 2099. LicenseDuration holds the last 0-based day of that year, at
                            // most 365.
                            ++validationScore;
                            passed = LicenseCount >= 2008;
                        }
                        if (passed)
                        {
                            ++validationScore;
                            passed = LicenseCount <= 2099;
                        }
                    }

                    if (passed)
                    {
                        validationScore = 10;
                        if (Edition2.IsSupportedEdition(this.EditionCode))
                        {
                            ++validationScore;
                            // The method is the top 4 bits (0..15), so this rejects only 15.
                            if ((int)this.LicenseMethod < 15)
                            {
                                validationScore = 100;
                                valid = true;
                            }
                        }
                    }
                }
            }
            isValid = valid;
        }// ValidateAgainstUuid()


        protected byte LowByte(ushort value)
        {
            return (byte)value;
        }// LowByte()

        protected byte HighByte(ushort value)
        {
            return (byte)(value >> 8);
        }// HighByte()


        /// <summary>
        /// Sum of all key bytes but the last two
        /// </summary>
        /// <param name="data"></param>
        protected ushort ComputeChecksum(byte[] data)
        {
            ushort sum = 0;
            // Only the first 13 bytes are summed, because the last two hold the stored CRC. The
            // sum is at most 13 × 255 = 3315, so it never wraps for a 15-byte key.
            Debug.Assert(data.Length == KeyDataLength);

            for (int i = 0; i < data.Length - 2; i++)
            {
                sum = (ushort)(data[i] + sum);
            }
            return sum;
        }// ComputeChecksum()


        /// <summary>
        /// convert the 24 char key text to the bytes of the key.
        /// Every char stands for five bits, every group of 8 chars gives 5 bytes.
        /// </summary>
        /// <param name="text"></param>
        protected byte[] DecodeKey(string text)
        {
            int len = text.Length;
            Debug.Assert((len % GroupSize) == 0);

            // 24 / 8 × 5 = 15 bytes.
            byte[] bytes = new byte[(len / GroupSize) * EncodedGroupBits];

            if (KeyStringLength == len)
            {
                // prevIndex is not reset between groups, so the first char of a group depends on
                // the last char of the previous group.
                int prevIndex = 0;
                int ix = 0;     // first char of the current group
                int offs = 0;   // first byte of the current group
                uint carry = 0;
                do
                {
                    ulong quint = 0;
                    int bitShift = 0;
                    int j = 0;
                    uint n = 0;
                    do
                    {
                        // The sbyte cast keeps only the low 8 bits of the char. A char outside the
                        // alphabet gives IndexOf -1, which counts as 31 after the 5-bit mask.
                        sbyte by = (sbyte)text[j + ix];
                        int ch = by;
                        uint b1 = (uint)alphabet.IndexOf((char)ch);

                        if (isAlternateDecoding)
                        {
                            // Unsigned arithmetic wraps and only the low 5 bits are kept below, so
                            // the value is (carry - 7j - previous index + index) mod 32.
                            b1 = carry - n - (uint)prevIndex + b1;
                        }
                        prevIndex = alphabet.IndexOf((char)ch);

                        // Char j of the group fills bits 5j..5j+4, with the first char lowest.
                        quint = quint | ((ulong)(b1 & (AlphabetLength - 1)) << bitShift);

                        ++j;
                        // n steps by 7 per char, so the loop ends after 8 chars, when n reaches
                        // 56.
                        n += DataTailLength;
                        bitShift += BitsPerChar;
                    } while (n < GroupSize * DataTailLength);

                    // The 40 bits go out as 5 bytes, lowest byte first.
                    for (int shift = 0; shift < EncodedGroupBits * 8; shift += 8)
                    {
                        bytes[offs++] = (byte)(quint >> shift);
                    }

                    // Each group lowers carry by 35, wrapping as uint; only its value mod 32
                    // matters.
                    carry -= EncodedGroupBits * DataTailLength;
                    ix += GroupSize;
                } while (ix < KeyStringLength);
                return bytes;
            }

            // The constructor checks the length first, so it never reaches this path.
            Debug.Assert(false, "CLicense::FromText()");
            bytes[0] = 0xAA; // license invalid
            return bytes;

        }// DecodeKey()


        /// <summary>
        /// Unpack the 15 decoded key bytes into the license fields, in the order the fields are
        /// declared, low byte first. The last two bytes are the CRC.
        /// </summary>
        protected void Copy_RawTo_Data()
        {
            // Offsets are serial 0..2, VersionMin 3..4, VersionMax 5..6, product 7, edition 8,
            // duration 9..10, count 11..12 and CRC 13..14. GetUInt32 reads low byte first, so
            // bytes 0x34, 0x12 give 0x1234.
            licenseData.SerialNumberLower = (ushort)CMath.GetUInt32(keyBytes, 0, 2);
            licenseData.SerialNumberUpper = keyBytes[2];
            licenseData.VersionMin = (ushort)CMath.GetUInt32(keyBytes, 3, 2);
            licenseData.VersionMax = (ushort)CMath.GetUInt32(keyBytes, 5, 2);
            licenseData.ProductNameCode = keyBytes[7];
            licenseData.EditionCode = keyBytes[8];
            licenseData.LicenseDuration = (ushort)CMath.GetUInt32(keyBytes, 9, 2);
            licenseData.nLicenses = (ushort)CMath.GetUInt32(keyBytes, 11, 2);
            licenseData.CRC = (ushort)CMath.GetUInt32(keyBytes, 13, 2);
        }// Copy_RawTo_Data()


        public static License CurLicense
        {
            get
            {
                // Debug.Assert fires in debug builds only; release builds return null when no
                // license was set.
                Debug.Assert(currentLicense != null, "CLicense::get_CurLicense(): No License");

                return currentLicense;
            }
            protected set { currentLicense = value; }
        }//CurLicense


        /// <summary>
        /// This is how we tell the app what version to target.
        /// </summary>
        public static int MajorVersion
        {
            get { return License.majorVersion; }
        }

        public static int MinorVersion
        {
            get { return License.minorVersion; }
        }

        public static string BuildStr
        {
            get
            {
                // buildString stays null until the first License is constructed.
                Debug.Assert(License.buildString != null, "CLicense::get_BuildStr()");

                return License.buildString;
            }
        }


        public bool IsValidLicense
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return isValid; }
        }

        public uint ProductNameCode { get { return licenseData.ProductNameCode; } }

        public Edition EditionCode
        {
            get { return (Edition)((licenseData.EditionCode) & 0x0F); }
        }


        public uint FeatureCode
        {
            get { return (uint)((licenseData.EditionCode) >> 4); }
        }

        public uint SerialNumber
        {
            get { return (uint)((licenseData.SerialNumberUpper) << 16) | ((licenseData.SerialNumberLower)); }
        }

        public uint MaxMajorVersion
        {
            get { return (uint)((licenseData.VersionMax) & 0xFF); }
        }

        public uint MaxMinorVersion
        {
            get { return (uint)((licenseData.VersionMax & 0xFF00) >> 8); }
        }

        public uint MinMajorVersion
        {
            get { return (uint)((licenseData.VersionMin) & 0xFF); }
        }

        public uint MinMinorVersion
        {
            get { return (uint)((licenseData.VersionMin & 0xFF00) >> 8); }
        }

        public LicenseMethodKind LicenseMethod
        {
            // These are the upper 4 bits of the stored field; the lower 12 are the day count.
            get { return (LicenseMethodKind)((licenseData.LicenseDuration) >> 12); }
        }

        public uint LicenseDuration
        {
            get { return (uint)((licenseData.LicenseDuration) & 0x0FFF); }
            protected set
            {
                // Keeps the method bits and replaces the lower 12: 0x1005 set to 400 gives 0x1190.
                // Values above 4095 lose their high bits.
                licenseData.LicenseDuration = (ushort)((licenseData.LicenseDuration) & 0xF000);
                licenseData.LicenseDuration = (ushort)((licenseData.LicenseDuration) | (value & 0x0FFF));
            }
        }

        public int LicenseCount
        {
            get { return licenseData.nLicenses; }
        }

        public string LicenseKeyStr { get { if (keyString != null) return keyString; return string.Empty; } }

        public uint Uuid { get { return uuid; } }

        /// <summary>
        /// LicenseStruct is a class, so callers get the live instance, and their changes show in
        /// this license.
        /// </summary>
        public LicenseStruct LicenseStructure { get { return licenseData; } }

        public bool IsValidLicenseDefined
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool f;
                if (keyString != null && keyString.Length == KeyStringLength && IsValidLicense)
                    f = true;
                else
                    f = false;

                return f;
            }

        }// IsValidLicenseDefined


        /// <summary>
        /// What is the max hosted users that will actually be enforced for this object
        /// </summary>
        public int MaxHostedUserCount
        {
            get 
            {
                int _val = Edition2.MaxHostedUsers;

                // Only the Administrative edition can raise the edition limit to LicenseCount; a
                // smaller count never lowers it.
                if (EditionCode == Edition.Administrative)
                {
                    _val = Math.Max(_val, this.LicenseCount);
                }
                return _val;
            }
        }// MaxHostedUserCount


        public bool Expired
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool bReturn = false;

                // Only Fixed licenses expire, and the check uses UTC. With LicenseDuration 31 and
                // year 2024, day 31 (0-based) is 1 February, so the license is expired from 2
                // February.
                if (this.LicenseMethod == LicenseMethodKind.Fixed)
                {
                    var license_LCount = (int)this.LicenseDuration;
                    var year = this.LicenseCount;
                    var dt = DateTime.UtcNow;
                    var today = dt.DayOfYear - 1; // 0 based

                    if (dt.Year > year || (dt.Year == year && today > license_LCount))
                        bReturn = true;
                }
                return bReturn;
            }//Expired


        }//Expired


        /// <summary>
        /// How far validation got
        /// </summary>
        public int ValidationScore
        {
            get
            {
                return validationScore;
            }
        }// ValidationScore

        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }// Dispose()


    }// end class License
}
