/*
 * Wraps System.Threading.Timer in one of two modes: a periodic timer from the first constructor,
 * or a one-shot timer at an absolute time from the second. StartAfter records Period and
 * NextTrigger under SyncRoot and programs the thread-pool timer, reusing it through Change once it
 * exists. OnTimerTick runs on pool threads. It advances or clears NextTrigger before invoking the
 * callback, and calls Stop when the callback returns nonzero. Dispose stops the timer and releases
 * it.
 */
using System;
using System.Text;

namespace App.Messaging
{
	internal class SysTimer
	{
		public delegate int SysTimerCallback(object stateObj);
		protected object SyncRoot;
		protected string TimerName;
		protected bool IsPeriodic;
		protected TimeSpan Period;
		protected DateTime NextTrigger;
		protected System.Threading.Timer Timer;
		protected SysTimerCallback Callback;
		protected object StateObject;
		protected bool InCallback;

		public SysTimer(string pName, TimeSpan TimerPeriod, SysTimerCallback pCallback, object pStateObject)
		{
			Initialize();
			TimerName = pName;
			IsPeriodic = true;
			Callback = pCallback;
			StateObject = pStateObject;
			StartAfter(TimerPeriod);
		}

		/// <summary>
		/// One-shot mode, since Initialize leaves IsPeriodic false and StateObject null. The timer
		/// starts only when TriggerTime is later than DateTime.MinValue.
		/// </summary>
		public SysTimer(string pName, DateTime TriggerTime, SysTimerCallback pCallback)
		{
			Initialize();
			TimerName = pName;
			NextTrigger = TriggerTime;
			Callback = pCallback;

			if (NextTrigger > DateTime.MinValue)
			{
				StartAt(NextTrigger);
			}
		}

		public DateTime TriggerTime
		{
			get
			{
				return NextTrigger;
			}
		}
		/// <summary>
		/// to string
		/// </summary>
		/// <returns>to string</returns>
		public string Describe()
		{
			StringBuilder sb = new StringBuilder(256);
			sb.Append("QSysTimer");
			sb.AppendFormat(" {0}",TimerName);
			string modeStr;
			if(IsPeriodic)
			{
				modeStr = "Periodic";
			}
			else
			{
				modeStr = "Single";
			}
			sb.AppendFormat(" Mode:{0}", modeStr);
			sb.AppendFormat(" TriggerTime:{0}", NextTrigger.ToString(QDateTime.DfltDateFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo));
			return sb.ToString();
		}
		/// <summary>
		/// start
		/// </summary>
		/// <param name="TriggerTime">time to trigger</param>
		public void StartAt(DateTime TriggerTime)
		{
			DateTime now = DateTime.Now;

			TimeSpan diff = TriggerTime - now;
			if (diff < new TimeSpan(0))
			{
				System.Diagnostics.Debug.Assert(false,
					"QSysTimer::StartTimer(): Trigger time already elapsed.");
				diff = new TimeSpan(0);
			}
			StartAfter(diff);
		}
		/// <summary>
		/// start
		/// </summary>
		/// <param name="TimerPeriod">time to 1st 
		/// trigger since period start</param>
		public void StartAfter(TimeSpan TimerPeriod)
		{
			try
			{
				System.Threading.Monitor.Enter(SyncRoot);
				long initialPeriod;
				long period;

				if (TimerPeriod < new TimeSpan(0))
				{
					System.Diagnostics.Debug.Assert(false,
						"QSysTimer::StartTimer(): negative interval.");
					TimerPeriod = new TimeSpan(0);
				}
				Period = TimerPeriod;


				DateTime now = DateTime.Now;
				DateTime triggerTime = now.AddTicks(Period.Ticks);
				NextTrigger = triggerTime;

				// In periodic mode the first tick is immediate, then repeats every Period. In
				// one-shot mode it fires once after Period. For example, 10 s periodic gives due 0
				// and period 10000 ms, while one-shot gives due 10000 and period 0.
				initialPeriod = IsPeriodic
					? 0
					: (long)(Period.TotalMilliseconds);
				period = (IsPeriodic)
					? (long)(Period.TotalMilliseconds) : 0;

				if (Timer == null)
				{
					Timer = new System.Threading.Timer(
						new System.Threading.TimerCallback(OnTimerTick),
						StateObject, initialPeriod, period);
				}
				else
				{
					Timer.Change(initialPeriod, period);
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				System.Threading.Monitor.Exit(SyncRoot);
			}
			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose,
				"QSysTimer::StartTimer(): {0}",Describe());
		}
		/// <summary>
		/// stop
		/// </summary>
		public void Stop()
		{
			// Change(-1, -1) disables the timer but keeps the object, so StartAfter can rearm it.
			// Resetting NextTrigger to MinValue marks the timer as idle.
			if (Timer != null)
			{
				System.Threading.Monitor.Enter(SyncRoot);
				// re-test under lock:
				if (Timer != null)
				{
					Timer.Change(-1, -1);
				}
				NextTrigger = DateTime.MinValue;
				System.Threading.Monitor.Exit(SyncRoot);
			}
		}
		// Helpers:
		// Init
		protected void Initialize()
		{
			SyncRoot = new object();
			TimerName = string.Empty;
			// periodic timer mode flag
			IsPeriodic = false;
			InCallback = false;
			Callback = null;
			StateObject = null;
			Period = new TimeSpan(0);
			// time of 1st or next trigger since interval start
			NextTrigger = DateTime.MinValue;
			Timer = null;
		}
		/// <summary>
		/// system timer callback
		/// </summary>
		/// <param name="timerState">timer state</param>
		protected void OnTimerTick(object timerState)
		{
			// A tick arriving while a previous tick is still running is dropped instead of running
			// the callback concurrently.
			if (!InCallback)
			{
				// periodic passing
				InCallback = true;
				try
				{
					if (NextTrigger == DateTime.MinValue)
					{
						string msg = string.Format(
							"QSysTimer::CallbackHandler(): errant undefined trigger {0}",
							Describe());
						System.Diagnostics.Debug.Assert(false, msg);
						TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info, msg);
					}
					else
					{
						// timer out of range
						DateTime rightNow = DateTime.Now;
						DateTime rightNowPlus5Min = rightNow.AddMinutes(5.0);
						// A tick more than five minutes before NextTrigger counts as errant. A
						// one-shot timer is rearmed for the same NextTrigger, and a periodic one
						// skips this tick without calling the callback.
						if (NextTrigger > rightNowPlus5Min)
						{
							if (!IsPeriodic)
							{
								TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info,
									"QSysTimer::CallbackHandler(): errant trigger, restarting. {0}",
									Describe());
								// restart the timer
								DateTime start = NextTrigger;
								Stop(); // setup new time
								StartAt(start);
							}
						}
						else
						{
							// timer in range
							if (IsPeriodic)
							{
								DateTime now = DateTime.Now;
								// tally aTick after we pass so the next time is computed correctly
								DateTime triggerTime = now.AddTicks(Period.Ticks);
								NextTrigger = triggerTime;
							}
							else
							{
								// single
								NextTrigger = DateTime.MinValue;
							}

							if (Callback != null)
							{
								// A nonzero callback result means the work is done, so the timer
								// is stopped.
								if (Callback(timerState) != 0)
								{
									// done, stop
									Stop();
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// Reset in finally, so a callback that throws, whose exception is swallowed,
					// still lets later ticks run.
					InCallback = false;
				}
			}
		}
		/// <summary>
		/// destroy
		/// </summary>
		protected void DisposeTimer()
		{
			// Timer is nulled after Dispose, so a later StartAfter would create a new timer rather
			// than call Change on the disposed one.
			if (Timer != null)
			{
				Stop();

				Timer.Dispose();
				Timer = null;
			}
		}
		// closers:
		public void Dispose()
		{
			DisposeTimer();
			GC.SuppressFinalize(this);
		}
	}
}
