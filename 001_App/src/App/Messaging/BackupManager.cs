/*
 * Coordinates the application's backup profiles. The constructor loads the profiles, starts the
 * wake and keep-awake timers, publishes itself through Manager2, connects data services and the
 * update link, and shows the sign-in prompt. Profile edits save to disk, reload the stored copy
 * and swap it into the shared BackupProfile.ProfileList while holding m_ProfileGridAddLock;
 * lookups walk that same list by index or by guid. Run, stop, purge and view requests first ask
 * for the backup media when needed. IsFrozen, driven by a static sleep flag and a pause timer,
 * suppresses licence queries, status reports and the start of a run.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Win32Call;

namespace App.Messaging
{
    /// <summary>
    /// Used to manage backup profiles and commands.
    /// </summary>
    partial class BackupManager
    {
        private static BackupManager m_hManager = null;       // this instance
        /// <summary>
        /// Static, so every instance shares it; it guards edits to BackupProfile.ProfileList, the
        /// guid lookup in ProfileByGuid and additions to m_alMsgModProcCodes.
        /// </summary>
        private static object m_ProfileGridAddLock = new object();
        public int MsgBaseId;

        private string m_sSelectedProfileGuid;
        /// <summary>
        /// Profile guids queued by RequestExecution2 for execution; it is only changed under
        /// m_ProfileGridAddLock.
        /// </summary>
        private ArrayList m_alMsgModProcCodes;
        /// <summary>
        /// Wrapped with Queue.Synchronized in the constructor, so EnqueueKey may be called from any
        /// thread.
        /// </summary>
        private Queue m_hBackupProfileProcCodes;
        private ServerLink m_hUpdater;
        private string m_sUpdateFileName;
        /// <summary>
        /// Limits how often SetWakeupTime2 does its work: it only proceeds once this 30 s countdown
        /// is done, and then restarts it.
        /// </summary>
        private CountdownTimer m_hWakeHoldOff;
        /// <summary>
        /// While this 180 s countdown is still running, SetWakeupTime2 asks the system to stay
        /// awake.
        /// </summary>
        private CountdownTimer m_hKeepAwakeTimer;
        private CountdownTimer m_hRunnerKeepAwakeTimer;
        private CountdownTimer m_hStopManager;
        private static bool m_bSleepFlag = false;
        /// <summary>
        /// While this countdown is not done, IsFrozen reports true.
        /// </summary>
        private static CountdownTimer m_hOperationPauseUpdates = new CountdownTimer();
        /// <summary>
        /// Starts at MinValue, so the first nag check finds more than 26 hours elapsed.
        /// </summary>
        private static DateTime m_LastNagTime = DateTime.MinValue;
        public static WTimer WakeupTimer = null;
        /// <summary>
        /// Last wake time handed to WakeupTimer; SetWakeupTime2 compares against it so an unchanged
        /// time is not scheduled again.
        /// </summary>
        public static DateTime nextWakeTime = DateTime.MinValue;
        
        public static BackupManager Manager2
        {
            // Asserts in debug builds and throws MyAppException 5100 in every build when no
            // instance has been assigned yet.
            get
            {
                Debug.Assert(m_hManager != null, "Manager::Mgr(): not set.");
                if (m_hManager == null)
                    throw new MyAppException(5100, "Manager not initialized");
                return m_hManager;
            }
            set { m_hManager = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="MsgBaseId_InternalCmds"></param>
        public BackupManager(int MsgBaseId_InternalCmds)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::Manager(): Entry.");
            new QEventLog(AppEnvironment.AppName, TraceLog.AppSwitch).LogEvent(EventLogEntryType.Information, 
                1, 400, "Starting application");
            this.MsgBaseId = MsgBaseId_InternalCmds;
            m_sSelectedProfileGuid = String.Empty;

            // Intialization.
            m_hBackupProfileProcCodes = Queue.Synchronized( new Queue());
            m_alMsgModProcCodes = new ArrayList();

			// LoadBackupProfiles2 asserts that ProfileList is still empty, so it has to run before
			// anything adds profiles.
			LoadBackupProfiles2();
            WakeupTimer = null;
            
            // Set active object timers.
            m_hWakeHoldOff = new CountdownTimer(30000u, false);
            m_hKeepAwakeTimer = new CountdownTimer(180000u, false);
            // KeepAwakeTime is multiplied by 60000 to get milliseconds, with a floor of 300000 (5
            // minutes); for example 2 gives 120000, which is raised to 300000, while 10 gives
            // 600000.
            uint ms = (UInt32)Math.Max(300000, Settings.KeepAwakeTime * 60000);
            m_hRunnerKeepAwakeTimer = new CountdownTimer((double)ms);

            // Assigned before the data-services object and the configuration calls below, so
            // anything they reach through Manager2 finds this instance instead of the "not
            // initialized" exception.
            BackupManager.Manager2 = this;

            DataServices.DSManager = new DataServices(new DataServices.DataServiceCallback(DataStationManagerConnectCallback));

            // Configure app.
            this.CheckLicenseReminder(UserManager.SignInPrompt.Normal);
            this.ApplyHostMode();
            this.PopulateProfileNames();

            // Updater object callbacks.
            ServerLinkCallbacks hCallbacks = new ServerLinkCallbacks();
            hCallbacks.VersionInfoHandler = new ServerLink.VersionInfoCallback(GetVersionInfo);
            hCallbacks.UpdateCheckHandler = new ServerLink.UpdateCheckCallback(ShouldUpdate);
            hCallbacks.UpdateReadyHandler = new ServerLink.UpdateReadyCallback(OnUpdateReady);
            m_hUpdater = new ServerLink(hCallbacks);
            m_sUpdateFileName = String.Empty;

            // The 10-second countdown is built with CountdownTimer.SecondsToMsec.
            m_hStopManager = new CountdownTimer((uint)CountdownTimer.SecondsToMsec(10), true);
        }

        /// <summary>
        /// LoadBackupProfiles()
        /// </summary>
        public void LoadBackupProfiles2()
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::LoadBackupProfiles(): Entry.");
            Debug.Assert(BackupProfile.ProfileList.Count == 0,"Manager::LoadBackupProfiles()");
            try
            {
               // A MyAppException during loading is shown to the user and not rethrown, so
               // construction carries on with whatever profiles were loaded.
               BackupProfile.LoadProfiles();
            }
            catch (MyAppException e)
            {
                MessageBox.Show(e.Message,"Profile Load Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::LoadBackupProfiles(): Exit.");  
        }

        /// <summary>
        /// Update a BackupProfile.
        /// </summary>
        /// <param name="profile"></param>
        public BackupProfile SaveProfile(BackupProfile profile)
        {
            // Save profile to disk.
            profile.Save(null);
            // Load it back from the disk because format errors that cause additional
            // validation are resolved in the Load() section.
            BackupProfile temp = BackupProfile.Load(profile.Title,true);

            Monitor.Enter(m_ProfileGridAddLock);

            int index;
            if (Edition2.EnbMultipleProfiles)
            {
                // Lookup the profile in the profilelist by name.
                for (index = 0; index < BackupProfile.ProfileList.Count; index++)
                {
                    if (String.Compare(ProfileByIndex(index).Name, temp.Name, true) == 0)
                    {
                        BackupProfile.ProfileList.RemoveAt(index);
                        BackupProfile.ProfileList.Insert(index, temp);
                        break;
                    }
                }
                // The loop reaches Count only when no name matched, because a match breaks out
                // first.
                if (index == BackupProfile.ProfileList.Count)
                {
                    // New profile
                    BackupProfile.ProfileList.Add(temp);
                }
            }
            else
            {
                BackupProfile.ProfileList.Clear();
                BackupProfile.ProfileList.Add( temp );
            }

            // Resort profiles
            ProfileComparer pc = new ProfileComparer();
            // Sorting happens inside the lock, so other lookups never see the list half sorted.
            BackupProfile.ProfileList.Sort( pc );

            Monitor.Exit(m_ProfileGridAddLock);

            return temp;
        }
        
        /// <summary>
        /// oldProfileName is used as a guid here, both for ProfileByGuid and for the indexer. When
        /// the name changes (compared case-insensitively), the old profile is deleted by its name;
        /// otherwise its history is merged from newProfile. Either way newProfile is saved with the
        /// old profile as reference, reloaded by its new name, and stored at the old profile's
        /// index.
        /// </summary>
        public void UpdateBackupProfile2(String oldProfileName, BackupProfile newProfile)
        {
            // Copy the old profile to the tempprofile, prior to updates, and delete profile
            // if not needed.
            BackupProfile tempBackupProfile = ProfileByGuid(oldProfileName);
            if( String.Compare( newProfile.Name, tempBackupProfile.Name, true ) != 0 )
            {
                // Delete the profile
                BackupProfile.DeleteProfile( tempBackupProfile.Name );
            }
            else
            {
                // Update History
                tempBackupProfile.UpdateHistory(newProfile);
            }

            newProfile.Save(tempBackupProfile);
            
            BackupProfile tmpProfile = BackupProfile.Load(newProfile.Name, true);
            
            Monitor.Enter(m_ProfileGridAddLock);

            int index;
            index = this[oldProfileName];
            // The indexer returns -1 for an unknown guid, and the ArrayList setter would then
            // throw ArgumentOutOfRangeException.
            BackupProfile.ProfileList[index] = tmpProfile;

            Monitor.Exit(m_ProfileGridAddLock);

            Debug.Assert(String.Compare(tempBackupProfile.ProfileGuid, tmpProfile.ProfileGuid) == 0, "Manager::UpdateBackupProfile(): guids differ");
           
        }


        /// <summary>
        /// Returns true only if a valid archive exists and viewer is able to launch.
        /// </summary>
        /// <param name="pProfileGuid"></param>
        /// <returns></returns>
        public bool ViewBackupArchive(string pProfileGuid)
        {
            bool bRes;
            // Opens the viewer only when ConfirmMediaAvailable agrees, so a cancelled media prompt
            // returns false without touching the archive.
            BackupProfile currBUP = this.ProfileByGuid(pProfileGuid);
            if (ConfirmMediaAvailable(currBUP))
            {
                currBUP.ViewArchive();
                bRes = true;
            }
            else
            {
                bRes = false;
            }
			
            return bRes;
        }

        /// <summary>
        /// Terminate
        /// </summary>
        public void Terminate2()
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::Terminate().");
 
            // Shutdown order: the state is set to Off first, then connections, the data-station
            // host link, the session manager and the registry flush are closed, and the exit event
            // is logged last.
            SetCurrentState(ChangeState.Off);
            ConnectionManager.Terminate();
            DataServices.DSManager.DisconnectHost();
            BackupMessageHandler.ShutdownSessionManager();
            ClientCommands.FlushRegistry();

            new QEventLog(AppEnvironment.AppName, TraceLog.AppSwitch).LogEvent(EventLogEntryType.Information,
                1, 401, "Exiting application");
        }


        /// <summary>
        /// Restore files from the archive of the requested profile.
        /// </summary>
        /// <param name="pReq">Restore request.</param>
        public void RestoreFiles3(ArchiveRequestInfo pReq)
        {
            // ProfileByGuid returns null for an unknown guid outside debug builds, and the call on
            // currBUP then fails.
            BackupProfile currBUP = this.ProfileByGuid(pReq.pProfileGuid);
            currBUP.RestoreFiles(pReq);
        }


        /// <summary>
        /// Purge an archive based on the purge settings.
        /// </summary>
        /// <param name="pProfileGuid"></param>
        /// <param name="pPurgeSettings"></param>
        public BackupProfile PurgeBackupArchive(string pProfileGuid, QPurgeSettings pPurgeSettings)
        {
            // Stays null when the user cancels the media prompt, and that null is what the caller
            // gets.
            BackupProfile retProfile = null;
            BackupProfile currBUP = this.ProfileByGuid(pProfileGuid);
            if (ConfirmMediaAvailable(currBUP))
            {
                // Don't call profile method in this case because we want to 
                // avoid writing out the purge settings.
                retProfile = BackupProfile.Load(currBUP.Name,false);
                retProfile.DestSettings.PurgeSettings = pPurgeSettings;
                retProfile.PurgeArchive();
            }
            return retProfile;
        }

        /// <summary>
        /// Obtain data station host mode from persistent storage and set it.
        /// </summary>
        public void ApplyHostMode()
        {
            // Set host mode.
            ConnectionManager.SetListening(Settings.HostMode);
        }

        /// <summary>
        /// Schedule the system wake-up for the next scheduled backup.
        /// </summary>
        public void SetWakeupTime2()
        {
            DateTime wakeupTime = DateTime.MinValue;
            try
            {
                // Does nothing while the 30 s hold-off runs or when waking the system is turned
                // off.
                if (m_hWakeHoldOff.Done && Settings.WakeSystem)
				{
                    m_hWakeHoldOff.RestartNow();
                    if (!m_hKeepAwakeTimer.Done)
                        MiscWin32.SetThreadExecState(ThreadExecStates.EXECSTATE_SYSTEM_REQUIRED);
                    // Picks the wake time. The first scheduled profile's next run is taken even if
                    // it is already past; a later profile replaces it only when it is earlier and
                    // still in the future. Errors from a single profile are ignored, so one bad
                    // schedule does not stop the scan.
                    for (int i = 0; i < BackupProfile.ProfileList.Count; ++i)
                    {
                        BackupProfile backup = this.ProfileByIndex(i);
                        if (backup.RunState == BackupRunStates.Running)
                        {
                            // A running backup keeps the system awake when KeepSystemAwake is set,
                            // or until the runner keep-awake countdown is done.
                            if (Settings.KeepSystemAwake || !m_hRunnerKeepAwakeTimer.Done)
                                MiscWin32.SetThreadExecState(ThreadExecStates.EXECSTATE_SYSTEM_REQUIRED);
                        }
                            
                        try
                        {
                            if (!backup.IsManualBackup)
                            {
                                DateTime nextDate = backup.GetNextRunTime();

                                if (wakeupTime == DateTime.MinValue)
                                    wakeupTime = nextDate;
                                else if (wakeupTime > nextDate)
                                {
                                    if (nextDate > DateTime.Now)
                                        wakeupTime = nextDate;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (wakeupTime > DateTime.MinValue)
                    {
                        // Worked case: at 10:00 with next runs 09:00 then 11:00, 09:00 is kept
                        // because 11:00 is not earlier, and being past it is replaced by 10:30.
                        // With 12:00 then 11:00, 11:00 wins and the timer fires at 10:58:30.
                        if (wakeupTime < DateTime.Now)
                        {
                            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::SetWakeupTime(): nextDate={0} is before now, NextWakeTime={1}", wakeupTime.ToString(), nextWakeTime.ToString());
                            wakeupTime = DateTime.Now.AddMinutes(30);
                        }
                        if (nextWakeTime != wakeupTime)
                        {
                            nextWakeTime = wakeupTime;
                            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::SetWakeupTime():Wake up computer at: {0}", nextWakeTime.ToString());
                            // Negative Offset - this allows us to do a scan, if there is something
                            // we would need to do (since this would be associated with a backup)
                            if (WakeupTimer == null)
                            {
                                // Fires 90 seconds before the chosen time; the timer is created
                                // once and then re-armed with SetTimer.
                                WakeupTimer = new WTimer(nextWakeTime.AddSeconds(-90.0));
                            }
                            else
							{
                                WakeupTimer.SetTimer(nextWakeTime.AddSeconds(-90.0));
							}
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Error, "Manager::SetWakeupTime():Error scheduling wake-up time- " + e.Message);
            }
        }

        /// <summary>
        /// Add a key code to the processing queue.
        /// </summary>
        /// <param name="c">char</param>
        public void EnqueueKey(char c)
        {
            // add to the message queue
            m_hBackupProfileProcCodes.Enqueue(c);
        }

        /// <summary>
        /// Intercept a manual run request: stop the backup if it is running, trigger
        /// the schedule in scheduled mode, otherwise request execution.
        /// </summary>
        /// <param name="pProfileGuid">Profile guid.</param>
        /// <param name="ScheduledMode">True to trigger the profile's schedule.</param>
        /// <returns>True</returns>
        public bool ManualBackupRequest2(string pProfileGuid, bool ScheduledMode)
        {
            // Acts as a toggle: a running profile is stopped. A scheduled profile in scheduled
            // mode is triggered through its schedule callback, and any other case is queued with
            // RequestExecution2. The result is always true.
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::ManualBackupRequest()");

            BackupProfile currBUP = this.ProfileByGuid(pProfileGuid);
            if (currBUP.IsRunning)
            {
                StopBackup2(currBUP);
            }
            else if (ScheduledMode && !currBUP.IsManualBackup)
			{
                currBUP.ScheduleTriggerCallback(null);
            }
            else
            {
                RequestExecution2(pProfileGuid);
            }
			
            return true;
        }

        /// <summary>
        /// Get the evaluation registration code.
        /// </summary>
        /// <returns>string</returns>
        public string GetEvalLicense2()
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::GetEvalLicense().");

            // Returns an empty string when frozen. Otherwise the request carries a CRC32 of the
            // machine UUID and the code comes from the data-services reply.
            string ret_EvalCode = "";
			if (!IsFrozen)
			{
                Msg_LicenseRequest registrationmsg = new Msg_LicenseRequest();

                registrationmsg.UuidCrc = QCrc.CRC32(GetMachineUUID());

                registrationmsg = DataServices.DSManager.GetLicense_NoLic(registrationmsg);
                ret_EvalCode = registrationmsg.pRegCode;
			}
            return ret_EvalCode;
        }

        /// <summary>
        /// Query the version and reset the cached account data.
        /// </summary>
        public void RefreshLicenseData()
        {
            DataServices.DSManager.TSQueryVersion();
            HostManager.InvalidateAccountInfo();
            HostManager.ResetMachineInfoTimer();
        }

        /// <summary>
        /// Returns relative data station login account data to caller.
        /// </summary>
        /// <returns></returns>
        public Msg_AccountInfo GetAccountInfo2()
        {
            // Get branding info from remote service and use it to modify default.
            Msg_AccountInfo pAccountInfoMsg = HostManager.GetAccountInfo();
            // The AppTitle setting is updated only from valid remote branding. A null reply or
            // invalid branding is replaced by a new message filled with local defaults, so the
            // caller never gets null.
            if ((pAccountInfoMsg != null) && (pAccountInfoMsg.m_pBrandingInfo.IsValid()))
            {
                Settings.CurrentSettings.AppTitle = pAccountInfoMsg.m_pBrandingInfo.m_pAppTitle;
            }
            else
            {
                pAccountInfoMsg = new Msg_AccountInfo();
                pAccountInfoMsg.m_pBrandingInfo.m_pAppTitle = AppEnvironment.AppName;
                pAccountInfoMsg.m_pBrandingInfo.m_pTitleBar = Edition2.FullAppAndEditionName;
                pAccountInfoMsg.m_pBrandingInfo.m_pAboutText = pAccountInfoMsg.m_pBrandingInfo.m_pTitleBar;
                pAccountInfoMsg.m_pBrandingInfo.m_pRegistrationUrl = Settings.GetDSUrl(TSWebLinkT.TSWL_Register);
                pAccountInfoMsg.m_pBrandingInfo.m_pSupportUrl = "www.backupvendor.example/support";
            }

            Debug.Assert(pAccountInfoMsg != null, "Manager::GetAccountInfo()");
            return pAccountInfoMsg;
        }

        protected bool RunBackup2(string pProfileGuid)
        {
            BackupProfile currBUP;
            bool bRes = false;

            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::RunBackup()");

                // Returns true only when a run was started. An already running profile is left
                // alone and gives false; a declined media prompt cancels the profile and also
                // gives false.
                currBUP = this.ProfileByGuid(pProfileGuid);

                // Start run if not running.
                if (!currBUP.IsRunning)
                {
                    if (ConfirmMediaAvailable(currBUP))
                    {
                        bRes = true;
                        RunNow3(currBUP);
                    }
                    else
                    {
                        // Backup operation canceled.
                        currBUP.Stop(BackupRunStates.CancelRequest);
                    }
                }
                // else, No op if running...
            return bRes;
        }

        /// <summary>
        /// A backup may start unless another running backup uses the same destination.
        /// </summary>
        protected bool CanStartBackup(string pProfileGuid)
        {
            bool bRes = true;
            BackupProfile currBUP = this.ProfileByGuid(pProfileGuid);
            for (int i = 0; i < BackupProfile.ProfileList.Count; ++i)
            {
                BackupProfile other = this.ProfileByIndex(i);
                // Only other running profiles count. Two local backups always conflict. A
                // non-local backup conflicts with any running profile whose DestSettings are equal
                // by Equals(other, true), while a local backup does not conflict with running
                // non-local ones.
                if (!other.GuidMatch(pProfileGuid) && other.IsRunning)
                {
                    if (currBUP.IsLocalBackup)
                    {
                        if (other.IsLocalBackup)
                        {
                            bRes = false;
                            break;
                        }
                    }
                    else if (currBUP.DestSettings.Equals(other.DestSettings, true))
                    {
                        bRes = false;
                        break;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Ask the user to insert the backup media when needed; false if canceled.
        /// </summary>
        protected bool ConfirmMediaAvailable(BackupProfile pProfile)
        {
            bool bRes = true;
            // A prompt is shown when the destination asks for it, or when a local backup's archive
            // drive is not available; the '*' in the message text is replaced by the profile
            // title. Only Cancel makes the result false.
            if (pProfile.DestSettings.PromptToInsertMedia || (pProfile.IsLocalBackup && !CPath.DriveAvailable(pProfile.ArchivePath)))
            {
                if (MessageBox.Show(ResourceLookup.GetResourceString("").Replace("*", pProfile.Title), ResourceLookup.GetResourceString("media_ntfn_title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    bRes = false;
                }
            }
            return bRes;
        }

        protected void StopBackup2(BackupProfile profile)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::StopBackup()");
            profile.Stop(BackupRunStates.CancelRequest);
        }

        protected void PopulateProfileNames()
        {
            // The titles of all profiles in order are passed to RegistryHelper.CleanupKeys2.
            string[] names = new string[BackupProfiles.Count];
            for (int i = 0; i < BackupProfiles.Count; ++i)
            {
                names[i] = this.ProfileByIndex(i).Title;
            }
            RegistryHelper.CleanupKeys2(names);
        }

        protected void DumpState2()
        {
            for (int i = 0; i < BackupProfile.ProfileList.Count; ++i)
            {
                BackupProfile profile = this.ProfileByIndex(i);
                BackupRunStates state = profile.RunState;
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::DumpState(): Backup[{0}] RunState:{1}", profile.Name, state.ToString());
            }
        }

        protected void RunNow3(BackupProfile profile)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::RunNow().");
            // The nag check comes before the run. The loop then blocks the calling thread in 100
            // ms steps until IsFrozen clears, so the run never starts while frozen.
            this.CheckLicenseReminder(UserManager.SignInPrompt.Nag);
            while (IsFrozen)
            {
                Thread.Sleep(100);
            }
            profile.RunNow();
        }

        /// <summary>
        /// Show the sign-in prompt; the nag prompt only for trial editions, at most once
        /// every 26 hours and once 45 days have passed since the first run.
        /// </summary>
        protected void CheckLicenseReminder(UserManager.SignInPrompt prompt)
        {
            bool bShow = false;
            if (prompt == UserManager.SignInPrompt.Nag)
            {
                // The nag prompt applies only to trial editions with backups enabled.
                if (License.CurLicense.EditionCode == Edition.Trial && BackupProfile.BackupsEnabled)
                {
                    bool bDue = true;
                    // An empty first-run value leaves bDue true, so the nag may show at once.
                    string sFirstRun = RegistryHelper.GetValue("_fr");
                    if (sFirstRun.Length > 0)
                    {
                        DateTime firstRun;
                        try
                        {
                            firstRun = DateTime.ParseExact(sFirstRun, QDateTime.DateOnlyFormatStr, DateTimeFormatInfo.InvariantInfo);
                        }
                        catch (FormatException e)
                        {
                            string msg = String.Format("Invalid format: {0} Exception: {1}", sFirstRun, e.Message);
                            new MyAppException(3030, msg);
                            // An unparsable first-run value is cleared, and MinValue is used,
                            // which makes the elapsed days far above 45, so the nag is due.
                            RegistryHelper.SetValue(new QProperty("_fr", String.Empty));
                            firstRun = DateTime.MinValue;
                        }
                        // For example, a first run 40 days ago gives 40, which is not due; 45 or
                        // more days is.
                        bDue = (DateTime.Now - firstRun).Days >= 45;
                    }
                    if (bDue && (DateTime.Now - m_LastNagTime).TotalHours >= 26.0)
                        bShow = true;
                }
            }
            else if (prompt == UserManager.SignInPrompt.Normal)
            {
                bShow = true;
            }

            if (bShow)
            {
                // Showing a Normal prompt also resets the nag clock, so a nag follows no sooner
                // than 26 hours later.
                m_LastNagTime = DateTime.Now;
                UserManager.ShowLoginDialog2(prompt, false);
            }
        }

        protected bool RequestExecution2(string pProfileGuid)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::RequestExecution()");
            // The lookup result is not used; in debug builds the call asserts that the guid names
            // a known profile.
            this.ProfileByGuid(pProfileGuid);
            Monitor.Enter(m_ProfileGridAddLock);
            m_alMsgModProcCodes.Add(pProfileGuid);
            Monitor.Exit(m_ProfileGridAddLock);
            return true;
        }

        protected void ReportBackupStats(Msg_BackupStats stats)
        {
            // Reports are skipped while frozen, and ServiceException from the send is swallowed,
            // so reporting never interrupts a backup. The same holds for ReportJobStatus.
            if (!IsFrozen)
            {
                try
                {
                    DataServices.DSManager.SendBackupStats(stats);
                }
                catch (ServiceException)
                {
                }
            }
        }

        protected void ReportJobStatus(Msg_JobStatus status)
        {
            if (!IsFrozen)
            {
                try
                {
                    DataServices.DSManager.SendJobStatus(status);
                }
                catch (ServiceException)
                {
                }
            }
        }

        protected Msg_VersionInfo GetVersionInfo()
        {
            return HostManager.GetVersionInfo();
        }

        protected bool ShouldUpdate()
        {
            // The update link is always told to go ahead with an update.
            return true;
        }

        protected bool OnUpdateReady(string pDownloadFileName)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::UpdateReadyCallback(): Download {0} is ready.", pDownloadFileName);
            // The downloaded file name is kept for UpdateFileName.
            m_sUpdateFileName = pDownloadFileName;
            return true;
        }


        // Used to access profiles according to an index (view the profile viewer settings).
        public BackupProfile ProfileByIndex(int i)
        {
            // The range check only asserts in debug builds; an index out of range still reaches
            // the ArrayList, which throws.
            if ((i < 0) || (i >= BackupProfile.ProfileList.Count))
            {
                Debug.Assert(false, "Manager::get_Profile(): index out of range.");
            }
            return (BackupProfile)BackupProfile.ProfileList[i];
        }

        public BackupProfile ProfileByGuid(string pProfileGuid)
        {
            Debug.Assert(SizeFormatter.IsNotEmpty(pProfileGuid), "Manager::get_ProfileAt(): no guid.");
            int i;
            BackupProfile ret = null;

            // Searches under m_ProfileGridAddLock with a case-sensitive guid comparison and
            // returns the first match. An unknown guid gives null, after a debug assert.
            Monitor.Enter(m_ProfileGridAddLock);
            for (i = 0; i < BackupProfile.ProfileList.Count; ++i)
            {
                if (String.Compare(ProfileByIndex(i).ProfileGuid, pProfileGuid,false) == 0)    // must compare case
                {
                    ret = ProfileByIndex(i);
                    break;
                }
            }
            Monitor.Exit(m_ProfileGridAddLock);


            Debug.Assert(ret!= null, "Manager::get_ProfileAt(): profile not found.");
            return ret;
        }

        [System.Runtime.CompilerServices.IndexerName("ProfileIndexAt")]
        public int this[string pProfileGuid]
        {
            get
            {
                // Lookups.
                int i;
                // Returns the list position of the first case-sensitive guid match, or -1 when
                // none matches. It takes no lock itself; UpdateBackupProfile2 calls it while
                // holding m_ProfileGridAddLock.
                int ret = -1;
                for (i = 0; i < BackupProfile.ProfileList.Count; ++i)
                {
                    if (String.Compare(ProfileByIndex(i).ProfileGuid, pProfileGuid, false) == 0)
                    {
                        ret = i;
                        break;
                    }
                }
                Debug.Assert(ret >= 0, "Manager::get_ProfileIndexAt(): profile not found.");
                return ret;
            }
        }

		public string SelectedProfileGuid
		{
			get
			{
                // Reading an empty selection asserts in debug builds and returns the empty string
                // otherwise.
                Debug.Assert(m_sSelectedProfileGuid.Length > 0, "Manager::get_SelectedProfileGuid(): no guid.");
                return m_sSelectedProfileGuid;
			}
			// null clears the selection.
			set { m_sSelectedProfileGuid = (value != null) ? value : String.Empty; }
		}


        public BackupProfile SelectedProfile
        {
            get
            {
                Debug.Assert(m_sSelectedProfileGuid.Length > 0, "Manager::get_SelectedProfile(): no guid.");
                return this.ProfileByGuid(m_sSelectedProfileGuid);
            }
		}

        public bool IsFrozen
        {
            get
            {
                bool ret = false;
                // Frozen while the sleep flag is set or the pause countdown is still running; only
                // the frozen state is traced.
                if (SleepFlag)
                    ret = true;
                else
                    ret = !m_hOperationPauseUpdates.Done;
                if (ret)
                    TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Max, "Manager::get_IsFrozen(): {0}.", ret.ToString());
                return ret;
            }
        }


        public bool DSReady
        {
            get { return DataServices.DSManager.Ready; }
        }

        public bool UserSignedIn
        {
            get { return DataServices.DSManager.IsSignedIn; }
        }

		// Get the collection of backup profiles.
		public ArrayList BackupProfiles
		{
			// Returns the shared static list itself, so changes made through it reach ProfileList
			// directly.
			get { return BackupProfile.ProfileList; }
		}

        private static bool SleepFlag
        {
            get { return m_bSleepFlag; }
            set
            {
                m_bSleepFlag = value;
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::set_SleepFlag(): {0}", m_bSleepFlag.ToString());
            }
        }
        
        // Get file name of downloaded installation file, if any.
        public string UpdateFileName
        {
            get { return m_sUpdateFileName; }
        }
    }
}
