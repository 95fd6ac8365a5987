using System;
using System.Threading;

namespace App.Messaging
{
    /// <summary>
    /// The handlers a ServerLink calls: where the version info comes from, whether an update may
    /// be taken, and who gets the downloaded file.
    /// </summary>
    internal class ServerLinkCallbacks
    {
        public ServerLink.VersionInfoCallback VersionInfoHandler;
        public ServerLink.UpdateCheckCallback UpdateCheckHandler;
        public ServerLink.UpdateReadyCallback UpdateReadyHandler;
    }

    /// <summary>
    /// Takes a new build when the directory server announces one. CheckStatus is called on every
    /// pass of the manager: it reads the version info, asks whether to update, downloads the
    /// build on a worker thread and hands the downloaded file over once it is complete.
    /// </summary>
    internal class ServerLink
    {
        public delegate Msg_VersionInfo VersionInfoCallback();
        public delegate bool UpdateCheckCallback();
        public delegate bool UpdateReadyCallback(string pDownloadFileName);

        /// <summary>
        /// Version info Action from this value on announces an update.
        /// </summary>
        public const int UpdateAction = 2;

        protected ServerLinkCallbacks m_hCallbacks;
        protected UpdateMgrStates m_State;
        protected string m_sDownloadUrl;
        protected string m_sDownloadFileName;
        protected CountdownTimer m_hRetryTimer;

        public ServerLink(ServerLinkCallbacks hCallbacks)
        {
            m_hCallbacks = hCallbacks;
            m_State = UpdateMgrStates.Idle;
            m_sDownloadUrl = String.Empty;
            m_sDownloadFileName = String.Empty;
            // A failed download is tried again after an hour.
            m_hRetryTimer = new CountdownTimer((uint)CountdownTimer.HoursToMsec(1), false);
        }

        /// <summary>
        /// One step: Idle asks for the version info and, on an announced update the handler
        /// grants, starts the download; a finished download is handed to the ready handler, after
        /// which the link waits for the program to shut down. A failed download goes back to Idle
        /// after the retry period.
        /// </summary>
        public void CheckStatus()
        {
            switch (m_State)
            {
                case UpdateMgrStates.Idle:
                    {
                        Msg_VersionInfo pInfo = m_hCallbacks.VersionInfoHandler();
                        if (pInfo != null && pInfo.Action >= UpdateAction && SizeFormatter.IsNotEmpty(pInfo.pDownloadUrl)
                            && m_hCallbacks.UpdateCheckHandler())
                        {
                            TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "ServerLink::CheckStatus(): update {0} granted, downloading {1}.", pInfo.pAppBuildStrNew, pInfo.pDownloadUrl);
                            m_sDownloadUrl = pInfo.pDownloadUrl;
                            m_State = UpdateMgrStates.UpdateStarted;
                            Thread hThread = new Thread(new ThreadStart(DownloadProc));
                            hThread.Name = "ServerLink";
                            hThread.IsBackground = true;
                            hThread.Start();
                        }
                    }
                    break;

                case UpdateMgrStates.UpdateReady:
                    if (m_hCallbacks.UpdateReadyHandler(m_sDownloadFileName))
                        m_State = UpdateMgrStates.BeginShutdown;
                    else
                        m_State = UpdateMgrStates.Idle;
                    break;

                case UpdateMgrStates.UpdateRestart:
                    if (m_hRetryTimer.Done)
                        m_State = UpdateMgrStates.Idle;
                    break;

                // UpdateStarted waits for the download, BeginShutdown for the exit, UpdatesOff
                // for nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Stops taking updates.
        /// </summary>
        public void Stop()
        {
            m_State = UpdateMgrStates.UpdatesOff;
        }

        protected void DownloadProc()
        {
            try
            {
                m_sDownloadFileName = FileIoManager.DownloadToTempFile(m_sDownloadUrl);
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Info, "ServerLink::DownloadProc(): {0} downloaded to {1}.", m_sDownloadUrl, m_sDownloadFileName);
                if (m_State == UpdateMgrStates.UpdateStarted)
                    m_State = UpdateMgrStates.UpdateReady;
            }
            catch (Exception e)
            {
                TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Warning, "ServerLink::DownloadProc(): {0}", e.Message);
                m_hRetryTimer.RestartNow();
                if (m_State == UpdateMgrStates.UpdateStarted)
                    m_State = UpdateMgrStates.UpdateRestart;
            }
        }
    }
}
