/*
 * Defines the timing rules for scheduled backups and small serializable settings objects that are
 * saved alongside them. Schedule stores an interval kind, an offset, a skip count, a 64-bit day
 * mask and a time of day, exposes them as strings for XML, and computes slots through
 * CalcNextSlot, FindNextSlot and FindMonthSlotDay. BackupScheduler owns a SysTimer and counts how
 * many times it has fired since the last reset. After each run it passes the run state and the
 * last backup's start and end to CalcNextSlot, then arms the timer for the returned time.
 * MediaTagFile, BackupSrcSettings and QPurgeSettings hold profile, source-selection and purge
 * options with simple equality checks.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using QUtils;
using App.Messaging;

using TimeSpan = System.TimeSpan;
using DateTime = System.DateTime;
using Debug = System.Diagnostics.Debug;

namespace AlbeTec {
   /// <summary>
   /// Holds one backup schedule. The XML-visible properties are strings or plain numbers, and the
   /// [XmlIgnore] ones give typed views of the same fields. A new instance is weekly on Sunday at
   /// 5:00 PM, manual, with the default trigger delay.
   /// </summary>
   public class Schedule {
      //--- enums ------------------------------------------------------
      public enum ScheduleActivationType { Manual = 0, Automatic, OnSchedule = Automatic }

      /// <summary>
      /// IntervalLast is 5, one past Monthly, which is 4.
      /// </summary>
      public enum ScheduleIntervals { Continuous = 0, Hourly, Daily, Weekly, Monthly, IntervalLast = 5 }

      /// <summary>
      /// First to Fourth have the values 1 to 4, and FindMonthSlotDay uses those values directly as
      /// the count of matching days to reach.
      /// </summary>
      public enum ScheduleIntervalOffsets { None = 0, First, Second, Third, Fourth, Last }

      /// <summary>
      /// Each value is a bit position in the ulong day mask (DayBits). Bits 1 to 31 are days of the
      /// month, bits 32 to 38 are Sunday to Saturday in System.DayOfWeek order, and 39 to 41 are
      /// the special codes Day, Weekday and WeekendDay. DayCodeLast (42) is the exclusive upper
      /// bound that the bit helpers assert against.
      /// </summary>
      public enum ScheduleDays {
         NoDay = 0,
         Day1 = 1,
         Day15 = 15,
         Day31 = 31,
         Sunday = 32,
         Monday,
         Tuesday,
         Wednesday,
         Thursday,
         Friday,
         Saturday,
         /// <summary>
         /// Sunday + 7 is 39, which is the same value as Day.
         /// </summary>
         BeginSpecialDayCodes = Sunday + 7,
         WeekendDay = 41,
         Weekday = 40,
         Day = 39,
         DayCodeLast = 42
      }

      /// <summary>
      /// Twelve-hour clock with AM/PM and no seconds, such as "5:00 PM". Every parse and format
      /// below uses the invariant culture, so the stored string does not depend on the machine's
      /// locale.
      /// </summary>
      protected static string TimeFormat = "h:mm tt";


      //--- static fncs ------------------------------------------------
      public static string GetScheduleTimeStr(DateTime dt) {
         return dt.ToString(TimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
      }

      public static DateTime GetScheduleTime(String pDtStr) {
         DateTime When = DateTime.ParseExact(pDtStr, TimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
         return When;
      }

      /// <summary>
      /// DateTime.MinValue plus 17 hours gives 5:00 PM on the first possible date. Only the hour
      /// and minute are read later, through ScheduleTime.
      /// </summary>
      public static DateTime GetDfltScheduleTime() {
         DateTime MinDt = DateTime.MinValue;
         DateTime DfltDt = MinDt.AddHours((double) 17);
         return DfltDt;
      }

      /// <summary>
      /// Continuous has no text of its own. It reaches the default branch, which asserts in debug
      /// builds and returns "Day".
      /// </summary>
      public static string GetIntervalStr(Schedule.ScheduleIntervals SIC) {
         string IntvStr;
         switch (SIC) {
            case ScheduleIntervals.Hourly:
               IntvStr = "Hour"; break;
            case ScheduleIntervals.Daily:
               IntvStr = "Day"; break;
            case ScheduleIntervals.Weekly:
               IntvStr = "Week"; break;
            case ScheduleIntervals.Monthly:
               IntvStr = "Month"; break;
            default: 
               Debug.Assert(false, "Schedule::GetIntervalStr()");
               IntvStr = "Day"; break;
         }
         return IntvStr;
      }

      /// <summary>
      /// Matching is exact and case-sensitive. Any other text asserts and falls back to Daily, so
      /// Continuous can never be restored from this string.
      /// </summary>
      public static ScheduleIntervals GetIntervalCode(String pIntervalStr) {
         Schedule.ScheduleIntervals IntvCode;
         if (pIntervalStr.Equals("Month"))
            IntvCode = ScheduleIntervals.Monthly;
         else if (pIntervalStr.Equals("Week"))
            IntvCode = ScheduleIntervals.Weekly;
         else if (pIntervalStr.Equals("Day"))
            IntvCode = ScheduleIntervals.Daily;
         else if (pIntervalStr.Equals("Hour"))
            IntvCode = ScheduleIntervals.Hourly;
         else {
            Debug.Assert(false, "Schedule::GetIntervalCode()");
            IntvCode = ScheduleIntervals.Daily;
         }
         return IntvCode;
      }

      /// <summary>
      /// Returns DC with the bit for DayIndex added. For example, MakeDayCode(0, Sunday) sets bit
      /// 32, giving 0x100000000.
      /// </summary>
      public static ulong MakeDayCode(ulong DC, ScheduleDays DayIndex) {
         Debug.Assert((int) DayIndex < (int) ScheduleDays.DayCodeLast, "Schedule::MakeDayCode()");
         ulong dBit = (1UL << ((int) DayIndex));
         return DC | dBit;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static bool DayIsSet(ulong DC, ScheduleDays DayValue) {
         // The mask is tested as a signed long. This gives the same result as an unsigned test for
         // every bit below 63, and all day codes are below 42.
         if (((1L << (int) DayValue) & (long) DC) != 0)
            return true;
         else
            return false;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static bool DayOfWeekIsSet(ulong DC) {
         // Takes bits 32 to 38 (Sunday to Saturday) and reports whether any of them is set.
         int clrDOW = ((((int) (DC >> 32)) & 127) == 0) ? 0 : 1;
         return (clrDOW != 0);
      }

      [return: MarshalAs(UnmanagedType.U1)]
      public static bool DayOfMonthIsSet(ulong DC) {
         // The mask keeps bits 1 to 31, which are the day-of-month bits. Bit 0 is NoDay and is
         // ignored.
         if ((DC & 0x00000000FFFFFFFEUL) != 0)
            return true;
         else
            return false;
      }

      /// <summary>
      /// Returns the lowest day of the month set in DC. If no day bit is set, it returns 1.
      /// </summary>
      public static int GetDayOfMonth(ulong DC) {
         int mDay;
         // Shifts bit 1 down to position 0 and keeps 31 bits, so the weekday and special codes at
         // bit 32 and above cannot be counted.
         ulong DayCode = ((DC >> 1) & 0x000000007FFFFFFFUL);
         Debug.Assert(DayCode != 0, "Schedule::GetDayOfMonth()");
         // Counts shifts until the low bit is set. For example, with bit 15 set, DayCode starts
         // with bit 14, and 14 shifts bring mDay to 15.
         for (mDay = 1; ((DayCode & 1UL) == 0); mDay++) {
            DayCode = DayCode >> 1;
            if (mDay > 31)
               break;
         }
         Debug.Assert(mDay <= 31, "Schedule::GetDayOfMonth()");
         // With no day bit, the loop breaks with mDay at 32, and that case is mapped to day 1.
         if (mDay > 31) mDay = 1;
         return mDay;
      }

      /// <summary>
      /// With Combine set, the bit is added to the existing mask. Without it, the whole mask is
      /// replaced, so any earlier days are lost.
      /// </summary>
      public void AddDay(ScheduleDays DC, [MarshalAs(UnmanagedType.U1)] bool Combine) {
         Debug.Assert((int) DC < (int) ScheduleDays.DayCodeLast, "Schedule::SetDays()");
         ulong dBit = (1UL << ((int) DC));
         if (Combine)
            DayBits = DayBits | dBit;
         else
            DayBits = dBit;
      }
      //--- properties ----------------------------------------------------
      public ScheduleActivationType ActivationMethod {
         get {
            return ActivationType;
         }
         set {
            this.ActivationType = value;
         }
      }

      public string Interval {
         get {
            return GetIntervalStr(IntervalKind);
         }
         set {
            this.IntervalKind = GetIntervalCode(value);
         }
      }

      /// <summary>
      /// Maps between the enum and its name. An unknown name asserts and stores None.
      /// </summary>
      public string IntervalOffset {
         set {
            if (value.Equals("None"))
               IntervalOffsetKind = ScheduleIntervalOffsets.None;
            else if (value.Equals("First"))
               IntervalOffsetKind = ScheduleIntervalOffsets.First;
            else if (value.Equals("Second"))
               IntervalOffsetKind = ScheduleIntervalOffsets.Second;
            else if (value.Equals("Third"))
               IntervalOffsetKind = ScheduleIntervalOffsets.Third;
            else if (value.Equals("Fourth"))
               IntervalOffsetKind = ScheduleIntervalOffsets.Fourth;
            else if (value.Equals("Last"))
               IntervalOffsetKind = ScheduleIntervalOffsets.Last;
            else {
               Debug.Assert(false, "Schedule::set_IntervalOffset()");
               IntervalOffsetKind = ScheduleIntervalOffsets.None;
            }
         }
         get {
            String OffsetStr;
            switch (IntervalOffsetKind) {
               case ScheduleIntervalOffsets.None:
                  OffsetStr = "None"; break;
               case ScheduleIntervalOffsets.First:
                  OffsetStr = "First"; break;
               case ScheduleIntervalOffsets.Second:
                  OffsetStr = "Second"; break;
               case ScheduleIntervalOffsets.Third:
                  OffsetStr = "Third"; break;
               case ScheduleIntervalOffsets.Fourth:
                  OffsetStr = "Fourth"; break;
               case ScheduleIntervalOffsets.Last:
                  OffsetStr = "Last"; break;
               default: 
                  Debug.Assert(false, "Schedule::get_IntervalOffset()");
                  OffsetStr = "None"; break;
            }
            return OffsetStr;
         }
      }

      /// <summary>
      /// Negative values are stored as 0. CalcNextSlot passes over this many extra slots after the
      /// first one.
      /// </summary>
      public int SkipInterval {
         get {
            return SkipCount;
         }
         set {
            SkipCount = value;
            if (SkipCount < 0) 
               SkipCount = 0;
         }
      }

      public ulong DayCode {
         get {
            return DayBits;
         }
         set {
            this.DayBits = value;
         }
      }

      /// <summary>
      /// If the text does not parse as TimeFormat, the value becomes the 5:00 PM default instead of
      /// keeping the previous time. In debug builds an assert also fires.
      /// </summary>
      public string Time {
         get {
            return GetScheduleTimeStr(TimeOfDay);
         }
         set {
            DateTime dt = GetDfltScheduleTime();
            try {
               dt = DateTime.ParseExact(value, TimeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
            } catch (FormatException fe) {
               Debug.Assert(false, String.Format("Schedule::set_Time() {0} {1}", value, fe.Message));
            } catch (OverflowException oe) {
               Debug.Assert(false, String.Format("Schedule::set_Time() {0} {1}", value, oe.Message));
            }
            TimeOfDay = dt;
         }
      }

      /// <summary>
      /// Only Hourly to Monthly are accepted. Continuous and any value outside that range assert
      /// and leave IntervalKind unchanged.
      /// </summary>
      [XmlIgnore]
      public ScheduleIntervals IntervalCode {
         get {
            return IntervalKind;
         }
         set {
            if ((value >= ScheduleIntervals.Hourly) && (value <= ScheduleIntervals.Monthly))
               this.IntervalKind = value;
            else
               Debug.Assert(false, "Schedule::set_IntervalCode()");
         }
      }

      /// <summary>
      /// This is the fallback step that FindNextSlot uses when it finds no slot. Weekly and Monthly
      /// add one hour to 7 and 30 days, and Continuous gets one day through the default branch.
      /// </summary>
      [XmlIgnore]
      public TimeSpan IntervalTime {
         get {
            TimeSpan tsIntv = new TimeSpan(0);
            switch (IntervalKind) {
               case ScheduleIntervals.Hourly:
                  tsIntv = new TimeSpan(0, 1, 0, 0); break;
               case ScheduleIntervals.Daily:
                  tsIntv = new TimeSpan(0, 24, 0, 0); break;
               case ScheduleIntervals.Weekly:
                  tsIntv = new TimeSpan(7, 1, 0, 0); break;
               case ScheduleIntervals.Monthly:
                  tsIntv = new TimeSpan(30, 1, 0, 0); break;
               default: {
                     TimeSpan tsDay = new TimeSpan(0, 24, 0, 0);
                     Debug.Assert(false, "Schedule::get_IntervalTime()");
                     tsIntv = tsDay; break;
                  }
            }
            return tsIntv;
         }
      }

      /// <summary>
      /// Only the hour and minute of TimeOfDay are used, so seconds and the stored date are
      /// ignored. Equals also compares schedules with this value.
      /// </summary>
      protected TimeSpan ScheduleTime {
         get {
            TimeSpan Ts = new TimeSpan(TimeOfDay.Hour, TimeOfDay.Minute, 0);
            return Ts;
         }
      }

      /// <summary>
      /// Hourly schedules use only the minute, which FindNextSlot adds to the start of the hour.
      /// </summary>
      protected TimeSpan ScheduleMinutes {
         get {
            TimeSpan Ts = new TimeSpan(0, TimeOfDay.Minute, 0);
            return Ts;
         }
      }

      public bool RunIfOverdue {
         [return: MarshalAs(UnmanagedType.U1)]
         get {
            return OverdueRunEnabled;
         }
         [param: MarshalAs(UnmanagedType.U1)]
         set {
            this.OverdueRunEnabled = value;
         }
      }

      /// <summary>
      /// Passes the value straight to the QTriState object. The typed TriState view below reads and
      /// writes the same object.
      /// </summary>
      public string ActivateOnMediaInsert {
         get {
            return MediaInsertState.Value;
         }
         set {
            MediaInsertState.Value=value;
         }
      }

      [XmlIgnore]
      public TriStates ActivateOnMediaInsertState {
         get {
            return MediaInsertState.TriState;
         }
         set {
            MediaInsertState.TriState=value;
         }
      }

      /// <summary>
      /// A negative value means IsOverdue derives its threshold from the interval. Zero or more is
      /// used as a fixed threshold in seconds.
      /// </summary>
      public int OverdueThresholdSec {
         get {
            return OverdueSeconds;
         }
         set {
            OverdueSeconds = value;
         }
      }

      public int TriggerDelaySec {
         get {
            return DelaySeconds;
         }
         set {
            DelaySeconds = value;
         }
      }

      /// <summary>
      /// This is static and has no setter, so it serves as the shared reference value for
      /// TriggerDelaySec.
      /// </summary>
      [XmlIgnore]
      public static int DfltTriggerDelaySec {
         get {
            return DefaultDelaySec;
         }
      }
      //--------------------------------------------------------------------------
      //--- methods ------------------------------------------------------------
      //--------------------------------------------------------------------------
      protected const int ZeroCount = (int) ScheduleDays.NoDay;
      protected const int MaxDayOfMonth = (int) ScheduleDays.Day31;
      protected const int DaysPerYear = 365;
      /// <summary>
      /// In IsOverdue, the default overdue threshold is this many whole intervals.
      /// </summary>
      protected const int MinTriggerCount = 2;
      protected const int DefaultDelaySec = 900;      // 15 minutes
      /// <summary>
      /// Upper bound of the trigger count that IsOverdue and GetOverdueTime accept as range checked
      /// by CMath.InRange.
      /// </summary>
      protected const int MaxTriggerCount = 2;        // range to allow delayed triggers

      protected ScheduleActivationType ActivationType;  //(Manual)
      protected ScheduleIntervals IntervalKind;       //(Weekly)
      protected ScheduleIntervalOffsets IntervalOffsetKind; //(None)
      /// <summary>
      /// Number of slots CalcNextSlot passes over after the first one. It is never negative once
      /// set through SkipInterval.
      /// </summary>
      protected int SkipCount;                     // skip every nth interval
      /// <summary>
      /// Bit mask laid out as described on ScheduleDays.
      /// </summary>
      protected ulong DayBits;                   //(Sunday)
      protected DateTime TimeOfDay;
      protected bool OverdueRunEnabled;
      protected int OverdueSeconds;
      protected int DelaySeconds;
      /// <summary>
      /// Created once per instance here and modified through the ActivateOnMediaInsert properties,
      /// never replaced.
      /// </summary>
      protected QTriState MediaInsertState = new QTriState();

      public Schedule() {
         ResetToDefaults();
      }

      /// <summary>
      /// OverdueSeconds starts at -1, so until a threshold is set, the overdue test uses two
      /// intervals.
      /// </summary>
      protected void ResetToDefaults() {
         ActivationType = ScheduleActivationType.Manual;
         IntervalKind = ScheduleIntervals.Weekly;
         IntervalOffsetKind = ScheduleIntervalOffsets.None;
         SkipCount = 0;
         DayBits = MakeDayCode(0UL, ScheduleDays.Sunday);
         DateTime dt;
         dt = GetDfltScheduleTime();
         TimeOfDay = dt;
         Debug.Assert(true);
         OverdueRunEnabled = false;
         OverdueSeconds = -1;
         DelaySeconds = DefaultDelaySec;
      }

      /// <summary>
      /// Returns the number of whole intervals from RefTime to CurTime, or 0 when CurTime is not
      /// later. Continuous always gives 0.
      /// </summary>
      protected int CountElapsedIntervals(DateTime CurTime, DateTime RefTime) {
         int Delinquent = 0;
         if (DateTime.Compare(CurTime, RefTime) > (int) 0) {
            TimeSpan Elapsed = CurTime - RefTime;
            TimeSpan DelinRange = Elapsed;
            switch (IntervalKind) {
               case ScheduleIntervals.Hourly:
                  Delinquent = (int) DelinRange.TotalHours;
                  break;
               case ScheduleIntervals.Daily:
                  Delinquent = (int) DelinRange.TotalDays;
                  break;
               case ScheduleIntervals.Weekly:
                  // Multiplying by 1/7 turns days into weeks, and the int cast truncates. For
                  // example, 100 days gives 14.28, which becomes 14.
                  Delinquent = (int) (((float) DelinRange.TotalDays) * (double) 0.14285714285714285);
                  break;
               case ScheduleIntervals.Monthly:
                  // Multiplying by 12/365 turns days into months. For example, 100 days gives
                  // 3.29, which becomes 3. Days pass through float first, so fractions of a day
                  // lose precision.
                  Delinquent = (int) (((float) DelinRange.TotalDays) * (double) 0.03287671232876712);
                  break;
               default: 
                  Delinquent = 0;
                  break;
            }
         }
         return Delinquent;
      }

      /// <summary>
      /// Uses the local clock, so the result changes from one call to the next.
      /// </summary>
      public int GetDelinquency(DateTime LastTime) {
         DateTime tNow;
         tNow = DateTime.Now;
         return CountElapsedIntervals(tNow, LastTime);
      }

      /// <summary>
      /// Examples: "Every Day at 5:00 PM" and "Every Month on day 15 at 5:00 PM". Hourly gets no
      /// suffix. With no day-of-month bit, a monthly summary shows day 1, through GetDayOfMonth.
      /// </summary>
      public String GetScheduleSummaryStr() {
         String SummaryStr;
         if (ActivationMethod == ScheduleActivationType.Manual)
            SummaryStr = "Manual backup";
         else {
            SummaryStr = "Every " + Interval;
            switch (IntervalKind) {
               case ScheduleIntervals.Daily:
                  SummaryStr += string.Format(" at {0}", Time);
                  break;
               case ScheduleIntervals.Weekly:
                  SummaryStr += string.Format(" at {0}", Time);
                  break;
               case ScheduleIntervals.Monthly: {
                     int mDay = GetDayOfMonth(DayBits);
                     SummaryStr += String.Format(" on day {0} at {1}", mDay.ToString(), Time);
                     break;
                  }
            }
         }
         return SummaryStr;
      }

      /// <summary>
      /// Two manual schedules are equal whatever their other fields hold. A null pOther throws
      /// NullReferenceException on the first comparison.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      public bool Equals(Schedule pOther) {
         // Records how far the comparison got before it stopped, for the trace line. For example,
         // 5 means the day masks differed, and 7 means every field was reached.
         int matchCode = 0;
         bool IsEqual = false;
         if (ActivationMethod == pOther.ActivationMethod) {
            matchCode = 1;
            bool Same = true;
            if (ActivationMethod != ScheduleActivationType.Manual) {
               matchCode = 2;
               Same = (this.IntervalKind == pOther.IntervalKind);
               if (Same) {
                  matchCode = 3;
                  Same = (this.IntervalOffsetKind == pOther.IntervalOffsetKind);
               }
               if (Same) {
                  matchCode = 4;
                  Same = (this.SkipCount == pOther.SkipCount);
               }
               if (Same) {
                  matchCode = 5;
                  Same = (this.DayCode == pOther.DayCode);
               }
               if (Same) {
                  matchCode = 6;
                  TimeSpan pOtherTime = pOther.ScheduleTime;
                  // Compares only the hour and minute of the two times.
                  Same = (this.ScheduleTime == pOtherTime);
               }
               if (Same) {
                  matchCode++;
                  Same = (RunIfOverdue == pOther.RunIfOverdue) &&
                     (OverdueThresholdSec == pOther.OverdueThresholdSec) &&
                     (TriggerDelaySec == pOther.TriggerDelaySec);
               }
            }
            IsEqual = Same;
         }
         TraceLog.WriteSwitch(TraceLog.SchedulerSwitch, QTraceLevel.Verbose, "Schedule::Equals(): MatchCode={0}", matchCode.ToString());
         return IsEqual;
      }


      /// <summary>
      /// Returns PrevActiveTime's date at the scheduled time on the first set weekday from that day
      /// through Saturday. If no weekday from there to Saturday is set, it returns
      /// DateTime.MinValue.
      /// </summary>
      protected DateTime FindNextDaySlot(DateTime PrevActiveTime) {
         DateTime ActiveTime = DateTime.MinValue;
         Debug.Assert(((DayBits >> 32) & 0x000000000000007FUL) != 0,
            "Schedule::FindDaySlot()");

         DateTime WeekDay;
         DateTime WeekDay0 = PrevActiveTime;
         TimeSpan tsTime;

         // Removes only the hour and minute. Seconds in PrevActiveTime would remain, but
         // FindNextSlot always passes a midnight date.
         TimeSpan SubtrTime = new TimeSpan(0, PrevActiveTime.Hour, PrevActiveTime.Minute, 0);
         WeekDay = WeekDay0.Subtract(SubtrTime);
         WeekDay0 = WeekDay;

         int StartDay = (int) PrevActiveTime.DayOfWeek;
         tsTime = ScheduleTime;

         DateTime TimeDay = WeekDay0.Add(tsTime);
         WeekDay0 = TimeDay;

         int sd;
         for (sd = StartDay; sd < (int) DayOfWeek.Saturday + 1; sd++) {
            // Bit sd of the shifted mask is weekday bit 32 + sd. For example, starting on a
            // Wednesday with Monday and Friday set, the search skips Wednesday and Thursday and
            // returns Friday.
            if (((1 << sd) & (long) (DayBits >> 32)) != 0) {
               ActiveTime = WeekDay0;
               break;
            }
            else {
               WeekDay = WeekDay0.AddDays((double) 1);
               WeekDay0 = WeekDay;
            }
         }

         return ActiveTime;
      }

      /// <summary>
      /// Returns the first day-of-month bit. With none set, it asserts and returns 1. The argument
      /// does not affect the result.
      /// </summary>
      protected int FindMonthDay2(DateTime CurTime) {
         Debug.Assert(IntervalKind == ScheduleIntervals.Monthly, "Schedule::FindMonthDay()");
         int MonthDay;

         Debug.Assert(IntervalOffsetKind < ScheduleIntervalOffsets.Last, "Schedule::FindMonthDay()");

         if (DayOfMonthIsSet(DayBits))
            MonthDay = GetDayOfMonth(DayBits);
         else {
            Debug.Assert(false, "Schedule::FindMonthDay() Not implemented yet");
            MonthDay = 1;
         }
         Debug.Assert((MonthDay > 0) && (MonthDay <= 31), "Schedule::FindMonthDay()");
         return MonthDay;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      protected bool IsOlderThanYear(DateTime RefTime) {
         bool RunNow = false;
         DateTime Today = DateTime.Now;

         TimeSpan Span = Today - RefTime;
         TimeSpan ts = Span;
         // Compares whole days only, so 365 days and 23 hours is not older than a year.
         if (ts.Days > 365)
            RunNow = true;
         return RunNow;
      }

      /// <summary>
      /// True when the run due at CronParse is late by more than the threshold, overdue runs are
      /// enabled, and nTriggers is within 0 to MaxTriggerCount as CMath.InRange tests it.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      protected bool IsOverdue(DateTime CronParse, int nTriggers) {
         bool IsLate;
         DateTime tNow;
         tNow = DateTime.Now;
         DateTime OTime;

         TimeSpan ts;
         TimeSpan OverThresh = new TimeSpan(0);

         // With the default threshold, Hourly is 2 hours, Daily 2 days, Weekly 14 days and Monthly
         // 60 days. Continuous has no case here, so its threshold stays at zero.
         if (OverdueSeconds < 0) {
            switch (IntervalKind) {
               case ScheduleIntervals.Hourly:
                  ts = new TimeSpan(0, 1, 0, 0);
                  OverThresh = ts;
                  break;
               case ScheduleIntervals.Daily:
                  ts = new TimeSpan(1, 0, 0, 0);
                  OverThresh = ts;
                  break;
               case ScheduleIntervals.Weekly:
                  ts = new TimeSpan(7, 0, 0, 0);
                  OverThresh = ts;
                  break;
               case ScheduleIntervals.Monthly:
                  ts = new TimeSpan(30, 0, 0, 0);
                  OverThresh = ts;
                  break;
            }
            ts = new TimeSpan(OverThresh.Ticks * MinTriggerCount);
            OverThresh = ts;
         }
         else {
            // Uses a fixed threshold of OverdueSeconds seconds.
            ts = new TimeSpan(0, 0, 0, OverdueSeconds);
            OverThresh = ts;
         }
         OTime = CronParse + OverThresh;
         if ((tNow > OTime) && OverdueRunEnabled && CMath.InRange(nTriggers, 0, MaxTriggerCount)) 
            IsLate = true;
         else 
            IsLate = false;
         return IsLate;
      }

      /// <summary>
      /// On the first trigger the overdue run is due at ActivatedAt. Later triggers put it
      /// DelaySeconds from now, and an out-of-range count asserts but gives the same delayed time.
      /// </summary>
      protected DateTime GetOverdueTime(DateTime ActivatedAt, int nTriggers) {
         DateTime OverdueTime = DateTime.MinValue;

         if (nTriggers == 0)
            OverdueTime = ActivatedAt;
         else {
            if (CMath.InRange(nTriggers, 1, MaxTriggerCount)) {
               TimeSpan DelayBy = new TimeSpan(0, 0, DelaySeconds);
               DateTime tNow = DateTime.Now;
               DateTime tOverdue = tNow + DelayBy;
               OverdueTime = tOverdue;
            }
            else {
               Debug.Assert(false, "Schedule::GetOverdueTime");
               TimeSpan DelayBy = new TimeSpan(0, 0, DelaySeconds);
               DateTime tNow = DateTime.Now;
               DateTime tOverdue = tNow + DelayBy;

               OverdueTime = tOverdue;
            }
         }
         return OverdueTime;
      }

      /// <summary>
      /// Returns the next run time. Slots are counted from the end of the last complete backup, else
      /// from its start, else from now, and SkipCount slots are passed over. A slot already gone is
      /// not made up: the first slot after now is taken instead. When the slot after the last
      /// complete start is overdue (IsOverdue), the run is due at once on the first trigger and
      /// DelaySeconds from now on later ones.
      /// </summary>
      public DateTime CalcNextSlot(DateTime BackupCompleteStart, DateTime BackupCompleteEnd, int nTriggers) {
         DateTime tNow = DateTime.Now;
         DateTime RefTime;
         // Prefers the end of the last complete backup, then its start, and otherwise uses now.
         if (BackupCompleteEnd > DateTime.MinValue)
            RefTime = BackupCompleteEnd;
         else if (BackupCompleteStart > DateTime.MinValue)
            RefTime = BackupCompleteStart;
         else
            RefTime = tNow;
         // Slots are not counted from more than a year back; they start from now instead.
         if (IsOlderThanYear(RefTime))
            RefTime = tNow;

         DateTime NextSlot = FindNextSlot(RefTime);
         // For example, with Daily at 5:00 PM and a last end of yesterday 6:00 PM, the first slot
         // is today 5:00 PM. A SkipCount of 1 moves it to tomorrow 5:00 PM.
         for (int n = 0; n < SkipCount; n++)
            NextSlot = FindNextSlot(NextSlot);
         // A slot that is already past after skipping is replaced by the first slot after now.
         // This check comes before the overdue check, so that check compares against a future
         // slot.
         if (NextSlot < tNow)
            NextSlot = FindNextSlot(tNow);

         if (BackupCompleteStart > DateTime.MinValue) {
            // The due slot is counted from the start of the backup, not its end. With Daily at
            // 5:00 PM and a start 3 days ago at 5:00 PM, it is 2 days ago at 5:00 PM, and with the
            // default threshold it becomes overdue after today 5:00 PM.
            DateTime DueSlot = FindNextSlot(BackupCompleteStart);
            if (IsOverdue(DueSlot, nTriggers)) {
               DateTime OverdueTime = GetOverdueTime(tNow, nTriggers);
               // An overdue time replaces the slot only when it comes earlier, so it can bring a
               // run forward but never push one back.
               if (OverdueTime < NextSlot)
                  NextSlot = OverdueTime;
            }
         }
         TraceLog.WriteSwitch(TraceLog.SchedulerSwitch, QTraceLevel.Verbose, "Schedule::CalcNextSlot(): Ref:{0}, nTriggers:{1}, NextSlot:{2}",
            QDateTime.ToDfltString(RefTime), nTriggers.ToString(), QDateTime.ToDfltString(NextSlot));
         return NextSlot;
      }

      /// <summary>
      /// The first slot of the interval strictly after the given time. Continuous runs again
      /// DelaySeconds after it, Hourly at the scheduled minute, Daily at the scheduled time (on
      /// the days of the Day, Weekday and WeekendDay codes when one is set), Weekly on the set
      /// weekdays, Monthly on the day number, or with an offset on the First..Fourth or Last day
      /// of the month matching the day codes (any day when none is set). Without any matching day
      /// the slot is one interval later.
      /// </summary>
      protected DateTime FindNextSlot(DateTime After) {
         DateTime Slot = DateTime.MinValue;
         switch (IntervalKind) {
            case ScheduleIntervals.Continuous:
               Slot = After.AddSeconds((double) Math.Max(DelaySeconds, 0));
               break;
            case ScheduleIntervals.Hourly: {
                  // Example: if After is 10:40 and the scheduled minute is 30, the slot at 10:30
                  // is not later than After, so it moves to 11:30.
                  DateTime Hour = new DateTime(After.Year, After.Month, After.Day, After.Hour, 0, 0);
                  Slot = Hour.Add(ScheduleMinutes);
                  if (Slot <= After)
                     Slot = Slot.AddHours((double) 1);
                  break;
               }
            case ScheduleIntervals.Daily: {
                  // Weekday bits are not checked for Daily, only the Day, Weekday and WeekendDay
                  // codes. When none of these is set, every day matches.
                  bool AnyDay = !SpecialDayIsSet(DayBits);
                  DateTime Day = After.Date;
                  // Eight passes cover today plus a full week, which is enough to reach any day
                  // those codes can match.
                  for (int n = 0; n < 8 && Slot == DateTime.MinValue; n++) {
                     DateTime TimeDay = Day.Add(ScheduleTime);
                     if (TimeDay > After && (AnyDay || IsScheduledDay(Day, false)))
                        Slot = TimeDay;
                     Day = Day.AddDays((double) 1);
                  }
                  break;
               }
            case ScheduleIntervals.Weekly: {
                  DateTime Day = After.Date;
                  for (int n = 0; n < 16 && Slot == DateTime.MinValue; n++) {
                     // FindNextDaySlot looks from Day up to Saturday only.
                     DateTime DaySlot = FindNextDaySlot(Day);
                     // When nothing is set from Day to Saturday, the search jumps to the next
                     // Sunday. For example, a Wednesday (3) moves forward 4 days. A match that is
                     // not later than After, such as earlier the same day, restarts the search the
                     // next day.
                     if (DaySlot == DateTime.MinValue)
                        Day = Day.AddDays((double) (7 - (int) Day.DayOfWeek));
                     else if (DaySlot <= After)
                        Day = DaySlot.Date.AddDays((double) 1);
                     else
                        Slot = DaySlot;
                  }
                  break;
               }
            case ScheduleIntervals.Monthly: {
                  DateTime Month = new DateTime(After.Year, After.Month, 1);
                  // Fourteen passes start from After's month and go over a year ahead. The slot is
                  // the first matching day whose scheduled time is later than After.
                  for (int n = 0; n < 14 && Slot == DateTime.MinValue; n++) {
                     DateTime Day = FindMonthSlotDay(Month);
                     if (Day > DateTime.MinValue && Day.Add(ScheduleTime) > After)
                        Slot = Day.Add(ScheduleTime);
                     Month = Month.AddMonths(1);
                  }
                  break;
               }
         }
         // Reached only when no loop found a slot, for example a weekly schedule with no weekday
         // bit. The slot is then one IntervalTime after After.
         if (Slot == DateTime.MinValue)
            Slot = After.Add(IntervalTime);
         return Slot;
      }

      /// <summary>
      /// The day of the given month a monthly backup runs on, or DateTime.MinValue if none. A
      /// day number past the month's end (31 in April) gives its last day.
      /// </summary>
      protected DateTime FindMonthSlotDay(DateTime Month) {
         DateTime SlotDay = DateTime.MinValue;
         // With no offset, the day number is capped at the month's length. For example, day 31 in
         // a 28-day February gives the 28th.
         int DaysInMonth = DateTime.DaysInMonth(Month.Year, Month.Month);
         if (IntervalOffsetKind == ScheduleIntervalOffsets.None) {
            int MonthDay = Math.Min(FindMonthDay2(Month), DaysInMonth);
            SlotDay = Month.AddDays((double) (MonthDay - 1));
         }
         else {
            // With an offset, every day counts when neither weekday bits nor special codes are
            // set, so "Second" is simply the 2nd.
            bool AnyDay = !DayOfWeekIsSet(DayBits) && !SpecialDayIsSet(DayBits);
            int Found = 0;
            for (int d = 0; d < DaysInMonth; d++) {
               DateTime Day = Month.AddDays((double) d);
               if (AnyDay || IsScheduledDay(Day, true)) {
                  Found++;
                  // Last keeps overwriting the match, so it ends on the month's final match. First
                  // to Fourth stop at the Nth match. For example, with Monday set and a month
                  // starting on a Wednesday, Second gives the 13th. Fewer matches than the offset
                  // leave DateTime.MinValue.
                  if (IntervalOffsetKind == ScheduleIntervalOffsets.Last)
                     SlotDay = Day;
                  else if (Found == (int) IntervalOffsetKind) {
                     SlotDay = Day;
                     break;
                  }
               }
            }
         }
         return SlotDay;
      }

      [return: MarshalAs(UnmanagedType.U1)]
      protected static bool SpecialDayIsSet(ulong DC) {
         return DayIsSet(DC, ScheduleDays.Day) || DayIsSet(DC, ScheduleDays.Weekday) || DayIsSet(DC, ScheduleDays.WeekendDay);
      }

      /// <summary>
      /// True when the day matches a set day code: Day matches every day, Weekday Monday to
      /// Friday, WeekendDay Saturday and Sunday, and with UseWeekdays the set weekday bits.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      protected bool IsScheduledDay(DateTime Day, [MarshalAs(UnmanagedType.U1)] bool UseWeekdays) {
         bool IsWeekend = (Day.DayOfWeek == DayOfWeek.Saturday) || (Day.DayOfWeek == DayOfWeek.Sunday);
         bool Match = DayIsSet(DayBits, ScheduleDays.Day);
         if (DayIsSet(DayBits, ScheduleDays.Weekday) && !IsWeekend)
            Match = true;
         if (DayIsSet(DayBits, ScheduleDays.WeekendDay) && IsWeekend)
            Match = true;
         // DayOfWeek runs from 0 (Sunday) to 6, so adding it to Sunday (32) gives that day's
         // weekday bit.
         if (UseWeekdays && DayIsSet(DayBits, (ScheduleDays) ((int) ScheduleDays.Sunday + (int) Day.DayOfWeek)))
            Match = true;
         return Match;
      }

      /// <summary>
      /// Only tells the garbage collector not to finalize this object. It releases nothing else.
      /// </summary>
      public void __dtor() {
         System.GC.SuppressFinalize(this);
      }
   }
}

namespace App.Messaging {
/// <summary>
/// Arms one SysTimer for the next backup slot and forwards each firing to the owner's callback. The
/// Schedule property must be assigned before SetSchedule2 or NextRunTime is used, because both
/// dereference m_Schedule.
/// </summary>
internal class BackupScheduler
{
   private AlbeTec.Schedule m_Schedule;
   private SysTimer m_Timer;
   private SysTimer.SysTimerCallback m_Callback;
   /// <summary>
   /// Number of timer firings since the last reset. CalcNextSlot uses it to choose between an
   /// immediate overdue run and a delayed one.
   /// </summary>
   private int m_nTriggers;
public BackupScheduler(SysTimer.SysTimerCallback pCallback)
{
   m_Callback=pCallback;
   // The timer is created with DateTime.MinValue as its time. NextRunTime treats a MinValue
   // trigger time as a separate case.
   m_Timer=new SysTimer("Schedule",DateTime.MinValue,new SysTimer.SysTimerCallback(OnTrigger));
   m_nTriggers=0;
}
/// <summary>
/// Counts the firing before the callback runs, so a SetSchedule2 made from inside the callback
/// already sees the new count.
/// </summary>
protected int OnTrigger(object Nil)
{
   m_nTriggers++;
   return m_Callback(null);
}
/// <summary>
/// Picks the next slot for the outcome of the latest run and rearms the timer for it.
/// </summary>
public void SetSchedule2(BackupRunStates CurRunState,DateTime BackupCompleteStart,DateTime BackupCompleteEnd)
{
   DateTime NextSlot=DateTime.MinValue;  
   DateTime tNow=DateTime.Now;
   TraceLog.WriteSwitch(TraceLog.SchedulerSwitch,QTraceLevel.Verbose,"Scheduler::SetSchedule(): "
      +"Entry, CurRunState:{0}, last backup was {1}.",
      BackupProfile.GetRunStateStr(CurRunState),
      QDateTime.ToDfltString(BackupCompleteEnd));
   switch(CurRunState) 
   {
   case BackupRunStates.RunComplete: // falling through
   case BackupRunStates.NoFilesProcessed:
      // Only a completed run clears the count before the calculation, so an overdue slot after it
      // is due at once. NoFilesProcessed keeps the count, so further overdue attempts wait
      // DelaySeconds.
      if(CurRunState==BackupRunStates.RunComplete)
         m_nTriggers=0;
      NextSlot=m_Schedule.CalcNextSlot(BackupCompleteStart,BackupCompleteEnd,m_nTriggers);
      break;
   case BackupRunStates.Overdue: {
      DateTime tCurrent=DateTime.Now;
      // Passing now as the end makes the slots count from now instead of the last real end. The
      // count is cleared only after the calculation has used it.
      NextSlot=m_Schedule.CalcNextSlot(BackupCompleteStart,tCurrent,m_nTriggers);
      m_nTriggers=0;
      break;
      }
   case BackupRunStates.NoFilesFound:
      NextSlot=m_Schedule.CalcNextSlot(BackupCompleteStart,BackupCompleteEnd,m_nTriggers); break;
   case BackupRunStates.SkippedByUser:
      NextSlot=tNow; // trigger immediate reattempt
      m_nTriggers=0;
      break;
   default:
      Debug.Assert(false,"Scheduler::SetSchedule(): unexpected state");
      // With no end time, the slots count from the backup start, or from now if there is no start
      // either.
      NextSlot=m_Schedule.CalcNextSlot(BackupCompleteStart,DateTime.MinValue,m_nTriggers);
      m_nTriggers=0;
      break;
   }
   TraceLog.WriteSwitch(TraceLog.SchedulerSwitch,QTraceLevel.Info,
      string.Format("Scheduler::SetSchedule(): CurRunState:{0}, BackupCompleteStart:{1}",
      BackupProfile.GetRunStateStr(CurRunState),
      QDateTime.ToDfltString(BackupCompleteStart))
      +string.Format(", BackupCompleteEnd:{0}, nTriggers:{1}, NextSlot:{2}.",
      QDateTime.ToDfltString(BackupCompleteEnd),m_nTriggers.ToString(),QDateTime.ToDfltString(NextSlot)));
   // Each call restarts the same timer, so only the latest NextSlot stays armed.
   m_Timer.StartAt(NextSlot);
}
public void Stop3()
{
   TraceLog.WriteSwitch(TraceLog.SchedulerSwitch,QTraceLevel.Verbose,"Scheduler::Stop().");
   m_Timer.Stop();
}
public AlbeTec.Schedule Schedule
{
   set
   {
      m_Schedule=value;
   }
}
public System.DateTime ScheduleTime
{
   get
   {
      DateTime tTrigger=m_Timer.TriggerTime;
      return tTrigger;
   }
}
/// <summary>
/// Returns the armed trigger time while it is still ahead. Otherwise it calculates a fresh slot
/// from now, with no start time, so the overdue check is skipped and the trigger count is not
/// involved.
/// </summary>
public System.DateTime NextRunTime
{
   get
   {
      DateTime NextSlot=DateTime.MinValue;
      DateTime PreviousTriggerTime=m_Timer.TriggerTime;
      if(PreviousTriggerTime==DateTime.MinValue) // special case not expected normally
      {
         DateTime tNow=DateTime.Now;
         NextSlot=m_Schedule.CalcNextSlot(DateTime.MinValue,tNow,0);
      }
      else
      {
         DateTime tNow=DateTime.Now;
         if(PreviousTriggerTime>=tNow)
            NextSlot=PreviousTriggerTime;
         else // called too late, return next slot
         {
            DateTime tLater=DateTime.Now;
            NextSlot=m_Schedule.CalcNextSlot(DateTime.MinValue,tLater,0);
            TraceLog.WriteSwitch(TraceLog.SchedulerSwitch,QTraceLevel.Info,
               "Scheduler::get_NextRunTime(): trigger time {0} has passed, "
               +"returning next future slot at {1}",
               QDateTime.ToDfltString(PreviousTriggerTime),QDateTime.ToDfltString(NextSlot));
         }
      }
   TraceLog.WriteSwitch(TraceLog.SchedulerSwitch,QTraceLevel.Max,"Scheduler::NextRunTime(): "
      +"trigger time:{0}, NextSlotTime:{1}",
      QDateTime.ToDfltString(PreviousTriggerTime),QDateTime.ToDfltString(NextSlot));
   return NextSlot;
   }
}
/// <summary>
/// Only suppresses finalization. The timer is not stopped here; Stop3 does that.
/// </summary>
public void Dispose()
{
System.GC.SuppressFinalize(this);
}
}
}

/// <summary>
/// Holds only a profile GUID string, which is empty by default.
/// </summary>
[Serializable]
public class MediaTagFile { 
   public string ProfileGuid {
      get {
         return ProfileGuidValue;
      }
      set {
         ProfileGuidValue=value;
      }
   }
   protected string ProfileGuidValue;
//-----------------------------------------------------
public MediaTagFile()
{
ProfileGuidValue=string.Empty;
}
public MediaTagFile(string pGuid)
{
ProfileGuidValue=pGuid;
}
//-----------------------------------------------------
//--- dtor -----------------------------------------------------
public void __dtor()
{
System.GC.SuppressFinalize(this);
}
}

[Serializable]
public class BackupSrcSettings { 
/// <summary>
/// This public field is what XML serialization writes, under the element name SourceFiles. FileSet
/// is a read-only view of the same object that is left out of XML.
/// </summary>
[XmlElement("SourceFiles")]
public CFileSet pFileSet;
[XmlIgnore]
public CFileSet FileSet
{
   get
   {
      return pFileSet;
   }
}
public bool IncludeHiddenFiles
{
   [return:MarshalAs(UnmanagedType.U1)]
   get
   {
      return HiddenFilesIncluded;
   }
   [param:MarshalAs(UnmanagedType.U1)]
   set
   {
      HiddenFilesIncluded=value;
   }
}
public bool IncludeSystemFiles
{
   [return:MarshalAs(UnmanagedType.U1)]
   get
   {
      return SystemFilesIncluded;
   }
   [param:MarshalAs(UnmanagedType.U1)]
   set
   {
      SystemFilesIncluded=value;
   }
}
protected bool HiddenFilesIncluded;
protected bool SystemFilesIncluded;
/// <summary>
/// A new instance has an empty CFileSet, and both hidden and system files are excluded.
/// </summary>
public BackupSrcSettings()
{
pFileSet=new CFileSet();
IncludeHiddenFiles=false;
IncludeSystemFiles=false;
}
/// <summary>
/// Compares the two flags first, then the file sets using CFileSet.Equals. A null pOther throws
/// NullReferenceException.
/// </summary>
[return:MarshalAs(UnmanagedType.U1)]
public bool Equals(BackupSrcSettings pOther)
{
   if(HiddenFilesIncluded!=pOther.HiddenFilesIncluded)
      return false;
   if(SystemFilesIncluded!=pOther.SystemFilesIncluded)
      return false;
   int nMatch=pFileSet.Equals(pOther.pFileSet)? 1 : 0;
   return nMatch!=0;
}
/// <summary>
/// Starts from FolderItem.m_DfltSkipAttrs. For each of hidden and system files that is included,
/// that attribute is passed to CMath.ResetBits with the current set, and the result replaces the
/// set.
/// </summary>
public FileAttributes GetSkipAttributes()
{
   FileAttributes SkipAttrs=FolderItem.m_DfltSkipAttrs;
   if(HiddenFilesIncluded)
   {
      SkipAttrs=(FileAttributes)CMath.ResetBits((uint)SkipAttrs,(uint)FileAttributes.Hidden);
   }   
   if(SystemFilesIncluded)
   {
      SkipAttrs=(FileAttributes)CMath.ResetBits((uint)SkipAttrs,(uint)FileAttributes.System);
   }
   return SkipAttrs; 
}
//-----------------------------------------------------
//--- dtor -----------------------------------------------------
public void __dtor()
{
System.GC.SuppressFinalize(this);
}
}

/// <summary>
/// Purge options, with ages and frequencies held in seconds.
/// </summary>
[Serializable]
public class QPurgeSettings
{
   protected bool PurgeEnabled;
   protected bool PurgeOrphans;
   protected int MaxAgeSeconds;
   protected int PurgeFrequencySeconds;
   protected bool ConfirmBeforePurge;
public QPurgeSettings()
{
PurgeEnabled=false;
PurgeOrphans=true;
// Ages are built from CountdownTimer.SecondsPerDay(). The maximum age is 365 of those days and the
// purge frequency is 30.
int SecsIn24Hr=CountdownTimer.SecondsPerDay();
MaxAgeSeconds=SecsIn24Hr*365;
PurgeFrequencySeconds=SecsIn24Hr*30;
ConfirmBeforePurge=false;
}
/// <summary>
/// Only Enabled and PurgeOrphanedItems are compared. The maximum age, the frequency and the
/// confirmation flag do not affect the result.
/// </summary>
[return:MarshalAs(UnmanagedType.U1)]
public bool Equals(QPurgeSettings pOther)
{
bool IsEqual=false;
if((PurgeEnabled==pOther.PurgeEnabled)
&&(PurgeOrphans==pOther.PurgeOrphans))
IsEqual=true;
return IsEqual;
}
   public bool Enabled
   {
      [return:MarshalAs(UnmanagedType.U1)]
      get
      {
         return PurgeEnabled;
      }
      [param:MarshalAs(UnmanagedType.U1)]
      set
      {
         PurgeEnabled=value;
      }
   }
   public bool PurgeOrphanedItems
   {
      [return:MarshalAs(UnmanagedType.U1)]
      get
      {
         return PurgeOrphans;
      }
      [param:MarshalAs(UnmanagedType.U1)]
      set
      {
         PurgeOrphans=value;
      }
   }
   /// <summary>
   /// A negative value is stored as 0. PurgeFreqSec below stores its value unchanged.
   /// </summary>
   public int MaxAgeSec
   {
      get
      {
         return MaxAgeSeconds;
      }
      set
      {
         MaxAgeSeconds=Math.Max(value,0);
      }
   }
   public int PurgeFreqSec
   {
      get
      {
         return PurgeFrequencySeconds;
      }
      set
      {
         PurgeFrequencySeconds=value;
      }
   }
   public bool ConfirmPurge
   {
      [return:MarshalAs(UnmanagedType.U1)]
      get
      {
         return ConfirmBeforePurge;
      }
      [param:MarshalAs(UnmanagedType.U1)]
      set
      {
         ConfirmBeforePurge=value;
      }
   }
   /// <summary>
   /// Integer division drops any partial day, so an age just under one day reads as 0.
   /// </summary>
   [XmlIgnore]
   public int MaxAgeDays
   {
      get
      {
         return MaxAgeSeconds/CountdownTimer.SecondsPerDay();
      }
   }
//-----------------------------------------------------
//--- dtor -----------------------------------------------------
public void __dtor()
{
System.GC.SuppressFinalize(this);
}
}
