/*
 * Turns a TimeSpan into a number plus a unit label, using the largest of days, hrs, min, sec or
 * msec that the span reaches, and usec below one millisecond.
 */
using System;
using System.Windows.Forms;
using System.Security.Policy;



namespace App.Messaging {
	internal class DurationFormatter {
		// Returns a time span as a string in human readable format
		public static string FormatDuration(TimeSpan time, int num_sig) {
			double factor = 0;
			string label;
			// The thresholds are tested from largest to smallest. For 90 seconds the day and hour
			// tests fail and the minute test passes, giving factor 1.5 and the label min.
			if (time.Ticks >= TimeSpan.TicksPerDay) {
				label = "days";
				factor = time.TotalDays;
			} else if (time.Ticks >= TimeSpan.TicksPerHour) {
				label = "hrs";
				factor = time.TotalHours;
			} else if (time.Ticks >= TimeSpan.TicksPerMinute) {
				label = "min";
				factor = time.TotalMinutes;
			} else if (time.Ticks >= TimeSpan.TicksPerSecond) {
				label = "sec";
				factor = time.TotalSeconds;
			} else if (time.Ticks >= TimeSpan.TicksPerMillisecond) {
				label = "msec";
				factor = time.TotalMilliseconds;
			} else {
				// Zero and negative spans also end up here.
				label = "usec";
				factor = time.TotalMilliseconds * 1000;
			}

			string format_string;
			int precision = SizeFormatter.SignificantDecimals(factor, num_sig);
			format_string = string.Format("N{0}", precision.ToString());

			factor = Math.Round(factor, precision);

			return string.Format("{0} {1}", factor.ToString(format_string), label);
		}
	}
}
