/*
 * Runs the main window of a backup application. It builds one docked panel per backup profile,
 * keeps the menus and toolbar in step with the selected profile's run state, lists hosted users in
 * host mode, and drives the tray icon and status bar. Initialize loads settings, logging and the
 * license, then creates the shared BackupManager, the profile panels and a TaskThread. That
 * thread's BackgroundRefresh pass checks manager and host status off the UI thread, then marshals
 * RefreshUI and RefreshHostedUsers onto it with BeginInvoke and waits for them. Panels keep their
 * state in child controls found by name and in Tag values: the profile GUID on each outer panel, a
 * ToolTip on each header, the last health state on the health icon and an open flag on the fold
 * icon. TerminateApp2 stops the thread and the manager and saves the window bounds that
 * ApplyWindowPlacement reads back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Messaging;


namespace AlbeTec
{
	//--------------------------------------------------------------------
	// MainWdw
	//
	// Application main window: backup profile console, menus, tray icon
	// and status bar.
	//--------------------------------------------------------------------
	public partial class MainWdw : System.Windows.Forms.Form
	{
		#region UI Controls

		private System.Windows.Forms.ImageList m_pImageList;
		private System.Windows.Forms.StatusBar m_pStatusBar;
		/// <summary>
		/// Status bar panel that shows the directory connection state; RefreshStatusBar2 sets its
		/// text, tooltip and icon, writing each only when it differs.
		/// </summary>
		private System.Windows.Forms.StatusBarPanel m_pStatusBarUserStatus;
		private System.Windows.Forms.ToolBar m_pToolBar;
		/// <summary>
		/// Doubles as the stop button: SetMenuState2 swaps its text, tooltip and image index
		/// between the run and stop forms while a backup is running.
		/// </summary>
		private System.Windows.Forms.ToolBarButton m_pTBBtnRunBackup;
		private System.Windows.Forms.ToolBarButton m_pTBBtnEditProfile;
		private System.Windows.Forms.ToolBarButton m_pTBBtnRestoreFiles;
		private System.Windows.Forms.ToolBarButton m_pTBBtnEditSettings;
		/// <summary>
		/// Header strip above the profile list; its height is part of the client height that
		/// ResizeLayout and ApplyWindowPlacement add up.
		/// </summary>
		private System.Windows.Forms.Panel m_pPanelProfiles;
		/// <summary>
		/// Container for the profile panels, one child per profile, each docked to the top; the
		/// ProfilePanel indexer and RefreshUI walk its Controls by index.
		/// </summary>
		private System.Windows.Forms.Panel m_pPanelProfileList;
		/// <summary>
		/// Host mode header; SetHostModeVisible gives it a height of 30 when shown and 0 when
		/// hidden.
		/// </summary>
		private System.Windows.Forms.Panel m_pPanelHost;
		/// <summary>
		/// Container for hosted user panels built by AddHostedUser, each 39 pixels high.
		/// </summary>
		private System.Windows.Forms.Panel m_pPanelHUList;
		/// <summary>
		/// Splitter between the profile and hosted user areas, shown only in host mode; its height
		/// is always counted by ApplyWindowPlacement.
		/// </summary>
		private System.Windows.Forms.Splitter m_pSplitHU;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Title above the hosted user list, set by RefreshHostedUsers.
		/// </summary>
		private System.Windows.Forms.Label m_pHostModeTitle;
		/// <summary>
		/// Top level menu; SetMainMenu2 adds or removes a sixth item depending on whether it
		/// already holds five or six.
		/// </summary>
		private System.Windows.Forms.MainMenu m_pMenu;
		/// <summary>
		/// Console icons, indexed by ConsoleIconsImageListCodes for drive type, status and health
		/// pictures.
		/// </summary>
		private System.Windows.Forms.ImageList m_pConsoleImageList;
		/// <summary>
		/// Actions menu; SetMainMenu2 adds or removes a "Seeding" submenu here by edition.
		/// </summary>
		private System.Windows.Forms.MenuItem m_pMnuActions;
		private System.Windows.Forms.MenuItem m_pMnuNew;
		private System.Windows.Forms.MenuItem m_pMnuRunBackup;
		private System.Windows.Forms.MenuItem m_pMnuResume;
		private System.Windows.Forms.MenuItem m_pMnuSuspend;
		private System.Windows.Forms.MenuItem m_pMnuViewProfile;
		private System.Windows.Forms.MenuItem m_pMnuHelp;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem m_pMnuEdit;
		private System.Windows.Forms.MenuItem m_pMnuRestoreFiles;
		private System.Windows.Forms.MenuItem m_pMnuViewLog;
		private System.Windows.Forms.MenuItem m_pMnuHelpTopics;
		private System.Windows.Forms.MenuItem m_pMnuRegister;
		private System.Windows.Forms.MenuItem m_pMnuRemove;
		private System.Windows.Forms.MenuItem m_pMnuExit;
		private System.Windows.Forms.MenuItem m_pMnuFile;
		private System.Windows.Forms.MenuItem m_pMnuAbout;
		private System.Windows.Forms.MenuItem m_pMnuStopRun;
		private System.Windows.Forms.MenuItem menuItem10;
		/// <summary>
		/// Gear menu shown on right click of a profile; Initialize refills it with clones of Run
		/// Backup, Edit (renamed to view) and Resume, in that order, and SetMenuState2 relies on
		/// positions 0 and 2.
		/// </summary>
		private System.Windows.Forms.ContextMenu m_pProfileMenu;
		private System.Windows.Forms.ContextMenu m_pTrayIconMenu;
		/// <summary>
		/// Filled by RebuildProfilesMenu with one item per profile in manager order, so an item's
		/// Index is the profile index used by OnProfileMenuClick.
		/// </summary>
		protected System.Windows.Forms.MenuItem profilesMenu;
		/// <summary>
		/// Its text names the action available next and is flipped by ToggleBackups.
		/// </summary>
		protected System.Windows.Forms.MenuItem m_pMnuDisable;
		protected System.Windows.Forms.MenuItem trialMenu;
		protected System.Windows.Forms.MenuItem supportMenuItem;
		protected System.Windows.Forms.MenuItem aboutMenuItem;
		/// <summary>
		/// Shows UserManager.UserMachineName once a user name is known.
		/// </summary>
		private System.Windows.Forms.StatusBarPanel m_pUserNameStsBarPanel;
		private System.Windows.Forms.ToolBarButton m_pToolBarBtnStopBackup;
		private System.Windows.Forms.MenuItem m_pMnuSupport;
		/// <summary>
		/// Tools menu; SetMainMenu2 inserts "Purge..." at position 2 when the edition allows
		/// purging.
		/// </summary>
		private System.Windows.Forms.MenuItem m_pMnuTools;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion UI Controls

		#region Fields

		/// <summary>
		/// Passed to the tray icon and status icon constructors and to ReloadIcon.
		/// </summary>
		public static long m_hInst;
		/// <summary>
		/// Set from the form's Handle by UpdateWindowHandle so other code can reach the window
		/// statically.
		/// </summary>
		public static IntPtr WindowHandle;

		private const int QM_TOAST_WIDTH = 800;
		private const int QM_TOAST_OFFSET = 10;

		/// <summary>
		/// Applied to every profile name label on each paint, whether or not the profile is
		/// selected.
		/// </summary>
		private static Font s_pProfileFont;
		/// <summary>
		/// Font for the name and disk space labels of each hosted user panel.
		/// </summary>
		private static Font s_pHostedUserFont;

		/// <summary>
		/// Runs BackgroundRefresh; TerminateApp2 stops it, and BackgroundRefresh reads its
		/// HaltRequest to skip the UI refresh.
		/// </summary>
		private TaskThread m_pThread;
		/// <summary>
		/// Five minute countdown; when it expires BackgroundRefresh restarts it and forces a
		/// garbage collection.
		/// </summary>
		private CountdownTimer m_pRefreshHaltr;
		/// <summary>
		/// Gates hosted user refreshes, at first every 15000 ms and every 300000 ms once
		/// HostManager reports its initial calculation done.
		/// </summary>
		private CountdownTimer m_pRefreshHUHaltr;
		/// <summary>
		/// Delegate to RefreshHostedUsers, created once in Initialize and passed to BeginInvoke
		/// from the refresh thread.
		/// </summary>
		private RefreshHostedUsersHandler2 m_pRefreshHUDelgt;
		/// <summary>
		/// Delegate to RefreshUI, created once in Initialize and passed to BeginInvoke from the
		/// refresh thread.
		/// </summary>
		private RefreshUIHandler2 m_pRefreshUIDelgt;
		/// <summary>
		/// The last hosted user list rendered; RefreshHostedUsers compares the incoming list by
		/// reference and rebuilds the panels only when it is a different object.
		/// </summary>
		private ArrayList m_pHostedArchives;
		/// <summary>
		/// Account and branding data: created empty in Initialize, replaced by RefreshUI when the
		/// branding changes, and read by ShowAbout and OpenSupport.
		/// </summary>
		private Msg_AccountInfo m_pAccountInfo;

		// refresh UI triggered by request/notification
		private delegate void RefreshUIHandler2();

		// refresh visible HUs when internal timer expires
		private delegate void RefreshHostedUsersHandler2( ArrayList list );

		/// <summary>
		/// Indexes into m_pConsoleImageList, so the values must match the image order in that list;
		/// nItems is a count, not an image.
		/// </summary>
		public enum ConsoleIconsImageListCodes : int
		{
			Folder = 0,
			Drive = 1,
			NetworkDrive = 2,
			RemoveableDrive = 3,
			RemoteComputer = 4,
			Computer_Online = 5,
			Computer_Offline = 6,
			Computer_Connected = 7,
			Computer_NotAuthorized = 8,
			Console_OpenClose = 9,
			Clock = 10,
			Zip = 11,
			Encrypted = 12,
			EmailNotification = 13,
			Health_Ok = 14,
			Health_Warning = 15,
			Health_Error = 16,
			nItems = 17,
		};

		/// <summary>
		/// Image indexes for the toolbar; the run button switches between TBI_RunBackup and
		/// TBI_StopBackup as a backup starts and stops.
		/// </summary>
		public enum ToolbarImageListCodes : int
		{
			TBI_RunBackup = 0,
			TBI_StopBackup = 1,
			TBI_EditProfile = 2,
			TBI_RestoreFiles = 3,
			TBI_EditSettings = 4,
			TBI_nItems = 5
		} ;

		/// <summary>
		/// Stored as int in each toolbar button's Tag by Initialize; values start at 1, and
		/// OnToolbarClick subtracts 1 from both the tag and the case labels.
		/// </summary>
		public enum ToolBarButtonId : int
		{
			Run = 1,
			EditProfile = 2,
			Restore = 3,
			EditSettings = 4,
			nToolBarButtonIds = 5
		} ;

		/// <summary>
		/// Passed to SetMenuState2, whose switch handles only Initial, Idle and Running; the other
		/// states leave menus and toolbar unchanged.
		/// </summary>
		public enum MenuStates : int
		{
			Initial = 0,
			Idle = 1,
			EditProfile = 2,
			Running = 3,
			ViewArchive = 4,
			Restore = 5,
			MST_Purge = 6
		} ;

		/// <summary>
		/// Passed to SetLicense; Initialize picks SLM_Startup_FirstTime or SLM_Startup, user entry
		/// and trial activation use SLM_UserEntry, and ResetLicense uses SLM_Reset.
		/// </summary>
		public enum SetLicMode : int
		{
			SLM_Startup_FirstTime = 0,
			SLM_Startup = 1,
			SLM_UserEntry = 2,
			SLM_Reset = 3
		} ;

		/// <summary>
		/// Identifies the file statistic labels passed to UpdateFileStatsUI; ControlId_Last is the
		/// exclusive bound of the loop in RefreshProfilePanel, which covers ids 0 to 5.
		/// </summary>
		public enum PanelControlId : int
		{
			ControlId_ArchiveSize = 0,
			ControlId_FileCount = 1,
			ControlId_StaleFileCount = 2,
			ControlId_LastBackupTime = 3,
			ControlId_NextBackupTime = 4,
			ControlId_ProgressSts = 5,
			ControlId_Last = 6,
		} ;

		#endregion Fields

		//-----------------------------------------------------------
		//
		//-----------------------------------------------------------
		public MainWdw()
		{
			// Must run first: Initialize reads and changes the designer-created menus, toolbar
			// buttons and panels.
			InitializeComponent();
			Initialize();
		} //-- MainWdw()

		#region Windows Designer Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool bDisposing )
		{
			// Disposes the designer's component container only on an explicit dispose, not from a
			// finalizer.
			if ( bDisposing && this.components != null )
				this.components.Dispose();
			base.Dispose( bDisposing );
		}
		#endregion

		/// <summary>
		/// Hides the window to the tray when Hide is true, or restores and raises it. Hiding always
		/// minimizes first, so a hidden window is found minimized by the show branch, which acts
		/// only when the state is not Normal.
		/// </summary>
		public void ShowWindow( bool Hide )
		{
			if ( Hide )
			{
				// Minimizing before Hide keeps the state the show branch tests for consistent with
				// the window being in the tray.
				if ( this.WindowState != FormWindowState.Minimized )
					this.WindowState = FormWindowState.Minimized;

				this.Hide();
			}
			else
			{
				if ( this.WindowState != FormWindowState.Normal )
				{
					// Restored before it is shown. Mono still reports it minimized while it is shown,
					// so its Resize (OnResize), which would hide it to the tray again, is off meanwhile.
					this.WindowState = FormWindowState.Normal;

					this.Resize -= new System.EventHandler( this.OnResize );
					this.Show();
					this.Resize += new System.EventHandler( this.OnResize );
					this.BringToFront();
				}
			}
		}

		#region Initialization
		//--------------------------------------------------------------------
		// Initialize
		//
		// Load settings, license, menus, profiles, tray icon and refresh thread.
		//--------------------------------------------------------------------
		protected void Initialize()
		{
			// Incremented before each startup step; on failure the count appears in the "Unable to
			// start application" message, so a value of 5, for example, means the failure came
			// after the license step began.
			int nStage = 0;
			MyAppException pAppEx = null;
			try
			{
				// Created empty so that ShowAbout and OpenSupport have an object before RefreshUI
				// fills it.
				m_pAccountInfo = new Msg_AccountInfo();
				nStage++;

				// Load settings.
				if ( !RegistryHelper.TestHklmAccess() )
					AppEnvironment.RegMode = RegistryStore.RegistryMode2.RM_User;

				nStage++;

				// Settings must be loaded before the registry mode check and the trace settings
				// below read Settings.CurrentSettings.
				Settings.Load( string.Empty );

				// get the registry mode and validate against reg keys
				nStage++;

				// Only modes 1 and 2 pass the range test; 0, 3 or any other stored value leaves
				// the mode chosen by the HKLM access test.
				RegistryStore.RegistryMode2 eRegMode = (RegistryStore.RegistryMode2) Settings.CurrentSettings.RegistryMode;
				if ( 0 < (int) eRegMode && 3 > (int) eRegMode )
					AppEnvironment.RegMode = eRegMode;

				// Initialize trace.
				nStage++;

				// Logging is configured here, before the first trace write, so the launch line
				// lands in the configured file with the configured level.
				ApplyTraceSettings2();

				nStage++;

				if ( AppEnvironment.RegMode == RegistryStore.RegistryMode2.RM_User )
					RegistryHelper.TestHklmAccess();

				// The "_fr" value holds the first use date written further down; an empty value
				// means this is the first run on this machine.
				string sFirstUseDate = RegistryHelper.GetValue( "_fr" );

				// set mode based on existence of saved license
				nStage++;
				// The stored "_syslk" value goes to SetLicense, with SLM_Startup when a first use
				// date exists and SLM_Startup_FirstTime otherwise.
				string sVal = RegistryHelper.GetValue( "_syslk" );
				SetLicense( sVal, ( ( sFirstUseDate.Length > 0 ) ? SetLicMode.SLM_Startup : SetLicMode.SLM_Startup_FirstTime ) );

				// Show program/version info in log.
				nStage++;

				StringBuilder pSB = new StringBuilder();
				// Only the server or workstation label is derived here; the version string comes
				// from Win32Call.
				string sOSType = Win32Call.COSVersion.IsServer() ? "Server" : "Workstation";

				pSB.AppendFormat( "App Launch. Version:{0}, Windows Version:{1} {2}.",
					License.BuildStr, Win32Call.COSVersion.GetOSVerStr(), sOSType );
				pSB.AppendFormat( " {0}", AppEnvironment.DescribeState() );
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info, "{0}", pSB.ToString() );

				nStage++;

				// false because settings were just loaded; reloading is needed only after the
				// settings dialog saved a new file.
				ApplySettings2( false );

				// Store launch time and date in registry.
				nStage++;

				// The launch time is stored with the invariant culture so the saved string does
				// not depend on the user's regional settings.
				DateTime pNow = DateTime.Now;
				string sLastRunDate = pNow.ToString( QDateTime.DfltDateFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo );
				RegistryHelper.SetValue( new QProperty( "_lr", sLastRunDate ) );
				string sProgramFolder = Application.StartupPath;
				RegistryHelper.SetValue( new QProperty( "ProgramFolder", sProgramFolder ) );

				// Store first time use date.
				nStage++;

				// Written only when absent, so "_fr" keeps the date of the very first launch.
				if ( !SizeFormatter.HasText( sFirstUseDate ) )
				{
					DateTime pFirstUseDate = DateTime.Now;
					string sFirstUseDateStr = pFirstUseDate.ToString( QDateTime.DateOnlyFormatStr, System.Globalization.DateTimeFormatInfo.InvariantInfo );
					RegistryHelper.SetValue( new QProperty( "_fr", sFirstUseDateStr ) );
				}

				// Set up menus.
				nStage++;

				string sMenuTxt;

				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::Init(): Setting up menus." );

				sMenuTxt = "Run Backup";

				// The menu item and the toolbar button share the text; SetMenuState2 later
				// switches both between "Run Backup" and "Stop Backup".
				this.m_pMnuRunBackup.Text = sMenuTxt;
				this.m_pTBBtnRunBackup.Text = sMenuTxt;

				nStage++;

				const ToolBarButtonId eToolBarBtnRun = ToolBarButtonId.Run;
				// Each tag is the int value of a ToolBarButtonId; OnToolbarClick parses it back to
				// pick the command.
				this.m_pTBBtnRunBackup.Tag = (int) eToolBarBtnRun;
				const ToolBarButtonId eToolBarBtnEdit = ToolBarButtonId.EditProfile;
				this.m_pTBBtnEditProfile.Tag = (int) eToolBarBtnEdit;
				const ToolBarButtonId eToolBarBtnRestore = ToolBarButtonId.Restore;
				this.m_pTBBtnRestoreFiles.Tag = (int) eToolBarBtnRestore;
				const ToolBarButtonId eToolBarBtnSettings = ToolBarButtonId.EditSettings;
				this.m_pTBBtnEditSettings.Tag = (int) eToolBarBtnSettings;

				nStage++;

				// Add gear menu items.
				this.m_pProfileMenu.MenuItems.Clear();

				// Run backup clone.
				this.m_pProfileMenu.MenuItems.Add( m_pMnuRunBackup.CloneMenu() );

				// View profile clone.
				MenuItem pViewMenu = m_pMnuEdit.CloneMenu();
				// The clone keeps the edit item's click handler but is labelled as a view; its
				// position 1 sits between the run clone at 0 and the Resume clone at 2.
				pViewMenu.Text = "View Backup Profile...";
				this.m_pProfileMenu.MenuItems.Add( pViewMenu );

				this.m_pProfileMenu.MenuItems.Add( m_pMnuResume.CloneMenu() );
				nStage++;

				// Init status bar icon.
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::Init(): Prep status bar." );

				// The status icon must exist before RefreshStatusBar2 calls
				// Win32Call.DSStsIcon.Main.GetIcon.
				Win32Call.DSStsIcon.Main = new Win32Call.DSStsIcon( m_hInst );

				// Play app launch sound.
				if ( Settings.CurrentSettings.SoundsOn )
					Win32Call.QSound.PlayAppEventSound( "AppLaunch" );

				nStage++;

				// Adds the trial item and the seeding and purge items that the edition allows.
				SetMainMenu2();

				// Create main Backup Manager.
				nStage++;

				// The shared manager that the rest of the class reaches through
				// BackupManager.Manager2; profiles, panels and menus below depend on it.
				BackupManager.Manager2 = new BackupManager( 800 );

				// Get account info.
				nStage++;

				Msg_AccountInfo pAccountInfo = BackupManager.Manager2.GetAccountInfo2();

				// Load profiles.
				nStage++;

				// Needs the manager's profile list, so it comes after the manager is created; it
				// also selects the first profile.
				LoadProfilePanels2();

				nStage++;

				// Placed on Load, after the form's auto-scaling, which would scale the saved size.
				this.Load += delegate { ApplyWindowPlacement(); };

				// Set up delegates for UI refresh.
				nStage++;

				// Both delegates must exist before the refresh thread is created further down,
				// since BackgroundRefresh invokes them.
				m_pRefreshUIDelgt = new RefreshUIHandler2( RefreshUI );
				m_pRefreshHUDelgt = new RefreshHostedUsersHandler2( RefreshHostedUsers );

				// Show/create tray icon.
				nStage++;

				if ( !Settings.CurrentSettings.InternalSettings.Mode_TrayIconDisplayOff )
				{
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::Init(): creating tray icon." );

					try
					{
						// Reading Handle forces creation of the window handle, which the tray icon
						// constructor receives.
						IntPtr hWnd = this.Handle;

						// Any failure creating the tray icon is swallowed, so startup continues
						// without it; later code checks TrayIcon.Active or Ready before using it.
						Win32Call.TrayIcon.Tray = new Win32Call.TrayIcon( m_hInst, (long) hWnd, !Settings.CurrentSettings.InternalSettings.Mode_TrayIconAnimateOff );
					}
					catch ( System.Exception )
					{
					}
				}
				else // disable minimize to tray
					Settings.CurrentSettings.HideWhenMinimized = false;

				// Create event timers and refresh thread.
				nStage++;

				// Five minutes for the garbage collection cycle and 15000 ms for the first hosted
				// user refresh period.
				m_pRefreshHaltr = new CountdownTimer( (double) CountdownTimer.MinutesToMsec( 5 ) );
				m_pRefreshHUHaltr = new CountdownTimer( 15000u, false );

				TaskThread.TaskMethod pThreadStart = new TaskThread.TaskMethod( this.BackgroundRefresh );
				m_pThread = new TaskThread( "Refresh", pThreadStart );
				// Gives each refresh job 60000 ms before the TaskThread treats it as timed out.
				m_pThread.JobTimeoutMsec = 60000;

				// Show license key and edition.
				string sLicenseKey = License.CurLicense.LicenseKeyStr;
				// Only the last four characters are logged: a 10 character key becomes six
				// asterisks followed by its last four, and a key of four characters or fewer is
				// all asterisks.
				if ( sLicenseKey.Length > 0 )
				{
					string sMaskedKey = ( sLicenseKey.Length > 4 )
						? new string( '*', sLicenseKey.Length - 4 ) + sLicenseKey.Substring( sLicenseKey.Length - 4 )
						: new string( '*', sLicenseKey.Length );
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info, "License: {0}", sMaskedKey );
				}

				int iUsEdition = (int) License.CurLicense.EditionCode;
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info, "Edition: {0}", iUsEdition.ToString() );

				// Check for no profiles and prompt to add if so.
				nStage++;

				if ( BackupManager.Manager2.BackupProfiles.Count == 0 )
				{
					CountdownTimer pHltr = new CountdownTimer( 30000d );
					// With no profiles, waits up to 30 seconds, polling every 100 ms, until
					// sign-in succeeds or fails, so the wizard opens with the sign-in result
					// known. This blocks the UI thread during construction.
					while ( !pHltr.Done && !DirectoryServices.DSManager.IsSignedIn && !DirectoryServices.DSManager.SignInFailed )
						Thread.Sleep( 100 );

					// Opens the profile wizard at once so a first run does not start with an empty
					// console.
					CreateNewProfile();
				}

				nStage++;
			}
			catch ( MyAppException pEx )
			{
				// Recorded so the finally block reports it, then rethrown unchanged; the error
				// escapes the constructor.
				pAppEx = pEx;
				throw;
			}
			catch ( System.Exception pEx )
			{
				// Any other exception is wrapped with code 3020 and thrown in its place.
				pAppEx = new MyAppException( 3020, string.Empty, pEx );
				throw pAppEx;
			}
			finally
			{
				// pAppEx is set only on failure, so a successful start shows no dialog; the
				// message box appears before the exception leaves the constructor.
				if ( pAppEx != null )
				{
					string sMsg = string.Format(
						"Unable to start application ({0}). {1}",
						nStage.ToString(), pAppEx.ToString() );
					MessageBox.Show( sMsg, "Startup Error",
							 MessageBoxButtons.OK, MessageBoxIcon.Error );
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Error, sMsg );
				}
			}

			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::Init(): Exit." );

		} //--- Initialize()
		#endregion Initialization

		#region Settings

		//--------------------------------------------------------------------
		// ApplyTraceSettings2
		//
		// Set or reset trace object based on current settings.
		//
		// exceptions: MyAppException
		//------------------------------------------------------------------
		protected void ApplyTraceSettings2()
		{
			// Applies logging settings to the static TraceLog; called at startup and by
			// ApplySettings2 after each settings change.
			try
			{
				// The log file is initialized only once, when no file name is set yet, at the app
				// data folder plus the application name and log extension; later calls change only
				// the limits and levels.
				if ( !SizeFormatter.HasText( TraceLog.LogFileName ) )
					TraceLog.Initialize( CPath.MakeFullPath( AppEnvironment.AppDataFolder, AppEnvironment.AppName, TraceLog.LogFileExtension ) );

				TraceLog.MaxLogFileSize = (long) Settings.CurrentSettings.LogSettings.MaxLogFileSize;
				TraceLog.MaxLogArchiveSize = (long) Settings.CurrentSettings.LogSettings.MaxLogArchiveSize;
				TraceLog.LogFormat = Settings.CurrentSettings.LogSettings.LogFormat;
				TraceLog.LogMode = Settings.CurrentSettings.LogSettings.LogMode;
				// Pulse mode is on for any nonzero code.
				TraceLog.PulseMode = ( ( Settings.CurrentSettings.LogSettings.TracePulseModeCode != 0 ) ? true : false );
				TraceLog.TraceLevel = Settings.CurrentSettings.LogSettings.TraceLevelCode;
			}
			catch ( MyAppException )
			{
				throw;
			}
			catch ( System.Exception pEx )
			{
				// Errors other than MyAppException are wrapped with code 3068 so callers only see
				// MyAppException.
				throw new MyAppException( 3068, "MainWdw::ApplyTraceSettings()", pEx );
			}
		} //--- ApplyTraceSettings2()

		//--------------------------------------------------------------------
		// ApplySettings2
		//
		// Load settings from file and apply settings to running objects.
		// Should be called on app start and on settings change.
		//
		// exceptions: MyAppException
		//------------------------------------------------------------------
		protected void ApplySettings2( bool bForceReload )
		{
			try
			{
				// With bForceReload the settings file is read again first, as EditSettings2 needs
				// after saving the edited copy.
				if ( bForceReload )
				{
					Settings.Load( string.Empty );
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::ApplySettings(): loading {0}", Settings.CurrentSettings.FileName );
				}

				// enforce limited edition for zip and encrypted backup
				Settings.CurrentSettings.EnforceEditionLimits();

				// log settings
				ApplyTraceSettings2();

				// Auto launch.
				if ( Settings.AutoLaunch )
				{
					// The auto-run entry is written only when none exists, as the quoted
					// executable path followed by -h; turning auto launch off clears it.
					if ( !SizeFormatter.HasText( RegistryHelper.GetAutoRunKeyValue2() ) )
						RegistryHelper.SetAutoRunKeyValue2( string.Format( "\"{0}\" -h", Application.ExecutablePath ) );
				}
				else
					RegistryHelper.SetAutoRunKeyValue2( string.Empty );

				// Toggle host mode.
				SetHostModeVisible( Settings.HostMode );

				// Reset cached machine info.
				HostManager.ResetMachineInfoTimer();
			}
			catch ( MyAppException )
			{
				throw;
			}
			catch ( System.Exception pEx )
			{
				// Other exceptions are wrapped with code 3069; callers such as Initialize let them
				// propagate.
				throw new MyAppException( 3069, "MainWdw::ApplySettings()", pEx );
			}

			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::ApplySettings(): Exit." );
		} //--- ApplySettings2()

		//--------------------------------------------------------------------
		// SetMainMenu2
		//
		// Add or remove edition dependent menu items.
		//------------------------------------------------------------------
		protected void SetMainMenu2()
		{
			try
			{
				MenuItem pMnuSeeding, pMnuSeedMenu, pMnuTrial;

				// Show trial indicator
				if ( Edition2.EditionCode == Edition.EC_Base && m_pMenu.MenuItems.Count == 5 )
				{
					// add evaluation start item
					pMnuTrial = new MenuItem();
					// Shown only for the base edition; the item count test keeps repeated calls
					// from adding it twice.
					pMnuTrial.Text = "Pro Trial";
					pMnuTrial.Index = 5;
					pMnuTrial.Click += new System.EventHandler( this.EvalStart );

					m_pMenu.MenuItems.Add( pMnuTrial );
				}
				else if ( Edition2.EditionCode != Edition.EC_Base && m_pMenu.MenuItems.Count == 6 )
					m_pMenu.MenuItems.RemoveAt( 5 );

				// Show/hide seeding menu items based on edition.
				if ( Edition2.EnbSeeding )
				{
					// Lookup by text makes this idempotent: the submenu is created only if no
					// "Seeding" item exists.
					if ( FindMenuItemIndex( "Seeding", m_pMnuActions ) < 0 )
					{
						// add Seeding menu parent
						pMnuSeedMenu = new MenuItem( "Seeding" );
						m_pMnuActions.MenuItems.Add( pMnuSeedMenu );
						// Moved to position 1 of the Actions menu after being added.
						pMnuSeedMenu.Index = 1;

						// Copy to host menu item.
						pMnuSeeding = new MenuItem( "Copy to Host..." );
						pMnuSeeding.Click += new System.EventHandler( this.SeedHost );
						pMnuSeedMenu.MenuItems.Add( pMnuSeeding );

						// Copy from host menu item.
						pMnuSeeding = new MenuItem( "Copy from Host..." );
						pMnuSeeding.Click += new System.EventHandler( this.NewSeed );
						pMnuSeedMenu.MenuItems.Add( pMnuSeeding );
					}
				}
				else
				{
					// always remove here.
					int nMenuIdx = FindMenuItemIndex( "Seeding", m_pMnuActions );
					// FindMenuItemIndex returns -1 when absent, so removal happens only if the
					// submenu exists.
					if ( nMenuIdx >= 0 )
						m_pMnuActions.MenuItems.RemoveAt( nMenuIdx );
				}

				// Purge is added once per session; a later edition without purge does not remove
				// an existing item here.
				if ( Edition2.EnbPurge && FindMenuItemIndex( "Purge...", m_pMnuTools ) < 0 )
				{
					pMnuSeeding = new MenuItem( "Purge..." );
					m_pMnuTools.MenuItems.Add( pMnuSeeding );
					pMnuSeeding.Index = 2;
					pMnuSeeding.Click += new System.EventHandler( this.OpenPurgeDlg );
				}
			}
			catch ( MyAppException )
			{
				throw;
			}
			catch ( System.Exception pEx )
			{
				throw new MyAppException( 6001, "MainWdw::SetMainMenu()", pEx );
			}

		} //-- SetMainMenu2()

		#endregion Settings

		#region Profile Panels

		//-------------------------------------------------------------------------------------
		// LoadProfilePanels2
		//
		// Called on app start to create the backup profile display panels.
		//-------------------------------------------------------------------------------------
		protected void LoadProfilePanels2()
		{
			// Builds one panel per profile in manager order and selects the first;
			// ReloadEditionSettings2 empties the list before calling it again, which the assert
			// below requires.
			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose,
				"MainWdw::LoadProfilePanels(): Entry." );

			Debug.Assert( m_pPanelProfileList.Controls.Count == 0, "MainWdw::LoadProfiles(): Existing panels found." );

			int nCount = BackupManager.Manager2.BackupProfiles.Count;

			string sFirstGuid = string.Empty;
			// Each call to AddProfilePanel2 moves the newest panel to child index 0, so profile 0
			// stays at the highest index and is docked at the top.
			for ( int i = 0 ; i < nCount ; i++ )
			{
				// Create panel for profile and add to view.
				BackupProfile pProfile = BackupManager.Manager2.ProfileByIndex( i );
				AddProfilePanel2( pProfile );

				// On startup save the first one.
				if ( i == 0 )
					sFirstGuid = pProfile.ProfileGuid;

			} //-- for()

			// With no profiles nothing is selected; UpdateMenuState then chooses the Initial menu
			// state.
			if ( nCount > 0 )
				BackupManager.Manager2.SelectedProfileGuid = sFirstGuid;

		} //-- LoadProfilePanels2()

		//-------------------------------------------------------------------------------------
		// DrawProfileFrame
		//
		// Render background rect with round corners and gradient.
		//-------------------------------------------------------------------------------------
		protected void DrawProfileFrame( Panel pPanel, Graphics pGraphics )
		{
			// Skips zero sized panels, which a LinearGradientBrush cannot be built from.
			if ( pPanel.Width > 0 && pPanel.Height > 0 )
			{
				// A 2 pixel margin on each side: a 300 by 141 panel gets a frame at 2,2 that is
				// 296 by 137.
				int iW = pPanel.Width - 4;
				int iH = pPanel.Height - 4;

				Rectangle pRect = new Rectangle( 2, 2, iW, iH );

				GraphicsPath pPath = QGraphics.GetRoundedRectPath( pRect, 4 );

				Color hBackGradientDk = System.Drawing.Color.FromArgb( 227, 227, 227 );
				Color hBackGradientLt = System.Drawing.Color.FromArgb( 254, 254, 254 );

				// Light at the top, darker at the bottom; the brush, pen and path are disposed
				// right after drawing.
				LinearGradientBrush pBrush = new LinearGradientBrush( pRect, hBackGradientLt, hBackGradientDk, LinearGradientMode.Vertical );

				// Fill area.
				pGraphics.FillPath( pBrush, pPath );
				pBrush.Dispose();

				// Draw border.
				Color hBorder = Color.FromArgb( 200, 197, 183 );
				Pen pPen = new Pen( hBorder, 1.0f );
				pGraphics.DrawPath( pPen, pPath );
				pPen.Dispose();

				pPath.Dispose();

			} //-- if()

		} //-- DrawProfileFrame()

		//-------------------------------------------------------------------------------------
		// AddProfilePanel2
		//
		// Create a full profile panel and add to the client area.
		//
		// accepts: pProfile - profile properties to use for panel generation
		// returns: the new panel
		//-------------------------------------------------------------------------------------
		protected Panel AddProfilePanel2( BackupProfile pProfile )
		{
			// Builds the outer panel, header and details panels with their labels and icons. Paint
			// later finds these controls by the Name values set here, so renaming one breaks
			// PaintProfilePanel2, RefreshProfilePanel or ToggleProfilePanel2.
			Panel pPanelProfileList;
			ToolTip pToolTip;
			Panel pPanelProfile, pPanelProfileTmp;
			Label pLabelName;
			Panel pPanelProfileTitle;
			ProgressBar pProgressBar;
			Label pLabelProgressSts, pLabelStaleFileCnt, pLabelProgressSts2;
			Font pFont;
			Label pLabelBackupLocVal, pLabelBackupLastRun, pLabelTotalBackupSize, pLabelFileCount, pLabelNextRun;
			PictureBox pPcBoxDiskType, pPcBoxProfile, pPcBoxHealth, pPcBoxOptions, pPcBoxZipOn, pPcBoxEncryptOn, pPcBoxMailOn;
			int nPanelWidth, nLeft;

			Color hColTileFont = Settings.CurrentSettings.UISettings.ProfileTextColor.Color;

			// Create main profile panel.
			pPanelProfileList = new Panel();
			pPanelProfileList.Name = "Panel_Profile";
			// The profile GUID in the Tag is how GetPanelProfile and RemoveProfilePanel2 map a
			// panel back to its profile.
			pPanelProfileList.Tag = pProfile.ProfileGuid;

			// dock top to create a stacking list
			pPanelProfileList.Dock = DockStyle.Top;

			// set padding on panel
			pPanelProfileList.DockPadding.Top = 2;
			pPanelProfileList.DockPadding.Left = 2;
			pPanelProfileList.DockPadding.Bottom = 5;
			pPanelProfileList.DockPadding.Right = 2;

			// 141 equals top padding 2, header 24, details 110 and bottom padding 5;
			// ApplyWindowPlacement sizes the list in multiples of 141.
			pPanelProfileList.Height = 141;

			pPanelProfileList.Paint += new PaintEventHandler( this.OnProfilePanelPaint );

			// Create display tip.
			pToolTip = new ToolTip();
			pToolTip.AutoPopDelay = 5000;
			pToolTip.InitialDelay = 1000;
			pToolTip.ReshowDelay = 500;
			pToolTip.ShowAlways = true;

			// Add profile header panel.
			pPanelProfileTitle = new Panel();
			pPanelProfileTitle.Name = "Panel_ProfileHdr";
			pPanelProfileTitle.Dock = DockStyle.Top;
			pPanelProfileTitle.Height = 24;
			pPanelProfileTitle.BackColor = Color.White;

			// store reference to tooltip used to show all panel icons in tag
			pPanelProfileTitle.Tag = pToolTip;
			pPanelProfileTitle.MouseDown += new MouseEventHandler( this.OnProfileMouseDown );

			// Add profile display name to header panel
			pFont = new Font( new Font( "Tahoma", 8.0f, FontStyle.Bold, GraphicsUnit.Point, ( (byte) ( 0 ) ) ), FontStyle.Regular );

			// pFont is a regular style copy of bold Tahoma 8 pt and is shared by every label this
			// method creates.
			pLabelName = new Label();
			pLabelName.Name = "Label_ProfileName";
			pLabelName.Font = pFont;
			pLabelName.ForeColor = hColTileFont;
			pLabelName.Text = pProfile.Title;
			pLabelName.TextAlign = ContentAlignment.MiddleLeft;

			Point pLblNameLoc = new Point( 8, 4 );
			pLabelName.Location = pLblNameLoc;
			pLabelName.AutoSize = true;

			// Add mouse handler to pop up gear menu.
			pLabelName.MouseDown += new MouseEventHandler( this.OnProfileMouseDown );

			// Falls back to a generic tip when the profile has no description.
			if ( pProfile.Description.Length > 0 )
				pToolTip.SetToolTip( pLabelName, pProfile.Description );
			else
				pToolTip.SetToolTip( pLabelName, "Profile name" );

			pPanelProfileTitle.Controls.Add( pLabelName );

			// Add backup health icon.
			pPcBoxHealth = new PictureBox();
			pPcBoxHealth.Name = "Pic_Health";
			// Starts with the Ok image; the first paint replaces it if the profile's health
			// differs.
			pPcBoxHealth.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Health_Ok];

			// Store image state in tag for simple change detection (-1 forces first update).
			int iImage = -1;
			pPcBoxHealth.Tag = iImage;

			// Placed 48 pixels from the header's right edge; PaintProfilePanel2 recomputes this on
			// each paint because the header width is not final yet.
			int iHealthLeft = pPanelProfileTitle.Width - 48;
			pPcBoxHealth.SetBounds( iHealthLeft, 4, 16, 16 );
			pPcBoxHealth.Dock = DockStyle.None;
			pPanelProfileTitle.Controls.Add( pPcBoxHealth );

			// Add open/close icon.
			pPcBoxOptions = new PictureBox();
			pPcBoxOptions.Name = "Pic_PanelOpen";
			pPcBoxOptions.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Console_OpenClose];
			pPcBoxOptions.SetBounds( 64, 4, 16, 16 );
			pPcBoxOptions.Dock = DockStyle.Right;
			// Tag 1 means the details are unfolded; ToggleProfilePanel2 flips it between 1 and 0.
			pPcBoxOptions.Tag = 1;

			pPcBoxOptions.MouseDown += new MouseEventHandler( this.OnProfileOpenMouseDown );

			pPanelProfileTitle.Controls.Add( pPcBoxOptions );

			// Add details panel.
			pPanelProfile = new Panel();
			pPanelProfile.Name = "Panel_ProfileDetails";
			pPanelProfile.Dock = DockStyle.Top;
			// 110 is the unfolded height that ToggleProfilePanel2 animates back to.
			pPanelProfile.Height = 110;
			pPanelProfile.BackColor = Color.White;

			pPanelProfile.MouseDown += new MouseEventHandler( this.OnProfileMouseDown );

			int iBmpSelectionCode;

			string sTip = string.Empty;
			if ( pProfile.IsLocalBackup )
			{
				// local folder/drive
				string sLoc = pProfile.ArchivePath;
				byte uiMediaType = 0;

				// An empty archive path skips the disk query and leaves media type 0, which falls
				// to the plain drive icon.
				if ( sLoc.Length > 0 )
					uiMediaType = Win32Call.DiskManagement.GetDiskType( Path.GetPathRoot( sLoc ) );

				// Types 1 and 2 give the removable drive icon and tip, 4 gives the network drive
				// icon with no tip, anything else the fixed drive icon.
				switch ( uiMediaType )
				{
					case 1:
					case 2:
						iBmpSelectionCode = (int) ConsoleIconsImageListCodes.RemoveableDrive;
						sTip = "Removable drive";
						break;

					case 4:
						iBmpSelectionCode = (int) ConsoleIconsImageListCodes.NetworkDrive;
						break;

					default:
						iBmpSelectionCode = (int) ConsoleIconsImageListCodes.Drive;
						break;
				} //-- switch()
			}
			else // backup is remote
			{
				iBmpSelectionCode = (int) ConsoleIconsImageListCodes.RemoteComputer;
				sTip = "Remote computer";
			}

			// Holds because every branch above picks Drive, NetworkDrive, RemoveableDrive or
			// RemoteComputer.
			Debug.Assert( ( iBmpSelectionCode <= (int) ConsoleIconsImageListCodes.RemoteComputer ), "MainWdw::AddProfilePanel()" );

			pPcBoxDiskType = new PictureBox();
			pPcBoxDiskType.Image = m_pConsoleImageList.Images[iBmpSelectionCode];
			pPcBoxDiskType.SetBounds( 2, 1, 16, 16 );
			pPcBoxDiskType.Name = "Pic_Drive";

			pToolTip.SetToolTip( pPcBoxDiskType, sTip );

			pPanelProfile.Controls.Add( pPcBoxDiskType );

			// Archive location
			pLabelBackupLocVal = new Label();
			pLabelBackupLocVal.Name = "Label_ArchiveName";
			pLabelBackupLocVal.Font = pFont;
			pLabelBackupLocVal.ForeColor = hColTileFont;
			pLabelBackupLocVal.AutoSize = true;
			// Only a first display string; PaintProfilePanel2 rebuilds it from the label width on
			// every paint.
			string sDstLoc = SizeFormatter.ShortenDisplayString( pProfile.ArchivePath, 48, 20 );
			pLabelBackupLocVal.Text = string.Concat( "Archive: ", sDstLoc );
			pLabelBackupLocVal.TextAlign = ContentAlignment.MiddleLeft;

			// Placed 2 pixels right of the disk icon.
			Point pLblLocLoc = new Point( pPcBoxDiskType.Bounds.Right + 2, 1 );
			pLabelBackupLocVal.Location = pLblLocLoc;

			// Set tooltip to full location.
			string sLogEntry;
			if ( pProfile.IsLocalBackup )
				sLogEntry = string.Format( "Save backup to {0}", pProfile.ArchivePath );
			else
				sLogEntry = string.Format( "Save backup to remote computer {0}", pProfile.ArchivePath );

			pToolTip.SetToolTip( pLabelBackupLocVal, sLogEntry );

			pPanelProfile.Controls.Add( pLabelBackupLocVal );

			// Total file space used
			pLabelTotalBackupSize = new Label();
			pLabelTotalBackupSize.Name = "Label_ArchiveSize";
			pLabelTotalBackupSize.Font = pFont;
			pLabelTotalBackupSize.ForeColor = hColTileFont;
			pLabelTotalBackupSize.AutoSize = true;
			// TotalLength is formatted as is at creation; UpdateFileStatsUI refreshes the size
			// during paint.
			pLabelTotalBackupSize.Text = string.Format( "Size: {0}", pProfile.TotalLength );
			pLabelTotalBackupSize.TextAlign = ContentAlignment.MiddleLeft;
			Point pLblSizeLoc = new Point( 8, 16 );
			pLabelTotalBackupSize.Location = pLblSizeLoc;
			pToolTip.SetToolTip( pLabelTotalBackupSize, "Total size of files in this profile" );
			pPanelProfile.Controls.Add( pLabelTotalBackupSize );

			// Total file count
			pLabelFileCount = new Label();
			pLabelFileCount.Name = "Label_FileCount";
			pLabelFileCount.Font = pFont;
			pLabelFileCount.ForeColor = hColTileFont;
			pLabelFileCount.AutoSize = true;
			// Left empty here and filled by UpdateFileStatsUI on paint.
			pLabelFileCount.Text = string.Empty;
			pLabelFileCount.TextAlign = ContentAlignment.MiddleLeft;
			Point pLblFCountLoc = new Point( 8, 32 );
			pLabelFileCount.Location = pLblFCountLoc;
			pToolTip.SetToolTip( pLabelFileCount, "Total number of files in this profile" );
			pPanelProfile.Controls.Add( pLabelFileCount );

			// add the profile image (thumbnail)
			string sImageFile = pProfile.ImageFileName;
			// The thumbnail box exists only when the profile has an image file; the paint code
			// checks for a missing "Pic_User" to decide the progress indent.
			if ( sImageFile.Length > 0 )
			{
				pPcBoxProfile = new PictureBox();
				pPcBoxProfile.Name = "Pic_User";
				pPcBoxProfile.SetBounds( 8, 48, 48, 48 );
				pPcBoxProfile.SizeMode = PictureBoxSizeMode.Normal;
				Size pSize = new Size( 48, 48 );
				Image pIcon = QGraphics.GetThumbnailImg( sImageFile, pSize, QGraphics.ScaleFactorMode.Fit );
				pPcBoxProfile.Image = pIcon;
				pPanelProfile.Controls.Add( pPcBoxProfile );
			}

			// Add container for status icons.
			pPanelProfileTmp = new Panel();
			pPanelProfileTmp.Name = "Panel_DetailIcons";
			// Half the details width at creation; paint resizes this icon strip to fill the space
			// right of the archive label.
			pPanelProfileTmp.Width = pPanelProfile.Width / 2;
			pPanelProfileTmp.Height = 18;
			Point pPanelDetailIconsLoc = new Point( pPanelProfile.Width / 2, 0 );
			pPanelProfileTmp.Location = pPanelDetailIconsLoc;
			pPanelProfileTmp.Visible = true;

			pPanelProfileTmp.DockPadding.Top = 2;
			pPanelProfileTmp.DockPadding.Bottom = 0;
			pPanelProfileTmp.DockPadding.Left = 8;
			pPanelProfileTmp.DockPadding.Right = 8;

			pPanelProfile.Controls.Add( pPanelProfileTmp );

			Size pIconSize = new Size( 20, 16 );

			// Add clock icon.
			if ( !pProfile.IsManualBackup )
			{
				// Scheduled profiles get a clock icon; manual ones have none.
				pPcBoxOptions = new PictureBox();
				pPcBoxOptions.Name = "Pic_Clock";
				pPcBoxOptions.Dock = DockStyle.Right;
				pPcBoxOptions.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Clock];
				pPcBoxOptions.Size = pIconSize;

				pToolTip.SetToolTip( pPcBoxOptions, "Scheduled backup" );
				pPanelProfileTmp.Controls.Add( pPcBoxOptions );
			}

			// Add zip.
			if ( pProfile.IsLocalBackup && pProfile.DestSettings.ArchiveTypeCode == ArchiveTypes.Zip )
			{
				// The zip, encryption and email icons are shown only for local backups with the
				// matching option on.
				pPcBoxZipOn = new PictureBox();
				pPcBoxZipOn.Name = "Pic_Zip";
				pPcBoxZipOn.Dock = DockStyle.Right;
				pPcBoxZipOn.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Zip];
				pPcBoxZipOn.Size = pIconSize;

				pToolTip.SetToolTip( pPcBoxZipOn, "Zip format archive" );
				pPanelProfileTmp.Controls.Add( pPcBoxZipOn );
			}

			// Add encrypted.
			if ( pProfile.IsLocalBackup && pProfile.DestSettings.Encrypted )
			{
				pPcBoxEncryptOn = new PictureBox();
				pPcBoxEncryptOn.Name = "Pic_Encrypted";
				pPcBoxEncryptOn.Dock = DockStyle.Right;
				pPcBoxEncryptOn.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Encrypted];
				pPcBoxEncryptOn.Size = pIconSize;

				pToolTip.SetToolTip( pPcBoxEncryptOn, "Archive is encrypted" );
				pPanelProfileTmp.Controls.Add( pPcBoxEncryptOn );
			}

			// Add email notification.
			if ( pProfile.IsLocalBackup && pProfile.Notifications.Enabled )
			{
				pPcBoxMailOn = new PictureBox();
				pPcBoxMailOn.Name = "Pic_Notifications";
				pPcBoxMailOn.Dock = DockStyle.Right;
				pPcBoxMailOn.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.EmailNotification];
				pPcBoxMailOn.Size = pIconSize;

				pToolTip.SetToolTip( pPcBoxMailOn, "Email notifications enabled" );
				pPanelProfileTmp.Controls.Add( pPcBoxMailOn );
			}

			// Stale file count.
			pLabelStaleFileCnt = new Label();
			pLabelStaleFileCnt.Name = "Label_StaleFileCount";
			pLabelStaleFileCnt.Font = pFont;
			pLabelStaleFileCnt.ForeColor = hColTileFont;
			pLabelStaleFileCnt.AutoSize = true;
			pLabelStaleFileCnt.Text = "0 files out of date";
			pLabelStaleFileCnt.TextAlign = ContentAlignment.MiddleRight;
			// A provisional x position; paint moves each right aligned label to end 8 pixels from
			// the details panel's right edge once its width is known.
			nLeft = pPanelProfile.Width - 8;

			Point pLblStaleFileCntLoc = new Point( nLeft, 16 );
			pLabelStaleFileCnt.Location = pLblStaleFileCntLoc;
			pToolTip.SetToolTip( pLabelStaleFileCnt, "Number of files in this profile that have been added or modified since your last backup" );
			pPanelProfile.Controls.Add( pLabelStaleFileCnt );

			// Last backup time
			pLabelBackupLastRun = new Label();
			pLabelBackupLastRun.Name = "Label_LastBackup";
			pLabelBackupLastRun.Font = pFont;
			pLabelBackupLastRun.ForeColor = hColTileFont;
			pLabelBackupLastRun.AutoSize = true;
			// m_pLastRunDisplayStr is the format for the last run text.
			pLabelBackupLastRun.Text = string.Format( "Last backup completed on {0}", pProfile.GetLastBackupString( BackupProfile.m_pLastRunDisplayStr ) );
			pLabelBackupLastRun.TextAlign = ContentAlignment.MiddleRight;

			Point pLblBackupLastRunLoc = new Point( pPanelProfile.Width - 8, 32 );
			pLabelBackupLastRun.Location = pLblBackupLastRunLoc;
			pPanelProfile.Controls.Add( pLabelBackupLastRun );

			// Next backup time
			pLabelNextRun = new Label();
			pLabelNextRun.Name = "Label_NextBackup";
			pLabelNextRun.Font = pFont;
			pLabelNextRun.ForeColor = hColTileFont;

			if ( !pProfile.IsManualBackup )
			{
				// Manual profiles get an empty next run label, which paint hides while a backup
				// runs.
				DateTime pNextRun = pProfile.GetNextRunTime();
				pLabelNextRun.Text = string.Format( "Next backup scheduled on {0}", pNextRun.ToString( BackupProfile.m_pNextRunDisplayStr ) );
			}
			else
				pLabelNextRun.Text = string.Empty;

			pLabelNextRun.TextAlign = ContentAlignment.MiddleRight;
			Point pLblNextRun = new Point( pPanelProfile.Width - 8, 48 );
			pLabelNextRun.Location = pLblNextRun;
			pLabelNextRun.AutoSize = true;
			pPanelProfile.Controls.Add( pLabelNextRun );

			// Add progress indicator controls.
			nPanelWidth = pPanelProfile.Width - 16;
			// Hidden until a backup runs; paint toggles its visibility and resizes it together
			// with the bar inside.
			Panel pPanelProgress = new Panel();
			pPanelProgress.Name = "Panel_Progress";
			pPanelProgress.Width = nPanelWidth;
			pPanelProgress.Height = 18;
			Point pPanelProgressLoc = new Point( 8, 48 );
			pPanelProgress.Location = pPanelProgressLoc;
			pPanelProgress.Visible = false;

			pProgressBar = new ProgressBar();
			pProgressBar.Name = "ProgressBar";
			Point pProgBarLoc = new Point( 0, 0 );
			pProgressBar.Location = pProgBarLoc;
			pProgressBar.Width = nPanelWidth;
			pProgressBar.Height = 18;
			pProgressBar.Visible = true;
			// The bar runs from 0 to 100, and paint sets it from the job's progress rounded to the
			// nearest integer.
			pProgressBar.Maximum = 100;
			pProgressBar.Minimum = 0;
			pProgressBar.Step = 1;
			pProgressBar.Value = 0;
			pPanelProgress.Controls.Add( pProgressBar );
			pPanelProfile.Controls.Add( pPanelProgress );

			// create detail text line 1
			pLabelProgressSts = new Label();
			pLabelProgressSts.Name = "Label_ProgressSts";
			pLabelProgressSts.Font = pFont;
			pLabelProgressSts.ForeColor = hColTileFont;
			// Fixed size so paint can set the width to match the progress panel and center the
			// text.
			pLabelProgressSts.AutoSize = false;
			pLabelProgressSts.Text = string.Empty;
			pLabelProgressSts.TextAlign = ContentAlignment.MiddleCenter;
			Point pLblProgSts = new Point( 8, 66 );
			pLabelProgressSts.Location = pLblProgSts;
			pPanelProfile.Controls.Add( pLabelProgressSts );

			// create detail text line 2
			pLabelProgressSts2 = new Label();
			pLabelProgressSts2.Name = "Label_ProgressSts2";
			pLabelProgressSts2.Font = pFont;
			pLabelProgressSts2.ForeColor = hColTileFont;
			pLabelProgressSts2.AutoSize = false;
			pLabelProgressSts2.Text = string.Empty;
			pLabelProgressSts2.TextAlign = ContentAlignment.MiddleCenter;
			Point pLblProgSts2 = new Point( 8, 84 );
			pLabelProgressSts2.Location = pLblProgSts2;
			pPanelProfile.Controls.Add( pLabelProgressSts2 );

			// Add details and title to profile panel.
			pPanelProfileList.Controls.Add( pPanelProfile );
			// Added after the details so that, with docking done from the last child, the header
			// takes the top slot above the details.
			pPanelProfileList.Controls.Add( pPanelProfileTitle );

			m_pPanelProfileList.Controls.Add( pPanelProfileList );

			// Move panel to properly display ordering within parent.
			int nProfileIdx = BackupManager.Manager2[pProfile.ProfileGuid];

			// Clamped so SetChildIndex gets a valid index while panels are still being added one
			// by one, when the profile index can exceed the panel count.
			nProfileIdx = Math.Min( nProfileIdx, m_pPanelProfileList.Controls.Count - 1 );

			// Docked panels stack in reverse order.
			int iNewIndex = m_pPanelProfileList.Controls.Count - nProfileIdx - 1;
			m_pPanelProfileList.Controls.SetChildIndex( pPanelProfileList, iNewIndex );

			return pPanelProfileList;

		} //-- AddProfilePanel2()

		//-------------------------------------------------------------------------------
		// RemoveProfilePanel2
		//
		// Remove a profile panel from client area.
		//-------------------------------------------------------------------------------
		protected void RemoveProfilePanel2( BackupProfile pProfile )
		{
			// Finds the panel by the profile GUID stored in its Tag; an unknown profile leaves the
			// list unchanged.
			Control pPanelProfileList =
				QGraphics.FindChildControlTag( m_pPanelProfileList, pProfile.ProfileGuid );

			if ( pPanelProfileList != null )
			{
				Debug.Assert( m_pPanelProfileList.Controls.Contains( pPanelProfileList ),
					"MainWdw::RemoveProfilePanel(): Panel not found." );
				m_pPanelProfileList.Controls.Remove( pPanelProfileList );
				// Disposing frees the panel's child controls and its paint handler hookup.
				pPanelProfileList.Dispose();
			} //-- if ()

		} //-- RemoveProfilePanel2()

		//-------------------------------------------------------------------------------------
		// PaintProfilePanel2
		//
		// Draw profile panel border and update its child controls.
		//-------------------------------------------------------------------------------------
		protected void PaintProfilePanel2( Panel pPanel, Graphics pGraphics, Rectangle pRect )
		{
			try
			{
				// A minimized window does no panel layout or painting.
				if ( this.WindowState == FormWindowState.Minimized )
					return;

				if ( pPanel.Width > 0 && pPanel.Height > 0 )
				{
					// The profile is looked up from the panel's GUID tag, as in GetPanelProfile.
					BackupProfile pProfile = GetPanelProfile( pPanel );

					// Draw sunken border.
					Pen pPen = new Pen( Color.Red, 1.0f );
					// The pen starts red but is recolored before each line; two light lines run
					// along the top and sides, and five lines from light to dark along the bottom.
					int iRight = pPanel.Width - 1;
					int iBottom = pPanel.Height - 1;

					// top
					pPen.Color = Color.FromArgb( 241, 241, 241 );
					pGraphics.DrawLine( pPen, 0, 0, iRight, 0 );
					pPen.Color = Color.FromArgb( 215, 215, 215 );
					pGraphics.DrawLine( pPen, 0, 1, iRight, 1 );

					// bottom
					int iTopBevel = iBottom;
					pPen.Color = Color.FromArgb( 213, 213, 213 );
					pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
					iTopBevel--;
					pPen.Color = Color.FromArgb( 190, 190, 190 );
					pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
					iTopBevel--;
					pPen.Color = Color.FromArgb( 148, 148, 148 );
					pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
					iTopBevel--;
					pPen.Color = Color.FromArgb( 110, 110, 110 );
					pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
					iTopBevel--;
					pPen.Color = Color.FromArgb( 76, 76, 76 );
					pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );

					// left
					pPen.Color = Color.FromArgb( 241, 241, 241 );
					pGraphics.DrawLine( pPen, 0, 0, 0, iBottom );
					pPen.Color = Color.FromArgb( 215, 215, 215 );
					pGraphics.DrawLine( pPen, 1, 0, 1, iBottom );

					// right
					pPen.Color = Color.FromArgb( 241, 241, 241 );
					pGraphics.DrawLine( pPen, iRight, 0, iRight, iBottom );
					pPen.Color = Color.FromArgb( 215, 215, 215 );
					pGraphics.DrawLine( pPen, iRight - 1, 0, iRight - 1, iBottom );

					pPen.Dispose();

					// Retrieve color settings.
					Color hColTileFontUnsel = Settings.CurrentSettings.UISettings.ProfileTextColor.Color;
					Color hColTileFontSel = Settings.CurrentSettings.m_pUISettings.ProfileSelTextColor.Color;

					bool bBackupRunning = pProfile.BackupIsRunning;
					// Selection is decided by comparing this profile's GUID with the manager's
					// selected GUID, so only one header gets the blue gradient.
					bool bIsSelected = pProfile.GuidMatch( BackupManager.Manager2.SelectedProfileGuid );

					// Named lookups here and below cast without null checks; any exception lands
					// in the catch at the end of this method.
					Panel pHeaderPanel = (Panel) QGraphics.FindChildControl( pPanel, "Panel_ProfileHdr" );

					// Update header region.
					if ( pHeaderPanel.Width > 0 && pHeaderPanel.Height > 0 )
					{
						// The ToolTip stored on the header when the panel was built.
						ToolTip pToolTip = (ToolTip) pHeaderPanel.Tag;
						if ( bIsSelected )
						{
							pHeaderPanel.BackColor = Color.Transparent;

							// Both gradients are drawn on the outer panel's Graphics over the
							// header area, which is why the header background is set to
							// Transparent.
							Rectangle pMainRect = new Rectangle( 2, 2, pHeaderPanel.Width, pHeaderPanel.Height );
							Color hMainGradientLt = System.Drawing.Color.FromArgb( 167, 209, 252 );
							Color hMainGradientDk = System.Drawing.Color.FromArgb( 51, 150, 249 );

							LinearGradientBrush pBrushHead =
								new LinearGradientBrush( pMainRect, hMainGradientDk, hMainGradientLt, LinearGradientMode.Horizontal );
							pGraphics.FillRectangle( pBrushHead, pMainRect );
							pBrushHead.Dispose();
						}
						else
						{
							pHeaderPanel.BackColor = Color.Transparent;

							Rectangle pMainRect = new Rectangle( 2, 2, pHeaderPanel.Width, pHeaderPanel.Height );
							Color hMainGradientLt = System.Drawing.Color.FromArgb( 240, 240, 240 );
							Color hMainGradientDk = System.Drawing.Color.FromArgb( 227, 227, 227 );

							LinearGradientBrush pBrushHead =
								new LinearGradientBrush( pMainRect, hMainGradientDk, hMainGradientLt, LinearGradientMode.Horizontal );
							pGraphics.FillRectangle( pBrushHead, pMainRect );
							pBrushHead.Dispose();
						}

						// Update title label.
						Label pLabel = (Label) QGraphics.FindChildControl( pHeaderPanel, "Label_ProfileName" );
						if ( bIsSelected )
						{
							// Both branches set the same font; only the text colour marks the
							// selection.
							pLabel.Font = s_pProfileFont;
							pLabel.ForeColor = hColTileFontSel;
						}
						else
						{
							pLabel.Font = s_pProfileFont;
							pLabel.ForeColor = hColTileFontUnsel;
						}

						// Update health status light.
						PictureBox pPic = (PictureBox) QGraphics.FindChildControl( pHeaderPanel, "Pic_Health" );

						string sTipTxt = string.Empty;
						int iNewBmpSelection;
						// The error state decides the image: Overdue gives the warning icon,
						// Urgent the error icon, and anything else Ok.
						int eErrState = (int) pProfile.GetErrorState();
						switch ( (JobErrorStates) eErrState )
						{
							case JobErrorStates.Overdue:
								iNewBmpSelection = (int) ConsoleIconsImageListCodes.Health_Warning;
								sTipTxt = "Backup status: Overdue";
								break;

							case JobErrorStates.Urgent:
								iNewBmpSelection = (int) ConsoleIconsImageListCodes.Health_Error;
								sTipTxt = "Backup status: Urgent";
								break;

							default: // Ok
								iNewBmpSelection = (int) ConsoleIconsImageListCodes.Health_Ok;
								sTipTxt = "Backup status: Good";
								break;
						}

						// update only on state change
						int nStoredBmpSelection = Convert.ToInt32( pPic.Tag.ToString() );
						// The tag holds the last error state shown, so the image and tip are
						// replaced only when the state changes.
						if ( nStoredBmpSelection != eErrState )
						{
							pPic.Tag = eErrState;
							pPic.Image = m_pConsoleImageList.Images[iNewBmpSelection];
							pToolTip.SetToolTip( pPic, sTipTxt );
						}

						// Recomputed each paint so the health icon stays 48 pixels from the
						// header's right edge as the window is resized.
						int iHealthLeft = pHeaderPanel.Width - 48;
						Point pPicHealthLoc = new Point( iHealthLeft, 4 );
						pPic.Location = pPicHealthLoc;

						// Update profile details panel
						Panel pDetailPanel = (Panel) QGraphics.FindChildControl( pPanel, "Panel_ProfileDetails" );

						// Archive location.
						Label pLabelBackupLoc = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_ArchiveName" );

						// The archive label takes 60 percent of the details width, and the
						// shortened text allows one character per 5 pixels: a 400 pixel panel
						// gives a 240 pixel label and 48 characters.
						int iLblWidth = (int) ( pDetailPanel.Width * 0.6 );
						pLabelBackupLoc.Width = iLblWidth;
						int iLocLen = iLblWidth / 5;

						string sBkupLoc = SizeFormatter.ShortenDisplayString( string.Concat( "Archive: ", pProfile.ArchivePath ), iLocLen, 20 );

						// don't reassign control text unless changed to avoid flicker
						if ( string.Compare( pLabelBackupLoc.Text, sBkupLoc, false ) != 0 )
							pLabelBackupLoc.Text = sBkupLoc;

						// Update backup file information.
						UpdateFileStatsUI( pDetailPanel, PanelControlId.ControlId_ArchiveSize, true );
						UpdateFileStatsUI( pDetailPanel, PanelControlId.ControlId_FileCount, true );

						// adjust detail icons to right of archive location
						Panel pGearIcons = (Panel) QGraphics.FindChildControl( pDetailPanel, "Panel_DetailIcons" );
						// The icon strip fills from the archive label's right edge to 8 pixels
						// before the panel edge: with width 400, label at 20 and 240 wide, the
						// strip is 132 wide at x 268.
						pGearIcons.Width = -8 - pLabelBackupLoc.Location.X - pLabelBackupLoc.Width + pDetailPanel.Width;
						Point pGearIconsLoc = new Point( pDetailPanel.Width - pGearIcons.Width, 0 );
						pGearIcons.Location = pGearIconsLoc;

						// Stale file count
						UpdateFileStatsUI( pDetailPanel, PanelControlId.ControlId_StaleFileCount, true );
						pLabel = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_StaleFileCount" );
						// The right hand statistic labels hide while a backup runs so the progress
						// panel and status lines can use the space.
						if ( bBackupRunning )
							pLabel.Visible = false;
						else
							pLabel.Visible = true;

						Point pLblStaleFileCntLoc = new Point( -8 - pLabel.Width + pDetailPanel.Width, 16 );
						pLabel.Location = pLblStaleFileCntLoc;

						// Last backup time
						UpdateFileStatsUI( pDetailPanel, PanelControlId.ControlId_LastBackupTime, true );
						pLabel = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_LastBackup" );
						// The last backup label also stays hidden when its text is empty.
						if ( !bBackupRunning && pLabel.Text.Length != 0 )
							pLabel.Visible = true;
						else
							pLabel.Visible = false;

						Point pLastBackupLoc = new Point( -8 - pLabel.Width + pDetailPanel.Width, 32 );
						pLabel.Location = pLastBackupLoc;

						// Next backup time
						UpdateFileStatsUI( pDetailPanel, PanelControlId.ControlId_NextBackupTime, true );
						pLabel = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_NextBackup" );
						if ( bBackupRunning )
							pLabel.Visible = false;
						else
							pLabel.Visible = true;

						Point pNextBackupLoc = new Point( -8 - pLabel.Width + pDetailPanel.Width, 48 );
						pLabel.Location = pNextBackupLoc;

						// Adjust progress panel indent based on icon state.
						PictureBox pPicIcon = (PictureBox) QGraphics.FindChildControl( pDetailPanel, "Pic_User" );
						Panel pProgressPanel = (Panel) QGraphics.FindChildControl( pDetailPanel, "Panel_Progress" );

						int iLeft;
						// The progress indent clears the thumbnail: a 48 pixel thumbnail at x 8
						// gives an indent of 64, otherwise 8.
						if ( pPicIcon != null )
							iLeft = pPicIcon.Left + pPicIcon.Width + 8;
						else
							iLeft = 8;

						// Width leaves 16 pixels after the indent: a 400 pixel panel with indent
						// 64 gives 320.
						int iProgressWidth = pDetailPanel.Width + ( -16 - iLeft );

						Point pProgressLoc = new Point( iLeft, 48 );
						pProgressPanel.Location = pProgressLoc;
						pProgressPanel.Width = iProgressWidth;
						ProgressBar pProgressBar = (ProgressBar) QGraphics.FindChildControl( pProgressPanel, "ProgressBar" );
						pProgressBar.Width = iProgressWidth;

						// Line 1
						pLabel = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_ProgressSts" );
						Point pStsLoc = new Point( iLeft, 66 );
						pLabel.Location = pStsLoc;
						pLabel.Width = pProgressPanel.Width;

						// Line 2
						Label pLabel2 = (Label) QGraphics.FindChildControl( pDetailPanel, "Label_ProgressSts2" );
						Point pStsLoc2 = new Point( iLeft, 84 );
						pLabel2.Location = pStsLoc2;
						pLabel2.Width = pProgressPanel.Width;

						if ( bBackupRunning )
						{
							pProgressPanel.Visible = true;

							// Progress is rounded before being compared, so the bar is written
							// only when the whole percent changes.
							int nProgValue = (int) Math.Round( (double) pProfile.JobInfo.Progress );
							if ( pProgressBar.Value != nProgValue )
								pProgressBar.Value = nProgValue;

							pLabel.Visible = true;
							// Each status line gets one character per 5 pixels of label width,
							// passed to the job's progress string builders.
							int iProgBarSegWidth = pLabel.Width / 5;

							string sProgSts = pProfile.JobInfo.GetProgressStr1( iProgBarSegWidth );
							if ( string.Compare( pLabel.Text, sProgSts, false ) != 0 )
								pLabel.Text = sProgSts;

							pLabel2.Visible = true;
							sProgSts = pProfile.JobInfo.GetProgressStr2( iProgBarSegWidth );
							if ( string.Compare( pLabel2.Text, sProgSts, false ) != 0 )
								pLabel2.Text = sProgSts;
						}
						else
						{
							// When idle, the progress panel and both status lines hide and their
							// text is cleared only if not already empty.
							pProgressPanel.Visible = false;
							pLabel.Visible = false;

							string sEmpty = string.Empty;
							if ( string.Compare( pLabel.Text, sEmpty, false ) != 0 )
								pLabel.Text = sEmpty;

							pLabel2.Visible = false;

							if ( string.Compare( pLabel2.Text, sEmpty, false ) != 0 )
								pLabel2.Text = sEmpty;
						} //-- else
					}
				} // if()
			}
			catch ( System.Exception pEx )
			{
				// The error is wrapped in a new MyAppException that is not thrown, so a failing
				// paint does not propagate into the message loop.
				new MyAppException( 3064, "MainWdw::PaintProfilePanel()", pEx );
			}
		} //-- PaintProfilePanel2()

		//-------------------------------------------------------------------------------------
		// RedrawProfilePanel
		//-------------------------------------------------------------------------------------
		protected void RedrawProfilePanel( Panel pPanel )
		{
			// Invalidate then Update forces an immediate synchronous repaint rather than waiting
			// for the next paint message.
			pPanel.Invalidate();
			pPanel.Update();
		} //-- RedrawProfilePanel()

		protected void RefreshProfileArea()
		{
			// Refresh repaints the list and its children at once; the header panel is only
			// invalidated.
			m_pPanelProfileList.Refresh();
			m_pPanelProfiles.Invalidate();
		} //-- RefreshProfileArea()

		//-----------------------------------------------------------------------------
		// SetHostModeVisible
		//
		// Show or hide the hosted users view on host mode change.
		//-----------------------------------------------------------------------------
		protected void SetHostModeVisible( bool bOnOff )
		{
			// The host header, list and splitter share visibility with host mode.
			m_pPanelHost.Visible = bOnOff;
			m_pPanelHUList.Visible = bOnOff;
			m_pSplitHU.Visible = bOnOff;

			if ( !bOnOff )
			{
				// Zero heights keep hidden host controls from taking layout space.
				m_pPanelHost.Height = 0;
				m_pPanelHUList.Height = 0;
			}
			else
			{
				m_pPanelHost.Height = 30;

				// Turning host mode on resizes the window to fit the host header and list.
				ApplyWindowPlacement();
			} // else ()
		}

		#endregion Profile Panels

		#region Hosted Users Admin

		//--------------------------------------------------------------------
		// AddHostedUser
		//
		// Add an HU panel to the list for display.
		//------------------------------------------------------------------
		private void AddHostedUser( HostedUserInfo pHostUser )
		{
			// Builds one hosted user row: a status icon, the user name and the space used, with
			// the user info kept in the Tag for the paint handler.
			Panel pPanelHUList;
			PictureBox pPicHostedUserZone;
			Label pLblHostedUserName;
			Label pLblHostedUserZoneFilesSize;

			Color hColTileFont = Settings.CurrentSettings.m_pUISettings.ProfileTextColor.Color;

			// Panel container for display of HU properties.
			pPanelHUList = new Panel();
			pPanelHUList.Name = "Panel_HU";
			pPanelHUList.Tag = pHostUser;
			pPanelHUList.Dock = DockStyle.Top;
			// 39 matches the row height ApplyWindowPlacement uses for the hosted user list.
			pPanelHUList.Height = 39;
			pPanelHUList.BackColor = System.Drawing.Color.White;

			pPanelHUList.Paint += new PaintEventHandler( this.OnHostedUserPaint );

			// Add HU graphic.
			pPicHostedUserZone = new PictureBox();
			pPicHostedUserZone.Name = "Pic_HUIcon";
			// Starts as offline; PaintHostedUserPanel sets the real status icon on each paint.
			pPicHostedUserZone.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Computer_Offline];
			pPicHostedUserZone.SetBounds( 2, 4, 20, 20 );
			pPanelHUList.Controls.Add( pPicHostedUserZone );

			// User name.
			pLblHostedUserName = new Label();
			pLblHostedUserName.Name = "Label_HUName";
			pLblHostedUserName.Font = s_pHostedUserFont;
			pLblHostedUserName.ForeColor = hColTileFont;
			pLblHostedUserName.Text = pHostUser.FullHostedUserName;
			pLblHostedUserName.TextAlign = ContentAlignment.MiddleLeft;

			Point pLblHostedUserNameLoc = new Point( 20, 4 );
			pLblHostedUserName.Location = pLblHostedUserNameLoc;
			pLblHostedUserName.AutoSize = true;
			pPanelHUList.Controls.Add( pLblHostedUserName );

			// HU disk space.
			pLblHostedUserZoneFilesSize = new Label();
			pLblHostedUserZoneFilesSize.Name = "Label_HUDiskSpace";
			pLblHostedUserZoneFilesSize.Font = s_pHostedUserFont;
			pLblHostedUserZoneFilesSize.ForeColor = hColTileFont;
			// CalcNoWait asks for the space figure without waiting for a calculation.
			pLblHostedUserZoneFilesSize.Text =
				string.Format( "Space used: {0}", pHostUser[HostedUserInfo.CalcMode.CalcNoWait] );
			pLblHostedUserZoneFilesSize.TextAlign = ContentAlignment.MiddleRight;

			// Right aligns the label 10 pixels from the panel edge: a 300 pixel row and a 100
			// pixel label give x 190.
			int iLeft = -10 - pLblHostedUserZoneFilesSize.Width + pPanelHUList.Width;

			pLblHostedUserZoneFilesSize.Location = new Point( iLeft, 4 );
			pLblHostedUserZoneFilesSize.AutoSize = true;
			pPanelHUList.Controls.Add( pLblHostedUserZoneFilesSize );

			m_pPanelHUList.Controls.Add( pPanelHUList );
			// Index 0 docks last, so each new row appears below the rows added before it and the
			// list keeps the input order.
			m_pPanelHUList.Controls.SetChildIndex( pPanelHUList, 0 );
		}
		//--- AddHostedUser()

		//--------------------------------------------------------------------
		// PaintHostedUserPanel
		//
		// Draw hosted user panel border and update its status.
		//-----------------------------------------------------------------------------
		protected void PaintHostedUserPanel( Panel pPanel, Graphics pGraphics, Rectangle pRect )
		{
			// Draws the same bevel as the profile panels, then refreshes the space label and
			// status icon from the HostedUserInfo in the Tag.
			if ( pPanel.Width > 0 && pPanel.Height > 0 )
			{
				// Draw sunken border.
				Pen pPen = new Pen( System.Drawing.Color.Red, 1.0f );
				int iRight = pPanel.Width - 1;
				int iBottom = pPanel.Height - 1;

				// top
				pPen.Color = Color.FromArgb( 241, 241, 241 );
				pGraphics.DrawLine( pPen, 0, 0, iRight, 0 );
				pPen.Color = Color.FromArgb( 215, 215, 215 );
				pGraphics.DrawLine( pPen, 0, 1, iRight, 1 );

				// bottom
				int iTopBevel = iBottom;
				pPen.Color = Color.FromArgb( 213, 213, 213 );
				pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
				iTopBevel--;
				pPen.Color = Color.FromArgb( 190, 190, 190 );
				pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
				iTopBevel--;
				pPen.Color = Color.FromArgb( 148, 148, 148 );
				pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
				iTopBevel--;
				pPen.Color = Color.FromArgb( 110, 110, 110 );
				pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );
				iTopBevel--;
				pPen.Color = Color.FromArgb( 76, 76, 76 );
				pGraphics.DrawLine( pPen, 0, iTopBevel, iRight, iTopBevel );

				// left
				pPen.Color = Color.FromArgb( 241, 241, 241 );
				pGraphics.DrawLine( pPen, 0, 0, 0, iBottom );
				pPen.Color = Color.FromArgb( 215, 215, 215 );
				pGraphics.DrawLine( pPen, 1, 0, 1, iBottom );

				// right
				pPen.Color = Color.FromArgb( 241, 241, 241 );
				pGraphics.DrawLine( pPen, iRight, 0, iRight, iBottom );
				pPen.Color = Color.FromArgb( 215, 215, 215 );
				pGraphics.DrawLine( pPen, iRight - 1, 0, iRight - 1, iBottom );

				pPen.Dispose();

				// Update disk space.
				HostedUserInfo pHostUser = (HostedUserInfo) pPanel.Tag;
				// The space figure is re-read on every paint, so it updates whenever the list
				// repaints.
				Label pLblSpace = (Label) QGraphics.FindChildControl( pPanel, "Label_HUDiskSpace" );
				pLblSpace.Text = string.Format( "Space used: {0}", pHostUser[HostedUserInfo.CalcMode.CalcNoWait] );
				int iLeft = -10 - pLblSpace.Width + pPanel.Width;
				pLblSpace.Location = new Point( iLeft, 4 );

				// Update status icon.
				PictureBox pPicIcon = (PictureBox) QGraphics.FindChildControl( pPanel, "Pic_HUIcon" );
				OnlineState eOnline = pHostUser.OnlineStatus;
				// A not authorized user shows that icon whatever its online state; otherwise
				// Online and anything else map to the online and offline icons.
				if ( pHostUser.AuthorizationStatus != AuthStatus.Authorized )
					pPicIcon.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Computer_NotAuthorized];
				else if ( eOnline == OnlineState.Online )
					pPicIcon.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Computer_Online];
				else
					pPicIcon.Image = m_pConsoleImageList.Images[(int) ConsoleIconsImageListCodes.Computer_Offline];
			}
		}

		//--------------------------------------------------------------------
		// RefreshHostArea
		//
		// Repaint HU list.
		//--------------------------------------------------------------------
		protected void RefreshHostArea()
		{
			// Immediate repaint of the rows, which refreshes their space and status.
			m_pPanelHUList.Refresh();
			m_pPanelHost.Invalidate();
		}

		//--------------------------------------------------------------------
		// ResizeLayout
		//
		// Resize panels after window size has changed.
		//--------------------------------------------------------------------
		protected void ResizeLayout()
		{
			// Outside host mode the profile list takes all height left over; in host mode the
			// heights set by ApplyWindowPlacement stay.
			if ( !Settings.CurrentSettings.HostSettings.HostModeEnabled )
			{
				Size pClientSize = this.ClientSize;
				// For example, a client height of 600 with a 28 pixel toolbar, 30 pixel header and
				// 22 pixel status bar leaves 520 for the list.
				int iA = pClientSize.Height - m_pToolBar.Height -
					m_pPanelProfiles.Height - m_pStatusBar.Height;
				m_pPanelProfileList.Height = iA;
			}

			RefreshProfileArea();
			RefreshHostArea();

		} //-- ResizeLayout()

		#endregion Hosted Users Admin

		#region Misc Panel Support

		//--------------------------------------------------------------------
		// FindMenuItemIndex
		//
		// Index of the child menu item with the given text, or -1.
		//--------------------------------------------------------------------
		protected int FindMenuItemIndex( string sMenuOption, MenuItem pParent )
		{
			// Returns the index of the first child whose text matches, ignoring case, or -1 when
			// none matches.
			int iFound = -1;

			for ( int i = 0 ; i < pParent.MenuItems.Count ; i++ )
			{
				MenuItem pItem = pParent.MenuItems[i];

				if ( string.Compare( sMenuOption, pItem.Text, true ) == 0 )
				{
					iFound = i;
					break;
				}
			}

			return iFound;
		}

		//-----------------------------------------------------------------------------
		// GetPanelProfile
		//
		// Get the backup profile assigned to a panel
		//-----------------------------------------------------------------------------
		protected BackupProfile GetPanelProfile( Panel pPanel )
		{
			// Only outer profile panels carry a GUID tag; the assert catches calls with a header
			// or details panel.
			Debug.Assert( string.Compare( pPanel.Name, "Panel_Profile", false ) == 0, "MainWdw::GetPanelsProfile(): invalid control." );
			string sGuid = Convert.ToString( pPanel.Tag );
			return BackupManager.Manager2.ProfileByGuid( sGuid );
		}

		//-----------------------------------------------------------------------------
		// SelectProfilePanel
		//
		// Set the selected profile and refresh view and menus.
		//-----------------------------------------------------------------------------
		protected void SelectProfilePanel( Panel pPanel )
		{
			// A null panel clears the selection, as RemoveProfile does after deleting the selected
			// profile.
			if ( pPanel != null )
			{
				BackupProfile pProfile = GetPanelProfile( pPanel );

				BackupManager.Manager2.SelectedProfileGuid = pProfile.ProfileGuid;
			}
			else
			{
				BackupManager.Manager2.SelectedProfileGuid = null;
			} //-- else

			// Repaints so the header gradients follow the new selection, then updates menus for
			// the newly selected profile's run state.
			RefreshProfileArea();

			UpdateMenuState();

		} //-- SelectProfilePanel()

		//--------------------------------------------------------------------
		// SetMenuState2
		//
		// Set menu and toolbar state.
		//--------------------------------------------------------------------
		protected void SetMenuState2( MenuStates eState )
		{
			bool bEnabled;

			switch ( eState )
			{
				// With no profiles every profile command is disabled; with profiles they are all
				// enabled.
				case MenuStates.Initial:
					bEnabled = ( BackupManager.Manager2.BackupProfiles.Count > 0 ? true : false );

					this.m_pMnuRunBackup.Enabled = bEnabled;
					this.m_pMnuResume.Enabled = bEnabled;
					this.m_pMnuViewProfile.Enabled = bEnabled;
					this.m_pMnuRestoreFiles.Enabled = bEnabled;
					this.m_pMnuSuspend.Enabled = bEnabled;
					this.m_pMnuEdit.Enabled = bEnabled;
					this.m_pTBBtnRunBackup.Enabled = bEnabled;
					this.m_pTBBtnEditProfile.Enabled = bEnabled;
					this.m_pTBBtnRestoreFiles.Enabled = bEnabled;
					break;

				// Restores the run form of the run button and enables Resume in the gear menu
				// again.
				case MenuStates.Idle:
					Debug.Assert( BackupManager.Manager2.BackupProfiles.Count > 0, "MainWdw::SetMenuState()" );

					this.m_pMnuRunBackup.Enabled = true;
					this.m_pMnuResume.Enabled = true;
					this.m_pMnuViewProfile.Enabled = true;
					this.m_pMnuRestoreFiles.Enabled = true;
					this.m_pMnuSuspend.Enabled = true;
					this.m_pMnuEdit.Enabled = true;

					const string sMenuTxt = "Run Backup";
					this.m_pMnuRunBackup.Text = sMenuTxt;
					this.m_pTBBtnRunBackup.Enabled = true;
					this.m_pTBBtnEditProfile.Enabled = true;
					this.m_pTBBtnRestoreFiles.Enabled = true;

					this.m_pTBBtnRunBackup.Text = sMenuTxt;
					if ( SizeFormatter.Differs( this.m_pTBBtnRunBackup.ToolTipText, "Run the selected backup profile" ) )
						this.m_pTBBtnRunBackup.ToolTipText = "Run the selected backup profile";

					if ( this.m_pTBBtnRunBackup.ImageIndex != (int) ToolbarImageListCodes.TBI_RunBackup )
						this.m_pTBBtnRunBackup.ImageIndex = (int) ToolbarImageListCodes.TBI_RunBackup;

					// Gear menu positions 0 and 2 are the Run and Resume clones added in
					// Initialize.
					this.m_pProfileMenu.MenuItems[0].Text = sMenuTxt;
					this.m_pProfileMenu.MenuItems[2].Enabled = true;
					break;

				// The run menu item and toolbar button stay enabled here because they now stop the
				// backup.
				case MenuStates.Running:
					Debug.Assert( BackupManager.Manager2.BackupProfiles.Count > 0, "MainWdw::SetMenuState()" );

					this.m_pMnuResume.Enabled = false;
					this.m_pMnuViewProfile.Enabled = false;
					this.m_pMnuRestoreFiles.Enabled = false;
					this.m_pMnuSuspend.Enabled = false;

					// Run item says Stop while running.
					const string sRunningMenuTxt = "Stop Backup";
					// The text change is what lets the same command act as stop; RunBackup passes
					// the request either way.
					this.m_pMnuRunBackup.Text = sRunningMenuTxt;

					this.m_pTBBtnEditProfile.Enabled = false;
					this.m_pTBBtnRestoreFiles.Enabled = false;

					this.m_pTBBtnRunBackup.Text = sRunningMenuTxt;
					if ( SizeFormatter.Differs( this.m_pTBBtnRunBackup.ToolTipText, "Stop the backup" ) )
						this.m_pTBBtnRunBackup.ToolTipText = "Stop the backup";

					if ( this.m_pTBBtnRunBackup.ImageIndex != (int) ToolbarImageListCodes.TBI_StopBackup )
						this.m_pTBBtnRunBackup.ImageIndex = (int) ToolbarImageListCodes.TBI_StopBackup;

					this.m_pProfileMenu.MenuItems[0].Text = sRunningMenuTxt;
					this.m_pProfileMenu.MenuItems[2].Enabled = false;
					break;
			} //-- switch ( eState )

		} //-- SetMenuState2()

		//--------------------------------------------------------------------
		// UpdateMenuState
		//
		// Enable & Disable running of profiles based on app and current run state
		//--------------------------------------------------------------------
		protected void UpdateMenuState()
		{
			// Maps the selected profile's job to a menu state and applies it through
			// SetMenuState2.
			MenuStates eMenuState;

			// control add profile
			bool bMultiProfEnb = true;
			// An edition without multiple profiles disables New as soon as one profile exists.
			if ( !Edition2.EnbMultipleProfiles && BackupManager.Manager2.BackupProfiles.Count > 0 )
				bMultiProfEnb = false;
			this.m_pMnuNew.Enabled = bMultiProfEnb;

			// No profiles means the Initial state, which needs no selected profile.
			if ( BackupManager.Manager2.BackupProfiles.Count <= 0 )
			{
				eMenuState = MenuStates.Initial;
			}
			else
			{
				BackupProfile pProfile = BackupManager.Manager2.SelectedProfile;
				JobActions eJobMode = pProfile.JobInfo.JobAction;
				switch ( eJobMode )
				{
					case JobActions.Backup:
					case JobActions.JAT_Purge:
						BackupRunStates eState = pProfile.RunState;
						// Backup and purge jobs count as running for any run state from
						// Initializing up to but not including Max; other job actions always give
						// Idle.
						if ( eState >= BackupRunStates.Initializing && eState < BackupRunStates.Max )
							eMenuState = MenuStates.Running;
						else
							eMenuState = MenuStates.Idle;
						break;

					default:
						eMenuState = MenuStates.Idle;
						break;
				} //-- switch()
			}

			SetMenuState2( eMenuState );

		} //-- UpdateMenuState()

		#endregion Misc Panel Support

		#region Event Handlers

		protected void OnEmptyPaint( object sender, PaintEventArgs e )
		{
		}

		protected void OnProfilePanelPaint( object sender, PaintEventArgs e )
		{
			// Hands the clip rectangle to the paint method, which does not use it.
			Rectangle pRect = e.ClipRectangle;
			PaintProfilePanel2( (Panel) sender, e.Graphics, pRect );
		}

		protected void OnHostedUserPaint( object sender, PaintEventArgs e )
		{
			Rectangle pRect = e.ClipRectangle;
			PaintHostedUserPanel( (Panel) sender, e.Graphics, pRect );
		}

		//-----------------------------------------------------------
		// OnProfileMouseDown
		//
		// Select profile; right click shows gear menu, double click folds panel.
		//-----------------------------------------------------------
		protected void OnProfileMouseDown( object sender, MouseEventArgs e )
		{
			Panel pProfilePanel, pHeaderPanel;
			// The sender is the name label, the header or the details panel; the label sits two
			// levels below the profile panel, the others one level.
			if ( string.Compare( ( (Control) sender ).Name, "Label_ProfileName" ) == 0 )
			{
				pProfilePanel = (Panel) ( (Control) sender ).Parent.Parent;
				pHeaderPanel = (Panel) QGraphics.FindChildControl( pProfilePanel, "Panel_ProfileHdr" );
			}
			else
			{
				// For the details panel this variable holds the details panel itself, so the gear
				// menu opens relative to it at the click point.
				pHeaderPanel = (Panel) sender;
				pProfilePanel = (Panel) ( (Control) sender ).Parent;
			}

			// Any click selects the profile before the menu or fold action runs.
			SelectProfilePanel( pProfilePanel );

			if ( e.Button == MouseButtons.Right )
			{
				Point pPos = new Point( e.X, e.Y );
				// A right click opens the gear menu at the mouse position within the clicked area.
				m_pProfileMenu.Show( pHeaderPanel, pPos );
			}
			else if ( e.Button == MouseButtons.Left && e.Clicks == 2 )
				ToggleProfilePanel2( pProfilePanel );
		}

		protected void OnProfileOpenMouseDown( object sender, MouseEventArgs e )
		{
			// The fold icon sits in the header, so its grandparent is the profile panel.
			if ( string.Compare( ( (Control) sender ).Name, "Pic_PanelOpen", true ) == 0 )
			{
				Panel pProfilePanel = (Panel) ( (Control) sender ).Parent.Parent;
				ToggleProfilePanel2( pProfilePanel );
			}
		}

		//-----------------------------------------------------------
		// OnProfileMenuClick
		//
		// Occurs when user chooses a profile from the profiles menu.
		//-----------------------------------------------------------
		protected void OnProfileMenuClick( object sender, System.EventArgs e )
		{
			// Relies on the menu being built by RebuildProfilesMenu in manager order, so the
			// item's index is the profile's index.
			int nA = ( (MenuItem) sender ).Index;

			BackupProfile pProfile = BackupManager.Manager2.ProfileByIndex( nA );
			BackupManager.Manager2.ManualBackupRequest2( pProfile.ProfileGuid, true );

		} //-- OnProfileMenuClick()

		protected void OnToolbarClick( object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e )
		{
			// The tag holds a ToolBarButtonId value; for example Restore's tag 3 gives 2, which
			// matches Restore - 1 and calls RestoreFiles2(false).
			int iButtonCode = Convert.ToInt32( e.Button.Tag.ToString() ) - 1;
			switch ( iButtonCode )
			{
				case (int) ToolBarButtonId.Run - 1:
					RunBackup();
					break;

				case (int) ToolBarButtonId.EditProfile - 1:
					EditProfile2();
					break;

				case (int) ToolBarButtonId.Restore - 1:
					RestoreFiles2( false );
					break;

				case (int) ToolBarButtonId.EditSettings - 1:
					EditSettings2();
					break;
			} //-- switch()

		} //-- OnToolbarClick()

		//--------------------------------------------------------------------
		// OnClosing
		//
		// Intercept window close command and prompt user to terminate.
		//--------------------------------------------------------------------
		protected void OnClosing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// ConfirmExit decides whether the close proceeds; a Yes also terminates the app from
			// within the handler.
			e.Cancel = ConfirmExit();

		} //-- OnClosing()

		/// <summary>
		/// Minimizing sends the window to the tray through HideToTray; any other resize lays out
		/// the panels again.
		/// </summary>
		protected void OnResize( object sender, System.EventArgs e )
		{
			// minimize to tray
			if ( this.WindowState == FormWindowState.Minimized )
				HideToTray();
			else
				ResizeLayout();

		} //-- OnResize()

		/// <summary>
		/// Same steps as the show branch of ShowWindow, but done whatever the current window state.
		/// </summary>
		protected void RestoreFromTray( object sender, System.EventArgs e )
		{
			// Restored before it is shown, and shown without OnResize, as in ShowWindow.
			this.WindowState = FormWindowState.Normal;
			this.Resize -= new System.EventHandler( this.OnResize );
			this.Show();
			this.Resize += new System.EventHandler( this.OnResize );
			this.BringToFront();
		}

		protected string DescribeMessage( ref Message pMsg )
		{
			// Formats the message id in decimal and both parameters in hex, for example "Msg Id=16
			// lParam=0x0, wParam=0x0".
			uint uLParam = (uint) pMsg.LParam.ToInt32();
			uint uWParam = (uint) pMsg.WParam.ToInt32();
			int nMsgId = pMsg.Msg;
			return string.Format( "Msg Id={0} lParam=0x{1}, wParam=0x{2}", nMsgId.ToString(), uLParam.ToString( "X" ), uWParam.ToString( "X" ) );
		}

		#endregion Event Handlers

		#region Core Application Logic

		protected void ShowSeedToHostDialog()
		{
			// Both seeding dialogs open modally on the hosted archive path from the host settings.
			new SeedingDlg( SeedingDlg.SeedDlgMode.SDM_ToHost, Settings.CurrentSettings.HostSettings.HostedArchivePath ).ShowDialog();
		}

		protected void ShowSeedFromHostDialog()
		{
			new SeedingDlg( SeedingDlg.SeedDlgMode.SDM_FromHost, Settings.CurrentSettings.HostSettings.HostedArchivePath ).ShowDialog();
		}

		//-----------------------------------------------------------
		// CreateNewProfile
		//
		// Launch the profile wizard and add the new profile.
		//-----------------------------------------------------------
		protected void CreateNewProfile()
		{
			try
			{
				// Runs the profile wizard, saves the result through the manager and adds and
				// selects its panel.
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::CreateNewBackupProfile(): Entry." );

				BackupWizardForm pProfDlg;
				// The wizard can call ActivateLicense to apply a registration code or start a
				// trial.
				BackupWizardForm.RegCodeCallback pCB = new BackupWizardForm.RegCodeCallback( this.ActivateLicense );

				// if no profiles and no license allow edition terms
				bool bAllowTerms = false;
				// The edition terms option is offered only on a first profile with no valid
				// license.
				if ( BackupManager.Manager2.BackupProfiles.Count == 0 &&
					!License.CurLicense.IsValidLicenseDefined )
					bAllowTerms = true;

				// build default backup profile name
				string sSetDefBP = BackupProfile.GetDefaultProfileName( BackupManager.Manager2.BackupProfiles );
				pProfDlg = new BackupWizardForm( null, pCB, bAllowTerms, sSetDefBP );

				// With no profiles the wizard's profile is saved even when the dialog was not
				// accepted.
				if ( pProfDlg.ShowDialog() == DialogResult.OK || BackupManager.Manager2.BackupProfiles.Count == 0 )
				{
					// The manager's saved instance, not the wizard's, is used for the panel so the
					// panel maps to the stored profile.
					BackupProfile pProfileRef = BackupManager.Manager2.SaveProfile( pProfDlg.Profile );

					// Create panel for new profile.
					Panel pPanel = AddProfilePanel2( pProfileRef );

					// Selecting the new panel also refreshes menus for it.
					SelectProfilePanel( pPanel );

					// Resizes the window for the new panel count.
					ApplyWindowPlacement();
				} //-- if ()
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				// Other exceptions are reported with code 3052 using the dialog and log flags;
				// MyAppException is swallowed above.
				new MyAppException( 3052, "MainWdw::CreateNewBackupProfile()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Create Profile Error" );
			}

		} //-- CreateNewProfile()

		//-----------------------------------------------------------
		// EditProfile2
		//
		// Edit the selected profile in the profile wizard.
		//-----------------------------------------------------------
		protected void EditProfile2()
		{
			try
			{
				// The selected profile is edited; the assert expects it not to be running.
				BackupProfile pProfile = BackupManager.Manager2.SelectedProfile;

				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info,
					"MainWindow::EditBackupProfile(): {0}", pProfile.Title );

				Debug.Assert( ( pProfile.RunState != BackupRunStates.Running ),
					"MainWdw::EditBackupProfile()" );

				// Disabled during the edit; only the cancel branch turns it back on, as the
				// accepted branch replaces the profile.
				pProfile.Enabled = false;

				// Load a fresh copy in case the user cancels.
				BackupProfile pEditBackup = BackupProfile.Load( pProfile.Name, false );

				BackupWizardForm pProfDlg;
				BackupWizardForm.RegCodeCallback pCB = new BackupWizardForm.RegCodeCallback( this.ActivateLicense );
				// The wizard works on a freshly loaded copy, so a cancel leaves the live profile
				// unchanged.
				pProfDlg = new BackupWizardForm( pEditBackup, pCB, false, string.Empty );

				// Any result other than Cancel is taken as accepted.
				if ( pProfDlg.ShowDialog() != DialogResult.Cancel )
				{
					// The old panel is removed before the manager replaces the profile, and a new
					// panel is built for the replacement, keeping one panel per GUID.
					RemoveProfilePanel2( pProfile );

					BackupManager.Manager2.UpdateBackupProfile2( pProfile.ProfileGuid, pProfDlg.Profile );

					BackupProfile pNewProfile = BackupManager.Manager2.ProfileByGuid( pProfile.ProfileGuid );
					AddProfilePanel2( pNewProfile );
				} //-- if()
				else
				{
					// User aborted.
					pProfile.Enabled = true;
				}

				// The edited copy, the dialog and its resources are released on both paths,
				// followed by a forced collection.
				pProfDlg.Profile.Dispose();
				pProfDlg.Dispose();
				pProfDlg.Release();
				GC.Collect();
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3053, "MainWdw::EditBackupProfile()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Edit Profile Error" );
			}

		} //-- EditProfile2()

		//-----------------------------------------------------------
		// ActivateLicense
		//
		// Apply an entered registration code, or with no code offer and
		// request a trial license.
		//
		// returns: result code
		//-----------------------------------------------------------
		protected int ActivateLicense( string sRegCode )
		{
			// Returns 0 on success or when the trial offer is declined, 4912 for a rejected code,
			// 4909 when this machine has used a trial, 4910 when sign-in is refused, 4911 when the
			// trial code is rejected, or the error code of a caught exception.
			StringBuilder pSB;
			MyAppException pAppEx = null;
			int retCode = 0;
			EvalRequestDlg pEvalDlg;
			string sMsg = string.Empty;

			// A non-empty code is applied directly; null or empty starts the trial flow.
			if ( sRegCode != null && sRegCode.Length > 0 )
			{
				try
				{
					sMsg = "Invalid Registration Code";

					// The caption is set first so a failure below shows "Invalid Registration
					// Code".
					if ( !SetLicense( sRegCode, SetLicMode.SLM_UserEntry ) )
						retCode = 4912;

					return retCode;
				}
				catch ( MyAppException pEx )
				{
					pAppEx = pEx;
				}
				catch ( System.Exception pEx )
				{
					pAppEx = new MyAppException( 3047, pEx.Message, pEx );
				}

				if ( pAppEx != null )
				{
					// On an exception the error code is returned and the message is shown.
					retCode = pAppEx.ErrorCode;
					MessageBox.Show( pAppEx.Message, sMsg,
						MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			} // if()
			else
			{
				// Sign-in state is read once and used both in the pitch text and to decide whether
				// to prompt.
				bool bIsSignedIn = BackupManager.Manager2.UserSignedIn;

				// Show pitch before requesting the trial license
				pEvalDlg = new EvalRequestDlg();

				int iIdx1, iIdx2;
				pSB = new StringBuilder( 256 );
				pSB.Append( string.Format( "Would you like to try out the {0}?", Edition2.GetEditionName( Edition.EC_Pro ) ) );
				// The link starts one character after the current end, skipping the space that
				// begins " Learn More...".
				iIdx1 = pSB.Length + 1;
				pSB.Append( " Learn More..." );
				// The end is one before the new length, so the link spans twelve characters, from
				// "Learn" up to but not including the final dot.
				iIdx2 = pSB.Length - 1;
				pSB.Append( System.Environment.NewLine );
				pSB.Append( System.Environment.NewLine );
				pSB.Append( string.Format( "You will have 30 days for your evaluation, after which {0} will revert to the {1}.",
					AppEnvironment.AppName, Edition2.GetEditionName( Edition.EC_Base ) ) );
				if ( !bIsSignedIn )
				{
					pSB.Append( System.Environment.NewLine );
					pSB.AppendFormat( "You will need to {0} to obtain a trial license.", "Sign In" );
				}

				pEvalDlg.LinkLabel_Text.Text = pSB.ToString();
				// LinkArea takes a start and a length, both computed above from the builder's
				// length.
				LinkArea pArea = new LinkArea( iIdx1, ( iIdx2 - iIdx1 ) );
				pEvalDlg.LinkLabel_Text.LinkArea = pArea;
				string sLink = string.Format( "http://{0}/{1}", "www.albetec.example",
					"productcomparisonchart" );
				pEvalDlg.LinkLabel_Text.Links[0].LinkData = sLink;
				pEvalDlg.LinkLabel_Text.LinkClicked += new LinkLabelLinkClickedEventHandler( this.OnEvalLinkClicked );

				// Declining the pitch returns 0, the same as success.
				if ( pEvalDlg.ShowDialog() != DialogResult.OK )
					return 0;

				// Has this computer had an eval yet?
				if ( RegistryHelper.GetValue( "_ec" ).Length > 0 )
				{
					// A non-empty "_ec" value stops the trial request with the expired dialog and
					// code 4909.
					new EvalExpiredDlg().ShowDialog();
					return 4909;
				} // -- if ()

				// Sign in?
				if ( !bIsSignedIn && UserManager.ShowLoginDialog2( UserManager.SignInPrompt.Normal, false ) != DialogResult.OK )
				{
					// Only a user who was not signed in is prompted; a failed or cancelled sign-in
					// returns 4910.
					MessageBox.Show( "Not Signed In. Trial License Request canceled.", "License Request Error",
							 MessageBoxButtons.OK, MessageBoxIcon.Warning );
					return 4910;
				} // -- if ()

				try
				{
					string sRegCode2 = BackupManager.Manager2.GetEvalLicense2();
					// An empty trial code from the manager leaves retCode at 0; only a non-empty
					// code that SetLicense rejects gives 4911.
					if ( sRegCode2.Length > 0 && !SetLicense( sRegCode2, SetLicMode.SLM_UserEntry ) )
						retCode = 4911;

					return retCode;
				}
				catch ( MyAppException pEx )
				{
					pAppEx = pEx;
				}
				catch ( System.Exception pEx )
				{
					pAppEx = new MyAppException( 3047, pEx.Message, pEx );
				}

				if ( pAppEx != null )
				{
					retCode = pAppEx.ErrorCode;
					MessageBox.Show( pAppEx.Message, sMsg,
					 MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			} //-- else()

			return retCode;

		} //-- ActivateLicense()

		//-----------------------------------------------------------
		// StartEvaluation
		//-----------------------------------------------------------
		protected void StartEvaluation()
		{
			// Runs the trial flow of ActivateLicense and discards its result code.
			ActivateLicense( string.Empty );

		} //-- StartEvaluation()

		//--------------------------------------------------------------------
		// OnEvalLinkClicked
		//
		// web browser open event handler
		//--------------------------------------------------------------------
		protected void OnEvalLinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			try
			{
				// The link target is the LinkData set on the pitch dialog; errors opening it are
				// ignored.
				LinkOpener.OpenLink( e.Link.LinkData as string, 1 );
			}
			catch ( System.Exception )
			{
			}
		} //-- OnEvalLinkClicked()

		//--------------------------------------------------------------------
		// RunNow2
		//
		// Show the run backup dialog for the selected profile.
		//--------------------------------------------------------------------
		protected void RunNow2()
		{
			try
			{
				// The run dialog gets handlers for editing, removing and restore-only viewing of
				// the selected profile.
				new RunBackupDialog( BackupManager.Manager2.SelectedProfile, 0,
					new System.EventHandler( EditProfile ),
					new System.EventHandler( RemoveProfile ),
					new System.EventHandler( RestoreOnly ) ).ShowDialog();
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3055, "MainWdw::RunNow()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Run Backup Error" );
			}

		} //-- RunNow2()

		//--------------------------------------------------------------------
		// RemoveProfile
		//
		// Delete the selected backup profile.
		//--------------------------------------------------------------------
		protected void RemoveProfile()
		{
			try
			{
				// Deletes the selected profile after confirmation, then either opens the wizard or
				// clears the selection.
				BackupProfile pProfile = BackupManager.Manager2.SelectedProfile;

				// Answering No returns before anything changes.
				if ( MessageBox.Show( string.Concat( "Are you sure you want to delete backup profile \"", pProfile.Title, "\" ?" ),
					"Delete Backup Profile", MessageBoxButtons.YesNo ) == DialogResult.No )
					return;

				// Disable profile updates first.
				pProfile.Enabled = false;

				// The profile is disabled first, then the panel goes before the manager removes
				// the profile, so no paint can look up a removed GUID.
				RemoveProfilePanel2( pProfile );

				BackupManager.Manager2.RemoveBackupProfile( pProfile.ProfileGuid );

				// Removing the last profile opens the wizard straight away.
				if ( BackupManager.Manager2.BackupProfiles.Count == 0 )
				{
					CreateNewProfile();
				}
				else
				{
					// With profiles left, the selection is cleared and the window shrinks to the
					// new count.
					SelectProfilePanel( (Panel) null );

					ApplyWindowPlacement();
				} //-- else()
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3054, "MainWdw::RemoveBackupProfile()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Remove Profile Error" );
			}

		} //-- RemoveProfile()

		//--------------------------------------------------------------------
		// RunBackup
		//
		// Start or stop a backup of the selected profile.
		//--------------------------------------------------------------------
		protected void RunBackup()
		{
			try
			{
				// A wait cursor is shown only when the request will stop a running backup.
				if ( BackupManager.Manager2.SelectedProfile.RunState == BackupRunStates.Running )
					this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

				// The same request starts or stops the selected profile's backup, matching the run
				// button's dual role.
				BackupManager.Manager2.ManualBackupRequest2( BackupManager.Manager2.SelectedProfileGuid, false );

				// Reset to the default after the request returns; on an exception the wait cursor
				// is left as is.
				this.Cursor = System.Windows.Forms.Cursors.Default;
				UpdateMenuState();
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3055, "MainWdw::RunNow()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Run Backup Error" );
			}

		} //-- RunBackup()

		//--------------------------------------------------------------------
		// RestoreFiles2
		//
		// Show archive contents and restore selected files.
		//
		// accepts: bCheckOnly - view archive without restoring
		//--------------------------------------------------------------------
		protected void RestoreFiles2( bool bCheckOnly )
		{
			BackupProfile pProfile = null;
			try
			{
				// The profile is disabled while its archive is read and restored; the finally
				// block re-enables it even on error.
				pProfile = BackupManager.Manager2.SelectedProfile;
				pProfile.Enabled = false;
				// Restore matches no case in SetMenuState2, so menus stay as they were.
				SetMenuState2( MenuStates.Restore );

				// Reading starts only if the manager accepts the view request; otherwise it goes
				// straight to re-enabling.
				if ( BackupManager.Manager2.ViewBackupArchive( pProfile.ProfileGuid ) )
				{
					// Cancelling the read progress cancels the profile's operation and skips the
					// restore window.
					if ( new ProgressDialog( "Reading Archive", pProfile ).ShowDialog() == DialogResult.Cancel )
						pProfile.CancelOperation();
					else
					{
						// bCheckOnly opens the archive in view mode, where OK does not start a
						// restore.
						RestoreWindow pRestoreFilesDlg = new RestoreWindow(
							!bCheckOnly ? RestoreWindow.ArchiveViewMode.Restore : RestoreWindow.ArchiveViewMode.View, pProfile );

						pRestoreFilesDlg.Visible = false;
						// An archive with no root nodes shows no window.
						if ( pRestoreFilesDlg.GetRootNodeCount() > 0 )
						{
							bool bLooping = true;
							while ( bLooping )
							{
								// The same window is shown again for each round of restoring until
								// the user stops.
								DialogResult eDlgResult = pRestoreFilesDlg.ShowDialog();
								if ( !bCheckOnly && DialogResult.OK == eDlgResult )
								{
									// The request takes the nodes and options chosen in the window
									// for this profile.
									ArchiveRequestInfo pRestoreInfo = new ArchiveRequestInfo( pProfile.ProfileGuid, pRestoreFilesDlg.SelectedNodes, pRestoreFilesDlg.Options );

									BackupManager.Manager2.RestoreFiles3( pRestoreInfo );

									if ( new ProgressDialog( "Restoring", pProfile ).ShowDialog() == DialogResult.Cancel )
										pProfile.CancelOperation();

									// Yes clears the selection and loops to choose more items; No
									// ends the loop.
									if ( MessageBox.Show( string.Format( "Do you want to {0} more items?", "Restore" ),
										string.Format( "Continue {0}", "Restore" ), MessageBoxButtons.YesNo,
										MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) == DialogResult.Yes )
										pRestoreFilesDlg.RemoveAll();
									else
										bLooping = false;
								}
								else
									bLooping = false;
							}
						}
					} // else()
				}

				pProfile.Enabled = true;

				SetMenuState2( MenuStates.Idle );
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3056, "MainWdw::RestoreFiles()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Restore Error" );
			}
			finally
			{
				// Re-enables the profile even when a failure skipped the line above.
				if ( pProfile != null )
					pProfile.Enabled = true;
			}

		} //-- RestoreFiles2()

		//--------------------------------------------------------------------
		// PurgeArchive2
		//
		// Purge old versions from a profile's archive.
		//--------------------------------------------------------------------
		protected void PurgeArchive2()
		{
			BackupProfile pProfile = null;
			try
			{
				// The profile comes from the purge dialog, not from the current selection.
				PurgeDlg pPurgeDlg = new PurgeDlg();
				// MST_Purge matches no case in SetMenuState2, so menus stay until the Idle state
				// is set in finally.
				SetMenuState2( MenuStates.MST_Purge );

				if ( pPurgeDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
				{
					// pProfile is set only after OK, so the finally block re-enables a profile
					// only if one was chosen.
					pProfile = pPurgeDlg.SelectedProfile;
					pProfile.Enabled = false;

					// on manual purge use caller supplied settings
					BackupProfile pNewProfile = BackupManager.Manager2.PurgeBackupArchive( pProfile.ProfileGuid, pPurgeDlg.PurgeSettings );

					// Progress comes from the profile the manager returns for the purge, not the
					// chosen one.
					PurgeProgressDialog pProgressDlg = new PurgeProgressDialog( "Purging Archive",
						pNewProfile.JobInfo.ProgressInfo,
						new PurgeProgressDialog.PurgeProgressHandler( pNewProfile.JobInfo.ProgressHandler ) );

					if ( pProgressDlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel )
						pNewProfile.CancelOperation();

				} // -- if ()
			}
			catch ( ArchiveException pArchEx )
			{
				// Archive errors keep their own error code and show a dialog only; other errors
				// use code 6225 with dialog and log.
				new MyAppException( pArchEx.ErrorCode, string.Empty, pArchEx,
					MyAppException.ExceptionNotificationType.Dialog, "Archive Purge" );
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 6225, "MainWdw::PurgeArchive()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Archive Purge Error" );
			}
			finally
			{
				// Runs on every path, so menus always return to Idle after a purge attempt.
				SetMenuState2( MenuStates.Idle );
				if ( pProfile != null )
					pProfile.Enabled = true;
			}

		} //--- PurgeArchive2()

		//--------------------------------------------------------------------
		// EditSettings2
		//
		// Show settings dlg and apply changes.
		//--------------------------------------------------------------------
		protected void EditSettings2()
		{
			try
			{
				// Edit a copy in case the user cancels.
				Settings pUserSettings = Settings.LoadCopy();
				// The dialog edits a copy loaded from the settings file, so cancelling changes
				// nothing in Settings.CurrentSettings.
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose,
					"MainWdw::EditSettings(): Entry, loading {0}", pUserSettings.FileName );

				SettingsWindow pSettingsDlg = new SettingsWindow( pUserSettings );

				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::EditSettings(): Launch form" );
				if ( pSettingsDlg.ShowDialog() == DialogResult.OK )
				{
					// Host mode is read before applying so a change can trigger a relayout.
					bool bPrevHostMode = Settings.CurrentSettings.HostSettings.HostModeEnabled;

					// Update user name and password.
					UserManager.ApplyCredentials( pSettingsDlg.UserName, pSettingsDlg.Password, Settings.TheRememberLogin );

					// The copy is saved before ApplySettings2(true) reloads the file, so the
					// reload picks up the edits.
					pUserSettings.Save();
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose,
						"MainWdw::EditSettings(): Entry, updating {0}", pUserSettings.FileName );

					ApplySettings2( true );
					// The manager applies the host mode after the settings are reloaded.
					BackupManager.Manager2.ApplyHostMode();

					// Relayout on change of host mode.
					if ( Settings.CurrentSettings.HostSettings.HostModeEnabled != bPrevHostMode )
						ApplyWindowPlacement();
				}
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3051, "MainWdw::EditSettings()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Settings Error" );
			}

		} //-- EditSettings2()

		//--------------------------------------------------------------------
		// ViewLog2
		//
		// Open the log file in notepad.
		//--------------------------------------------------------------------
		protected void ViewLog2()
		{
			try
			{
				// Quoted, so the path reaches the editor as one argument with its separators.
				Process.Start( "notepad.exe", string.Format( "\"{0}\"", TraceLog.LogFileName ) );
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				// Errors starting the editor are reported with code 3057 as a dialog and log
				// entry.
				new MyAppException( 3057, "MainWdw::ViewLog()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "View Log Error" );
			}
		} //--- ViewLog2()

		protected void OpenHelp()
		{
			// Not wrapped in try, so an error opening help propagates to the menu handler.
			LinkOpener.OpenLink( Settings.GetDSUrl( TSWebLinkT.TSWL_Help_Menu ), 1 );
		} //--- OpenHelp()

		protected void OpenSupport()
		{
			try
			{
				// The support link comes from the branding info that RefreshUI stores.
				LinkOpener.OpenLink( m_pAccountInfo.m_pBrandingInfo.m_pSupportUrl, 1 );
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3059, "MainWdw::OnSupportClick()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "View Support Error" );
			}
		} //--- OpenSupport()

		//--------------------------------------------------------------------
		// ReloadEditionSettings2
		//
		// Reload license data and rebuild profiles and menus.
		//
		// exceptions: MyAppException
		//--------------------------------------------------------------------
		protected void ReloadEditionSettings2()
		{
			try
			{
				// Removes all panels and unloads their profiles, reloads the profiles and rebuilds
				// panels and menus for the current license.
				BackupManager.Manager2.RefreshLicenseData();

				// Remove profile panels.
				while ( m_pPanelProfileList.Controls.Count != 0 )
				{
					// Always takes the first panel; each removal shrinks the collection until it
					// is empty, as LoadProfilePanels2 requires.
					Panel pPanel = this[0];

					BackupProfile pProfile = GetPanelProfile( pPanel );
					// Disabled before its panel goes and the manager unloads it.
					pProfile.Enabled = false;

					RemoveProfilePanel2( pProfile );

					BackupManager.Manager2.UnloadProfile( pProfile.ProfileGuid );
				}

				BackupManager.Manager2.LoadBackupProfiles2();

				LoadProfilePanels2();

				// Menus are rebuilt after the profiles because edition flags decide which items
				// appear.
				SetMainMenu2();
			} //-- try()
			catch ( MyAppException )
			{
				throw;
			}
			catch ( System.Exception pEx )
			{
				throw new MyAppException( 3071, "MainWdw::ReloadEditionSettings()", pEx );
			} //--- catch()

		} //--- ReloadEditionSettings2()

		protected void ResetLicense()
		{
			// An empty key in reset mode.
			SetLicense( string.Empty, SetLicMode.SLM_Reset );

		} //--- ResetLicense()

		//--------------------------------------------------------------------
		// Register2
		//
		// Prompt the user for a reg key and update app state.
		//--------------------------------------------------------------------
		protected void Register2()
		{
			try
			{
				RegisterDlg pRegDlg = new RegisterDlg();

				if ( pRegDlg.ShowDialog() == DialogResult.OK )
				{
					string sRegKey = pRegDlg.TextBox_RegCode.Text;

					// The code from the dialog text box is applied as user entry; the result of
					// SetLicense is not checked here.
					SetLicense( sRegKey, SetLicMode.SLM_UserEntry );
				}
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3060, "MainWdw::Register()", pEx,
					MyAppException.ExceptionNotificationType.Dialog | MyAppException.ExceptionNotificationType.Log, "Registration Code Error" );
			}
		} //--- Register2()

		protected void ShowAbout()
		{
			// The dialog is disposed right after it closes.
			AboutForm pAbout = new AboutForm( m_pAccountInfo.m_pBrandingInfo );

			pAbout.ShowDialog();
			pAbout.Dispose();

		} //--- ShowAbout()

		//--------------------------------------------------------------------
		// ApplyWindowPlacement
		//
		// Size the window to the profile count and restore saved position.
		//--------------------------------------------------------------------
		protected void ApplyWindowPlacement()
		{
			// Reads the saved bounds written by TerminateApp2; a missing value leaves a default
			// rectangle with width 0, treated as nothing saved.
			QRectangle pSavedPos = default( QRectangle );
			string sPos = RegistryHelper.GetValue( "WindowPosition" );
			if ( sPos.Length != 0 )
				pSavedPos = new QRectangle( sPos );

			bool bHasSavedPos = false;
			if ( pSavedPos.Width > 0 )
				bHasSavedPos = true;

			// The snap distance is taken from UI settings.
			int iSnap = Settings.CurrentSettings.UISettings.WindowSnapDistance;

			// Profile list shows up to three panels.
			int nPanels = Math.Min( m_pPanelProfileList.Controls.Count, 3 );
			// The list height is 141 per panel, for at most three panels: five profiles give 423,
			// two give 282.
			int iListHeight = nPanels * 141;
			// A single profile outside host mode gets 70 extra pixels, so the list is 211 high.
			if ( nPanels == 1 && !Settings.CurrentSettings.HostSettings.HostModeEnabled )
				iListHeight = iListHeight + 70;

			m_pPanelProfileList.Height = iListHeight;

			// The client height sums toolbar, profile header, list, status bar and splitter.
			int iClientHeight = m_pToolBar.Height + ( m_pPanelProfiles.Height + iListHeight + ( m_pStatusBar.Height + m_pSplitHU.Height ) );
			if ( Settings.CurrentSettings.HostSettings.HostModeEnabled )
			{
				iClientHeight = m_pPanelHost.Height + iClientHeight;

				// Hosted user list shows one to four rows.
				int nHURows = Math.Max( m_pPanelHUList.Controls.Count, 1 );
				// Shows between one and four hosted user rows of 39 pixels: no users give 39, six
				// users give 156.
				int iHUHeight = Math.Min( nHURows, 4 ) * 39;
				m_pPanelHUList.Height = iHUHeight;
				iClientHeight = iHUHeight + iClientHeight;
			}

			Rectangle pBounds = this.DesktopBounds;
			Size pClientSize = this.ClientSize;
			// Adds the frame difference between window and client height to get the outer height,
			// which is capped at the work area height.
			int iWinHeight = iClientHeight - pClientSize.Height + pBounds.Height;
			Rectangle pWorkArea = SystemInformation.WorkingArea;
			pBounds.Height = Math.Min( iWinHeight, pWorkArea.Height );
			this.DesktopBounds = pBounds;

			int iWidth;
			// A saved width is used only if it is larger than the minimum width; otherwise the
			// current client width is kept.
			if ( bHasSavedPos && pSavedPos.Width > this.MinimumSize.Width )
				iWidth = pSavedPos.Width;
			else
				iWidth = this.ClientSize.Width;

			iWidth = Math.Min( iWidth, pWorkArea.Width );

			Rectangle pNewBounds = this.DesktopBounds;

			int iLeft;
			// A saved left position is kept only if the window fits to its right; otherwise the
			// window is placed against the right edge.
			if ( bHasSavedPos && pSavedPos.X + iWidth < pWorkArea.Width )
				iLeft = pSavedPos.X;
			else
				iLeft = pWorkArea.Width - iWidth;

			iLeft = Math.Max( iLeft, 0 );
			// Centered vertically: a 1040 pixel work area and a 600 pixel window give a top of
			// 220, never below 0.
			int iTop = ( pWorkArea.Height - pNewBounds.Height ) / 2;
			iTop = Math.Max( iTop, 0 );

			// Snap to screen edges.
			if ( iLeft < iSnap )
				iLeft = 0;

			// Snaps to the right edge when within the snap distance: with a 1920 work area, 500
			// width and 20 snap, a left of 1410 ends at 1910, past 1900, so left becomes 1420.
			if ( iWidth + iLeft - 1 > pWorkArea.Width - iSnap - 1 )
				iLeft = pWorkArea.Width - iWidth;

			pNewBounds.X = iLeft;
			pNewBounds.Y = iTop;
			pNewBounds.Width = iWidth;
			this.DesktopBounds = pNewBounds;

		} //-- ApplyWindowPlacement()

		protected void HideToTray()
		{
			// Both a ready tray icon and the hide on minimize setting are needed; otherwise the
			// window simply stays minimized.
			if ( Win32Call.TrayIcon.Ready && Settings.HideOnMinimize )
				ShowWindow( true );
		}

		//--------------------------------------------------------------------
		// ConfirmExit
		//
		// returns: true to cancel the close
		//--------------------------------------------------------------------
		protected bool ConfirmExit()
		{
			bool bCancel;

			if ( MessageBox.Show( "Are you sure you want to exit?", string.Format( "{0}", Settings.CurrentSettings.AppTitle ),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
			{
				bCancel = false;
				// Termination starts here, before the close is allowed to go on.
				TerminateApp2();
			}
			else
				bCancel = true;

			return bCancel;
		}

		//--------------------------------------------------------------------
		// TerminateApp2
		//
		// Stop threads and backups, save window position and exit.
		//--------------------------------------------------------------------
		protected void TerminateApp2()
		{
			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::TerminateApp()" );

			// The 3000 ms timer starts before shutdown work, so the wait below only covers
			// whatever part of it is left.
			CountdownTimer pExitTimer = new CountdownTimer( 3000d );
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

			if ( Settings.CurrentSettings.SoundsOn )
				Win32Call.QSound.PlayAppEventSound( "AppExit" );

			// The refresh thread is stopped with false before the manager shuts down, and again
			// with true after the wait.
			m_pThread.StopThread( false );
			BackupManager.Manager2.Terminate2();

			// Save window position.
			QRectangle pPos = new QRectangle( this.DesktopBounds );
			// Saved bounds are what ApplyWindowPlacement reads back at the next start.
			RegistryHelper.SetValue( new QProperty( "WindowPosition", pPos.ToString() ) );

			// Waits in 100 ms steps until at least 3000 ms have passed since TerminateApp2 began.
			while ( !pExitTimer.Done )
				Thread.Sleep( 100 );

			m_pThread.StopThread( true );

			// The tray icon is removed explicitly when it is active.
			if ( Win32Call.TrayIcon.Active )
				Win32Call.TrayIcon.Tray.RemoveIcon();

			// Application.Exit raises Closing on the open windows; the exit is already confirmed.
			this.Closing -= new System.ComponentModel.CancelEventHandler( this.OnClosing );
			Application.Exit();
		}

		//--------------------------------------------------------------------
		// UpdateApp2
		//
		// Launch the updater with the downloaded update file and exit.
		//--------------------------------------------------------------------
		protected void UpdateApp2()
		{
			try
			{
				// Launches the updater only when the manager holds an update file name and the
				// updater exists in the startup folder.
				string sUpdateFile = BackupManager.Manager2.UpdateFileName;
				if ( sUpdateFile.Length > 0 )
				{
					string sUpdater = CPath.MakeFullPath( Application.StartupPath, "TrueUpdater.exe" );
					if ( File.Exists( sUpdater ) )
					{
						TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose, "MainWdw::UpdateApp(): {0}", sUpdater );

						// Quotes around the stored name are trimmed and one pair added, so the
						// path reaches the updater as one argument.
						string sArgs = string.Format( "\"{0}\"", sUpdateFile.Trim( '"' ) );
						// The app exits only when Process.Start returns a process object.
						if ( Process.Start( sUpdater, sArgs ) != null )
							TerminateApp2();
						else
							Debug.Assert( false, "MainWdw::UpdateApp(): updater application already running." );
					}
					else
						Debug.Assert( false, "MainWdw::UpdateApp(): missing updater application." );
				}
				else
					Debug.Assert( false, "MainWdw::UpdateApp(): no update file." );
			}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 6002, "MainWdw::UpdateApp()", pEx );
			}
		}

		//-----------------------------------------------------------------------------
		// RebuildProfilesMenu
		//
		// Fill the profiles menu with the current backup profiles.
		//-----------------------------------------------------------------------------
		protected void RebuildProfilesMenu()
		{
			// Rebuilt from scratch, so item indexes always equal profile indexes.
			profilesMenu.MenuItems.Clear();

			for ( int i = 0 ; i < BackupManager.Manager2.BackupProfiles.Count ; i++ )
			{
				BackupProfile pProfile = BackupManager.Manager2.ProfileByIndex( i );
				MenuItem pMnuItem = new MenuItem( pProfile.Title );

				// Running or disabled profiles appear greyed out.
				if ( pProfile.RunState == BackupRunStates.Running || !pProfile.Enabled )
					pMnuItem.Enabled = false;

				pMnuItem.Click += new System.EventHandler( this.OnProfileMenuClick );

				profilesMenu.MenuItems.Add( pMnuItem );
			} //-- for()
		} // -- RebuildProfilesMenu()

		//-----------------------------------------------------------------------------
		// ToggleBackups
		//
		// Enable or disable all backups.
		//-----------------------------------------------------------------------------
		protected void ToggleBackups()
		{
			// Flips the global enable flag through the manager and reads it back to label the menu
			// with the next action.
			bool bEnbd = BackupProfile.BackupsEnabled;
			BackupManager.Manager2.EnableBackups( !bEnbd );

			if ( BackupProfile.BackupsEnabled )
				this.m_pMnuDisable.Text = "Disable";
			else
				this.m_pMnuDisable.Text = "Enable";
		} //- ToggleBackups()

		//-----------------------------------------------------------------------------
		// ToggleProfilePanel2
		//
		// Animate folding or unfolding the details of a profile panel.
		//-----------------------------------------------------------------------------
		protected void ToggleProfilePanel2( Panel pPanel )
		{
			// Animates the details panel between 0 and 110 pixels on the UI thread, changing the
			// outer panel by the same amount, then stores the new state in the fold icon's Tag.
			Debug.Assert( string.Compare( pPanel.Name, "Panel_Profile", true ) == 0, "ToggleProfilePanel()" );

			Control pDetailPanel = QGraphics.FindChildControl( pPanel, "Panel_ProfileDetails" );
			Control pOpenPic = QGraphics.FindChildControl( (Panel) QGraphics.FindChildControl( pPanel, "Panel_ProfileHdr" ), "Pic_PanelOpen" );

			int nOpen = Convert.ToInt32( pOpenPic.Tag.ToString() );
			// A step happens only when at least 15 ms have passed since the last one; the loop
			// sleeps 1 ms between checks.
			CountdownTimer pStepTimer = new CountdownTimer( 15u, false );

			// A nonzero tag means open, so the panel closes.
			if ( nOpen != 0 )
			{
				// close
				while ( pDetailPanel.Height > 0 )
				{
					if ( pStepTimer.Done )
					{
						// Steps of 8 pixels with a smaller last step: 110 pixels take 13 steps of
						// 8 and one of 6, and the outer panel shrinks from 141 to 31.
						int iStep = Math.Min( 8, pDetailPanel.Height );
						pDetailPanel.Height = pDetailPanel.Height - iStep;
						pPanel.Height = pPanel.Height - iStep;
						pDetailPanel.Invalidate();
						pStepTimer.RestartNow();
					}
					else
						Thread.Sleep( 1 );
				}

				nOpen = 0;
			}
			else
			{
				// open
				while ( pDetailPanel.Height < 110 )
				{
					if ( pStepTimer.Done )
					{
						// Opening mirrors closing, stopping exactly at 110.
						int iStep = Math.Min( 8, 110 - pDetailPanel.Height );
						pDetailPanel.Height = pDetailPanel.Height + iStep;
						pPanel.Height = pPanel.Height + iStep;
						pDetailPanel.Invalidate();
						pStepTimer.RestartNow();
					}
					else
						Thread.Sleep( 1 );
				}

				nOpen = 1;
			}

			// 0 or 1, read back on the next toggle.
			pOpenPic.Tag = nOpen;
		}

		#endregion Core Application Logic

		#region Event Handlers

		/// <summary>
		/// Menu and toolbar handlers below forward to the command methods and ignore sender and
		/// arguments.
		/// </summary>
		private void RunBackup( System.Object pSender, System.EventArgs pEvent )
		{
			RunBackup();
		}
		private void EditProfile( System.Object pSender, System.EventArgs pEvent )
		{
			EditProfile2();
		}
		private void EditSettings( System.Object pSender, System.EventArgs pEvent )
		{
			EditSettings2();
		}
		private void RemoveProfile( System.Object pSender, System.EventArgs pEvent )
		{
			RemoveProfile();
		}
		private void AddProfile( System.Object pSender, System.EventArgs pEvent )
		{
			CreateNewProfile();
		}
		/// <summary>
		/// The result of ConfirmExit is ignored; a Yes still terminates through TerminateApp2.
		/// </summary>
		private void CompleteAction( System.Object pSender, System.EventArgs pEvent )
		{
			ConfirmExit();
		}
		private void RunNow( System.Object pSender, System.EventArgs pEvent )
		{
			RunNow2();
		}
		private void RestoreOnly( System.Object pSender, System.EventArgs pEvent )
		{
			RestoreFiles2( true );
		}
		private void ViewLogInText( System.Object pSender, System.EventArgs pEvent )
		{
			ViewLog2();
		}
		private void HelpTopicList( System.Object pSender, System.EventArgs pEvent )
		{
			OpenHelp();
		}
		private void OpenRegCodeScreen( System.Object pSender, System.EventArgs pEvent )
		{
			Register2();
		}
		private void OpenAboutScreen( System.Object pSender, System.EventArgs pEvent )
		{
			ShowAbout();
		}
		private void RestoreFiles( System.Object pSender, System.EventArgs pEvent )
		{
			RestoreFiles2( false );
		}
		private void DisableBackup( System.Object pSender, System.EventArgs pEvent )
		{
			ToggleBackups();
		}
		private void ShowMainWindow( System.Object pSender, System.EventArgs pEvent )
		{
			ShowWindow( false );
		}
		/// <summary>
		/// The header and panel paint handlers both draw the rounded gradient frame.
		/// </summary>
		private void Header_Paint( System.Object pSender,
			System.Windows.Forms.PaintEventArgs pEventArgs )
		{
			Graphics pGraphics = pEventArgs.Graphics;

			DrawProfileFrame( (Panel) pSender, pGraphics );
		}

		private void Panel_Paint( System.Object pSender,
			System.Windows.Forms.PaintEventArgs pEventArgs )
		{
			Graphics pGraphics = pEventArgs.Graphics;

			DrawProfileFrame( (Panel) pSender, pGraphics );
		}

		/// <summary>
		/// Keeps the static WindowHandle in step with the form's current handle.
		/// </summary>
		private void UpdateWindowHandle( System.Object pSender, System.EventArgs pEventArgs )
		{
			IntPtr hWnd = this.Handle;
			MainWdw.WindowHandle = hWnd;
		}

		private void OpenSupportUrl( System.Object pSender, System.EventArgs pEvent )
		{
			OpenSupport();
		}

		private void EvalStart( System.Object pSender, System.EventArgs pEvent )
		{
			StartEvaluation();
		}

		private void SeedHost( System.Object sender, System.EventArgs e )
		{
			ShowSeedToHostDialog();
		}

		private void NewSeed( System.Object pSender, System.EventArgs pEvent )
		{
			ShowSeedFromHostDialog();
		}

		private void OpenPurgeDlg( System.Object sender, System.EventArgs e )
		{
			PurgeArchive2();
		}

		#endregion Event Handlers

		#region Timer functions UI and Main App Thread

		//--------------------------------------------------------------------
		// RefreshUI
		//
		// Refresh branding, menus, profile panels, tray icon and status bar.
		//--------------------------------------------------------------------
		private void RefreshUI()
		{
			// Counts completed steps; on failure the message names the stage, for example stage 3
			// for the tray icon.
			int nStage = 0;
			try
			{
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::RefreshUIHandler(): Entry." );

				// The account info also drives the branding check below.
				Msg_AccountInfo pMsgAcctInfo = BackupManager.Manager2.GetAccountInfo2();

				Debug.Assert( pMsgAcctInfo != null, "MainWdw::RefreshUIHandler(): missing AccountInfo." );
				Debug.Assert( pMsgAcctInfo.IsValid(), "MainWdw::RefreshUIHandler(): AccountInfo not valid." );

				nStage++;

				// Update branding on change.
				if ( m_pAccountInfo == null || !m_pAccountInfo.m_pBrandingInfo.Equals( pMsgAcctInfo.m_pBrandingInfo ) )
				{
					// The title bar and About menu are written only when their text differs.
					if ( SizeFormatter.Differs( this.Text, pMsgAcctInfo.m_pBrandingInfo.m_pTitleBar ) )
						this.Text = pMsgAcctInfo.m_pBrandingInfo.m_pTitleBar;

					string sMnuStr = string.Format( "&About {0}...", pMsgAcctInfo.m_pBrandingInfo.m_pAppTitle );

					if ( SizeFormatter.Differs( this.m_pMnuAbout.Text, sMnuStr ) )
						this.m_pMnuAbout.Text = sMnuStr;

					// Stored after the check so the next refresh compares against this branding.
					m_pAccountInfo = pMsgAcctInfo;
				}

				nStage++;

				UpdateMenuState();

				nStage++;

				// Each panel is checked through the ProfilePanel indexer and redrawn only when
				// something changed.
				for ( int i = 0 ; i < m_pPanelProfileList.Controls.Count ; i++ )
				{
					Panel pProfilePanel = this[i];

					RefreshProfilePanel( pProfilePanel );

				} //-- for()

				nStage++;

				RefreshTrayIcon2();

				nStage++;

				RefreshStatusBar2();

				nStage++;

				// A downloaded update hands over to the updater, which replaces the program. It runs
				// after this refresh, so the refresh thread is not left waiting while the exit stops it.
				if ( BackupManager.Manager2.UpdateFileName.Length > 0 )
					BeginInvoke( new MethodInvoker( UpdateApp2 ) );

			} //-- try()
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				// Errors other than MyAppException are wrapped with code 3062 and the stage number
				// and are not rethrown.
				new MyAppException( 3062,
					string.Format( "MainWdw::RefreshUIHandler(): Stage {0}", nStage.ToString() ), pEx );
			}
		} //-- RefreshUI()

		//--------------------------------------------------------------------
		// RefreshProfilePanel
		//
		// Redraw a profile panel when its state or file stats changed.
		//--------------------------------------------------------------------
		protected void RefreshProfilePanel( Panel pProfilePanel )
		{
			// Redraws only when the health or a file statistic changed, or when a running backup's
			// progress panel is still hidden.
			BackupProfile pProfile = GetPanelProfile( pProfilePanel );
			Panel pDetailPanel = (Panel) QGraphics.FindChildControl( pProfilePanel, "Panel_ProfileDetails" );
			Panel pHeaderPanel = (Panel) QGraphics.FindChildControl( pProfilePanel, "Panel_ProfileHdr" );

			// A running backup with a hidden progress panel skips the checks and redraws at once
			// so the progress area appears.
			if ( !pProfile.BackupIsRunning ||
				QGraphics.FindChildControl( pDetailPanel, "Panel_Progress" ).Visible )
			{
				JobErrorStates eHealthStatus = pProfile.GetErrorState();
				// The health icon's tag holds the last error state drawn, as PaintProfilePanel2
				// stores it.
				int nStored = Convert.ToInt32(
					QGraphics.FindChildControl( pHeaderPanel, "Pic_Health" ).Tag.ToString() );

				// health unchanged: redraw only if file stats changed
				if ( (int) eHealthStatus == nStored )
				{
					// Ids 0 to 5 are checked, stopping at the first change reported by
					// UpdateFileStatsUI with false as its last argument.
					bool bChanged = false;
					for ( int i = (int) PanelControlId.ControlId_ArchiveSize ; i < (int) PanelControlId.ControlId_Last ; i++ )
					{
						if ( UpdateFileStatsUI( pDetailPanel, (PanelControlId) i, false ) )
						{
							bChanged = true;
							break;
						}
					}

					// Nothing changed, so the panel keeps its current image.
					if ( !bChanged )
						return;
				}
			}

			RedrawProfilePanel( pProfilePanel );

		} //-- RefreshProfilePanel()

		//--------------------------------------------------------------------
		// RefreshTrayIcon2
		//--------------------------------------------------------------------
		protected void RefreshTrayIcon2()
		{
			try
			{
				// Only an active tray icon is updated.
				if ( Win32Call.TrayIcon.Active )
				{
					string sStsTxt;
					BackupProfile pProfile;
					ChangeFlags eFlags;
					JobErrorStates eErrorState;
					JobErrorStates eTmp;
					// Stays false unless some profile is enabled; with no profiles it also stays
					// false and the tray shows "Backups Disabled".
					bool bEnabled = false;
					string sAppTitle = Settings.CurrentSettings.AppTitle;

					sStsTxt = string.Empty;
					eErrorState = JobErrorStates.Ok;
					eFlags = ChangeFlags.None;

					// Profiles are combined into one flag set, one health state and one text.
					for ( int i = 0 ; i < BackupManager.Manager2.BackupProfiles.Count ; i++ )
					{
						pProfile = BackupManager.Manager2.ProfileByIndex( i );
						if ( pProfile.BackupIsRunning )
						{
							eFlags |= ChangeFlags.Running;
							// Progress is rounded down for the tray: 42.9 shows as 42%.
							int iPercent = (int) Math.Floor( (double) pProfile.JobInfo.Progress );
							string sCurrentFile = string.Empty;
							if ( pProfile.JobInfo.ProgressStr.Length > 0 )
								sCurrentFile = string.Format( "\nFile: {0}", pProfile.JobInfo.GetProgressStrWithCount( 255 ) );

							// With several running profiles, the last one in manager order sets
							// the text.
							sStsTxt = string.Format( "Running {0}: {1}% complete.{2}",
								 pProfile.Title, iPercent.ToString(), sCurrentFile );
						}

						if ( pProfile.Enabled )
							bEnabled = true;

						// Find the most severe health.
						eTmp = pProfile.GetErrorState();
						// The numerically highest error state wins as the most severe.
						if ( (int) eTmp > (int) eErrorState )
							eErrorState = eTmp;

					} //-- for()

					// With no enabled profile the Disabled flag is set and its text replaces any
					// running text.
					if ( !bEnabled )
					{
						eFlags |= ChangeFlags.Disabled;
						sStsTxt = "Backups Disabled";
					}

					if ( sStsTxt.Length == 0 && Settings.CurrentSettings.HostSettings.HostModeEnabled && ConnectionManager.HasActiveRemoteSession() )
					{
						eFlags |= ChangeFlags.HostMode;

						if ( string.Compare( sStsTxt, sAppTitle, true ) == 0 )
							sStsTxt = "Remote Computer is connected";
					} // if()

					// Being online without sign-in overrides any earlier text.
					if ( !DirectoryServices.DSManager.IsSignedIn && DirectoryServices.DSManager.IsOnline )
						sStsTxt = "Not Signed In";

					// Falls back to the app title when nothing else applies.
					if ( sStsTxt.Length == 0 )
						sStsTxt = sAppTitle;

					ProcessingStage eDSStatus = DirectoryServices.DSManager.ConnectionStatus;

					// With animation off the tip is always the app title, while the flags and
					// states are still passed.
					if ( Settings.CurrentSettings.InternalSettings.Mode_TrayIconAnimateOff )
						sStsTxt = sAppTitle;

					// When ChangeIcon fails the icon is reloaded for the window's handle.
					if ( !Win32Call.TrayIcon.Tray.ChangeIcon( (int) eFlags, (int) eErrorState,
						(int) eDSStatus, sStsTxt ) )
					{
						IntPtr hWindow = this.Handle;
						Win32Call.TrayIcon.Tray.ReloadIcon( m_hInst, (long) hWindow );

					} // --if()
				} //-- if()

			} //-- try()
			catch ( MyAppException )
			{
				throw;
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3067, "MainWdw::RefreshTrayIcon()", pEx );
			}

		} //-- RefreshTrayIcon2()

		//--------------------------------------------------------------------
		// RefreshStatusBar2
		//--------------------------------------------------------------------
		protected void RefreshStatusBar2()
		{
			try
			{
				string sLoggedInName, sLoggedInToolTip, sWhatIsMissing;
				Icon pIcon;

				// The same connection stage drives the status text, the tooltip and the status
				// icon.
				ProcessingStage eUserStatus = DirectoryServices.DSManager.ConnectionStatus;

				sLoggedInName = string.Empty;
				sLoggedInToolTip = string.Empty;
				sWhatIsMissing = string.Format( " Some {0} features will not be available.",
					Settings.CurrentSettings.AppTitle );

				// Failed or offline stages put the sign-in error and a missing features note in
				// the tooltip; unlisted stages show "Not Signed In" with an empty tooltip.
				switch ( eUserStatus )
				{
					case ProcessingStage.Connecting:
						sLoggedInName = "Connecting...";
						sLoggedInToolTip = "Connecting to AlbeTec Directory Server";
						break;

					case ProcessingStage.SignedIn:
						sLoggedInName = "Signed In";
						sLoggedInToolTip = "Connected to AlbeTec Directory Server";
						break;

					case ProcessingStage.Offline:
						sLoggedInName = "Offline";
						sLoggedInToolTip = string.Format( "{0} {1}", DirectoryServices.DSManager.SignInErrMsg, sWhatIsMissing );
						break;

					case ProcessingStage.NoSignIn:
						sLoggedInName = "No Sign In Provided";
						sLoggedInToolTip = string.Format( "{0} {1}", DirectoryServices.DSManager.SignInErrMsg, sWhatIsMissing );
						break;

					case ProcessingStage.ConnectionFailed:
						sLoggedInName = "Connection Failed";
						sLoggedInToolTip = string.Format( "{0} {1}", DirectoryServices.DSManager.SignInErrMsg, sWhatIsMissing );
						break;

					case ProcessingStage.SignInError:
						sLoggedInName = "Sign In Error";
						sLoggedInToolTip = string.Format( "{0} {1}", DirectoryServices.DSManager.SignInErrMsg, sWhatIsMissing );
						break;

					default:
						sLoggedInName = "Not Signed In";
						break;
				}

				// Each property is written only when it differs, so unchanged refreshes do not
				// repaint the status bar.
				if ( SizeFormatter.Differs( this.m_pStatusBarUserStatus.Text, sLoggedInName ) )
					this.m_pStatusBarUserStatus.Text = sLoggedInName;

				if ( SizeFormatter.Differs( this.m_pStatusBarUserStatus.ToolTipText, sLoggedInToolTip ) )
					this.m_pStatusBarUserStatus.ToolTipText = sLoggedInToolTip;

				pIcon = Win32Call.DSStsIcon.Main.GetIcon( eUserStatus );
				// The icon is compared by reference, so the same icon object is not assigned
				// again.
				if ( !ReferenceEquals( pIcon, this.m_pStatusBarUserStatus.Icon ) )
					this.m_pStatusBarUserStatus.Icon = pIcon;

				// user and machine name
				if ( UserManager.UserName.Length != 0 )
				{
					// The user and machine name appear only when a user name is known; otherwise
					// the panel keeps its previous text.
					sLoggedInName = UserManager.UserMachineName;
					if ( SizeFormatter.Differs( this.m_pUserNameStsBarPanel.Text, sLoggedInName ) )
						this.m_pUserNameStsBarPanel.Text = sLoggedInName;
				}
			}
			catch ( MyAppException pAppEx )
			{
				// MyAppException is rethrown to RefreshUI, which ignores it; other errors get code
				// 3066.
				throw pAppEx;
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3066, "MainWdw::RefreshStatusBar()", pEx );
			}
		} //--- RefreshStatusBar2()

		//--------------------------------------------------------------------
		// RefreshHostedUsers
		//
		// Rebuild the hosted users list when it changed.
		//--------------------------------------------------------------------
		protected void RefreshHostedUsers( ArrayList pHostedArchives )
		{
			try
			{
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::RefreshHostedUsersHandler(): Entry." );
				// A null list returns without touching the panels.
				if ( pHostedArchives == null )
				{
					Debug.Assert( false, "MainWdw::RefreshHostedUsersHandler()" );
					return;
				} // if ()

				if ( Settings.HostMode && m_pHostModeTitle.Text.Length == 0 )
					m_pHostModeTitle.Text = "My Hosted Users";
				else if ( m_pHostModeTitle.Text.Length > 0 )
					m_pHostModeTitle.Text = string.Empty;

				if ( m_pHostModeTitle.Text.Length == 0 )
					m_pHostModeTitle.Text = "My Hosted Backups";

				// Show HU's if enabled.
				if ( Settings.CurrentSettings.InternalSettings.Mode_HUDisplayOff )
					return;

				// If the list changed rerender whole panel.
				if ( !ReferenceEquals( m_pHostedArchives, pHostedArchives ) )
				{
					// Clear existing panels.
					while ( m_pPanelHUList.Controls.Count != 0 )
					{
						// A different list object causes a full rebuild: each old row is removed
						// and disposed, then new rows are added in list order.
						Control pListItem = m_pPanelHUList.Controls[0];
						m_pPanelHUList.Controls.RemoveAt( 0 );
						pListItem.Dispose();
					}

					for ( int i = 0 ; i < pHostedArchives.Count ; i++ )
					{
						HostedUserInfo pHostUser = (HostedUserInfo) pHostedArchives[i];

						AddHostedUser( pHostUser );

					} //-- for ()

					// Stored so the next refresh with the same list object skips the rebuild and
					// relies on row paints.
					m_pHostedArchives = pHostedArchives;

				} //-- if ()
			} //-- try{}
			catch ( MyAppException )
			{
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3063, "MainWdw::RefreshHostedUsersHandler()", pEx );
			}

		} //-- RefreshHostedUsers()

		//--------------------------------------------------------------------
		// BackgroundRefresh
		//
		// Refresh thread cycle: check status and refresh UI on the UI thread.
		//
		// returns: int exit code
		//--------------------------------------------------------------------
		protected int BackgroundRefresh()
		{
			// One refresh pass run by the TaskThread: status checks off the UI thread, then UI
			// updates marshalled onto it.
			int iThreadExitCode = 0;

			try
			{
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::ThreadMain(): Entry." );

				// A 250 ms pause at the start of each pass.
				Thread.Sleep( 250 );

				// Manager and host status checks run here, not on the UI thread.
				BackupManager.Manager2.CheckStatus();
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::ThreadMain(): Mgr->CheckStatus() complete" );
				// The directory server's caches (hosted users, machine info, host, account and version info).
				HostManager.CheckStatus2();

				// A halt request skips the UI updates and returns 0.
				if ( m_pThread.HaltRequest )
				{
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::ThreadMain(): halt request." );
					iThreadExitCode = 0;
					return iThreadExitCode;
				} //-- if()

				// BeginInvoke queues RefreshUI on the UI thread, and this thread waits up to
				// 300000 ms for it.
				IAsyncResult pResult = this.BeginInvoke( m_pRefreshUIDelgt );
				bool bDone = pResult.AsyncWaitHandle.WaitOne( 300000, false );
				// EndInvoke is called only when the wait completes; a timeout is logged as a
				// warning.
				if ( bDone )
					this.EndInvoke( pResult );
				else
					TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Warning, "MainWdw::ThreadMain(): RefreshUIHandler() timeout" );

				// Hosted users refresh only when the window is not minimized, the host manager is
				// ready and the hosted user timer has run out.
				if ( this.WindowState != FormWindowState.Minimized && HostManager.Ready && m_pRefreshHUHaltr.Done )
				{
					// Once the initial calculation is done the period grows from 15000 ms to
					// 300000 ms.
					if ( HostManager.InitialCalcDone )
						m_pRefreshHUHaltr.SetPeriod( 300000, false );

					ArrayList pHostedUsers = HostManager.GetHostedUsers2();

					object[] oParamsArray = new object[1];
					oParamsArray[0] = pHostedUsers;

					// The list is passed as the single delegate argument and handled on the UI
					// thread.
					IAsyncResult pResult2 = this.BeginInvoke( m_pRefreshHUDelgt, oParamsArray );

					bool bDone2 = pResult2.AsyncWaitHandle.WaitOne( 300000, false );
					if ( bDone2 )
						this.EndInvoke( pResult2 );
					else
						TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Warning, "MainWdw::ThreadMain(): RefreshHUHandler() timeout" );

					// Restarted after each hosted user refresh so the next one waits a full
					// period.
					m_pRefreshHUHaltr.RestartNow();
				}

				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::ThreadMain(): recycle" );

				// At most one forced collection per five minutes.
				if ( m_pRefreshHaltr.Done )
				{
					m_pRefreshHaltr.Restart();
					System.GC.Collect();
				}
			} //-- try ()
			catch ( System.Threading.ThreadAbortException )
			{
				// expected when the thread is forced to quit
			}
			catch ( MyAppException pAppEx )
			{
				// MyAppException is logged at Info level; other exceptions are wrapped with code
				// 3039; a thread abort is ignored.
				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Info, "MainWdw::ThreadMain(): App Exception {0}", pAppEx.ToString() );
			}
			catch ( System.Exception pEx )
			{
				new MyAppException( 3039, "MainWdw::ThreadMain()", pEx );
			}

			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Max, "MainWdw::ThreadMain(): Exit." );

			return iThreadExitCode;

		} //-- BackgroundRefresh()

		#endregion Timer functions UI and Main App Thread

		#region Misc Panel Controls

		//-----------------------------------------------------------
		// ProfilePanel indexer
		//-----------------------------------------------------------
		[System.Runtime.CompilerServices.IndexerName( "ProfilePanel" )]
		protected Panel this[int iIndex]
		{
			get
			{
				// The range check only asserts; an index out of range still goes to the Controls
				// indexer.
				if ( iIndex < 0 || iIndex >= this.m_pPanelProfileList.Controls.Count )
					Debug.Assert( false, "MainWdw::get_ProfilePanel(): index out of range." );

				// Children are outer profile panels, so the cast holds for panels added by
				// AddProfilePanel2.
				return (Panel) this.m_pPanelProfileList.Controls[iIndex];
			}
		}

		#endregion Misc Panel Controls
	}
}
