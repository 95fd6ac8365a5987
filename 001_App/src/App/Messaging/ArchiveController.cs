/*
 * Runs one archive action for a backup profile on its own background thread, which each
 * constructor starts at once through InitController. Callers follow the work through
 * ThreadRunState and Halted. Stop2 asks the thread to halt and, when a Connection is set, aborts
 * its request, waits for the thread to finish and then calls ThreadHelper.AbortThread with the run
 * state and the thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace App.Messaging
{
	internal partial class ArchiveController
	{
		
		public delegate void NotifyCallback2();

		
		/// <summary>
		/// Members start at 1, so a default-valued ArchiveAction (0) matches none of them.
		/// </summary>
		public enum ArchiveAction
		{
			
			CAT_ExecuteBackup = 1,

			
			CAT_ViewArchive,

			
			CAT_RestoreFiles,

			
			CAT_PurgeArchive
		}
		
		private static object syncLock = new object();

		
		public CArchive Archive;

		
		public ClientCommands Connection;

		
		private volatile QThreading.ThreadRunStates runState;

		
		private Thread controllerThread;

		
		private ArchiveController.ArchiveAction action;

		
		private ArchiveController.NotifyCallback2 notifyCallback;

		
		private BackupProfile profile;

		
		private TreeNode[] archiveItems;

		
		private RestoreOptions restoreOptions;

		
		private int processedCount;

		
		private int failedCount;

		
		private MyAppException lastError;

		
		public QThreading.ThreadRunStates ThreadRunState
		{
			get
			{
				return this.runState;
			}
		}

		
		public bool Halted
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				// Relies on the enum's ordering: true for Finished and for any state that compares
				// above it.
				return this.runState >= QThreading.ThreadRunStates.Finished;
			}
		}

		
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		
		static ArchiveController()
		{
		}

		
		/// <summary>
		/// pRestoreInfo is read before the thread starts, so the thread finds archiveItems and
		/// restoreOptions set.
		/// </summary>
		public ArchiveController(ArchiveController.ArchiveAction Action, BackupProfile pProfile, ArchiveRequestInfo pRestoreInfo, ArchiveController.NotifyCallback2 pNotifyCallback)
		{
			this.archiveItems = pRestoreInfo.ArchiveItems;
			this.restoreOptions = pRestoreInfo.m_pRestoreOptions;
			this.InitController(Action, pProfile, pNotifyCallback);
		}

		
		public ArchiveController(ArchiveController.ArchiveAction Action, BackupProfile pProfile, ArchiveController.NotifyCallback2 pNotifyCallback)
		{
			this.InitController(Action, pProfile, pNotifyCallback);
		}

		
		public void Stop2()
		{
			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "Controller::Stop(): Entry");
			// A state already at or past HaltComplete is not moved back to HaltRequest.
			if (this.runState < QThreading.ThreadRunStates.HaltComplete)
			{
				this.runState = QThreading.ThreadRunStates.HaltRequest;
			}
			// With no Connection, Stop2 only sets the halt request and returns without waiting for
			// or aborting the thread.
			if (this.Connection != null)
			{
				this.Connection.AbortRequest2(true);
				// Polls every 5 ms until the thread reports Finished or the countdown built from
				// 30000.0 is Done, whichever comes first.
				CountdownTimer timer = new CountdownTimer(30000.0);
				if (!timer.Done)
				{
					while (this.runState < QThreading.ThreadRunStates.Finished)
					{
						Thread.Sleep(5);
						if (timer.Done)
						{
							break;
						}
					}
				}
				// Reached whether or not the thread finished in time; the current run state is
				// passed along with the thread.
				ThreadHelper.AbortThread(this.runState, this.controllerThread);
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Verbose, "Controller::Stop(): Exit, Thread Run State={0}", this.runState.ToString());
			}
		}

		
		private void InitController(ArchiveController.ArchiveAction b, BackupProfile c, ArchiveController.NotifyCallback2 e)
		{
			this.profile = c;
			this.Connection = null;
			this.runState = QThreading.ThreadRunStates.Startup;
			this.action = b;
			this.notifyCallback = e;
			this.lastError = null;
			// The thread starts before the constructor returns, so every field it reads must be
			// assigned above; pProfile must be non-null because its Name is used to name the
			// thread.
			this.controllerThread = new Thread(new ThreadStart(this.ControllerThreadProc));
			this.controllerThread.Name = "Controller for " + this.profile.Name;
			this.controllerThread.IsBackground = true;
			this.controllerThread.Start();
		}
	}
}
