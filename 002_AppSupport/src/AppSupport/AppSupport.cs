/*
 * Internal enums for message byte codes, status codes, option levels, modes and priorities, plus
 * two delegates and small holder classes. Each holder is a reference type wrapping one mutable
 * field, so code sharing one instance sees every write to it.
 */
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace AppSupport
{
    /// <summary>
    /// Code214Alt and Code214 share 214, so ToString may return either name; the same holds for the
    /// 80 (SMSG_LOGIN) and 72 (MSG_72) pairs. Valid codes lie in 16..254; from SMSG_LOGIN on,
    /// bodies are tuned messages. CMSG_HEARTBEAT, CMSG_LICENSE and CMSG_VERSION_INFO have the
    /// values of CommandCode's HEARTBEAT, LICENSE and VersionInfo; CMSG_CREATE_REMOTE_HOST is the
    /// lowest code whose body is a hosted-user, host or credentials message.
    /// </summary>
    internal enum ByteCodes
    {
        Code255 = 255,
        Code242 = 242,
        Code241 = 241,
        Code240 = 240,
        Code228 = 228,
        Code227 = 227,
        Code226 = 226,
        Code225 = 225,
        Code224 = 224,
        Code223 = 223,
        Code222 = 222,
        Code221 = 221,
        Code220 = 220,
        Code219 = 219,
        Code218 = 218,
        Code217 = 217,
        Code216 = 216,
        Code215 = 215,
        Code214 = 214,
        Code214Alt = 214,
        Code212 = 212,
        Code211 = 211,
        Code210 = 210,
        Code209 = 209,
        Code208 = 208,
        Code207 = 207,
        Code206 = 206,
        CMSG_CREATE_REMOTE_HOST = 205,
        CMSG_LICENSE_INFO = 204,
        CMSG_VERSION_INFO = 203,
        Code202 = 202,
        CMSG_LICENSE = 201,
        CMSG_HEARTBEAT = 200,
        MSG_92 = 92,
        MSG_91 = 91,
        MSG_90 = 90,
        MSG_89 = 89,
        MSG_88 = 88,
        MSG_87 = 87,
        MSG_86 = 86,
        MSG_85 = 85,
        MSG_84 = 84,
        MSG_83 = 83,
        MSG_82 = 82,
        MSG_81 = 81,
        SMSG_LOGIN = 80,
        Code80Alt = 80,
        MSG_77 = 77,
        MSG_76 = 76,
        MSG_75 = 75,
        Code74 = 74,
        MSG_73 = 73,
        MSG_72 = 72,
        Code72Alt = 72,
        Code70 = 70,
        MSG_69 = 69,
        MSG_68 = 68,
        MSG_67 = 67,
        MSG_66 = 66,
        MSG_65 = 65,
        MSG_64 = 64,
        MSG_34 = 34,
        MSG_33 = 33,
        Code32 = 32,
        MSG_16 = 16,
        Code15 = 15,
        Code0 = 0
    }

    /// <summary>
    /// Values run from 0 to 261, so some members do not fit in a byte; the enum keeps the default
    /// int base.
    /// </summary>
    internal enum StatusCodes
    {
        Code261 = 261,
        Code260 = 260,
        Code259 = 259,
        Code258 = 258,
        Code257 = 257,
        Code256 = 256,
        Code104 = 104,
        Code103 = 103,
        Code102 = 102,
        Code101 = 101,
        Code100 = 100,
        Code22 = 22,
        Code21 = 21,
        Code20 = 20,
        Code2 = 2,
        Code1 = 1,
        Code0 = 0
    }

    /// <summary>
    /// Members are declared out of numeric order, so comparisons and sorting follow the values, not
    /// the listed order.
    /// </summary>
    internal enum Options
    {
        Level0 = 0,
        Level15 = 15,
        Level8 = 8,
        Level6 = 6,
        Level4 = 4,
        Level3 = 3,
        Level2 = 2,
        Level1 = 1,
        /// <summary>
        /// Level1Alt equals Level1, so ToString for 1 may give either name, and parsing either name
        /// yields 1.
        /// </summary>
        Level1Alt = 1
    }

    internal enum Modes
    {
        Mode15 = 15,
        Mode1 = 1,
        Mode0 = 0
    }

    /// <summary>
    /// No member has value 0, so default(Priorities), such as a new PriorityHolder's field, holds 0
    /// and matches no name.
    /// </summary>
    internal enum Priorities
    {
        Priority3 = 3,
        Priority2 = 2,
        Priority1 = 1,
        Priority4 = 4
    }

    internal class PriorityHolder
    {
        public Priorities Priority;
    }

    /// <summary>
    /// When this delegate is passed to native code, LPTStr marshals name as a platform-dependent
    /// string pointer.
    /// </summary>
    internal delegate void ItemCallback([MarshalAs(UnmanagedType.LPTStr)] string name, ulong value, App.Messaging.ItemInfo first, App.Messaging.ItemContext second);

    internal delegate bool CancelCheck();

    /// <summary>
    /// A new instance starts at WebExceptionStatus.Success, the value 0.
    /// </summary>
    internal class WebErrorHolder
    {
        public WebExceptionStatus WebStatus;
    }

    /// <summary>
    /// A new instance starts at ApartmentState.STA, the value 0.
    /// </summary>
    internal class ApartmentHolder
    {
        public ApartmentState Apartment;
    }

    /// <summary>
    /// A new instance starts at ThreadRunStates.Startup, the value 0.
    /// </summary>
    internal class ThreadStateHolder
    {
        public QThreading.ThreadRunStates RunState;
    }
}
