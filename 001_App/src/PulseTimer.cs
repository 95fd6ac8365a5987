/*
 * A square-wave flag: Pulse is true during the first DutyCycle fraction of each period, counted
 * from construction, and false for the rest of it.
 */
using System;
using System.Windows.Forms;
using System.Security.Policy;

public class PulseTimer
{
	protected TimeSpan pulsePeriod;
	protected double dutyCycle;
	protected long dutyTicks;
	protected System.DateTime startTime; 

	public PulseTimer(uint PulsePeriodMsec, double DutyCycle)
	{
		long one_msec_in_ticks = PulsePeriodMsec * System.TimeSpan.TicksPerMillisecond;
		System.DateTime ref_time;
		
		pulsePeriod = new System.TimeSpan(one_msec_in_ticks);
		dutyCycle = DutyCycle;
		dutyTicks = (long)Math.Round((float) one_msec_in_ticks * DutyCycle,0);
		ref_time = System.DateTime.Now;
		startTime = ref_time;
	}
	
	public bool Pulse
	{
		get { 
		
			bool ret_state;
			TimeSpan current_period;
			System.DateTime current_time = System.DateTime.Now;
			current_period = (current_time - startTime);
			// With a 1000 msec period and duty 0.25, Pulse is true for the first 250 msec of every
			// second. A zero period makes this modulo throw DivideByZeroException, and a duty of 1
			// or more keeps Pulse true at all times.
			long interval_remainder = (current_period.Ticks % pulsePeriod.Ticks);
			if (interval_remainder < dutyTicks) 
				ret_state = true;
			else ret_state = false;
			
			return ret_state; 
		}
	}
	
	public void __dtor()
	{
		GC.SuppressFinalize(this);
	}
}
