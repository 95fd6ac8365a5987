/*
 * Paces work by units: Set turns a unit count into a countdown period from MaxDataRate, then
 * Restart and Done bracket each period. Done accumulates units and elapsed time, which AvgDataRate
 * and Dump report. Subclasses must set MaxDataRate, since it starts at zero.
 */
using System;
using System.Diagnostics;


public class ThrottleTimer : App.Messaging.CountdownTimer
{
	protected double MaxDataRate = 0;
	protected int CurrentUnits = 0;
	protected DateTime FirstStart;
	protected DateTime LastRestart; // Last Start
	protected DateTime LastEnd; // Last End
	protected TimeSpan TranspiredTime;
	protected double TotalUnits = 0;
	protected string DataUnit = " Units";

	public string  Dump()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		double seconds = this.TranspiredTime.TotalSeconds;
		sb.Append(String.Format("TotalUnits:{0}, TotalTranspiredtime:{1} Sec", 
			App.Messaging.SizeFormatter.FormatNumber(this.TotalUnits), seconds.ToString()));

		sb.Append(String.Format(", FirstStart:{0}, LastEnd:{1}", 
			QDateTime.ToDfltString(this.FirstStart), QDateTime.ToDfltString(this.LastEnd)));

		sb.Append(String.Format(", MaxDataRate:{0}{1}/Sec, AvgDataRate:{2}",
			App.Messaging.SizeFormatter.FormatNumber(this.MaxDataRate), this.DataUnit,this.GetAvgRateText()));

		return sb.ToString();
	}

	public void  Set(int nUnits)
	{
		// With MaxDataRate at zero, the division below gives infinity, and the cap then sets the
		// period to Int32.MaxValue.
		Debug.Assert(this.MaxDataRate > 0, "ThrottleTimer::Set()");
		Debug.Assert(nUnits >= 0, "ThrottleTimer::Set()");

		if(nUnits < 0) 
		{
			nUnits = 0;
		}

		this.CurrentUnits = nUnits;

		// Converts units to milliseconds at MaxDataRate units per second. For example, 5000 units
		// at 1000 per second gives 5000 ms.
		double dWaitTime = System.Convert.ToDouble(nUnits) / this.MaxDataRate * 1000.0;

		if(dWaitTime > Int32.MaxValue)
		{
			Debug.Assert (false, "ThrottleTimer::Set(): overflow.");
			dWaitTime = Int32.MaxValue;
		}

		base.SetPeriod((int)dWaitTime, false);
	}

	public override void  Restart()
	{
		System.DateTime dtNow = System.DateTime.Now;

		// Set only on the first Restart after construction or Clear.
		if(this.FirstStart == DateTime.MinValue) 
		{
			FirstStart = dtNow;
		}
		LastRestart = dtNow;
		base.Restart();
	}

	public override void  Clear()
	{
		base.Clear();
		FirstStart = DateTime.MinValue;
		LastEnd = DateTime.MinValue;
		// A MinValue LastRestart makes Done skip time accumulation until the next Restart.
		LastRestart = LastEnd;
		TranspiredTime = new TimeSpan(0);
		this.TotalUnits = 0;
	}

	// remaining wait in ticks
	protected long GetThrottleTicks()
	{
		// Milliseconds times 10000 gives 100-nanosecond ticks, the unit used by TimeSpan.
		double dInterval = this.RemainingMsec() * 10000.0;
		if(dInterval > long.MaxValue) { dInterval = (double)long.MaxValue; }

		return (long)dInterval;
	}

	// get transfer rate
	protected string GetAvgRateText()
	{
		return String.Format("{0}{1}/sec", App.Messaging.SizeFormatter.FormatNumber(AvgDataRate), this.DataUnit);
	}

	public override bool Done
	{
		get
		{
			bool fDone = base.Done;

			if(fDone) 
			{
				// Every read that finds the base timer done adds CurrentUnits again, and the time
				// since LastRestart, so each such read counts.
				this.TotalUnits = (double)this.CurrentUnits + this.TotalUnits;

				if(LastRestart > DateTime.MinValue) 
				{
					LastEnd = System.DateTime.Now;
					System.TimeSpan dT = LastEnd - LastRestart;
					TranspiredTime = TranspiredTime + dT;
				}
			}
			return fDone;
		}
	}

	public bool IsThrottled
	{
		get
		{
			return this.GetThrottleTicks() > 0;
		}
	}

	public double AvgDataRate
	{
		get 
		{
			double d = 0;
			if(this.TranspiredTime.Ticks > 0) 
			{
				// Gives units per second, or 0 before any period has completed with elapsed time.
				d = this.TotalUnits / this.TranspiredTime.TotalSeconds;
			}

			return d;
		}
	}

	public void __dtor()
	{
		GC.SuppressFinalize(this);
	}

}
