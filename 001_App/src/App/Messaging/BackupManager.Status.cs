using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace App.Messaging
{
    /// <summary>
    /// The manager's periodic pass and the switching of profiles and backups.
    /// </summary>
    partial class BackupManager
    {
        /// <summary>
        /// One pass of the refresh thread: hands the manager's callbacks to new profiles, starts the
        /// queued manual requests, lets the profiles on an arrived destination drive run, checks
        /// every profile's state and schedule, steps the update link while no backup runs, and
        /// keeps the wake-up timer current.
        /// </summary>
        public void CheckStatus()
        {
            if (IsFrozen)
                return;

            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Max, "Manager::CheckStatus(): Entry.");

            BackupProfile[] profiles = GetProfileArray();
            for (int i = 0; i < profiles.Length; ++i)
            {
                InitProfile(profiles[i]);
            }

            // Manual requests. One whose destination another running backup uses waits in the
            // queue.
            ArrayList requests;
            Monitor.Enter(m_ProfileGridAddLock);
            requests = new ArrayList(m_alMsgModProcCodes);
            m_alMsgModProcCodes.Clear();
            Monitor.Exit(m_ProfileGridAddLock);
            foreach (string pProfileGuid in requests)
            {
                if (CanStartBackup(pProfileGuid))
                {
                    if (RunBackup2(pProfileGuid))
                        m_hRunnerKeepAwakeTimer.RestartNow();
                }
                else
                {
                    Monitor.Enter(m_ProfileGridAddLock);
                    m_alMsgModProcCodes.Add(pProfileGuid);
                    Monitor.Exit(m_ProfileGridAddLock);
                }
            }

            // Arrived drives: the profiles that back up on media arrival and whose tagged archive
            // is on the drive.
            while (m_hBackupProfileProcCodes.Count > 0)
            {
                char cDrive = (char)m_hBackupProfileProcCodes.Dequeue();
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::CheckStatus(): drive {0} arrived.", cDrive.ToString());
                for (int i = 0; i < profiles.Length; ++i)
                {
                    BackupProfile profile = profiles[i];
                    if (profile.IsAutoActivateProfile()
                        && Char.ToUpper(CPath.GetDriveLetter(profile.ArchivePath)) == Char.ToUpper(cDrive)
                        && MediaTagMatches(profile))
                    {
                        profile.CheckStatus(cDrive);
                    }
                }
            }

            bool bRunning = false;
            for (int i = 0; i < profiles.Length; ++i)
            {
                BackupProfile profile = profiles[i];
                // A finished backup tags its media, so the device is known when it arrives again.
                if (profile.RunState == BackupRunStates.RunComplete && profile.IsAutoActivateProfile()
                    && profile.JobInfo.JobAction == JobActions.Backup)
                {
                    WriteMediaTag(profile);
                }
                profile.CheckStatus((char)0);
                if (profile.IsRunning)
                    bRunning = true;
            }

            if (!bRunning)
                m_hUpdater.CheckStatus();

            SetWakeupTime2();
        }

        /// <summary>
        /// Turns all backups on or off. Off stops every profile's schedule and any running backup;
        /// on leaves it to CheckStatus to schedule the profiles again.
        /// </summary>
        /// <param name="bEnable">true to enable</param>
        public void EnableBackups(bool bEnable)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::EnableBackups(): {0}", bEnable.ToString());
            BackupProfile.BackupsEnabled = bEnable;
            if (!bEnable)
            {
                BackupProfile[] profiles = GetProfileArray();
                for (int i = 0; i < profiles.Length; ++i)
                {
                    profiles[i].Stop(BackupRunStates.DisableRequest);
                }
            }
        }

        /// <summary>
        /// Drops a profile and deletes its file, its history and its image.
        /// </summary>
        /// <param name="pProfileGuid">profile guid</param>
        public void RemoveBackupProfile(string pProfileGuid)
        {
            BackupProfile profile = this.ProfileByGuid(pProfileGuid);
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::RemoveBackupProfile(): {0}", profile.Name);
            UnloadProfile(pProfileGuid);
            BackupProfile.DeleteProfile(profile.Name);
        }

        /// <summary>
        /// Takes a profile out of the profile list and its pending manual requests out of the
        /// queue, and stops it. Its file stays.
        /// </summary>
        /// <param name="pProfileGuid">profile guid</param>
        public void UnloadProfile(string pProfileGuid)
        {
            BackupProfile profile;
            Monitor.Enter(m_ProfileGridAddLock);
            int index = this[pProfileGuid];
            profile = this.ProfileByIndex(index);
            BackupProfile.ProfileList.RemoveAt(index);
            while (m_alMsgModProcCodes.Contains(pProfileGuid))
            {
                m_alMsgModProcCodes.Remove(pProfileGuid);
            }
            Monitor.Exit(m_ProfileGridAddLock);

            profile.Dispose();
        }

        /// <summary>
        /// Off, at exit: stops taking updates and checks, cancels every profile's schedule and
        /// running backup, and waits up to the stop period for the backups to halt.
        /// </summary>
        /// <param name="state">new state</param>
        public void SetCurrentState(ChangeState state)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "Manager::SetCurrentState(): {0}", state.ToString());
            if (state == ChangeState.Off)
            {
                SleepFlag = true;
                m_hUpdater.Stop();

                BackupProfile[] profiles = GetProfileArray();
                for (int i = 0; i < profiles.Length; ++i)
                {
                    profiles[i].Stop(BackupRunStates.CancelRequest);
                }

                m_hStopManager.RestartNow();
                bool bRunning = true;
                while (bRunning && !m_hStopManager.Done)
                {
                    bRunning = false;
                    for (int i = 0; i < profiles.Length; ++i)
                    {
                        if (profiles[i].IsRunning)
                            bRunning = true;
                    }
                    if (bRunning)
                        Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Called by the data services when their connection state changes. On sign-in the
        /// account and machine info are fetched afresh.
        /// </summary>
        /// <param name="stage">new connection state</param>
        protected void DataStationManagerConnectCallback(ProcessingStage stage)
        {
            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Manager::DataStationManagerConnectCallback(): {0}", stage.ToString());
            if (stage == ProcessingStage.SignedIn)
            {
                HostManager.InvalidateAccountInfo();
                HostManager.ResetMachineInfoTimer();
            }
        }

        /// <summary>
        /// The schedule-execute callback of the profiles: runs the profile whose schedule or
        /// arrived media made it due. False, when another running backup uses its destination or
        /// the user cancels the media prompt, aborts this run.
        /// </summary>
        /// <param name="pProfileGuid">profile guid</param>
        protected bool ExecuteScheduledBackup(string pProfileGuid)
        {
            bool bRes = false;
            if (CanStartBackup(pProfileGuid))
            {
                bRes = RunBackup2(pProfileGuid);
                if (bRes)
                    m_hRunnerKeepAwakeTimer.RestartNow();
            }
            return bRes;
        }

        /// <summary>
        /// Gives a profile the manager's callbacks: schedule execution, job status and backup
        /// statistics reports.
        /// </summary>
        protected void InitProfile(BackupProfile profile)
        {
            if (!profile.IsInitialized)
            {
                profile.Initialize(new BackupProfile.ScheduleExecutionCallback(ExecuteScheduledBackup),
                    new BackupProfile.JobStatusCallback(ReportJobStatus),
                    new BackupProfile.BackupStatsCallback(ReportBackupStats));
            }
        }

        protected BackupProfile[] GetProfileArray()
        {
            Monitor.Enter(m_ProfileGridAddLock);
            BackupProfile[] profiles = (BackupProfile[])BackupProfile.ProfileList.ToArray(typeof(BackupProfile));
            Monitor.Exit(m_ProfileGridAddLock);
            return profiles;
        }

        /// <summary>
        /// The tag file in a profile's archive folder that marks the device as its destination.
        /// </summary>
        protected static string GetMediaTagFileName(BackupProfile profile)
        {
            return CPath.MakeFullPath(profile.DestSettings.ArchiveFolder, BackupProfile.m_pTagFileName);
        }

        protected void WriteMediaTag(BackupProfile profile)
        {
            string fileName = GetMediaTagFileName(profile);
            StreamWriter sw = null;
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(MediaTagFile));
                sw = new StreamWriter(fileName, false);
                xs.Serialize(sw, new MediaTagFile(profile.ProfileGuid));
            }
            catch (Exception e)
            {
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "Manager::WriteMediaTag(): {0}, {1}", fileName, e.Message);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// True when the profile's archive folder holds a tag file naming the profile.
        /// </summary>
        protected bool MediaTagMatches(BackupProfile profile)
        {
            bool bRes = false;
            string fileName = GetMediaTagFileName(profile);
            if (FileIoManager.FileExists(fileName))
            {
                StreamReader sr = null;
                try
                {
                    XmlSerializer xs = new XmlSerializer(typeof(MediaTagFile));
                    sr = new StreamReader(fileName);
                    MediaTagFile tag = (MediaTagFile)xs.Deserialize(sr);
                    bRes = profile.GuidMatch(tag.ProfileGuid);
                }
                catch (Exception e)
                {
                    TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "Manager::MediaTagMatches(): {0}, {1}", fileName, e.Message);
                }
                finally
                {
                    if (sr != null)
                        sr.Close();
                }
            }
            return bRes;
        }
    }
}
