using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using App.Messaging;

/// <summary>
/// The application settings, kept as XML in the data folder. A missing file gives the defaults
/// set here. CurrentSettings is the copy the running program uses; the settings dialog edits a
/// copy from LoadCopy and saves it.
/// </summary>
[Serializable]
[XmlRoot("Settings")]
public class Settings
{
	[XmlElement("Host")]
	public CHostSettings m_pHostSettings;
	[XmlElement("UI")]
	public CUISettings m_pUISettings;
	[XmlElement("Log")]
	public CLogSettings m_pLogSettings;
	[XmlElement("System")]
	public CSystemSettings m_pSystemSettings;
	[XmlElement("Internal")]
	public CInternalSettings m_pInternalSettings;

	// 0: none stored, 1 and 2 are RegistryStore.RegistryMode2 values (see MainWdw.Initialize).
	public int RegistryMode;
	public string AppTitle;
	public bool SoundsOn;
	public bool HideWhenMinimized;
	public bool WakeComputerOnStandBy;
	public bool KeepAwake;
	public bool AutoStart;
	public bool RememberLogin;
	// Bits per second; the settings dialog stores its bytes per second times 8.
	public int DataTransferSpeedBps;

	// The directory server and the web pages of the account; both are on this machine unless
	// the settings file says otherwise.
	public string DirectoryServerAddress;
	public int DirectoryServerPort;
	public string WebPagesBaseUrl;

	[XmlIgnore]
	public string FileName;

	protected static Settings m_pCurrentSettings = null;

	protected static string m_pDfltFileName = "Settings";
	protected static string m_pFileNameExtension = ".xml";

	/// <summary>
	/// Page of each TSWebLinkT, by its value.
	/// </summary>
	protected static string[] m_WebPageNames = { "", "register", "login", "logout", "account", "viewhost", "viewkey", "buy", "help", "help/settings", "help/purge" };

	public Settings()
	{
		m_pHostSettings = new CHostSettings();
		m_pUISettings = new CUISettings();
		m_pLogSettings = new CLogSettings();
		m_pSystemSettings = new CSystemSettings();
		m_pInternalSettings = new CInternalSettings();

		RegistryMode = 0;
		AppTitle = AppEnvironment.AppName;
		SoundsOn = true;
		HideWhenMinimized = true;
		WakeComputerOnStandBy = false;
		KeepAwake = false;
		AutoStart = true;
		RememberLogin = true;
		DataTransferSpeedBps = 800000000;	// the top of the dialog's range, 100,000,000 bytes per second

		DirectoryServerAddress = "127.0.0.1";
		DirectoryServerPort = 11038;
		WebPagesBaseUrl = "http://127.0.0.1:11038";

		FileName = string.Empty;
	}

	/// <summary>
	/// Loads the settings file and makes it the current settings. An empty name means the default
	/// file in the data folder; a file that does not exist gives the defaults.
	/// </summary>
	public static void Load(string pFileName)
	{
		if (!SizeFormatter.HasText(pFileName))
			pFileName = CPath.MakeFullPath(AppEnvironment.AppDataFolder, m_pDfltFileName, m_pFileNameExtension);

		m_pCurrentSettings = ReadFile(pFileName);
	}

	/// <summary>
	/// A separate copy of the saved settings, to edit and save without touching the current ones.
	/// </summary>
	public static Settings LoadCopy()
	{
		return ReadFile(CurrentSettings.FileName);
	}

	protected static Settings ReadFile(string pFileName)
	{
		Settings pSettings;
		try
		{
			if (File.Exists(pFileName))
			{
				XmlSerializer pSerializer = new XmlSerializer(typeof(Settings));
				using (StreamReader pReader = new StreamReader(pFileName, Encoding.UTF8))
					pSettings = (Settings)pSerializer.Deserialize(pReader);
			}
			else
				pSettings = new Settings();
		}
		catch (Exception pEx)
		{
			throw new MyAppException(3090, string.Format("Unable to load settings from {0}.", pFileName), pEx);
		}
		pSettings.FileName = pFileName;
		TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "Settings::Load(): {0}", pFileName);
		return pSettings;
	}

	public void Save()
	{
		try
		{
			XmlSerializer pSerializer = new XmlSerializer(typeof(Settings));
			using (StreamWriter pWriter = new StreamWriter(FileName, false, Encoding.UTF8))
				pSerializer.Serialize(pWriter, this);
		}
		catch (Exception pEx)
		{
			throw new MyAppException(3091, string.Format("Unable to save settings to {0}.", FileName), pEx);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool AreSettingsDefined()
	{
		return m_pCurrentSettings != null;
	}

	public static Settings CurrentSettings
	{
		get
		{
			System.Diagnostics.Debug.Assert(m_pCurrentSettings != null, "Settings::get_CurrentSettings(): not loaded");
			return m_pCurrentSettings;
		}
	}

	/// <summary>
	/// The address of a web page of the account, under WebPagesBaseUrl.
	/// </summary>
	public static string GetDSUrl(TSWebLinkT Link)
	{
		string pBase = CurrentSettings.WebPagesBaseUrl.TrimEnd('/');
		string pPage = m_WebPageNames[(int)Link];
		return (pPage.Length > 0) ? string.Format("{0}/{1}", pBase, pPage) : pBase;
	}

	/// <summary>
	/// Internal settings use 0 for "not set"; this gives the default then.
	/// </summary>
	public static int GetEffectiveSetting(int Value, int DefaultValue)
	{
		return (Value != 0) ? Value : DefaultValue;
	}

	/// <summary>
	/// Turns off what the current edition does not allow (Edition2's rules).
	/// </summary>
	public void EnforceEditionLimits()
	{
		if (Edition2.MaxHostedUsers == 0)
			m_pHostSettings.HostModeEnabled = false;
		if (m_pHostSettings.ArchiveTypeCode == ArchiveTypes.Encrypted && !Edition2.EnbEncryptedArchiveType)
			m_pHostSettings.ArchiveType = CHostSettings.GetArchiveTypeStr(ArchiveTypes.Native);
		if (!Edition2.EnbLaunchOnStartup)
			AutoStart = false;
		if (!Edition2.EnbSounds)
			SoundsOn = false;
	}

	/// <summary>
	/// Compares what the settings dialog edits; the internal settings are not compared.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public bool Equals(Settings pOther)
	{
		if (pOther == null)
			return false;
		return RegistryMode == pOther.RegistryMode
			&& SoundsOn == pOther.SoundsOn
			&& HideWhenMinimized == pOther.HideWhenMinimized
			&& WakeComputerOnStandBy == pOther.WakeComputerOnStandBy
			&& KeepAwake == pOther.KeepAwake
			&& AutoStart == pOther.AutoStart
			&& RememberLogin == pOther.RememberLogin
			&& DataTransferSpeedBps == pOther.DataTransferSpeedBps
			&& 0 == String.Compare(m_pSystemSettings.TmpDir, pOther.m_pSystemSettings.TmpDir, true)
			&& m_pHostSettings.Equals(pOther.m_pHostSettings)
			&& m_pUISettings.Equals(pOther.m_pUISettings)
			&& m_pLogSettings.Equals(pOther.m_pLogSettings);
	}

	[XmlIgnore]
	public CHostSettings HostSettings { get { return m_pHostSettings; } }
	[XmlIgnore]
	public CUISettings UISettings { get { return m_pUISettings; } }
	[XmlIgnore]
	public CLogSettings LogSettings { get { return m_pLogSettings; } }
	[XmlIgnore]
	public CSystemSettings SystemSettings { get { return m_pSystemSettings; } }
	[XmlIgnore]
	public CInternalSettings InternalSettings { get { return m_pInternalSettings; } }

	// Shortcuts to the current settings.
	public static bool AutoLaunch { get { return CurrentSettings.AutoStart; } }
	public static bool HostMode { get { return CurrentSettings.m_pHostSettings.HostModeEnabled; } }
	public static bool TheRememberLogin
	{
		get { return CurrentSettings.RememberLogin; }
		set { CurrentSettings.RememberLogin = value; }
	}
	public static bool HideOnMinimize { get { return CurrentSettings.HideWhenMinimized; } }
	public static bool WakeSystem { get { return CurrentSettings.WakeComputerOnStandBy; } }
	public static bool KeepSystemAwake { get { return CurrentSettings.KeepAwake; } }
	public static int KeepAwakeTime { get { return CurrentSettings.m_pInternalSettings.KeepAwakeTime; } }
	public static int DataTransferSpeed { get { return CurrentSettings.DataTransferSpeedBps; } }
	public static int OverdueWarningSlots { get { return CurrentSettings.m_pInternalSettings.OverdueWarningSlots; } }
	public static int OverdueErrorSlots { get { return CurrentSettings.m_pInternalSettings.OverdueErrorSlots; } }
	public static string hostUrl { get { return CurrentSettings.m_pHostSettings.HostUrl; } }
	public static string HostedArchiveFolder { get { return CurrentSettings.m_pHostSettings.HostedArchivePath; } }
}
