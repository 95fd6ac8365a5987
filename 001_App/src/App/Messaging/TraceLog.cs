/*
 * Routes the program's trace output through System.Diagnostics.Trace to a file listener and a
 * default listener, with per-module switches deciding which messages reach the log. Initialize
 * must run first, because it creates the file listener that the logging setters and the TraceLevel
 * setter write to. TraceLevel packs one level per module into a 64-bit value, four bits each, and
 * pushes them into the eleven module switches. WriteSwitch formats a message and passes it to
 * every registered handler before FormatEntry compares it against the switch level and either
 * drops it or shapes it for the chosen file format.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Text; //StringBuilder
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace App.Messaging
{
    class TraceLog
    {
        // observable status
        public static string LogFileName
        {
            // Stays empty until Initialize sets it.
            get { return TraceLog.logFileName; }
        }

        /// <summary>
        /// Forwards to the file listener, so this throws until Initialize has created it.
        /// </summary>
        public static long MaxLogFileSize
        {
            set { TraceLog.listener.LogFileSize = value; }
        }

        public static long MaxLogArchiveSize
        {
            set { TraceLog.listener.LogFileArchiveSize = value; }
        }

        /// <summary>
        /// Kept in two places: FormatEntry reads the local copy to decide whether to quote, and the
        /// listener gets its own copy.
        /// </summary>
        public static LogFileFormat LogFormat
        {
            set {
                TraceLog.logFormat = value;
                TraceLog.listener.LogFormat = value; }
        }

        public static LogFileMode LogMode
        {
            set
            {
                TraceLog.listener.LogMode = value;
            }
        }

        // Get/Set (public)
        public static ulong TraceLevel
        {
            // Returns the last packed value stored, not a value read back from the switches.
            get { return TraceLog.TraceLevelBits; }
            set
            {
                TraceLog.TraceLevelBits = value;
                // Reset before the scan, so the result can never fall below Event even if every
                // nibble is lower.
                TraceLog.MaxTraceLevel = QTraceLevel.Event;

                // setall trace switches
                int Nxt = 0;

                do
                {
                    // Nibble Nxt sits at bit Nxt*4, and only its low three bits are used. With the
                    // default 0x2222222222222222, every nibble gives level 2. A nibble of 0xA
                    // would also give 2, because bit 3 is masked off.
                    QTraceLevel qLvl = (QTraceLevel)((int)(value >> (Nxt << 2)) & 7);
                    if (qLvl > QTraceLevel.Max) qLvl = QTraceLevel.Max;

                    // Nibbles 11 to 15 have no switch, but they still count toward MaxTraceLevel,
                    // which TraceOn and the timestamp choice depend on.
                    if (qLvl > TraceLog.MaxTraceLevel) TraceLog.MaxTraceLevel = qLvl;	// highest observed level

                    QTraceSwitch qSwitch;
                    switch (Nxt)
                    {
                        case 0: qSwitch = TraceLog.ConnMgrSwitch; break;
                        case 1: qSwitch = TraceLog.ConnectSwitch; break;
                        case 2: qSwitch = TraceLog.MsgHandlerSwitch; break;
                        case 3: qSwitch = TraceLog.DSMgrSwitch; break;
                        case 4: qSwitch = TraceLog.ClientCmdsSwitch; break;
                        case 5: qSwitch = TraceLog.SchedulerSwitch; break;
                        case 6: qSwitch = TraceLog.UtilSwitch; break;
                        case 7: qSwitch = TraceLog.AppSwitch; break;
                        case 8: qSwitch = TraceLog.FileIOSwitch; break;
                        case 9: qSwitch = TraceLog.HostMgrSwitch; break;
                        case 10: qSwitch = TraceLog.BlkMgrSwitch; break;
                        default:
                            qSwitch = null;
                            break;
                    }

                    if (null != qSwitch)
                    {
                        //Note: could use the Level2 parameter here
                        if (TraceLog.PulseEnabled)
                        {
                            // The shared PulseClock is attached only while pulse mode is on, so
                            // PulseMode has to be set before TraceLevel for it to take effect.
                            // Turning pulse mode off later does not detach timers already
                            // attached.
                            qSwitch.Timer = TraceLog.PulseClock;
                        }
                        qSwitch.Level = qLvl;
                    }

                    Nxt++;
                } while (Nxt < 16);

                // huge performance hit on 166Mhz machine if we print time to ms
                if (TraceLog.MaxTraceLevel > QTraceLevel.Warning)
                {
                    // Millisecond timestamps are switched on only when some nibble asks for more
                    // than Warning.
                    TraceLog.listener.TimestampResolutionHi = true;
                }
                else
                {
                    TraceLog.listener.TimestampResolutionHi = false;
                }
            }
        }

        public static bool PulseMode
        {
            // The bool crosses interop as a single byte.
            [param: MarshalAs(UnmanagedType.U1)]
            set { TraceLog.PulseEnabled = value; }
        }

        public static bool TraceOn
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Uses the highest level seen in the last TraceLevel set, so one verbose module is
                // enough to make this true.
                if (TraceLog.MaxTraceLevel >= QTraceLevel.Info) return true;
                return false;
            }
        }

        /// <summary>
        /// Unlike its siblings this is an instance property, but it still sets the one shared
        /// static listener.
        /// </summary>
        public bool TestMode
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set { TraceLog.listener.TestMode = value; }
        }

        public static void Initialize(string StrId)
        {
            // NOTE: configure for auto flush
            Trace.AutoFlush = true;

            // clear existing defaults
            Trace.Listeners.Clear();

            // Turning off the assert UI keeps failed Debug or Trace asserts from showing a dialog.
            // They only write to the listeners.
            DefaultTraceListener TheDefListener = new DefaultTraceListener();
            TheDefListener.AssertUiEnabled = false;
            Trace.Listeners.Add(TheDefListener);

            // NOTE: a given StrId is used as the logfile name, otherwise the logfile
            // goes in the app data folder
            if ((null != StrId) && (StrId.Length != 0))
            {
                // A non-empty StrId is used exactly as given, as the full log path.
                TraceLog.logFileName = StrId;
            }
            else
            {
                // logname = <UserRoamingAppDataFolder>\<cAppName>
                TraceLog.logFileName = CPath.MakeFullPath(
                    AppEnvironment.AppDataFolder,
                    AppEnvironment.AppName,
                    TraceLog.LogFileExtension);
            }

            // create the filepointer
            TraceLog.listener = new FileTraceListener(TraceLog.logFileName);

            // The listener must exist before the TraceLevel assignment below, because that setter
            // writes TimestampResolutionHi on it.
            Trace.Listeners.Add(TraceLog.listener);

            // set some defaults
            TraceLog.AppSwitch.Level = QTraceLevel.Event;
            TraceLog.UtilSwitch.Level = QTraceLevel.Event;
            TraceLog.SchedulerSwitch.Level = QTraceLevel.Event;
            TraceLog.ConnMgrSwitch.Level = QTraceLevel.Event;
            TraceLog.ConnectSwitch.Level = QTraceLevel.Event;
            TraceLog.MsgHandlerSwitch.Level = QTraceLevel.Event;
            TraceLog.DSMgrSwitch.Level = QTraceLevel.Event;
            TraceLog.ClientCmdsSwitch.Level = QTraceLevel.Event;
            TraceLog.FileIOSwitch.Level = QTraceLevel.Event;
            TraceLog.HostMgrSwitch.Level = QTraceLevel.Event;
            TraceLog.BlkMgrSwitch.Level = QTraceLevel.Event;

            // Pushes the default preset through the setter, so every switch and MaxTraceLevel
            // reflect it. The preset is a signed long cast to the unsigned packed form.
            TraceLevel = (ulong)DefaultTraceLevel;
        }

        /// <summary>
        /// Duplicates are allowed. A delegate added twice is invoked twice per message.
        /// </summary>
        public static void AddHandler(TraceLog.TraceHandler Filter)
        {
            // register TraceControl cbFilter
            TraceLog.handlers.Add(Filter);
        }

        /// <summary>
        /// Removes only the first entry equal to Filter under delegate equality. If no entry
        /// matches, the list is left unchanged.
        /// </summary>
        public static void RemoveHandler(TraceLog.TraceHandler Filter)
        {
            int Nxt = 0;

            if (Nxt < TraceLog.handlers.Count)
            {
                do
                {
                    TraceLog.TraceHandler iFunc = (TraceLog.TraceHandler)TraceLog.handlers[Nxt];

                    if (Filter == iFunc)
                    {
                        TraceLog.handlers.RemoveAt(Nxt);
                        break;
                    }

                    Nxt++;
                } while (Nxt < TraceLog.handlers.Count);
            }
        }

        public static void Assert(
            [param: MarshalAs(UnmanagedType.U1)]
            bool Cond)
        {
            // A failed assert only writes to the trace listeners. It neither throws nor stops
            // execution.
            if (false == Cond)
            {
                TraceLog.WriteLineRaw("Assert Fail at:");

                // NOTE: could go to UI here. For now, spool to the TraceListener
                StackTrace st = new StackTrace(1, true);

                int Nxt;
                for (Nxt = 0; Nxt < st.FrameCount; Nxt++)
                {
                    StackFrame sf = st.GetFrame(Nxt);

                    // break strings up for debuggability (or else we get ctor memory failures)
                    string funcName = sf.GetMethod().ToString();
                    // Writes straight to Trace, so these lines bypass the switches, the handlers
                    // and the CSV formatting.
                    Trace.WriteLine(sf.GetType().ToString() + "::" + funcName + "()");
                }
            }
        }

        protected static void WriteRaw(string LogStr)
        {
            // Writes without a newline, so WriteIf output runs on into whatever is written next.
            Trace.Write(LogStr);
        }

        /// <summary>
        /// These overloads ignore the switches and handlers entirely. They format with
        /// string.Format and write a full line.
        /// </summary>
        public static void WriteLineFormat(string sFmt, object Obj0, object Obj1, object Obj2)
        {
            Trace.WriteLine(string.Format(sFmt, Obj0, Obj1, Obj2));
        }

        public static void WriteLineFormat(string sFmt, object Obj0, object Obj1)
        {
            Trace.WriteLine(string.Format(sFmt, Obj0, Obj1));
        }

        public static void WriteLineFormat(string sFmt, object Obj0)
        {
            Trace.WriteLine(string.Format(sFmt, Obj0));
        }

        public static void WriteLineRaw(string sFmt)
        {
            Trace.WriteLine(sFmt);
        }

        /// <summary>
        /// The WriteIf overloads write no line terminator.
        /// </summary>
        public static void WriteIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt, object Obj0, object Obj1)
        {
            if (Cond)
            {
                WriteRaw(string.Format(sFmt, Obj0, Obj1));
            }
        }

        public static void WriteIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt, object Obj0)
        {
            if (Cond)
            {
                WriteRaw(string.Format(sFmt, Obj0));
            }
        }

        public static void WriteIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt)
        {
            if (Cond)
            {
                WriteRaw(sFmt);
            }
        }

        protected static void WriteLineIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt, object Obj0, object Obj1, object Obj2)
        {
            if (Cond)
            {
                WriteLineRaw(string.Format(sFmt, Obj0, Obj1, Obj2));
            }
        }

        protected static void WriteLineIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt, object Obj0, object Obj1)
        {
            if (Cond)
            {
                WriteLineRaw(string.Format(sFmt, Obj0, Obj1));
            }
        }

        protected static void WriteLineIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt, object Obj0)
        {
            if (Cond)
            {
                WriteLineRaw(string.Format(sFmt, Obj0));
            }
        }

        protected static void WriteLineIf([param: MarshalAs(UnmanagedType.U1)] bool Cond, string sFmt)
        {
            if (Cond)
            {
                WriteLineRaw(sFmt);
            }
        }

        // pass in the substitution parms (sFmt) and resulting string
        public static void WriteSwitch(QTraceSwitch qSwitch, QTraceLevel qLevel, string sFmt, object Obj0, object Obj1, object Obj2)
        {
            string str;

            // Formatting happens before any level check, so it costs the same even when the
            // message ends up filtered out.
            string lStr = string.Format(sFmt, Obj0, Obj1, Obj2);

            // Handlers see every message, including ones the switch level will suppress. Their
            // returned flags are discarded here.
            InvokeHandlers(qSwitch, qLevel, lStr);

            str = FormatEntry(qSwitch, qLevel, lStr);
            // An empty result means the message was filtered out, or was an empty undelimited
            // message, and nothing is written.
            if (str.Length != 0)
            {
                WriteLineRaw(str);
            }
        }

        public static void WriteSwitch(QTraceSwitch qSwitch, QTraceLevel qLevel, string sFmt, object Obj0, object Obj1)
        {
            string str;

            string lStr = string.Format(sFmt, Obj0, Obj1);

            InvokeHandlers(qSwitch, qLevel, lStr);

            str = FormatEntry(qSwitch, qLevel, lStr);
            if (str.Length != 0)
            {
                WriteLineRaw(str);
            }
        }

        public static void WriteSwitch(QTraceSwitch qSwitch, QTraceLevel qLevel, string sFmt, object Obj0)
        {
            string str;

            string lStr = string.Format(sFmt, Obj0);

            InvokeHandlers(qSwitch, qLevel, lStr);

            str = FormatEntry(qSwitch, qLevel, lStr);
            if (str.Length != 0)
            {
                WriteLineRaw(str);
            }
        }

        public static void WriteSwitch(QTraceSwitch qSwitch, QTraceLevel qLevel, string lStr)
        {
            InvokeHandlers(qSwitch, qLevel, lStr);
            string entryStr = FormatEntry(qSwitch, qLevel, lStr);
            if (entryStr.Length != 0)
            {
                WriteLineRaw(entryStr);
            }
        }

        protected static string FormatEntry(QTraceSwitch qSwitch, QTraceLevel qLevel, string logStr)
        {
            string StrOut = string.Empty;
            // A message passes when the switch level is at least the message level. With a switch
            // at 2, a level-3 message yields an empty string, while a level-2 message is written.
            if ((int)qSwitch.Level >= (int)qLevel)
            {
                // if in CSV format, need to quote
                if (TraceLog.logFormat == LogFileFormat.Delimited)
                {
                    // Produces a leading comma, then the level text, then the message in double
                    // quotes, for example ,LEVEL,"text".
                    StrOut = string.Format(",{0},\"{1}\"", QTraceSwitch.GetLevelStr(qLevel), logStr);
                }
                else
                {
                    // no need to quote 
                    StrOut = logStr;
                }
            }
            return StrOut;
        }

        protected static int InvokeHandlers(QTraceSwitch qSwitch, QTraceLevel qLevel, string logStr)
        {
            int Nxt;
            int Flags = 0;

            Nxt = 0;
            // Calls the handlers in registration order. Count is re-read on every pass, and an
            // exception from one handler stops the rest.
            if (Nxt < TraceLog.handlers.Count)
            {
                do
                {
                    int FLAGS = ((TraceHandler)TraceLog.handlers[Nxt]).Invoke(qSwitch, qLevel, logStr);
                    // The flags from all handlers are OR-combined into one value.
                    Flags = Flags | FLAGS;
                    Nxt++;
                } while (Nxt < TraceLog.handlers.Count);
            }
            return Flags;
        }

        // auto-init
        static TraceLog()
        {
            // The preset values are fixed here. Only DefaultTraceLevel is applied by this class,
            // in Initialize.
            DefaultTraceLevel = 0x2222222222222222;
            HalfTraceLevel = 0x1111111111111111;
            SavedTraceLevel = 0x2222222222222222;
            DoubleTraceLevel = 0x4444444444344434;
            ZeroTraceLevel = 0;

            // The initial packed value is stored without going through the TraceLevel setter, so
            // the switches keep their own defaults until Initialize runs.
            TraceLevelBits = 0x2222222222222222;
            MaxTraceLevel = QTraceLevel.Event;
            PulseEnabled = false;

            // Created once and shared by every switch that gets a timer while pulse mode is on.
            PulseClock = new PulseTimer(300000, (1.0 / (60.0 * 5.0)));

            // Declaration order here has no effect. The TraceLevel setter's switch statement alone
            // fixes which nibble drives which switch.
            ConnMgrSwitch = new QTraceSwitch("ConnMgr","Description");
            ConnectSwitch = new QTraceSwitch("Connect","Description");
            MsgHandlerSwitch = new QTraceSwitch("Msg Handler","Description");
            DSMgrSwitch = new QTraceSwitch("DSMgr","Description");
            ClientCmdsSwitch = new QTraceSwitch("Client Cmds","Description");
            SchedulerSwitch = new QTraceSwitch("Scheduler","Description");
            UtilSwitch = new QTraceSwitch("Util","Description");
            AppSwitch = new QTraceSwitch("App","Description");
            FileIOSwitch = new QTraceSwitch("FileIO","Description");
            HostMgrSwitch = new QTraceSwitch("HostMgr","Description");
            BlkMgrSwitch = new QTraceSwitch("BlkMgr","Description");

            TraceLog.LogFileExtension = ".log";
            TraceLog.logFileName = string.Empty;
            // Delimited is the default format, so messages are quoted unless LogFormat is changed.
            TraceLog.logFormat = LogFileFormat.Delimited;
            handlers = new System.Collections.ArrayList();
        }

        // trace level presets
        public static long DefaultTraceLevel;
        public static long HalfTraceLevel;
        public static long SavedTraceLevel;
        public static long DoubleTraceLevel;
        public static long ZeroTraceLevel;

        /// <summary>
        /// Assigning this field directly does not update the switches or MaxTraceLevel. Only the
        /// TraceLevel setter does that.
        /// </summary>
        public static ulong TraceLevelBits;				// current trace levels
        public static QTraceLevel MaxTraceLevel;		// highest observed level
        public static bool PulseEnabled;				// in pulse mode

        // data
        public static PulseTimer PulseClock;		// for recurring free events

        /// <summary>
        /// Handlers receive the already formatted text and return int flags, which InvokeHandlers
        /// OR-combines.
        /// </summary>
        public delegate int TraceHandler(
            QTraceSwitch Switch,
            QTraceLevel ThresholdLevel,
            string pLogStr);

        /// <summary>
        /// Holds TraceHandler delegates as untyped entries and is cast back on every use.
        /// </summary>
        protected static System.Collections.ArrayList handlers;		// client-spec filtering

        private static string logFileName;				// filename to write to

        // module init
        public static QTraceSwitch ConnMgrSwitch;
        public static QTraceSwitch ConnectSwitch;
        public static QTraceSwitch MsgHandlerSwitch;
        public static QTraceSwitch DSMgrSwitch;
        public static QTraceSwitch ClientCmdsSwitch;
        public static QTraceSwitch SchedulerSwitch;
        public static QTraceSwitch UtilSwitch;
        public static QTraceSwitch AppSwitch;
        public static QTraceSwitch FileIOSwitch;
        public static QTraceSwitch HostMgrSwitch;
        public static QTraceSwitch BlkMgrSwitch;
        public static string LogFileExtension;

        /// <summary>
        /// Stays null until Initialize, so every property that forwards to it needs Initialize
        /// first.
        /// </summary>
        private static FileTraceListener listener;
        private static LogFileFormat logFormat;
    }
}
