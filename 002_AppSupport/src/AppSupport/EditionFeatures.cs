/*
 * Keeps the current edition in one static field and derives every feature limit from it. Setting
 * EditionCode, which License.ApplyLicense and License.ResetToUnlicensed do, changes all the
 * properties together. Static helpers check host and hosted-user edition pairs, map an edition
 * code to its display name and report whether a code is one of the known editions. Several limits
 * compare Options by numeric order rather than by named case, so they depend on where each member
 * sits in that enum.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace AppSupport
{
	/// <summary>
	/// Feature limits of the current edition.
	/// </summary>
	class EditionFeatures
	{
		/// <summary>
		/// Starts as Free until a license is applied, and every member below reads it.
		/// </summary>
		protected static Options CurrentEdition = Options.Free;
		protected static byte SpareByte;

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsHostEditionAllowed(Options HostEditionCode)
		{
			bool allowed = true;
			// Only a ClientOnly current edition can refuse, and only for a host that is not
			// PsychoPro; every other current edition allows any host.
			if (CurrentEdition == Options.ClientOnly && HostEditionCode != Options.PsychoPro)
				allowed = false;
			return allowed;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsHostUserEditionAllowed(Options HostEditionCode, Options HUEditionCode)
		{
			// A PsychoPro host accepts any hosted-user edition, while other hosts reject only
			// ClientOnly users.
			bool allowed = false;
			if (HostEditionCode == Options.PsychoPro)
				allowed = true;
			else if (HUEditionCode != Options.ClientOnly)
				allowed = true;
			return allowed;
		}

		public static string GetEditionName(Options EditionCode)
		{
			string name;
			switch (EditionCode)
			{
				case Options.Free:
					name = StringTable.DecodeText8236Len32();
					break;
				case Options.Standard:
				// Standard and Plus share one display name.
				case Options.Plus:
					name = StringTable.DecodeText7038Len40();
					break;
				case Options.Professional:
					name = StringTable.DecodeText5542Len36();
					break;
				case Options.ClientOnly:
					name = StringTable.DecodeText4472Len28();
					break;
				case Options.PsychoPro:
					name = StringTable.DecodeText11054Len46();
					break;
				// An unknown code gets a fallback name and asserts in debug builds; release builds
				// just return the fallback.
				default:
					name = StringTable.DecodeText1840Len14();
					Debug.Assert(false, StringTable.DecodeText1840Len30());
					break;
			}
			return name;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsEditionEnabled(Options EditionCode)
		{
			bool enabled = false;
			// True only for the six named members, so a code from a license key that matches none
			// of them gives false, and License.EvaluateValidity rejects such a key.
			switch (EditionCode)
			{
				case Options.Free:
				case Options.Standard:
				case Options.Plus:
				case Options.Professional:
				case Options.ClientOnly:
				case Options.PsychoPro:
					enabled = true;
					break;
			}
			return enabled;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsEditionRestricted(Options EditionCode)
		{
			bool restricted = false;
			// Standard, Plus and any unknown code fall through to false.
			switch (EditionCode)
			{
				case Options.Free:
				case Options.Professional:
				case Options.ClientOnly:
				case Options.PsychoPro:
					restricted = true;
					break;
			}
			return restricted;
		}

		public static string FullAppAndEditionName
		{
			// The format receives the application name first, then the current edition name.
			get { return string.Format(StringTable.DecodeText6932Len14(), StringTable.DecodeText3094Len16(), EditionName); }
		}

		public static string EditionName
		{
			get { return GetEditionName(CurrentEdition); }
		}

		public static Options EditionCode
		{
			get { return CurrentEdition; }
			set { CurrentEdition = value; }
		}

		/// <summary>
		/// ClientOnly is the only edition without local backup.
		/// </summary>
		public static bool EnbLocalBackup
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return CurrentEdition != Options.ClientOnly; }
		}

		public static int StorageLimitMB
		{
			// This is an ordered comparison: Free and any member valued below it get 1024, and
			// every later edition gets -1.
			get { return CurrentEdition <= Options.Free ? 1024 : -1; }
		}

		public static int MaxBackupFolderCount
		{
			get { return -1; }
		}

		public static bool LockedFileSupport
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return true; }
		}

		/// <summary>
		/// Includes, excludes, multiple profiles and versions all use the same test, so any edition
		/// ordered after Free enables all four.
		/// </summary>
		public static bool EnbFileIncludes
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return CurrentEdition > Options.Free; }
		}

		public static bool EnbFileExcludes
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return CurrentEdition > Options.Free; }
		}

		public static bool EnbMultipleProfiles
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return CurrentEdition > Options.Free; }
		}

		public static bool EnbVersions
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return CurrentEdition > Options.Free; }
		}

		public static int MaxHostedUsers
		{
			get
			{
				int user_count;
				// Free and the default branch give 1 and ClientOnly gives 0.
				// License.MaxHostedUserCount can raise the PsychoPro value of 20.
				switch (CurrentEdition)
				{
					case Options.Free:
						user_count = 1;
						break;
					case Options.Standard:
					case Options.Plus:
					case Options.Professional:
						user_count = 4;
						break;
					case Options.ClientOnly:
						user_count = 0;
						break;
					case Options.PsychoPro:
						user_count = 20;
						break;
					default:
						user_count = 1;
						break;
				}
				return user_count;
			}
		}

		public static bool JobStatusSupport
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool supported = false;
				// Free, Standard and unknown codes leave this false.
				switch (CurrentEdition)
				{
					case Options.Plus:
					case Options.Professional:
					case Options.ClientOnly:
					case Options.PsychoPro:
						supported = true;
						break;
				}
				return supported;
			}
		}

		public EditionFeatures()
		{
		}
	}
}
