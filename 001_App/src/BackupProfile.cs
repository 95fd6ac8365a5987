/*
 * Represents one backup profile: its settings are kept in XML-serialized fields, while its
 * timestamps and status live in registry values keyed by the profile title. A shared static list
 * holds all profiles read from the profile folder. Initialize stores the host callbacks.
 * CheckStatus is then called repeatedly and moves the run state along: Idle to Scheduled through
 * SetupBackupSchedule, the scheduler callback to TimeToRun, and a completed, canceled or aborted
 * job back to a new schedule. RunNow, RestoreFiles, ViewArchive and PurgeArchive each create an
 * ArchiveController whose callback records the job's end state. Most run-state transitions hold
 * the m_pGateMapTable lock.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using AlbeTec;
using App.Messaging;

public partial class BackupProfile
	{
	/// <param name="pGuid">profile guid</param>
	public delegate bool ScheduleExecutionCallback(string pGuid);

	/// <param name="pJobStatusMsg">job status message</param>
	public delegate void JobStatusCallback(Msg_JobStatus pJobStatusMsg);

	public delegate void BackupStatsCallback(Msg_BackupStats pBackupStats);

	/// <summary>
	/// XmlSerializer writes and reads these public fields as child elements of the profile file.
	/// The constructor allocates each one, so a profile built in code never has a null settings
	/// object.
	/// </summary>
	[XmlElement("Source")]
	public BackupSrcSettings m_pSrcSettings;
	[XmlElement("Archive")]
	public  ArchiveSettings m_pArchiveSettings;
	[XmlElement("Schedule")]
	public Schedule m_pSchedule;
	[XmlElement("Method")]
	public BackupAlgSettings m_pAlgSettings;
	[XmlElement("Notifications")]
	public NotificationSettings m_pNotifications;
	/// <summary>
	/// Has no attribute, so it is serialized under its field name. UpgradeSchema copies each
	/// entry's FullName into the source file set. The constructor leaves it null.
	/// </summary>
	public FileInformation[] filesAndFoldersCopy;

	/// <summary>
	/// Filled by ControllerCallback_ViewArchiveUpdate from the controller's Archive while a
	/// view-archive job runs; it is not stored in the profile file.
	/// </summary>
	[XmlIgnore]
	public CArchive m_pArchiveTree;

	/// <summary>
	/// A plain object used only as the Monitor lock in RunNow, Stop, ScheduleTriggerCallback,
	/// SetupBackupSchedule and ControllerCallback_BackupEnd.
	/// </summary>
	private object m_pGateMapTable;
	private bool m_IsInitialized;
	/// <summary>
	/// Scratch marker used by GetPurgeableProfiles: 0 means the destination is not shared, 1 means
	/// another candidate has the same destination.
	/// </summary>
	private int m_Tag;
	private int m_Version;
	private string m_ProfileGuid;
	/// <summary>
	/// Per-profile switch. Enabled and CheckStatus combine it with the static BackupsEnabled flag,
	/// and a profile runs on schedule only when both are true.
	/// </summary>
	private bool m_EnabledState;
	private BackupRunStates m_RunState;
	/// <summary>
	/// CheckStatus does no state processing until this timer reports Done. Stop restarts it for
	/// suspend requests, which holds off rescheduling for its 90000 ms period.
	/// </summary>
	private CountdownTimer m_OperatorStopTimeout;
	private BackupScheduler m_pScheduler;
	private ArchiveController m_pArchiveController;
	private CJobInfo m_JobInfo;
	private SessionInfo m_SessionInfo;
	private ScheduleExecutionCallback m_ScheduleExecuteCallback;
	private JobStatusCallback m_JobCompleteCallback;
	private BackupStatsCallback m_BackupStatsCallback;
	private string m_pTitle;
	private string m_pDescription;
	private DateTime m_BackupStartTime;
	/// <summary>
	/// Cached copy of the "BackupCompleteStartTime" registry value, the start time of the last
	/// successful backup, which is passed to the scheduler as a reference.
	/// </summary>
	private DateTime m_BackupCompleteStartTime;
	/// <summary>
	/// Cached copy of the "LastBackupTime" registry value. DateTime.MinValue means no backup has
	/// been recorded.
	/// </summary>
	private DateTime m_pLastBackupTime;
	/// <summary>
	/// Cached copy of the "InitialRefBackupTime" registry value. SetupBackupSchedule uses it as the
	/// scheduling baseline when no last backup time exists.
	/// </summary>
	private DateTime m_RefTimeChangeLastBackup;
	/// <summary>
	/// Throttles job status messages. A file status or file error event is sent only after this
	/// timer runs out, and every message sent restarts it.
	/// </summary>
	private CountdownTimer m_pScheduleOverdueUpdater;
	/// <summary>
	/// Throttles progress events to one message per period, restarted only when a progress message
	/// goes out.
	/// </summary>
	private CountdownTimer m_pProgressUpdater;
	/// <summary>
	/// Built lazily by GetBFL or MakeBFL and null until then. RunNow and the completion path of
	/// CheckStatus reset it so the next request rebuilds it from current source data.
	/// </summary>
	private BackupFileList m_pChangeList;

	private const int DfltSchema = 352;

	/// <summary>
	/// LoadProfiles compares file extensions against this value ignoring case, and
	/// GetProfileFullFileName applies it to profile names.
	/// </summary>
	static public string m_pProfileFileNameExtension = ".tsf";	// profile filename extension

	static public string m_pTagFileName = "AlbeTec.tsg";

	/// <summary>
	/// next/last backup display string
	/// </summary>
	static public string m_pNextRunDisplayStr = "MMM d, yyyy 'at' h:mm tt";

	static public string m_pLastRunDisplayStr = "MMM d, yyyy 'at' h:mm tt";

	/// <summary>
	/// All registry timestamps are written and parsed with this pattern and the invariant culture,
	/// so they round-trip regardless of the user's locale. Fractional seconds are dropped, so a
	/// stored time reads back truncated to whole seconds.
	/// </summary>
	static public string m_pDateTimeRegistryStr = "M/d/yyyy h:mm:ss tt";

	static private string DfltProfileTitle = "MyBackup";

	/// <summary>
	/// Global switch shared by all profiles. CheckStatus disables a profile whenever this is false,
	/// whatever its own enabled state.
	/// </summary>
	static private bool m_EnableBackups = true;

	/// <summary>
	/// LoadProfiles replaces this list as a whole, and only after every profile file has loaded.
	/// </summary>
	static private ArrayList m_ProfileList = new ArrayList();

	protected static BackupProfile[] ToProfileArray()
		{
		// ToArray with a type builds a typed array, and Clone produces a second array. Callers can
		// therefore iterate it while the shared list changes, but the elements are the same
		// profile objects.
		return ((BackupProfile[])(((System.Array)(ProfileList.ToArray(typeof(BackupProfile)))).Clone()));
		}

	public static string GetProfileFolder()
		{
		return (AppEnvironment.AppDataFolder);
		}

	/// <summary>
	/// Loads all profiles found in the profile folder.
	/// </summary>
	public static void LoadProfiles()
		{
		FileInfo fi;
		IEnumerator itr;
		/* Get all files in the AlbeTec App data folder */
		string	profileFolder = GetProfileFolder();
		ArrayList l = new ArrayList();
		FileInfo[] files = null;
		// A missing or unreadable folder is reported as error 3803 with the folder path, before
		// any profile is touched.
		try { files = (new DirectoryInfo(profileFolder)).GetFiles(); }
		catch (Exception e) { throw new MyAppException(3803, "Error reading profile folder " + profileFolder + ".", e); }

		/* Load all those that have the profile extension */
		try
			{
			itr = files.GetEnumerator();
			string pe = m_pProfileFileNameExtension;

			while (itr.MoveNext()) 	// search the profile folder for profile files.
				{
				fi = (FileInfo)itr.Current;
				string fn = fi.FullName;
				// FileInfo.Extension includes the leading dot, so ".TSF" and ".tsf" both match the
				// profile extension in this case-insensitive comparison.
				if (String.Compare(fi.Extension, pe, true) == 0)
					{
					BackupProfile p = Load(fn, true);
					l.Add(p);
					if (!Edition2.EnbMultipleProfiles) break;	// if only one profile allowed, exit here.
					}
				}
			}
		catch (Exception e)
			{
			throw new MyAppException(3804, "Error loading backup profiles.", e);
			}
		m_ProfileList = l;
		}

	public static void DeleteProfile(string pProfileName)
		{
		string m_pCurrentFullName = String.Empty;

		try
			{
			// The profile file is deleted first, then the registry subkey named after the profile,
			// then any image files. A failure at one step skips the steps after it.
			m_pCurrentFullName = GetProfileFullFileName(pProfileName);
			FileIoManager.ForceDeleteFile(m_pCurrentFullName, false);
			RegistryHelper.DeleteKey2(pProfileName);
			DeleteProfileImageFile(pProfileName);
			}
		catch (Exception e)
			{
			string m1 = "Unable to delete profile " + m_pCurrentFullName + ".";
			new MyAppException(3805, m1, e);
			}
		}

	static public string GetProfileFullFileName(string pFileName)
		{
		// The profile file name is the given name with the profile extension, placed in the
		// profile folder.
		string pFullName = CPath.SetExt(pFileName, m_pProfileFileNameExtension);
		return (CPath.SetFileName(GetProfileFolder(), pFullName));
		}

	/// <param name="pTitle">title</param>
	static public void DeleteProfileImageFile(string pTitle)
		{
		string m_pCurrentFullName = String.Empty;

		try
			{
			// The .jpg path is deleted first and the .bmp path is derived from it. An exception on
			// the .jpg delete means the .bmp file is not attempted.
			m_pCurrentFullName = CPath.MakeFullPath(GetProfileFolder(), pTitle, ".jpg");
			FileIoManager.DeleteFile2(m_pCurrentFullName);

			m_pCurrentFullName = CPath.SetExt(m_pCurrentFullName, ".bmp");
			FileIoManager.DeleteFile2(m_pCurrentFullName);
			}
		catch (Exception e)
			{
			string m1 = "Unable to delete profile image " + m_pCurrentFullName + ".";

			new MyAppException(3806, m1, e);
			}
		}

	/// <summary>
	/// Creates a new default profile backing up the documents folder.
	/// </summary>
	/// <returns></returns>
	public static BackupProfile Load()
		{
		BackupProfile pP = new BackupProfile();

		pP.Title = DfltProfileTitle;

		string m1;
		try
			{
			string p = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			// If the documents folder cannot be added, execution continues past the catch, and the
			// new profile is still returned with an empty file set.
			pP.m_pSrcSettings.FileSet.AddFile(p, FolderItem.m_DfltSkipAttrs, true);
			}
		catch (Exception e)
			{
			m1 = "Error creating new profile.";
			new MyAppException(3029, m1, e);
			}

		// The scheduler created in the constructor has no reference to m_pSchedule until this
		// assignment, so it must come before the profile is scheduled.
		pP.SetCompleteScheduleRefernces();

		return pP;
		}

	/// <param name="st">run state</param>
	public static string GetRunStateStr(BackupRunStates st)
		{
		// Returns the enum member's name for each known state. Any other value asserts in debug
		// builds and returns "Unknown!".
		switch (st)
			{
			case BackupRunStates.Disabled: return "Disabled";
			case BackupRunStates.Idle: return "Idle";
			case BackupRunStates.Scheduled: return "Scheduled";
			case BackupRunStates.TimeToRun: return ("TimeToRun");
			case BackupRunStates.Running: return "Running";
			case BackupRunStates.CancelRequest: return "CancelRequest";
			case BackupRunStates.SuspendRequest: return "SuspendRequest";
			case BackupRunStates.DisableRequest: return "DisableRequest";
			case BackupRunStates.Canceled: return "Canceled";
			case BackupRunStates.Aborted: return "Aborted";
			case BackupRunStates.Suspended: return "Suspended";
			case BackupRunStates.RunComplete: return ("RunComplete");
			default:
				Debug.Assert(false, "BackupProfile::GetRunStateStr()");
				return ("Unknown!");
			}
		}

	/// <param name="pModifiedProfile">the currently edited profile, not neccesarily in profile list, that may be purgeable</param>
	/// <returns>Return list of profiles whose archive tree is eligible for purging; profiles are purgeable only if they are not backing up to the same archive as any other profile.</returns>
	public static BackupProfile[] GetPurgeableProfiles(BackupProfile pModifiedProfile) /* throw MyAppException */
		{
		BackupProfile[] ProfileArray = null;

		try
			{
			// Current active profile may not be in list yet when evaluating whether a newly added, cancelled profile
			// should be in the list.
			BackupProfile[] pProfileArray = ToProfileArray();
			ArrayList pCandidateList = new ArrayList(pProfileArray.Length);
			long profileOffset = 0;
			while (profileOffset < pProfileArray.Length)
				{
				BackupProfile p;
				// The edited copy replaces the list entry with the same guid, so unsaved
				// destination changes decide purgeability. A profile absent from the list is never
				// considered.
				if (pModifiedProfile != null && pModifiedProfile.GuidMatch(pProfileArray[profileOffset]))
					p = pModifiedProfile;
				else p = pProfileArray[profileOffset];

				// Tag is reset on the real profile objects, including those in the shared list, so
				// the marks left here remain visible after the method returns.
				p.Tag = 0;

				// exclude local zip archives, if it already exists we
				// keep adding backups to the same archive, purging would kill existing backups.
				if (p.DestSettings.IsLocalBackup == false || p.DestSettings.ArchiveTypeCode != ArchiveTypes.Zip)
					pCandidateList.Add(p);

				profileOffset++;
				}

			// Pairwise pass over the candidates. For example, with candidates A, B and C where A
			// and C have equal destinations, A and C get Tag 1 and B keeps 0. Local zip profiles
			// were never added, so they take no part in this check.
			int i = 0;
			while (i < pCandidateList.Count)
				{
				BackupProfile b1 = (BackupProfile)pCandidateList[i];

				int j = i + 1;
				while (j < pCandidateList.Count)
					{
					BackupProfile b2 = (BackupProfile)pCandidateList[j];

					if (b1.DestSettings.Equals(b2.DestSettings, true))
						{
						b2.Tag = 1;
						b1.Tag = 1;
						}
					j++;
					}
				i++;
				}
			// The index advances only when nothing is removed, because RemoveAt shifts the
			// following items down into the current slot.
			i = 0;
			while (i < pCandidateList.Count)
				{
				BackupProfile b = (BackupProfile)pCandidateList[i];
				if (b.Tag != 0)
					{
					TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::GetPurgeableProfiles(): Excluding profile {0}", b.Name);
					pCandidateList.RemoveAt(i);
					}
				else i++;
				}
			ProfileArray = (BackupProfile[])pCandidateList.ToArray(typeof(BackupProfile));
			}
		catch (Exception e)
			{
			// Any failure, including a null destination on one profile, surfaces as error 3808
			// with an empty message.
			throw new MyAppException(3808, string.Empty, e);
			}

		return ProfileArray;
		}

	public BackupProfile()
		{
		m_pGateMapTable = new object();
		m_IsInitialized = false;
		m_EnabledState = true;
		// Operator stop timeout of 90000 ms, used by Stop and CheckStatus to delay rescheduling
		// after a suspend.
		m_OperatorStopTimeout = new CountdownTimer(90000, false); // 90 secs

		m_pDescription = string.Empty;
		m_pTitle = string.Empty;
		m_BackupStatsCallback = null;
		m_BackupStartTime = DateTime.MinValue;
		m_RefTimeChangeLastBackup = DateTime.MinValue;

		// First allocate data sets before any function calls to set property methods
		m_pSrcSettings = new BackupSrcSettings();
		filesAndFoldersCopy = null;

		m_Version = 0;
		m_ProfileGuid = string.Empty;
		m_pArchiveSettings = new ArchiveSettings();

		// Reads the last backup time and pushes it into
		// m_pSrcSettings.FileSet.ChangeReferenceTime, so the source settings must already be
		// allocated at this point.
		get_LastBackup(true);
		m_RunState = BackupRunStates.Idle;

		// Gives m_JobInfo a value before any job runs, so GetErrorState and the JobInfo property
		// work on a fresh profile.
		InitJobInfo(JobActions.Undefined);

		m_pArchiveController = null;
		m_SessionInfo = new SessionInfo();
		// Every scheduler trigger calls ScheduleTriggerCallback on this profile.
		m_pScheduler = new BackupScheduler(new SysTimer.SysTimerCallback(ScheduleTriggerCallback));

		m_pSchedule = new Schedule();

		// The IsManualBackup setter writes m_pSchedule.ActivationMethod, so it must follow the
		// schedule's creation. New profiles default to OnSchedule.
		IsManualBackup = false;

		m_pNotifications = new NotificationSettings();

		int notificationPeriodSec;
		TimeSpan iv = m_pSchedule.IntervalTime;
		// Overdue notification thresholds are derived from the default schedule interval.
		m_pNotifications.SetOverdueDefaults(iv);

		m_pAlgSettings = new BackupAlgSettings();

		// Trims the new profile to the edition limits without showing a message box. It reads
		// SrcFiles, Algorithm and DestSettings, so all of these must already exist.
		EnforceEditionLimits(true, false);

		// Default values
		notificationPeriodSec = 900;
		if (Settings.CurrentSettings.InternalSettings.Mode_Test)
			notificationPeriodSec = 180;

		// 900 seconds normally and 180 seconds in test mode. The progress updater uses a fifth of
		// that: 180 seconds, or 36 seconds in test mode.
		m_pScheduleOverdueUpdater = new CountdownTimer((uint)CountdownTimer.SecondsToMsec(notificationPeriodSec), false);
		m_pProgressUpdater = new CountdownTimer((uint)CountdownTimer.SecondsToMsec(notificationPeriodSec / 5), false);

		this.m_pChangeList = null;
		}

	/// <param name="pScheduleExecutionCallback">schedule trigger callback</param>
	/// <param name="pJobStatusCallback">job status callback</param>
	/// <param name="pBUStatsCallback">backup stats callback</param>
	public void Initialize(BackupProfile.ScheduleExecutionCallback pScheduleExecutionCallback,
		BackupProfile.JobStatusCallback pJobStatusCallback,
		BackupProfile.BackupStatsCallback pBUStatsCallback)
		{
		// CheckStatus calls m_ScheduleExecuteCallback without a null check when it reaches
		// TimeToRun, so Initialize must run before a schedule comes due.
		m_ScheduleExecuteCallback = pScheduleExecutionCallback;
		m_JobCompleteCallback = pJobStatusCallback;
		m_BackupStatsCallback = pBUStatsCallback;

		m_IsInitialized = true;

		m_Tag = 0;
		}

	/// <param name="pDateFormatStr">format spec</param>
	public string GetLastBackupString(string	pDateFormatStr)
		{
		// Uses the cached last backup time without reading the registry. An unset time gives an
		// empty string instead of a formatted DateTime.MinValue.
		DateTime t = get_LastBackup(false);

		string s;
		if (t == DateTime.MinValue)
			s = string.Empty;
		else s = t.ToString(pDateFormatStr);

		return (s);
		}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool LastBackupExists()
		{
		// Reads only the cached field, so it reflects the registry value as of the last
		// get_LastBackup(true) or LastBackup assignment.
		return (m_pLastBackupTime > DateTime.MinValue);
		}

	public void RunNow()
		{
		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::RunNow(): run profile {0} now.", Title);

		if (ControllerExists && m_pArchiveController.Halted == false)
			Debug.Assert(false, "BackupProfile::RunNow(): previous controller still active");

		InitJobInfo(JobActions.Backup);

		if (RunState == BackupRunStates.Running)
			{
			Debug.Assert(false, "BackupProfile::RunNow(): already running.");
			return;
			}

		// The scheduler is stopped so that a trigger cannot move the state to TimeToRun while this
		// manual run is starting.
		m_pScheduler.Stop3();
		// Dropping the change list makes the next GetBFL rebuild it from the current source file
		// set for this run.
		ClearBackupFileList();

		//  update controller callback to call a method for this.
		ArchiveController.NotifyCallback2 pCInf = new ArchiveController.NotifyCallback2(ControllerCallback_BackupEnd);

		m_pArchiveController = new ArchiveController(ArchiveController.ArchiveAction.CAT_ExecuteBackup,
														this, pCInf);

		Monitor.Enter(m_pGateMapTable);

		// A Disabled profile starts only if its own flag is set; the global BackupsEnabled is not
		// checked here. An unexpected state asserts but still proceeds to Running.
		switch (RunState)
			{
			case BackupRunStates.Disabled:
				if (m_EnabledState == true)
					RunState = BackupRunStates.Running;
				break;

			case BackupRunStates.Idle:
			case BackupRunStates.Scheduled:
				RunState = BackupRunStates.Running;
				break;

			case BackupRunStates.TimeToRun:
				// Reaching RunNow from TimeToRun marks the job as a scheduled run rather than one
				// the user started.
				m_JobInfo.UserInitiatedJob = false;
				RunState = BackupRunStates.Running;
				break;

			default:
				Debug.Assert(false, "BackupProfile::RunNow(): bad state");
				RunState = BackupRunStates.Running;
				break;
			}

		if (RunState == BackupRunStates.Running)
			{
			DateTime t = DateTime.Now;

			// Stores the start time in the registry. On success, ControllerCallback_BackupEnd
			// copies this value into BackupCompleteStartTime.
			BackupStartTime = t;
			if (Settings.CurrentSettings.SoundsOn)
				Win32Call.QSound.PlayAppEventSound("BackupStart");

			// A profile whose status ranks below Running, such as a new one, is marked
			// InitialPartial once its first run begins.
			if (ProfileSts < ProfileStatus.Running)
				ProfileSts = ProfileStatus.InitialPartial;
			}

		Monitor.Exit(m_pGateMapTable);
		}

	/// <param name="StopType">cancel/suspend/disable</param>
	public void Stop(BackupRunStates StopType)
		{
		try
			{
			// A suspend restarts the operator timeout here and again below, so CheckStatus waits
			// out its full period after the suspend is handled.
			if (StopType == BackupRunStates.SuspendRequest)
				m_OperatorStopTimeout.RestartNow();

			m_pScheduler.Stop3();

			Monitor.Enter(m_pGateMapTable);

			BackupRunStates s = RunState;

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::Stop({0}): run state={1}.", StopType.ToString(), s.ToString());

			// Profiles that are not running change state immediately: cancel or suspend gives
			// Idle, and disable gives Disabled. A running profile only gets the matching request
			// state, and ControllerCallback_BackupEnd later turns that into Canceled, Suspended or
			// Disabled.
			switch (s)
				{
				case BackupRunStates.Disabled:
					break;

				case BackupRunStates.Idle:
				case BackupRunStates.Scheduled:
				case BackupRunStates.TimeToRun:
					m_pScheduler.Stop3();

					if (StopType == BackupRunStates.CancelRequest)
						RunState = BackupRunStates.Idle;
					else if (StopType == BackupRunStates.SuspendRequest)
						{
						m_OperatorStopTimeout.RestartNow();
						RunState = BackupRunStates.Idle;
						}
					else if (StopType == BackupRunStates.DisableRequest)
						RunState = BackupRunStates.Disabled;
					break;

				case BackupRunStates.Running:
					if (StopType == BackupRunStates.CancelRequest)
						RunState = BackupRunStates.CancelRequest;
					else if (StopType == BackupRunStates.SuspendRequest)
						RunState = BackupRunStates.SuspendRequest;
					else if (StopType == BackupRunStates.DisableRequest)
						RunState = BackupRunStates.DisableRequest;
					else Debug.Assert(false, "BackupProfile::Stop()");
					break;

				case BackupRunStates.CancelRequest:
				case BackupRunStates.SuspendRequest:
				case BackupRunStates.DisableRequest:
				case BackupRunStates.Canceled:
				case BackupRunStates.Aborted:
					break;

				case BackupRunStates.Suspended:
					// A suspended job asked to cancel or disable takes the request state itself,
					// CancelRequest or DisableRequest. A second suspend leaves it as it is.
					if (StopType == BackupRunStates.CancelRequest || StopType == BackupRunStates.DisableRequest)
						RunState = StopType;
					else if (StopType == BackupRunStates.SuspendRequest)
						{
						}
					else
						{
						Debug.Assert(false, "BackupProfile::Stop()");
						RunState = BackupRunStates.Idle;
						}
					break;

				case BackupRunStates.RunComplete:
					break;

				default:
					Debug.Assert(false, "BackupProfile::Stop()");
					RunState = BackupRunStates.Idle;
					break;
				}

			// The lock is released before HaltController, which polls RunState for up to 6000
			// cycles. Holding it would keep ControllerCallback_BackupEnd from recording the final
			// state during that wait.
			Monitor.Exit(m_pGateMapTable);
			HaltController();
			}
		catch (Exception e)
			{
			// The error is logged with the exception dump and then rethrown unchanged to the
			// caller.
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "BackupProfile::Stop(): error, {0}.", MyAppException.DumpException(e, TraceLog.AppSwitch));
			throw;
			}

		BackupRunStates x = RunState;
		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::Stop(): Exit, run state={0}.", x.ToString());
		}

	public void CancelOperation()
		{
		// Stops the controller without changing RunState, unlike Stop, which also moves the state
		// machine.
		HaltController();
		}

	/// <summary>
	/// Discards the backup file list
	/// </summary>
	protected void ClearBackupFileList()
		{
		m_pChangeList = null;
		}

	/// <param name="Method">the sort method</param>
	public void SortBFL(BackupAlgSettings.BackupMethod Method)
		{
		// Sorting needs a list built by MakeBFL; calling this without one throws error 3802.
		if (m_pChangeList == null)
			{
			string m1 = "Internal Error. BFL missing";
			throw new MyAppException(3802, m1);
			}

		// some profiles, we don't sort....
		if ((int)Method != m_pChangeList.SortMethod && Method != BackupAlgSettings.BackupMethod.None)
			{
			IComparer Comparer;
			string SortedByDescription;
			// BySizeIncreasing sorts by file size. Every other method except None sorts by
			// modification time, oldest first.
			if (Method == BackupAlgSettings.BackupMethod.BySizeIncreasing)
				{
				Comparer = new FileSizeComparer();
				SortedByDescription = "increasing size";
				}
			else
				{
				Comparer = new ModTimeComparer();
				SortedByDescription = "oldest to newest";
				}

			if (Comparer != null)
				{
				int n = m_pChangeList.List.Count;

				TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::SortBFL(): Sorting file list of {0} items by {1}.", n.ToString(), SortedByDescription);

				// Recording the method first lets later calls with the same method skip the sort.
				// ArrayList.Sort is not stable, so items that compare equal may change their
				// relative order.
				m_pChangeList.SortMethod = (int)Method;
				m_pChangeList.List.Sort(Comparer);
				}
			}
		}

	/// <summary>
	/// Creates and sorts the backup file change list. A negative method sorts by the profile's
	/// backup algorithm, None builds the list for informational purpose only.
	/// </summary>
	/// <returns></returns>
	public BackupFileList MakeBFL(BackupAlgSettings.BackupMethod Method)
		{
		/* create a BFL from this backup profile */
		System.Collections.ArrayList	pList = SrcFiles.FileSet.FileItems;
		// The change list is built from the file set's current FileItems, and that list is cleared
		// right after. The stale-file summary comes from the file set's changed size and count.
		m_pChangeList = new BackupFileList(pList);
		pList.Clear();

		// Update status caption string "<n> in <y>"
		m_pChangeList.m_pStaleFileInfo = new FileStsItem(SrcFiles.FileSet.ChangedFileSize, SrcFiles.FileSet.ChangedFileCount);

		// A negative method value means "use the profile's own algorithm". For example, a value of
		// -1 is replaced by Algorithm.BackupAlgMethodCode before sorting.
		if ((int)Method < 0)
			Method = Algorithm.BackupAlgMethodCode;

		SortBFL(Method);

		return m_pChangeList;
		}

	public BackupFileList GetBFL()
		{
		// Uses None, so a first call builds an unsorted list, and a later call keeps whatever
		// order an earlier sorted build left.
		return GetBFL(BackupAlgSettings.BackupMethod.None);
		}

	/// <param name="Method">backup method</param>
	public BackupFileList GetBFL(BackupAlgSettings.BackupMethod Method)
		{
		// if not yet made, make it now
		if (m_pChangeList == null)
			MakeBFL(Method);
		else
			// possibly this is being called by a different method than last build request, so sort appropriately.
			SortBFL(Method);

		// Returns the cached list, which can be null only if MakeBFL threw before assigning it.
		return (m_pChangeList);
		}

	/// <param name="DriveLetter"></param>
	public void CheckStatus(char DriveLetter)
		{
		BackupRunStates os = RunState;

		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Max, "BackupProfile::CheckStatus(): Entry, Profile:{0} RunState:{1}.", Name, os.ToString());

		// Nothing happens while the operator stop timeout is still counting, so a fresh suspend
		// cannot be rescheduled at once.
		if (m_OperatorStopTimeout.Done)
			{
			Debug.Assert(m_IsInitialized, "BackupProfile::CheckStatus()");

			bool reportComplete = false;
			BackupRunStates rs = RunState;
			switch (rs)
				{
				case BackupRunStates.Disabled:
					// A leftover controller is halted first. Re-enabling returns the profile to
					// Idle, and the actual scheduling happens on the next CheckStatus call.
					HaltController();
					if (BackupsEnabled && m_EnabledState)
						RunState = BackupRunStates.Idle;
					break;

				case BackupRunStates.Idle:
					if (BackupsEnabled && m_EnabledState)
						{
						// When the schedule is due at an Idle check, the profile goes straight to
						// TimeToRun. Otherwise SetupBackupSchedule arms the scheduler and sets the
						// state to Scheduled.
						if (ScheduleIsDue(DriveLetter) == true)
							RunState = BackupRunStates.TimeToRun;
						else
							{
							SetupBackupSchedule();
							}
						}
					else RunState = BackupRunStates.Disabled;
					break;

				case BackupRunStates.Scheduled:
					if (ScheduleIsDue(DriveLetter) == true)
						RunState = BackupRunStates.TimeToRun;
					break;

				case BackupRunStates.TimeToRun:
					TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::CheckStatus(): Profile:{0} RunState:{1}.", Name, GetRunStateStr(rs));

					// delay backups enough that they don't happen immediately after schedule activation.
					Thread.Sleep(8000);

					// The host callback decides whether the run starts. A false result aborts the
					// job and clears the stored reference time, and the next CheckStatus pass then
					// reports the job as complete.
					if (m_ScheduleExecuteCallback(ProfileGuid) == false)
						{
						RunState = BackupRunStates.Aborted;
						RefLastBackup = DateTime.MinValue;
						}
					break;

				// Jobs in flight are left alone here; their end state is set by the controller
				// callback.
				case BackupRunStates.Running:
				case BackupRunStates.CancelRequest:
				case BackupRunStates.SuspendRequest:
				case BackupRunStates.DisableRequest:
					break;

				case BackupRunStates.Canceled:
				case BackupRunStates.Aborted:
					reportComplete = true;
					break;

				case BackupRunStates.Suspended:
					HaltController();

					if (BackupsEnabled && m_EnabledState)
						SetupBackupSchedule();
					else RunState = BackupRunStates.Disabled;
					break;

				// A profile below Running becomes Running after its first completed run. One
				// already at Running or above becomes Good.
				case BackupRunStates.RunComplete:
					{
					ProfileStatus sts;

					if (ProfileSts >= ProfileStatus.Running)
						sts = ProfileStatus.Good;
					else sts = ProfileStatus.Running;
					ProfileSts = sts;

					reportComplete = true;
					}
					break;
				}

			if (reportComplete)
				{
				TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::CheckStatus(): Profile:{0} RunState:{1}", Name, GetRunStateStr(rs));

				HaltController();

				if (BackupsEnabled && m_EnabledState)
					{
					// Manual profiles return to Idle without a new schedule. Scheduled ones are
					// rescheduled, and a canceled run first clears the reference time.
					if (IsManualBackup)
						RunState = BackupRunStates.Idle;
					else
						{
						if (rs == BackupRunStates.Canceled)
							RefLastBackup = DateTime.MinValue;

						SetupBackupSchedule();
						}
					}
				else RunState = BackupRunStates.Disabled;

				DateTime st = m_pScheduler.ScheduleTime;
				// The completion event is logged only when no schedule is pending, or when the
				// next trigger lies more than Schedule.DfltTriggerDelaySec seconds ahead.
				if (st == DateTime.MinValue || m_pScheduler.ScheduleTime > DateTime.Now.AddSeconds(Schedule.DfltTriggerDelaySec))
					CompleteBackupUpdate();

				SendBackupStats(rs);

				// The change list is dropped so the next job or status message rebuilds it.
				ClearBackupFileList();
				}
			}
		}

	public JobErrorStates GetErrorState()
		{
		// A job error takes priority. Without one, a profile that has never been backed up is a
		// Warning, and a scheduled profile is graded by how many schedule intervals it is overdue.
		JobErrorStates joberr = m_JobInfo.JobErrorState;

		if (joberr == JobErrorStates.NoError)
			{
			DateTime t = this.get_LastBackup(false);

			if (t == DateTime.MinValue)
				joberr = JobErrorStates.Warning;
			else if (!IsManualBackup)
				{
				int n = m_pSchedule.GetDelinquency(t);

				// With the default slots of 3 and 6, a delinquency of 7 gives Error, 4 gives
				// Warning, and 3 leaves NoError. Manual profiles are flagged only when no backup
				// exists.
				if (n > OverdueErrorPeriodSlots)
					joberr = JobErrorStates.Error;
				else if (n > OverdueWarningPeriodSlots)
					joberr = JobErrorStates.Warning;
				}
			}

		return joberr;
		}

	/// <param name="state">state object to be queried</param>
	public int ScheduleTriggerCallback(Object state)
		{
		// Runs from the scheduler's timer and takes the same lock as RunNow and Stop. Only a
		// Scheduled profile moves to TimeToRun, and CheckStatus then acts on it.
		Monitor.Enter(m_pGateMapTable);

		BackupRunStates rs = RunState;

		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::ScheduleTriggerCallback(), run state:{0}", rs.ToString());

		switch (rs)
			{
			case BackupRunStates.Disabled:
				// shouldnt be here.
				break;
			case BackupRunStates.Idle:
				// shouldnt be here.
				break;
			case BackupRunStates.Scheduled:
				RunState= BackupRunStates.TimeToRun;
				break;
			default:
				Debug.Assert(false, "BackupProfile::ScheduleTriggerCallback()");
				break;
			}

		Monitor.Exit(m_pGateMapTable);

		return (0);
		}

	/// <param name="archiveRequestInfo">input/output data</param>
	public void RestoreFiles(ArchiveRequestInfo archiveRequestInfo)
		{
		// A restore runs through its own controller. ControllerCallback_OperationEnd sets
		// RunComplete once the job finishes, and CheckStatus then reports it.
		InitJobInfo(JobActions.Restore);

		if (ControllerExists && !m_pArchiveController.Halted)
			Debug.Assert(false, "BackupProfile::RestoreFiles(): Controller not halted.");

		ArchiveController.NotifyCallback2 pCInf = new ArchiveController.NotifyCallback2(ControllerCallback_OperationEnd);

		m_pArchiveController = new ArchiveController(ArchiveController.ArchiveAction.CAT_RestoreFiles, this, archiveRequestInfo, pCInf);

		RunState = BackupRunStates.Running;
		}

	/// <summary>
	/// 	called to load archive contents for display
	/// </summary>
	public void ViewArchive()
		{
		// The view-archive callback copies the controller's archive tree into m_pArchiveTree on
		// every notification, not only at the end.
		InitJobInfo(JobActions.ViewArchive);

		// update controller callback to call a method for this.
		ArchiveController.NotifyCallback2 pCInf = new ArchiveController.NotifyCallback2(ControllerCallback_ViewArchiveUpdate);

		if (ControllerExists && !m_pArchiveController.Halted)
			Debug.Assert(false, "BackupProfile::ViewArchive()");

		m_pArchiveController = new ArchiveController(ArchiveController.ArchiveAction.CAT_ViewArchive, this, pCInf);

		RunState = BackupRunStates.Running;
		}

	public void PurgeArchive()
		{
		// A purge counts as a running backup for BackupIsRunning and ends through the same
		// OperationEnd callback as a restore.
		InitJobInfo(JobActions.JAT_Purge);

		// update controller callback to call a method for this.
		ArchiveController.NotifyCallback2 pCInf = new ArchiveController.NotifyCallback2(ControllerCallback_OperationEnd);

		if (ControllerExists && !m_pArchiveController.Halted)
			Debug.Assert(false, "BackupProfile::PurgeArchive()");

		m_pArchiveController = new ArchiveController(ArchiveController.ArchiveAction.CAT_PurgeArchive, this, pCInf);

		RunState = BackupRunStates.Running;
		}

	/// <param name="pNewBackupProfile">new backup profile.</param>
	public void UpdateHistory(BackupProfile pNewBackupProfile)
		{
		// If nothing changed, don't update anything.
		if (Equals(pNewBackupProfile, false) == false)
			{
			DateTime d = this.get_LastBackup(true);

			if (d == DateTime.MinValue)
				ResetEditedForChangedHistory();
			else
				{
				RefLastBackup = m_pLastBackupTime;
				ResetHistoryForChangedEdited();
				}
			}
		}

	/// <param name="obj">other class object</param>
	/// <param name="FullCompare">full comparison</param>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool Equals(Object obj, bool FullCompare) // throw MyAppException
		{
		BackupProfile pP;

		bool b = false;

		pP = obj as BackupProfile;
		if (pP != null)
			{
			// Because && binds tighter than ||, a partial comparison succeeds on these three
			// fields alone. A full comparison also requires equal notifications, algorithm and
			// schedule.
			if (string.Compare(Description, pP.Description) == 0
				 && m_pSrcSettings.Equals(pP.m_pSrcSettings)
				 && DestSettings.Equals(pP.DestSettings))
				{
				if (FullCompare == false || m_pNotifications.Equals(pP.m_pNotifications)
						 && m_pAlgSettings.Equals(pP.m_pAlgSettings)
						 && m_pSchedule.Equals(pP.m_pSchedule))
					b = true;
				}
			}

		return b;
		}

	/// <param name="title"></param>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool ValidateTitle(string title)
		{
		StreamWriter sw = null;
		string s = string.Empty;

		try
			{
			// The title is tested by creating a file named "test" plus the title, relative to the
			// current directory, and deleting it afterwards. An empty title, or any exception such
			// as invalid path characters, returns false.
			if (title != string.Empty)
				{
				s = "test" + title;
				sw = File.CreateText(s);
				}
			else return false;
			}
		catch (ArgumentException)
			{
			return false;
			}
		catch	(PathTooLongException)
			{
			return false;
			}
		catch	(NotSupportedException)
			{
			return false;
			}
		catch (Exception)
			{
			return false;
			}
		finally
			{
			if (sw != null)
				sw.Close();
			}
		if(!s.Equals(string.Empty))
			File.Delete(s);
		return true;
		}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool CanPurge()
		{
		bool Purgeable = false;
		// Passing this profile lets its unsaved destination replace its list entry. A profile not
		// yet in the list cannot appear in the result, so CanPurge returns false for it.
		BackupProfile[] pPArray = GetPurgeableProfiles(this);

		int i = 0;
		if (0 < pPArray.Length)
			do
				{
				if (GuidMatch(pPArray[i]))
					{
					Purgeable = true;
					break;
					}
				i++;
				}
		while (i < pPArray.Length);

		return Purgeable;
		}

	/// <param name="pProfile">profile</param>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GuidMatch(BackupProfile pProfile)
		{
		return GuidMatch(pProfile.ProfileGuid);
		}

	/// <param name="pProfileGuid">profile guid</param>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool GuidMatch(string pProfileGuid)
		{
		// Comparison ignores case and uses the current culture's rules, so guids differing only in
		// letter case match.
		return (String.Compare(ProfileGuid, pProfileGuid, true) == 0);
		}

	public DateTime GetNextRunTime()
		{
		DateTime pMinVal;
		pMinVal = new DateTime();

		// Manual profiles report DateTime.MinValue; scheduled ones take the scheduler's next run
		// time.
		if (IsManualBackup == true)
			pMinVal = DateTime.MinValue;
		else
			{
			DateTime n = m_pScheduler.NextRunTime;
			pMinVal = n;
			}

		return pMinVal;
		}

	public string GetScheduleSummaryStr()
		{
		return (m_pSchedule.GetScheduleSummaryStr());
		}

	/// <param name="TrimToFit">trim to fit allowable edition limits</param>
	/// <param name="Notify">notify user if limit exceeded</param>
	public int EnforceEditionLimits([MarshalAs(UnmanagedType.U1)] bool TrimToFit,
										[MarshalAs(UnmanagedType.U1)] bool Notify)
	  {
	  ArrayList pList = SrcFiles.FileSet.FolderList;

	  int ErrorCode = 0;

	  // Test source file count against profile limit

	  long lClipVal = Edition2.MaxBackupFolderCount;
	  // A negative edition limit means no folder-count limit.
	  if (lClipVal >= 0)
		  {
		  int nTestVal = pList.Count;
		  if (nTestVal > lClipVal)
			  {
			  ErrorCode = -1;
			  int nC = nTestVal - (int)lClipVal;
			  // Items are removed starting at index 1, so the first folder is kept. For example,
			  // with 5 folders and a limit of 3, nC is 2 and the items at indexes 1 and 2 are
			  // removed, leaving the original 0, 3 and 4.
			  if (TrimToFit)
				  pList.RemoveRange(1, nC);
			  }
		  }

	  // Test source file size against limit, after trimming source limits to edition limits
	  long lStorageLimit = Edition2.StorageLimitMB * 1048576;
	  if (pList.Count > 0 && lStorageLimit >= 0)
		  {
		  long cFileSizeB = m_pSrcSettings.FileSet.GetTotalFileSize(TrimToFit == true);

		  if (cFileSizeB > lStorageLimit)
			  {
			  ErrorCode = -1;
			  if (Notify)
				  MessageBox.Show("Profile " + Title + " exceeds maximum allowed backup size. The " + Edition2.EditionName + " allows a maximum backup size of " + SizeFormatter.FormatByteStatusString(lStorageLimit, 2, null) + ".", "Edition Limitation", MessageBoxButtons.OK, MessageBoxIcon.Warning);

			  if (TrimToFit)
					 // clear list, all files in list are not to be considered by the alg objects
					 pList.RemoveRange(0, pList.Count);
			  }
		  }

	  // These feature downgrades apply whether or not TrimToFit is set, and they do not affect the
	  // return code. Only count and size overruns produce -1.
	  if (!Edition2.EnbVersions)
		  this.Algorithm.VersioningMethodCode = VersioningMethods.VMT_None;

	  if (!Edition2.EnbLocalBackup && this.IsLocalBackup)
		  {
		  this.IsLocalBackup = false;
		  this.DestSettings.ArchivePath = String.Empty;
		  }

	  if (this.DestSettings.ArchiveTypeCode == ArchiveTypes.Encrypted && !Edition2.EnbEncryptedArchiveType)
		  this.DestSettings.ArchiveTypeCode = ArchiveTypes.Native;

	  return ErrorCode;
	  }

	/// <summary>
	/// Does this profile have to launch our helper application to manage backups?
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsAutoActivateProfile()
		{
		bool yn;

		// True only for a local backup whose schedule is set to activate when media is inserted.
		if (IsLocalBackup == true && Sched.ActivateOnMediaInsertState == QUtils.TriStates.True)
			yn = true;
		else yn = false;

		return yn;
		}

	/// <param name="Age">file age</param>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsFileStale(TimeSpan Age)
	{
		bool	b = false;

		TimeSpan OverdueErrorPeriod;
		TimeSpan SchedInterval;

		OverdueErrorPeriod = new TimeSpan(); ;
		SchedInterval = m_pSchedule.IntervalTime;
		// The threshold is the warning slot count times the schedule interval. For example, 3
		// slots with a one-day interval makes files stale after more than three days.
		OverdueErrorPeriod = new TimeSpan(OverdueWarningPeriodSlots * SchedInterval.Ticks);

		if (Age > OverdueErrorPeriod)
			b = true;
		return b;
	}

	/// <summary>
	/// Logs the completion notification event of a backup job.
	/// </summary>
	private void CompleteBackupUpdate()
		{
		// Only backup jobs log this event. BackupOpNotify is the one event type
		// JobInfo_OnJobStatusEvent forwards even when job status support is off.
		if (JobInfo.JobAction == JobActions.Backup)
			JobInfo.LogOpEvent(JobEventType.BackupOpNotify, Name, DestSettings.ArchiveFullName);
		}

	private void HaltController()
		{
		int	i;
		BackupRunStates rs = default(BackupRunStates);

		if (ControllerExists && (int)m_pArchiveController.ThreadRunState < 5)
			{
			BackupRunStates bs = RunState;
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::HaltController(): Entry, run state={0}, stopping controller.", bs.ToString());

			m_pArchiveController.Stop2();

			bool bHalted = false;

			// wait for the controller to stop
			for (i = 0; i < 6000; i++)
				{
				if (ControllerExists == false || m_pArchiveController.Halted == true)
					bHalted = true;		// got controller stopped-message, so stop waiting

				rs = RunState;
				switch (rs)
					{
					case BackupRunStates.Disabled:
					case BackupRunStates.Idle:
					case BackupRunStates.Canceled:
					case BackupRunStates.Suspended:
					case BackupRunStates.RunComplete:
						bHalted = true;	// no controller to halt
						break;

					case BackupRunStates.Running:
					case BackupRunStates.CancelRequest:
						break;

					case BackupRunStates.Aborted:
						break;

					case BackupRunStates.SuspendRequest:
						break;

					case BackupRunStates.DisableRequest:
						break;

					case BackupRunStates.Scheduled:
						break;

					case BackupRunStates.TimeToRun:
						break;
					}

				Thread.Sleep(5);

				if (bHalted)
					break;
				}

			// The controller reference is dropped even if it did not halt in time; that case is
			// only logged.
			m_pArchiveController = null;

			if(bHalted == false)
				{
				TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::HaltController(), Controller didn't halt, run state= {0}", rs.ToString());
				}
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::HaltController(): Exit, halted={0}", bHalted.ToString());
			}
		}

	/// <summary>
	/// Sets up the schedule for the next backup.
	/// </summary>
	private void SetupBackupSchedule()
		{
		// Registry dates are reloaded first, so the schedule uses values written by other paths
		// such as LastBackup.
		LoadNextLastBackupDates();

		// defined by us to be unschedulable.
		if (IsManualBackup == false)
			{
			if (ControllerExists != false && m_pArchiveController.Halted == false)
				Debug.Assert(false, "BackupProfile::SetupBackupSchedule()");

			Debug.Assert(m_EnabledState == true, "BackupProfile::SetupBackupSchedule()");	// shouldn't even be here if Backups are not enabled

			Monitor.Enter(m_pGateMapTable);

			BackupRunStates rs = RunState;
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::SetupBackupSchedule(): RunState={0}.", GetRunStateStr(rs));

			switch (rs)
				{
				case BackupRunStates.Scheduled:
				case BackupRunStates.Idle:
				case BackupRunStates.Canceled:
				case BackupRunStates.Aborted:
				case BackupRunStates.Suspended:
				case BackupRunStates.RunComplete:
					// A Scheduled profile is set back to Idle so the scheduler is re-armed from a
					// consistent state.
					if (rs == BackupRunStates.Scheduled)
						RunState = BackupRunStates.Idle;

					m_pScheduler.Stop3();

					SetCompleteScheduleRefernces();

					DateTime EffectiveLastBackupTime;

					// The baseline is the last backup time, else the stored reference time, else
					// now stored as the new reference. A new profile with no stored values is
					// therefore scheduled from the current time, truncated to seconds by the
					// registry format.
					if (m_pLastBackupTime > DateTime.MinValue)
						EffectiveLastBackupTime = m_pLastBackupTime;
					else if (m_RefTimeChangeLastBackup > DateTime.MinValue)
						EffectiveLastBackupTime = m_RefTimeChangeLastBackup;
					else
						{
						RefLastBackup = DateTime.Now; // this will change the baseline for next backup
						EffectiveLastBackupTime = m_RefTimeChangeLastBackup;
						}

					DateTime n = this.get_BackupCompleteStartTime(false);
					m_pScheduler.SetSchedule2(RunState, n, EffectiveLastBackupTime);

					// Every accepted state ends as Scheduled. Any other state, such as Running,
					// asserts and is left unchanged.
					RunState = BackupRunStates.Scheduled;

					Monitor.Exit(m_pGateMapTable);

					break;

				default:
					Debug.Assert(false, "BackupProfile::SetupBackupSchedule()");
					Monitor.Exit(m_pGateMapTable);
					break;
				}
			}
		}

	/// <summary>
	/// Reloads the backup dates and run state from the registry.
	/// </summary>
	private void LoadNextLastBackupDates()
		{
		try
			{
			// Each time getter called with true refreshes its cached field from the registry.
			// Registry errors other than format errors are logged and swallowed here.
			DateTime bct = this.get_BackupCompleteStartTime(true);
			DateTime lb = this.get_LastBackup(true);
			DateTime rlb = get_InitialRefBackupTime(true);

			get_RunState(true);
			}
		catch (Exception e)
			{
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::LoadBackupDates(): Exception {0}", e.ToString());
			}
		}

	private void SetCompleteScheduleRefernces()
		{
		m_pScheduler.Schedule = m_pSchedule;
		}

	private void InitJobInfo(JobActions action)
		{
		// Each job gets a fresh CJobInfo with the status handler attached, so earlier job counters
		// and error states do not carry over.
		m_JobInfo = new CJobInfo(m_pTitle, m_ProfileGuid);
		m_JobInfo.OnJobStatusEvent += new CJobInfo.JobStatusHandler(JobInfo_OnJobStatusEvent);
		m_JobInfo.JobAction = action;
		m_JobInfo.NotifyJobStart();
		}

	private void ControllerCallback_BackupEnd()
		{
		// Calls before the job reports finished are ignored; the end state is decided once, under
		// the lock.
		if (m_JobInfo.IsJobFinished)
			{
			Monitor.Enter(m_pGateMapTable);

			BackupRunStates rs = RunState;
			int n = m_JobInfo.NumErrors;

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "BackupProfile::ControllerCallback_BackupEnd(): operation complete, #errors:{0}, run state:{1}.", n.ToString(), rs.ToString());

			switch (rs)
				{
				case BackupRunStates.Idle:
					break;

				case BackupRunStates.Running:
					// On success, the start time recorded by RunNow becomes
					// BackupCompleteStartTime and LastBackup becomes now. Any error turns the run
					// into Aborted with Abort_Error.
					if (!m_JobInfo.HasErrors)
						{
						RunState = BackupRunStates.RunComplete;
						BackupCompleteStartTime = BackupStartTime;
						LastBackup = DateTime.Now;
						}
					else
						{
						m_JobInfo.AbortReason = JobRunStates.Abort_Error;
						RunState = BackupRunStates.Aborted;
						}
					if (Settings.CurrentSettings.SoundsOn)
						Win32Call.QSound.PlayAppEventSound(m_JobInfo.HasErrors ? "BackupFinishError" : "BackupFinishOk");
					break;

				case BackupRunStates.CancelRequest:
					m_JobInfo.AbortReason = JobRunStates.CanceledUser;
					RunState = BackupRunStates.Canceled;
					break;

				// A suspend or disable logs the completion event right away, since CheckStatus
				// does not report these states as complete.
				case BackupRunStates.SuspendRequest:
					m_JobInfo.AbortReason = JobRunStates.CanceledSuspend;
					RunState = BackupRunStates.Suspended;
					CompleteBackupUpdate();
					break;

				case BackupRunStates.DisableRequest:
					m_JobInfo.AbortReason = JobRunStates.CanceledDisable;
					RunState = BackupRunStates.Disabled;
					CompleteBackupUpdate();
					break;

				default:
					// An unexpected state asserts and is treated as a completed run, so
					// CheckStatus still reschedules the profile.
					Debug.Assert(false, string.Format("BackupProfile::ControllerCallback_BackupEnd(): RunState:{0}", rs.ToString()));
					RunState = BackupRunStates.RunComplete;
					break;
				}

			Monitor.Exit(m_pGateMapTable);
			}
		}

	private void ControllerCallback_ViewArchiveUpdate()
		{
		// Without a controller there is no archive to copy, so this raises error 3801.
		if (!ControllerExists)
			throw new MyAppException(3801, "ViewArchiveUpdate error");

		m_pArchiveTree = m_pArchiveController.Archive;

		if (m_JobInfo.IsJobFinished)
			RunState = BackupRunStates.RunComplete;
		}

	private void ControllerCallback_OperationEnd()
		{
		if (m_JobInfo.IsJobFinished)
			RunState = BackupRunStates.RunComplete;
		}

	private void ResetHistoryForChangedEdited()
		{
		// Storing DateTime.MinValue makes LastBackupExists false and resets the file set's change
		// reference time.
		LastBackup = DateTime.MinValue;
		get_LastBackup(true);
		}

	private void ResetEditedForChangedHistory()
		{
		RefLastBackup = DateTime.MinValue;
		get_InitialRefBackupTime(true);
		}

	/// <summary>
	/// Completes a loaded profile that was stored in an older format.
	/// </summary>
	/// <param name="b">profile to upgrade</param>
	private void UpgradeSchema(BackupProfile b)
		{
		// A '/' anywhere in the archive name causes every '/' in the archive path to be replaced
		// with ':', except where '/' is the path separator.
		if (Path.DirectorySeparatorChar != '/' && b.DestSettings.ArchiveFullName.IndexOf('/') >= 0)
			b.ArchivePath = b.ArchivePath.Replace('/', ':');

		// Unversioned profiles become version 1, which also sends them through the pre-version-20
		// archive type step below.
		if (b.m_Version == 0)
			b.m_Version = 1;

		// Profiles stored without a guid take their title as the guid.
		if (b.m_ProfileGuid.Length == 0)
			b.m_ProfileGuid = b.m_pTitle;

		FileAttributes skipAttributes = b.m_pSrcSettings.GetSkipAttributes();

		// Entries from the serialized copy are added to the source file set with the profile's
		// current skip attributes.
		if (b.filesAndFoldersCopy != null)
			{
			for (int i = 0; i < b.filesAndFoldersCopy.Length; i++)
				{
				string name = b.filesAndFoldersCopy[i].FullName;
				b.m_pSrcSettings.FileSet.AddFile(name, skipAttributes, true);
				}
			}

		Schedule Test = b.m_pSchedule;

		// A weekly schedule without days defaults to Sunday, and a monthly one to day 1.
		if (Test.DayCode == 0)
			{
			if (Test.IntervalCode == Schedule.ScheduleIntervals.Weekly)
				Test.AddDay(Schedule.ScheduleDays.Sunday, false);
			else if (Test.IntervalCode == Schedule.ScheduleIntervals.Monthly)
				Test.AddDay(Schedule.ScheduleDays.Day1, false);
			}

		// Older profiles get an archive type based on destination: Native for local backups and
		// Zip for remote ones.
		if (b.m_Version < 20)
			{
			if (b.IsLocalBackup)
				b.DestSettings.ArchiveTypeCode = ArchiveTypes.Native;
			else
				b.DestSettings.ArchiveTypeCode = ArchiveTypes.Zip;
			}

		FileInformation f;
		// The legacy file list is re-added through AddFile and then nulled, so its items are not
		// migrated twice.
		ArrayList FileItems = b.SrcFiles.FileSet.m_pFileList;
		if (FileItems != null)
			{
			int i;

			for (i = 0; i < FileItems.Count; i++)
				{
				f = (FileInformation)FileItems[i];
				b.SrcFiles.FileSet.AddFile(f.FullName, skipAttributes, true);
				}
			b.SrcFiles.FileSet.m_pFileList = null;
			}
		}

	private void JobInfo_OnJobStatusEvent(object sender, JobStatusEventArgs args)
		{
		JobEventType ev = args.m_pJobStatus.m_JobEvent;
		int notify = 0;
		bool updateTransfer = true;
		bool send = false;
		Connection conn;

		// Without job status support, only backup completion notifications are forwarded.
		if (!Edition2.JobStatusSupport && ev != JobEventType.BackupOpNotify)
			return;

		switch (ev)
			{
			// The session id, start time, destination and transfer byte count are taken from the
			// controller's message service connection.
			case JobEventType.SessionStart:
				m_SessionInfo = new SessionInfo();
				if (ControllerExists)
					{
					ClientMessageService service = (ClientMessageService)m_pArchiveController.Connection;
					m_SessionInfo.m_SessionId = service.SessionId;
					DateTime start = service.SessionStartTime.DT;
					m_SessionInfo.m_SessionStartTimeUtc.DT = start.ToUniversalTime();
					m_SessionInfo.m_pHostName = DestSettings.ArchiveFullName;
					m_SessionInfo.m_pHostGuid = DestSettings.RemoteComputerGuid;
					conn = service.Connection;
					if (conn != null)
						m_SessionInfo.m_RawDataTransferBytes = conn.RawDataTransferBytes;
					}
				break;

			case JobEventType.SessionEnd:
				if (ControllerExists)
					{
					m_SessionInfo.m_SessionEndTimeUtc.DT = DateTime.UtcNow;
					conn = ((ClientMessageService)m_pArchiveController.Connection).Connection;
					if (conn != null)
						m_SessionInfo.m_RawDataTransferBytes = conn.RawDataTransferBytes;
					send = !DestSettings.IsLocalBackup;
					}
				break;

			case JobEventType.JobStart:
			case JobEventType.JobEnd:
				send = !DestSettings.IsLocalBackup;
				break;

			// Completion notifications are always sent, with the notify flag set and without
			// refreshing the transfer counters.
			case JobEventType.BackupOpNotify:
				notify = 1;
				updateTransfer = false;
				send = true;
				break;

			case JobEventType.FileStatus:
			case JobEventType.FileError:
				// File events for remote backups are sent only when no message has gone out for a
				// full overdue-updater period, because every send restarts that timer.
				send = !DestSettings.IsLocalBackup && m_pScheduleOverdueUpdater.Done;
				break;

			case JobEventType.ByteProgress:
			case JobEventType.FileProgress:
			case JobEventType.PhaseProgress:
				// Progress events for remote backups are limited to one per progress-updater
				// period.
				if (!DestSettings.IsLocalBackup && m_pProgressUpdater.Done)
					{
					m_pProgressUpdater.Restart();
					send = true;
					}
				break;
			}

		if (!send)
			return;

		m_pScheduleOverdueUpdater.RestartNow();

		if (ControllerExists && updateTransfer)
			{
			conn = ((ClientMessageService)m_pArchiveController.Connection).Connection;
			if (conn != null)
				m_SessionInfo.m_RawDataTransferBytes = conn.RawDataTransferBytes;
			}

		ProfileInfo info = new ProfileInfo(Title, ProfileGuid);
		info.m_ProfileStatus = ProfileSts;
		info.m_FilesTotalCount = TotalFileCount;
		info.m_FilesTotalSize = TotalSize;
		info.m_pDest = DestSettings.ArchivePath;
		info.m_pDestGuid = DestSettings.RemoteComputerGuid;
		info.m_pSchedDesc = m_pSchedule.GetScheduleSummaryStr();
		info.m_SchedInterval = (uint)m_pSchedule.IntervalCode;
		info.m_ActivationMethod = (uint)m_pSchedule.ActivationMethod;
		// GetBFL builds the change list if none exists, so sending a status message can trigger a
		// change list build.
		args.m_pJobStatus.m_pJobFileInfoNative = GetBFL().m_pStaleFileInfo;
		DateTime next = GetNextRunTime();
		info.m_NextRunTimeUtc.DT = next.ToUniversalTime();
		info.m_pNotificationSettings = Notifications;

		Msg_JobStatus msg = new Msg_JobStatus(m_SessionInfo, info, args.m_pJobStatus);
		msg.m_Notify = notify;

		// Without a registered callback, the message is built and then discarded.
		if (m_JobCompleteCallback != null)
			m_JobCompleteCallback(msg);
		}

	public int Version
		{
		get
			{
			return m_Version;
			}
		set
			{
			m_Version = value;
			}
		}

	public string ProfileGuid
		{
		get
			{
			return m_ProfileGuid;
			}

		set
			{
			m_ProfileGuid = value;
			}
		}

	public string Description
		{
		get
			{
			return (m_pDescription);
			}
		set
			{
			m_pDescription = value;
			}
		}

	/// <summary>
	/// Stored in the archive settings, so reads and writes go straight to DestSettings.
	/// </summary>
	public bool IsLocalBackup
		{
		set
			{
			m_pArchiveSettings.IsLocalBackup = value;
			}
		get
			{
			return m_pArchiveSettings.IsLocalBackup;
			}
		}

	public string ArchiveName
		{
		set
			{
			}
		}

	public string ArchivePath
		{
		get
			{
			return DestSettings.ArchivePath;
			}
		set
			{
			DestSettings.ArchivePath = value;
			}
		}

	public bool IsMediaNotification
		{
		get
			{
			return (m_pArchiveSettings.PromptToInsertMedia);
			}
		set
			{
			m_pArchiveSettings.PromptToInsertMedia = value;
			}
		}

	public bool IsManualBackup
		{
		get
			{
			// Derived from the schedule's activation method rather than stored separately, so it
			// is saved with the schedule.
			return m_pSchedule.ActivationMethod == Schedule.ScheduleActivationType.Manual;
			}

		set
			{
			Debug.Assert(m_pSchedule != null, "BackupProfile::set_IsManualBackup()");

			Schedule.ScheduleActivationType m;
			m = (value == false) ? Schedule.ScheduleActivationType.OnSchedule : Schedule.ScheduleActivationType.Manual;

			m_pSchedule.ActivationMethod = m;
			}
		}

	// Kept out of the file: the Schedule element holds the interval, and setting it here while
	// loading would reset the overdue notification settings read before it.
	[XmlIgnore]
	public string ScheduleInterval
		{
		get
			{
			Debug.Assert(m_pSchedule != null, "BackupProfile::get_ScheduleInterval()");

			return m_pSchedule.Interval;
			}
		set
			{
			Debug.Assert(m_pSchedule != null, "BackupProfile::set_ScheduleInterval()");

			m_pSchedule.Interval = value;

			TimeSpan iv = m_pSchedule.IntervalTime;

			m_pNotifications.SetOverdueDefaults(iv);
			}
		}

	public string ScheduleTime
		{
		get
			{
			return m_pSchedule.Time;
			}
		set
			{
			m_pSchedule.Time = value;
			}
		}

	[XmlIgnore]
	static public bool BackupsEnabled
		{
		// Static, so setting it to false affects every profile on its next CheckStatus pass.
		get
			{
			return (m_EnableBackups);
			}

		set
			{
			m_EnableBackups = value;
			}
		}

	[XmlIgnore]
	static public ArrayList ProfileList
		{
		get
			{
			// Returns the shared list itself; ToProfileArray gives callers a separate array.
			return m_ProfileList;
			}
		}

	[XmlIgnore]
	public BackupSrcSettings SrcFiles
		{
		get
			{
			return m_pSrcSettings;
			}
		}

	[XmlIgnore]
	public ArchiveSettings DestSettings
		{
		get
			{
			return m_pArchiveSettings;
			}
		}

	[XmlIgnore]
	public Schedule Sched
		{
		get
			{
			return m_pSchedule;
			}
		}

	[XmlIgnore]
	public NotificationSettings Notifications
		{
		get
			{
			return m_pNotifications;
			}
		}

	[XmlIgnore]
	public BackupAlgSettings Algorithm
		{
		get
			{
			return (m_pAlgSettings);
			}
		}

	[XmlIgnore]
	public bool Enabled
		{
		set
			{
			// Disabling immediately calls Stop with a disable request. Enabling only sets the
			// flag, and CheckStatus moves Disabled back to Idle on a later pass.
			m_EnabledState = value;

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_Enable(): Enable={0}", m_EnabledState.ToString());

			if (m_EnabledState == false)
				Stop(BackupRunStates.DisableRequest);
			}

		get
			{
			// Effective only when both the global switch and this profile's flag are true.
			bool b = BackupsEnabled;

			if (b)
				b = m_EnabledState;

			return b;
			}
		}

	[XmlIgnore]
	public string Name
		{
		get
			{
			return Title;
			}

		set
			{
			Title = value;
			}
		}

	/// <summary>
	/// Titles are presently backup profile names
	/// </summary>
	[XmlIgnore]
	public string Title
		{
		get
			{
			return m_pTitle;
			}
		set
			{
			m_pTitle = value;
			}
		}

	[XmlIgnore]
	public string ImageFileName
		{
		get
			{
			// Returns the first image that exists, checking .jpg, then .bmp, then .ico. If none
			// exists, the result is an empty string.
			string[] oPicTypes = new string[3] {".jpg", ".bmp", ".ico"};

			string name;
			int i;

			string s = string.Empty;
			for(i = 0; i < oPicTypes.Length; i++)
				{
				string pe = oPicTypes[i];

				name = CPath.SetExt(m_pTitle, pe);
				name = CPath.SetFileName(BackupProfile.GetProfileFolder(), name);
				if(FileIoManager.FileExists(name))
					{
					s = name;
					break;
					}
				}

			return s;
			}
		}

	[XmlIgnore]
	public string TotalLength
		{
		get
			{
			return (m_pSrcSettings.FileSet.GetTotalFileSizeStr());
			}
		}

	[XmlIgnore]
	public long TotalSize
		{
		get
			{
			return (SrcFiles.FileSet.GetTotalFileSize(false));
			}
		}

	[XmlIgnore]
	public long TotalFileCount
		{
		get
			{
			return (SrcFiles.FileSet.TotalFileCount);
			}
		}

	[XmlIgnore]
	public long ChangedFileCount
		{
		get
			{
			return (SrcFiles.FileSet.ChangedFileCount);
			}
		}

	[XmlIgnore]
	public ProfileStatus ProfileSts
		{
		get
			{
			ProfileStatus	sts = ProfileStatus.Invalid;

			try
				{
				// Get the current profile status
				string s = RegistryHelper.GetValueInSubKey(m_pTitle, "_ps");
				// A missing, empty or unparsable "_ps" value leaves the status Invalid.
				if (s.Length > 0)
					sts = (ProfileStatus)Convert.ToInt32(s);
				}
			catch (Exception)
				{
				}

			if (sts == ProfileStatus.Invalid)
				{
				// An Invalid status stores New in the registry, but this call still returns
				// Invalid; later reads return New.
				ProfileSts = ProfileStatus.New;
				}
			else // If profile status is at least Running and we charted more than 0 files to backup
				{
				// From Running upward, pending changed files make the profile Stale. Being overdue
				// by more than the error slots makes it StaleOverdue, which overrides Stale. A
				// changed result is written back to the registry.
				if (sts >= ProfileStatus.Running)
					{
					ProfileStatus c = sts;
					if (ChangedFileCount != 0)
						c = ProfileStatus.Stale;

					// This is based on the last accurate backup time and only synced when accessed by this property,
					// so all profiles still get checked without running a check against every profile status.
					if (m_pSchedule.GetDelinquency(m_pLastBackupTime) > OverdueErrorPeriodSlots)
						c = ProfileStatus.StaleOverdue;

					if (c != sts)
						{
						ProfileSts = c;
						sts = c;
						}
					}
				}
			return sts;
			}

		set
			{
			int n = (int)value;

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_ProfileSts(): {0}.", value.ToString());

			// Stored as the enum's integer value in text form under "_ps", in the subkey named
			// after the title.
			RegistryHelper.SetValueInSubKey(m_pTitle, new QProperty("_ps", n.ToString()));
			}
		}

	/// <param name="LoadIt">Read it from registry/old file.</param>
	public BackupRunStates get_RunState([MarshalAs(UnmanagedType.U1)] bool LoadIt)
		{
		return m_RunState;
		}

	[XmlIgnore]
	public BackupRunStates RunState
		{
		get
			{
			return get_RunState(false);
			}

		set
			{
			// The change is logged only when the value actually changes. The setter takes no lock
			// itself.
			if (value != m_RunState)
				{
				TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_RunState(): Profile: {0}, RunState:{1}->{2}", Name, m_RunState.ToString(), value.ToString());
				m_RunState = value;
				}
			}
		}

	/// <param name="LoadIt">Loads from registry if true</param>
	public DateTime get_BackupCompleteStartTime([MarshalAs(UnmanagedType.U1)] bool LoadIt)
		{
		if (LoadIt == true)
			{
			try
				{
				string s = RegistryHelper.GetValueInSubKey(m_pTitle, "BackupCompleteStartTime");

				// An empty value gives DateTime.MinValue, and so does a value that does not match
				// the registry date format.
				if (s.Length > 0)
					m_BackupCompleteStartTime = DateTime.ParseExact(s, m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
				else m_BackupCompleteStartTime = DateTime.MinValue;
				}
			catch (FormatException)
				{
				m_BackupCompleteStartTime = DateTime.MinValue;
				}
			}

		return m_BackupCompleteStartTime;
		}

	[XmlIgnore]
	public DateTime BackupCompleteStartTime
		{
		set
			{
			// The value is saved and then read back at once, so the cache holds it truncated to
			// whole seconds.
			string s = value.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_BackupCompleteStartTime(): set={0}.", s);

			RegistryHelper.SetValueInSubKey(m_pTitle, new QProperty("BackupCompleteStartTime", s));
			get_BackupCompleteStartTime(true);  // force to object here.
			}
		}

	/// <param name="LoadIt">load it from registry</param>
	public DateTime get_LastBackup([MarshalAs(UnmanagedType.U1)] bool LoadIt)
		{
		// Reloading also sets the file set's change reference time, which decides which files
		// count as modified.
		if (LoadIt == true)
			{
			try
				{
				string s = RegistryHelper.GetValueInSubKey(m_pTitle, "LastBackupTime");
				if (s.Length > 0)
					{
					m_pLastBackupTime = DateTime.ParseExact(s, m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
					}
				else m_pLastBackupTime = DateTime.MinValue;
				}
			catch (FormatException)
				{
				m_pLastBackupTime = DateTime.MinValue;
				}

			// This controls if the modified files are shown in the UI.
			SrcFiles.FileSet.ChangeReferenceTime = m_pLastBackupTime;
			}

		return m_pLastBackupTime;
		}

	[XmlIgnore]
	public DateTime LastBackup
		{
		set
			{
			string s = value.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);

			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_LastBackup(): set={0}.", s);

			// Writes through the registry and reloads, so the cache and ChangeReferenceTime stay
			// in step with the stored value.
			RegistryHelper.SetValueInSubKey(m_pTitle, new QProperty("LastBackupTime", s));
			get_LastBackup(true);  // force to object here.
			}
		}

	[XmlIgnore]
	public DateTime BackupStartTime
		{
		get
			{
			string s;
			DateTime nDT = DateTime.MinValue;

			try
				{
				// Read from the registry on every access, with no cached field. A missing or
				// malformed value gives DateTime.MinValue.
				s = RegistryHelper.GetValueInSubKey(m_pTitle, "BackupStartTime");
				if (s.Length > 0)
					{
					DateTime d = DateTime.ParseExact(s, m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);

					nDT = d;
					}
				}
			catch (FormatException)
				{
				}

			return nDT;
			}

		set
			{
			string s;

			DateTime d = DateTime.Now;
			s = d.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);

			RegistryHelper.SetValueInSubKey(m_pTitle, new QProperty("BackupStartTime", s));
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::set_BackupStartTime(): {0}.", s);
			}
		}

	[XmlIgnore]
	public bool IsInitialized
		{
		get
			{
			return (m_IsInitialized);
			}
		}

	[XmlIgnore]
	public CJobInfo JobInfo
		{
		get
			{
			return (m_JobInfo);
			}
		}

	[XmlIgnore]
	public bool Idle
		{
		get
			{
			bool b = false;

			// Scheduled counts as idle, since no job is running while the profile waits for its
			// trigger.
			if (RunState == BackupRunStates.Idle
				 || RunState == BackupRunStates.Scheduled)
				b = true;

			return b;
			}
		}

	[XmlIgnore]
	public bool IsRunning
		{
		get
			{
			bool b = (RunState == BackupRunStates.Running);

			return b;
			}
		}

	[XmlIgnore]
	public bool BackupIsRunning
		{
		get
			{
			if (RunState == BackupRunStates.Running)
				{
				// Only backup and purge jobs count; restore and view-archive jobs do not.
				if(this.JobInfo.JobAction == JobActions.Backup
					|| this.JobInfo.JobAction == JobActions.JAT_Purge)
					return true;
				}

			return false;
			}
		}

	[XmlIgnore]
	public bool ControllerExists
		{
		get
			{
			return (m_pArchiveController != null);
			}
		}

	[XmlIgnore]
	public bool IsRemoteBackup
		{
		get
			{
			bool b = !IsLocalBackup;
			return b;
			}
		}

	[XmlIgnore]
	public bool IsEffectiveRemoteBackup
		{
		get
			{
			byte	b;

			// A local backup counts as remote when the Mode_LocalHost setting is on.
			if(IsLocalBackup == true && (Settings.CurrentSettings.InternalSettings.Mode_LocalHost == false))
				b = 0;
			else b = 1;

			return (b != 0);
			}
		}

	// Tag not intended for persistence
	[XmlIgnore]
	public int Tag
		{
		get
			{
			return (m_Tag);
			}

		set
			{
			m_Tag = value;
			}
		}

	// time periods defined as multiples of the schedule interval
	private int OverdueWarningPeriodSlots
		{
		get
			{
			int Slots = Settings.OverdueWarningSlots;

			if (Slots == 0)
				{
				// A setting of 0 means the default of 3 intervals.
				Slots = 3;
				}

			return Slots;
			}
		}

	private int OverdueErrorPeriodSlots
		{
		get
			{
			int Slots = Settings.OverdueErrorSlots;

			if (Slots == 0)
				{
				// A setting of 0 means the default of 6 intervals, which is the threshold
				// GetErrorState and ProfileSts use for overdue errors.
				Slots = 6;
				}

			return Slots;
			}
		}

	// RefLastBackup (internal only used to store/read this date in the registry)
	private DateTime RefLastBackup
		{
		set
			{
			string s = value.ToString(m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);

			// Persists under "InitialRefBackupTime" and reloads the cache, so
			// m_RefTimeChangeLastBackup matches the stored, second-truncated value.
			RegistryHelper.SetValueInSubKey(m_pTitle, new QProperty("InitialRefBackupTime", s));
			get_InitialRefBackupTime(true);
			}
		}

	/// <param name="b">Loads from registry if true</param>
	private DateTime get_InitialRefBackupTime([MarshalAs(UnmanagedType.U1)] bool b)
		{
		if (b == true)
			{
			try
				{
				string s;

				s = RegistryHelper.GetValueInSubKey(m_pTitle, "InitialRefBackupTime");

				// An empty value gives DateTime.MinValue, and so does a value that does not match
				// the registry date format.
				if (s.Length > 0)
					m_RefTimeChangeLastBackup = DateTime.ParseExact(s, m_pDateTimeRegistryStr, System.Globalization.DateTimeFormatInfo.InvariantInfo);
				else m_RefTimeChangeLastBackup = DateTime.MinValue;
				}
			catch (FormatException)
				{
				m_RefTimeChangeLastBackup = DateTime.MinValue;
				}
			}

		return m_RefTimeChangeLastBackup;
		}
	}
