/*
 * Checks Schedule.CalcNextSlot for each interval, day code, offset, skip count and overdue
 * setting, and checks how BackupScheduler.SetSchedule2 picks the next trigger from a run state.
 * Make builds an OnSchedule schedule at 5:00 PM. Next asks for the first slot after a given time,
 * with DateTime.MinValue as the last start and retry count 0.
 */
using System;
using Xunit;

namespace AlbeTec.Tests
{
    public class ScheduleTests
    {
        // References in March of next year keep every slot ahead of now.
        static readonly int Year = DateTime.Today.Year + 1;

        static DateTime First(DayOfWeek day, int month)
        {
            // Steps forward from the first of the month until the weekday matches, so the result
            // is between the 1st and the 7th.
            DateTime d = new DateTime(Year, month, 1);
            while (d.DayOfWeek != day)
                d = d.AddDays(1);
            return d;
        }

        static Schedule Make(string interval)
        {
            Schedule s = new Schedule();
            s.ActivationMethod = Schedule.ScheduleActivationType.OnSchedule;
            s.Interval = interval;
            s.Time = "5:00 PM";
            return s;
        }

        static DateTime Next(Schedule s, DateTime after)
        {
            return s.CalcNextSlot(DateTime.MinValue, after, 0);
        }

        [Fact]
        public void EachIntervalGivesItsNextSlot()
        {
            // 18:00 on a Friday, already past the 5 PM time of day.
            DateTime friday = First(DayOfWeek.Friday, 3).AddHours(18);

            Schedule hourly = Make("Hour");
            hourly.Time = "5:20 PM";
            // At minute 20 each hour: from 18:00 the next slot is 18:20, and from 18:30 it is
            // 19:20, 80 minutes on.
            Assert.Equal(friday.AddMinutes(20), Next(hourly, friday));
            Assert.Equal(friday.AddMinutes(80), Next(hourly, friday.AddMinutes(30)));

            Assert.Equal(friday.Date.AddDays(1).AddHours(17), Next(Make("Day"), friday));

            Schedule weekly = Make("Week");
            // Nested MakeDayCode calls combine Monday and Thursday into one code.
            weekly.DayCode = Schedule.MakeDayCode(Schedule.MakeDayCode(0, Schedule.ScheduleDays.Monday), Schedule.ScheduleDays.Thursday);
            DateTime monday = friday.Date.AddDays(3).AddHours(17);
            Assert.Equal(monday, Next(weekly, friday));
            // A time equal to a slot is not returned again: from Monday 17:00, the next slot is
            // Thursday.
            Assert.Equal(monday.AddDays(3), Next(weekly, monday));

            Schedule monthly = Make("Month");
            monthly.DayCode = Schedule.MakeDayCode(0, Schedule.ScheduleDays.Day15);
            // From March 20, the 15th of March has passed, so the next slot is April 15.
            Assert.Equal(new DateTime(Year, 4, 15, 17, 0, 0), Next(monthly, new DateTime(Year, 3, 20)));
        }

        [Fact]
        public void DayThirtyOneFallsOnTheMonthEnd()
        {
            Schedule monthly = Make("Month");
            monthly.DayCode = Schedule.MakeDayCode(0, Schedule.ScheduleDays.Day31);
            // April has 30 days, so Day31 falls on April 30. From 18:00 that day, the next slot is
            // May 31.
            Assert.Equal(new DateTime(Year, 4, 30, 17, 0, 0), Next(monthly, new DateTime(Year, 4, 10)));
            Assert.Equal(new DateTime(Year, 5, 31, 17, 0, 0), Next(monthly, new DateTime(Year, 4, 30, 18, 0, 0)));
        }

        [Fact]
        public void DayCodesAndOffsetsPickTheDays()
        {
            // Daily on the Weekday code passes over the weekend.
            DateTime friday = First(DayOfWeek.Friday, 3).AddHours(18);
            Schedule daily = Make("Day");
            daily.DayCode = Schedule.MakeDayCode(0, Schedule.ScheduleDays.Weekday);
            // From Friday 18:00, Saturday and Sunday are passed over, so the next slot is Monday
            // 17:00.
            Assert.Equal(friday.Date.AddDays(3).AddHours(17), Next(daily, friday));

            // The second Tuesday of the month.
            Schedule monthly = Make("Month");
            monthly.IntervalOffset = "Second";
            monthly.DayCode = Schedule.MakeDayCode(0, Schedule.ScheduleDays.Tuesday);
            // The second Tuesday is the first Tuesday plus seven days.
            Assert.Equal(First(DayOfWeek.Tuesday, 3).AddDays(7).AddHours(17), Next(monthly, new DateTime(Year, 3, 1)));
        }

        [Fact]
        public void SkipCountPassesOverSlots()
        {
            DateTime friday = First(DayOfWeek.Friday, 3).AddHours(18);
            Schedule daily = Make("Day");
            daily.SkipInterval = 2;
            // With SkipInterval 2, the Saturday and Sunday slots are passed over, so Friday 18:00
            // leads to Monday 17:00.
            Assert.Equal(friday.Date.AddDays(3).AddHours(17), Next(daily, friday));
        }

        [Fact]
        public void MissedSlotsWaitForTheNextOne_UnlessOverdueRunsAreOn()
        {
            DateTime now = DateTime.Now;
            DateTime today5pm = DateTime.Today.AddHours(17);
            // This test uses the real clock, so it expects today at 5 PM if that is still ahead,
            // otherwise tomorrow at 5 PM.
            DateTime nextSlot = today5pm > now ? today5pm : today5pm.AddDays(1);
            Schedule daily = Make("Day");
            DateTime lastStart = now.AddDays(-10);

            // The last start is ten days back, but without RunIfOverdue no missed slot is run, so
            // the result is the next regular slot.
            Assert.Equal(nextSlot, daily.CalcNextSlot(lastStart, DateTime.MinValue, 0));

            daily.RunIfOverdue = true;
            DateTime first = daily.CalcNextSlot(lastStart, DateTime.MinValue, 0);
            // With RunIfOverdue and retry count 0, the overdue run is due now, within a minute.
            Assert.True(first >= now && first < now.AddMinutes(1));
            DateTime retry = daily.CalcNextSlot(lastStart, DateTime.MinValue, 1);
            // Retry 1 moves the overdue run TriggerDelaySec seconds past now.
            Assert.True(retry >= now.AddSeconds(daily.TriggerDelaySec) && retry < now.AddSeconds(daily.TriggerDelaySec + 60));
            // Past the retry count the schedule goes back to its slots.
            Assert.Equal(nextSlot, daily.CalcNextSlot(lastStart, DateTime.MinValue, 3));
        }
    
        [Fact]
        public void RunStates_SetTheNextTrigger_ASkippedRunAtOnce_ACompletedOneAtItsNextSlot()
        {
            Schedule daily = Make("Day");
            var scheduler = new App.Messaging.BackupScheduler(o => 0);
            scheduler.Schedule = daily;
            try
            {
                DateTime start = DateTime.Now.AddDays(-1), end = start.AddMinutes(5);
                // The expected slot comes from the same start and end that are passed to
                // SetSchedule2.
                DateTime slot = daily.CalcNextSlot(start, end, 0);
                scheduler.SetSchedule2(BackupRunStates.RunComplete, start, end);
                // Complete and NoFilesFound runs both wait for the next slot, allowing a
                // one-second tolerance.
                Assert.InRange((scheduler.ScheduleTime - slot).TotalSeconds, -1, 1);
                scheduler.SetSchedule2(BackupRunStates.NoFilesFound, start, end);
                Assert.InRange((scheduler.ScheduleTime - slot).TotalSeconds, -1, 1);

                DateTime before = DateTime.Now;
                scheduler.SetSchedule2(BackupRunStates.SkippedByUser, start, end);
                // A run skipped by the user sets the trigger to the time of the call.
                Assert.True(scheduler.ScheduleTime >= before && scheduler.ScheduleTime <= DateTime.Now);
            }
            finally
            {
                // Called in finally so the scheduler is stopped even when an assertion fails.
                scheduler.Stop3();
            }
        }
    }
}
