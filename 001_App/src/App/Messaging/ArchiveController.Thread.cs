using System;
using System.Threading;

namespace App.Messaging
{
	internal partial class ArchiveController
	{
		/// <summary>
		/// Takes a session to the profile's archive from the ConnectionManager, runs the action
		/// on it, ends and gives back the session, marks the job finished and calls the owner.
		/// Errors go to the job's exception list and lastError. The session reference stays set
		/// for the owner's end-of-job events.
		/// </summary>
		private void ControllerThreadProc()
		{
			this.runState = QThreading.ThreadRunStates.Run;
			TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "Controller::ThreadProc(): Entry, {0} {1}", this.action.ToString(), this.profile.Name);
			try
			{
				try
				{
					this.Connection = ConnectionManager.GetSession2(this.GetConnectionId());
					this.Connection.SetProfile(this.profile);
					if (this.profile.DestSettings.IsLocalBackup)
					{
						// With its separator, as the hosted folder: a dot in the name is no extension.
						this.Connection.SetArchiveFolder3(CPath.SetBackslashSuffix(this.profile.DestSettings.ArchiveFolder));
					}
					this.profile.JobInfo.LogOpEvent(JobEventType.SessionStart, this.profile.Title, this.profile.DestSettings.ArchiveFullName);

					switch (this.action)
					{
						case ArchiveController.ArchiveAction.CAT_ExecuteBackup:
							this.Connection.SessionState = Job.JS_BR_Running;
							this.Connection.SaveItems2();
							this.Connection.SessionState = Job.Active;
							break;

						case ArchiveController.ArchiveAction.CAT_ViewArchive:
							this.Connection.GetArchiveContents2(true, this.profile.Algorithm.VersioningMethodCode);
							this.Archive = this.Connection.ArchiveTree;
							break;

						case ArchiveController.ArchiveAction.CAT_RestoreFiles:
							this.Connection.RestoreItems2(this.archiveItems, this.restoreOptions);
							break;

						case ArchiveController.ArchiveAction.CAT_PurgeArchive:
							this.Connection.PurgeArchive3();
							break;
					}
					this.Connection.EndSession2();
				}
				catch (MyAppException exception)
				{
					this.lastError = exception;
					this.profile.JobInfo.AddException(exception);
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception exception)
				{
					this.lastError = new MyAppException(3139, string.Format("Error running {0} of {1}.", this.action.ToString(), this.profile.Name), exception);
					this.profile.JobInfo.AddException(this.lastError);
				}
				if (this.Connection != null)
				{
					this.profile.JobInfo.LogOpEvent(JobEventType.SessionEnd, this.profile.Title, this.profile.DestSettings.ArchiveFullName);
					ConnectionManager.ReleaseSession2(this.Connection, true);
				}
				this.profile.JobInfo.LogOpEvent(JobEventType.JobEnd, this.profile.Title, this.profile.DestSettings.ArchiveFullName);
				if (this.notifyCallback != null)
				{
					this.notifyCallback();
				}
			}
			catch (ThreadAbortException)
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "Controller::ThreadProc(): aborted.");
			}
			catch (Exception exception)
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Warning, "Controller::ThreadProc(): {0}", exception.Message);
			}
			finally
			{
				TraceLog.WriteSwitch(TraceLog.ClientCmdsSwitch, QTraceLevel.Info, "Controller::ThreadProc(): Exit, {0}", this.action.ToString());
				this.runState = QThreading.ThreadRunStates.Finished;
			}
		}

		/// <summary>
		/// The profile's archive: its local folder, or the remote host the directory lists under
		/// the destination's name and GUID.
		/// </summary>
		private ConnectionIdentifier GetConnectionId()
		{
			ArchiveSettings dest = this.profile.DestSettings;
			if (dest.IsLocalBackup)
			{
				return new ConnectionIdentifier(true, string.Empty, dest.ArchiveFolder, this.profile.ProfileGuid);
			}
			Msg_RemoteHost host = HostManager.GetRemoteHost2(dest.ArchiveFullName, dest.RemoteComputerGuid);
			if (host == null)
			{
				throw new MyAppException(2015, string.Format("{0} {1} not found.", "Remote Host", dest.ArchiveFullName));
			}
			return new ConnectionIdentifier(false, string.Format("{0}:{1}", host.Address, host.Port), dest.ArchiveFileName, dest.RemoteComputerGuid);
		}
	}
}
