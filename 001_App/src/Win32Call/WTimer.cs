using System;

namespace Win32Call
{
	/// <summary>
	/// Wraps a Win32 waitable timer that is created to resume the system when it fires. m_Signaled
	/// becomes true once the completion routine has run.
	/// </summary>
	internal class WTimer
	{
		protected CallBack m_pTimerCallBack;
		protected unsafe void* m_TimerHandle; 
		protected DateTime m_TriggerTime; // proposed trigger time
		protected bool m_Signaled;

		public unsafe WTimer( DateTime date )
		{
			m_pTimerCallBack = TimerCallback;
			m_TimerHandle = Module.CreateWaitableTimer( null, true, "SystemWakeupTimer");
			if (m_TimerHandle == null)
			{
				throw new MyAppException(ERR_CODE.ERR_INVALIDPARAMS, "Unable to create system wakeup timer.");
			}
			SetTimer( date );
			m_Signaled = false;
		}

		public unsafe void SetTimer(DateTime TriggerTime)
		{
			try
			{
				MyUnion dueTime = new MyUnion();
				// take time from external, add 1 second
				// to compensate for inaccuracy in setting the timer that
				// cause the timer to fire when the time is slightly
				// before the due time.
				DateTime triggerTime = TriggerTime.AddSeconds(1.0);
				m_TriggerTime = triggerTime;

				// A positive FILETIME is an absolute due time. The last argument asks the system
				// to wake from suspend. Any failure, including the thrown MyAppException, is
				// swallowed by the catch below.
				dueTime.QuadPart = m_TriggerTime.ToFileTime();

				m_Signaled = false;
				bool bRes = Module.SetWaitableTimer(m_TimerHandle,
					dueTime, 0, m_pTimerCallBack, null, true );
				if (!bRes)
				{
					throw new MyAppException(ERR_CODE.ERR_WAKEUPTIMERSET, "Unable to set system wakeup timer.");
				}
			}
			catch (System.Exception)
			{
			}
		}

		protected unsafe void Stop()
		{
			if (m_TimerHandle != null)
				Module.CancelWaitableTimer(m_TimerHandle);
		}

		/// <summary>
		/// This runs as an APC, which only executes while the thread that set the timer is in an
		/// alertable wait.
		/// </summary>
		protected unsafe void TimerCallback(void* handle, uint lowValue, uint highValue)
		{
			m_Signaled = true;
		}

		public void __dtor()
		{
			GC.SuppressFinalize(this);
		}
	}
}
