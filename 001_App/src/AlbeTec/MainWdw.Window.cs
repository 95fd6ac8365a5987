using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Messaging;


namespace AlbeTec
{
	public partial class MainWdw
	{
		// Window messages and their codes handled in WndProc.
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		private const int DBT_DEVTYP_VOLUME = 2;
		private const int WM_LBUTTONUP = 0x0202;
		private const int WM_LBUTTONDBLCLK = 0x0203;
		private const int WM_RBUTTONUP = 0x0205;

		static MainWdw()
		{
			// Profile titles (PaintProfilePanel2) and hosted-user rows (AddHostedUser).
			s_pProfileFont = new Font( "Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			s_pHostedUserFont = new Font( "Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ( (byte) ( 0 ) ) );
		}

		//--------------------------------------------------------------------
		// UpdateFileStatsUI
		//
		// Compare one line of a profile's detail panel with the profile's
		// current value, and show the new value when bUpdate is set.
		//
		// accepts: pDetailPanel - the profile panel's "Panel_ProfileDetails"
		// returns: true when the line shows another value than the current one
		//--------------------------------------------------------------------
		protected bool UpdateFileStatsUI( Panel pDetailPanel, PanelControlId eControlId, bool bUpdate )
		{
			BackupProfile pProfile = GetPanelProfile( (Panel) pDetailPanel.Parent );
			string sLabelName;

			switch ( eControlId )
			{
				case PanelControlId.ControlId_ArchiveSize:		sLabelName = "Label_ArchiveSize";		break;
				case PanelControlId.ControlId_FileCount:		sLabelName = "Label_FileCount";			break;
				case PanelControlId.ControlId_StaleFileCount:	sLabelName = "Label_StaleFileCount";	break;
				case PanelControlId.ControlId_LastBackupTime:	sLabelName = "Label_LastBackup";		break;
				case PanelControlId.ControlId_NextBackupTime:	sLabelName = "Label_NextBackup";		break;
				case PanelControlId.ControlId_ProgressSts:		sLabelName = "Label_ProgressSts";		break;
				default:
					return false;
			}

			Label pLabel = (Label) QGraphics.FindChildControl( pDetailPanel, sLabelName );
			string sText = string.Empty;

			switch ( eControlId )
			{
				case PanelControlId.ControlId_ArchiveSize:
					sText = string.Format( "Size: {0}", pProfile.TotalLength );
					break;

				case PanelControlId.ControlId_FileCount:
					sText = string.Format( "Files: {0}", pProfile.TotalFileCount.ToString( "N0" ) );
					break;

				case PanelControlId.ControlId_StaleFileCount:
					sText = string.Format( "{0} files out of date", pProfile.ChangedFileCount.ToString( "N0" ) );
					break;

				case PanelControlId.ControlId_LastBackupTime:
					// No text without a backup, so the painter hides the line.
					string sLastRun = pProfile.GetLastBackupString( BackupProfile.m_pLastRunDisplayStr );
					if ( sLastRun.Length > 0 )
						sText = string.Format( "Last backup completed on {0}", sLastRun );
					break;

				case PanelControlId.ControlId_NextBackupTime:
					if ( !pProfile.IsManualBackup )
						sText = string.Format( "Next backup scheduled on {0}", pProfile.GetNextRunTime().ToString( BackupProfile.m_pNextRunDisplayStr ) );
					break;

				case PanelControlId.ControlId_ProgressSts:
					// Progress line 1 as PaintProfilePanel2 fits it, so a running backup's panel is
					// redrawn when its current item changes.
					if ( pProfile.BackupIsRunning )
						sText = pProfile.JobInfo.GetProgressStr1( pLabel.Width / 5 );
					break;
			}

			bool bChanged = SizeFormatter.Differs( pLabel.Text, sText );
			if ( bChanged && bUpdate )
				pLabel.Text = sText;

			return bChanged;

		} //-- UpdateFileStatsUI()

		//--------------------------------------------------------------------
		// WndProc
		//
		// The tray icon's mouse messages, the commands of its native popup
		// menu and the arrival of a drive.
		//--------------------------------------------------------------------
		protected override void WndProc( ref Message pMsg )
		{
			switch ( pMsg.Msg )
			{
				case Win32Call.TrayIcon.m_CallbackMessage:
					switch ( pMsg.LParam.ToInt32() )
					{
						case WM_RBUTTONUP:
							if ( Win32Call.TrayIcon.Ready )
							{
								// Rebuilt on each opening, so the entries are the current profiles in
								// index order (OnProfileMenuClick) and running ones are disabled.
								RebuildProfilesMenu();
								Win32Call.TrayIcon.Tray.ShowMenu( m_pTrayIconMenu, Control.MousePosition );
							}
							break;

						case WM_LBUTTONUP:
							ShowMainWindow( this, EventArgs.Empty );
							break;

						case WM_LBUTTONDBLCLK:
							RestoreFromTray( this, EventArgs.Empty );
							break;
					}
					return;

				case (int) Win32Call.MSG_TYPE.WM_COMMAND:
					// The popup's items carry TrayIcon's command ids: 900 + index of the tray
					// menu item, 910 + index of the profiles submenu item.
					if ( pMsg.LParam == IntPtr.Zero )
					{
						int nId = pMsg.WParam.ToInt32() & 0xFFFF;
						int nSubIdx = nId - Win32Call.TrayIcon.m_RunMenuBaseId;
						int nIdx = nId - Win32Call.TrayIcon.m_MenuBaseId;
						if ( nSubIdx >= 0 && nSubIdx < profilesMenu.MenuItems.Count )
						{
							profilesMenu.MenuItems[nSubIdx].PerformClick();
							return;
						}
						else if ( nIdx >= 0 && nSubIdx < 0 && nIdx < m_pTrayIconMenu.MenuItems.Count )
						{
							m_pTrayIconMenu.MenuItems[nIdx].PerformClick();
							return;
						}
					}
					break;

				case WM_DEVICECHANGE:
					// A volume arrived: lParam is a DEV_BROADCAST_VOLUME, whose unit mask (offset 12)
					// has bit n set for drive letter A + n.
					if ( pMsg.WParam.ToInt32() == DBT_DEVICEARRIVAL && pMsg.LParam != IntPtr.Zero
						&& Marshal.ReadInt32( pMsg.LParam, 4 ) == DBT_DEVTYP_VOLUME )
					{
						int nUnitMask = Marshal.ReadInt32( pMsg.LParam, 12 );
						for ( int i = 0 ; i < 26 ; i++ )
						{
							if ( ( nUnitMask & ( 1 << i ) ) != 0 && BackupManager.Manager2 != null )
								BackupManager.Manager2.EnqueueKey( (char) ( 'A' + i ) );
						}
					}
					break;
			}

			base.WndProc( ref pMsg );

		} //-- WndProc()

		#region Event Handlers

		private void SuspendBackup( System.Object pSender, System.EventArgs pEvent )
		{
			BackupManager.Manager2.SelectedProfile.Stop( BackupRunStates.SuspendRequest );
			UpdateMenuState();
		}

		private void ResumeBackup( System.Object pSender, System.EventArgs pEvent )
		{
			BackupManager.Manager2.SelectedProfile.Resume();
			UpdateMenuState();
		}

		#endregion Event Handlers
	}
}
