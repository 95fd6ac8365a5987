using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace App.Messaging
{
	/// <summary>
	/// Session set-up of the client commands and the backup, status and restore steps that sit
	/// between the controller and the per-file methods in ClientCommands.cs.
	/// </summary>
	internal partial class ClientCommands
	{
		/// <summary>
		/// Puts a host message handler on the connection, which starts the connection's worker
		/// with a command-response queue: the host's replies come to this client, and commands
		/// that arrive go to the handler. For a local archive that handler is the host itself.
		/// </summary>
		public ClientCommands( ConnectionIdentifier pConnId, Connection pConnection )
		{
			DestinationArchive = pConnId;
			Profile = null;
			HostChannel = new BackupMessageHandler( pConnection, true );
			Attach( pConnection, true );
			TransferStats = new ThroughputTimer( "bps" );
			ReadBuffer = new QBfr( GetMaxBurstSize(), false );
			ResumeFileName = string.Empty;
			CurrentFileName = string.Empty;
		}

		/// <summary>
		/// Starts the session: a remote host is logged in to with this user's credentials and the
		/// destination's host GUID.
		/// </summary>
		public void OpenSession2()
		{
			Msg_UserCredentials credentials = null;
			if( !IsLocalConn ){

				credentials = UserManager.GetUserCredentials2( false );
				credentials.pRemoteHostGUID = DestinationArchive.Key;
			}
			StartSession2( credentials );
		}

		/// <summary>
		/// Saves every file of one source item: the files of a folder, filtered by its include
		/// and exclude lists where the edition has them, or the item itself when it is a file.
		/// </summary>
		protected void SaveFile( FolderItem pFolderItem )
		{
			ArrayList files = new ArrayList();

			if( pFolderItem.IsFolder ){

				PathParams pp = new PathParams();
				pp.m_pPathName = pFolderItem.FolderName;
				pp.m_SkipAttrs = pFolderItem.SkipAttributes;
				pp.m_Recurse = pFolderItem.Recurse;
				// The lists apply in the editions that have them, as when the folder is counted.
				if( pFolderItem.IncludesEnabled )
					pp.m_pIncludeList = new ArrayList( pFolderItem.Includes );
				if( pFolderItem.ExcludesEnabled ){
					pp.m_pExcludeList = new ArrayList( pFolderItem.Excludes );
					pp.m_pFolderExcludeList = new ArrayList( pFolderItem.FolderExcludes );
				}
				pp.m_pFileItemCallbackDelegate = delegate( PathParams pParams, FileInfo pFI ){
					files.Add( pFI.FullName );
				};
				CPath.GetFileCount( pp );
				ReportExceptions( (MyAppException[])pp.m_pErrorList.ToArray( typeof( MyAppException ) ) );
			}
			else {
				files.Add( pFolderItem.FolderName );
			}

			foreach( string fileName in files ){

				ThrowIfAbortRequested();
				SaveFile2( fileName, false );
				ReportItemEvent( JobEventType.FileFinished, fileName, FileIoManager.GetFileSize(fileName) );
			}
		}

		/// <summary>
		/// The host's status of a file, named as the save sends it.
		/// </summary>
		protected Msg_FileStatus GetHostFileStatus( string pFileName )
		{
			Msg_FileStatus pReqFileStatus=new Msg_FileStatus();

			pReqFileStatus.Action=(ushort)FileAction.GetStatus;
			pReqFileStatus.Options=(ushort)Profile.DestSettings.Options;
			pReqFileStatus.ArchiveType=(ushort)Profile.DestSettings.ArchiveTypeCode;
			pReqFileStatus.pArchiveName=Profile.DestSettings.ArchiveFileName;
			pReqFileStatus.pFileName=MapDestinationPath( pFileName );
			pReqFileStatus.VersioningMethod=(ushort)Profile.Algorithm.VersioningMethodCode;
			pReqFileStatus.MaxVersions=(ushort)Profile.Algorithm.MaxVersions;

			return SendCommand( CommandCode.BKM_GetFileStatus, "Msg_FileStatus", pReqFileStatus ).GetFileStatus();
		}

		/// <summary>
		/// Restores the files of the selected archive items, folders with everything under them.
		/// </summary>
		public void RestoreItems2( TreeNode[] pItems, RestoreOptions pOptions )
		{
			try {
				int nCount=0;
				CArchive.TraverseTreeCallbackDelegate pCount=delegate( TreeNode pNode, object pParams ){
					if( !CArchive.GetFileHeader(pNode).IsDir ){
						nCount++;
					}
					return CArchive.TreeTraverseResult.TTR_Continue;
				};
				foreach( TreeNode pItem in pItems ){
					CArchive.TraverseTree( pItem, pCount, null );
				}

				StartOperation2( nCount );

				Profile.JobInfo.LogOpEvent( JobEventType.RestoreOpStart,
					Profile.Title, Profile.DestSettings.ArchiveFullName );

				CArchive.TraverseTreeCallbackDelegate cb=new CArchive.TraverseTreeCallbackDelegate( RestoreTreeNode );
				foreach( TreeNode pItem in pItems ){
					CArchive.TraverseTree( pItem, cb, pOptions );
				}
			}
			catch( MyAppException ){

				throw;
			}
			catch( System.Exception e ){

				throw new MyAppException( 3160, string.Format("Error during {0}.", "restore"), e );
			}
			finally {

				Profile.JobInfo.LogOpEvent( JobEventType.RestoreOpFinish,
					Profile.Title, Profile.DestSettings.ArchiveFullName );
				EndOperation();
			}
		}

		protected CArchive.TreeTraverseResult RestoreTreeNode( TreeNode pNode, object pOptions )
		{
			ThrowIfAbortRequested();

			FileHeader pFileHeader=CArchive.GetFileHeader( pNode );
			if( !pFileHeader.IsDir ){

				RestoreFile( pFileHeader, (RestoreOptions)pOptions );
			}
			return CArchive.TreeTraverseResult.TTR_Continue;
		}
	}
}
