/*
 * Keeps the application's settings in the Windows registry and on disk, and manages the signed-in
 * user's name, password hash and machine identity. RegistryHelper wraps each registry read, write
 * and delete: it opens a new RegistryStore for every call and logs a RegistryException instead of
 * passing it on. AppEnvironment holds the static application name, the registry mode and the data
 * folder chosen from that mode. UserManager loads its static state through RegistryHelper when it
 * is first used, asks for sign-in until the credentials are complete, and packs them into
 * Msg_UserCredentials. RegistryHelper's static constructor reads AppEnvironment.AppName, so the
 * first touch of either helper may create registry keys and the data folder.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace App.Messaging
{
	/// <summary>
	/// Static registry wrapper. When a RegistryException is swallowed, GetValueInSubKey and
	/// GetAppEventKeyValue2 return null and GetAutoRunKeyValue2 returns an empty string.
	/// </summary>
	internal class RegistryHelper
	{
		private const string AppEventsPath = "AppEvents\\Schemes\\Apps";
		private const string AutoRunPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";

		/// <summary>
		/// Set to false in the static constructor and not changed anywhere in this code, so every
		/// caught RegistryException is only logged.
		/// </summary>
		protected static bool ThrowOnError;

		/// <summary>
		/// Runs before the first member is used; for example, the first GetValue from
		/// UserManager.Initialize makes the event keys exist first.
		/// </summary>
		static RegistryHelper()
		{
			ThrowOnError = false;
			EnsureAppEventKeys();
		}

		protected static void EnsureAppEventKeys()
		{
			CreateAppEventKeys2();
		}

		/// <summary>
		/// For each of the five events it calls ChangeKey with the app name (second argument true),
		/// then the event name, then ".Current", with the third argument true. This is the same
		/// order SetAppEventKeyValue uses for one event. A single try wraps every call, so a
		/// failure on one event skips all the events after it.
		/// </summary>
		protected static void CreateAppEventKeys2()
		{
			try
			{
				RegistryStore store = new RegistryStore(RegistryStore.RegistryMode2.RM_User, AppEventsPath, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey("AppLaunch", false, true);
				store.ChangeKey(".Current", false, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey("AppExit", false, true);
				store.ChangeKey(".Current", false, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey("BackupStart", false, true);
				store.ChangeKey(".Current", false, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey("BackupFinishOk", false, true);
				store.ChangeKey(".Current", false, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey("BackupFinishError", false, true);
				store.ChangeKey(".Current", false, true);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::CreateAppEventKeys(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Reads AppName at each call, so after a change to AppEnvironment.AppName all later reads
		/// and writes go to a different key.
		/// </summary>
		protected static string GetAppKeyPath()
		{
			return string.Concat("Software", "\\", AppEnvironment.AppName);
		}

		public static string GetValue(string pKeyName)
		{
			return GetValueInSubKey(string.Empty, pKeyName);
		}

		/// <summary>
		/// GetValue passes string.Empty as the subkey. The mode comes from AppEnvironment.RegMode,
		/// so the same name can read from a different hive after the mode changes.
		/// </summary>
		public static string GetValueInSubKey(string pSubKeyName, string pKeyName)
		{
			try
			{
				string keyPath = RegistryStore.CombineKey(GetAppKeyPath(), pSubKeyName);
				return new RegistryStore(AppEnvironment.RegMode, keyPath, true).GetKeyValue2(pKeyName);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::GetKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
			return null;
		}

		public static void SetValue(QProperty pInfo)
		{
			SetValueInSubKey(string.Empty, pInfo);
		}

		public static void SetValueInSubKey(string pSubKeyName, QProperty pInfo)
		{
			try
			{
				string keyPath = RegistryStore.CombineKey(GetAppKeyPath(), pSubKeyName);
				new RegistryStore(AppEnvironment.RegMode, keyPath, true).SetKeyValue2(pInfo);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::SetKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Deletes the named subkey under the application key, not under the auto-run or event
		/// paths.
		/// </summary>
		public static void DeleteKey2(string pSubKeyName)
		{
			try
			{
				new RegistryStore(AppEnvironment.RegMode, GetAppKeyPath(), true).DeleteSubKey2(pSubKeyName);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::DeleteKey(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Reads the app's value under the machine Run key and writes the same value back, so a
		/// successful test leaves the stored data unchanged. The exception is always swallowed
		/// here, whatever ThrowOnError says. store stays null if the constructor threw, which is
		/// why the log checks it before calling Describe.
		/// </summary>
		public static bool TestHklmAccess()
		{
			RegistryStore store = null;
			bool result = false;
			try
			{
				store = new RegistryStore(RegistryStore.RegistryMode2.RM_Machine, AutoRunPath, true);
				store.SetKeyValue2(new QProperty(AppEnvironment.AppName, store.GetKeyValue2(AppEnvironment.AppName)));
				result = true;
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::HKLMAccessTest(): Exception {0}, {1}", ex.Dump(), store != null ? store.Describe() : string.Empty);
			}
			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::HKLMAccessTest(): Result:{0}", result.ToString());
			return result;
		}

		/// <summary>
		/// Deletes every subkey of the application key whose name is not in keysToSave, comparing
		/// without case.
		/// </summary>
		public static void CleanupKeys2(string[] keysToSave)
		{
			try
			{
				RegistryStore store = new RegistryStore(AppEnvironment.RegMode, GetAppKeyPath(), true);
				string[] subKeys = store.GetSubKeyNames2();
				// BinarySearch needs an array sorted with the same comparer. The sort changes the
				// caller's array in place. Example: {"b","A"} becomes {"A","b"}; subkey "a" is
				// found and kept, and subkey "c" is not found and is deleted.
				Array.Sort(keysToSave, StringComparer.OrdinalIgnoreCase);
				for (int i = 0; i < subKeys.Length; i++)
				{
					if (Array.BinarySearch(keysToSave, subKeys[i], StringComparer.OrdinalIgnoreCase) < 0)
					{
						store.DeleteSubKey2(subKeys[i]);
					}
				}
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::CleanupKeys(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Uses the current RegMode, while TestHklmAccess always uses the machine hive.
		/// </summary>
		public static string GetAutoRunKeyValue2()
		{
			string value = string.Empty;
			try
			{
				value = new RegistryStore(AppEnvironment.RegMode, AutoRunPath, true).GetKeyValue2(AppEnvironment.AppName);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::GetAutoRunKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
			return value;
		}

		public static void SetAutoRunKeyValue2(string pInfo)
		{
			try
			{
				new RegistryStore(AppEnvironment.RegMode, AutoRunPath, true).SetKeyValue2(new QProperty(AppEnvironment.AppName, pInfo));
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::SetAutoRunKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Reads the default (unnamed) value at app name, event, ".Current" under the user's event
		/// schemes. The third ChangeKey argument is false here and true in the setter.
		/// </summary>
		public static string GetAppEventKeyValue2(string pEventName)
		{
			try
			{
				RegistryStore store = new RegistryStore(RegistryStore.RegistryMode2.RM_User, AppEventsPath, true);
				store.ChangeKey(AppEnvironment.AppName, true, false);
				store.ChangeKey(pEventName, false, false);
				store.ChangeKey(".Current", false, false);
				return store.GetKeyValue2(string.Empty);
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::GetAppEventKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
			return null;
		}

		public static void SetAppEventKeyValue(string pEventName, string pInfo)
		{
			try
			{
				RegistryStore store = new RegistryStore(RegistryStore.RegistryMode2.RM_User, AppEventsPath, true);
				store.ChangeKey(AppEnvironment.AppName, true, true);
				store.ChangeKey(pEventName, false, true);
				store.ChangeKey(".Current", false, true);
				store.SetKeyValue2(new QProperty(string.Empty, pInfo));
			}
			catch (RegistryException ex)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "TSRegistry::SetAutoRunKeyValue(): Exception {0}", ex.Dump());
				if (ThrowOnError)
				{
					throw;
				}
			}
		}
	}
}

namespace App.Messaging
{
	/// <summary>
	/// Static holder for the app name, the requested registry mode and the resolved data folder.
	/// </summary>
	internal class AppEnvironment
	{
		protected static string AppNameValue;
		protected static RegistryStore.RegistryMode2 CurrentRegistryMode;
		protected static int FolderKind;
		protected static string AppDataFolderPath;

		/// <summary>
		/// The default mode is machine. ReapplyFolder then resolves the folder and creates it.
		/// </summary>
		static AppEnvironment()
		{
			AppNameValue = "AlbeTec";
			CurrentRegistryMode = RegistryStore.RegistryMode2.RM_Machine;
			FolderKind = 0;
			AppDataFolderPath = string.Empty;
			ReapplyFolder();
		}

		/// <summary>
		/// Writes the folder kind as its number, so it shows the mode actually used even when that
		/// differs from the Mode text.
		/// </summary>
		public static string DescribeState()
		{
			StringBuilder sb = new StringBuilder(128);
			sb.Append("TSEnv");
			sb.AppendFormat(" Mode:{0}", CurrentRegistryMode.ToString());
			sb.AppendFormat(" Folder {0} {1}", FolderKind.ToString(), AppDataFolderPath);
			return sb.ToString();
		}

		public static void Refresh()
		{
			ReapplyFolder();
		}

		protected static void ReapplyFolder()
		{
			ResolveFolder(CurrentRegistryMode);
		}

		/// <summary>
		/// If a *.tsf file exists in the startup folder, the requested mode is replaced by RM_None
		/// and data lives next to the executable. FolderKind records this effective mode, while
		/// CurrentRegistryMode keeps the requested one. A mode outside the three cases leaves the
		/// old path unchanged. CreateDirectory runs on every call.
		/// </summary>
		protected static void ResolveFolder(RegistryStore.RegistryMode2 mode)
		{
			if (FileIoManager.GetFiles(CPath.MakeFullPath(Application.StartupPath, "*.tsf")).Length > 0)
			{
				mode = RegistryStore.RegistryMode2.RM_None;
			}
			FolderKind = (int)mode;
			switch (mode)
			{
				case RegistryStore.RegistryMode2.RM_None:
					AppDataFolderPath = Application.StartupPath;
					break;
				case RegistryStore.RegistryMode2.RM_Machine:
					// The folder is named after AppName at resolve time. Renaming the app later
					// does not move it until Refresh runs.
					AppDataFolderPath = CPath.ConcatPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppName, true);
					break;
				case RegistryStore.RegistryMode2.RM_User:
					AppDataFolderPath = CPath.ConcatPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName, true);
					break;
			}
			FileIoManager.CreateDirectory(AppDataFolderPath);
		}

		public static string AppDataFolder
		{
			get { return AppDataFolderPath; }
		}

		/// <summary>
		/// Changing the name neither re-resolves the folder nor creates event keys under the new
		/// name.
		/// </summary>
		public static string AppName
		{
			get { return AppNameValue; }
			set { AppNameValue = value; }
		}

		public static RegistryStore.RegistryMode2 RegMode
		{
			get { return CurrentRegistryMode; }
			// The folder is only resolved again when the mode really changes. ResolveFolder gets
			// the new value before the field is updated.
			set
			{
				if (CurrentRegistryMode != value)
				{
					ResolveFolder(value);
				}
				CurrentRegistryMode = value;
			}
		}
	}
}

namespace App.Messaging
{
	/// <summary>
	/// All user state is static. Creating an instance clears every OnUserMgrEvent subscriber,
	/// because the constructor resets the shared delegate.
	/// </summary>
	internal class UserManager
	{
		public delegate void UserMgrEventHandler(object sender, EventArgs e);

		public enum SignInPrompt
		{
			Nag = 1,
			Normal = 0,
		}

		/// <summary>
		/// Placed in the password box when a hash is stored. SetPassword treats input equal to it
		/// as unchanged.
		/// </summary>
		private const string PasswordMaskText = "u5ZL913a7N5P";

		private static UserMgrEventHandler userMgrEvent;
		protected static int SignInErrorCode;
		protected static string CurrentUserName;
		protected static string PasswordMask;
		protected static string PasswordHash;
		protected static string CurrentMachineName;
		protected static string MachineGuid;

		public UserManager()
		{
			userMgrEvent = null;
		}

		/// <summary>
		/// Loads user name, password hash, machine name and machine id from the registry on first
		/// use.
		/// </summary>
		static UserManager()
		{
			SignInErrorCode = 0;
			Initialize();
		}

		/// <summary>
		/// Does nothing when both the name and the displayed password match exactly
		/// (case-sensitive). Otherwise it stores both, raises the event, then blocks the calling
		/// thread, polling every 50 ms until the CountdownTimer is Done or the backup manager
		/// reports sign-in.
		/// </summary>
		public static void ApplyCredentials(string pUserName, string pDisplayPassword, bool pAlertArgs)
		{
			if (string.Compare(UserName, pUserName, false) != 0 || string.Compare(DisplayPassword, pDisplayPassword, false) != 0)
			{
				SetUserName(pUserName);
				SetPassword(pDisplayPassword);
				if (userMgrEvent != null)
				{
					RaiseUserMgrEvent(null, new EventArgs());
				}
				CountdownTimer timer = new CountdownTimer(2000d);
				while (!timer.Done && !BackupManager.Manager2.UserSignedIn)
				{
					Thread.Sleep(50);
				}
			}
		}

		/// <summary>
		/// Adds an exact, case-sensitive match of the password hash to the machine and user check.
		/// </summary>
		public static bool IsCurrentUser(Msg_UserCredentials pUserCredentials)
		{
			Debug.Assert(pUserCredentials.pUserName != null, "UserMgr::IsMe()");
			Debug.Assert(CurrentUserName != null, "UserMgr::IsMe");
			return IsThisMachineUser(pUserCredentials) && string.Compare(pUserCredentials.pPwdHash, PasswordHash, false) == 0;
		}

		/// <summary>
		/// The machine id must match exactly, but the user name ignores case: "Bob@x" matches
		/// "bob@x".
		/// </summary>
		public static bool IsThisMachineUser(Msg_UserCredentials pUserCredentials)
		{
			Debug.Assert(pUserCredentials.pUserName != null, "UserMgr::IsThisMyMachine()");
			Debug.Assert(CurrentUserName != null, "UserMgr::IsThisMyMachine");
			return string.Compare(pUserCredentials.pMachineGUID, MachineGuid, false) == 0
				&& string.Compare(pUserCredentials.pUserName, CurrentUserName, true) == 0;
		}

		/// <summary>
		/// With includeUserName true this may show the sign-in dialog, and cancelling it throws
		/// MyAppException 3601. The fields are copied as they stand, even if they are incomplete.
		/// </summary>
		public static Msg_UserCredentials GetUserCredentials2(bool includeUserName)
		{
			if (includeUserName)
			{
				ShowLoginDialog2(SignInPrompt.Normal, true);
			}
			Msg_UserCredentials credentials = new Msg_UserCredentials();
			credentials.pUserName = CurrentUserName;
			credentials.pPwdHash = PasswordHash;
			credentials.pMachineName = CurrentMachineName;
			credentials.pMachineGUID = MachineGuid;
			credentials.Address = Settings.hostUrl;
			credentials.Port = ConnectionManager.ListenerPort.ToString();
			TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "UserMgr::GetUserCredentials(): for {0}.", UserMachineName);
			return credentials;
		}

		public static bool HasValidUserName()
		{
			return CurrentUserName.Length > 0 && IsValidEmail(CurrentUserName);
		}

		/// <summary>
		/// The dialog appears only when credentials are incomplete or the data service reports a
		/// failed sign-in. Each OK applies the entries and refreshes the tip. The loop only ends
		/// with complete credentials or a cancel, which returns the result or throws 3601.
		/// </summary>
		public static DialogResult ShowLoginDialog2(SignInPrompt tipCategory, bool throwExcepWhenCancel)
		{
			DialogResult result = DialogResult.OK;
			if (!HasCredentials(true) || DataServices.DSManager.AuthFailed)
			{
				Msg_BrandingInfo brandingInfo = BackupManager.Manager2.GetAccountInfo2().m_pBrandingInfo;
				AlbeTec.LoginDlg dlg = new AlbeTec.LoginDlg(brandingInfo);
				dlg.TextBox_UserName.Text = CurrentUserName;
				dlg.TextBox_Password.Text = PasswordMask;
				dlg.CheckBox_RememberPassword.Checked = Settings.TheRememberLogin;
				dlg.TextBox_TipSignInReason.Text = GetSignInReason(tipCategory, brandingInfo);
				do
				{
					result = dlg.ShowDialog();
					if (result != DialogResult.OK)
					{
						if (throwExcepWhenCancel)
						{
							throw new MyAppException(3601, "Valid User Name and Password required, canceling operation");
						}
						return result;
					}
					bool rememberLogin = dlg.CheckBox_RememberPassword.Checked;
					ApplyCredentials(dlg.TextBox_UserName.Text, dlg.TextBox_Password.Text, rememberLogin);
					dlg.TextBox_TipSignInReason.Text = GetSignInReason(tipCategory, brandingInfo);
					if (!HasCredentials(true))
					{
						string message = string.Format("Error: {0}", GetSignInErrorString());
						Debug.Assert(SignInErrorCode != 0, string.Format("UserMgr::ShowLoginDialog(): missing error code. {0}", message));
						// The exception is created with Dialog and Log notification but not
						// thrown, so the loop goes on and shows the dialog again.
						new MyAppException(SignInErrorCode, message, null, MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Sign In Error");
					}
					// Saves settings only when the remember flag changed, so an unchanged OK does
					// not rewrite them.
					if (rememberLogin != Settings.TheRememberLogin)
					{
						Settings.TheRememberLogin = rememberLogin;
						Settings.CurrentSettings.Save();
					}
				}
				while (!HasCredentials(true));
			}
			return result;
		}

		public static string GetArchivePassword()
		{
			return HostManager.ArchivePassword;
		}

		/// <summary>
		/// Level 0 means no valid name, 1 a valid name with no password, 2 both. Example: "a@b"
		/// with an empty mask gives level 1, so HasCredentials(true) is false and
		/// HasCredentials(false) is true.
		/// </summary>
		public static bool HasCredentials(bool FullInfo)
		{
			int level = 0;
			if (HasValidUserName())
			{
				level = 1;
				if (PasswordMask.Length != 0)
				{
					level = 2;
				}
			}
			if (FullInfo)
			{
				return level == 2;
			}
			return level > 0;
		}

		public static bool IsValidEmail(string pUserName)
		{
			return pUserName.IndexOf("@") > 0;
		}

		/// <summary>
		/// The mask shows whether a hash is stored, without keeping a password. The stored machine
		/// name overrides Environment.MachineName only when it is not empty. A missing machine id
		/// is generated once and saved, so later runs reuse it.
		/// </summary>
		private static void Initialize()
		{
			CurrentUserName = RegistryHelper.GetValue("UserName");
			PasswordHash = RegistryHelper.GetValue("_drowssap");
			if (PasswordHash.Length > 0)
			{
				PasswordMask = PasswordMaskText;
			}
			else
			{
				PasswordMask = string.Empty;
			}
			CurrentMachineName = Environment.MachineName;
			string machineName = RegistryHelper.GetValue("_mn");
			if (machineName.Length != 0)
			{
				CurrentMachineName = machineName;
			}
			MachineGuid = RegistryHelper.GetValue("_mg");
			if (MachineGuid.Length == 0)
			{
				MachineGuid = LicenseUtils.GenerateId();
				RegistryHelper.SetValue(new QProperty("_mg", MachineGuid));
			}
			Debug.Assert(MachineGuid.Length == 32, "UserMgr::Init()");
		}

		/// <summary>
		/// Trims the name and writes to the registry only when it differs, case-sensitively.
		/// </summary>
		private static void SetUserName(string pUserName)
		{
			string userName = pUserName.Trim();
			if (string.Compare(userName, CurrentUserName, false) != 0)
			{
				CurrentUserName = userName;
				RegistryHelper.SetValue(new QProperty("UserName", userName));
			}
		}

		/// <summary>
		/// The trimmed input is compared with the mask, so a password typed as the mask text is
		/// taken as "no change". A non-empty new password is hashed with SHA-1 over its ASCII bytes
		/// (non-ASCII characters become '?') and turned to hex. An empty one clears both the hash
		/// and the mask. Either way the hash is saved.
		/// </summary>
		private static void SetPassword(string pDisplayPassword)
		{
			string password = pDisplayPassword.Trim();
			if (string.Compare(password, PasswordMask, false) != 0)
			{
				if (password.Length != 0)
				{
					byte[] bytes = Encoding.ASCII.GetBytes(password);
					PasswordHash = SizeFormatter.ToHexString(new SHA1Managed().ComputeHash(bytes));
					PasswordMask = PasswordMaskText;
				}
				else
				{
					PasswordHash = string.Empty;
					PasswordMask = string.Empty;
				}
				RegistryHelper.SetValue(new QProperty("_drowssap", PasswordHash));
			}
		}

		/// <summary>
		/// A valid user name with a rejected sign-in gets the error text, which also sets
		/// SignInErrorCode. Otherwise the nag text comes first, then text that depends on the
		/// edition.
		/// </summary>
		private static string GetSignInReason(SignInPrompt tipCategory, Msg_BrandingInfo pBrandingInfo)
		{
			if (HasCredentials(false))
			{
				return string.Format("Error: {0}", GetSignInErrorString());
			}
			if (tipCategory == SignInPrompt.Nag)
			{
				return "It's time to Register! A valid User Name and Password is now required. ";
			}
			if (Edition2.EditionCode == Edition.Basic)
			{
				return string.Format("Sign In is required for many {0} features, including email notifications and automatic updates.{1}Click Cancel to skip Sign In.", pBrandingInfo.m_pAppTitle, Environment.NewLine);
			}
			return string.Format("Sign In is required for many {0} features, including email notifications, backup to a remote computer, and encrypted archives.{1}Click Cancel to skip Sign In.", pBrandingInfo.m_pAppTitle, Environment.NewLine);
		}

		/// <summary>
		/// Checks run in order and set SignInErrorCode as a side effect: 3602 no name, 3603 no "@",
		/// 3604 no password. Otherwise it takes the data service's code and message.
		/// </summary>
		private static string GetSignInErrorString()
		{
			if (CurrentUserName.Length == 0)
			{
				SignInErrorCode = 3602;
				return "Please enter your User Name.";
			}
			if (!IsValidEmail(CurrentUserName))
			{
				SignInErrorCode = 3603;
				return "Invalid User Name. Did you enter a valid email address?";
			}
			if (PasswordMask.Length == 0)
			{
				SignInErrorCode = 3604;
				return "Please enter your Password.";
			}
			Debug.Assert(HasCredentials(true), "UserMgr::GetSignInErrorStr()");
			SignInErrorCode = DataServices.DSManager.SignInErrCode;
			return DataServices.DSManager.SignInErrMsg;
		}

		public static string UserName
		{
			get { return CurrentUserName; }
		}

		public static string DisplayPassword
		{
			get { return PasswordMask; }
		}

		public static string ComputerName
		{
			get { return CurrentMachineName; }
		}

		public static string ComputerGuid
		{
			get { return MachineGuid; }
		}

		/// <summary>
		/// Gives "user:machine", used in trace lines.
		/// </summary>
		public static string UserMachineName
		{
			get { return string.Format("{0}:{1}", CurrentUserName, CurrentMachineName); }
		}

		/// <summary>
		/// On a static member, Synchronized locks the type, so adding, removing and raising
		/// handlers are serialized with each other.
		/// </summary>
		public static event UserMgrEventHandler OnUserMgrEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { userMgrEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { userMgrEvent -= value; }
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static void RaiseUserMgrEvent(object sender, EventArgs e)
		{
			if (userMgrEvent != null)
			{
				userMgrEvent(sender, e);
			}
		}
	}
}
