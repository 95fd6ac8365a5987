/*
 * Runs a step-by-step dialog that creates or edits a backup profile. The constructor wires control
 * events, stores the profile and license callback, and then InitializeWizard sets up icons, a 500
 * ms refresh timer and the schedule list before showing the first step. Next and Back move
 * CurrentStep one step at a time, and the checks for a step (registration code, edition limits,
 * destination space) can keep the user on it. The file list, destination and schedule handlers
 * write straight into the shared Profile object, and UpdateButtonStates recomputes the navigation
 * buttons after list, destination and host changes. Finish checks the title, saves user-added
 * remote hosts and copies the remaining control values into Profile before closing with OK, while
 * Cancel closes with Cancel after an optional confirmation.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using QUtils;

namespace App.Messaging
{
	/// <summary>
	/// Wizard that creates or edits a backup profile.
	/// </summary>
	internal partial class BackupWizardForm : AlbeTec.wizardform
	{
		#region Public Constants, Types and Windows Objects

		/// <summary>
		/// Receives a registration code and returns an int. OnNextClick treats a nonzero result as
		/// a rejected code and stays on the step. EnforceEditionLimits calls it with an empty
		/// string and returns its result unchanged.
		/// </summary>
		public delegate int RegCodeCallback( String pRegCode );

		/// <summary>
		/// The profile being built or edited. The handlers change it in place, and
		/// SaveSwitchSettings copies the final control values into it on Finish. When it is null at
		/// setup, IsNewProfile becomes true.
		/// </summary>
		public BackupProfile Profile;

		#endregion Public Constants, Types and Windows Objects

		#region Protected Data Members, Constants and Windows Objects
		/// <summary>
		/// Stored from the constructor argument; nothing in this class reads it.
		/// </summary>
		protected String DefaultProfileName;
		/// <summary>
		/// Called from Step0 with the typed code, and from EnforceEditionLimits for trial editions
		/// that fail their limits on a non-server OS.
		/// </summary>
		protected RegCodeCallback LicenseCallback;
		/// <summary>
		/// Icons for directory entries in the file list: FolderIcon for a folder with a parent,
		/// RootIcon for a folder without one, MissingIcon for a path not found on disk. All three
		/// are disposed in Dispose.
		/// </summary>
		protected Icon FolderIcon;
		protected Icon RootIcon;
		protected Icon MissingIcon;
		protected ArrayList PendingItems;
		protected ArrayList SkippedItems;
		/// <summary>
		/// Starting folder for the next folder-browse dialog; updated only after a folder has been
		/// added.
		/// </summary>
		protected String LastFolderPath;
		/// <summary>
		/// Fires RefreshFolderSizes on a thread-pool thread every 500 ms from setup until StopTimer
		/// runs.
		/// </summary>
		protected System.Threading.Timer RefreshTimer;
		/// <summary>
		/// Set in InitializeWizard from Profile == null. It decides whether Cancel reloads the
		/// saved profile for comparison and whether Finish can appear before the last step.
		/// </summary>
		protected bool IsNewProfile;
		/// <summary>
		/// The step the wizard opened on. The Back button is hidden while CurrentStep equals it.
		/// </summary>
		protected WizardSteps InitialStep;
		/// <summary>
		/// Compared by every navigation and step handler. A value of (WizardSteps)(-1) makes the
		/// timer callback skip its refresh.
		/// </summary>
		protected WizardSteps CurrentStep;
		/// <summary>
		/// Image-list index for the next file-list row. It only ever increases, so each row keeps
		/// the icon that was appended for it.
		/// </summary>
		protected int NextImageIndex;
		protected bool HasChanges;
		/// <summary>
		/// Kept by OnRemoteItemCheck: it goes up when a host is checked and down, never below zero,
		/// when one is unchecked. A value above zero shows the credentials button.
		/// </summary>
		protected int RemoteSelectionCount;
		protected System.Drawing.Image PreviewImage;
		/// <summary>
		/// Path of the chosen profile image; empty means no image. SaveSwitchSettings copies the
		/// file or deletes the stored one based on it.
		/// </summary>
		protected String ImagePath;
		// Made once: a new Font set on a step label counts as a change and paints the step again.
		protected static readonly Font StepBoldFont= new Font( "Tahoma", 8f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)) );
		protected static readonly Font StepRegularFont= new Font( StepBoldFont, FontStyle.Regular );

		#endregion Protected Data Members, Constants and Windows Objects

		#region Constructors and Disposer (in order of execution)
		/// <summary>
		/// Errors from setup are passed to a new MyAppException and are not rethrown, so the form
		/// is still created. The mode string is used only in the trace line.
		/// </summary>
		public BackupWizardForm( 
				BackupProfile pCopyOfProfile
			,   RegCodeCallback pLicenseRequestCallback
			,   bool ShowRegCode
			,   String pDfltProfileName
			)
		{
			try
			{
				String pMode;
				if( pCopyOfProfile == null )
				{  pMode = "New Profile";
				}
				else
				{  pMode = "Edit Profile";
				}

				TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose
					, "WizardWindow::WizardWindow(): Entry. Mode={0}."
					, pMode
				);
	
				// Handlers are attached before InitializeWizard runs, so control changes made
				// during setup, such as filling the interval list, can already raise them.
				WireEvents();
			
				//
				// Do Setup related things first
				//
				Profile = pCopyOfProfile;
				DefaultProfileName = pDfltProfileName;
				LicenseCallback = pLicenseRequestCallback;			
				// InitializeWizard needs Profile and LicenseCallback to be set first, because it
				// derives IsNewProfile and shows the first step. Asking for the registration code
				// starts the wizard at Step0; otherwise it starts at Step1.
				InitializeWizard( ShowRegCode ? WizardSteps.Step0 : WizardSteps.Step1 );
			}
			catch( Exception pE )
			{
				new MyAppException( 6101, "WizardWindow::WizardWindow()", pE );
			}
		}
		
		/// <summary>
		/// Disposes the three stock icons before the base form cleanup. Release calls this with
		/// disposing false, and the icons are still disposed in that case.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			FolderIcon.Dispose();
			RootIcon.Dispose();
			MissingIcon.Dispose();

			base.Dispose( disposing );
		}
		
		#endregion Constructors and Disposer (in order of execution)

		/// <summary>
		/// Timer callback: re-reads the size of every FolderItem in the file list and rewrites the
		/// size column only where the text differs. The total-size labels are recomputed only if at
		/// least one row changed.
		/// </summary>
		public void RefreshFolderSizes( object src )
		{
			if( !IsHandleCreated || IsDisposed )
				return;
			if( InvokeRequired )
			{
				// Timer callbacks run off the UI thread, so the call is posted back to the form's
				// thread with the same state argument. The handle and disposal check above keeps
				// this from posting to a form that has no handle yet or is already closed.
				BeginInvoke( new System.Threading.TimerCallback( RefreshFolderSizes ), src );
				return;
			}
			// Rows always have a size sub-item at index 1, because AddFileOrFolder adds one to
			// every row.
			if( CurrentStep != (WizardSteps)(-1) )
			{
				int ntItemIdx;
				bool bHasChg= false;
				for( ntItemIdx= 0; ntItemIdx < FileBrowser_FileList.Items.Count; ++ntItemIdx )
				{
					ListViewItem pListVwItem= FileBrowser_FileList.Items[ ntItemIdx ];
					
					if( pListVwItem != null )
					{
						FolderItem pFolderItem= (FolderItem)pListVwItem.Tag;					

						if( pListVwItem.SubItems[1] != null )
						{
							String pFileSize= SizeFormatter.ConvFileSizeToStr( pFolderItem.Size );
							if( !pListVwItem.SubItems[1].Text.Equals( pFileSize ))
							{
								pListVwItem.SubItems[1].Text= pFileSize;
								bHasChg= true;
							}
						}
					}
				}
				
				// Skipping the total when nothing changed avoids rewriting both labels every 500
				// ms.
				if( bHasChg )
				{	SetTotalFilesSize();
				}
			}
		}

		/// <summary>
		/// Returns how many of the fb_NumSelections new items may be added under the edition cap. A
		/// negative MaxBackupFolderCount means no cap, and the request is returned as is. Example:
		/// a cap of 5 with 3 items already in the set gives 2; a request for 4 then shows the
		/// warning and returns 2.
		/// </summary>
		private int CheckFolderLimits( int fb_NumSelections )
		{
			// Limit the number of items we can select.
			int nNumFilesFoldersAllowed= fb_NumSelections;
			int MaxBackupFolderCount= Edition2.MaxBackupFolderCount;
			if( MaxBackupFolderCount >= 0 )
			{
				int nAllowed= MaxBackupFolderCount;
				int nNumFilesFolders= Profile.SrcFiles.FileSet.ItemCount;
				// The room left is the cap minus the items already in the profile's file set, and
				// it is clamped to zero below.
				nNumFilesFoldersAllowed= nAllowed - nNumFilesFolders;
				Debug.Assert( nNumFilesFoldersAllowed >= 0, "WizardWindow::CheckFolderLimits()" );
				if( nNumFilesFoldersAllowed < 0 )
					nNumFilesFoldersAllowed= 0;

				// if nNumFilesFoldersAllowed is less than fb_NumSelections, we have to limit what was selected.
				if( nNumFilesFoldersAllowed < fb_NumSelections )
				{
					// The warning text uses the plural form only when the cap is above one.
					String pMessage;
					if( nAllowed > 1 )
						pMessage= String.Format( "This edition allows a maximum of {0} folders or files", nAllowed.ToString() );
					else
						pMessage= String.Format( "This edition allows a maximum of {0} folder or file", nAllowed.ToString() );
					MessageBox.Show( pMessage, "Edition Limitation", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}
			}

			return nNumFilesFoldersAllowed;
		}

		/// <summary>
		/// Returns 0 when the profile is within its edition limits; any other value blocks Next on
		/// Step1. For trial editions outside the limits, and not on a server OS, the license
		/// callback is called with no code and its result decides instead.
		/// </summary>
		private int EnforceEditionLimits()
		{
			int ret;
			if( Edition2.EditionCode == Edition.Trial )
			{
				ret= Profile.EnforceEditionLimits( false, false );
				// Only the non-trial path passes true as the second argument to
				// Profile.EnforceEditionLimits.
				if( ret != 0 && Win32Call.COSVersion.IsServer() == false )
				{
					ret = LicenseCallback( String.Empty );
				}
			}
			else
			{
				ret= Profile.EnforceEditionLimits( false, true );
			}

			return ret;
		}

		/// <summary>
		/// Both the file-list step label and the second total label get the same size string from
		/// the profile's file set.
		/// </summary>
		private void SetTotalFilesSize()
		{
			String pFileSizeStr= Profile.m_pSrcSettings.FileSet.GetTotalFileSizeStr();
			FileBrowser_TotalFileSizesLabel.Text= pFileSizeStr;
			FileBrowser_TotalFileSizes.Text= pFileSizeStr;
		}

		/// <summary>
		/// Swaps the destination panels to match the remote option and updates its image (2 for
		/// remote, 1 for local). HideProgressIndicator(false) is called only on the local path. The
		/// button states are then refreshed, because the Next rules for Step2 depend on the
		/// destination.
		/// </summary>
		private void UpdateBrowseWindowState()
		{
			if( IsRemoteBackup.Checked )
			{	IsRemoteBackup.ImageIndex = 2;
				
				LocalDestination_Panel.Hide();
				RemoteDestination_Panel.Show();
			}
			else
			{	IsRemoteBackup.ImageIndex = 1;
				
				LocalDestination_Panel.Show();
				RemoteDestination_Panel.Hide();
				this.HideProgressIndicator( false );
			}

			UpdateButtonStates();
		}

		/// <summary>
		/// Adds one row for an item already in the profile's file set. The row's Tag holds the
		/// FolderItem so that removal and the timer refresh can reach it. The icon is appended to
		/// the image list in the same order as NextImageIndex, which keeps the row index and the
		/// image index matched.
		/// </summary>
		private void AddFileOrFolder( FolderItem pNewFileOrFolderItem )
		{
			String newFileOrFolderPath= pNewFileOrFolderItem.FolderName;

				// Add the file/folder to the ListView control
			ListViewItem pNewSearchResultItem= new ListViewItem();
			pNewSearchResultItem.Text= pNewFileOrFolderItem.FolderName;
			// Images are never removed when rows are deleted, so indices taken from this counter
			// stay valid for the rows that remain.
			int pImgIdx= NextImageIndex++;
			pNewSearchResultItem.ImageIndex= pImgIdx;
			
									// Set the icon
			Icon pIcon;
			// Directory entries get a stock icon (missing, root or folder). File entries get the
			// icon for that file from Module.GetFileIcon, or the missing icon if the path no
			// longer exists.
			if( ((Int32)pNewFileOrFolderItem.Attributes & (Int32)FileAttributes.Directory) != 0 )
			{
				if( !Directory.Exists( newFileOrFolderPath ) )
					pIcon= MissingIcon;
				else
				{
					if( pNewFileOrFolderItem.Parent == null )
						pIcon= RootIcon;
					else
						pIcon= FolderIcon;
				}
			}
			else
			{
				if( !FileIoManager.PathExists( newFileOrFolderPath ) )
					pIcon= MissingIcon;
				else
					pIcon= Module.GetFileIcon( newFileOrFolderPath );
			}

			FileBrowser_ImageList.Images.Add( pIcon );
			pNewSearchResultItem.SubItems.Add( SizeFormatter.ConvFileSizeToStr( pNewFileOrFolderItem.Size ));
			pNewSearchResultItem.Tag= pNewFileOrFolderItem;
			
			FileBrowser_FileList.Items.Add( pNewSearchResultItem );
			UpdateButtonStates();
		}

		/// <summary>
		/// Rebuilds the remote host list from HostManager, leaving out entries whose credentials
		/// belong to this machine's user. Each row is tagged with its Msg_RemoteHost and shows the
		/// allocated space. If HostManager returns null, the current rows are left as they are.
		/// </summary>
		private ListView GetRemoteHostListView()
		{
			TraceLog.WriteSwitch( TraceLog.AppSwitch, QTraceLevel.Verbose
				, "WizardWindow::GetRemoteHostListView(): Entry"
			);

			ArrayList pRemoteHostList= HostManager.GetRemoteHostList( false );
			
			if( pRemoteHostList != null )
			{
				// Clearing drops rows typed in with Add Host (rows with a null Tag) and drops all
				// check marks.
				lv__RemoteHost.Items.Clear();

				int ntRemoteHostIdx;
				for( ntRemoteHostIdx= 0; ntRemoteHostIdx < pRemoteHostList.Count; ++ntRemoteHostIdx )
				{
					Msg_RemoteHost pRemoteHostInfo= (Msg_RemoteHost)pRemoteHostList[ ntRemoteHostIdx ];
					
					Msg_UserCredentials pTargetCONUserInfo= new Msg_UserCredentials();
					pTargetCONUserInfo.pUserName= pRemoteHostInfo.pUserName;
					pTargetCONUserInfo.pMachineName= pRemoteHostInfo.pMachineName;
					pTargetCONUserInfo.pMachineGUID= pRemoteHostInfo.MachineGuid;
						
					// The credentials object is built only to ask UserManager whether the host is
					// this machine's own user.
					if( !UserManager.IsThisMachineUser( pTargetCONUserInfo ) )
					{
							// Add this host to the list box
						ListViewItem pRemoteHostItem= new ListViewItem( pRemoteHostInfo.FullHostName );
						pRemoteHostItem.Tag= pRemoteHostInfo;

						pRemoteHostItem.SubItems.Add( SizeFormatter.ConvFileSizeToStr( pRemoteHostInfo.SpaceAllocated ));

						lv__RemoteHost.Items.Add( pRemoteHostItem );
					}
				}
			}

			return lv__RemoteHost;
		}
		
		/// <summary>
		/// Saves host names the user typed in during this session, which are the rows whose Tag is
		/// null. It works on a loaded copy of the settings and writes that copy only if at least
		/// one such host was found.
		/// </summary>
		private void SaveRemoteHosts()
		{
			Settings pSettings= Settings.LoadCopy();

			// When no new host is found, the copy is not saved, so this clearing reaches the
			// stored settings only together with new entries.
			pSettings.HostSettings.OtherRemoteHosts.Clear();

			bool bHasUnsavedHosts= false;
			try
			{	// Now iterate through the new hosts that are in the list view control and re-save the list.
				foreach( ListViewItem pTempItem in lv__RemoteHost.Items )
				{	// If this item is new (was added during this session and not from the settings file)
					// then we have to add it to the settings object.
					if( pTempItem.Tag == null )
					{	pSettings.HostSettings.OtherRemoteHosts.Add( pTempItem.Text );
						bHasUnsavedHosts= true;
					}
				}
			}
			catch( InvalidOperationException pE )
			{
				new MyAppException( 3041, "WizardWindow::SaveRemoteHosts()", pE );
			}

			if( bHasUnsavedHosts )
				pSettings.Save();
		}

		/// <summary>
		/// Trims the title and writes it back into the text box before asking the profile whether
		/// it is valid. This runs every time the button states are refreshed through IsStepComplete
		/// or on the last step.
		/// </summary>
		private Boolean ValidateTitle()
		{
			String txtProfileTitle= ProfileTitle.Text.Trim();
			ProfileTitle.Text= txtProfileTitle;
			return ( Profile.ValidateTitle( txtProfileTitle ) );
		}
		
		/// <summary>
		/// For a local zip backup whose TotalSize is above the fixed threshold, offers to switch to
		/// Native format and refreshes the archive name if the user accepts.
		/// </summary>
		private Boolean ShowZipSizeWarningMessage()
		{
			if( (Profile.IsLocalBackup)
				&& (Profile.DestSettings.ArchiveTypeCode == ArchiveTypes.Zip)
				&& (Profile.TotalSize > 1.073741824e+10) )
			{
				if( MessageBox.Show("The backup exceeds the maximum recommended size for zip format. Do you want to backup using Native format instead?",
					"Exceeded Maximum Recommended Zip Archive Size",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
				{
					Profile.DestSettings.ArchiveTypeCode= ArchiveTypes.Native;
					
					RefreshArchiveName();
				}
			}

			// Returns true in every case; OnNextClick calls it without using the result.
			return true;
		}

		/// <summary>
		/// Step2 checks for a local destination; remote backups pass straight through. The
		/// removable-media question is asked only while the profile's setting is still Undefined,
		/// so each answer is kept and the question is not repeated.
		/// </summary>
		private Boolean DestFolderChecks()
		{
			if( Profile.IsLocalBackup )
			{
				String dest= FullArchiveFolderName.Text;

				if( CPath.IsRemovableMedia( dest, true )
					&& Profile.Sched.ActivateOnMediaInsertState == QUtils.TriStates.Undefined )
				{
					// it's a removable device so ask user if they want to set the profile to Activate On Media Insert by default.
					if( MessageBox.Show( String.Format( "{0} can run a backup automatically when the destination device is connected. Would you like to set this profile to run whenever this device is connected?", AppEnvironment.AppName )
						, "Removable Destination Media Detected"
						, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes )
					{
						Profile.Sched.ActivateOnMediaInsertState= QUtils.TriStates.True;
					}
					else
					{
						Profile.Sched.ActivateOnMediaInsertState= QUtils.TriStates.False;
					}
				}

				// perform the sufficient space check now, instead of during backup
				long dirsize= Win32Call.DiskManagement.GetDiskFree( dest );

				// A negative free-space value is treated as a missing destination. Example: 500 MB
				// free for an 800 MB backup shows a warning but still returns true, while -1 shows
				// an error and returns false, which keeps the wizard on Step2.
				if( dirsize <= Profile.TotalSize )
				{
					if( dirsize >= 0 )
					{
						MessageBox.Show( String.Format( "There may be insufficient space on the selected destination. Please make sure you have {0} available.", SizeFormatter.ConvFileSizeToStr( Profile.TotalSize ) )
							, "Insufficient Drive Space Available"
							, MessageBoxButtons.OK, MessageBoxIcon.Warning );
					}
					else
					{
						MessageBox.Show( "The location you specified cannot be found or is unavailable. If this is removable media, please make sure the device is connected.", "Folder Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error );
						return false;
					}
				}
				
				// The free-space label is updated only when a real size came back.
				if( dirsize >= 0 )
					lbl_FreeSpaceValText.Text= SizeFormatter.ConvFileSizeToStr( dirsize );
			}

			return true;
		}
			
		/// <summary>
		/// Copies the switch, schedule, title, description and image choices from the controls into
		/// Profile; Finish calls it just before closing. The local archive path is taken from the
		/// text box only when local backup is checked.
		/// </summary>
		private void SaveSwitchSettings()
		{
			Profile.SrcFiles.FileSet.SkipAttributes= Profile.SrcFiles.GetSkipAttributes();

			Profile.IsLocalBackup= IsLocalBackup.Checked;
			if( IsLocalBackup.Checked )
			{
				Profile.DestSettings.ArchiveFullName= FullArchiveFolderName.Text;
			}

			Profile.IsManualBackup= piManualBackup.Checked;
			
			// The interval is stored as a string, and the Week and Month tests below compare
			// against those strings.
			AlbeTec.Schedule.ScheduleIntervals pInterval= SelectedScheduleInterval();

			Profile.Sched.Interval= AlbeTec.Schedule.GetIntervalStr( pInterval );
			
			DateTime pTime= ScheduledTime.Value;
			Profile.Sched.Time= AlbeTec.Schedule.GetScheduleTimeStr( pTime );

			// By default use no offset.
			Profile.Sched.IntervalOffset= "None";
			Decimal SelectedInterval;
			SelectedInterval= NumberOfBackupsToSkip.Value;
			// The spinner counts runs, and the stored value is one less. Example: a value of 1
			// stores SkipInterval 0.
			Profile.Sched.SkipInterval= Convert.ToInt32( SelectedInterval ) - 1;
			// DayCode is a bit vector of the scheduled days.
			ulong ulDayCode= 0;

			// Weekly schedules OR the checked days into the bit vector, and Sunday is forced when
			// none is checked. Monthly schedules store one day. Other intervals leave DayCode as
			// it was.
			if( Profile.Sched.Interval.Equals( "Week" ))
			{	if( cbSun.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Sunday );
				if( cbMon.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Monday );
				if( cbTue.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Tuesday );
				if( cbWed.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Wednesday );
				if( cbThu.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Thursday );
				if( cbFri.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Friday );
				if( cbSat.Checked == true )	ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Saturday );

					// Don't allow the user to not have any days selected, in this case force sunday
				if( !AlbeTec.Schedule.DayOfWeekIsSet( ulDayCode ))
				{		ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Sunday );
				}
				Profile.Sched.DayCode= ulDayCode;
			}
			else if( Profile.Sched.Interval.Equals( "Month" ) )
			{
				Decimal d;
				d= DayNumOfMonthTime.Value;
				// The spinner's day number is cast straight to ScheduleDays, so day N maps to the
				// ScheduleDays value N.
				AlbeTec.Schedule.ScheduleDays pScheduledDay= (AlbeTec.Schedule.ScheduleDays)Convert.ToInt32( d );

				ulDayCode= AlbeTec.Schedule.MakeDayCode( (ulong)0, pScheduledDay );
				
				Profile.Sched.DayCode= ulDayCode;
			}
			
			Profile.Title= ProfileTitle.Text;
			Profile.Description= LongDesc.Text;

			// Profile.Title was set just above, so the target file name and the delete both use
			// the new title. The target path is built from the profile folder, the title and the
			// chosen image's extension.
			if ( ImagePath.Length > 0 )
			{
				string pNewImageFile;
				// make sure that the image file name is the same as the displayed profile name.
				pNewImageFile= Profile.Title;
				pNewImageFile= CPath.SetFileName( BackupProfile.GetProfileFolder(), pNewImageFile );

				String pExt= System.IO.Path.GetExtension( ImagePath );
				pNewImageFile= CPath.SetExt( pNewImageFile, pExt );

				// If the file names don't match then update the image file so that it does.
				if ( String.Compare( ImagePath, pNewImageFile ) != 0 )
				{
					// Any stored image for this title is removed first, and then the chosen file
					// is copied to the target. The copy is skipped when the chosen file already is
					// the target, compared case-sensitively.
					BackupProfile.DeleteProfileImageFile( Profile.Title );
						
					// Copy the current file to match the profile.
					FileIoManager.CopyFile( ImagePath, pNewImageFile );
				}
			}
			else
			{   // Delete the image file if it exists.
				BackupProfile.DeleteProfileImageFile( Profile.Title );
			}
		}

		/// <summary>
		/// Checks the weekday boxes whose bits are set, with Sunday used when no weekday bit is
		/// set. Boxes are only ever checked here, never cleared, so earlier checks remain.
		/// </summary>
		private void LoadWeekDaySettings()
		{
			ulong ulDayCode= Profile.Sched.DayCode;

				// Don't allow the user to not have any days selected, in this case force sunday
			if( !AlbeTec.Schedule.DayOfWeekIsSet( ulDayCode ))
			{		ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Sunday );				
			}
			
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Sunday ))
			{		cbSun.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Monday ))
			{		cbMon.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Tuesday ))
			{		cbTue.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Wednesday ))
			{		cbWed.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Thursday ))
			{		cbThu.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Friday ))
			{		cbFri.Checked= true;
			}
			if( AlbeTec.Schedule.DayIsSet( ulDayCode, AlbeTec.Schedule.ScheduleDays.Saturday ))
			{		cbSat.Checked= true;
			}
		}

		/// <summary>
		/// Shows the stored day of the month in the spinner, using Day1 when no month day is set.
		/// </summary>
		private void LoadMonthDaySettings()
		{
			ulong ulDayCode= Profile.Sched.DayCode;

				// Don't allow the user to not have any day selected, in this case force the first day
			if( !AlbeTec.Schedule.DayOfMonthIsSet( ulDayCode ))
			{		ulDayCode= AlbeTec.Schedule.MakeDayCode( ulDayCode, AlbeTec.Schedule.ScheduleDays.Day1 );
			}

			Decimal d;
			d= new Decimal( AlbeTec.Schedule.GetDayOfMonth( ulDayCode ));
			DayNumOfMonthTime.Value= d;
		}
			
		/// <summary>
		/// The combo items are added in the order Hourly, Daily, Weekly, Monthly. Adding 1 maps
		/// index 2 (Weekly) to enum value 3, and no selection (-1) maps to 0. Reordering the items
		/// would break this mapping.
		/// </summary>
		private AlbeTec.Schedule.ScheduleIntervals SelectedScheduleInterval()
		{
			// +1 because schedule intervals are not zero based
			return (AlbeTec.Schedule.ScheduleIntervals)( ScheduleIntervals.SelectedIndex + 1 );
		}

		/// <summary>
		/// Releases any previous preview before loading a new one. The thumbnail is scaled to fit
		/// the picture box size and assigned directly to it.
		/// </summary>
		private void DrawProfileThumbnailImg()
		{
			if ( PreviewImage != null )
			{
				ProfileImage.Image= null;
				PreviewImage.Dispose();
				PreviewImage= null;
			}

			// Try to get the profile image
			if ( ImagePath.Length > 0 )
			{
				System.Drawing.Image img;
				Size newSize= new Size( ProfileImage.Width, ProfileImage.Height );

				img = QGraphics.GetThumbnailImg( ImagePath, newSize, QGraphics.ScaleFactorMode.Fit );
				ProfileImage.Image= img;
			}
		}

		/// <summary>
		/// OnIntervalChanged is attached to both the committed selection and the index change. All
		/// four advanced-settings links share one handler, which receives CurrentStep.
		/// </summary>
		protected void WireEvents()
		{
			btn__Next.Click += new EventHandler( OnNextClick );
			btn__Cancel.Click += new EventHandler( OnCancelClick );
			btn__Back.Click += new EventHandler( OnBackClick );
			piScheduledBackup.CheckedChanged += new EventHandler( OnManualChanged );
			ScheduleIntervals.SelectionChangeCommitted += new EventHandler( OnIntervalChanged );
			ScheduleIntervals.SelectedIndexChanged += new EventHandler( OnIntervalChanged );
			ScheduledTime.ValueChanged += new EventHandler( OnScheduleValueChanged );
			FileBrowser_FileList.KeyDown += new KeyEventHandler( OnListKeyDown );
			FileBrowser_FileList.SelectedIndexChanged += new EventHandler( OnSelectionChanged );
			FileBrowser_FileList.DragEnter += new DragEventHandler( OnDragEnter );
			FileBrowser_FileList.DragDrop += new DragEventHandler( OnDragDrop );
			Button_Panel.Paint += new PaintEventHandler( PaintButtonBackground );
			Stepflow_Step1.Paint += new PaintEventHandler( PaintStepLabel );
			Stepflow_Step2.Paint += new PaintEventHandler( PaintStepLabel );
			Stepflow_Step3.Paint += new PaintEventHandler( PaintStepLabel );
			Stepflow_Step4.Paint += new PaintEventHandler( PaintStepLabel );
			FileBrowser_AddFolder.Click += new EventHandler( OnAddFolderClick );
			AdvSettings_Link1.Click += new EventHandler( OnAdvancedSettingsClick );
			FileBrowser_RemoveItems.Click += new EventHandler( OnRemoveSelectedClick );
			FileBrowser_AddFiles.Click += new EventHandler( OnAddFilesClick );
			IsLocalBackup.CheckedChanged += new EventHandler( OnLocalCheckedChanged );
			FullArchiveFolderName.TextChanged += new EventHandler( OnArchiveFolderTextChanged );
			IsRemoteBackup.Click += new EventHandler( OnRemoteToggleClick );
			IsRemoteBackup.CheckedChanged += new EventHandler( OnRemoteCheckedChanged );
			btn_SelectArchiveFolder.Click += new EventHandler( OnBrowseDestinationClick );
			btn_ToggleAdvanced.Click += new EventHandler( OnToggleAdvancedClick );
			btn_AddHost.Click += new EventHandler( OnAddHostClick );
			lv__RemoteHost.SelectedIndexChanged += new EventHandler( OnRemoteSelectionChanged );
			lv__RemoteHost.ItemCheck += new ItemCheckEventHandler( OnRemoteItemCheck );
			m_RemoteHostReset.Click += new EventHandler( OnRemoteCredentialsClick );
			AdvSettings_Link2.Click += new EventHandler( OnAdvancedSettingsClick );
			AdvSettings_Link3.Click += new EventHandler( OnAdvancedSettingsClick );
			ProfileTitle.TextChanged += new EventHandler( OnTitleTextChanged );
			AdvSettings_Link4.Click += new EventHandler( OnAdvancedSettingsClick );
			btn__Finish.Click += new EventHandler( OnFinishClick );
			btn_ChooseImage.Click += new EventHandler( OnChooseImageClick );
		}

		/// <summary>
		/// Resets per-session state and starts the refresh timer before showing the first step.
		/// Because RefreshFolderSizes returns until the handle exists, the timer can start before
		/// the form is shown.
		/// </summary>
		protected void InitializeWizard( WizardSteps firstStepToShow )
		{
			ImagePath= string.Empty;

			// The apartment check only asserts in debug builds; dialogs such as the folder browser
			// expect an STA thread.
			if( Thread.CurrentThread.GetApartmentState() != ApartmentState.STA )
			{
				ApartmentState pAptState= Thread.CurrentThread.GetApartmentState();
				Debug.Assert( false, String.Format( "WizardWindow::Setup(): apt state={0}", pAptState.ToString() ));
			}

			Label pLabel= null;
			int ntLabelIdx;
			// Every step label gets the same Name. PaintStepLabel then finds the label inside each
			// step panel by that name.
			for( ntLabelIdx= 0; ntLabelIdx < 4; ++ntLabelIdx )
			{	switch( ntLabelIdx )
				{	case 0: pLabel= Stepflow_Step1Label; break;
					case 1: pLabel= Stepflow_Step2Label; break;
					case 2: pLabel= Stepflow_Step3Label; break;
					case 3: pLabel= Stepflow_Step4Label; break;
					default:
						Debug.Assert( false, "WizardWindow::Setup()" );
						break;
				}
				// Assign the label name as a unique value for easy access to the object later on.
				pLabel.Name= "Label_StepFlow";
			}

			// PaintStepLabel reads these tags back through Convert.ToInt32 to tell whether its
			// panel is the current step.
			Stepflow_Step1.Tag= WizardSteps.Step1;
			Stepflow_Step2.Tag= WizardSteps.Step2;
			Stepflow_Step3.Tag= WizardSteps.Step3;
			Stepflow_Step4.Tag= WizardSteps.Step4;

			NextImageIndex= 0;
			LastFolderPath= string.Empty;

			FolderIcon= Module.GetStockIcon( 3 );
			RootIcon= Module.GetStockIcon( 8 );
			MissingIcon= Module.GetStockIcon( 10 );

			TimeSpan pUITmrPeriod= new TimeSpan( 0, 0, 0, 0, 500 );
			TimeSpan pWaitTime;
			pWaitTime= new TimeSpan( 0, 0, 0, 0, 0 );
			// Due time zero makes the first refresh fire at once, and the timer then repeats every
			// 500 ms.
			RefreshTimer= new System.Threading.Timer( new System.Threading.TimerCallback( RefreshFolderSizes ), null, pWaitTime, pUITmrPeriod );
				
			IsLocalBackup.FlatStyle= FlatStyle.Standard;
			IsRemoteBackup.FlatStyle= FlatStyle.Standard;
			RemoteSelectionCount= 0;
			m_RemoteHostReset.Visible= false;
			RemoteHostStatus.Visible= false;
			
			FullArchiveFolderName.Text= ArchiveSettings.GetDfltArchiveFolder();
			ProfileName.Text= "Storage Quota";
			
			// Setup Schedule Intervals
			object[] scheduleItems = {
									  "Hourly",
									  "Daily",
									  "Weekly",
									  "Monthly"
								  };
			ScheduleIntervals.Items.Clear();
			ScheduleIntervals.Items.AddRange( scheduleItems );

			// IsNewProfile must be set before ShowStep, because the button rules it drives run
			// when the first step is shown.
			IsNewProfile= Profile == null;
			HasChanges= false;

			// CurrentStep starts at Step0 so that state read before ShowStep updates it holds a
			// defined value.
			CurrentStep= WizardSteps.Step0;
			InitialStep= firstStepToShow;
			ShowStep( firstStepToShow );
		}

		/// <summary>
		/// Due time 0 with period -1 runs the callback once more right away and then disables the
		/// timer. The handle and disposal check in RefreshFolderSizes covers that last call if it
		/// arrives after Close.
		/// </summary>
		protected void StopTimer()
		{
			RefreshTimer.Change( 0, -1 );
		}

		/// <summary>
		/// Passes every message to the base window procedure unchanged.
		/// </summary>
		protected override void WndProc( ref Message m )
		{
			base.WndProc( ref m );
		}

		/// <summary>
		/// For an existing profile, the saved copy is reloaded from disk and compared with the
		/// edited Profile. Equal copies close without asking. New profiles, and edited ones that
		/// differ, ask first, and any answer other than No closes with Cancel.
		/// </summary>
		protected void OnCancelClick( object sender, System.EventArgs e )
		{
			String strTitle;
			BackupProfile pCurrentProfileInfo= null;
			
			if( !IsNewProfile )
			{
				strTitle= BackupProfile.GetProfileFullFileName( Profile.Title );
				pCurrentProfileInfo= BackupProfile.Load( strTitle, false );
			}

			// The short-circuit means the message box appears only when the profile is new or has
			// differences.
			if(( !IsNewProfile && pCurrentProfileInfo.Equals( Profile, true ))
				|| (MessageBox.Show("Backup profile will not be saved. Are you sure you want to cancel?",
				"Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No))
			{
				StopTimer();
			
				DialogResult = DialogResult.Cancel;
				Close();
			}	
		}

		/// <summary>
		/// Runs the check for the current step; the wizard moves forward only when bGoToNextStep
		/// stays true. Step0 passes when the code is empty or the callback returns 0. Step1 needs
		/// the edition limits to pass. Step2 needs the destination checks. Step3 moves on with no
		/// check.
		/// </summary>
		protected void OnNextClick( object sender, System.EventArgs e )
		{
			bool bGoToNextStep= true;

			if( CurrentStep == WizardSteps.Step0 )
			{
				// The text is trimmed nowhere, so a code made only of spaces still goes to the
				// callback.
				String pRegCode= TextBox_RegCode.Text;

				// this should set the global edition setting correctly
				if(( pRegCode != null )&&( pRegCode.Length > 0 )&&( LicenseCallback( pRegCode ) != 0 ))
					bGoToNextStep= false;
			}
			else if( CurrentStep == WizardSteps.Step1 )
			{
				if( EnforceEditionLimits() != 0 )
					bGoToNextStep= false;
			}
			else if( CurrentStep == WizardSteps.Step2 )
			{
				// The zip-size prompt may switch the archive type before the space check runs.
				ShowZipSizeWarningMessage();
				if( DestFolderChecks() == false )
					bGoToNextStep= false;
				else
					HideProgressIndicator( false );
			}
			else if( CurrentStep == WizardSteps.Step4 )
			{
				Debug.Assert( false, "WizardWindow::nextbutton_Click()" );
			}
			else if( CurrentStep != WizardSteps.Step3 )
			{
				Debug.Assert( false, "WizardWindow::nextbutton_Click(): Unknown state" );
				bGoToNextStep= false;
			}

			if( bGoToNextStep )
			{
				// Steps advance by the enum's integer value plus one, so the WizardSteps values
				// must be consecutive.
				ShowStep( (WizardSteps)( (int)CurrentStep + 1 ) );
			}
		}
		
		/// <summary>
		/// Step3 and Step4 step straight back. Step2 calls HideProgressIndicator(false) first.
		/// Step1 goes back to Step0. Any other step does nothing.
		/// </summary>
		protected void OnBackClick( object sender, System.EventArgs e )
		{
			if( CurrentStep != WizardSteps.Step4 && CurrentStep != WizardSteps.Step3 )
			{
				if( CurrentStep == WizardSteps.Step2 )
				{
					HideProgressIndicator( false );
				}
				else if ( CurrentStep != WizardSteps.Step1 )
				{
					return;
				}
			}
			
			ShowStep( (WizardSteps)( (int)CurrentStep - 1 ));
		}

		/// <summary>
		/// An invalid title only shows an error and leaves the dialog open. Otherwise the
		/// temp-space check runs, remote hosts and control values are saved, the timer is stopped,
		/// and the dialog closes with OK.
		/// </summary>
		protected void OnFinishClick( object sender, System.EventArgs e )
		{
			if( !ValidateTitle() )
			{
				MessageBox.Show( "Profile name is invalid, please correct."
					, "Invalid Profile Name"
					, MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
			else
			{
				try
				{
					long lMinSpaceRequired= Profile.SrcFiles.FileSet.LargestFileSize;
					// The required temp space is the largest source file plus DfltBlockOverhead
					// times that size. Example: a 100 MB largest file with an overhead of 0.1
					// needs 110 MB.
					lMinSpaceRequired= lMinSpaceRequired + (long)( HostFile.DfltBlockOverhead * lMinSpaceRequired );
					FileIoManager.CheckDiskSpace(
						  Settings.CurrentSettings.SystemSettings.GetEffectiveTmpDir()
						, lMinSpaceRequired
						, 6102
						, true
						);
				}
				catch( MyAppException pE )
				{
					// Only MyAppException is caught here; the warning is shown and Finish goes on
					// saving and closing.
					MessageBox.Show( String.Format( "{0} Please free up additional {1} prior to running your {2}."
						, pE.Message, "temporary disk space", "backup" )
						, "System Readiness Check"
						, MessageBoxButtons.OK, MessageBoxIcon.Warning );
				}

				SaveRemoteHosts();

				Debug.Assert( Profile.RunState != BackupRunStates.Running, "WizardWindow::FinishButton_Click(): backup is running" );

				// Must run before Close, because the caller reads Profile after the dialog returns
				// OK.
				SaveSwitchSettings();
				
				StopTimer();

				DialogResult= DialogResult.OK;
				Close();
			}
		}

		protected bool IsStepComplete()
		{
			// All four conditions must hold: at least one source item, edition limits met, a
			// destination name, and a valid title. The title is checked last, so the text box is
			// trimmed only when the first three pass.
			bool bReturn= false;
			
			// User has at least one selection
			if(( FileBrowser_FileList.Items.Count != 0 )
				// Profile is OK based on the edition
				&& ( Profile.EnforceEditionLimits( false, false ) == 0 )
				&& ( Profile.DestSettings.ArchiveFullName.Length != 0 )
				// Title is OK
				&& ( ValidateTitle() )
				)
				bReturn= true;

			return bReturn;
		}

		/// <summary>
		/// Sets Next, Back, Finish and the credentials button for CurrentStep. Finish depends on
		/// the step's numeric value: below 4, it is hidden for new profiles and shown for edits
		/// only when IsStepComplete holds; from 4 on, it follows the title check alone.
		/// </summary>
		protected void UpdateButtonStates()
		{
			switch( CurrentStep )
			{
				case WizardSteps.Step0:
					btn__Next.Show();
					btn__Next.Enabled= true;
					// Back is hidden on whichever step the wizard opened on, so the user cannot go
					// behind the initial step.
					if( CurrentStep == InitialStep )
						btn__Back.Hide();
					else
						btn__Back.Show();
				break;

				case WizardSteps.Step1:
					btn__Next.Show();
					if( FileBrowser_FileList.Items.Count > 0 )
					{	btn__Next.Enabled= true;				
					}
					else
					{	btn__Next.Enabled= false;				
					}
					if( CurrentStep == InitialStep )
						btn__Back.Hide();
					else
						btn__Back.Show();
				break;

				case WizardSteps.Step2:
					btn__Next.Show();
					if( Profile.IsLocalBackup )
					{
						// A local destination needs text in the path box; a remote one needs the
						// archive name that was set from the checked host.
						btn__Next.Enabled= ( FullArchiveFolderName.Text.Length > 0 );
					}
					else if( Profile.DestSettings.ArchiveFullName.Length > 0 )
					{
						btn__Next.Enabled= true;
					}
					else
						btn__Next.Enabled= false;

					btn__Back.Show();
					
						// Disable the local/remote options that are not allowed by the current edition level.
					if( Edition2.EnbLocalBackup )
						IsLocalBackup.Enabled= true;
					else
						IsLocalBackup.Enabled= false;
					// The destination options are enabled only as the current edition allows.
					IsRemoteBackup.Enabled= Edition2.EnbRemoteBackup;
				break;

				case WizardSteps.Step3:
					btn__Next.Enabled= true;
					btn__Next.Show();
					btn__Back.Show();
				break;

				case WizardSteps.Step4:
					btn__Next.Hide();
					btn__Back.Show();
				break;

				default:
					Debug.Assert( false, "WizardWindow::SetButtonState()" );
				break;
			}
			
			if ( (int)(CurrentStep) < 4 )
			{	if( IsNewProfile )
				{
					btn__Finish.Hide();
				}
				else
				{	if( IsStepComplete() == true )
						btn__Finish.Show();
					else
						btn__Finish.Hide();
				}
			}
			else
			{	
				if ( ValidateTitle() )
				{
					btn__Finish.Show();
				}
				else
				{
					btn__Finish.Hide();
				}
			}

			// The credentials test button is shown only while at least one remote host is counted
			// as checked.
			if( RemoteSelectionCount > 0 )
			{
				m_RemoteHostReset.Visible = true;
				m_RemoteHostReset.Enabled = true;
			}
			else
			{
				m_RemoteHostReset.Visible = false;
				m_RemoteHostReset.Enabled = false;
			}
		}

		protected void OnRemoteToggleClick( object sender, System.EventArgs e )
		{
			UpdateBrowseWindowState();
		}

		/// <summary>
		/// Adds the files picked in the dialog, capped by CheckFolderLimits. The loop takes only
		/// the first allowed names in dialog order, and names already in the set still use up one
		/// of those places. The totals are refreshed even when the dialog is cancelled.
		/// </summary>
		protected void OnAddFilesClick( object sender, System.EventArgs e )
		{
			if( dlgOpenFile.ShowDialog() == DialogResult.OK )
			{
				// Limit the number of items we can select.
				int nNumFilesFolders= dlgOpenFile.FileNames.Length;
				int nNumFilesFoldersAllowed= Math.Min( CheckFolderLimits( nNumFilesFolders ), nNumFilesFolders );

				int ntItemIdx;
				for( ntItemIdx= 0; ntItemIdx < nNumFilesFoldersAllowed; ++ntItemIdx )
				{
					String pNewFileOrFolderPath= dlgOpenFile.FileNames[ ntItemIdx ];
					CFileSet pFileSet= Profile.SrcFiles.FileSet;
					if( pFileSet.ContainsContainsFileOrFolder( pNewFileOrFolderPath ) )
						continue;

					int pItemIdx= pFileSet.AddFile( pNewFileOrFolderPath
						,	Profile.SrcFiles.GetSkipAttributes()
						,	true );
					AddFileOrFolder( pFileSet.get_Item( pItemIdx ) );
				}
				// Set after the dialog closes, so it affects later openings of the same dialog.
				dlgOpenFile.RestoreDirectory= true;
			}

			SetTotalFilesSize();
		}

		/// <summary>
		/// Adds one folder chosen in the dialog. A duplicate, or no room under the edition cap,
		/// returns at once without refreshing the totals.
		/// </summary>
		protected void OnAddFolderClick( object sender, System.EventArgs e )
		{
			FolderBrowserDialog pFolderDlg= new FolderBrowserDialog();

			pFolderDlg.SelectedPath= LastFolderPath;
			pFolderDlg.Description= "Select a folder to backup";

			DialogResult pResult= pFolderDlg.ShowDialog();
			if( pResult == DialogResult.OK )
			{
				string pNewFileOrFolderPath= pFolderDlg.SelectedPath;
				CFileSet pFileSet= Profile.SrcFiles.FileSet;
				if( pFileSet.ContainsContainsFileOrFolder( pNewFileOrFolderPath )
					|| CheckFolderLimits( 1 ) == 0 )
				{
					return;
				}

				int ntItemIdx= pFileSet.AddFile( pNewFileOrFolderPath
					,	Profile.SrcFiles.GetSkipAttributes()
					,	true );
				AddFileOrFolder( pFileSet.get_Item( ntItemIdx ) );
				
				// Remembered so that the next folder dialog opens where this one ended.
				LastFolderPath= pFolderDlg.SelectedPath;
			}

			SetTotalFilesSize();
		}

		/// <summary>
		/// Each pass removes the first selected row from both the profile's file set and the list;
		/// removing the row also removes it from SelectedItems, so the loop ends once nothing is
		/// selected. The Delete key and the Remove button both come here.
		/// </summary>
		protected void OnRemoveSelectedClick( object sender, EventArgs e )
		{
			if( FileBrowser_FileList.SelectedItems.Count > 0 )
			{
				do
				{
					FolderItem pFolderItem= 
						(FolderItem)FileBrowser_FileList.SelectedItems[ 0 ].Tag;
					Profile.SrcFiles.FileSet.RemoveFile( pFolderItem );
					FileBrowser_FileList.Items.Remove( FileBrowser_FileList.SelectedItems[ 0 ] );
				}
				while( FileBrowser_FileList.SelectedItems.Count > 0 );
			}
			
			UpdateButtonStates();
			SetTotalFilesSize();
		}

		/// <summary>
		/// A zip archive needs a file name, so a save dialog is shown; other archive types need a
		/// folder. On OK, the text box and Profile.DestSettings.ArchiveFullName both get the chosen
		/// path.
		/// </summary>
		protected void OnBrowseDestinationClick( object sender, EventArgs e )
		{
			if( Profile.DestSettings.ArchiveTypeCode == ArchiveTypes.Zip )
			{
				SaveFileDialog defSave = new SaveFileDialog();
				
				// Configure the save file dialog.
				defSave.Filter = "Zip Files (*.zip)|*.zip|All files (*.*)|*.*";
				defSave.FilterIndex = 1;
				defSave.RestoreDirectory = false;
				defSave.AddExtension = true;
				defSave.CheckFileExists = false;
				defSave.OverwritePrompt = true;
				defSave.Title = "Specify Archive File Name";

				defSave.FileName = FullArchiveFolderName.Text;

				if( defSave.ShowDialog() == DialogResult.OK )
				{
					// Set the file path text box to the full path.
					FullArchiveFolderName.Text= defSave.FileName;
					Profile.DestSettings.ArchiveFullName= FullArchiveFolderName.Text;
				}
			}
			else
			{
					FolderBrowserDialog pSelectArchiveFolderDlg = new FolderBrowserDialog();

					pSelectArchiveFolderDlg.SelectedPath= FullArchiveFolderName.Text;
					pSelectArchiveFolderDlg.Description = "Choose the destination folder for your archive. You must designate a folder to be used exclusively for this archive.";

					if( pSelectArchiveFolderDlg.ShowDialog() == DialogResult.OK )
					{
						FullArchiveFolderName.Text= pSelectArchiveFolderDlg.SelectedPath;
						Profile.DestSettings.ArchiveFullName= FullArchiveFolderName.Text;
					}
			}
		}

		protected void OnRemoteCheckedChanged( object sender, System.EventArgs e )
		{
			UpdateBrowseWindowState();
		}

		/// <summary>
		/// A host typed in again, ignoring case, just checks the existing row. A new host gets a
		/// row with a null Tag, which SaveRemoteHosts later picks up as user-added.
		/// </summary>
		protected void OnAddHostClick( object sender, System.EventArgs e )
		{
			ListViewItem pNewHostItem= new ListViewItem( NewRemoteHostName.Text );

			// If the host is already in the list then just select it.
			int ntItemIdx;
			for( ntItemIdx= 0; ntItemIdx < lv__RemoteHost.Items.Count; ++ntItemIdx )
			{
				if( lv__RemoteHost.Items[ ntItemIdx ].Text.ToLower().Equals( pNewHostItem.Text.ToLower() ))
				{
					lv__RemoteHost.Items[ ntItemIdx ].Checked= true;
					return;
				}
			}

			pNewHostItem.Checked= true;
			// Only the first checked row is cleared, so the new row should be the only checked one
			// once it is added.
			if( lv__RemoteHost.CheckedItems.Count > 0 )
			{
				lv__RemoteHost.CheckedItems[ 0 ].Checked= false;
			}
			lv__RemoteHost.Items.Add( pNewHostItem );
		}

		/// <summary>
		/// HideProgressIndicator gets true when the advanced panel is currently hidden and false
		/// when it is visible.
		/// </summary>
		protected void OnToggleAdvancedClick( object sender, System.EventArgs e )
		{
			if( !AdvancedOptions_Panel.Visible )
				HideProgressIndicator( true );
			else
				HideProgressIndicator( false );
		}

		protected void OnTitleTextChanged( object sender, System.EventArgs e )
		{
		}

		/// <summary>
		/// The dialog receives Profile itself and changes it directly. The archive name is
		/// refreshed only when the dialog returns OK and the archive type changed, because the name
		/// is tied to the type.
		/// </summary>
		protected void OnAdvancedSettingsClick( object sender, System.EventArgs e )
		{
			ArchiveTypes eOldArchiveType= Profile.DestSettings.ArchiveTypeCode;
			AlbeTec.AdvProfileSettingsDlg pAdvBackupSettingsDlg= new AlbeTec.AdvProfileSettingsDlg( Profile
				,	CurrentStep );
			DialogResult eResult= pAdvBackupSettingsDlg.ShowDialog();
			if( eResult == DialogResult.OK
				&& eOldArchiveType != Profile.DestSettings.ArchiveTypeCode )
			{
				RefreshArchiveName();
			}
		}
			
		/// <summary>
		/// For local backups, calls FixArchiveName on the destination settings and shows the
		/// resulting ArchiveFullName; remote destinations are left unchanged.
		/// </summary>
		protected void RefreshArchiveName()
		{
			if( Profile.IsLocalBackup )
			{
				if( Profile.DestSettings.ArchiveTypeCode == ArchiveTypes.Zip )
				{
					Profile.DestSettings.FixArchiveName();
				}
				else
				{
					Profile.DestSettings.FixArchiveName();
				}

				FullArchiveFolderName.Text= Profile.DestSettings.ArchiveFullName;
			}
		}

		/// <summary>
		/// Only the chosen path is stored and previewed here; SaveSwitchSettings copies the file
		/// into the profile folder on Finish.
		/// </summary>
		protected void OnChooseImageClick( object sender, System.EventArgs e )
		{
			// Configure the open file dialog.
			OpenFileDialog dlgOpenImage= new OpenFileDialog();
			dlgOpenImage.Filter = "jpeg|*.jpg|bmp|*.bmp";
			dlgOpenImage.FilterIndex = 1;
			dlgOpenImage.DereferenceLinks = true;
			dlgOpenImage.RestoreDirectory = false;
			dlgOpenImage.AddExtension = true;
			dlgOpenImage.CheckFileExists = true;
			dlgOpenImage.CheckPathExists = true;
			dlgOpenImage.Title = "Select an Image";
			dlgOpenImage.Multiselect = false;

			if( dlgOpenImage.ShowDialog() == DialogResult.OK )
			{	// Remember the full path of the image.
				ImagePath= dlgOpenImage.FileName;
				DrawProfileThumbnailImg();
			}
		}
		
		/// <summary>
		/// Fires when the scheduled option changes and reads the manual option's state. Both
		/// schedule panels are disabled for manual backups.
		/// </summary>
		protected void OnManualChanged( object sender, EventArgs e )
		{
			Profile.IsManualBackup= piManualBackup.Checked;
			if( piManualBackup.Checked )
			{
				Schedule_Panel.Enabled = false;
				ScheduleDetails_Panel.Enabled= false;
			}
			else
			{
				Schedule_Panel.Enabled = true;
				ScheduleDetails_Panel.Enabled= true;

				// Re-running the interval handler brings the day panels and the label back in line
				// with the selected interval.
				OnIntervalChanged( null, null );
			}
		}

		/// <summary>
		/// Shows the weekday panel for Weekly and the month-day panel for Monthly, loading each
		/// from the profile, and hides both for other intervals.
		/// </summary>
		protected void OnIntervalChanged( object sender, EventArgs e )
		{
			AlbeTec.Schedule.ScheduleIntervals eInterval= SelectedScheduleInterval();

			ScheduledTime.Enabled= true;

			if( eInterval == AlbeTec.Schedule.ScheduleIntervals.Weekly )
			{	panMonthDays.Hide();
				panMonthDays.Enabled = false;
				panWeekDays.Show();
				panWeekDays.Enabled = true;
				LoadWeekDaySettings();
			}
			else if( eInterval == AlbeTec.Schedule.ScheduleIntervals.Monthly )
			{	panWeekDays.Hide();
				panWeekDays.Enabled = false;
				panMonthDays.Show();
				panMonthDays.Enabled = true;
				LoadMonthDaySettings();
			}
			else
			{	panMonthDays.Hide();
				panMonthDays.Enabled = false;
				panWeekDays.Hide();
				panWeekDays.Enabled = false;
			}

			String pIntervalStr= AlbeTec.Schedule.GetIntervalStr( eInterval ).ToLower();
			String pSuffix= String.Empty;
			if( eInterval == AlbeTec.Schedule.ScheduleIntervals.Weekly
				|| eInterval == AlbeTec.Schedule.ScheduleIntervals.Monthly )
			{	pSuffix= " on:";
			}
			// The label is built from the lowercased interval string. Example: Weekly with the
			// string "Week" shows "week(s) on:".
			lb_IntervalStr.Text= String.Format( "{0}(s){1}", pIntervalStr, pSuffix );
		}

		protected void OnScheduleValueChanged( object sender, EventArgs e )
		{
		}

		/// <summary>
		/// Acts only while on Step2. Local backup takes the path from the text box, lets
		/// FixArchiveName rewrite it, and clears the remote GUID. Remote backup clears the name,
		/// reloads the host list, and uses the first checked host if there is one.
		/// </summary>
		protected void OnLocalCheckedChanged( object sender, System.EventArgs e )
		{
			if( CurrentStep == WizardSteps.Step2 )
			{
				Profile.IsLocalBackup= IsLocalBackup.Checked;

				if( IsLocalBackup.Checked )
				{
					Profile.DestSettings.ArchiveFullName= FullArchiveFolderName.Text;
					FullArchiveFolderName.Text= Profile.DestSettings.FixArchiveName();
					Profile.DestSettings.RemoteComputerGuid= string.Empty;
				}
				else
				{
					Profile.DestSettings.ArchiveFullName= string.Empty;

					// The reload replaces every row, including user-added hosts and their check
					// marks.
					ListView pRemoteHostList= GetRemoteHostListView();
					if( pRemoteHostList.CheckedItems.Count != 0 )
					{
						ListViewItem pSelectedItem= pRemoteHostList.CheckedItems[ 0 ];
						Msg_RemoteHost pRemoteHostInfo= (Msg_RemoteHost)pSelectedItem.Tag;
						// A null Tag marks a host typed in during this session, so only its text
						// is known and no GUID is set.
						if( pRemoteHostInfo != null )
						{	Profile.DestSettings.ArchiveFullName= pRemoteHostInfo.FullHostName;
							Profile.DestSettings.RemoteComputerGuid= pRemoteHostInfo.MachineGuid;
						}
						else
						{	// new remote host was selected
							Profile.DestSettings.ArchiveFullName= pSelectedItem.Text;
						}
					}
				}

				UpdateButtonStates();
			}
		}

		/// <summary>
		/// ItemCheck fires before the check state changes, so the row at e.Index is not in
		/// CheckedItems yet. Acts only while on Step2.
		/// </summary>
		protected void OnRemoteItemCheck( object sender, ItemCheckEventArgs e )
		{
			if( CurrentStep == WizardSteps.Step2 )
			{
				if(( e.NewValue == CheckState.Checked )
					&& ( e.CurrentValue != CheckState.Checked ))
				{	RemoteSelectionCount++;

						// only one remote host can be checked at a time
					while( lv__RemoteHost.CheckedItems.Count != 0 )
					{
						// Each uncheck here raises this handler again, which lowers the count and
						// clears the name and GUID. Those values are set only after the loop.
						// Example: with A checked, checking B takes the count to 2, A's uncheck
						// takes it back to 1, and then B's name is stored.
						lv__RemoteHost.CheckedItems[ 0 ].Checked= false;
					}

					// For a user-added host (null Tag) the GUID is left as it is, which is empty
					// if a previous host was just unchecked.
					ListViewItem pRemoteHostItem= lv__RemoteHost.Items[ e.Index ];

					Profile.DestSettings.ArchiveFullName= pRemoteHostItem.Text;
					Msg_RemoteHost pRemoteHostInfo= (Msg_RemoteHost)pRemoteHostItem.Tag;
					if( pRemoteHostInfo != null )
					{
						Profile.DestSettings.RemoteComputerGuid= pRemoteHostInfo.MachineGuid;
					}
				}
				else
				if(( e.NewValue == CheckState.Unchecked )
					&& ( e.CurrentValue == CheckState.Checked ))
				{	if( RemoteSelectionCount > 0 )
						RemoteSelectionCount--;
					
					Profile.DestSettings.ArchiveFullName= string.Empty;
					Profile.DestSettings.RemoteComputerGuid= string.Empty;
				}

				UpdateButtonStates();
			}
		}

		/// <summary>
		/// The Delete key in the file list runs the same removal as the Remove button.
		/// </summary>
		protected void OnListKeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			if( e.KeyCode == Keys.Delete
				&& sender == FileBrowser_FileList )
			{
				OnRemoveSelectedClick( null, null );
			}
		}
		
		/// <summary>
		/// Only file drops are accepted, shown as a copy.
		/// </summary>
		protected void OnDragEnter( object sender, System.Windows.Forms.DragEventArgs e )
		{
			if( e.Data.GetDataPresent( DataFormats.FileDrop ))
				e.Effect= DragDropEffects.Copy;
			else
				e.Effect= DragDropEffects.None;
		}

		/// <summary>
		/// Every dropped path not already in the file set is added to the set and listed, and the
		/// totals are refreshed at the end.
		/// </summary>
		protected void OnDragDrop( object sender, System.Windows.Forms.DragEventArgs e )
		{
			// File drop data holds an array of full path strings.
			object[] pNewFileOrFolderItem= (object[])e.Data.GetData( DataFormats.FileDrop );
				
			// Add the file/folder to the list if it doesn't exist yet.
			Int32 pWhichItem;
			for( pWhichItem= 0; pWhichItem < pNewFileOrFolderItem.Length; ++pWhichItem )
			{
				string pNewFileOrFolderPath= (string)pNewFileOrFolderItem[ pWhichItem ];
				CFileSet pFileSet= Profile.SrcFiles.FileSet;

				if( pFileSet.ContainsContainsFileOrFolder( pNewFileOrFolderPath ) == false )
				{
					Int32 pItemIdx= pFileSet.AddFile( pNewFileOrFolderPath
						,	Profile.SrcFiles.GetSkipAttributes()
						,	true );
					AddFileOrFolder( pFileSet.get_Item( pItemIdx ) );
				}
			}

			SetTotalFilesSize();
		}

		/// <summary>
		/// The Remove button is enabled only while at least one row is selected.
		/// </summary>
		protected void OnSelectionChanged( object sender, EventArgs e )
		{
			if( FileBrowser_FileList.SelectedItems.Count != 0 )
				FileBrowser_RemoveItems.Enabled= true;
			else
				FileBrowser_RemoveItems.Enabled= false;
		}

		protected void OnRemoteSelectionChanged( object sender, System.EventArgs e )
		{
			UpdateButtonStates();
		}

		/// <summary>
		/// Tests the first checked host. A user-added host has no stored credentials, so null is
		/// passed. The wait cursor is shown only for the length of the test call.
		/// </summary>
		protected void OnRemoteCredentialsClick( object sender, EventArgs e )
		{
			if( lv__RemoteHost.CheckedItems.Count != 0 )
			{	Msg_RemoteHost pRemoteHostInfo= (Msg_RemoteHost)lv__RemoteHost.CheckedItems[ 0 ].Tag;

				Msg_UserCredentials pTargetCONUserInfo= null;
				if( pRemoteHostInfo != null )
				{
					pTargetCONUserInfo= new Msg_UserCredentials();
					pTargetCONUserInfo.pUserName= pRemoteHostInfo.pUserName;
					pTargetCONUserInfo.pMachineName= pRemoteHostInfo.pMachineName;
					pTargetCONUserInfo.pMachineGUID= pRemoteHostInfo.MachineGuid;
				}
							
				this.Cursor= Cursors.WaitCursor;
				HostManager.TestHost2( pTargetCONUserInfo );
				this.Cursor= Cursors.Default;
			}
		}

		/// <summary>
		/// Fills a rounded rectangle inset 2 pixels from the panel with a vertical
		/// white-to-light-gray gradient. Example: a 100 by 30 panel gives a rectangle at (2,2)
		/// sized 96 by 26 with radius 4.
		/// </summary>
		protected void PaintButtonBackground( object b, PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			int w = ((Control)b).Width;
			int h = ((Control)b).Height - 4;
			Rectangle rectangle = new Rectangle( 2, 2, w - 4, h );

			GraphicsPath path = QGraphics.GetRoundedRectPath( rectangle, 4 );

			Color clrLightGray = Color.FromArgb( 227, 227, 227 );
			Color clrWhite = Color.FromArgb( 254, 254, 254 );
			LinearGradientBrush br = new LinearGradientBrush( rectangle, clrWhite, clrLightGray, LinearGradientMode.Vertical );

			g.FillPath( br, path );

			br.Dispose();
		}

		/// <summary>
		/// Fills the step panel, inset 1 pixel, with a horizontal blue gradient. The panel's step
		/// label gets the bold font and the selected color when its tag matches CurrentStep, and
		/// the regular font and color otherwise.
		/// </summary>
		protected void PaintStepLabel( object b, PaintEventArgs e )
		{
			Graphics g = e.Graphics;
			WizardSteps pMyNextWizardStep= (WizardSteps)Convert.ToInt32( ((Control)b).Tag );
			
			int w = ((Control)b).Width - 2;
			int h = ((Control)b).Height - 2;
			Rectangle rectangle = new Rectangle( 1, 1, w, h );

			Color clrFromCol= Color.FromArgb( 167, 209, 252 );
			Color clrToCol= Color.FromArgb( 51, 150, 249 );
			LinearGradientBrush br = new LinearGradientBrush( rectangle, clrToCol, clrFromCol, LinearGradientMode.Horizontal );

			g.FillRectangle( br, rectangle );

			br.Dispose();

			Color pLabelColor= Settings.CurrentSettings.UISettings.ProfileTextColor.Color;
			Color pLabelSelColor= Settings.CurrentSettings.m_pUISettings.ProfileSelTextColor.Color;

			// The label is found by the shared name set in InitializeWizard; a panel without such
			// a label is only filled.
			Label StepFlowLabel= (Label)QGraphics.FindChildControl( (Control)b, "Label_StepFlow" );
			if( StepFlowLabel != null )
			{
				if( pMyNextWizardStep == CurrentStep )
				{
					StepFlowLabel.ForeColor= pLabelSelColor;
					StepFlowLabel.Font= StepBoldFont;
				}
				else
				{
					StepFlowLabel.ForeColor= pLabelColor;
					StepFlowLabel.Font= StepRegularFont;
				}
				StepFlowLabel.TextAlign= ContentAlignment.MiddleCenter; // center the text.
			}
		}

		/// <summary>
		/// Stops finalization and disposes with disposing false, so the override still disposes the
		/// icons while the base form gets false.
		/// </summary>
		public void Release()
		{
			GC.SuppressFinalize( this );
			Dispose( false );
		}

	}  // class

}
