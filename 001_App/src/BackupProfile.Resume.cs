using System;
using App.Messaging;

/// <summary>
/// Resuming a profile that the user suspended.
/// </summary>
public partial class BackupProfile
	{
	/// <summary>
	/// Ends a suspension now instead of after the operator stop timeout that Stop(SuspendRequest)
	/// started: the next CheckStatus pass then resumes the profile, so a suspended backup goes back
	/// to its schedule and an idle profile is scheduled again.
	/// </summary>
	public void Resume()
		{
		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "BackupProfile::Resume(): {0}, run state={1}.", Title, RunState.ToString());
		m_OperatorStopTimeout.SetDoneToNow();
		}
	}
