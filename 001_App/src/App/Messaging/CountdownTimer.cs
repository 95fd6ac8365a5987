using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Security.Policy;


namespace App.Messaging
{
	public partial class CountdownTimer
	{
		
		protected System.Object syncRoot;
		protected int initFlag;

		protected System.DateTime startTime;
		protected System.DateTime endTime;
		protected long countdowns;
		protected int countdownMsec;
		
		#region Properties
		/// <summary>
		/// Returns true if the countdown timer has expired.
		/// Threaded lock/unlock protection is provided.
		/// A value of zero for timer period always returns true
		/// </summary>
		public virtual bool Done
		{
			get {
				Monitor.Enter(syncRoot);
				bool ret_val;
				int comp_returned = System.DateTime.Compare(System.DateTime.Now, endTime);
				if (comp_returned < 0)
					ret_val = false;
				else ret_val = true;
				Monitor.Exit(syncRoot);
				return ret_val;
			}
			
		}
		
		/// <summary>
		/// Get value of the period.
		/// </summary>
		public int TimerValueMsec {
			get { return countdownMsec;}
		}

		/// <summary>
		/// Get value of the period.
		/// </summary>
		public System.TimeSpan TimerValue {
			get
			{
				System.TimeSpan ts;
				ts = new System.TimeSpan();
				// int times long yields long, so there is no int overflow; 1500 ms gives
				// 15,000,000 ticks.
				ts = new System.TimeSpan(countdownMsec * TimeSpan.TicksPerMillisecond);
				return ts;					
			}
		}
		
		/// <summary>
		/// Get the amount of time transpired.
		/// </summary>
		public int TimeTranspiredMsec  {
			get { return ElapsedMsec();}
		}

		public System.DateTime DoneTime
		{
			get { return endTime; }
		}
		
		public long TotalCountdowns
		{
			get { return countdowns; }
		}
		#endregion		
		#region Methods
		
		public static int HoursToMsec(int hours)
		{
			// The int result holds up to 596 hours; larger values overflow.
			return(hours) * 1000 * 60 * 60;
		}
		
		public static int MinutesToMsec(int minutes)		{			return(minutes) * 1000 *60;		}

		public static int SecondsToMsec(int seconds)		{			return(seconds) * 1000;		}
		public static int SecondsPerHour()		{			return(3600);		}
		
		public static int SecondsPerDay () 		{			return(SecondsPerHour()*24);		}
		
		/// <summary>
		/// Clas constructor, with a duration set in milliseconds, which
		/// then defines the 'done' time.
		/// </summary>
		/// <param name="MsecToCountdown"></param>
		public CountdownTimer(UInt32 MsecToCountdown, bool StartIt) : base()
		{
			Initialize();

			this.SetPeriod((int)MsecToCountdown,StartIt);
		}

		public CountdownTimer(double MsecToCountdown)
		{
			Initialize();

			// The fraction is truncated, so 2.9 becomes 2 ms; this form always starts the timer.
			this.SetPeriod((int)MsecToCountdown,true);
		}
		public CountdownTimer() : base()
		{
			Initialize();
			
			this.endTime = startTime = System.DateTime.Now;
			this.SetPeriod(0,false);
		}
		
		public string Describe()
		{
			StringBuilder si=new StringBuilder();
			TimeSpan ts = new TimeSpan(countdownMsec * TimeSpan.TicksPerMillisecond);
			string out_text=String.Format("Period:{0}",DurationFormatter.FormatDuration(ts,2));
			out_text += String.Format(" Start:{0}", QDateTime.ToDfltString(startTime));
			out_text += String.Format(" End:{0}", QDateTime.ToDfltString(endTime));
			out_text += String.Format(" Done:{0}", Done.ToString());
			out_text += String.Format(" Countdowns:{0}", countdowns.ToString());
			si.Append(out_text);
			return si.ToString();
		}

		
		// Methods
		
		/// <summary>
		/// Set value of Msec timeout, and optionally start the timer.
		/// </summary>
		/// <param name="MsecToCountdown"></param>
		/// <param name="StartIt"></param>
		public void SetPeriod(int MsecToCountdown, bool StartIt)
		{
			Monitor.Enter(syncRoot);

			countdownMsec = MsecToCountdown;
			// When not started, the timer is set as already expired: endTime is now and startTime
			// one period back, so Done is true and a 5000 ms period reports about 5000 ms elapsed.
			if (StartIt)
			{
				startTime = System.DateTime.Now;
				endTime = startTime.AddMilliseconds((double)countdownMsec);
			}
			else
			{
				endTime = System.DateTime.Now;
				startTime = endTime.AddMilliseconds((double)(- countdownMsec));
			}

			Monitor.Exit(syncRoot);
		}
		
		public void SetDoneTime(System.DateTime ExpiryTime, bool StartIt)
		{
			System.DateTime start_time,done_time;
			Monitor.Enter(syncRoot);

			start_time = System.DateTime.Now;
			if (StartIt)
			{
				// ToLocalTime leaves a Local ExpiryTime unchanged but treats Utc and Unspecified
				// values as UTC and shifts them.
				startTime = start_time;
				// Convert passed parameter to local time
				done_time = ExpiryTime.ToLocalTime();
				endTime = done_time;
			}
			else
			{
				startTime = System.DateTime.MinValue;
				endTime = start_time;
			}

			System.TimeSpan diff_time = endTime.Subtract(start_time);
			// The period is capped at int.MaxValue ms, about 24.8 days, and a past expiry gives
			// zero; endTime itself keeps the full target.
			countdownMsec = (int)Math.Min(diff_time.TotalMilliseconds, int.MaxValue);
			
			countdownMsec = (countdownMsec < 0) ? 0 :  countdownMsec;
			Monitor.Exit(syncRoot);
		}

		public void RestartNow()
		{
			Restart();
		}

		/// <summary>
		/// Starts the same period again from now, and counts the countdown.
		/// </summary>
		public virtual void Restart()
		{
			Restart(countdownMsec);
		}

		public virtual void Restart(int MsecToCountdown)
		{
			Monitor.Enter(syncRoot);
			// Counts restarts only; construction and SetPeriod leave it unchanged.
			countdowns++;
			Monitor.Exit(syncRoot);
			SetPeriod(MsecToCountdown, true);
		}

		public void SetDoneToNow()
		{
			Monitor.Enter(syncRoot);
			
			endTime = System.DateTime.Now;
			Monitor.Exit(syncRoot);
		}

		public virtual void Clear()
		{
			// Only the restart count is reset; start and end times stay as they are.
			countdowns = 0;
		}

		/// <summary>
		/// RemainingMsec counts down in a best case fashion.
		/// Can only be called inside of a lock.
		/// </summary>
		/// <returns></returns>	 
		public int RemainingMsec()
		{
			System.DateTime start_time = System.DateTime.Now;
			System.TimeSpan remaining = endTime - start_time;
			int msec_returned = (int)((float)remaining.Ticks/(float)System.TimeSpan.TicksPerMillisecond);
			// Clamped at zero because Thread.Sleep treats -1 as an infinite wait and throws on
			// other negative values, and WaitUntilDone passes this straight in.
			if (msec_returned < 0) msec_returned = 0;
			return msec_returned;
		}

		/// <summary>
		/// Returns the elapsed time, relative to the start time.
		/// </summary>
		/// <returns></returns>		
		public int ElapsedMsec()
		{
			System.DateTime current_time = System.DateTime.Now;
			System.TimeSpan raw_diff = current_time - startTime;
			int msec_returned = (int)((float)raw_diff.Ticks/(float)System.TimeSpan.TicksPerMillisecond);
			return msec_returned;
		}

		public TimeSpan ElapsedTime()
		{
			System.DateTime current_time = System.DateTime.Now;
			TimeSpan elapsed_time = current_time - startTime;
			return elapsed_time;			
		}
				
		public void WaitUntilDone()
		{
			// The remainder is truncated to whole milliseconds, so this sleep can end just before
			// endTime; the 1 ms poll below covers that gap.
			Thread.Sleep(RemainingMsec());
			if (Done == false)
			{
				do
				{
					Thread.Sleep(1);
				} while (Done == false);
			}
		}
		

		#endregion
		
		#region Helpers
		
		protected void Initialize()
		{
			initFlag = 1;
			// Every constructor must run this before SetPeriod, which locks on syncRoot.
			syncRoot=new System.Object();
			countdowns = 0;
			countdownMsec =  0;
		}
				
		protected bool CheckDone()
		{
			return (Done);
		}
		
		public void Dispose()
		{
			// Nothing is released here; it only suppresses finalization.
			GC.SuppressFinalize(this);
		}

		#endregion		
	}
}
