/*
 * Backup progress window built on AlbeTec.ProgressForm that polls a BackupProfile's job info on a
 * timer. The first tick comes after 10 seconds, then one every half second. Each tick moves itself
 * onto the UI thread, writes a status line (either "Reading"/"Restoring" with the file name and
 * count, or the job's own progress text) and sets the progress bar. When the job finishes, the
 * timer is stopped and the form closes with OK, or with Cancel if there were errors. Clicking
 * Cancel stops the timer and closes with Cancel.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Windows.Forms;

namespace App.Messaging
{
    /// <summary>
    /// Backup progress form.
    ///  Based on AlbeTec.ProgressForm.
    /// </summary>
    internal class ProgressDialog : AlbeTec.ProgressForm
    {
        private BackupProfile m_Profile = null;
        /// <summary>
        /// A thread-pool timer, so UpdateProgress runs off the UI thread and has to marshal itself
        /// back.
        /// </summary>
        private System.Threading.Timer m_Timer = null;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="pDlgTitle"></param>
        /// <param name="pProfile"></param>
        public ProgressDialog(string pDlgTitle, BackupProfile pProfile)
        {
            m_Profile = pProfile;

            // Override the OK button default behavior to give us an option to cancel.
            this.CancelButton.Click += new System.EventHandler(OnCancelClick);

            // Set dlg title to specified string.
            this.Text = pDlgTitle;

            // Rewrite the status later.
            StatusLabel.Text = m_Profile.JobInfo.JobRunCmdText;

            // Start timers.
            TimeSpan dueTimeSpan = new TimeSpan((long)10 * TimeSpan.TicksPerSecond);
            // 5 * TicksPerSecond / 10 is 5,000,000 ticks, that is a 0.5 s repeat period.
            TimeSpan repeatTimeSpan = new TimeSpan(5 * TimeSpan.TicksPerSecond / 10);
            m_Timer = new System.Threading.Timer(UpdateProgress, null, dueTimeSpan, repeatTimeSpan);
        }

        /// <summary>
        /// Stopping the timer first prevents new ticks; a tick already running can still post, and
        /// the IsDisposed check in UpdateProgress covers that case.
        /// </summary>
        protected void OnCancelClick(Object sender, EventArgs e)
        {
            // Abort job.
            m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// UpdateProgress.
        ///  Progress updater handler.
        protected void UpdateProgress(Object state)
        {
            // Reposts the same call onto the UI thread and returns. BeginInvoke throws
            // InvalidOperationException when the window handle does not exist, and that tick is
            // then simply skipped.
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke(new TimerCallback(UpdateProgress), state);
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }
            if (this.IsDisposed)
            {
                return;
            }

            CJobInfo pJobInfo = m_Profile.JobInfo;

            // Get file count
            System.Text.StringBuilder sbProgress = new StringBuilder(256);

            // The file-level line is used only when there is a total count and a current file
            // name.
            if ((0 != pJobInfo.TotalItemCount) &&
                (SizeFormatter.IsSet(pJobInfo.CurrentFileName)))
            {
                string KaPrefix;
                if (pJobInfo.JobAction == JobActions.Restore)
                {
                    KaPrefix = "Restoring ";
                }
                else
                {
                    KaPrefix = "Reading ";
                }

                // Clamped so the count never passes the total: index 9 of 10 shows "10 of 10", and
                // index 10 also shows "10 of 10".
                int nCurFileNum = Math.Min(pJobInfo.CurrentItemIndex + 1, pJobInfo.TotalItemCount);
                int nTotalFileNum = pJobInfo.TotalItemCount;

                string KaSuffix =
                    string.Format(" ({0} of {1})",
                    nCurFileNum.ToString(),
                    nTotalFileNum.ToString());

                // Compact source file path to fit in progress bar.
                string KaFilenameCompacted =
                    SizeFormatter.CompactPath(Path.GetFileName(pJobInfo.CurrentFileName),
                        52 - KaPrefix.Length - KaSuffix.Length,
                        0);

                sbProgress.Append(string.Format("{0}", KaPrefix));
                sbProgress.Append(string.Format("{0}", KaFilenameCompacted));
                sbProgress.Append(KaSuffix);
            }
            else
            {
                // Barely use the default progress text
                sbProgress.Append(SizeFormatter.CompactPath(m_Profile.JobInfo.ProgressStr, 51, 0));
            }

            // Set progress format update.
            this.StatusLabel.Text = sbProgress.ToString();

            // Update progress form.
            this.ArchiveProgress.Value =
                (int)Math.Round((double)pJobInfo.Progress);

            // Completed if IsJobFinished.
            if (pJobInfo.IsJobFinished)
            {
                // -1 equals Timeout.Infinite, so this stops further ticks before the form closes.
                m_Timer.Change(-1, -1);

                if (pJobInfo.HasErrors)
                {
                    this.DialogResult = DialogResult.Cancel;
                }
                else
                {
                    this.DialogResult = DialogResult.OK;
                }
                this.Close();
            }
        }

        /// <summary>
        /// Suppresses finalization, then disposes with disposing set to false.
        /// </summary>
        public void Release()
        {
            // Do not re-finalize.
            System.GC.SuppressFinalize(this);
            this.Dispose(false);
        }
    }
}
