/*
 * Serializable data classes for host, heartbeat, version, machine, license, credential,
 * hosted-user, remote-host and backup-stats messages, plus the NotificationSettings also used by
 * ProfileInfo. Constructors set string fields to empty, so the .Length checks in helpers such as
 * IsValid, Updated and the port getters don't meet null on a freshly built object. Members marked
 * XmlIgnore are computed from other fields and are left out of XML serialization. Helpers compare
 * build strings, match a remote host by GUID or name and turn port strings into numbers.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using App.Messaging;

//Supplemental messages.
[Serializable]
public class Msg_HostInfo
{
	public string pDisplayFirstName;
	public string pDisplayLastName;
	public long UserId;
	public long MachineId;

	public string pUserName;
	public string pMachineName;
	
	public string IPAddress;
	public string Port;
	public ushort Firewalled;
	public long SpaceAllocated;
	public long MaxHostedUsers;
	public string pArchivePassword;

	public static string GetFullHostName(string pUserName, string pMachineName)
	{
		// Msg_UserCredentials and Msg_RemoteHost both build their FullHostName through this
		// method.
		return string.Format(AppSupport.StringTable.DecodeText6854Len14(), pUserName, pMachineName);			
	}
	
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public static bool IsValid(Msg_HostInfo pMHI)
	{
		// Requires a non-empty user name and archive password; a null message gives false.
		if (pMHI != null && pMHI.pUserName.Length > 0 && pMHI.pArchivePassword.Length > 0)
		{
			return true;
		}
		else
			return false;
	}

	public Msg_HostInfo()
	{
		pDisplayFirstName = string.Empty;
		pDisplayLastName = string.Empty;
		UserId = 0;
		MachineId = 0;
		pUserName = string.Empty;
		pMachineName = string.Empty;
		IPAddress = string.Empty;
		Port = string.Empty;
		Firewalled = 0;
		SpaceAllocated = 0;
		MaxHostedUsers = 0;
		pArchivePassword = string.Empty;
	}

}

[Serializable]
public class Msg_Heartbeat
{
	public QDateTime pDSTimeUtc;
	public QDateTime pNextDSHeartbeatUtc;
	public QDateTime pNextVersionInfoCheckUtc;
	public QDateTime pNextHostInfoCheckUtc;
	public QDateTime pNextHUCheckUtc;

	public Msg_Heartbeat()
	{
		pDSTimeUtc = new QDateTime(DateTime.UtcNow);
		// 180000 ms puts the next heartbeat three minutes out, and the host info check comes one
		// day out; the version and HU checks start at DateTime.MinValue.
		pNextDSHeartbeatUtc = new QDateTime(DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, 180000));
		pNextVersionInfoCheckUtc = new QDateTime(DateTime.MinValue);
		pNextHostInfoCheckUtc = new QDateTime(DateTime.UtcNow + new TimeSpan(1, 0, 0, 0));
		pNextHUCheckUtc = new QDateTime(DateTime.MinValue);
	}
}

[Serializable]
public class Msg_VersionInfo 
{
	public int Action;
	public int MajorVersionNew;
	public int MinorVersionNew;
	public string pAppBuildStrNew;
	public string pDownloadUrl;

	public int MajorVersionOld;
	public int MinorVersionOld;
	public string pAppBuildStrOld;

	public static int BuildStrCompare(string pBuildStr1, string pBuildStr2)
	{
		int Result = 0;
		char[] pSep = new char[1]; pSep.Initialize();
			pSep[0] = '.';
		// Splits on '.'; debug builds assert four parts, but the loop compares only as many parts
		// as the shorter string has.
		string[] pVerArray1 = pBuildStr1.Split(pSep);
		string[] pVerArray2 = pBuildStr2.Split(pSep);

		Debug.Assert(pVerArray1.Length == 4, AppSupport.StringTable.DecodeText11574Len68());
		Debug.Assert(pVerArray2.Length == 4, AppSupport.StringTable.DecodeText11574Len68());

		for (int i = 0, nth = Math.Min(pVerArray1.Length, pVerArray2.Length); i < nth; ++i)
		{
			// Convert.ToInt32 throws FormatException on a part that is not numeric.
			int ver1 = Convert.ToInt32(pVerArray1[i]);
			int ver2 = Convert.ToInt32(pVerArray2[i]);
			if (ver1 < ver2)
			{
				Result = -1;
				break;
			}
			else if (ver1 > ver2)
			{
				Result = 1;
				break;
			}
		}

		return Result;
	}

	public Msg_VersionInfo()
	{
		// Action starts at 1; the old version fields keep their type defaults.
		Action = 1;
		MinorVersionNew = 0;
		MajorVersionNew = 0;
		pAppBuildStrNew = string.Empty;
		pDownloadUrl = string.Empty;
	}

	public int GetVersionCodeOld()
	{
		// For example, version 3.7 gives 307; a minor of 100 or more would overlap the next
		// major's range.
		return MajorVersionOld * 100 + MinorVersionOld;
	}

	/// <summary>
	/// Updated is true once a new build string is present.
	/// </summary>
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public bool Updated {[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get {return pAppBuildStrNew.Length > 0;}}
}

[Serializable]
public class Msg_MachineInfo
{
	public string pOSInfo;
	public uint AppVersion;
	public string pAppBuildStr;
	public long HostSpaceUsed;

	public string LocalIPAddress;
	public string LocalPort;
	
	public bool HostModeEnb;
	public bool IsServer;
	public int UtcOffsetSec;
	public string pTzName;

	public Msg_MachineInfo()
	{
		LocalPort = string.Empty;
		LocalIPAddress = string.Empty;
		pAppBuildStr = string.Empty;
		pOSInfo = string.Empty;
		AppVersion = 0;
		HostSpaceUsed = 0;
		HostModeEnb = false;
		IsServer = false;
		UtcOffsetSec = 0;
		pTzName = string.Empty;
	}

	public string Dump()
	{
		// N0 formats the space figure with group separators.
		return string.Format("OS:{0} Build:{1} Local:{2}:{3} HostMode:{4} Server:{5} HostSpaceUsed:{6} Tz:{7} {8}s",
			pOSInfo, pAppBuildStr, LocalIPAddress, LocalPort, HostModeEnb.ToString(), IsServer.ToString(),
			HostSpaceUsed.ToString("N0"), pTzName, UtcOffsetSec.ToString());
	}
}

[Serializable]
public class Msg_LicenseInfo
{
	public string pRegCode;
	public uint ProductCode;
	public uint EditionCode;
	public uint FeatureCode;
	public uint SerialNumber;
	public uint MaxMajorVersion;
	public uint MaxMinorVersion;
	public uint MinMajorVersion;
	public uint MinMinorVersion;
	public uint MaxHostedUsers;
	public uint LicenseMethod;
	public uint LicenseDuration;
	public uint LicenseCount;
	public uint UuidCrc;

	public Msg_LicenseInfo()
	{
		pRegCode = string.Empty;
		ProductCode = 0;
		// The other uint fields already default to zero.
		UuidCrc = 0;
	}

}

[Serializable]
public class Msg_UserCredentials
{
	public string pUserName;
	public string pPwdHash;
	public string pMachineName;
	public string pMachineGUID;
	public string Address;
	public string Port;

	public ushort AuthResults;
	public ushort AuthErrCode;
	public string AuthResultsMsg;

	public string HostFolderName;

	/// <summary>
	/// The GUID of the host the client logs in to, sent in the session login.
	/// </summary>
	public string pRemoteHostGUID;

	public Msg_UserCredentials()
	{
		HostFolderName = string.Empty;
		pRemoteHostGUID = string.Empty;
		AuthResultsMsg = string.Empty;
		Port = string.Empty;
		Address = string.Empty;
		pMachineGUID = string.Empty;
		pMachineName = string.Empty;
		pPwdHash = string.Empty;
		pUserName = string.Empty;

		AuthResults = 0;
		AuthErrCode = 0;
		// SessionId is declared further down, but field order doesn't matter for this assignment.
		SessionId = 0;
	}

	[XmlIgnoreAttribute]
	public string FullHostName
	{
		get
		{
			return Msg_HostInfo.GetFullHostName(pUserName, pMachineName);
		}
	}
	public uint SessionId;

	public Msg_UserCredentials Clone()
	{
		// MemberwiseClone gives a shallow copy; every field here is a string or a value type, and
		// strings are immutable.
		return (Msg_UserCredentials)MemberwiseClone();
	}
}

[Serializable]
public class Msg_HostedUser
{
	public string pDisplayFirstName;
	public string pDisplayLastName;
	public string pUserName;
	public string pMachineName;
	public ushort UserOnlineSts;
	public ushort UserAuthSts;
	public string pMachineGUID;
	public string LastAccessDateUtc;
	public long SpaceUsed;
	public long SpaceAllocated;

	public string HostFolderName;
	//Sep 22 2009 add local machine folder "alias" so remote access to a Local Machine can are saved with a
	//seperate folder name structure.
	public string pMachineAlias;
	public long FileCount;

	public Msg_HostedUser()
	{
		HostFolderName = string.Empty;
		LastAccessDateUtc = string.Empty;
		pMachineName = string.Empty;
		pUserName = string.Empty;
		pDisplayLastName = string.Empty;
		pDisplayFirstName = string.Empty;
		UserOnlineSts = 0;
		UserAuthSts = 0;
		SpaceUsed = 0;
		SpaceAllocated = 0;
		Tag = 0;
		pMachineAlias = string.Empty;
		pMachineGUID = string.Empty;
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string UserFolderName { get { return HostFolderName; } }

	/// <summary>
	/// A non-empty alias replaces the machine name as the folder name.
	/// </summary>
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string MachineFolderName { get { return pMachineAlias.Length > 0 ? pMachineAlias : pMachineName; } }

	public uint Tag;

	/// <summary>
	/// Takes what the directory server knows of the user; the host folder and what is counted
	/// here (space used, file count) stay.
	/// </summary>
	public void Update(Msg_HostedUser pOther)
	{
		// Tag is not copied either.
		pDisplayFirstName = pOther.pDisplayFirstName;
		pDisplayLastName = pOther.pDisplayLastName;
		pUserName = pOther.pUserName;
		pMachineName = pOther.pMachineName;
		UserOnlineSts = pOther.UserOnlineSts;
		UserAuthSts = pOther.UserAuthSts;
		pMachineGUID = pOther.pMachineGUID;
		LastAccessDateUtc = pOther.LastAccessDateUtc;
		SpaceAllocated = pOther.SpaceAllocated;
		pMachineAlias = pOther.pMachineAlias;
	}

	public string Dump()
	{
		return string.Format("User:{0}@{1} Guid:{2} Online:{3} Auth:{4} Folder:{5} Used:{6} Allocated:{7} Files:{8}",
			pUserName, pMachineName, pMachineGUID, UserOnlineSts.ToString(), UserAuthSts.ToString(), HostFolderName,
			SpaceUsed.ToString("N0"), SpaceAllocated.ToString("N0"), FileCount.ToString("N0"));
	}
}

[Serializable]
public class Msg_RemoteHost
{
	public string pDisplayFirstName;
	public string pDisplayLastName;
	public string pUserName;
	public string pMachineName;
	public ushort UserOnlineSts;
	public ushort UserAuthSts;

	public string Address;
	public string Port;
	public string LastAccessDateUtc;
	public long SpaceUsed;
	public long SpaceAllocated;

	public string Address2;
	public string Port2;

	public ushort EditionCode;
	public string MachineGuid;


	public Msg_RemoteHost()
	{
		pMachineName = string.Empty;
		pUserName = string.Empty;
		pDisplayLastName = string.Empty;
		pDisplayFirstName = string.Empty;
		UserOnlineSts = 0;
		UserAuthSts = 0;
		MachineGuid = string.Empty;

		LastAccessDateUtc = string.Empty;
		Port = string.Empty;
		Address = string.Empty;
		SpaceUsed = 0;
		SpaceAllocated = 0;

		Port2 = string.Empty;
		Address2 = string.Empty;
		EditionCode = 0;
	}

	/// <summary>
	/// Splits pFullHostName at its first ':' into user and machine; with no ':' both stay empty and
	/// can only match empty fields.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public bool IsHost(string pFullHostName, string pHostGuid)
	{
		string pUserName = String.Empty;
		char[] pMachineSep = new char[2]; pMachineSep.Initialize();
			pMachineSep[0] = '@';
			pMachineSep[1] = ':';

		bool IsHost = false;


		{
			int nEmIndex;
			pUserName = String.Empty;
			string pMachineName = String.Empty;
			if ((nEmIndex = pFullHostName.IndexOf(':')) >= 0)
			{
				pUserName = pFullHostName.Substring(0, nEmIndex);
				pMachineName = pFullHostName.Substring(nEmIndex + 1);
				Debug.Assert(pUserName.IndexOf(AppSupport.StringTable.DecodeText15704Len2()) > 0, AppSupport.StringTable.DecodeText15484Len76());
			}

			// With a GUID, the GUID must match exactly and the user name ignoring case; the
			// machine name is not checked.
			if (pHostGuid.Length > 0)
			{
				if (string.Compare(MachineGuid, pHostGuid) == 0
					&& string.Compare(this.pUserName, pUserName, true) == 0)
					IsHost = true;
			}
			else
			{
				// Without a GUID, both user and machine names must match, ignoring case.
				Debug.Assert(pFullHostName.IndexOfAny(pMachineSep) > 0, AppSupport.StringTable.DecodeText7150Len48());
				if (string.Compare(this.pUserName, pUserName, true) == 0
					&& string.Compare(this.pMachineName, pMachineName, true) == 0)
					IsHost = true;
			}
		}

		return IsHost;
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string FullHostName { get { return Msg_HostInfo.GetFullHostName(pUserName, pMachineName); } }

	public string Dump()
	{
		return string.Format("Host:{0}@{1} Guid:{2} Online:{3} Auth:{4} Address:{5}:{6} Address2:{7}:{8} Used:{9} Allocated:{10} Edition:{11}",
			pUserName, pMachineName, MachineGuid, UserOnlineSts.ToString(), UserAuthSts.ToString(), Address, Port,
			Address2, Port2, SpaceUsed.ToString("N0"), SpaceAllocated.ToString("N0"), EditionCode.ToString());
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string IpAddress { get { return Address; } }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public UInt16 PortNumber
	{
		get
		{
			UInt16 port = 0;
			if (Port.Length > 0)
			{
				TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Verbose, AppSupport.StringTable.DecodeText4548Len78(), Port);
				// An empty Port gives 0 without logging; text that is not a number in 0 to 65535,
				// such as "70000", makes Convert.ToUInt16 throw.
				port = Convert.ToUInt16(Port);
			}
			return port;
		}
	}

	/// <summary>
	/// Only status value 1 counts as online.
	/// </summary>
	[System.Xml.Serialization.XmlIgnoreAttribute]
	public bool IsOnline { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] 
	get { return UserOnlineSts == 1; } }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public string IpAddress2 { get { return Address2; } }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public UInt16 port2
	{
		get
		{
			UInt16 port2 = 0;
			if (Port2.Length > 0)
			{
				TraceLog.WriteSwitch(TraceLog.DSMgrSwitch, QTraceLevel.Verbose, AppSupport.StringTable.DecodeText1760Len80(), Port2);
				// This follows the same rules as PortNumber, applied to Port2.
				port2 = Convert.ToUInt16(Port2);
			}
			return port2;
		}
	}
}

[Serializable]
public class Msg_BackupStats
{
	public string pProfileName;
	public string pProfileGuid;

	public string pSchedDesc;
	public uint SchedInterval;
	public uint ActivationMethod;
	public string pDestType;

	public NotificationSettings NotificationSetting;

	public long FilesTotalCount;
	public long FilesTotalSize;

	public long ArchiveSize;
	public long ArchiveFileCount;

	public long UtcOffset;

	public string LastRunStartTime;
	public string LastRunEndTime;
	public uint LastRunStatus;
	public uint LastRunErrCode;
	public string LastRunStatusMsg;

	public long LastRunXfrBytes;
	public long LastRunFileUpdateSize;
	public uint LastRunFileUpdateCount;
	public uint LastRunStaleFileCount;

	public Msg_BackupStats()
	{
		LastRunStatusMsg = string.Empty;
		LastRunEndTime = string.Empty;
		LastRunStartTime = string.Empty;
		pDestType = string.Empty;
		pSchedDesc = string.Empty;
		pProfileGuid = string.Empty;
		pProfileName = string.Empty;
		SchedInterval = 0;
		ActivationMethod = 0;

		// Each stats object gets its own NotificationSettings with default values.
		NotificationSetting = new NotificationSettings();

		FilesTotalCount = 0;
		FilesTotalSize = 0;
		ArchiveSize = 0;
		ArchiveFileCount = 0;

		UtcOffset = 0;
		LastRunStatus = 0;
		LastRunErrCode = 0;
		LastRunXfrBytes = 0;
		LastRunFileUpdateSize = 0;
		LastRunFileUpdateCount = 0;
		LastRunStaleFileCount = 0;
	}
}

[Serializable]
public class NotificationSettings
{
	public bool Enabled;
	public bool OnComplete;
	public bool OnOverdue;
	public long OverduePeriod;
	public long OverdueNotifyFreq;
	public bool OnError;
	public bool OnWarning;

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public uint NotificationLevel
	{
		// Depends only on Enabled; the per-event flags don't change it.
		get { return Enabled ? (uint)1 : (uint)0; }
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public TimeSpan OverdueTime { get{TimeSpan OverdueTime = new TimeSpan();
			// Periods are stored as tick counts so they serialize as plain longs, and these
			// getters rebuild TimeSpans from them.
			OverdueTime = new TimeSpan(OverduePeriod);
			return OverdueTime;}}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public TimeSpan NotifyFreq { get{TimeSpan NotifyFreq = new TimeSpan();
			NotifyFreq = new TimeSpan(OverdueNotifyFreq);
			return NotifyFreq;}}

	public NotificationSettings()
	{
		Enabled = true;
		OnComplete = true;
		OnOverdue = true;
		// The defaults are a 7-day overdue period and a 7-day reminder frequency, both in ticks.
		OverduePeriod = new TimeSpan(7, 0, 0, 0).Ticks;
		OverdueNotifyFreq = new TimeSpan(7, 0, 0, 0).Ticks;
		OnError = true;
		OnWarning = false;
	}

	/// <summary>
	/// Compares all seven stored fields, and pOther must not be null. This is an overload, not an
	/// override of object.Equals, so code calling object.Equals won't reach it.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	public bool Equals(NotificationSettings pOther)
	{
		if (Enabled != pOther.Enabled)
			return false;
		if (OnComplete != pOther.OnComplete)
			return false;
		if (OnOverdue != pOther.OnOverdue)
			return false;
		if (OverduePeriod != pOther.OverduePeriod)
			return false;
		if (OverdueNotifyFreq != pOther.OverdueNotifyFreq)
			return false;
		if (OnError != pOther.OnError)
			return false;
		if (OnWarning != pOther.OnWarning)
			return false;
		return true;
	}

	public void SetOverdueDefaults(TimeSpan IntervalTime)
	{
		// For example, a 1-day interval gives a 2-day overdue period and a 1-day reminder
		// frequency.
		OverduePeriod = IntervalTime.Ticks * 2;
		OverdueNotifyFreq = IntervalTime.Ticks;
	}
}
