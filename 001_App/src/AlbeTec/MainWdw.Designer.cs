using System;
using System.Drawing;
using System.Windows.Forms;


namespace AlbeTec
{
	public partial class MainWdw
	{
		private System.Windows.Forms.MenuItem m_pMnuSettings;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_pImageList = new System.Windows.Forms.ImageList( this.components );
			this.m_pConsoleImageList = new System.Windows.Forms.ImageList( this.components );
			this.m_pMenu = new System.Windows.Forms.MainMenu();
			this.m_pMnuFile = new System.Windows.Forms.MenuItem();
			this.m_pMnuExit = new System.Windows.Forms.MenuItem();
			this.m_pMnuActions = new System.Windows.Forms.MenuItem();
			this.m_pMnuNew = new System.Windows.Forms.MenuItem();
			this.m_pMnuRunBackup = new System.Windows.Forms.MenuItem();
			this.m_pMnuStopRun = new System.Windows.Forms.MenuItem();
			this.m_pMnuSuspend = new System.Windows.Forms.MenuItem();
			this.m_pMnuResume = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.m_pMnuEdit = new System.Windows.Forms.MenuItem();
			this.m_pMnuRemove = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.m_pMnuRestoreFiles = new System.Windows.Forms.MenuItem();
			this.m_pMnuViewProfile = new System.Windows.Forms.MenuItem();
			this.m_pMnuTools = new System.Windows.Forms.MenuItem();
			this.m_pMnuSettings = new System.Windows.Forms.MenuItem();
			this.m_pMnuViewLog = new System.Windows.Forms.MenuItem();
			this.m_pMnuHelp = new System.Windows.Forms.MenuItem();
			this.m_pMnuHelpTopics = new System.Windows.Forms.MenuItem();
			this.m_pMnuRegister = new System.Windows.Forms.MenuItem();
			this.m_pMnuAbout = new System.Windows.Forms.MenuItem();
			this.m_pMnuSupport = new System.Windows.Forms.MenuItem();
			this.m_pToolBar = new System.Windows.Forms.ToolBar();
			this.m_pTBBtnRunBackup = new System.Windows.Forms.ToolBarButton();
			this.m_pToolBarBtnStopBackup = new System.Windows.Forms.ToolBarButton();
			this.m_pTBBtnEditProfile = new System.Windows.Forms.ToolBarButton();
			this.m_pTBBtnRestoreFiles = new System.Windows.Forms.ToolBarButton();
			this.m_pTBBtnEditSettings = new System.Windows.Forms.ToolBarButton();
			this.m_pStatusBar = new System.Windows.Forms.StatusBar();
			this.m_pStatusBarUserStatus = new System.Windows.Forms.StatusBarPanel();
			this.m_pUserNameStsBarPanel = new System.Windows.Forms.StatusBarPanel();
			this.m_pPanelProfiles = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.m_pPanelProfileList = new System.Windows.Forms.Panel();
			this.m_pSplitHU = new System.Windows.Forms.Splitter();
			this.m_pPanelHost = new System.Windows.Forms.Panel();
			this.m_pHostModeTitle = new System.Windows.Forms.Label();
			this.m_pPanelHUList = new System.Windows.Forms.Panel();
			this.m_pProfileMenu = new System.Windows.Forms.ContextMenu();
			this.m_pTrayIconMenu = new System.Windows.Forms.ContextMenu();
			this.supportMenuItem = new System.Windows.Forms.MenuItem();
			this.profilesMenu = new System.Windows.Forms.MenuItem();
			this.m_pMnuDisable = new System.Windows.Forms.MenuItem();
			this.trialMenu = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			( (System.ComponentModel.ISupportInitialize) ( this.m_pStatusBarUserStatus ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.m_pUserNameStsBarPanel ) ).BeginInit();
			this.m_pPanelProfiles.SuspendLayout();
			this.m_pPanelHost.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_pImageList
			// 
			// The toolbar bitmaps are lost: one blank placeholder per ToolbarImageListCodes entry.
			this.m_pImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.m_pImageList.ImageSize = new System.Drawing.Size( 24, 24 );
			this.m_pImageList.TransparentColor = System.Drawing.Color.Transparent;
			for ( int i = 0 ; i < (int) ToolbarImageListCodes.TBI_nItems ; i++ )
				this.m_pImageList.Images.Add( new System.Drawing.Bitmap( 24, 24 ) );
			// 
			// m_pConsoleImageList
			// 
			// The console icons are lost: one blank placeholder per ConsoleIconsImageListCodes entry.
			this.m_pConsoleImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.m_pConsoleImageList.ImageSize = new System.Drawing.Size( 16, 16 );
			this.m_pConsoleImageList.TransparentColor = System.Drawing.Color.Transparent;
			for ( int i = 0 ; i < (int) ConsoleIconsImageListCodes.nItems ; i++ )
				this.m_pConsoleImageList.Images.Add( new System.Drawing.Bitmap( 16, 16 ) );
			// 
			// m_pMenu
			// 
			// Five top-level items: SetMainMenu2 adds "Pro Trial" as the sixth.
			this.m_pMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.m_pMnuFile,
				this.m_pMnuActions,
				this.m_pMnuTools,
				this.m_pMnuHelp,
				this.m_pMnuSupport} );
			// 
			// m_pMnuFile
			// 
			this.m_pMnuFile.Index = 0;
			this.m_pMnuFile.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.m_pMnuExit} );
			this.m_pMnuFile.Text = "&File";
			// 
			// m_pMnuExit
			// 
			this.m_pMnuExit.Index = 0;
			this.m_pMnuExit.Text = "E&xit";
			this.m_pMnuExit.Click += new System.EventHandler( this.CompleteAction );
			// 
			// m_pMnuActions
			// 
			// SetMainMenu2 puts "Seeding" at index 1.
			this.m_pMnuActions.Index = 1;
			this.m_pMnuActions.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.m_pMnuNew,
				this.m_pMnuRunBackup,
				this.m_pMnuStopRun,
				this.m_pMnuSuspend,
				this.m_pMnuResume,
				this.menuItem9,
				this.m_pMnuEdit,
				this.m_pMnuRemove,
				this.menuItem10,
				this.m_pMnuRestoreFiles,
				this.m_pMnuViewProfile} );
			this.m_pMnuActions.Text = "&Actions";
			// 
			// m_pMnuNew
			// 
			this.m_pMnuNew.Index = 0;
			this.m_pMnuNew.Text = "&New Backup Profile...";
			this.m_pMnuNew.Click += new System.EventHandler( this.AddProfile );
			// 
			// m_pMnuRunBackup
			// 
			this.m_pMnuRunBackup.Index = 1;
			this.m_pMnuRunBackup.Text = "Run Backup";
			this.m_pMnuRunBackup.Click += new System.EventHandler( this.RunBackup );
			// 
			// m_pMnuStopRun
			// 
			this.m_pMnuStopRun.Index = 2;
			this.m_pMnuStopRun.Text = "Run &Now...";
			this.m_pMnuStopRun.Click += new System.EventHandler( this.RunNow );
			// 
			// m_pMnuSuspend
			// 
			this.m_pMnuSuspend.Index = 3;
			this.m_pMnuSuspend.Text = "&Suspend";
			this.m_pMnuSuspend.Click += new System.EventHandler( this.SuspendBackup );
			// 
			// m_pMnuResume
			// 
			this.m_pMnuResume.Index = 4;
			this.m_pMnuResume.Text = "Res&ume";
			this.m_pMnuResume.Click += new System.EventHandler( this.ResumeBackup );
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 5;
			this.menuItem9.Text = "-";
			// 
			// m_pMnuEdit
			// 
			this.m_pMnuEdit.Index = 6;
			this.m_pMnuEdit.Text = "&Edit Backup Profile...";
			this.m_pMnuEdit.Click += new System.EventHandler( this.EditProfile );
			// 
			// m_pMnuRemove
			// 
			this.m_pMnuRemove.Index = 7;
			this.m_pMnuRemove.Text = "Re&move Backup Profile";
			this.m_pMnuRemove.Click += new System.EventHandler( this.RemoveProfile );
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 8;
			this.menuItem10.Text = "-";
			// 
			// m_pMnuRestoreFiles
			// 
			this.m_pMnuRestoreFiles.Index = 9;
			this.m_pMnuRestoreFiles.Text = "&Restore Files...";
			this.m_pMnuRestoreFiles.Click += new System.EventHandler( this.RestoreFiles );
			// 
			// m_pMnuViewProfile
			// 
			this.m_pMnuViewProfile.Index = 10;
			this.m_pMnuViewProfile.Text = "&View Archive...";
			this.m_pMnuViewProfile.Click += new System.EventHandler( this.RestoreOnly );
			// 
			// m_pMnuTools
			// 
			// SetMainMenu2 puts "Purge..." at index 2.
			this.m_pMnuTools.Index = 2;
			this.m_pMnuTools.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.m_pMnuSettings,
				this.m_pMnuViewLog} );
			this.m_pMnuTools.Text = "&Tools";
			// 
			// m_pMnuSettings
			// 
			this.m_pMnuSettings.Index = 0;
			this.m_pMnuSettings.Text = "&Settings...";
			this.m_pMnuSettings.Click += new System.EventHandler( this.EditSettings );
			// 
			// m_pMnuViewLog
			// 
			this.m_pMnuViewLog.Index = 1;
			this.m_pMnuViewLog.Text = "View &Log";
			this.m_pMnuViewLog.Click += new System.EventHandler( this.ViewLogInText );
			// 
			// m_pMnuHelp
			// 
			this.m_pMnuHelp.Index = 3;
			this.m_pMnuHelp.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.m_pMnuHelpTopics,
				this.m_pMnuRegister,
				this.m_pMnuAbout} );
			this.m_pMnuHelp.Text = "&Help";
			// 
			// m_pMnuHelpTopics
			// 
			this.m_pMnuHelpTopics.Index = 0;
			this.m_pMnuHelpTopics.Text = "&Help Topics";
			this.m_pMnuHelpTopics.Click += new System.EventHandler( this.HelpTopicList );
			// 
			// m_pMnuRegister
			// 
			this.m_pMnuRegister.Index = 1;
			this.m_pMnuRegister.Text = "&Register...";
			this.m_pMnuRegister.Click += new System.EventHandler( this.OpenRegCodeScreen );
			// 
			// m_pMnuAbout
			// 
			// RefreshUI names the branded title in it.
			this.m_pMnuAbout.Index = 2;
			this.m_pMnuAbout.Text = "&About AlbeTec...";
			this.m_pMnuAbout.Click += new System.EventHandler( this.OpenAboutScreen );
			// 
			// m_pMnuSupport
			// 
			this.m_pMnuSupport.Index = 4;
			this.m_pMnuSupport.Text = "&Support";
			this.m_pMnuSupport.Click += new System.EventHandler( this.OpenSupportUrl );
			// 
			// m_pToolBar
			// 
			this.m_pToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.m_pToolBar.Buttons.AddRange( new System.Windows.Forms.ToolBarButton[] {
				this.m_pTBBtnRunBackup,
				this.m_pToolBarBtnStopBackup,
				this.m_pTBBtnEditProfile,
				this.m_pTBBtnRestoreFiles,
				this.m_pTBBtnEditSettings} );
			this.m_pToolBar.ButtonSize = new System.Drawing.Size( 90, 42 );
			this.m_pToolBar.DropDownArrows = true;
			this.m_pToolBar.ImageList = this.m_pImageList;
			this.m_pToolBar.Location = new System.Drawing.Point( 0, 0 );
			this.m_pToolBar.Name = "m_pToolBar";
			this.m_pToolBar.ShowToolTips = true;
			this.m_pToolBar.Size = new System.Drawing.Size( 560, 48 );
			this.m_pToolBar.TabIndex = 0;
			this.m_pToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler( this.OnToolbarClick );
			// 
			// m_pTBBtnRunBackup
			// 
			this.m_pTBBtnRunBackup.ImageIndex = (int) ToolbarImageListCodes.TBI_RunBackup;
			this.m_pTBBtnRunBackup.Text = "Run Backup";
			this.m_pTBBtnRunBackup.ToolTipText = "Run the selected backup profile";
			// 
			// m_pToolBarBtnStopBackup
			// 
			// Not shown: the Run button itself turns into Stop while a backup runs (SetMenuState2).
			// Its tag sends it the same way.
			this.m_pToolBarBtnStopBackup.ImageIndex = (int) ToolbarImageListCodes.TBI_StopBackup;
			this.m_pToolBarBtnStopBackup.Tag = (int) ToolBarButtonId.Run;
			this.m_pToolBarBtnStopBackup.Text = "Stop Backup";
			this.m_pToolBarBtnStopBackup.ToolTipText = "Stop the backup";
			this.m_pToolBarBtnStopBackup.Visible = false;
			// 
			// m_pTBBtnEditProfile
			// 
			this.m_pTBBtnEditProfile.ImageIndex = (int) ToolbarImageListCodes.TBI_EditProfile;
			this.m_pTBBtnEditProfile.Text = "Edit Profile";
			this.m_pTBBtnEditProfile.ToolTipText = "Edit the selected backup profile";
			// 
			// m_pTBBtnRestoreFiles
			// 
			this.m_pTBBtnRestoreFiles.ImageIndex = (int) ToolbarImageListCodes.TBI_RestoreFiles;
			this.m_pTBBtnRestoreFiles.Text = "Restore";
			this.m_pTBBtnRestoreFiles.ToolTipText = "Restore files from the selected profile's archive";
			// 
			// m_pTBBtnEditSettings
			// 
			this.m_pTBBtnEditSettings.ImageIndex = (int) ToolbarImageListCodes.TBI_EditSettings;
			this.m_pTBBtnEditSettings.Text = "Settings";
			this.m_pTBBtnEditSettings.ToolTipText = "Change the program settings";
			// 
			// m_pStatusBar
			// 
			this.m_pStatusBar.Location = new System.Drawing.Point( 0, 378 );
			this.m_pStatusBar.Name = "m_pStatusBar";
			this.m_pStatusBar.Panels.AddRange( new System.Windows.Forms.StatusBarPanel[] {
				this.m_pStatusBarUserStatus,
				this.m_pUserNameStsBarPanel} );
			this.m_pStatusBar.ShowPanels = true;
			this.m_pStatusBar.Size = new System.Drawing.Size( 560, 22 );
			this.m_pStatusBar.TabIndex = 6;
			// 
			// m_pStatusBarUserStatus
			// 
			// Sign-in state and its icon (RefreshStatusBar2).
			this.m_pStatusBarUserStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.m_pStatusBarUserStatus.MinWidth = 120;
			this.m_pStatusBarUserStatus.Text = "Not Signed In";
			this.m_pStatusBarUserStatus.Width = 120;
			// 
			// m_pUserNameStsBarPanel
			// 
			// user:machine (RefreshStatusBar2).
			this.m_pUserNameStsBarPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.m_pUserNameStsBarPanel.Width = 424;
			// 
			// m_pPanelProfiles
			// 
			this.m_pPanelProfiles.Controls.Add( this.label1 );
			this.m_pPanelProfiles.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_pPanelProfiles.Location = new System.Drawing.Point( 0, 48 );
			this.m_pPanelProfiles.Name = "m_pPanelProfiles";
			this.m_pPanelProfiles.Size = new System.Drawing.Size( 560, 30 );
			this.m_pPanelProfiles.TabIndex = 1;
			this.m_pPanelProfiles.Paint += new System.Windows.Forms.PaintEventHandler( this.Header_Paint );
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font( "Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.label1.Location = new System.Drawing.Point( 8, 7 );
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "My Backup Profiles";
			// 
			// m_pPanelProfileList
			// 
			// The profile panels dock to its top (AddProfilePanel2).
			this.m_pPanelProfileList.AutoScroll = true;
			this.m_pPanelProfileList.BackColor = System.Drawing.Color.White;
			this.m_pPanelProfileList.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_pPanelProfileList.Location = new System.Drawing.Point( 0, 78 );
			this.m_pPanelProfileList.Name = "m_pPanelProfileList";
			this.m_pPanelProfileList.Size = new System.Drawing.Size( 560, 211 );
			this.m_pPanelProfileList.TabIndex = 2;
			this.m_pPanelProfileList.Paint += new System.Windows.Forms.PaintEventHandler( this.OnEmptyPaint );
			// 
			// m_pSplitHU
			// 
			this.m_pSplitHU.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_pSplitHU.Location = new System.Drawing.Point( 0, 289 );
			this.m_pSplitHU.Name = "m_pSplitHU";
			this.m_pSplitHU.Size = new System.Drawing.Size( 560, 3 );
			this.m_pSplitHU.TabIndex = 3;
			this.m_pSplitHU.TabStop = false;
			// 
			// m_pPanelHost
			// 
			this.m_pPanelHost.Controls.Add( this.m_pHostModeTitle );
			this.m_pPanelHost.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_pPanelHost.Location = new System.Drawing.Point( 0, 292 );
			this.m_pPanelHost.Name = "m_pPanelHost";
			this.m_pPanelHost.Size = new System.Drawing.Size( 560, 30 );
			this.m_pPanelHost.TabIndex = 4;
			this.m_pPanelHost.Paint += new System.Windows.Forms.PaintEventHandler( this.Panel_Paint );
			// 
			// m_pHostModeTitle
			// 
			// RefreshHostedUsers sets the title.
			this.m_pHostModeTitle.AutoSize = true;
			this.m_pHostModeTitle.BackColor = System.Drawing.Color.Transparent;
			this.m_pHostModeTitle.Font = new System.Drawing.Font( "Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte) ( 0 ) ) );
			this.m_pHostModeTitle.Location = new System.Drawing.Point( 8, 7 );
			this.m_pHostModeTitle.Name = "m_pHostModeTitle";
			this.m_pHostModeTitle.TabIndex = 0;
			// 
			// m_pPanelHUList
			// 
			// The hosted-user rows dock to its top (AddHostedUser).
			this.m_pPanelHUList.AutoScroll = true;
			this.m_pPanelHUList.BackColor = System.Drawing.Color.White;
			this.m_pPanelHUList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_pPanelHUList.Location = new System.Drawing.Point( 0, 322 );
			this.m_pPanelHUList.Name = "m_pPanelHUList";
			this.m_pPanelHUList.Size = new System.Drawing.Size( 560, 56 );
			this.m_pPanelHUList.TabIndex = 5;
			this.m_pPanelHUList.Paint += new System.Windows.Forms.PaintEventHandler( this.OnEmptyPaint );
			// 
			// m_pProfileMenu
			// 
			// The profile gear menu: Initialize fills it with clones of Run Backup, Edit and Resume.
			// 
			// m_pTrayIconMenu
			// 
			// TrayIcon.ShowMenu copies items 0, 1 (the profiles submenu), 2 and, after a separator of
			// its own, 4 into the native popup; item 3 is not shown there.
			this.m_pTrayIconMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
				this.supportMenuItem,
				this.profilesMenu,
				this.m_pMnuDisable,
				this.trialMenu,
				this.aboutMenuItem} );
			// 
			// supportMenuItem
			// 
			this.supportMenuItem.Index = 0;
			this.supportMenuItem.Text = "Support";
			this.supportMenuItem.Click += new System.EventHandler( this.OpenSupportUrl );
			// 
			// profilesMenu
			// 
			// RebuildProfilesMenu lists the profiles in it.
			this.profilesMenu.Index = 1;
			this.profilesMenu.Text = "Run Backup";
			// 
			// m_pMnuDisable
			// 
			// ToggleBackups switches the text between Disable and Enable.
			this.m_pMnuDisable.Index = 2;
			this.m_pMnuDisable.Text = "Disable";
			this.m_pMnuDisable.Click += new System.EventHandler( this.DisableBackup );
			// 
			// trialMenu
			// 
			this.trialMenu.Index = 3;
			this.trialMenu.Text = "Pro Trial";
			this.trialMenu.Click += new System.EventHandler( this.EvalStart );
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 4;
			this.aboutMenuItem.Text = "About...";
			this.aboutMenuItem.Click += new System.EventHandler( this.OpenAboutScreen );
			// 
			// MainWdw
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.ClientSize = new System.Drawing.Size( 560, 400 );
			this.Controls.Add( this.m_pPanelHUList );
			this.Controls.Add( this.m_pPanelHost );
			this.Controls.Add( this.m_pSplitHU );
			this.Controls.Add( this.m_pPanelProfileList );
			this.Controls.Add( this.m_pPanelProfiles );
			this.Controls.Add( this.m_pStatusBar );
			this.Controls.Add( this.m_pToolBar );
			this.Menu = this.m_pMenu;
			this.MinimumSize = new System.Drawing.Size( 480, 300 );
			this.Name = "MainWdw";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "AlbeTec";
			this.Closing += new System.ComponentModel.CancelEventHandler( this.OnClosing );
			this.Resize += new System.EventHandler( this.OnResize );
			this.HandleCreated += new System.EventHandler( this.UpdateWindowHandle );
			( (System.ComponentModel.ISupportInitialize) ( this.m_pStatusBarUserStatus ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.m_pUserNameStsBarPanel ) ).EndInit();
			this.m_pPanelProfiles.ResumeLayout( false );
			this.m_pPanelProfiles.PerformLayout();
			this.m_pPanelHost.ResumeLayout( false );
			this.m_pPanelHost.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion
	}
}
