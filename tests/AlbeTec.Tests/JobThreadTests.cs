/*
 * Checks the job-thread base classes with a job that counts its runs and, when asked, loops until
 * it is canceled. The cases are a queued run, a cancel followed by another run on the same thread,
 * and a task thread that repeats until stopped.
 */
using System;
using System.Threading;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class JobThreadTests
    {
        class CountingJob : JobThread
        {
            public int Runs;
            public bool WaitForCancel;
            protected override void JobHandler()
            {
                // Incremented atomically because the test thread reads Runs while the job thread
                // runs.
                Interlocked.Increment(ref Runs);
                try
                {
                    while (WaitForCancel)
                    {
                        // Throws MyAppException once the job is canceled. The catch stores it in
                        // Error, and that ends the handler.
                        CheckRunning(true);
                        Thread.Sleep(5);
                    }
                }
                catch (MyAppException e)
                {
                    Error = e;
                }
            }
        }

        [Fact]
        public void QueuedJob_RunsOnce_AndTheThreadStopsWhenAsked()
        {
            CountingJob job = new CountingJob();
            // The next assertion reads Runs at once, so RunJob with true is expected to return
            // only after the run.
            job.RunJob(9001, true);
            Assert.Equal(1, job.Runs);
            Assert.True(job.Ready);

            job.StopThread(true);
            Assert.True(job.Halted);
            Assert.Equal(1, job.Runs);
        }

        [Fact]
        public void CanceledJob_EndsWithTheHaltCode_AndTheThreadTakesTheNextJob()
        {
            CountingJob job = new CountingJob();
            job.WaitForCancel = true;
            job.StartJob2();
            while (job.Runs == 0)
                Thread.Sleep(5);

            // CancelJob2 reports the cancellation by throwing an ArchiveException with code 500.
            ArchiveException canceled = Assert.Throws<ArchiveException>(() => job.CancelJob2(true));
            Assert.Equal(500, canceled.ErrorCode);

            job.WaitForCancel = false;
            job.RunJob(9001, true);
            Assert.Equal(2, job.Runs);
            job.StopThread(true);
        }

        [Fact]
        public void TaskThread_RepeatsItsTaskUntilStopped()
        {
            int calls = 0;
            TaskThread task = new TaskThread("Refresh", () => { Interlocked.Increment(ref calls); Thread.Sleep(5); return 0; });
            // Waits up to 400 × 5 ms, about 2 seconds, for three calls.
            for (int i = 0; i < 400 && calls < 3; i++)
                Thread.Sleep(5);
            Assert.True(calls >= 3);

            task.StopThread(true);
            Assert.True(task.Halted);
            // The count is taken after the stop and checked again 50 ms later; it must not grow.
            int after = calls;
            Thread.Sleep(50);
            Assert.Equal(after, calls);
        }
    }
}
