/*
 * Keeps this machine's hosting state in step with the directory server, through static caches that
 * CheckStatus2 refreshes on each poll. Hosted users come first: the server list is trimmed to the
 * licensed count and merged into a local list whose entries keep their computed storage figures.
 * Once that list exists and every entry has finished its initial calculation, UpdateMachineInfo
 * pushes changed per-user totals and a machine summary. Host info, account info and version info
 * are then refetched when the server reports newer data. Version checks wait until machine info
 * has been sent once. Public getters mostly read the caches, and a few force a fetch.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace App.Messaging
{
	internal class HostManager
	{
		/// <summary>
		/// Taken in DSGetHostedUsers2 around replacing HostedUsersFromServer and merging into
		/// HostedUsers, so the two lists change together.
		/// </summary>
		public static object SyncLock;

		/// <summary>
		/// Minimum gap, in minutes, between version-info requests in DSGetVersionInfo2.
		/// </summary>
		protected static int VersionCheckMinutes;

		/// <summary>
		/// Five-minute poll interval (300000 ms) that MachineInfoExpired reads; UpdateMachineInfo
		/// restarts it on entry.
		/// </summary>
		protected static CountdownTimer MachineInfoTimer;

		/// <summary>
		/// Stays DateTime.MinValue until the first successful machine-info send; version checks are
		/// held back until then.
		/// </summary>
		protected static DateTime MachineInfoSentTime;

		/// <summary>
		/// Forces a machine-info send at least every four hours even when nothing has changed.
		/// </summary>
		protected static CountdownTimer MachineInfoSendTimer;

		/// <summary>
		/// Cleared by user-manager events so the next UpdateMachineInfo sends whether or not
		/// anything else changed.
		/// </summary>
		protected static bool MachineInfoUpToDate;

		/// <summary>
		/// Last reported host-mode flag, IP address, port text and UTC offset; each is compared
		/// with the current value to decide whether a resend is needed.
		/// </summary>
		protected static bool LastHostModeEnabled;

		protected static string LastLocalIPAddress;

		protected static string LocalPortText;

		protected static TimeSpan LastUtcOffset;

		/// <summary>
		/// Host info from the directory server; a cache with an empty archive password is treated
		/// as missing and refetched.
		/// </summary>
		protected static Msg_HostInfo HostInfoCache;

		protected static DateTime HostInfoFetchTime;

		protected static DateTime AccountInfoFetchTime;

		protected static Msg_AccountInfo AccountInfoCache;

		protected static DateTime VersionInfoCheckTime;

		protected static DateTime VersionInfoRequestTime;

		protected static Msg_VersionInfo VersionInfoCache;

		/// <summary>
		/// Local hosted-user entries that persist across refreshes and carry computed space and
		/// file counts; SyncHostedUsers2 edits this list in place.
		/// </summary>
		protected static ArrayList HostedUsers;

		/// <summary>
		/// Last list as returned by the server; its stored counts are the reference that
		/// UpdateMachineInfo compares local counts against.
		/// </summary>
		protected static ArrayList HostedUsersFromServer;

		/// <summary>
		/// Stamped only on non-cached fetches, so it also marks whether a full fetch has been
		/// attempted.
		/// </summary>
		protected static DateTime HostedUsersFetchTime;

		protected static ArrayList RemoteHostsCache;

		protected static DateTime RemoteHostsFetchTime;

		public static bool Ready
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// True once DSGetHostedUsers2 has run at least once with useCache false, even if
				// that fetch failed.
				return HostManager.HostedUsersFetchTime > DateTime.MinValue;
			}
		}

		public static bool InitialCalcDone
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Starts true, so an empty hosted-user list counts as done.
				bool flag = true;
				for (int i = 0; i < HostManager.HostedUsers.Count; i++)
				{
					if (!((HostedUserInfo)HostManager.HostedUsers[i]).InitialCalcDone)
					{
						flag = false;
						break;
					}
				}
				return flag;
			}
		}

		public static string ArchivePassword
		{
			get
			{
				// The cached copy is used unless it is missing or has an empty password, in which
				// case the host info is fetched again.
				Msg_HostInfo hostInfo = HostManager.DSGetHostInfo2(true);
				if (Msg_HostInfo.IsValid(hostInfo))
				{
					string str = hostInfo.pArchivePassword;
					Debug.Assert(str.Length > 0, "HostMgr::get_ArchivePassword()");
					return str;
				}
				// The error code shows why no key was obtained: offline, not signed in, or signed
				// in but the fetch still failed.
				if (!DirectoryServices.DSManager.SessionActive)
				{
					if (!DirectoryServices.DSManager.IsOnline)
					{
						throw new AppErrorException(3024, "An internet connection is required for operations using encryption.");
					}
					else
					{
						throw new AppErrorException(3903, "Not connected to Directory Server. Sign In is required for operations using encryption.");
					}
				}
				else
				{
					throw new AppErrorException(3025, "Operation failed. Unable to obtain encryption key. Please try again.");
				}
			}
		}

		protected static bool MachineInfoExpired
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Due when machine info has never been sent or the five-minute timer has run out.
				return !HostManager.HasValue(HostManager.MachineInfoSentTime) || HostManager.MachineInfoTimer.Done;
			}
		}

		static HostManager()
		{
			object syncObject = new object();
			HostManager.SyncLock = syncObject;
			HostManager.VersionCheckMinutes = 10;
			CountdownTimer machineInfoTimer = new CountdownTimer(300000u, true);
			HostManager.MachineInfoTimer = machineInfoTimer;
			HostManager.MachineInfoSentTime = DateTime.MinValue;
			// Four hours, converted to milliseconds.
			CountdownTimer sendTimer = new CountdownTimer((double)CountdownTimer.HoursToMsec(4));
			HostManager.MachineInfoSendTimer = sendTimer;
			HostManager.MachineInfoUpToDate = true;
			HostManager.LastHostModeEnabled = false;
			string empty = string.Empty;
			HostManager.LastLocalIPAddress = empty;
			string empty1 = string.Empty;
			HostManager.LocalPortText = empty1;
			HostManager.LastUtcOffset = new TimeSpan(0L);
			HostManager.HostInfoCache = null;
			HostManager.HostInfoFetchTime = DateTime.MinValue;
			HostManager.AccountInfoFetchTime = DateTime.MinValue;
			HostManager.AccountInfoCache = null;
			HostManager.VersionInfoCheckTime = DateTime.MinValue;
			HostManager.VersionInfoRequestTime = DateTime.MinValue;
			HostManager.VersionInfoCache = null;
			// The null assignments are followed by fresh one-slot lists, so HostedUsers and
			// HostedUsersFromServer are never null after construction.
			HostManager.HostedUsers = null;
			HostManager.HostedUsersFromServer = null;
			HostManager.HostedUsersFetchTime = DateTime.MinValue;
			HostManager.RemoteHostsCache = null;
			HostManager.RemoteHostsFetchTime = DateTime.MinValue;
			HostManager.HostedUsers = new ArrayList(1);
			HostManager.HostedUsersFromServer = new ArrayList(1);
			// Any user-manager event marks machine info as stale.
			UserManager.OnUserMgrEvent += new UserManager.UserMgrEventHandler(HostManager.OnUserMgrChanged);
		}

		public HostManager()
		{
		}

		public static void OnUserMgrChanged(object sender, EventArgs e)
		{
			HostManager.MachineInfoUpToDate = false;
		}

		public static void CheckStatus2()
		{
			DateTime hostInfoReadTime;
			DateTime hUReadTime;
			DirectoryServices dSManager;
			DateTime versionInfoReadTime;
			DateTime lastHUListRead;
			DateTime lastHostInfoRead;
			DateTime lastVersionInfoRead;
			try
			{
				// Nothing is polled until the backup manager reports the directory service as
				// ready.
				if (!BackupManager.Manager2.DSReady)
				{
					return;
				}
				dSManager = DirectoryServices.DSManager;
				hUReadTime = dSManager.HUReadTime;
				DateTime dateTime = hUReadTime;
				lastHUListRead = dateTime;
				// Refetches hosted users when the server's last read time for the list is newer
				// than the local fetch.
				if (QDateTime.Elapsed(lastHUListRead, HostManager.HostedUsersFetchTime))
				{
					HostManager.DSGetHostedUsers2(false);
				}
				// Machine info is computed only after hosted users have been fetched and every
				// entry has its initial totals, so partial sums are never reported.
				if (HostManager.HasValue(HostManager.HostedUsersFetchTime) && InitialCalcDone && HostManager.MachineInfoExpired)
				{
					HostManager.UpdateMachineInfo();
				}
				dSManager = DirectoryServices.DSManager;
				hostInfoReadTime = dSManager.HostInfoReadTime;
				DateTime dateTime1 = hostInfoReadTime;
				lastHostInfoRead = dateTime1;
				if (QDateTime.Elapsed(lastHostInfoRead, HostManager.HostInfoFetchTime))
				{
					HostManager.DSGetHostInfo2(false);
				}
				// Account info uses the host-info read time as its trigger and runs only in
				// editions that support it.
				if (Edition2.AccountInfoSupport && QDateTime.Elapsed(lastHostInfoRead, HostManager.AccountInfoFetchTime))
				{
					HostManager.DSGetAccountInfo2();
				}
				dSManager = DirectoryServices.DSManager;
				versionInfoReadTime = dSManager.VersionInfoReadTime;
				DateTime dateTime2 = versionInfoReadTime;
				lastVersionInfoRead = dateTime2;
				// Version info is checked only after machine info has been sent at least once;
				// DSGetVersionInfo2 applies its own throttles as well.
				if (HostManager.HasValue(HostManager.MachineInfoSentTime) && QDateTime.Elapsed(lastVersionInfoRead, HostManager.VersionInfoCheckTime))
				{
					HostManager.DSGetVersionInfo2();
				}
			}
			catch (MyAppException)
			{
			}
			catch (Exception exception)
			{
				new AppErrorException(3701, "HostMgr::CheckStatus()", exception);
			}
		}

		public static Msg_UserCredentials GetHostCredentials(Msg_UserCredentials credentials)
		{
			// Other users' credentials are resolved by the directory server.
			if (!UserManager.IsCurrentUser(credentials))
			{
				Msg_UserCredentials msgUserCredentials = DirectoryServices.DSManager.GetHostCredentials(credentials);
				return msgUserCredentials;
			}
			else
			{
				// The current user is answered locally: a copy with no host folder, auth result 1
				// and an empty message, which GetHostedArchivePath2 maps to the hosted archive
				// root.
				Msg_UserCredentials msgUserCredential = credentials.Clone();
				msgUserCredential.HostFolderName = null;
				msgUserCredential.AuthResults = 1;
				msgUserCredential.AuthResultsMsg = string.Empty;
				return msgUserCredential;
			}
		}

		public static Msg_RemoteHost GetRemoteHost2(string hostName, string accountName)
		{
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Info, "HostMgr::GetRemoteHost(): Entry, Remote Host:{0}.", (object)hostName);
			// Always refreshes the remote-host list first; the result is null if no cached host
			// matches or no list has ever been fetched.
			HostManager.DSGetRemoteHosts(false);
			return HostManager.FindRemoteHost(hostName, accountName);
		}

		public static string GetHostedArchivePath2(Msg_UserCredentials credentials)
		{
			string hostFolderName = credentials.HostFolderName;
			// The current user comes with no host folder (GetHostCredentials); its archive is the
			// hosted archive folder itself.
			if (string.IsNullOrEmpty(hostFolderName))
			{
				return Settings.HostedArchiveFolder;
			}
			Debug.Assert(hostFolderName[0] != '\\', "HostMgr::GetHostedArchivePath()");
			return string.Format("{0}\\{1}", Settings.HostedArchiveFolder, hostFolderName);
		}

		public static QProperties GetHostedUserProperties(Msg_UserCredentials credentials)
		{
			// Both counts default to zero when the credentials match no hosted user.
			QProperties qProperty = new QProperties();
			qProperty.AddInt64("FileCount", (long)0);
			qProperty.AddInt64("StorageUsed", (long)0);
			HostedUserInfo hostedUser = HostManager.FindHostedUser(HostManager.HostedUsers, credentials);
			if (hostedUser != null)
			{
				qProperty.SetAt("FileCount", hostedUser.GetFileCount2());
				qProperty.SetAt("StorageUsed", hostedUser.GetSpaceUsed());
			}
			return qProperty;
		}

		public static long GetUserStorageUsed(string userName)
		{
			long total = (long)0;
			for (int i = 0; i < HostManager.HostedUsers.Count; i++)
			{
				HostedUserInfo item = (HostedUserInfo)HostManager.HostedUsers[i];
				// One user name can appear on several machines, so every case-insensitive match
				// with a machine name adds to the total; entries without a machine name are
				// skipped.
				if (string.Compare(item.UserName, userName, true) == 0 && item.MachineName.Length > 0)
				{
					total = total + item.CalculateSpaceUsed(HostedUserInfo.CalcMode.CalcNoWait);
				}
			}
			return total;
		}

		public static void RefreshHostedUser(Msg_UserCredentials credentials)
		{
			HostedUserInfo hostedUser = HostManager.FindHostedUser(HostManager.HostedUsers, credentials);
			if (hostedUser != null)
			{
				// Only invalidates the stored figure, which is recalculated on a later request.
				hostedUser.InvalidateStorageUsed2();
			}
		}

		protected static HostedUserInfo FindHostedUser(ArrayList users, Msg_UserCredentials credentials)
		{
			HostedUserInfo item = null;
			// Returns the first match, or null when none matches or the list is empty.
			for (int i = 0; i < users.Count; i++)
			{
				HostedUserInfo hostedUser = (HostedUserInfo)users[i];
				if (!hostedUser.MatchesCredentials(credentials))
				{
					continue;
				}
				item = hostedUser;
				break;
			}
			return item;
		}

		protected static HostedUserInfo FindHostedUserByName(ArrayList users, string userName)
		{
			HostedUserInfo item = null;
			for (int i = 0; i < users.Count; i++)
			{
				HostedUserInfo hostedUser = (HostedUserInfo)users[i];
				// Case-insensitive comparison, first match wins.
				if (string.Compare(hostedUser.UserName, userName, true) != 0)
				{
					continue;
				}
				item = hostedUser;
				break;
			}
			return item;
		}

		protected static int IndexOfHostedUser(ArrayList users, HostedUserInfo user)
		{
			// Returns -1 when the user is absent; callers use that to tell whether a user is
			// present.
			int num = -1;
			for (int i = 0; i < users.Count; i++)
			{
				if (!((HostedUserInfo)users[i]).IsSameUser(user))
				{
					continue;
				}
				num = i;
				return num;
			}
			return num;
		}

		public static HostedUserInfo GetHostedUser(string userName)
		{
			HostedUserInfo hostedUser = HostManager.FindHostedUserByName(HostManager.HostedUsers, userName);
			// A miss triggers one non-cached fetch from the server before null is returned.
			if (hostedUser == null)
			{
				HostManager.DSGetHostedUsers2(false);
				hostedUser = HostManager.FindHostedUserByName(HostManager.HostedUsers, userName);
			}
			return hostedUser;
		}

		public static long GetHUStorageQuota2(string userName)
		{
			HostedUserInfo hostedUser;
			long num;
			hostedUser = HostManager.GetHostedUser(userName);
			if (hostedUser == null)
			{
				// An unknown user is an error here instead of a zero quota.
				throw new AppErrorException(3702, string.Format("User {0} is not an authorized {1}.", userName, "Hosted User"));
			}
			num = hostedUser.SpaceAllocated;
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, string.Format("HostMgr::GetHUStorageQuota(): Quota for {0} is {1}.", userName, SizeFormatter.FormatSize(num)));
			return num;
		}

		public static Msg_UserCredentials TestHost2(Msg_UserCredentials credentials)
		{
			Msg_UserCredentials msgUserCredential;
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::TestHost(): Entry");
			msgUserCredential = null;
			try
			{
				msgUserCredential = DirectoryServices.DSManager.TestHostAccess(credentials);
				string str = string.Empty;
				MessageBoxIcon messageBoxIcon;
				// Icon choice: no reply gives an error icon; a reply with an empty user name also
				// gives an error icon; a nonzero auth code gives a warning such as "message [5]";
				// otherwise an information icon with the server message.
				if (credentials == null || msgUserCredential == null)
				{
					messageBoxIcon = MessageBoxIcon.Hand;
					str = "Could not perform test of host. Host information unavailable.";
				}
				else if (msgUserCredential.pUserName.Length != 0)
				{
					if (msgUserCredential.AuthErrCode != 0)
					{
						messageBoxIcon = MessageBoxIcon.Warning;
						str = string.Format("{0} [{1}]", msgUserCredential.AuthResultsMsg, msgUserCredential.AuthErrCode.ToString());
					}
					else
					{
						messageBoxIcon = MessageBoxIcon.Asterisk;
						str = string.Format("{0}", msgUserCredential.AuthResultsMsg);
					}
				}
				else
				{
					messageBoxIcon = MessageBoxIcon.Hand;
					str = string.Format("Could not perform test of host {0}.", credentials.FullHostName);
				}
				MessageBox.Show(str, "Host Access Test", MessageBoxButtons.OK, messageBoxIcon);
			}
			catch (ServiceException serviceException)
			{
				MessageBox.Show(string.Format("Could not perform test of host {0}. {1}", credentials.FullHostName, serviceException.Message), "Host Access Test", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			catch (Exception exception)
			{
				MessageBox.Show(string.Format("Could not perform test of host {0}. {1}", credentials.FullHostName, exception.Message), "Host Access Test", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return msgUserCredential;
		}

		public static Msg_HostInfo GetHostInfo()
		{
			return HostManager.DSGetHostInfo2(true);
		}

		public static ArrayList GetHostedUsers2()
		{
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::GetHostedUsers(): Entry.");
			ArrayList arrayLists1 = HostManager.DSGetHostedUsers2(true);
			Debug.Assert(arrayLists1 != null, "HostMgr::GetHostedUsers()");
			return arrayLists1;
		}

		/// <summary>
		/// Returns only the cache that CheckStatus2 fills, so the result is null until a fetch has
		/// succeeded.
		/// </summary>
		public static Msg_VersionInfo GetVersionInfo()
		{
			return HostManager.VersionInfoCache;
		}

		public static Msg_AccountInfo GetAccountInfo()
		{
			return HostManager.AccountInfoCache;
		}

		public static Msg_PolicyInfo GetPolicyInfo2()
		{
			Msg_PolicyInfo msgPolicyInfo;
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::GetPolicyInfo(): Entry.");
			msgPolicyInfo = null;
			if (HostManager.AccountInfoCache != null)
			{
				// Null until account info has been fetched.
				msgPolicyInfo = HostManager.AccountInfoCache.m_pPolicyInfo;
			}
			return msgPolicyInfo;
		}

		public static BwSetting GetBandwidthPolicy2()
		{
			BwSetting bwSetting;
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::GetBandwidthPolicy(): Entry.");
			bwSetting = null;
			if (HostManager.AccountInfoCache != null)
			{
				// The account policy setting is used with its throughput replaced by the
				// configured transfer speed.
				bwSetting = HostManager.AccountInfoCache.m_pPolicyInfo.m_pBwSetting;
				bwSetting.MaxThroughputBps = (double)Settings.DataTransferSpeed;
			}
			BwSchedule bwSchedule = Settings.CurrentSettings.InternalSettings.BandwidthSchedule;
			// A named local schedule takes precedence and replaces the account setting with a new
			// one built from it.
			if (bwSchedule.Name.Length != 0)
			{
				bwSetting = new BwSetting((double)Settings.DataTransferSpeed, false, bwSchedule);
			}
			else if (Settings.CurrentSettings.InternalSettings.Mode_BwSchedule)
			{
				BwSchedule bwSchedule1 = new BwSchedule(BwSchedule.BwScheduleTemplate.Weekday);
			}
			return bwSetting;
		}

		public static ArrayList GetRemoteHostList([MarshalAs(UnmanagedType.U1)] bool useCache)
		{
			return HostManager.DSGetRemoteHosts(useCache);
		}

		public static void InvalidateAccountInfo()
		{
			// Puts the fetch time back to the never-fetched value, so the next poll in
			// CheckStatus2 compares against it and fetches account info again.
			HostManager.AccountInfoFetchTime = DateTime.MinValue;
		}

		public static void ResetMachineInfoTimer()
		{
			// Marks the interval timer as due so the next CheckStatus2 poll can run
			// UpdateMachineInfo.
			HostManager.MachineInfoTimer.SetDoneToNow();
		}

		protected static void UpdateMachineInfo()
		{
			DateTime now;
			ArrayList arrayLists = new ArrayList();
			bool flag = false;
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::CheckMachineInfo(): Entry.");
			// Restarting first counts the next interval from this attempt, even if the sends below
			// fail.
			HostManager.MachineInfoTimer.RestartNow();
			if (!HostManager.MachineInfoUpToDate)
			{
				flag = true;
				HostManager.MachineInfoUpToDate = true;
			}
			long num = (long)0;
			for (int i = 0; i < HostManager.HostedUsers.Count; i++)
			{
				HostedUserInfo item = (HostedUserInfo)HostManager.HostedUsers[i];
				int num1 = HostManager.IndexOfHostedUser(HostManager.HostedUsersFromServer, item);
				// Only users present in both lists and tied to a machine are compared and counted
				// in the host total.
				if (num1 >= 0 && item.MachineName.Length > 0)
				{
					HostedUserInfo serverUser = (HostedUserInfo)HostManager.HostedUsersFromServer[num1];
					long num2 = item.CalculateSpaceUsed(HostedUserInfo.CalcMode.CalcNoWait);
					long num3 = item.CalculateFileCount(HostedUserInfo.CalcMode.CalcNoWait);
					long num4 = serverUser.CalculateSpaceUsed(HostedUserInfo.CalcMode.NoCalc);
					long num5 = serverUser.CalculateFileCount(HostedUserInfo.CalcMode.NoCalc);
					// Any difference queues the user for a server update, but only a space
					// difference forces a machine-info send. Local 500 against server 400 queues
					// the user and sets the flag; equal space with file counts 10 and 9 only
					// queues the user.
					if (num2 != num4 || num3 != num5)
					{
						if (num2 != num4)
						{
							flag = true;
						}
						item.Op = UserOperation.DSAdd;
						arrayLists.Add(item);
					}
					num = num + num2;
				}
			}
			try
			{
				// A failed user update is ignored; the same difference is found again on the next
				// run.
				if (arrayLists.Count > 0)
				{
					DirectoryServices.DSManager.UpdateHostedUsers(arrayLists);
				}
			}
			catch (ServiceException)
			{
			}
			if (HostManager.MachineInfoSendTimer.Done)
			{
				flag = true;
			}
			string localAddress = LinkOpener.GetLocalIpAddress();
			if (localAddress.Length > 0 && string.Compare(localAddress, HostManager.LastLocalIPAddress, true) != 0)
			{
				HostManager.LastLocalIPAddress = localAddress;
				flag = true;
			}
			// The port text is read from settings once and reused on later calls.
			if (HostManager.LocalPortText.Length == 0)
			{
				HostManager.LocalPortText = Settings.CurrentSettings.HostSettings.HostPort.ToString();
			}
			bool hostModeEnabled = Settings.CurrentSettings.HostSettings.HostModeEnabled;
			if (hostModeEnabled != HostManager.LastHostModeEnabled)
			{
				flag = true;
				HostManager.LastHostModeEnabled = hostModeEnabled;
			}
			// A shift of more than two minutes, such as a 3600 s daylight-saving change, forces a
			// resend; the first call compares against a zero offset.
			TimeSpan timeSpan = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			TimeSpan timeSpan1 = timeSpan;
			TimeSpan timeSpan2 = timeSpan1 - HostManager.LastUtcOffset;
			TimeSpan timeSpan3 = timeSpan2;
			HostManager.LastUtcOffset = timeSpan1;
			if (Math.Abs(timeSpan3.TotalSeconds) > 120)
			{
				flag = true;
			}
			if (!HostManager.HasValue(HostManager.MachineInfoSentTime) || flag)
			{
				Msg_MachineInfo msgMachineInfo = new Msg_MachineInfo();
				// Packs the version as major times 256 plus minor, so 3.2 becomes 0x0302 (770).
				int appVersion = License.MajorVersion << 8 | License.MinorVersion;
				msgMachineInfo.AppVersion = (uint)appVersion;
				msgMachineInfo.pAppBuildStr = License.BuildStr;
				msgMachineInfo.HostSpaceUsed = num;
				msgMachineInfo.LocalIPAddress = HostManager.LastLocalIPAddress;
				msgMachineInfo.LocalPort = HostManager.LocalPortText;
				msgMachineInfo.HostModeEnb = HostManager.LastHostModeEnabled;
				msgMachineInfo.pOSInfo = Win32Call.COSVersion.GetOSVerStr();
				msgMachineInfo.IsServer = Win32Call.COSVersion.IsServer();
				msgMachineInfo.UtcOffsetSec = (int)HostManager.LastUtcOffset.TotalSeconds;
				msgMachineInfo.pTzName = QDateTime.GetTimeZoneName(false);
				TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Info, "HostMgr::CheckMachineInfo(): Updating DS. {0}", msgMachineInfo.Dump());
				try
				{
					// The sent time and four-hour timer move only after the server accepts the
					// update, so a failed send is tried again when the interval next expires.
					DirectoryServices.DSManager.UpdateMachineInfo(msgMachineInfo);
					now = DateTime.Now;
					DateTime dateTime = now;
					HostManager.MachineInfoSentTime = dateTime;
					HostManager.MachineInfoSendTimer.Restart();
				}
				catch (ServiceException)
				{
				}
			}
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::CheckMachineInfo(): Exit.");
		}

		protected static Msg_HostInfo DSGetHostInfo2([MarshalAs(UnmanagedType.U1)] bool useCache)
		{
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::DSGetHostInfo(): Entry.");
			try
			{
				// With useCache false the host info is always fetched; with useCache true it is
				// fetched only when the cache is missing or has no archive password.
				if (!useCache || HostManager.HostInfoCache == null || HostManager.HostInfoCache.pArchivePassword.Length == 0)
				{
					HostManager.HostInfoCache = DirectoryServices.DSManager.GetHostInfo();
					DateTime now = DateTime.Now;
					DateTime dateTime = now;
					HostManager.HostInfoFetchTime = dateTime;
					TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::DSGetHostInfo(): Acquired HostInfo.");
				}
			}
			catch (ServiceException)
			{
			}
			return HostManager.HostInfoCache;
		}

		protected static ArrayList DSGetRemoteHosts([MarshalAs(UnmanagedType.U1)] bool useCache)
		{
			TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::GetRemoteHosts(): Entry");
			// Reuses the list only when it exists, useCache is set, and QDateTime.Elapsed does not
			// report the 60-second span (600000000 ticks) after the last fetch as elapsed.
			if (HostManager.RemoteHostsCache != null && useCache && !QDateTime.Elapsed(HostManager.RemoteHostsFetchTime + new TimeSpan((long)600000000), HostManager.RemoteHostsFetchTime))
			{
				return HostManager.RemoteHostsCache;
			}
			try
			{
				HostManager.RemoteHostsCache = DirectoryServices.DSManager.GetRemoteHosts();
				DateTime now = DateTime.Now;
				DateTime dateTime = now;
				HostManager.RemoteHostsFetchTime = dateTime;
				for (int i = 0; i < HostManager.RemoteHostsCache.Count; i++)
				{
					Msg_RemoteHost msgRemoteHost = (Msg_RemoteHost)HostManager.RemoteHostsCache[i];
					TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, string.Format("HostMgr::GetRemoteHosts(): Host {0}: {1}", i.ToString(), msgRemoteHost.Dump()));
				}
				int count = HostManager.RemoteHostsCache.Count;
				TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::GetRemoteHosts(): Exit. {0} remote hosts found", count.ToString());
			}
			catch (ServiceException)
			{
			}
			return HostManager.RemoteHostsCache;
		}

		protected static Msg_RemoteHost FindRemoteHost(string hostName, string accountName)
		{
			Msg_RemoteHost msgRemoteHost = null;
			if (HostManager.RemoteHostsCache != null)
			{
				int num = 0;
				while (num < HostManager.RemoteHostsCache.Count)
				{
					Msg_RemoteHost item = (Msg_RemoteHost)HostManager.RemoteHostsCache[num];
					if (!item.IsHost(hostName, accountName))
					{
						num = num + 1;
					}
					else
					{
						msgRemoteHost = item;
						break;
					}
				}
			}
			return msgRemoteHost;
		}

		protected static ArrayList DSGetHostedUsers2([MarshalAs(UnmanagedType.U1)] bool useCache)
		{
			// Outside host mode the local list is emptied and the server is not contacted.
			if (Settings.HostMode)
			{
				TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::DSGetHostedUsers(): Entry.");
				// HostedUsers is never null after construction, so in practice a cached call skips
				// the fetch.
				if (!useCache || HostManager.HostedUsers == null)
				{
					try
					{
						TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::DSGetHostedUsers(): Get HUs.");
						ArrayList arrayLists1 = DirectoryServices.DSManager.GetHostedUsers();
						int maxHostedUserCount = License.CurLicense.MaxHostedUserCount;
						if (Edition2.EditionCode == Edition.Enterprise)
						{
							Msg_HostInfo msgHostInfo = HostManager.DSGetHostInfo2(true);
							if (Msg_HostInfo.IsValid(msgHostInfo))
							{
								// Enterprise editions may raise the licensed limit from host info.
								// With a license of 5 and host info of 20 the limit is 20, and a
								// server list of 25 keeps its first 20 entries.
								maxHostedUserCount = Math.Max((int)msgHostInfo.MaxHostedUsers, maxHostedUserCount);
							}
						}
						if (arrayLists1.Count > maxHostedUserCount)
						{
							int count = arrayLists1.Count;
							TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Info, "HostMgr::DSGetHostedUsers(): Trimming Hosted users from {0} to {1}.", count.ToString(), maxHostedUserCount.ToString());
							arrayLists1 = arrayLists1.GetRange(0, maxHostedUserCount);
						}
						// The raw list and the merged local list are updated under the lock so
						// readers of SyncLock see them change together.
						Monitor.Enter(HostManager.SyncLock);
						try
						{
							HostManager.HostedUsersFromServer = arrayLists1;
							HostManager.SyncHostedUsers2(arrayLists1, HostManager.HostedUsers);
						}
						finally
						{
							Monitor.Exit(HostManager.SyncLock);
						}
					}
					catch (ServiceException)
					{
					}
				}
			}
			else
			{
				HostManager.HostedUsers.Clear();
			}
			// A non-cached call stamps the fetch time even when the fetch failed or host mode is
			// off, which still makes Ready true.
			if (!useCache)
			{
				DateTime now = DateTime.Now;
				DateTime dateTime = now;
				HostManager.HostedUsersFetchTime = dateTime;
			}
			Debug.Assert(HostManager.HostedUsers != null, "HostMgr::DSGetHostedUsers(): cache error.");
			if (HostManager.HostedUsers != null)
			{
				int count1 = HostManager.HostedUsers.Count;
				TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, string.Format("HostMgr::DSGetHostedUsers(): Exit, {0} HUs.", count1.ToString()));
			}
			return HostManager.HostedUsers;
		}

		protected static void SyncHostedUsers2(ArrayList serverUsers, ArrayList localUsers)
		{
			// First pass removes local users the server no longer lists; the index advances only
			// when nothing was removed, so the next entry is not skipped.
			for (int i = 0; i < localUsers.Count; )
			{
				HostedUserInfo hostedUser = (HostedUserInfo)localUsers[i];
				if (HostManager.IndexOfHostedUser(serverUsers, hostedUser) < 0)
				{
					TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::SyncHostedUsers(): Removing HU {0}", hostedUser.DumpUser());
					localUsers.RemoveAt(i);
				}
				else
				{
					i = i + 1;
				}
			}
			// Second pass updates matched entries in place, which keeps their computed totals, and
			// adds an entry for each server user not yet held locally.
			for (int j = 0; j < serverUsers.Count; j++)
			{
				HostedUserInfo item = (HostedUserInfo)serverUsers[j];
				int num = HostManager.IndexOfHostedUser(localUsers, item);
				if (num >= 0)
				{
					HostedUserInfo localUser = (HostedUserInfo)localUsers[num];
					localUser.HU.Update(item.HU);
					// A changed archive path, compared case-insensitively, copies the new folder
					// name and rebuilds the file set.
					if (string.Compare(item.HostedUserArchivePath, localUser.HostedUserArchivePath, true) != 0)
					{
						localUser.HostedUser.HostFolderName = item.HostedUser.HostFolderName;
						localUser.CreateFileSet();
					}
				}
				else
				{
					HostedUserInfo newUser = new HostedUserInfo(item.HostedUser, false);
					localUsers.Add(newUser);
					TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostMgr::SyncHostedUsers(): Adding HU {0}", newUser.DumpUser());
				}
			}
		}

		protected static Msg_VersionInfo DSGetVersionInfo2()
		{
			string str;
			if (HostManager.HasValue(HostManager.MachineInfoSentTime))
			{
				// Two throttles apply: attempts are spaced by VersionCheckMinutes (10 minutes,
				// 6,000,000,000 ticks), and successful checks are spaced by one hour
				// (36,000,000,000 ticks).
				TimeSpan timeSpan = new TimeSpan(HostManager.VersionCheckMinutes * 600000000L);
				DateTime dateTime1 = HostManager.VersionInfoRequestTime + timeSpan;
				if (QDateTime.Elapsed(dateTime1, HostManager.VersionInfoRequestTime))
				{
					TimeSpan timeSpan1 = new TimeSpan((long)36000000000);
					DateTime dateTime2 = HostManager.VersionInfoCheckTime + timeSpan1;
					if (QDateTime.Elapsed(dateTime2, HostManager.VersionInfoCheckTime))
					{
						try
						{
							DateTime now1 = DateTime.Now;
							DateTime dateTime3 = now1;
							// The request time is stamped before the call, so failed requests are
							// throttled as well.
							HostManager.VersionInfoRequestTime = dateTime3;
							TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, "HostMgr::DSGetVersionInfo(): Acquiring Version Info.");
							HostManager.VersionInfoCache = DirectoryServices.DSManager.GetVersionInfo();
							DateTime now2 = DateTime.Now;
							DateTime dateTime4 = now2;
							// Set only when GetVersionInfo returns, so a failure leaves the
							// one-hour check window where it was.
							HostManager.VersionInfoCheckTime = dateTime4;
							if (HostManager.VersionInfoCache != null)
							{
								// Action values of 2 and above are logged as "Update", and lower
								// values as "None".
								if (HostManager.VersionInfoCache.Action >= 2)
								{
									str = "Update";
								}
								else
								{
									str = "None";
								}
								TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, string.Format("HostMgr::DSGetVersionInfo(): Acquired Version Info. Now Running:{0}, New:{1}, Action:{2}.", HostManager.VersionInfoCache.pAppBuildStrOld, HostManager.VersionInfoCache.pAppBuildStrNew, str));
							}
						}
						catch (ServiceException)
						{
						}
					}
				}
			}
			return HostManager.VersionInfoCache;
		}

		protected static Msg_AccountInfo DSGetAccountInfo2()
		{
			try
			{
				// Always fetches; the caller decides when. On failure the old cache and fetch time
				// stay.
				HostManager.AccountInfoCache = DirectoryServices.DSManager.GetAccountInfo();
				DateTime now = DateTime.Now;
				DateTime dateTime = now;
				HostManager.AccountInfoFetchTime = dateTime;
				if (HostManager.AccountInfoCache != null)
				{
					TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Verbose, string.Format("HostMgr::DSGetAccountInfo(): Acquired Account Info: {0}.", HostManager.AccountInfoCache.Dump()));
				}
			}
			catch (ServiceException)
			{
			}
			return HostManager.AccountInfoCache;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected static bool HasValue(DateTime dateTime)
		{
			// DateTime.MinValue is the "never set" marker for every timestamp in this class.
			return dateTime != DateTime.MinValue;
		}
	}
}
