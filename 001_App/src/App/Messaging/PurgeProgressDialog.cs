using System;
using System.Windows.Forms;

namespace App.Messaging
{
	/// <summary>
    /// Progress form driver handling synchronisation progress.
	/// </summary>
	internal class PurgeProgressDialog : AlbeTec.ProgressForm
	{
        /// <summary>
        /// Progress callback delegate.
        ///   Return 0 to continue, nonzero to stop.
        /// </summary>
        /// <param name="pProgressInfo">Progress info db.</param>
        public delegate int PurgeProgressHandler(QProgressInfo pProgressInfo);

        /// <summary>
        /// Progress info db.
        /// </summary>
        protected QProgressInfo progressInfo;

        /// <summary>
        ///  Callback.
        /// </summary>
        protected PurgeProgressHandler callback;

        /// <summary>
        ///  Progress timer.
        /// </summary>
        protected SysTimer progressTimer;

		/// <summary>
		/// Stores progressInfo and the callback before the timer is created, so the first tick
		/// already sees both.
		/// </summary>
		public PurgeProgressDialog(string pDlgTitle, QProgressInfo pProgressInfo, PurgeProgressHandler pCallback)
		{
            progressInfo = pProgressInfo;
            callback = pCallback;

			// Override the OK button default behavior to give us an option to cancel.
			this.CancelButton.Click += new System.EventHandler(OnCancelClick);

			// Set dlg title to specified string.
			this.Text = pDlgTitle;

			// Rewrite the status later.
			this.StatusLabel.Text = progressInfo.ProgressStr;

            // Start timer.
            TimeSpan dueTimeSpan = new TimeSpan(5 * TimeSpan.TicksPerSecond / 10);
            // The due time 5 * TicksPerSecond / 10 is 5,000,000 ticks, half a second.
            progressTimer = new SysTimer("Progress", dueTimeSpan, ProgressHandler2, progressInfo);
		}

		/// <summary>
		/// OK close handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnCancelClick(Object sender, EventArgs e)
		{
            // Abort job.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
		}

        /// ProgressHandler2.
        ///  Progress updater handler.
        protected int ProgressHandler2(Object pDb)
        {
            // Callback result rule: positive closes with Cancel, negative closes with OK, zero
            // keeps the dialog open and refreshes it. It stays 0 when callback or pDb is null or
            // an exception is caught.
            int nCallbackValue = 0;

            // Protect against unhandled exception.
            try
            {
                // Update progress, if callback validated.
                if ((null != callback) && (null != pDb))
                {
                    // Call caller back, get response.
                    nCallbackValue = callback((QProgressInfo)pDb);

                    // Handle early completion.
                    if (0 < nCallbackValue)
                    {
                        // Cease progress notifications.
                        progressTimer.Stop();

                        // Close with Cancel result.
                        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                    }
                    else if (0 > nCallbackValue)
                    {
                        // Cease progress notifications.
                        progressTimer.Stop();

                        // Close with OK result.
                        this.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.Close();
                    }
                    else
                    {
                        // Update progress form.
                        int nPercentValue = (int)Math.Round(((QProgressInfo)pDb).ProgressPercent * 100);
                        // ProgressPercent is treated as a fraction and scaled by 100 before
                        // rounding, so 0.374 gives a bar value of 37.
                        TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "QProgressDlg::ProgressHandler(): Bar:{0} {1}", nPercentValue.ToString(), ((QProgressInfo)pDb).Dump());
                        // The bar is written and invalidated only when the rounded value changes,
                        // not on every tick.
                        if (nPercentValue != this.ArchiveProgress.Value)
                        {
                            this.ArchiveProgress.Value = nPercentValue;
                            this.ArchiveProgress.Invalidate();
                        }

                        // Set progress format update.
                        this.StatusLabel.Text = SizeFormatter.CompactPath(((QProgressInfo)pDb).ProgressStr, AlbeTec.ProgressForm.ProgressRowHeight - 1, 0);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // The callback's value is returned unchanged, or 0 if it was never obtained.
            return (nCallbackValue);
        }

        /// <summary>
        /// SuppressFinalize runs first, so the finalizer will not run again after this explicit
        /// Dispose(false).
        /// </summary>
        public void Release()
        {
            // Do not re-finalize.
            System.GC.SuppressFinalize(this);
            this.Dispose(false);
        }
	}
}
