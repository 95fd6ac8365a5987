/*
 * A countdown timer whose Restart sets the done time from its mode. The 1-minute, 3-minute and
 * 1-hour modes count that long from now; any other mode ends at the next occurrence of a daily
 * time-of-day offset. The period is then recomputed to match.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Security.Policy;

public class QScheduledTimer : App.Messaging.CountdownTimer
{
	public enum ScheduledTimerModeT : int {
		STMT_1Day=3,
		STMT_1Hour=2,
		STMT_3Minutes=1,
		STMT_1Minute=0,
		STMT_Undefined=-1
	}
	protected ScheduledTimerModeT mode;
	protected TimeSpan dailyOffset;
	
	public string Dump()
	{
		StringBuilder si=new StringBuilder();
		si.Append("QScheduledTimer");
		si.AppendFormat(" EndTime:{0}",App.Messaging.DurationFormatter.FormatDuration(dailyOffset,2));
		si.AppendFormat(" {0}",Describe());
		return si.ToString();
	}

	/// <summary>
	/// Unlike the base Restart, this does not increment countdowns.
	/// </summary>
	public override void Restart()
	{
		UpdateDoneTime();
	}
	
	protected void UpdateDoneTime()
	{
		Monitor.Enter(syncRoot);

		System.DateTime cur_time;
		cur_time = System.DateTime.Now;
		startTime = cur_time;

		TimeSpan diff_time;
		DateTime so_today_time, added_time;
		
		switch(mode)
		{
			case ScheduledTimerModeT.STMT_3Minutes:
				endTime = cur_time.AddMinutes(3);
				break;
			case ScheduledTimerModeT.STMT_1Hour:
				endTime = cur_time.AddHours(1);
				break;
			case ScheduledTimerModeT.STMT_1Minute:
				endTime = cur_time.AddMinutes(1);
				break;
			default:
				// Takes midnight today plus the offset, and moves it to tomorrow if now is at or
				// past that moment. At 14:00 with offset 09:30 the end is tomorrow 09:30, and
				// countdownMsec becomes 70,200,000.
				so_today_time = cur_time.AddTicks(-cur_time.TimeOfDay.Ticks);
				added_time = so_today_time.Add(dailyOffset);
				if (System.DateTime.Compare(cur_time,added_time) >= 0)
				{
					added_time = added_time.AddDays(1);
				}
				endTime = added_time;
				break;
		}
		diff_time = endTime.Subtract(startTime);
		countdownMsec = (int)(diff_time.TotalMilliseconds);
		Monitor.Exit(syncRoot);
	}
	
	public void __dtor()
	{
		GC.SuppressFinalize(this);
	}


}
