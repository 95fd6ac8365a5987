using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace AppSupport
{
    /// <summary>
    /// Code214Alt and Code214 share 214, so ToString may return either name; the same holds for the
    /// 80 and 72 pairs.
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
        Code205 = 205,
        Code204 = 204,
        Code203 = 203,
        Code202 = 202,
        Code201 = 201,
        Code200 = 200,
        Code92 = 92,
        Code91 = 91,
        Code90 = 90,
        Code89 = 89,
        Code88 = 88,
        Code87 = 87,
        Code86 = 86,
        Code85 = 85,
        Code84 = 84,
        Code83 = 83,
        Code82 = 82,
        Code81 = 81,
        Code80 = 80,
        Code80Alt = 80,
        Code77 = 77,
        Code76 = 76,
        Code75 = 75,
        Code74 = 74,
        Code73 = 73,
        Code72 = 72,
        Code72Alt = 72,
        Code70 = 70,
        Code69 = 69,
        Code68 = 68,
        Code67 = 67,
        Code66 = 66,
        Code65 = 65,
        Code64 = 64,
        Code34 = 34,
        Code33 = 33,
        Code32 = 32,
        Code16 = 16,
        Code15 = 15,
        Code0 = 0
    }

    /// <summary>
    /// Values are not contiguous; casting an integer outside them yields an unnamed value.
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

    internal enum Options
    {
        /// <summary>
        /// Level1Alt equals Level1, so a switch cannot have a case for each.
        /// </summary>
        Level0 = 0,
        Level15 = 15,
        Level8 = 8,
        Level6 = 6,
        Level4 = 4,
        Level3 = 3,
        Level2 = 2,
        Level1 = 1,
        Level1Alt = 1
    }

    internal enum Modes
    {
        Mode15 = 15,
        Mode1 = 1,
        Mode0 = 0
    }

    internal enum Priorities
    {
        Priority3 = 3,
        Priority2 = 2,
        Priority1 = 1,
        /// <summary>
        /// Priority4 is listed last but is the highest value; declaration order is not numeric
        /// order.
        /// </summary>
        Priority4 = 4
    }

    /// <summary>
    /// A reference holder, so a callee can set the value for its caller to read.
    /// </summary>
    internal class PriorityHolder
    {
        public Priorities Priority;
    }

    /// <summary>
    /// The name marshals as a platform string, which on Windows is wide characters.
    /// </summary>
    internal delegate void ItemCallback([MarshalAs(UnmanagedType.LPTStr)] string name, ulong value, App.Messaging.ItemInfo first, App.Messaging.ItemContext second);

    /// <summary>
    /// Returns true when work should stop.
    /// </summary>
    internal delegate bool CancelCheck();

    internal class WebErrorHolder
    {
        public WebExceptionStatus WebStatus;
    }

    internal class ApartmentHolder
    {
        public ApartmentState Apartment;
    }

    internal class ThreadStateHolder
    {
        public QThreading.ThreadRunStates RunState;
    }
}
