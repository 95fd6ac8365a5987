/*
 * Holds one backup profile's identity, status, file totals, destination, schedule and notification
 * settings in public fields. Both constructors run InitializeFields first, so no string field
 * starts null and the next run time starts at DateTime.MinValue; the two-argument constructor then
 * sets the name and GUID.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

public class ProfileInfo
{
	public string m_pProfileGuid;
	public string m_pProfileName;
	public ProfileStatus m_ProfileStatus;
	public long m_FilesTotalCount;
	public long m_FilesTotalSize;
	public string m_pDest;
	public string m_pDestGuid;
	public QDateTime m_NextRunTimeUtc;

	public string m_pSchedDesc;
	public uint m_SchedInterval;
	public uint m_ActivationMethod;
	public NotificationSettings m_pNotificationSettings;

	public ProfileInfo(string pProfileName, string pProfileGuid)
	{
		InitializeFields();

		this.m_pProfileName = pProfileName;
		this.m_pProfileGuid = pProfileGuid;
	}

	public ProfileInfo()
	{
		InitializeFields();
	}

	protected void InitializeFields()
	{
		m_pProfileName = string.Empty;
		m_pProfileGuid = string.Empty;
		m_ProfileStatus = ProfileStatus.New;
		m_FilesTotalSize = 0;
		m_FilesTotalCount = 0;
		m_pDest = string.Empty;
		m_pDestGuid = string.Empty;
		m_NextRunTimeUtc = new QDateTime(DateTime.MinValue);

		m_pSchedDesc = string.Empty;
		m_ActivationMethod = 0;
		m_SchedInterval = 0;

		// Each profile gets its own settings object with the NotificationSettings defaults.
		m_pNotificationSettings = new NotificationSettings();
	}
}
