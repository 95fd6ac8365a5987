/*
 * Maps numbered versions of one client file to paths, and lists or purges them. Version 0 sits in
 * the archive root, and other versions sit in folders named from a configured prefix and the
 * number; GetVersionPath builds every path the other methods use. ListVersions caches its scan in
 * VersionList, which the indexer reads after rescanning. The constructor runs Initialize before
 * copying its arguments.
 */
using System;
using System.Collections;
using System.IO;

namespace App.Messaging
{
	internal class FileVersionArchive
	{
		#region "Constructor"
		/// <summary>
		/// CurrentVersion 0 marks the file stored directly in the archive root.
		/// </summary>
		static FileVersionArchive()
		{
			DefaultMaxVersions = 99;
			MinVersions = 1;
			CurrentVersion = 0;
			MaxRetries = 3;
		}
		
		#endregion

		#region "Method"

		public static int Increment (int version)
		{
			return version+1;
		}

        /// <summary>
        /// A MaxVersions of zero or less makes ListVersions(true) return an empty list, while
        /// PurgeVersions falls back to DefaultMaxVersions.
        /// </summary>
        public FileVersionArchive(ArchiveTypes ArchiveType,
			string pArchiveRoot,
			string pClientFileName,
			int MaxVersions, 
			bool SetDrive, 
			bool UseLastWriteTime)
		{
			this.Initialize();
			
			this.ArchiveType = ArchiveType;
			this.ArchiveRoot = pArchiveRoot;
			this.SetDrive = SetDrive;
			this.UseLastWriteTime = UseLastWriteTime;
			this.ClientFileName = pClientFileName;
			this.MaxVersions = MaxVersions;
		
		}

		public string GetVersionPath (int version)
		{
			string folder = GetVersionFolder (version);
			string path;
			int rootLength;

			String fileName = CPath.MakeAlbeTecPath(ClientFileName, this.SetDrive, Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix);
			
			// Make complete path to the file.
			path = CPath.MakeFullPath(folder, fileName);

			int maxLength;
			int displayVersion = Increment(version);

			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Max, string.Format("QFileVersion::GetHostedFileName(): Version:{0}, HostedFileName:{1}.",
					displayVersion.ToString (), path));

			// An overlong path is logged before this check; the reported limit is 259 minus the
			// root length, e.g. 219 for a 40-character root.
			if (!CPath.IsValidPathLength(path))
			{
				// String appended was too long.
				//
				rootLength = ArchiveRoot.Length;
				maxLength = 259 - rootLength;
				throw new MyAppException(1002, string.Format("File path too long for file {0}. Max file name length for this archive is {1}.",
					 ClientFileName, maxLength.ToString()));
			}
		

			return path;
		}

        public bool HasVersion(int Version)
		{
			return FileIoManager.FileExists(GetVersionPath(Version));
		}

        /// <summary>
        /// Missing versions are skipped without ending the scan, so entries are compacted and keep
        /// their own number in Version.
        /// </summary>
        public QFileVersionInfo[] ListVersions(bool allVersions)
		{
			try 
			{
				QFileVersionInfo kfvi;
				int icnt, icnt2;
				ArrayList List = new 
					ArrayList ();
				FileInfo pFileInfo;
				HostFile QFile;
				string sHostedFile;
				int mx;
				
				if (allVersions)
				{
					mx = MaxVersions; 
				}
				else
				{
					mx = 1;
				}

				for (icnt = 0; icnt < mx; icnt++)
				{
					
					if (HasVersion(icnt))
					{
						kfvi = new QFileVersionInfo ();
						kfvi.Version = icnt;
						
						sHostedFile = GetVersionPath(icnt);
						pFileInfo = new FileInfo(sHostedFile);

						// Encrypted archives take the time from the hosted file's header when it
						// records one, else from the file system.
						if (ArchiveType == ArchiveTypes.Encrypted && UseLastWriteTime)
						{
							try
							{
								// Any failure opening the header ends the scan early, keeping only
								// the versions already collected.
								QFile = new HostFile(sHostedFile);
							

								if (QFile.Hdr.SupportsWriteTime)
								{
									// Version supports time
									kfvi.pModDateUtc.DT = QFile.Hdr.WriteTimeUtc;
								}
								else
								{
									// Version doesn't support time
									// so we need to use this process instead.
									kfvi.pModDateUtc.DT = FileIoManager.GetFileTimestamp (pFileInfo, true);
								}
							}
							catch (Exception )
							{
								// Break out on error as opposed to looping until fail.
								break;
							}
						}
						else
						{
							kfvi.pModDateUtc.DT = FileIoManager.GetFileTimestamp (pFileInfo, true);
						}

						kfvi.FileSize = (ulong) pFileInfo.Length;
						kfvi.FileAttributes = (uint) pFileInfo.Attributes;

						List.Insert(List.Count, kfvi);
					}
				}

				// Length 0 when no version exists.
				this.VersionList = new QFileVersionInfo [List.Count];

				for (icnt2 = 0; icnt2 < List.Count; icnt2++)
				{
					this.VersionList [icnt2] = (QFileVersionInfo) List[icnt2];
				}
			}
			catch (MyAppException)
			{
				// Application errors pass through unchanged; others are wrapped as 3326.
				throw;
			}
			catch (Exception e)
			{
				throw new MyAppException(3326, "Error obtaining file version info.", e);
			}

			return this.VersionList;
		}


		/// <summary>
		/// Example: MaxVersions 5 and firstVersion 3 purge versions 3 and 4; with MaxVersions 0 the
		/// end becomes 99.
		/// </summary>
		public FileStsItem PurgeVersions (int firstVersion)
		{
			int endVersion;

			if (MaxVersions > 0)
			{
				endVersion = MaxVersions;
			}
			else
			{
				endVersion = DefaultMaxVersions;
			}

			return PurgeRange (firstVersion, endVersion);
		}

        /// <summary>
        /// Stops at the first missing file, so versions after a gap stay; nothing is purged unless
        /// firstVersion is below endVersion.
        /// </summary>
        public FileStsItem PurgeRange(int firstVersion, int endVersion)
		{
			FileStsItem Result = new FileStsItem();
			string fileName;
			int version;
            // Simulation counts and sizes files without deleting them.
            bool simulate = Settings.CurrentSettings.InternalSettings.Mode_TM_SimulatePurge;

            version = firstVersion;

            if (firstVersion < endVersion)
			{

				do 
				{
					fileName = GetVersionPath (version);
					if (!FileIoManager.FileExists(fileName))
					{
						break;
					}
					Result.Count++;
					Result.Size += FileIoManager.GetFileSize (fileName);

					if (!simulate)
					{
						FileIoManager.DeleteFile2 (fileName);
					}

					version++;
				} while (version < endVersion);

			}

			if (Result.Count > 0)
			{
				string sPurgeLog;

				if (simulate)
				{
					sPurgeLog = " (Simulated)";
				}
				else
				{
					sPurgeLog = string.Empty;
				}
							
				// Logs only when something was counted, naming the file by its version-0 path.
				TraceLog.WriteSwitch (TraceLog.UtilSwitch, QTraceLevel.Verbose, "QFileVersion::Purge(): {0} {1}{2}", 
					GetVersionPath (0), Result.Dump(), sPurgeLog);
			}

            return Result;
		}

		#endregion

		#region "Data"
		protected ArchiveTypes ArchiveType;
		protected string ArchiveRoot;
		protected string VersionFolderPrefix;
		protected bool SetDrive;
		protected bool UseLastWriteTime;
		protected string ClientFileName;
		protected internal int MaxVersions;
		protected QFileVersionInfo [] VersionList;
		#endregion

		#region "Non-Interface"
		
		/// <summary>
		/// UseLastWriteTime is left at its default false; VersionList starts as one null slot until
		/// ListVersions runs.
		/// </summary>
		protected void Initialize ()
		{
			this.ArchiveType = ArchiveTypes.Undefined;
			this.ArchiveRoot = string.Empty;
			this.VersionFolderPrefix = Settings.CurrentSettings.HostSettings.VersionFolderPrefix;
			this.SetDrive = true;
			this.ClientFileName = string.Empty;
			this.MaxVersions = 0;
			this.VersionList = new QFileVersionInfo [1];
		}

		protected string GetVersionFolder (int version)
		{
			string Result;
			
			if (version == CurrentVersion)
			{
				// Current version.
				Result = this.ArchiveRoot;
			}
			else
			{
                string folderName = String.Format("{0}{1}", this.VersionFolderPrefix, version.ToString());
				// Version folder.
				Result = CPath.MakeFullPath(this.ArchiveRoot, folderName);
			}

			return Result;
		}

		protected internal void EnsureFolder (int version)
		{
			string folder;

			DirectoryInfo dirInfo;

			// Create folder if it doesn't already exist.
			
			folder = this.GetVersionFolder(version);

			dirInfo = new DirectoryInfo(folder);

			if (!dirInfo.Exists)
			{
				dirInfo.Create();

				// A fresh DirectoryInfo is taken after Create so the attributes read reflect the
				// new directory rather than the cached not-found state.
				dirInfo = new DirectoryInfo(folder);

				dirInfo.Attributes = dirInfo.Attributes | FileAttributes.Hidden;
			}
		}
		#endregion
		
		#region "Property"

		[System.Runtime.CompilerServices.IndexerName("FileVersionItem")]
		public QFileVersionInfo this[int version] 
		{
			get
			{
				// Version 0 rescans only the current file, and others rescan all of them; the
				// number is then used as a position in the compacted list, throwing 3325 past its
				// end.
				bool allVersions = !(version == CurrentVersion);
				this.ListVersions(allVersions);
				if (version >= VersionList.Length)
				{
					throw new MyAppException(3325 ,
						string.Format ("QFileVersion::get_FileVersionItem(): File {0} version {1} not found.",
						     	ClientFileName, version.ToString()));
				}
				
				return VersionList [version];
			}
		}

		public void Finish()
		{
            System.GC.SuppressFinalize(this);
		}

		#endregion

		#region "Constants"
		
		public static int DefaultMaxVersions;
		public static int MinVersions;

		public static int CurrentVersion;
		public static int MaxRetries;
		
		#endregion
	}
}
