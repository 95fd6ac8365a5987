/*
 * Drives a job record through start, file progress, errors and end, and checks the status events
 * it raises and the history file it writes. Events are gathered in a list through
 * OnJobStatusEvent, so each assertion reads them in the order they were raised. The history file
 * is deleted before the run and read back at the end. A second test shows that warnings alone give
 * a Warning state and that a record with no job action raises no start event.
 */
using System.Collections.Generic;
using System.IO;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class CJobInfoTests
    {
        static string HistoryFile(string title)
        {
            // The history file sits in the application data folder, named after the job title with
            // the history extension, so each test can delete it by title.
            return CPath.MakeFullPath(AppEnvironment.AppDataFolder, title, CJobInfo.m_pHistoryFileNameExtension);
        }

        [Fact]
        public void JobInfo_RaisesStatusEvents_CountsErrors_AndWritesTheHistory()
        {
            FileIoManager.DeleteFile2(HistoryFile("JobInfoTest"));
            List<JobStatus> events = new List<JobStatus>();
            CJobInfo job = new CJobInfo("JobInfoTest", "guid-1");
            job.OnJobStatusEvent += (sender, args) => events.Add(args.m_pJobStatus);
            job.JobAction = JobActions.Backup;
            job.NotifyJobStart();
            Assert.Equal(JobEventType.JobStart, events[0].m_JobEvent);
            Assert.Equal(JobRunStates.Running, events[0].m_JobRunState);

            job.SetItemCounts(4, 4000L, 1, 0);
            job.LogFileEvent(JobEventType.FileUpdated, @"C:\data\a.txt", 1000L);
            Assert.Equal(JobEventType.FileStatus, events[1].m_JobEvent);
            Assert.Equal(@"C:\data\a.txt", events[1].m_pCurrentFileName);
            Assert.Equal(4, events[1].m_JobFileCount);

            MyAppException error = new MyAppException(7101, "unreadable");
            job.AddException(error);
            // The same error object is added twice and a warning once, and the three calls
            // together must leave NumErrors at 1.
            job.AddException(error);
            job.AddException(new MyAppException(MyAppException.SetWarning(7102), "skipped"));
            Assert.Equal(JobEventType.FileError, events[2].m_JobEvent);
            Assert.Equal(7101, events[2].m_ErrorCode);
            Assert.Equal(1, job.NumErrors);
            Assert.True(job.HasErrors);
            Assert.Equal(JobErrorStates.Error, job.JobErrorState);

            Assert.False(job.IsJobFinished);
            job.LogOpEvent(JobEventType.BackupOpFinish, "JobInfoTest", "dest");
            job.LogOpEvent(JobEventType.JobEnd, "JobInfoTest", "dest");
            Assert.True(job.IsJobFinished);
            List<JobStatus> ends = events.FindAll(s => s.m_JobEvent == JobEventType.JobEnd);
            Assert.Single(ends);
            Assert.Equal(7101, ends[0].m_ErrorCode);
            // Once the job has ended, ProgressHandler returns 1 for the record's own progress
            // info.
            Assert.Equal(1, job.ProgressHandler(job.ProgressInfo));

            string[] history = File.ReadAllLines(HistoryFile("JobInfoTest"));
            FileIoManager.DeleteFile2(HistoryFile("JobInfoTest"));
            // Four lines are expected. The file update, the error and the operation finish are
            // checked by index; the line at index 2 is not checked.
            Assert.Equal(4, history.Length);
            Assert.Contains(",FileUpdated,Backup,JobInfoTest,C:\\data\\a.txt,", history[0]);
            Assert.Contains(",Error,Backup,JobInfoTest,C:\\data\\a.txt,7101 unreadable", history[1]);
            Assert.Contains(",BackupOpFinish,Backup,JobInfoTest,dest,", history[3]);
        }

        [Fact]
        public void JobInfo_WithWarningsOnly_IsAWarning_AndTheIdleRecordRaisesNothing()
        {
            CJobInfo idle = new CJobInfo("JobInfoIdle", "guid-2");
            int raised = 0;
            idle.OnJobStatusEvent += (sender, args) => raised++;
            // JobAction is left unset here, unlike the first test, and NotifyJobStart then raises
            // no event.
            idle.NotifyJobStart();
            Assert.Equal(0, raised);
            Assert.Equal(JobErrorStates.Ok, idle.JobErrorState);

            idle.AddException(new MyAppException(MyAppException.SetWarning(7103), "skipped"));
            Assert.Equal(JobErrorStates.Warning, idle.JobErrorState);
            Assert.False(idle.HasErrors);
            FileIoManager.DeleteFile2(HistoryFile("JobInfoIdle"));
        }
    }
}
