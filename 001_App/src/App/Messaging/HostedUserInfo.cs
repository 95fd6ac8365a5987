/*
 * Wraps one hosted user's Msg_HostedUser record and exposes its name, machine, status and quota
 * fields. It also measures how much disk space that user takes. When the instance is not locked,
 * the constructor builds a CFileSet rooted at the user's archive folder. CalculateSpaceUsed and
 * CalculateFileCount then read totals from that file set and store them back into the record, and
 * later calls with NoCalc return them as cached values. A locked instance never builds the file
 * set, so it only returns the SpaceUsed and FileCount already in the record.
 * InvalidateStorageUsed2 marks the file set dirty so the next calculation rescans.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Runtime.CompilerServices;

/* ---------------------------------------------------------------- */

namespace App.Messaging
{
	internal partial class HostedUserInfo
	{
        /// <summary>
        /// Picks how the Calculate methods get their value. NoCalc returns the cached record field.
        /// CalcNoWait reads the file set's current totals. CalcWait first waits up to
        /// FolderItem.m_MaxSizeCalcTimeMsec for pending size work. For file count, CalcWait and
        /// CalcNoWait act the same.
        /// </summary>
        public enum CalcMode : int { NoCalc = 1, CalcNoWait = 2, CalcWait = 3 }

        /// <summary>
        /// The properties below read and write this record directly, and the Calculate methods
        /// cache their results in it, so anyone holding the record sees the latest totals.
        /// </summary>
        public Msg_HostedUser HostedUser;
        
        protected UserOperation operation;

        /// <summary>
        /// Stays null while locked, because CreateFileSet only builds it when locked is false;
        /// every disk-usage calculation goes through it.
        /// </summary>
        protected CFileSet fileSet;
        /// <summary>
        /// When true, no file set exists and callers are expected to pass CalcMode.NoCalc, as
        /// asserted in CalculateSpaceUsed.
        /// </summary>
        protected bool locked;

        /* ---------------------------------------------------------------- */

        public HostedUserInfo(Msg_HostedUser pHostedUser, bool Locked)
        {
            // Must run first, because it resets locked and HostedUser to defaults; the two
            // assignments below would otherwise be overwritten.
            InitializeFields();

            locked = Locked;

            HostedUser = pHostedUser;

            // Should call with no locks, as we neex to 
            // access the disk and the file system here, possible delays.
            CreateFileSet();
        }


        /* ---------------------------------------------------------------- */

        public void CreateFileSet()
        {
            // Root folder for this user.
            string pFolderName = HostedUserArchivePath;

            // Building the file set registers the user's root folder for size calculation; a
            // locked instance skips this and keeps fileSet null.
            if (!locked)
                fileSet = new CFileSet(pFolderName, 0, false);
        }


        /* ---------------------------------------------------------------- */

        public bool IsSameUser(HostedUserInfo pCompare)
        {
            // The PreJoin msg will include a User name of Unknown if they dont include name in the URL.
            // We may need to invoke the URL Auth to learn the actual name.
            bool Matches = false;
            // Both the user name and the machine GUID must match, ignoring case; a null argument
            // gives false.
            if (pCompare != null)
                if (string.Compare(this.UserName, pCompare.UserName, true) == 0)
                    if (string.Compare(HostedUser.pMachineGUID, pCompare.HostedUser.pMachineGUID, true) == 0)
                        Matches = true;

            return Matches;
        }


        /* ---------------------------------------------------------------- */

        public bool MatchesCredentials(Msg_UserCredentials pUserCredentials)
        {
            // The PreJoin msg will include a User name of Unknown if they dont include name in the URL.
            // We may need to invoke the URL Auth to learn the actual name.
            bool Matches = false;
            // Same test as IsSameUser, but against a credentials message; pUserCredentials must
            // not be null.
            if (string.Compare(this.UserName, pUserCredentials.pUserName, true) == 0)
                if (string.Compare(HostedUser.pMachineGUID, pUserCredentials.pMachineGUID, true) == 0)
                    Matches = true;

            return Matches;
        }


        /* ---------------------------------------------------------------- */

        public Msg_HostedUser HU
        {
            get { return HostedUser; }
        }

        public string UserName
        {
            get { return HostedUser.pUserName; }
        }

        public string MachineName
        {
            get { return HostedUser.pMachineName; }
        }

        public string FullHostedUserName
        {
            get { return Msg_HostInfo.GetFullHostName(HostedUser.pUserName, HostedUser.pMachineName); }
        }

        /// <summary>
        /// The user's folder under the hosted archive folder, as HostManager.GetHostedArchivePath2
        /// makes it for a connecting client.
        /// </summary>
        public string HostedUserArchivePath
        {
            get { return string.Format("{0}\\{1}", Settings.HostedArchiveFolder, HostedUser.UserFolderName); }
        }

        public string SpaceAllocatedStr
        {
            get { return SizeFormatter.ByteToMegaByte(SpaceAllocated); }
        }

		public bool SetUserName(string pName)
        {
			// Trim strips leading and trailing white space before the name is stored; a null name
			// throws; the result is always true.
			HostedUser.pUserName = pName.Trim();
            return true;
        }

        public bool SetMachineName(string pName)
        {
            HostedUser.pMachineName = pName.Trim();
            return true;
        }

        public OnlineState OnlineStatus
        {
            // The record keeps the state as a ushort, so the enum is cast in both directions.
            set { HostedUser.UserOnlineSts = (ushort)value; }
            get { return (OnlineState)HostedUser.UserOnlineSts; }
        }

		public long SpaceAllocated
		{
            get 
            {
                long val = HostedUser.SpaceAllocated;
                // A negative stored value, such as the -1 that InitializeFields sets, reads as 0.
                if (val < 0) val = 0;

                TraceLog.WriteSwitch(TraceLog.HostMgrSwitch, QTraceLevel.Max, "HostedUser::get_SpaceAllocated(): Exit, HU={0}, SpaceAllocated={1}.", FullHostedUserName, val.ToString());

                return val;
            }
            set { HostedUser.SpaceAllocated = value; }
		}

        /// <summary>
        /// Exposed as a named indexer, DiskSpaceUsedStr; reading it runs CalculateSpaceUsed with
        /// the given mode, so CalcWait can block.
        /// </summary>
        [IndexerName("DiskSpaceUsedStr")]
        public string this[CalcMode Calc]
        {
            get
            {
                string NewVal;
                long NewSpaceUsed = this.CalculateSpaceUsed(Calc);

                // Zero gets the fixed text " 0 MB" instead of going through SizeFormatter.
                if (NewSpaceUsed == 0)
                    NewVal = " 0 MB";
                else
                    NewVal = SizeFormatter.ByteToMegaByte(NewSpaceUsed);

                Debug.Assert(NewVal != null, "HostedUser::get_DiskSpaceUsedStr()");

                return NewVal;
            }
        }

        public AuthStatus AuthorizationStatus
        {
            get { return (AuthStatus)HostedUser.UserAuthSts; }
            set { HostedUser.UserAuthSts = (ushort)value; }
        }

        public UserOperation Op
        {
            get { return operation; }
            set { operation = value; }
        }

        public long GetSpaceUsed()
        {
            return CalculateSpaceUsed(CalcMode.CalcNoWait);
        }

        public long CalculateSpaceUsed(CalcMode Calc)
        {
            // When unlocked, the mode decides whether the file set recomputes and whether it
            // waits; NoCalc leaves the cached value as it is.
            if (!locked)
            {
                Debug.Assert(fileSet != null, "HostedUser::GetDiskSpaceUsed()");

                if (Calc == CalcMode.CalcWait)
                    HostedUser.SpaceUsed = fileSet.GetTotalFileSize(true);
                else if (Calc == CalcMode.CalcNoWait)
                    HostedUser.SpaceUsed = fileSet.GetTotalFileSize(false);
            }
            else
                Debug.Assert(Calc == CalcMode.NoCalc, "HostedUser::GetDiskSpaceUsed()");

            // Return either calculated or cached value
            return HostedUser.SpaceUsed;
        }

        public long GetFileCount2()
        {
            return CalculateFileCount(CalcMode.CalcNoWait);
        }

        public long CalculateFileCount(CalcMode Calc)
        {
            if (!locked)
            {
                Debug.Assert(fileSet != null, "HostedUser::GetFileCount()");

                // Any mode but NoCalc refreshes the cache from the file set's TotalFileCount; a
                // locked instance returns the cached FileCount unchanged.
                if (Calc != CalcMode.NoCalc)
                    HostedUser.FileCount = fileSet.TotalFileCount;
            }

            // Return either calculated or cached value
            return HostedUser.FileCount;
        }



        public void InvalidateStorageUsed2()
        {
            // Only meant for unlocked instances; in a locked one fileSet is null, and the call
            // does nothing beyond the assertion.
            Debug.Assert(!locked, "HostedUser::InvalidateStorageUsed()");

            if (fileSet != null)
                fileSet.Dirty = true;
        }


        /* ---------------------------------------------------------------- */

        protected void InitializeFields()
        {
            HostedUser = new Msg_HostedUser();
            // -1 marks the sizes as not yet known; SpaceAllocated reads it back as 0.
            HostedUser.SpaceUsed = -1;
            HostedUser.SpaceAllocated = -1;

            operation = UserOperation.Operation_NotActive;
            fileSet = null;
            locked = false;
        }


        /* ---------------------------------------------------------------- */

        public bool InitialCalcDone
        {
            get
            {
                // Without a file set, as in a locked instance, this reports false.
                if (fileSet != null)
                    return fileSet.InitialCalcDone;

                Debug.Assert(false, "HostedUser::get_InitialCalcDone()");
                return false;
            }
        }

        /* ---------------------------------------------------------------- */

        public string DumpUser()
        {
            // Delegates to the record's own Dump, so the output covers its fields and not the
            // cached file set.
            return HostedUser.Dump();
        }


        /* ---------------------------------------------------------------- */
    }
}
