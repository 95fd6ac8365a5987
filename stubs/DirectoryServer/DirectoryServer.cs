// DirectoryServer: a stand-in for the directory server that the backup client signs in to. The
// real server can't be had; this one listens on 127.0.0.1 only and speaks the client's protocol
// with the client's own message code (it references the AlbeTec assembly, so it reads and writes
// the same AppSupport.MessageBuffer frames and Msg_* bodies as DirectoryServices).
//
//   mono DirectoryServer.exe PORT DATA-FOLDER
//
// The data folder holds its files:
//   accounts.txt     one account a line: user name, TAB, SHA-1 of the password in hex (read; reread
//                    when it changes)
//   hostedusers.txt  the hosted users that hosts' owners add, one a line: owner, host machine name,
//                    hosted user name, the hosted user's machine name, quota in MB (TAB-separated;
//                    reread when it changes)
//   version.txt      the newest version: its build string (four numbers) TAB download address
//   archivekeys.txt  each account's archive password, made at the account's first heartbeat
//   jobstatus.log, backupstats.log, mail.log   what it records (also written to its output)
// Machines and sessions are kept in memory. A licence request is always refused.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using App.Messaging;
using AppSupport;

namespace DirectoryServer
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port;
			if (args.Length != 2 || !int.TryParse(args[0], out port) || !Directory.Exists(args[1]))
			{
				Console.Error.WriteLine("usage: mono DirectoryServer.exe PORT DATA-FOLDER");
				return 2;
			}
			Records records = new Records(args[1]);
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Records.Log("listening on 127.0.0.1:{0}, data in {1}", port, Path.GetFullPath(args[1]));
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Session session = new Session(records, client);
				Thread thread = new Thread(session.Run);
				thread.IsBackground = true;
				thread.Start();
			}
		}
	}

	/// <summary>
	/// What a host reported about itself, keyed by account and machine GUID.
	/// </summary>
	internal class MachineRecord
	{
		public string User;
		public string Guid;
		public string MachineName;
		public int Id;
		public Msg_MachineInfo Info = new Msg_MachineInfo();
		public Msg_LicenseInfo License;
		public int Sessions;
		public DateTime LastSeenUtc;
	}

	/// <summary>
	/// A hosted user a host's owner added, with what the host last reported of its space.
	/// </summary>
	internal class HostedUserRecord
	{
		public string Owner;
		public string HostMachine;
		public Msg_HostedUser HU;
	}

	internal class Records
	{
		private readonly string m_Folder;
		private readonly object m_Lock = new object();
		private Dictionary<string, string> m_Accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private DateTime m_AccountsTime = DateTime.MinValue;
		private List<HostedUserRecord> m_HostedUsers = new List<HostedUserRecord>();
		private DateTime m_HostedUsersTime = DateTime.MinValue;
		private readonly Dictionary<string, string> m_ArchiveKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<MachineRecord> m_Machines = new List<MachineRecord>();
		// Per host (owner|machine) and per machine (user|guid): the signature of what was last
		// served and when it changed.
		private readonly Dictionary<string, KeyValuePair<string, DateTime>> m_Changes = new Dictionary<string, KeyValuePair<string, DateTime>>(StringComparer.OrdinalIgnoreCase);

		public Records(string folder)
		{
			m_Folder = folder;
			string keys = Path.Combine(m_Folder, "archivekeys.txt");
			if (File.Exists(keys))
			{
				foreach (string[] cols in ReadTable(keys, 2))
					m_ArchiveKeys[cols[0]] = cols[1];
			}
			lock (m_Lock)
			{
				Reload();
			}
		}

		public static void Log(string format, params object[] args)
		{
			lock (typeof(Records))
			{
				Console.WriteLine("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), string.Format(format, args));
				Console.Out.Flush();
			}
		}

		/// <summary>
		/// The rows of a TAB-separated file with at least count columns; # starts a comment.
		/// </summary>
		private static List<string[]> ReadTable(string file, int count)
		{
			List<string[]> rows = new List<string[]>();
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;
				string[] cols = line.Split('\t');
				if (cols.Length < count)
				{
					Log("{0}: line skipped, {1} columns needed: {2}", Path.GetFileName(file), count, line);
					continue;
				}
				for (int i = 0; i < cols.Length; i++)
					cols[i] = cols[i].Trim();
				rows.Add(cols);
			}
			return rows;
		}

		/// <summary>
		/// Rereads the accounts and the hosted users when their files changed. A hosted user kept
		/// across a reread keeps the space its host reported.
		/// </summary>
		private void Reload()
		{
			string accounts = Path.Combine(m_Folder, "accounts.txt");
			DateTime time = File.Exists(accounts) ? File.GetLastWriteTimeUtc(accounts) : DateTime.MinValue;
			if (time != m_AccountsTime)
			{
				Dictionary<string, string> table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				if (time != DateTime.MinValue)
				{
					foreach (string[] cols in ReadTable(accounts, 2))
						table[cols[0]] = cols[1];
				}
				m_Accounts = table;
				m_AccountsTime = time;
				Log("accounts: {0}", m_Accounts.Count);
			}

			string hosted = Path.Combine(m_Folder, "hostedusers.txt");
			time = File.Exists(hosted) ? File.GetLastWriteTimeUtc(hosted) : DateTime.MinValue;
			if (time != m_HostedUsersTime)
			{
				List<HostedUserRecord> list = new List<HostedUserRecord>();
				if (time != DateTime.MinValue)
				{
					foreach (string[] cols in ReadTable(hosted, 5))
					{
						long quotaMB;
						if (!long.TryParse(cols[4], out quotaMB))
						{
							Log("hostedusers.txt: line skipped, bad quota: {0}", string.Join("\t", cols));
							continue;
						}
						HostedUserRecord rec = FindHostedUser(m_HostedUsers, cols[0], cols[1], cols[2], cols[3]);
						if (rec == null)
						{
							rec = new HostedUserRecord();
							rec.Owner = cols[0];
							rec.HostMachine = cols[1];
							rec.HU = new Msg_HostedUser();
							rec.HU.pUserName = cols[2];
							rec.HU.pMachineName = cols[3];
						}
						rec.HU.SpaceAllocated = quotaMB * 1024 * 1024;
						rec.HU.HostFolderName = FolderName(cols[2]);
						list.Add(rec);
					}
				}
				m_HostedUsers = list;
				m_HostedUsersTime = time;
				Log("hosted users: {0}", m_HostedUsers.Count);
			}
		}

		private static HostedUserRecord FindHostedUser(List<HostedUserRecord> list, string owner, string host, string user, string machine)
		{
			foreach (HostedUserRecord rec in list)
			{
				if (Same(rec.Owner, owner) && Same(rec.HostMachine, host) && Same(rec.HU.pUserName, user) && Same(rec.HU.pMachineName, machine))
					return rec;
			}
			return null;
		}

		private static bool Same(string a, string b)
		{
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// A hosted user's folder under the host's hosted-archive folder: the user name with the
		/// characters a Windows folder name can't hold replaced.
		/// </summary>
		private static string FolderName(string user)
		{
			StringBuilder sb = new StringBuilder(user.Length);
			foreach (char c in user)
				sb.Append("\\/:*?\"<>|".IndexOf(c) >= 0 || c < ' ' ? '_' : c);
			return sb.ToString();
		}

		/// <summary>
		/// Null when the account and password hash match, else the reason.
		/// </summary>
		public string CheckAccount(string user, string pwdHash)
		{
			lock (m_Lock)
			{
				Reload();
				string hash;
				if (!m_Accounts.TryGetValue(user ?? string.Empty, out hash) || !Same(hash, pwdHash))
					return "Invalid User Name or Password.";
				return null;
			}
		}

		private MachineRecord FindMachine(string user, string guid)
		{
			foreach (MachineRecord m in m_Machines)
			{
				if (Same(m.User, user) && Same(m.Guid, guid))
					return m;
			}
			return null;
		}

		private MachineRecord GetMachine(Session s)
		{
			MachineRecord m = FindMachine(s.User, s.Guid);
			if (m == null)
			{
				m = new MachineRecord();
				m.User = s.User;
				m.Guid = s.Guid;
				m.Id = m_Machines.Count + 1;
				m_Machines.Add(m);
			}
			m.MachineName = s.MachineName;
			m.LastSeenUtc = DateTime.UtcNow;
			return m;
		}

		public void SignedIn(Session s, bool on)
		{
			lock (m_Lock)
			{
				GetMachine(s).Sessions += on ? 1 : -1;
			}
		}

		/// <summary>
		/// The hosted users of the session's machine, their machine GUIDs taken from the
		/// machines their users signed in from.
		/// </summary>
		private List<HostedUserRecord> HostedUsersOf(Session s)
		{
			Reload();
			List<HostedUserRecord> list = new List<HostedUserRecord>();
			foreach (HostedUserRecord rec in m_HostedUsers)
			{
				if (!Same(rec.Owner, s.User) || !Same(rec.HostMachine, s.MachineName))
					continue;
				foreach (MachineRecord m in m_Machines)
				{
					if (Same(m.User, rec.HU.pUserName) && Same(m.MachineName, rec.HU.pMachineName))
						rec.HU.pMachineGUID = m.Guid;
				}
				list.Add(rec);
			}
			return list;
		}

		private string ArchiveKey(string user)
		{
			string key;
			if (!m_ArchiveKeys.TryGetValue(user, out key))
			{
				byte[] bytes = new byte[16];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
					rng.GetBytes(bytes);
				key = SizeFormatter.ToHexString(bytes);
				m_ArchiveKeys[user] = key;
				File.AppendAllText(Path.Combine(m_Folder, "archivekeys.txt"), user + "\t" + key + Environment.NewLine);
				Log("archive password made for {0}", user);
			}
			return key;
		}

		/// <summary>
		/// The time what is served under key last changed (UTC, rounded up to the second, as the
		/// heartbeat carries seconds): now when its signature differs from the last one kept.
		/// </summary>
		private DateTime Changed(string key, string signature)
		{
			KeyValuePair<string, DateTime> last;
			if (!m_Changes.TryGetValue(key, out last) || last.Key != signature)
			{
				last = new KeyValuePair<string, DateTime>(signature, RoundUp(DateTime.UtcNow));
				m_Changes[key] = last;
			}
			return last.Value;
		}

		private static DateTime RoundUp(DateTime utc)
		{
			return new DateTime((utc.Ticks / TimeSpan.TicksPerSecond + 1) * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
		}

		private string HostedUsersSignature(List<HostedUserRecord> list)
		{
			StringBuilder sb = new StringBuilder();
			foreach (HostedUserRecord rec in list)
				sb.AppendFormat("{0}|{1}|{2}|{3}|{4};", rec.HU.pUserName, rec.HU.pMachineName, rec.HU.pMachineGUID, rec.HU.SpaceAllocated, rec.HU.HostFolderName);
			return sb.ToString();
		}

		private Msg_HostInfo BuildHostInfo(Session s)
		{
			MachineRecord m = GetMachine(s);
			Msg_HostInfo info = new Msg_HostInfo();
			info.pUserName = s.User;
			info.pMachineName = s.MachineName;
			info.UserId = new List<string>(m_Accounts.Keys).FindIndex(delegate(string a) { return Same(a, s.User); }) + 1;
			info.MachineId = m.Id;
			info.IPAddress = m.Info.LocalIPAddress;
			info.Port = m.Info.LocalPort;
			foreach (HostedUserRecord rec in HostedUsersOf(s))
				info.SpaceAllocated += rec.HU.SpaceAllocated;
			info.pArchivePassword = ArchiveKey(s.User);
			return info;
		}

		private static string HostInfoSignature(Msg_HostInfo info)
		{
			return string.Format("{0}|{1}|{2}|{3}|{4}", info.pMachineName, info.IPAddress, info.Port, info.SpaceAllocated, info.pArchivePassword);
		}

		private string VersionFile
		{
			get { return Path.Combine(m_Folder, "version.txt"); }
		}

		public Msg_Heartbeat Heartbeat(Session s)
		{
			lock (m_Lock)
			{
				GetMachine(s);
				// The server's time and the next heartbeat in 180 s are the message's defaults.
				Msg_Heartbeat hb = new Msg_Heartbeat();
				hb.pNextHUCheckUtc.DT = Changed("hu|" + s.User + "|" + s.MachineName, HostedUsersSignature(HostedUsersOf(s)));
				hb.pNextHostInfoCheckUtc.DT = Changed("host|" + s.User + "|" + s.Guid, HostInfoSignature(BuildHostInfo(s)));
				hb.pNextVersionInfoCheckUtc.DT = File.Exists(VersionFile) ? RoundUp(File.GetLastWriteTimeUtc(VersionFile)) : DateTime.MinValue;
				return hb;
			}
		}

		public Msg_HostInfo HostInfo(Session s)
		{
			lock (m_Lock)
			{
				Msg_HostInfo info = BuildHostInfo(s);
				Changed("host|" + s.User + "|" + s.Guid, HostInfoSignature(info));
				return info;
			}
		}

		public void MachineInfo(Session s, Msg_MachineInfo info)
		{
			lock (m_Lock)
			{
				GetMachine(s).Info = info;
				Log("machine info from {0}:{1}: address {2}:{3}, host mode {4}, space used {5}, version {6}, {7}", s.User, s.MachineName, info.LocalIPAddress, info.LocalPort, info.HostModeEnb, info.HostSpaceUsed, info.pAppBuildStr, info.pOSInfo);
			}
		}

		public void LicenseInfo(Session s, Msg_LicenseInfo info)
		{
			lock (m_Lock)
			{
				GetMachine(s).License = info;
				Log("licence of {0}:{1}: edition {2}, serial {3}", s.User, s.MachineName, info.EditionCode, info.SerialNumber);
			}
		}

		/// <summary>
		/// The hosts with host mode on that the session's user may back up to: the account's
		/// other machines, and the hosts that list the user as a hosted user.
		/// </summary>
		public List<Msg_RemoteHost> RemoteHosts(Session s)
		{
			lock (m_Lock)
			{
				Reload();
				List<Msg_RemoteHost> hosts = new List<Msg_RemoteHost>();
				foreach (MachineRecord m in m_Machines)
				{
					if (!m.Info.HostModeEnb)
						continue;
					HostedUserRecord rec = null;
					if (Same(m.User, s.User))
					{
						if (Same(m.Guid, s.Guid))
							continue;
					}
					else
					{
						rec = FindHostedUser(m_HostedUsers, m.User, m.MachineName, s.User, s.MachineName);
						if (rec == null)
							continue;
					}
					Msg_RemoteHost host = new Msg_RemoteHost();
					host.pUserName = m.User;
					host.pMachineName = m.MachineName;
					host.UserOnlineSts = (ushort)(m.Sessions > 0 ? 1 : 0);
					host.UserAuthSts = 2;
					host.Address = m.Info.LocalIPAddress;
					host.Port = m.Info.LocalPort;
					host.LastAccessDateUtc = m.LastSeenUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					host.SpaceUsed = (rec != null) ? rec.HU.SpaceUsed : m.Info.HostSpaceUsed;
					host.SpaceAllocated = (rec != null) ? rec.HU.SpaceAllocated : 0;
					host.MachineGuid = m.Guid;
					host.EditionCode = (ushort)((m.License != null) ? m.License.EditionCode : 0);
					hosts.Add(host);
				}
				return hosts;
			}
		}

		public List<Msg_HostedUser> HostedUsers(Session s)
		{
			lock (m_Lock)
			{
				List<HostedUserRecord> list = HostedUsersOf(s);
				Changed("hu|" + s.User + "|" + s.MachineName, HostedUsersSignature(list));
				return list.ConvertAll(delegate(HostedUserRecord rec) { return rec.HU; });
			}
		}

		/// <summary>
		/// A host's report of a hosted user's space and files: the report replaces the figures,
		/// what the owner set (names, quota, folder) stays.
		/// </summary>
		public string HostedUserUpdate(Session s, Msg_HostedUser hu)
		{
			lock (m_Lock)
			{
				foreach (HostedUserRecord rec in HostedUsersOf(s))
				{
					if (Same(rec.HU.pUserName, hu.pUserName) && Same(rec.HU.pMachineGUID, hu.pMachineGUID))
					{
						hu.pUserName = rec.HU.pUserName;
						hu.pMachineName = rec.HU.pMachineName;
						hu.SpaceAllocated = rec.HU.SpaceAllocated;
						hu.HostFolderName = rec.HU.HostFolderName;
						hu.LastAccessDateUtc = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
						rec.HU = hu;
						Log("hosted user {0} on {1}:{2}: space used {3}", hu.pUserName, s.User, s.MachineName, hu.SpaceUsed);
						return null;
					}
				}
				return string.Format("User {0} is not a hosted user of {1}.", hu.pUserName, s.MachineName);
			}
		}

		/// <summary>
		/// A host asks whether a remote client may use it: the account itself, or one of the
		/// hosted users its owner added, with the folder its archives go to.
		/// </summary>
		public Msg_UserCredentials HostCredentials(Session s, Msg_UserCredentials creds)
		{
			Msg_UserCredentials result = new Msg_UserCredentials();
			MessageBuffer.CopyCredentials(creds, result);
			result.pPwdHash = string.Empty;
			string refused = CheckAccount(creds.pUserName, creds.pPwdHash);
			lock (m_Lock)
			{
				HostedUserRecord rec = null;
				int errCode = 3610;
				if (refused == null && !Same(creds.pUserName, s.User))
				{
					rec = FindHostedUser(HostedUsersOf(s), s.User, s.MachineName, creds.pUserName, creds.pMachineName);
					if (rec == null)
					{
						errCode = 3615;
						refused = string.Format("User {0} is not a hosted user of {1}.", creds.pUserName, s.MachineName);
					}
				}
				if (refused != null)
				{
					result.AuthResults = 0;
					result.AuthErrCode = (ushort)errCode;
					result.AuthResultsMsg = refused;
				}
				else
				{
					result.AuthResults = 1;
					result.AuthErrCode = 0;
					result.HostFolderName = (rec != null) ? rec.HU.HostFolderName : FolderName(creds.pUserName);
					result.AuthResultsMsg = string.Format("User {0} may use host {1}.", creds.pUserName, s.MachineName);
				}
				Log("host {0}:{1} checks {2} from {3}: {4}", s.User, s.MachineName, creds.pUserName, creds.pMachineName, result.AuthResultsMsg);
				return result;
			}
		}

		/// <summary>
		/// The host access test: what is recorded of the host the credentials name. An empty
		/// user name in the reply says nothing is.
		/// </summary>
		public Msg_UserCredentials HostTest(Msg_UserCredentials creds)
		{
			lock (m_Lock)
			{
				Msg_UserCredentials result = new Msg_UserCredentials();
				MachineRecord m = FindMachine(creds.pUserName, creds.pMachineGUID);
				if (m == null)
					return result;
				MessageBuffer.CopyCredentials(creds, result);
				if (!m.Info.HostModeEnb)
				{
					result.AuthErrCode = 3616;
					result.AuthResultsMsg = string.Format("Host mode is off on {0}.", m.MachineName);
				}
				else if (m.Info.LocalIPAddress.Length == 0 || m.Info.LocalPort.Length == 0)
				{
					result.AuthErrCode = 3617;
					result.AuthResultsMsg = string.Format("Host {0} has not reported its address.", m.MachineName);
				}
				else
				{
					result.AuthResults = 1;
					result.AuthResultsMsg = string.Format("Host {0} is registered at {1}:{2}, {3} hosted users.", m.MachineName, m.Info.LocalIPAddress, m.Info.LocalPort, FindAll(m).Count);
				}
				return result;
			}
		}

		private List<HostedUserRecord> FindAll(MachineRecord m)
		{
			return m_HostedUsers.FindAll(delegate(HostedUserRecord rec) { return Same(rec.Owner, m.User) && Same(rec.HostMachine, m.MachineName); });
		}

		/// <summary>
		/// The newest version from version.txt against the one the client runs; null when the
		/// file has none.
		/// </summary>
		public Msg_VersionInfo VersionInfo(Msg_VersionInfo running)
		{
			if (!File.Exists(VersionFile))
				return null;
			List<string[]> rows = ReadTable(VersionFile, 2);
			if (rows.Count == 0 || rows[0][0].Split('.').Length != 4)
				return null;
			Msg_VersionInfo info = new Msg_VersionInfo();
			string[] parts = rows[0][0].Split('.');
			info.MajorVersionNew = int.Parse(parts[0]);
			info.MinorVersionNew = int.Parse(parts[1]);
			info.pAppBuildStrNew = rows[0][0];
			info.pDownloadUrl = rows[0][1];
			info.MajorVersionOld = running.MajorVersionOld;
			info.MinorVersionOld = running.MinorVersionOld;
			info.pAppBuildStrOld = running.pAppBuildStrOld;
			string old = running.pAppBuildStrOld ?? string.Empty;
			bool newer = old.Split('.').Length != 4 || Msg_VersionInfo.BuildStrCompare(info.pAppBuildStrNew, old) > 0;
			info.Action = newer ? 2 : 1;
			return info;
		}

		/// <summary>
		/// Records a job's status; one that asks for a notification gets the e-mail it would
		/// send to the account logged, when the profile's notification settings ask for it: on,
		/// and on completion for a success or on error for an error.
		/// </summary>
		public void JobStatus(Session s, Msg_JobStatus status)
		{
			JobStatus job = status.m_pJobStatus;
			ProfileInfo profile = status.m_pProfileInfo;
			string line = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}", DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture), s.User, s.MachineName,
				profile.m_pProfileName, profile.m_pProfileGuid, job.m_JobAction, job.m_JobRunState, job.m_JobEvent,
				job.m_ProcessedFileCount, job.m_UpdatedFileCount, job.m_ErrorCode, job.m_pErrorMsg);
			lock (m_Lock)
			{
				File.AppendAllText(Path.Combine(m_Folder, "jobstatus.log"), line + Environment.NewLine);
				Log("job status: {0}", line);
				NotificationSettings notify = profile.m_pNotificationSettings;
				bool error = (job.m_JobRunState & JobRunStates.Abort_Error) != 0;
				if (status.m_Notify != 0 && notify.Enabled && (error ? notify.OnError : notify.OnComplete))
				{
					StringBuilder mail = new StringBuilder();
					mail.AppendFormat("To: {0}", s.User).AppendLine();
					mail.AppendFormat("Subject: {0} on {1}: {2} {3}", profile.m_pProfileName, s.MachineName, job.m_JobAction, job.m_JobRunState).AppendLine();
					mail.AppendLine();
					mail.AppendFormat("Files processed: {0}, updated: {1} ({2} bytes) of {3}.", job.m_ProcessedFileCount, job.m_UpdatedFileCount, job.m_UpdatedFileSize, job.m_JobFileCount).AppendLine();
					if (job.m_ErrorCode != 0)
						mail.AppendFormat("Error {0}: {1}", job.m_ErrorCode, job.m_pErrorMsg).AppendLine();
					File.AppendAllText(Path.Combine(m_Folder, "mail.log"), mail.ToString() + Environment.NewLine);
					Log("mail to {0} would be sent: {1}", s.User, mail.ToString().Replace(Environment.NewLine, " | "));
				}
			}
		}

		public void BackupStats(Session s, Msg_BackupStats stats)
		{
			string line = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}", DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture), s.User, s.MachineName,
				stats.pProfileName, stats.pProfileGuid, stats.LastRunStartTime, stats.LastRunEndTime, stats.LastRunStatus, stats.LastRunErrCode,
				stats.FilesTotalCount, stats.ArchiveSize, stats.ArchiveFileCount, stats.LastRunFileUpdateCount, stats.LastRunFileUpdateSize);
			lock (m_Lock)
			{
				File.AppendAllText(Path.Combine(m_Folder, "backupstats.log"), line + Environment.NewLine);
				Log("backup stats: {0}", line);
			}
		}
	}

	/// <summary>
	/// MessageBuffer with the readers the server needs and the client has no use for.
	/// </summary>
	internal class ServerMessage : MessageBuffer
	{
		public object Read(string key)
		{
			return this.Deserialize(key);
		}
	}

	/// <summary>
	/// One client link: the login exchange, then its requests, each answered in turn.
	/// </summary>
	internal class Session
	{
		private readonly Records m_Records;
		private readonly TcpClient m_Client;
		private NetworkStream m_Stream;
		private readonly ServerMessage m_Msg = new ServerMessage();
		private SessionCipher m_Cipher;
		private int m_SessionId;

		public string User;
		public string Guid;
		public string MachineName;

		public Session(Records records, TcpClient client)
		{
			m_Records = records;
			m_Client = client;
		}

		public void Run()
		{
			bool signedIn = false;
			try
			{
				m_Stream = m_Client.GetStream();
				signedIn = SignIn();
				if (signedIn)
				{
					m_Records.SignedIn(this, true);
					while (true)
						Serve();
				}
			}
			catch (IOException)
			{
			}
			catch (Exception ex)
			{
				Records.Log("session of {0}: {1}", User, ex);
			}
			finally
			{
				if (signedIn)
				{
					m_Records.SignedIn(this, false);
					Records.Log("{0}:{1} signed out", User, MachineName);
				}
				m_Client.Close();
			}
		}

		private unsafe int HeaderSessionId
		{
			get { return m_Msg.RawMessage->Header.SessionId; }
			set { m_Msg.RawMessage->Header.SessionId = value; }
		}

		private void Expect(SubCommand sub)
		{
			DirectoryServices.ReadFrame(m_Stream, m_Msg);
			if (m_Msg.GetMessageCode() != ByteCodes.SMSG_LOGIN || m_Msg.SubCmd != sub)
				throw new InvalidDataException(string.Format("login step {0} expected, {1} came", sub, m_Msg.GetRawSubCommand()));
		}

		private unsafe void SendLogin()
		{
			MessageBuffer.SetReplyFlag(m_Msg.RawMessage);
			DirectoryServices.WriteFrame(m_Stream, m_Msg);
		}

		/// <summary>
		/// The client's public key for ours, its credentials checked against the accounts, then
		/// the session key and id encrypted with its key, and the text acknowledgement.
		/// </summary>
		private bool SignIn()
		{
			Expect(SubCommand.ClientRegInitialize);
			string clientKey = m_Msg.ReadString(36);
			m_Msg.BeginRequest(false);
			SendLogin();

			Expect(SubCommand.ClientLogin);
			Msg_UserCredentials creds = m_Msg.ReadUserCredentials();
			string refused = m_Records.CheckAccount(creds.pUserName, creds.pPwdHash);
			if (refused != null)
			{
				Records.Log("sign-in of {0} from {1} refused: {2}", creds.pUserName, creds.pMachineName, refused);
				m_Msg.WriteError(3610, refused);
				SendLogin();
				return false;
			}
			User = creds.pUserName;
			Guid = creds.pMachineGUID;
			MachineName = creds.pMachineName;

			byte[] id = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				do
					rng.GetBytes(id);
				while (BitConverter.ToInt32(id, 0) == 0 || BitConverter.ToInt32(id, 0) == -1);
			}
			// A new cipher has a random key and IV of its own.
			m_Cipher = new SessionCipher();
			m_SessionId = BitConverter.ToInt32(id, 0);
			SecureBlob blob = new SecureBlob();
			blob.Salt = m_Cipher.GetKey();
			blob.Digest = m_Cipher.GetIv();
			blob.Sequence = (uint)m_SessionId;
			m_Msg.WriteSecureBlob(clientKey, blob);
			SendLogin();

			Expect(SubCommand.ClientRegForCreate);
			if (HeaderSessionId != m_SessionId)
				throw new InvalidDataException("login acknowledged with another session");
			m_Msg.ReadTextPayload(new TextPayload());
			m_Msg.BeginTextMessage(false);
			SendLogin();
			Records.Log("{0}:{1} signed in, session {2}", User, MachineName, m_SessionId.ToString("X8"));
			return true;
		}

		/// <summary>
		/// A fresh reply to the request code: empty body, the reply flag and the session.
		/// </summary>
		private unsafe void BeginReply(ByteCodes code, SubCommand sub)
		{
			m_Msg.InitCmd();
			m_Msg.SetMessageCode(code);
			m_Msg.SetSubCommand(sub);
			MessageBuffer.SetReplyFlag(m_Msg.RawMessage);
			HeaderSessionId = m_SessionId;
		}

		private void Send()
		{
			if (m_Msg.GetBodyLength() > 0)
				m_Msg.EncryptBody(m_Cipher);
			DirectoryServices.WriteFrame(m_Stream, m_Msg);
		}

		private void Reply(ByteCodes code, string key, object body)
		{
			BeginReply(code, SubCommand.FlagNone);
			if (body != null)
				m_Msg.WriteMessage(code, key, body);
			Send();
		}

		private void ReplyError(ByteCodes code, int errCode, string errMsg)
		{
			BeginReply(code, SubCommand.FlagNone);
			m_Msg.WriteError(errCode, errMsg);
			Send();
		}

		/// <summary>
		/// Each item in a message of its own (Rs_Burst), then an empty BurstComplete.
		/// </summary>
		private void ReplyList(ByteCodes code, string key, IList items)
		{
			foreach (object item in items)
			{
				BeginReply(code, SubCommand.Rs_Burst);
				m_Msg.WriteMessage(code, key, item);
				Send();
			}
			BeginReply(code, SubCommand.BurstComplete);
			Send();
		}

		private void Serve()
		{
			DirectoryServices.ReadFrame(m_Stream, m_Msg);
			ByteCodes code = m_Msg.GetMessageCode();
			if (HeaderSessionId != m_SessionId)
			{
				ReplyError(code, 3612, "Not signed in.");
				throw new EndOfStreamException();
			}
			if (m_Msg.IsEncrypted())
				m_Msg.DecryptBody(m_Cipher);
			try
			{
				switch ((DirectoryServices.DSRequest)code)
				{
				case DirectoryServices.DSRequest.Heartbeat:
					m_Msg.ReadHeartbeat();
					Reply(code, StringTable.HeartbeatKey(), m_Records.Heartbeat(this));
					break;
				case DirectoryServices.DSRequest.License:
					Msg_LicenseRequest request = m_Msg.ReadLicenseRequest();
					Records.Log("licence request of {0}:{1} (machine {2}) refused", User, MachineName, request.UuidCrc.ToString("X8"));
					ReplyError(code, 3611, "This Directory Server issues no licences.");
					break;
				case DirectoryServices.DSRequest.AccountInfo:
					// The server keeps no policy or branding for an account.
					Reply(code, DirectoryServices.AccountInfoKey, new Msg_AccountInfo());
					break;
				case DirectoryServices.DSRequest.VersionInfo:
					Msg_VersionInfo version = m_Records.VersionInfo(m_Msg.ReadVersionInfo());
					if (version == null)
						ReplyError(code, 3614, "No version information.");
					else
						Reply(code, StringTable.VersionInfoKey(), version);
					break;
				case DirectoryServices.DSRequest.LicenseInfo:
					m_Records.LicenseInfo(this, (Msg_LicenseInfo)m_Msg.Read(StringTable.LicenseInfoKey()));
					Reply(code, null, null);
					break;
				case DirectoryServices.DSRequest.MachineInfo:
					m_Records.MachineInfo(this, (Msg_MachineInfo)m_Msg.Read(StringTable.MachineInfoKey()));
					Reply(code, null, null);
					break;
				case DirectoryServices.DSRequest.HostInfo:
					Reply(code, StringTable.HostInfoKey(), m_Records.HostInfo(this));
					break;
				case DirectoryServices.DSRequest.RemoteHosts:
					ReplyList(code, StringTable.RemoteHostKey(), m_Records.RemoteHosts(this));
					break;
				case DirectoryServices.DSRequest.HostedUsers:
					ReplyList(code, StringTable.HostedUserKey(), m_Records.HostedUsers(this));
					break;
				case DirectoryServices.DSRequest.HostedUserUpdate:
					string unknown = m_Records.HostedUserUpdate(this, m_Msg.ReadHostedUser());
					if (unknown != null)
						ReplyError(code, 3615, unknown);
					else
						Reply(code, null, null);
					break;
				case DirectoryServices.DSRequest.HostCredentials:
					Reply(code, StringTable.UserCredentialsKey(), m_Records.HostCredentials(this, m_Msg.ReadCredentials()));
					break;
				case DirectoryServices.DSRequest.HostTest:
					Reply(code, StringTable.UserCredentialsKey(), m_Records.HostTest(m_Msg.ReadCredentials()));
					break;
				case DirectoryServices.DSRequest.JobStatus:
					m_Records.JobStatus(this, (Msg_JobStatus)m_Msg.Read(StringTable.JobStatusKey()));
					Reply(code, null, null);
					break;
				case DirectoryServices.DSRequest.BackupStats:
					m_Records.BackupStats(this, (Msg_BackupStats)m_Msg.Read(StringTable.BackupStatsKey()));
					Reply(code, null, null);
					break;
				default:
					ReplyError(code, 3613, string.Format("Unknown request {0}.", (int)code));
					break;
				}
			}
			catch (IOException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Records.Log("request {0} of {1}: {2}", code, User, ex);
				ReplyError(code, 3613, string.Format("Request {0} failed: {1}", (int)code, ex.Message));
			}
		}
	}
}
