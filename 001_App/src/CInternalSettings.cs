using System;

/// <summary>
/// Test modes and tuning values. They are set only by editing the settings file; a value of 0
/// means "not set", and the code that reads it uses its own default then.
/// </summary>
[Serializable]
public class CInternalSettings
{
	public bool Mode_Beta;
	public bool Mode_Test;
	public bool Mode_LocalHost;				// a local backup goes through the host connection
	public bool Mode_TM_SimulateBackup;
	public bool Mode_TM_SimulatePurge;
	public bool Mode_TrayIconDisplayOff;
	public bool Mode_TrayIconAnimateOff;
	public bool Mode_TrayIconTrace;
	public bool Mode_HUDisplayOff;
	public bool Mode_BwSchedule;
	public bool Mode_BlockAlgTesting;
	public bool Mode_HostCrcRecalc;

	public bool BlockModeEnabled;
	public int Block_BlockSize;
	public int Block_Method;
	public long Block_MinFileSize;
	public double Block_SearchDecayRate;
	public int Block_MaxSearchTimeMsec;

	public int BurstLength;
	public int ConnectionIdleTimeoutMsec;
	public int HostHeartbeatPeriodMsec;
	public int MsgQueueSizeRemote;
	public int MsgResponseTimeoutMsec;

	public int KeepAwakeTime;				// minutes
	public int OverdueWarningSlots;
	public int OverdueErrorSlots;

	public bool FileItemsCache;
	public BwSchedule BandwidthSchedule;

	public CInternalSettings()
	{
		FileItemsCache = true;
		BandwidthSchedule = new BwSchedule();
	}
}
