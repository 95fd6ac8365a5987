using System;

namespace App.Messaging {
	internal partial class ThroughputTimer {
		/// <summary>
		/// Starts a new averaging period, as at the start of each file: the byte count and the
		/// clock restart, while the target is kept.
		/// </summary>
		public void StartPeriod() {
			startTime = DateTime.Now;
			bytesTransferred = 0L;
			lastUpdate = DateTime.MinValue;
			lastChunk = 0L;
		}
		/// <summary>
		/// Starts over as if new, as at the start of a session: the target goes back to the
		/// configured one until the schedule is read again.
		/// </summary>
		public void Reset() {
			StartPeriod();
			targetRate = configuredTarget;
		}
		/// <summary>
		/// Runs after each recorded chunk: with a bandwidth setting, scales the target by the duty
		/// rate of its schedule for the time of day, read again every 10 seconds.
		/// </summary>
		protected void UpdateTargetRate() {
			if (setting != null && limiter.Done) {
				limiter.Restart();
				try {
					targetRate = configuredTarget * setting.GetCurDutyRate();
				} catch (Exception ex) {
					new MyAppException(10651, "ThroughputTimer", ex);
				}
			}
		}
	}
}
