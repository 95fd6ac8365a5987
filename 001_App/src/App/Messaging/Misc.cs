using System;
using System.Collections;

namespace App.Messaging
{
    #region Misc definitions
    internal class SharedDefaults
    {
        public static string                DefaultLabel = String.Empty;
        public static long				    DefaultOffset = 0;
    }

    internal class IntervalComparer:IComparer
    {
        /// <summary>
        /// Orders BwInterval items by StartTimeSec, earliest first: a negative result puts pObject1
        /// before pObject2. A null argument or one of another type makes the cast or member access
        /// throw.
        /// </summary>
        public virtual int Compare(object pObject1, object pObject2)
        {
            return (((BwInterval)pObject1).StartTimeSec - ((BwInterval)pObject2).StartTimeSec);
        }
    }


    /// <summary>
    /// Minimal and Lowest both equal 1, so ToString or a switch cannot tell them apart. Values such
    /// as 5 or 9–14 have no name.
    /// </summary>
    internal enum Edition : int
    {
        Highest = 15,
        VeryHigh = 8,
        High = 7,
        AboveNormal = 6,
        Normal = 4,
        BelowNormal = 3,
        Low = 2,
        Minimal = 1,
        Lowest = 1,
        None = 0
    }


    internal enum LicenseMethodKind : int
    {
        Maximum = 15,
        Enabled = 1,
        Disabled = 0
    }

    internal enum OnlineState : int
    {
        Off = 0,
        On = 1
    }

    internal enum UserOperation : int
    {
        ThirdChoice = 3,
        FirstChoice = 1,
        NoChoice = 0,
        SecondChoice = 2
    }

    internal enum AuthStatus : int
    {
        Level3 = 3,
        Level2 = 2,
        Level1 = 1,
        Level0 = 0
    }

    /// <summary>
    /// The Alt members duplicate 214, 80 and 72. Parsing either name gives the same value, and
    /// ToString returns only one of them.
    /// </summary>
    internal enum CommandCode : int
    {
        ErrorCode243 = 243,
        ErrorCode242 = 242,
        ErrorCode241 = 241,
        ErrorCode240 = 240,
        ErrorCode229 = 229,
        ErrorCode228 = 228,
        ErrorCode227 = 227,
        ErrorCode226 = 226,
        ErrorCode225 = 225,
        ErrorCode224 = 224,
        ErrorCode223 = 223,
        ErrorCode222 = 222,
        ErrorCode221 = 221,
        ErrorCode220 = 220,
        ErrorCode219 = 219,
        ErrorCode218 = 218,
        ErrorCode217 = 217,
        ErrorCode216 = 216,
        ErrorCode215 = 215,
        ErrorCode214 = 214,
        ErrorCode214Alt = 214,
        ErrorCode212 = 212,
        ErrorCode211 = 211,
        ErrorCode210 = 210,
        ErrorCode209 = 209,
        ErrorCode208 = 208,
        ErrorCode207 = 207,
        ErrorCode206 = 206,
        ErrorCode205 = 205,
        ErrorCode204 = 204,
        ErrorCode203 = 203,
        ErrorCode202 = 202,
        ErrorCode201 = 201,
        ErrorCode200 = 200,
        ErrorCode199 = 199,
        ErrorCode132 = 132,
        ErrorCode131 = 131,
        ErrorCode130 = 130,
        ErrorCode129 = 129,
        ErrorCode128 = 128,
        ErrorCode97 = 97,
        ErrorCode96 = 96,
        ErrorCode95 = 95,
        ErrorCode94 = 94,
        ErrorCode93 = 93,
        ErrorCode92 = 92,
        ErrorCode91 = 91,
        ErrorCode90 = 90,
        ErrorCode89 = 89,
        ErrorCode88 = 88,
        ErrorCode87 = 87,
        ErrorCode86 = 86,
        ErrorCode85 = 85,
        ErrorCode84 = 84,
        ErrorCode83 = 83,
        ErrorCode82 = 82,
        ErrorCode81 = 81,
        ErrorCode80 = 80,
        ErrorCode80Alt = 80,
        ErrorCode77 = 77,
        ErrorCode76 = 76,
        ErrorCode75 = 75,
        ErrorCode74 = 74,
        ErrorCode73 = 73,
        ErrorCode72 = 72,
        ErrorCode72Alt = 72,
        ErrorCode69 = 69,
        ErrorCode68 = 68,
        ErrorCode67 = 67,
        ErrorCode66 = 66,
        ErrorCode65 = 65,
        ErrorCode64 = 64,
        ErrorCode34 = 34,
        ErrorCode33 = 33,
        ErrorCode32 = 32,
        ErrorCode16 = 16,
        ErrorCode15 = 15,
        ErrorCode0 = 0
    }


    /// <summary>
    /// These values are not single bits, so they overlap. For example FlagValue257 is FlagValue256
    /// | FlagValue1, and FlagValue257.HasFlag(FlagValue1) is true. FlagValue1 | FlagValue2 gives 3,
    /// which has no name.
    /// </summary>
    [Flags]
    internal enum AccessFlags : int
    {
        FlagValue277 = 277,
        FlagValue276 = 276,
        FlagValue275 = 275,
        FlagValue274 = 274,
        FlagValue273 = 273,
        FlagValue272 = 272,
        FlagValue261 = 261,
        FlagValue260 = 260,
        FlagValue259 = 259,
        FlagValue258 = 258,
        FlagValue257 = 257,
        FlagValue256 = 256,
        FlagValue104 = 104,
        FlagValue103 = 103,
        FlagValue102 = 102,
        FlagValue101 = 101,
        FlagValue100 = 100,
        FlagValue22 = 22,
        FlagValue21 = 21,
        FlagValue20 = 20,
        FlagValue2 = 2,
        FlagValue1 = 1,
        FlagNone = 0
    }


    internal enum ProgressStage : int
    {
        Complete = 4,
        Finalize = 3,
        Transfer = 2,
        Prepare = 1,
        Idle = 0
    }



    internal class FileEntry
    {
        /// <summary>
        /// New entries start as Found rather than Undefined.
        /// </summary>
        public FileStatusValues     Status = FileStatusValues.Found;
        public string               FileName;
        public ulong                FileSize;
        public uint                 FileAttributes;
        /// <summary>
        /// The entry's modification time, in UTC.
        /// </summary>
        public QDateTime            Timestamp;
        /// <summary>
        /// 255 when the entry is not encrypted.
        /// </summary>
        public int                  EncryptionMethod;
        public ZipArchiver.ZipCompression CompressionLevel;
    }


    internal enum QueueRole : int
    {
        Enabled = 1,
        Disabled = 0
    }


    internal enum SortOrder : int
    {
        Rank6 = 6,
        Rank5 = 5,
        Rank4 = 4,
        Rank3 = 3,
        Rank2 = 2,
        Rank1 = 1,
        Rank0 = 0
    }
    #endregion
}
