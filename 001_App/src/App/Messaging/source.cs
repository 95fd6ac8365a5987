/*
 * Keeps the running product edition as process-wide static state and answers feature and hosting
 * questions from it. It also models a bandwidth schedule: intervals with duty rates make up a day,
 * and a seven-slot week array maps each weekday to a day by its id. A setting pairs that schedule
 * with a maximum throughput. A throughput timer measures the average rate since it was built and
 * works out how long to wait after each recorded chunk. A date wrapper parses and formats times
 * with invariant culture and uses MinValue as "unset"; a small item sums file sizes and counts.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using App.Messaging;

namespace App.Messaging {
	/// <summary>
	/// Every member is static and reads currentEdition on each call, so setting EditionCode changes
	/// every feature gate below at once.
	/// </summary>
	internal class Edition2 {
		protected static Edition currentEdition;
		protected static Byte editionFlag;
		[return: MarshalAs(UnmanagedType.U1)]
		protected static bool IsPersonalEdition() {
			return currentEdition == Edition.Personal;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsHostEditionAllowed(Edition HostEditionCode) {
			bool b = false;
			if (currentEdition == Edition.Online) {
				if (HostEditionCode == Edition.EnterpriseHost) {
					b = true;
				}
			} else if ((currentEdition != Edition.OnlinePlus) || (HostEditionCode == Edition.EnterpriseHost)) {
				b = true;
			}
			return b;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool CanUseEdition(Edition b, Edition HUEditionCode) {
			bool c = true;
			if (b != Edition.EnterpriseHost) {
				if (HUEditionCode == Edition.Online) {
					c = false;
				}
				else if (HUEditionCode == Edition.OnlinePlus) {
					c = false;
				}
			}
			return c;
		}
		/// <summary>
		/// Professional and ProfessionalPlus share one name, as do Online and OnlinePlus. An
		/// unlisted value fails a debug assert and yields "Unknown" in release builds.
		/// </summary>
		public static string GetEditionName(Edition b) {
			string c;
			switch (b) {
				case Edition.Personal:
					c = "Personal Edition";
					break;
				case Edition.Professional:
				case Edition.ProfessionalPlus:
					c = "Professional Edition";
					break;
				case Edition.ProfessionalServer:
					c = "Professional Server Edition";
					break;
				case Edition.Online:
				case Edition.OnlinePlus:
					c = "Online Edition";
					break;
				case Edition.EnterpriseHost:
					c = "Enterprise Host Edition";
					break;
				default:
					c = "Unknown";
					System.Diagnostics.Debug.Assert(false, "Unknown Edition");
					break;
			}
			return c;
		}
		public static string GetFullAppAndEditionName(Edition b) {
			return string.Format("{0} {1}", "AlbeTec", GetEditionName(b));
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsSupportedEdition(Edition EditionCode) {
			bool b = false;
			switch (EditionCode) {
				case Edition.Personal:
				case Edition.Professional:
				case Edition.ProfessionalPlus:
				case Edition.ProfessionalServer:
				case Edition.Online:
				case Edition.OnlinePlus:
				case Edition.EnterpriseHost:
					b = true;
					break;
			}
			return b;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsHostingEdition(Edition EditionCode) {
			bool b;
			switch (EditionCode) {
				case Edition.ProfessionalServer:
				case Edition.Online:
				case Edition.OnlinePlus:
				case Edition.EnterpriseHost:
					b = true;
					break;
				default:
					b = false;
					break;
			}
			return b;
		}
		public static string FullAppAndEditionName { get{ return GetFullAppAndEditionName(currentEdition);}}
		public static string EditionName { get{ return GetEditionName(currentEdition);}}
		public static Edition EditionCode { get{ return currentEdition;}
			set{ currentEdition = value;}}
		/// <summary>
		/// Most gates are simply "not Personal", so they flip together when the edition changes to
		/// or from Personal.
		/// </summary>
		public static bool EnbLockedFiles { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		public static bool EnbLaunchOnStartup { [return: MarshalAs(UnmanagedType.U1)]
			get{ return true;}}
		public static bool EnbSounds { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		/// <summary>
		/// Only the Online edition turns local backup off; OnlinePlus keeps it.
		/// </summary>
		public static bool EnbLocalBackup { [return: MarshalAs(UnmanagedType.U1)]
			get{ int b;
				if (currentEdition != Edition.Online) {
					b = 1;
				} else {
					b = 0;
				}
				return b != 0;}}
		public static bool EnbRemoteBackup { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		/// <summary>
		/// Both limits return the constant -1 for every edition.
		/// </summary>
		public static int StorageLimitMB { get{ return -1;}}
		public static int MaxBackupFolderCount { get{ return -1;}}
		public static bool EnbFileIncludes { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		public static bool EnbFileExcludes { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		public static bool EnbMultipleProfiles { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		public static bool EnbVersions { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		/// <summary>
		/// Purging removes old versions, so it comes with them.
		/// </summary>
		public static bool EnbPurge { [return: MarshalAs(UnmanagedType.U1)]
			get{ return EnbVersions;}}
		/// <summary>
		/// Seeding copies an archive to or from a host, so it comes with remote backup.
		/// </summary>
		public static bool EnbSeeding { [return: MarshalAs(UnmanagedType.U1)]
			get{ return EnbRemoteBackup;}}
		public static bool EnbEncryptedArchiveType { [return: MarshalAs(UnmanagedType.U1)]
			get{ return !IsPersonalEdition();}}
		/// <summary>
		/// The Plus, server and online editions report job status to the directory server.
		/// </summary>
		public static bool JobStatusSupport { [return: MarshalAs(UnmanagedType.U1)]
			get{ bool b;
			switch (currentEdition) {
				case Edition.ProfessionalPlus:
				case Edition.ProfessionalServer:
				case Edition.Online:
				case Edition.OnlinePlus:
				case Edition.EnterpriseHost:	// also Enterprise
					b = true;
					break;
				default:
					b = false;
					break;
			}
			return b;}}
		/// <summary>
		/// The account's policy and branding come from the directory server with its job status
		/// service, so the same editions read them.
		/// </summary>
		public static bool AccountInfoSupport { [return: MarshalAs(UnmanagedType.U1)]
			get{ return JobStatusSupport;}}
		/// <summary>
		/// Online and OnlinePlus fall into the default branch and get 0, the same as Personal. The
		/// three Professional editions get 3, and EnterpriseHost gets 100.
		/// </summary>
		public static int MaxHostedUsers { get{ int b;
			switch (currentEdition) {
				case Edition.Personal:
					b = 0;
					break;
				case Edition.Professional:
					b = 3;
					break;
				case Edition.ProfessionalPlus:
					b = 3;
					break;
				case Edition.ProfessionalServer:
					b = 3;
					break;
				case Edition.EnterpriseHost:
					b = 100;
					break;
				default:
					b = 0;
					break;
			}
			return b;}}
		/// <summary>
		/// Every gate reports the Personal answers until EditionCode is assigned.
		/// </summary>
		static Edition2() {
			currentEdition = Edition.Personal;
		}
	}
}
[Serializable]
public class BwInterval {
	protected static string timeFormat;
	protected static double defaultDutyRate;
	/// <summary>
	/// The length of a whole day in seconds; BwDay uses it as the end of the last interval.
	/// </summary>
	public static int m_MaxDurationSec;
	protected int startTimeSec;
	protected int durationSec;
	protected double dutyRate;
	/// <summary>
	/// Only the hour, minute and second of the parsed "HH:mm:ss" text are kept, so "07:00:00"
	/// becomes 25,200 s. On a format or overflow error it asserts in debug builds and falls back to
	/// MinValue, which gives a zero span.
	/// </summary>
	public static TimeSpan StringToTime(string pTheTime) {
		TimeSpan b;
		DateTime f;
		DateTime g;
		DateTime i = DateTime.MinValue;
		try {
			g = DateTime.ParseExact(pTheTime, timeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
			f = g;
			i = f;
		} catch (FormatException ex) {
			System.Diagnostics.Debug.Assert(false, string.Format("BwInterval::set_Time() {0} {1}", pTheTime, ex.Message));
		} catch (OverflowException ex) {
			System.Diagnostics.Debug.Assert(false, string.Format("BwInterval::set_Time() {0} {1}", pTheTime, ex.Message));
		}
		TimeSpan m = new TimeSpan();
		m = new TimeSpan(i.Hour, i.Minute, i.Second);
		b = m;
		return b;
	}
	public BwInterval() {
		startTimeSec = 0;
		durationSec = 0;
		dutyRate = defaultDutyRate;
	}
	/// <summary>
	/// Adds the seconds to MinValue and formats the result, so 68,400 reads "19:00:00". A value of
	/// a day or more wraps: 90,000 reads "01:00:00".
	/// </summary>
	public string StartTime { get{ DateTime b;
		DateTime c = DateTime.MinValue;
		b = c.AddSeconds(startTimeSec);
		c = b;
		return c.ToString(timeFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);}
		// The text goes through StringToTime, so an unparsable string sets the start to 0 in
		// release builds.
		set{ TimeSpan b = StringToTime(value);
			startTimeSec = (int)b.TotalSeconds;}}
	public double DutyRate { get{ return dutyRate;}
		set{ dutyRate = value;}}
	/// <summary>
	/// Both second counts are left out of XML, so only StartTime and DutyRate are stored. Durations
	/// are rebuilt by BwDay.Intervals when it is set.
	/// </summary>
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public int StartTimeSec { get{ return startTimeSec;}
		set{ startTimeSec = value;}}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public int DurationSec { set{ durationSec = value;}
		get{ return durationSec;}}
	public string Dump() {
		return string.Format("Start:{0} Duration:{1}s Duty:{2}", StartTime, durationSec.ToString(), dutyRate.ToString());
	}
	static BwInterval() {
		timeFormat = "HH:mm:ss";
		defaultDutyRate = 1.0;
		m_MaxDurationSec = 86400;
	}
}
[Serializable]
public class BwDay {
	/// <summary>
	/// Increased on every construction, including ones made by a serializer. The Id setter can
	/// later replace the value it handed out.
	/// </summary>
	protected static int idCounter;
	protected int id;
	protected string name;
	protected ArrayList intervals;
	/// <summary>
	/// Copies the array as given, without sorting, filling from midnight or recomputing durations
	/// as the Intervals setter does. The caller must pass sorted intervals starting at 0. An empty
	/// array leaves the day with no intervals, and GetCurDutyRate then throws.
	/// </summary>
	public BwDay(BwInterval[] Intervals) {
		Initialize();
		int b = 0;
		if (0 < Intervals.Length) {
			do {
				intervals.Add(Intervals[b]);
				b = b + 1;
			} while (b < Intervals.Length);
		}
	}
	public BwDay() {
		Initialize();
		// A single interval for the whole day, as the Intervals setter makes of an empty list.
		BwInterval b = new BwInterval();
		b.DurationSec = BwInterval.m_MaxDurationSec;
		intervals.Add(b);
	}
	public string Dump() {
		int b;
		System.Text.StringBuilder c = new System.Text.StringBuilder(128);
		c.Append(string.Format("Id:{0}", id.ToString()));
		c.Append(string.Format(" Name:{0}", name));
		c.Append(" Intervals");
		b = 0;
		if (b < intervals.Count) {
			do {
				c.Append(string.Format(" {0} ", b.ToString()));
				c.Append(this[b].Dump());
				b = b + 1;
			} while (b < intervals.Count);
		}
		return c.ToString();
	}
	/// <summary>
	/// Moves forward while the next interval starts at or before the time of day, then returns the
	/// rate of the last interval reached. With starts 0, 25,200 and 68,400, 10:00 (36,000 s) stops
	/// before 68,400 and returns the 25,200 interval's rate. A time before the first start gets the
	/// first interval. Only an empty list throws, with code 10602.
	/// </summary>
	public double GetCurDutyRate(DateTime dt) {
		int b;
		BwInterval e = null;
		BwInterval f;
		int g;
		TimeSpan i = dt.TimeOfDay;
		g = (int)i.TotalSeconds;
		b = 0;
		if (0 < intervals.Count) {
			do {
				e = this[b];
				int c = b + 1;
				// The last interval covers the rest of the day, so the loop ends on it.
				if (c >= intervals.Count) {
					break;
				}
				f = this[c];
				if (g < f.StartTimeSec) {
					break;
				}
				b = c;
			} while (b < intervals.Count);
		}
		if (e == null) {
			throw new MyAppException(10602, string.Format("Interval not found for time {0}. {1}", g.ToString(), Dump()));
		}
		return e.DutyRate;
	}
	/// <summary>
	/// Both constructors call this first, so the list exists before they add intervals.
	/// </summary>
	protected void Initialize() {
		id = idCounter;
		idCounter = idCounter + 1;
		name = string.Empty;
		intervals = new ArrayList();
	}
	public int Id { get{ return id;}
		set{ id = value;}}
	public string Name { get{ return name;}
		set{ name = value;}}
	[System.Xml.Serialization.XmlArrayItemAttribute("BwInterval", typeof(BwInterval))]
	[System.Xml.Serialization.XmlArrayAttribute("Intervals")]
	public BwInterval[] Intervals { get{ int b;
		BwInterval[] c = new BwInterval[intervals.Count];
		b = 0;
		if (0 < intervals.Count) {
			do {
				c[b] = this[b];
				b = b + 1;
			} while (b < intervals.Count);
		}
		return c;}
		// Replaces the list, sorts it with IntervalComparer, and makes sure an interval begins at
		// midnight. It then derives each duration as the next start minus its own start, and the
		// last one as 86,400 minus its start. For starts 25,200 and 68,400 it inserts one at 0,
		// and the durations become 25,200, 43,200 and 18,000.
		set{ intervals.Clear();
			BwInterval b;
			int c;
			int i;
			i = 0;
			if (0 < value.Length) {
				do {
					intervals.Add(value[i]);
					i = i + 1;
				} while (i < value.Length);
			}
			int e;
			IntervalComparer m;
			BwInterval n;
			BwInterval o;
			BwInterval p;
			m = new IntervalComparer();
			intervals.Sort(m);
			if (intervals.Count != 0) {
				// Checked after sorting, so this is the earliest interval the comparer places
				// first.
				if (this[0].StartTimeSec > 0) {
					n = new BwInterval();
					// A new interval starts at 0 and uses the default duty rate of 1.0.
					intervals.Insert(0, n);
				}
			} else {
				o = new BwInterval();
				intervals.Insert(0, o);
			}
			c = 0;
			if (0 < intervals.Count) {
				do {
					b = this[c];
					e = c + 1;
					if (e < intervals.Count) {
						p = this[e];
						b.DurationSec = p.StartTimeSec - b.StartTimeSec;
					} else {
						b.DurationSec = BwInterval.m_MaxDurationSec - b.StartTimeSec;
					}
					c = e;
				} while (c < intervals.Count);
			}}}
	[System.Runtime.CompilerServices.IndexerName("Interval")]
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public BwInterval this[int i] { get{ return (BwInterval)intervals[i];}
	}
	static BwDay() {
		idCounter = 0;
	}
}
[Serializable]
public class BwSchedule {
	public enum BwScheduleTemplate {
		Weekday = 1,
		Weekend = 2
	}
	protected static int weekDayCount;
	protected string name;
	protected ArrayList days;
	protected int[] weekSchedule;
	/// <summary>
	/// Builds a weekday with full rate from 0 to 7 h, rate 0.1 from 7 to 19 h, and full rate from
	/// 19 to 24 h. It also builds a weekend day with a single full-rate interval. Sunday and
	/// Saturday map to the weekend, and Monday to Friday map to the weekday.
	/// </summary>
	public BwSchedule(BwScheduleTemplate TemplateId) {
		Initialize();
		int b;
		BwDay c;
		BwInterval e;
		BwInterval[] f = new BwInterval[3];
		BwDay g;
		BwInterval i;
		BwInterval m = new BwInterval();
		// 25,200 s is 7 h, ending where the 07:00 interval starts. Together with 43,200 and 18,000
		// the three intervals add up to 86,400.
		m.DurationSec = 25200;
		f[0] = m;
		e = new BwInterval();
		TimeSpan n;
		TimeSpan o = BwInterval.StringToTime("07:00:00");
		e.StartTimeSec = (int)o.TotalSeconds;
		e.DurationSec = 43200;
		e.DutyRate = 0.1;
		f[1] = e;
		i = new BwInterval();
		n = BwInterval.StringToTime("19:00:00");
		i.StartTimeSec = (int)n.TotalSeconds;
		i.DurationSec = 18000;
		f[2] = i;
		// This constructor keeps the durations set above, because it does not recompute them.
		g = new BwDay(f);
		g.Name = "Weekday";
		days.Add(g);
		c = new BwDay();
		c.Name = "Weekend";
		days.Add(c);
		weekSchedule[0] = c.Id;
		weekSchedule[6] = c.Id;
		b = 1;
		do {
			weekSchedule[b] = g.Id;
			b = b + 1;
		} while (b < 6);
	}
	/// <summary>
	/// One whole-day day at rate 1.0 is used for all seven weekdays.
	/// </summary>
	public BwSchedule() {
		Initialize();
		int b;
		BwDay c = new BwDay();
		days.Add(c);
		b = 0;
		if (0 < weekDayCount) {
			do {
				weekSchedule[b] = c.Id;
				b = b + 1;
			} while (b < weekDayCount);
		}
	}
	public string Dump() {
		System.Text.StringBuilder b = new System.Text.StringBuilder(512);
		b.Append(string.Format("Sched Name:{0}", name));
		b.Append(" Days");
		int c;
		int e = 0;
		if (e < days.Count) {
			do {
				b.Append(string.Format(" {0} ", e.ToString()));
				b.Append(this[e].Dump());
				e = e + 1;
			} while (e < days.Count);
		}
		b.Append(" WeekSchedule Sun-Sat: ");
		c = 0;
		if (0 < weekSchedule.Length) {
			do {
				if (c > 0) {
					b.Append(",");
				}
				b.Append(string.Format("{0}", weekSchedule[c].ToString()));
				c = c + 1;
			} while (c < weekSchedule.Length);
		}
		return b.ToString();
	}
	/// <summary>
	/// Uses local time for both the weekday and the time of day, and searches the days linearly for
	/// the mapped Id. If no Id matches, the loop ends on the last day and that day is used. The
	/// 10601 exception is raised only when the list is empty.
	/// </summary>
	public double GetCurDutyRate() {
		int b;
		BwDay c = null;
		int e;
		DateTime f = DateTime.Now;
		DateTime g = f;
		e = weekSchedule[(int)g.DayOfWeek];
		b = 0;
		if (0 < days.Count) {
			do {
				c = this[b];
				if (c.Id == e) {
					break;
				}
				b = b + 1;
			} while (b < days.Count);
		}
		if (c == null) {
			throw new MyAppException(10601, string.Format("Id {0} not found. {1}", e.ToString(), Dump()));
		}
		return c.GetCurDutyRate(g);
	}
	/// <summary>
	/// All seven slots start at 0. Both constructors then fill them with real day ids.
	/// </summary>
	protected void Initialize() {
		name = string.Empty;
		days = new ArrayList();
		int[] b = new int[weekDayCount];
		b.Initialize();
		weekSchedule = b;
	}
	public string Name { get{ return name;}
		set{ name = value;}}
	[System.Xml.Serialization.XmlArrayAttribute("Days")]
	[System.Xml.Serialization.XmlArrayItemAttribute("BwDay", typeof(BwDay))]
	public BwDay[] Days { get{ int b;
		BwDay[] c = new BwDay[days.Count];
		b = 0;
		if (0 < days.Count) {
			do {
				c[b] = this[b];
				b = b + 1;
			} while (b < days.Count);
		}
		return c;}
		set{ days.Clear();
			int b;
			b = 0;
			if (0 < value.Length) {
				do {
					days.Add(value[b]);
					b = b + 1;
				} while (b < value.Length);
			}}}
	[System.Xml.Serialization.XmlArrayAttribute("WeekSchedule")]
	[System.Xml.Serialization.XmlArrayItemAttribute("Int32", typeof(int))]
	public int[] WeekSchedule { get{ return weekSchedule;}
		set{ int b = 0;
			if (0 < weekDayCount) {
				do {
					weekSchedule[b] = value[b];
					b = b + 1;
				} while (b < weekDayCount);
			}}}
	[System.Runtime.CompilerServices.IndexerName("Day")]
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public BwDay this[int i] { get{ return (BwDay)days[i];}
	}
	static BwSchedule() {
		weekDayCount = 7;
	}
}
[Serializable]
public class BwSetting {
	protected static double defaultThroughput;
	protected double maxThroughput;
	protected bool capped;
	protected BwSchedule schedule;
	/// <summary>
	/// Initialize runs first, so a default schedule is built and then replaced by pSched. A null
	/// pSched makes Dump and GetCurDutyRate fail.
	/// </summary>
	public BwSetting(double MaxThroughput, [MarshalAs(UnmanagedType.U1)] bool Cap, BwSchedule pSched) {
		Initialize();
		maxThroughput = MaxThroughput;
		capped = Cap;
		schedule = pSched;
	}
	public BwSetting() {
		Initialize();
	}
	public string Dump() {
		System.Text.StringBuilder b = new System.Text.StringBuilder(512);
		b.Append("BwSetting");
		bool c;
		double e = MaxThroughputBps;
		b.Append(string.Format(" MaxThroughput:{0} bps", e.ToString("0")));
		c = MaxCapped;
		b.Append(string.Format(" Capped:{0}", c.ToString()));
		b.Append(string.Format(" {0}", Schedule.Dump()));
		return b.ToString();
	}
	public double GetCurDutyRate() {
		return schedule.GetCurDutyRate();
	}
	protected void Initialize() {
		maxThroughput = defaultThroughput;
		capped = false;
		schedule = new BwSchedule();
	}
	public double MaxThroughputBps { get{ return maxThroughput;}
		set{ maxThroughput = value;}}
	public bool MaxCapped { [return: MarshalAs(UnmanagedType.U1)]
		get{ return capped;}
		[param: MarshalAs(UnmanagedType.U1)]
		set{ capped = value;}}
	public BwSchedule Schedule { get{ return schedule;}
		set{ schedule = value;}}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string Units { get{ return "bps";}}
	static BwSetting() {
		defaultThroughput = 1581056.0;
	}
}
namespace App.Messaging {
	internal partial class ThroughputTimer {
		protected string unitName;
		/// <summary>
		/// The target as given at construction. Describe shows a Target only when this is positive.
		/// </summary>
		protected double configuredTarget;
		protected double targetRate;
		protected long bytesTransferred;
		protected DateTime startTime;
		protected double peakRate;
		protected DateTime lastUpdate;
		protected long lastChunk;
		protected BwSetting setting;
		protected CountdownTimer limiter;
		/// <summary>
		/// Takes the rate from the setting without rounding, unlike the constructor that takes a
		/// number.
		/// </summary>
		public ThroughputTimer(BwSetting pBwSetting) {
			Initialize();
			unitName = pBwSetting.Units;
			targetRate = pBwSetting.MaxThroughputBps;
			configuredTarget = targetRate;
			setting = pBwSetting;
		}
		public ThroughputTimer(string pUnitName) {
			Initialize();
			unitName = pUnitName;
		}
		/// <summary>
		/// Rounds the target to whole units, so 1,234.6 becomes 1,235.
		/// </summary>
		public ThroughputTimer(double TargetThroughputUps, string pUnitName) {
			Initialize();
			unitName = pUnitName;
			targetRate = Math.Round(TargetThroughputUps);
			configuredTarget = targetRate;
		}
		/// <summary>
		/// Any exception is passed to a MyAppException with code 10652 and is not rethrown, so
		/// whatever text was built so far is returned.
		/// </summary>
		public string Describe() {
			System.Text.StringBuilder b = new System.Text.StringBuilder(256);
			try {
				b.Append("Throughput");
				b.Append(string.Format(" Avg:{0}", SizeFormatter.FormatRate(GetCurrentThroughput(), unitName)));
				if (configuredTarget > 0.0) {
					b.Append(string.Format(" Target:{0}", SizeFormatter.FormatRate(targetRate, unitName)));
				}
			} catch (Exception ex) {
				new MyAppException(10652, "ThroughputTimer", ex);
			}
			return b.ToString();
		}
		/// <summary>
		/// The total feeds the average, and the chunk and its time feed the throttle delay. Both
		/// are stored before UpdateTargetRate runs.
		/// </summary>
		public void RecordBytes(long b) {
			bytesTransferred = bytesTransferred + b;
			DateTime c = DateTime.Now;
			lastUpdate = c;
			lastChunk = b;
			UpdateTargetRate();
		}
		/// <summary>
		/// Time still owed for the last chunk at the target rate. For example, 1,000,000 bytes at
		/// 500,000 Bps is 2 s, or 20,000,000 ticks, after lastUpdate. The result is clamped to 0
		/// once that moment has passed. With targetRate at 0 there is no target and the result is 0.
		/// </summary>
		public long GetRemainingTicks() {
			if (targetRate == 0.0) {
				return 0L;
			}
			TimeSpan b;
			DateTime e;
			DateTime f;
			TimeSpan g;
			g = new TimeSpan();
			g = new TimeSpan((long)(lastChunk / targetRate * 1.0E+07));
			f = lastUpdate + g;
			e = f;
			b = e - DateTime.Now;
			TimeSpan i;
			TimeSpan m = b;
			if (m.Ticks < 0L) {
				i = new TimeSpan();
				i = new TimeSpan(0L);
				m = i;
			}
			return m.Ticks;
		}
		/// <summary>
		/// Ticks divided by 10,000 give milliseconds, so 20,000,000 ticks become 2,000 ms. The
		/// value is capped at int.MaxValue to fit the result.
		/// </summary>
		public int GetThrottleDelayMs() {
			return (int)Math.Min(GetRemainingTicks() / 10000L, 2147483647L);
		}
		/// <summary>
		/// The average is measured since construction. For example, 3,000,000 bytes over 2 s give
		/// 1,500,000. A zero elapsed time returns 0 instead of dividing. Exceptions go to code
		/// 10650 and are not rethrown, leaving 0.
		/// </summary>
		public double GetCurrentThroughput() {
			double b = 0.0;
			try {
				TimeSpan e;
				TimeSpan f;
				TimeSpan g;
				DateTime i;
				DateTime m = DateTime.Now;
				i = m;
				TimeSpan n = i - startTime;
				g = n;
				f = g;
				e = new TimeSpan();
				e = new TimeSpan(0L);
				if (f > e) {
					b = bytesTransferred / f.TotalSeconds;
				}
			} catch (Exception ex) {
				new MyAppException(10650, "ThroughputTimer", ex);
			}
			return b;
		}
		protected void Initialize() {
			unitName = string.Empty;
			targetRate = 0.0;
			configuredTarget = 0.0;
			DateTime b = DateTime.Now;
			startTime = b;
			bytesTransferred = 0L;
			peakRate = 0.0;
			// Before any RecordBytes call, lastChunk is 0, so the owed time is zero, and MinValue
			// minus now is clamped to 0 ticks.
			lastUpdate = DateTime.MinValue;
			lastChunk = 0L;
			setting = null;
			limiter = new CountdownTimer((double)CountdownTimer.SecondsToMsec(10));
		}
		public bool BelowTargetThroughput { [return: MarshalAs(UnmanagedType.U1)]
			get{ Byte b;
				if (GetCurrentThroughput() < targetRate) {
					b = 1;
				} else {
					b = 0;
				}
				return b != 0;}}
		public double TargetThroughputUps { get{ return targetRate;}
		}
		/// <summary>
		/// True while the time owed for the last chunk has not yet passed.
		/// </summary>
		public bool IsThrottled { [return: MarshalAs(UnmanagedType.U1)]
			get{ Byte b;
				if (GetRemainingTicks() > 0L) {
					b = 1;
				} else {
					b = 0;
				}
				return b != 0;}}
		public void Dispose() {
			GC.SuppressFinalize(this);
		}
	}
}
[Serializable]
public partial class QDateTime {
	public enum QDateTimeT {
		QDTT_Unspecified = 0,
		Utc = 1,
		QDTT_Local = 2
	}
	public static string m_pSQLDateFmtStr;
	public static DateTime m_MinFileTimestamp;
	protected static string defaultDateFormat;
	protected static string dateOnlyFormat;
	protected QDateTime.QDateTimeT kind;
	protected DateTime dateTime;
	/// <summary>
	/// On a FormatException it builds a MyAppException with code 3021 and returns an empty string.
	/// </summary>
	public string Value { get{ string b = string.Empty;
		try {
			b = dateTime.ToString(defaultDateFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo);
		} catch (FormatException ex) {
			new MyAppException(3021, string.Format("QDateTime::get_Value() Xml format error. {0}", ex.Message));
		}
		return b;}
		// Empty text leaves MinValue. The default format has no trailing 'Z', so no UTC conversion
		// happens.
		set{ DateTime b = ParseDateTime(value, defaultDateFormat);
			dateTime = b;}}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public static string DfltDateFormatStr { get{ return defaultDateFormat;}
	}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public static string DateOnlyFormatStr { get{ return dateOnlyFormat;}
	}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string SQLString { get{ return ToSQLString(dateTime);}
	}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public DateTime DT { get{ return dateTime;}
		set{ dateTime = value;}}
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public bool IsDefined { [return: MarshalAs(UnmanagedType.U1)]
		get{ return dateTime != DateTime.MinValue;}}
	public static string ToCurrentInfoString(DateTime dt) {
		return dt.ToString();
	}
	public string ToDfltString() {
		return dateTime.ToString(DfltDateFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
	}
	public static string ToDfltString(DateTime dt) {
		return dt.ToString(DfltDateFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
	}
	public static string ToSQLString(DateTime dt) {
		return dt.ToString(m_pSQLDateFmtStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool Elapsed(DateTime NextTime, DateTime LastTime) {
		bool b;
		if (LastTime == DateTime.MinValue) {
			b = true;
		} else if (NextTime >= LastTime && DateTime.Now > NextTime) {
			b = true;
		} else {
			b = false;
		}
		return b;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsValidTime(DateTime dt) {
		int b;
		if (!(dt == DateTime.MinValue)) {
			b = 1;
		} else {
			b = 0;
		}
		return b != 0;
	}
	/// <summary>
	/// Picks the daylight or standard name depending on whether daylight saving applies now,
	/// optionally abbreviates it, and logs the result at verbose level.
	/// </summary>
	public static string GetTimeZoneName([MarshalAs(UnmanagedType.U1)] bool AbbrevName) {
		string b;
		TimeZone c = TimeZone.CurrentTimeZone;
		DateTime e = DateTime.Now;
		if (c.IsDaylightSavingTime(e)) {
			b = c.DaylightName;
		} else {
			b = c.StandardName;
		}
		if (AbbrevName) {
			b = GetAbbrevTimeZoneName(b);
		}
		TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, string.Format("QDateTime::GetTimeZoneName(): {0}", b));
		return b;
	}
	/// <summary>
	/// Takes the first letter of each space-separated word, so "Pacific Standard Time" becomes
	/// "PST". Empty pieces from repeated spaces are skipped.
	/// </summary>
	public static string GetAbbrevTimeZoneName(string pTimeZoneName) {
		int b;
		string[] c;
		char[] e = new char[Module.SeparatorCount];
		e.Initialize();
		e[0] = ' ';
		c = pTimeZoneName.Split(e);
		System.Text.StringBuilder f = new System.Text.StringBuilder(8);
		b = 0;
		if (0 < c.Length) {
			do {
				if (c[b].Length > 0) {
					f.Append(c[b][0]);
				}
				b = b + 1;
			} while (b < c.Length);
		}
		return f.ToString();
	}
	/// <summary>
	/// An empty or failing input, as judged by SizeFormatter.IsNotEmpty, leaves the result at MinValue,
	/// which IsDefined treats as unset. A format ending in 'Z' marks the text as UTC, and the
	/// parsed value is then passed through ToUniversalTime. Parse failures are rethrown as error
	/// 11802 or 11803.
	/// </summary>
	protected static DateTime ParseDateTime(string b, string c) {
		bool e;
		DateTime i;
		DateTime m;
		DateTime n;
		DateTime o = DateTime.MinValue;
		try {
			if (SizeFormatter.IsNotEmpty(b)) {
				e = false;
				// An empty format string makes this index fail, and the general handler reports it
				// as error 11803.
				if (c[c.Length - 1] == 'Z') {
					e = true;
				}
				n = DateTime.ParseExact(b, c, System.Globalization.DateTimeFormatInfo.InvariantInfo);
				m = n;
				o = m;
				if (e) {
					i = o.ToUniversalTime();
					DateTime p = i;
					o = p;
				}
			}
		} catch (FormatException ex) {
			throw new MyAppException(11802, string.Format("QDateTime::Exception_DateTime_ParseDateStr(): error converting date {0}, expected format {1}.", b, c), ex);
		} catch (Exception ex) {
			throw new MyAppException(11803, string.Format("QDateTime::Exception_DateTime_ParseDateStr(): error converting date {0}, expected format {1}.", b, c), ex);
		}
		return o;
	}
	public QDateTime(string pDateTimeStr, string pFmtStr) {
		Initialize();
		DateTime b = ParseDateTime(pDateTimeStr, pFmtStr);
		dateTime = b;
	}
	/// <summary>
	/// Goes through the Value setter, so the default format applies.
	/// </summary>
	public QDateTime(string pDateTimeStr) {
		Initialize();
		Value = pDateTimeStr;
	}
	public QDateTime(DateTime Dt) {
		Initialize();
		dateTime = Dt;
	}
	public QDateTime() {
		Initialize();
	}
	public override string ToString() {
		return this.ToDfltString();
	}
	public string ToString(string pFmtStr) {
		return dateTime.ToString(pFmtStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsValidFileTimestamp() {
		int b;
		if (!(dateTime < m_MinFileTimestamp)) {
			b = 1;
		} else {
			b = 0;
		}
		return b != 0;
	}
	/// <summary>
	/// Times are kept in UTC; a time of unspecified kind counts as UTC.
	/// </summary>
	public static DateTime ToLocalTime(DateTime dt) {
		if (dt.Kind == DateTimeKind.Local)
			return dt;
		return DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime();
	}
	public DateTime ToLocalTime() {
		return ToLocalTime(dateTime);
	}
	public string ToLocalTimeStr() {
		DateTime b = this.ToLocalTime();
		return ToDfltString(b);
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public bool ElapsedLtz() {
		DateTime b = DateTime.Now;
		return dateTime < b;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public bool ElapsedUtc() {
		DateTime b = DateTime.UtcNow;
		return dateTime < b;
	}
	protected void Initialize() {
		kind = QDateTime.QDateTimeT.QDTT_Unspecified;
		dateTime = DateTime.MinValue;
	}
	static QDateTime() {
		m_pSQLDateFmtStr = "yyyy-MM-dd HH:mm:ss";
		DateTime b;
		b = new DateTime();
		b = new DateTime(1980, 1, 1);
		m_MinFileTimestamp = b;
		defaultDateFormat = "yyyy-MM-dd HH:mm:ss";
		dateOnlyFormat = "MM/dd/yy";
	}
}
[Serializable]
public class FileStsItem {
	protected long totalSize;
	protected long totalCount;
	public FileStsItem(long Size, long Count) {
		totalSize = Size;
		totalCount = Count;
	}
	public FileStsItem() {
		totalSize = -1L;
		totalCount = 0L;
	}
	public string Dump() {
		return string.Format("FileStsItem Count:{0}, Size:{1}", totalCount.ToString("N0"), totalSize.ToString("N0"));
	}
	/// <summary>
	/// Both fields are summed as stored, so a default item's -1 enters the total. Adding (100, 2)
	/// to a default item gives size 99 and count 2.
	/// </summary>
	public void Add(FileStsItem pOther) {
		totalSize = pOther.Size + totalSize;
		totalCount = pOther.Count + totalCount;
	}
	public long Size { get{ return totalSize;}
		set{ totalSize = value;}}
	public long Count { get{ return totalCount;}
		set{ totalCount = value;}}
}
