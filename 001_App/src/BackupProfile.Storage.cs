using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Runtime.InteropServices;
using AlbeTec;
using App.Messaging;

/// <summary>
/// The profile file, the default title, the due check and the backup statistics.
/// </summary>
public partial class BackupProfile
	{
	/// <summary>
	/// Loads the profile file named by a title or a file name from the profile folder; the title
	/// is the file name. An older format is upgraded, the history is read from the registry and
	/// the edition limits are applied, telling the user with Notify when the profile had to be
	/// trimmed. An unreadable file throws.
	/// </summary>
	/// <param name="pProfileName">profile title or file name</param>
	/// <param name="Notify">notify user if an edition limit is exceeded</param>
	public static BackupProfile Load(string pProfileName, [MarshalAs(UnmanagedType.U1)] bool Notify)
		{
		string pFullName = GetProfileFullFileName(pProfileName);
		BackupProfile pP = null;
		StreamReader sr = null;

		try
			{
			XmlSerializer xs = new XmlSerializer(typeof(BackupProfile));
			sr = new StreamReader(pFullName);
			pP = (BackupProfile)xs.Deserialize(sr);
			}
		catch (Exception e)
			{
			throw new MyAppException(3809, "Unable to load profile " + pFullName + ".", e);
			}
		finally
			{
			if (sr != null)
				sr.Close();
			}

		pP.Title = CPath.GetFileNameNoExt(pFullName);
		pP.UpgradeSchema(pP);
		pP.SetCompleteScheduleRefernces();
		pP.LoadNextLastBackupDates();
		pP.EnforceEditionLimits(true, Notify);

		return pP;
		}

	/// <summary>
	/// Writes the profile to its file, the title with the profile extension in the profile
	/// folder. A profile saved in place of another keeps that one's guid; a new one gets a new
	/// guid.
	/// </summary>
	/// <param name="pPrevProfile">the profile this one replaces, or null</param>
	public void Save(BackupProfile pPrevProfile)
		{
		if (pPrevProfile != null)
			m_ProfileGuid = pPrevProfile.ProfileGuid;
		if (m_ProfileGuid.Length == 0)
			m_ProfileGuid = LicenseUtils.GenerateId();
		m_Version = DfltSchema;

		string pFullName = GetProfileFullFileName(m_pTitle);
		StreamWriter sw = null;

		try
			{
			XmlSerializer xs = new XmlSerializer(typeof(BackupProfile));
			sw = new StreamWriter(pFullName, false);
			xs.Serialize(sw, this);
			}
		catch (Exception e)
			{
			throw new MyAppException(3810, "Unable to save profile " + pFullName + ".", e);
			}
		finally
			{
			if (sw != null)
				sw.Close();
			}

		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::Save(): {0}", pFullName);
		}

	/// <summary>
	/// Stops the schedule and any operation of a profile that is dropped.
	/// </summary>
	public void Dispose()
		{
		m_pScheduler.Stop3();
		HaltController();
		m_pScheduler.Dispose();
		GC.SuppressFinalize(this);
		}

	/// <summary>
	/// The title offered for a new profile: the default title, numbered from 2 on when a profile
	/// of the list has it already (titles are file names, so case is ignored).
	/// </summary>
	/// <param name="pProfileList">the loaded profiles</param>
	public static string GetDefaultProfileName(ArrayList pProfileList)
		{
		string name = DfltProfileTitle;
		int n = 1;
		bool taken = true;

		while (taken)
			{
			taken = false;
			for (int i = 0; i < pProfileList.Count; i++)
				{
				if (String.Compare(((BackupProfile)pProfileList[i]).Title, name, true) == 0)
					{
					taken = true;
					break;
					}
				}
			if (taken)
				{
				n++;
				name = DfltProfileTitle + n.ToString();
				}
			}

		return name;
		}

	/// <summary>
	/// With a drive letter, true when the profile backs up on media arrival and its archive is on
	/// that drive. Without one, true when the armed schedule time has passed by more than a
	/// minute without the schedule timer firing, as after standby.
	/// </summary>
	/// <param name="DriveLetter">arrived drive, or 0</param>
	[return: MarshalAs(UnmanagedType.U1)]
	private bool ScheduleIsDue(char DriveLetter)
		{
		bool due = false;

		if (DriveLetter != (char)0)
			{
			if (IsAutoActivateProfile() && Char.ToUpper(CPath.GetDriveLetter(ArchivePath)) == Char.ToUpper(DriveLetter))
				due = true;
			}
		else if (RunState == BackupRunStates.Scheduled && !IsManualBackup)
			{
			DateTime st = m_pScheduler.ScheduleTime;
			if (st > DateTime.MinValue && st.AddMinutes(1.0) <= DateTime.Now)
				due = true;
			}

		return due;
		}

	/// <summary>
	/// Sends the statistics of a finished backup run to the backup stats callback.
	/// </summary>
	/// <param name="rs">the state the run ended in</param>
	private void SendBackupStats(BackupRunStates rs)
		{
		if (m_BackupStatsCallback == null || m_JobInfo.JobAction != JobActions.Backup)
			return;

		Msg_BackupStats stats = new Msg_BackupStats();
		stats.pProfileName = Title;
		stats.pProfileGuid = ProfileGuid;
		stats.pSchedDesc = m_pSchedule.GetScheduleSummaryStr();
		stats.SchedInterval = (uint)m_pSchedule.IntervalCode;
		stats.ActivationMethod = (uint)m_pSchedule.ActivationMethod;
		stats.pDestType = DestSettings.ArchiveType;
		stats.NotificationSetting = Notifications;
		stats.FilesTotalCount = TotalFileCount;
		stats.FilesTotalSize = TotalSize;
		// The size and file count the profile's panel shows.
		stats.ArchiveSize = TotalSize;
		stats.ArchiveFileCount = TotalFileCount;
		// Minutes east of UTC, for the local run times below.
		stats.UtcOffset = (long)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
		stats.LastRunStartTime = BackupStartTime.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
		stats.LastRunEndTime = DateTime.Now.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
		stats.LastRunStatus = (uint)rs;
		stats.LastRunStatusMsg = GetRunStateStr(rs);
		stats.LastRunXfrBytes = m_SessionInfo.m_RawDataTransferBytes;
		stats.LastRunStaleFileCount = (uint)ChangedFileCount;
		stats.LastRunFileUpdateCount = (uint)m_JobInfo.UpdatedCount;
		stats.LastRunFileUpdateSize = m_JobInfo.UpdatedSize;
		MyAppException pLastError = m_JobInfo.LastException;
		if (pLastError != null)
			stats.LastRunErrCode = (uint)pLastError.ErrorCode;

		m_BackupStatsCallback(stats);
		}
	}
