using System;
using System.Collections;
using System.IO;
using System.Text;
using App.Messaging;

/// <summary>
/// Progress and history record of the job a profile runs: a backup, view, restore or purge.
/// The job code reports its progress, items, operations and errors here. Each report raises
/// OnJobStatusEvent with a JobStatus snapshot, and the operation, file-change and error reports
/// are also appended to the profile's job history file.
/// </summary>
public class CJobInfo
{
	public delegate void JobStatusHandler(object sender, JobStatusEventArgs args);

	public event JobStatusHandler OnJobStatusEvent;

	/// <summary>
	/// The history file is named after the profile title with this extension, in the same
	/// folder as the profile's .tsf file. Each line is one comma-separated record: time, event,
	/// job action, profile title, item, detail.
	/// </summary>
	static public string m_pHistoryFileNameExtension = ".tsh";

	protected static object HistoryLock = new object();

	protected object m_Lock;
	protected string m_pTitle;
	protected JobActions m_JobAction;
	protected JobRunStates m_RunState;
	protected JobRunStates m_AbortReason;
	protected ArrayList m_Exceptions;
	protected int m_NumErrors;
	protected int m_NumWarnings;
	protected float m_Progress;
	protected string m_pProgressStr;
	protected QProgressInfo m_ProgressInfo;
	protected int m_TotalItemCount;
	protected long m_TotalSize;
	protected int m_ProcessedCount;
	protected int m_UpdatedCount;
	protected long m_ProcessedSize;
	protected long m_UpdatedSize;
	protected string m_pCurrentFileName;
	protected long m_CurrentFileSize;

	public CJobInfo(string pTitle, string pProfileGuid)
	{
		m_Lock = new object();
		m_pTitle = (pTitle != null) ? pTitle : string.Empty;
		m_JobAction = JobActions.Undefined;
		m_RunState = JobRunStates.Idle;
		m_AbortReason = JobRunStates.Idle;
		m_Exceptions = new ArrayList();
		m_NumErrors = 0;
		m_NumWarnings = 0;
		m_Progress = 0.0f;
		m_pProgressStr = string.Empty;
		m_ProgressInfo = new QProgressInfo();
		m_TotalItemCount = 0;
		m_TotalSize = 0L;
		m_ProcessedCount = 0;
		m_UpdatedCount = 0;
		m_ProcessedSize = 0L;
		m_UpdatedSize = 0L;
		m_pCurrentFileName = string.Empty;
		m_CurrentFileSize = 0L;
	}

	/// <summary>
	/// Marks the job running and raises JobStart. The record a profile keeps while no job runs
	/// (action Undefined) stays idle and raises nothing.
	/// </summary>
	public void NotifyJobStart()
	{
		if (m_JobAction == JobActions.Undefined)
			return;

		lock (m_Lock)
			m_RunState = JobRunStates.Running;
		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "JobInfo::NotifyJobStart(): {0} {1}", m_pTitle, m_JobAction.ToString());
		RaiseJobStatus(JobEventType.JobStart, null);
	}

	/// <summary>
	/// Records an operation event. Operation starts and finishes and the backup notification go
	/// to the history file. An operation finish, or JobEnd, ends the job and raises JobEnd once.
	/// </summary>
	public void LogOpEvent(JobEventType EventType, string pName, string pDestination)
	{
		LogOpEvent(EventType, pName, pDestination, string.Empty);
	}

	public void LogOpEvent(JobEventType EventType, string pName, string pDestination, string pDetail)
	{
		switch (EventType)
		{
			case JobEventType.JobStart:
				RaiseJobStatus(EventType, null);
				break;

			case JobEventType.JobEnd:
				EndJob();
				break;

			case JobEventType.BackupOpNotify:
				WriteHistory(EventType.ToString(), pDestination, pDetail);
				RaiseJobStatus(EventType, null);
				break;

			case JobEventType.BackupOpFinish:
			case JobEventType.RestoreOpFinish:
			case JobEventType.PurgeOpFinish:
				WriteHistory(EventType.ToString(), pDestination, pDetail);
				RaiseJobStatus(JobEventType.PhaseProgress, null);
				EndJob();
				break;

			default:
				// Operation starts and any other operation event begin a new phase.
				WriteHistory(EventType.ToString(), pDestination, pDetail);
				RaiseJobStatus(JobEventType.PhaseProgress, null);
				break;
		}
	}

	/// <summary>
	/// Records a file event. Updated and purged files go to the history file and raise
	/// FileStatus; the start of a transfer raises ByteProgress and the other file events
	/// FileProgress.
	/// </summary>
	public void LogFileEvent(JobEventType EventType, string pFileName, long FileLength)
	{
		JobEventType StatusEvent;

		lock (m_Lock)
		{
			m_pCurrentFileName = (pFileName != null) ? pFileName : string.Empty;
			m_CurrentFileSize = FileLength;
			if (EventType == JobEventType.FileUpdated)
			{
				m_UpdatedCount++;
				m_UpdatedSize += FileLength;
			}
			else if (EventType == JobEventType.FileFinished || EventType == JobEventType.Purge_FileProcessed)
				m_ProcessedSize += FileLength;
		}

		switch (EventType)
		{
			case JobEventType.FileUpdated:
			case JobEventType.Purge_FilePurged:
				WriteHistory(EventType.ToString(), pFileName, SizeFormatter.FormatSize(FileLength));
				StatusEvent = JobEventType.FileStatus;
				break;

			case JobEventType.FileUpdating:
			case JobEventType.FileTransmitStart:
				StatusEvent = JobEventType.ByteProgress;
				break;

			default:
				StatusEvent = JobEventType.FileProgress;
				break;
		}
		RaiseJobStatus(StatusEvent, null);
	}

	/// <summary>
	/// Counts an error or, when the exception is marked a warning, a warning; the same exception
	/// object is counted once. It goes to the history file and raises FileError.
	/// </summary>
	public void AddException(MyAppException pException)
	{
		if (pException == null)
			return;

		lock (m_Lock)
		{
			if (m_Exceptions.Contains(pException))
				return;
			m_Exceptions.Add(pException);
			if (pException.Warning)
				m_NumWarnings++;
			else
				m_NumErrors++;
		}

		string sKind = pException.Warning ? "Warning" : "Error";
		WriteHistory(sKind, m_pCurrentFileName, string.Format("{0} {1}", pException.ErrorCode.ToString(), pException.Message));
		RaiseJobStatus(JobEventType.FileError, pException);
	}

	public void SetItemCounts(int TotalCount, long TotalSize, int ProcessedCount, int UpdatedCount)
	{
		lock (m_Lock)
		{
			m_TotalItemCount = TotalCount;
			m_TotalSize = TotalSize;
			m_ProcessedCount = ProcessedCount;

			// The purge dialog reads its bar from these counts.
			m_ProgressInfo.Total.Count = TotalCount;
			m_ProgressInfo.Total.Size = TotalSize;
			m_ProgressInfo.Processed.Count = ProcessedCount;
			m_ProgressInfo.Processed.Size = m_ProcessedSize;
			m_ProgressInfo.Touched.Count = UpdatedCount;
			m_ProgressInfo.Touched.Size = m_UpdatedSize;
		}
	}

	/// <summary>
	/// Purge dialog callback: 0 while the job runs, then 1 (close as canceled) when it ended with
	/// errors and -1 (close as done) when it ended without.
	/// </summary>
	public int ProgressHandler(QProgressInfo pProgressInfo)
	{
		if (!IsJobFinished)
			return 0;
		return HasErrors ? 1 : -1;
	}

	/// <summary>
	/// Line 1 of the main window's progress panel: the current item or step, fitted to
	/// nMaxChars.
	/// </summary>
	public string GetProgressStr1(int nMaxChars)
	{
		return SizeFormatter.CompactPath(ProgressStr, nMaxChars, 0);
	}

	/// <summary>
	/// Line 2 of the progress panel: the item counts and sizes, fitted to nMaxChars; empty while
	/// the total is not known.
	/// </summary>
	public string GetProgressStr2(int nMaxChars)
	{
		string s = string.Empty;

		lock (m_Lock)
		{
			if (m_TotalItemCount > 0)
			{
				StringBuilder sb = new StringBuilder(128);
				sb.AppendFormat("{0} of {1} files", Math.Min(m_ProcessedCount, m_TotalItemCount).ToString("N0"), m_TotalItemCount.ToString("N0"));
				if (m_TotalSize > 0)
					sb.AppendFormat(" ({0} of {1})", SizeFormatter.FormatSize(m_ProcessedSize), SizeFormatter.FormatSize(m_TotalSize));
				if (m_UpdatedCount > 0)
					sb.AppendFormat(", {0} updated", m_UpdatedCount.ToString("N0"));
				s = sb.ToString();
			}
		}
		return SizeFormatter.ShortenDisplayString(s, nMaxChars, 0);
	}

	/// <summary>
	/// The current item followed by its position, as "name (3 of 120)", fitted to nMaxChars by
	/// shortening the name.
	/// </summary>
	public string GetProgressStrWithCount(int nMaxChars)
	{
		string sCount = string.Empty;
		int nTotal = TotalItemCount;

		if (nTotal > 0)
			sCount = string.Format(" ({0} of {1})", Math.Min(CurrentItemIndex + 1, nTotal).ToString(), nTotal.ToString());

		return SizeFormatter.CompactPath(ProgressStr, Math.Max(nMaxChars - sCount.Length, 0), 0) + sCount;
	}

	public JobActions JobAction
	{
		get { return m_JobAction; }
		set { m_JobAction = value; }
	}

	/// <summary>
	/// Why the job stopped early (Abort_Error or a Canceled reason); Idle when it did not.
	/// </summary>
	public JobRunStates AbortReason
	{
		get { return m_AbortReason; }
		set { m_AbortReason = value; }
	}

	/// <summary>
	/// Error when any error was added, else Warning when any warning was, else Ok.
	/// </summary>
	public JobErrorStates JobErrorState
	{
		get
		{
			JobErrorStates state = JobErrorStates.Ok;
			if (m_NumErrors > 0)
				state = JobErrorStates.Error;
			else if (m_NumWarnings > 0)
				state = JobErrorStates.Warning;
			return state;
		}
	}

	// A job counts as the user's until the scheduler says it started it.
	public bool UserInitiatedJob { get; set; } = true;

	public bool IsJobFinished
	{
		get { return (m_RunState & JobRunStates.Finished) != 0; }
	}

	/// <summary>
	/// Only errors count here; warnings do not fail a job.
	/// </summary>
	public bool HasErrors
	{
		get { return m_NumErrors > 0; }
	}

	public int NumErrors
	{
		get { return m_NumErrors; }
	}

	/// <summary>
	/// What the job end carries: the last error, or the last warning when there was no error;
	/// null when there was neither.
	/// </summary>
	public MyAppException LastException
	{
		get
		{
			lock (m_Lock)
			{
				if (m_Exceptions.Count == 0)
					return null;
				MyAppException pException = (MyAppException)m_Exceptions[m_Exceptions.Count - 1];
				for (int i = m_Exceptions.Count - 1; i >= 0; i--)
				{
					if (!((MyAppException)m_Exceptions[i]).Warning)
					{
						pException = (MyAppException)m_Exceptions[i];
						break;
					}
				}
				return pException;
			}
		}
	}

	/// <summary>
	/// Percent done, 0 to 100.
	/// </summary>
	public float Progress
	{
		get { return m_Progress; }
		set { m_Progress = value; }
	}

	public string ProgressStr
	{
		get { return m_pProgressStr; }
		set
		{
			m_pProgressStr = (value != null) ? value : string.Empty;
			m_ProgressInfo.ProgressStr = m_pProgressStr;
		}
	}

	public QProgressInfo ProgressInfo
	{
		get { return m_ProgressInfo; }
	}

	public int TotalItemCount
	{
		get { return m_TotalItemCount; }
	}

	public int UpdatedCount
	{
		get { return m_UpdatedCount; }
	}

	public long UpdatedSize
	{
		get { return m_UpdatedSize; }
	}

	/// <summary>
	/// Zero-based index of the item in work, which is the number of items already processed.
	/// </summary>
	public int CurrentItemIndex
	{
		get { return m_ProcessedCount; }
	}

	public string CurrentFileName
	{
		get { return m_pCurrentFileName; }
	}

	/// <summary>
	/// What the job does, for the status line of its progress dialog.
	/// </summary>
	public string JobRunCmdText
	{
		get
		{
			string s;
			switch (m_JobAction)
			{
				case JobActions.Backup:
					s = "Backing up files...";
					break;
				case JobActions.ViewArchive:
					s = "Reading archive...";
					break;
				case JobActions.Restore:
					s = "Restoring files...";
					break;
				case JobActions.JAT_Purge:
					s = "Purging archive...";
					break;
				default:
					s = "Preparing...";
					break;
			}
			return s;
		}
	}

	/// <summary>
	/// Marks the job finished and raises JobEnd, once, for a job that was running.
	/// </summary>
	protected void EndJob()
	{
		bool bWasRunning;

		lock (m_Lock)
		{
			bWasRunning = (m_RunState & JobRunStates.Running) != 0;
			m_RunState = JobRunStates.Finished;
		}
		if (bWasRunning)
		{
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "JobInfo::EndJob(): {0} {1} #errors:{2}", m_pTitle, m_JobAction.ToString(), m_NumErrors.ToString());
			RaiseJobStatus(JobEventType.JobEnd, null);
		}
	}

	/// <summary>
	/// Raises OnJobStatusEvent with a snapshot of the job. A listener that fails is logged, so it
	/// does not stop the job.
	/// </summary>
	protected void RaiseJobStatus(JobEventType EventType, MyAppException pException)
	{
		JobStatusHandler handler = OnJobStatusEvent;
		if (handler == null)
			return;

		JobStatusEventArgs args = new JobStatusEventArgs();
		JobStatus sts = args.m_pJobStatus;
		lock (m_Lock)
		{
			sts.m_JobAction = m_JobAction;
			sts.m_JobRunState = m_RunState | m_AbortReason;
			sts.m_JobEvent = EventType;
			sts.m_pCurrentFileName = m_pCurrentFileName;
			sts.m_CurrentFileSize = m_CurrentFileSize;
			sts.m_ProcessedFileSize = m_ProcessedSize;
			sts.m_ProcessedFileCount = m_ProcessedCount;
			sts.m_UpdatedFileSize = m_UpdatedSize;
			sts.m_UpdatedFileCount = m_UpdatedCount;
			sts.m_JobFileSize = m_TotalSize;
			sts.m_JobFileCount = m_TotalItemCount;
			if (pException == null && EventType == JobEventType.JobEnd)
				pException = LastException;
			if (pException != null)
			{
				sts.m_ErrorCode = pException.ErrorCode;
				sts.m_pErrorMsg = pException.Message;
			}
		}

		try
		{
			handler(this, args);
		}
		catch (Exception e)
		{
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "JobInfo::RaiseJobStatus(): {0} {1}", EventType.ToString(), MyAppException.DumpException(e, TraceLog.AppSwitch));
		}
	}

	/// <summary>
	/// Appends one record to the profile's history file. A record that cannot be written is
	/// only logged.
	/// </summary>
	protected void WriteHistory(string pEventName, string pItem, string pDetail)
	{
		if (m_pTitle.Length == 0)
			return;

		StringBuilder sb = new StringBuilder(256);
		sb.Append(QDateTime.ToDfltString(DateTime.Now));
		sb.AppendFormat(",{0}", SizeFormatter.CsvField(pEventName));
		sb.AppendFormat(",{0}", SizeFormatter.CsvField(m_JobAction.ToString()));
		sb.AppendFormat(",{0}", SizeFormatter.CsvField(m_pTitle));
		sb.AppendFormat(",{0}", SizeFormatter.CsvField(pItem));
		sb.AppendFormat(",{0}", SizeFormatter.CsvField(pDetail));
		sb.Append(Environment.NewLine);

		try
		{
			string pFileName = CPath.MakeFullPath(AppEnvironment.AppDataFolder, m_pTitle, m_pHistoryFileNameExtension);
			lock (HistoryLock)
			{
				File.AppendAllText(pFileName, sb.ToString());
			}
		}
		catch (Exception e)
		{
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "JobInfo::WriteHistory(): {0} {1}", m_pTitle, MyAppException.DumpException(e, TraceLog.AppSwitch));
		}
	}
}
