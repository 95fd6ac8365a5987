/*
 * A countdown timer whose period grows on every restart after the first. The period is multiplied
 * by a scale factor and capped at a maximum, and Dump prints these settings followed by the base
 * timer's Describe text.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Security.Policy;

public class DecayTimer : App.Messaging.CountdownTimer
{
	protected int basePeriodMsec; // number of msec to wait after NEXT call
	protected int maxPeriodMsec;
	protected double periodScaleFactor;
	public string Dump()
	{
		StringBuilder si=new StringBuilder();
		si.Append("DecayTimer");
		TimeSpan timer_interval;
		timer_interval = new TimeSpan(basePeriodMsec * TimeSpan.TicksPerMillisecond);
		si.AppendFormat(" BasePeriod:{0}",App.Messaging.DurationFormatter.FormatDuration(timer_interval,2));
		timer_interval = new TimeSpan(maxPeriodMsec * TimeSpan.TicksPerMillisecond);
		si.AppendFormat(" MaxPeriod:{0}",App.Messaging.DurationFormatter.FormatDuration(timer_interval,2));
		si.AppendFormat(" PeriodScaleFactor:{0}", periodScaleFactor.ToString());
		si.AppendFormat(" {0}",Describe());
		return si.ToString();
	}

	public override void Restart()
	{
		int next_period = basePeriodMsec;
		// With base 1000, factor 2 and max 5000, successive restarts run 1000, 2000, 4000, 5000
		// and 5000 msec. The grown value is stored back into basePeriodMsec, so a Clear, which
		// zeroes countdowns, skips scaling once but does not restore the first period.
		if (countdowns > 0)
		{
			next_period = (int)(periodScaleFactor * next_period);
			next_period = Math.Min(next_period, maxPeriodMsec);
			basePeriodMsec = next_period;
		}
		base.Restart(next_period);
	}	

	public void __dtor()
	{
		GC.SuppressFinalize(this);
	}

}
