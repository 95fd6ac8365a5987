/*
 * Maps numbered versions of one client file to paths under an archive root. Version 0 sits in the
 * root itself, and each higher version sits in its own subfolder named from the host's version
 * folder prefix. GetVersionFilePath builds and length-checks each path. VersionExists,
 * GetVersionInfos and FindLastVersionIndex probe versions 0 to maxVersions-1 through it, so any of
 * them can throw the path-length exception.
 */
namespace AppSupport
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using QUtils;
	using QThreading;
	using App.Messaging;

	internal class VersionedFile
	{
		public static int	MaxVersionLimit = 99;
		public static int	MinVersionCount = 1;
		public static int	RootVersion = 0;
		public static int	DefaultVersionCount = 3;

		protected string	archiveRoot; // Archive Root
		protected string	versionFolderPrefix;	// VersionFolderPrefix
		protected string	clientFileName; // Client File Name to manage versions of
		protected int		maxVersions; // MaxVersions for what caller is working with

		protected QFileVersionInfo[]	versionInfos;


		public static int NextVersion( int version ) { return version + 1; }

		/// <summary>
		/// The folder prefix is read from the current settings once and kept in a field. The assert
		/// on MaxVersions runs only in debug builds.
		/// </summary>
		public VersionedFile( string pArchiveRoot, string pClientFileName, int MaxVersions )
		{
			versionFolderPrefix = Settings.CurrentSettings.HostSettings.VersionFolderPrefix;
			archiveRoot = pArchiveRoot;
			clientFileName = pClientFileName;
			maxVersions = MaxVersions;
			versionInfos = new QFileVersionInfo[1];
			Debug.Assert(MaxVersions>0, StringTable.DecodeText12786Len56());
		}

		//
		// GetPathForVersion -- throws exn...
		//
		public string GetVersionFilePath( int version )
		{
			string		path;

			string		folder = GetVersionFolder( version );
			string		safeName = CPath.MakeAlbeTecPath( clientFileName, Settings.CurrentSettings.HostSettings.ArchiveDriveSuffix );
			path = CPath.MakeFullPath( folder, safeName );

			// The trace shows the version as NextVersion(version), one higher than the index
			// passed in.
			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Max, String.Format( StringTable.DecodeText14784Len138(), NextVersion(version).ToString(), path ) );

			if ( !CPath.IsValidPathLength(path) )
			{
				// The message reports 259 minus the root length as the room left for the file
				// name; a 40-character root gives 219.
				int	ArchiveRootLen = (archiveRoot).Length;
				int	MaxAllowedRelativeLen = 259 - ArchiveRootLen;
				throw new MyAppException( 1002, String.Format( StringTable.DecodeText5820Len156(), clientFileName, MaxAllowedRelativeLen.ToString() ) );
			}

			return path;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool VersionExists( int Version )
		{
			return File.Exists( GetVersionFilePath( Version ) );
		}

		public QFileVersionInfo[] GetVersionInfos( [MarshalAs(UnmanagedType.U1)] bool allVersions )
		{
			int				i;
			ArrayList		list = new ArrayList( maxVersions );
			QFileVersionInfo	info;
			FileInfo		fileInfo;
			// With allVersions false, only version 0, the copy in the root, is examined.
			int				count = (allVersions?maxVersions:1);

			for ( i = 0; i < count; i++ )
			{
				if ( VersionExists( i ) )
				{
					info = new QFileVersionInfo();
					fileInfo = new FileInfo( GetVersionFilePath(i) );
					info.Version = i;
					info.pModDateUtc.DT = fileInfo.LastWriteTimeUtc;
					info.FileSize = (UInt64)fileInfo.Length;
					info.FileAttributes = (UInt32)fileInfo.Attributes;
					list.Insert( list.Count, info );
				}
			}
			// The result replaces the versionInfos field, and that same array is returned to the
			// caller.
			versionInfos = new QFileVersionInfo[list.Count];
			for ( i = 0; i < list.Count; i++ )
				versionInfos[i] = (QFileVersionInfo)list[i];

			return versionInfos;
		}

		protected string GetVersionFolder( int version )
		{
			string		folder;
			if ( version == VersionedFile.RootVersion )
				folder = archiveRoot;
			else
			{
				string subFolder = String.Format( StringTable.DecodeVersionFolderFormat(), versionFolderPrefix, version.ToString() );
				folder = CPath.MakeFullPath( archiveRoot, subFolder );
			}
			return folder;
		}

		protected void CreateVersionFolder( int version )
		{
			DirectoryInfo	ret;
			string p = GetVersionFolder( version );
			ret = new DirectoryInfo( p );
			// Only a newly created folder is marked Hidden; a folder that already exists keeps its
			// attributes.
			if ( !ret.Exists )
			{
				ret.Create();
				ret = new DirectoryInfo( p );
				ret.Attributes |= FileAttributes.Hidden;
			}
		}

		protected int FindLastVersionIndex()
		{
			int		index;
			// start at the end, assume it has all versions ...
			for ( index = maxVersions-1; index >= 0; index-- )		// work backwards, this is the most likely hit ...
			{
				if ( VersionExists( index ) )
					break;
			}
			return index;
		}

		public int VersionCount
		{
			// This is the highest existing index plus one, not a count of files: with versions 0
			// and 2 present and maxVersions 3, it is 3.
			get { return FindLastVersionIndex()+1; }
		}
	}
}
