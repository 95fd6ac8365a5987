using System;
using System.Windows.Forms;

namespace App.Messaging
{
	internal partial class BackupWizardForm
	{
		/// <summary>
		/// Set once the profile has been copied into the pages; later steps keep what the user
		/// entered.
		/// </summary>
		protected bool ProfileLoaded;

		/// <summary>
		/// The first call makes the profile (a new one, named DefaultProfileName, when the wizard
		/// was opened without one) and fills the pages from it. Every call makes the step current
		/// before the page is shown and the buttons are set, since both read CurrentStep.
		/// </summary>
		protected override void ShowStep( WizardSteps NextStep )
		{
			if( Profile == null )
			{
				Profile= new BackupProfile();
				Profile.Title= DefaultProfileName;
			}

			if( !ProfileLoaded )
			{
				LoadProfileSettings();
				ProfileLoaded= true;
			}

			CurrentStep= NextStep;
			base.ShowStep( NextStep );

			if( NextStep == WizardSteps.Step2 && IsRemoteBackup.Checked )
			{
				// The list is built anew, so nothing in it is checked yet.
				GetRemoteHostListView();
				RemoteSelectionCount= 0;
				CheckProfileHost();
			}

			UpdateButtonStates();
		}

		/// <summary>
		/// true shows the remote-host options in the place of the step flow; false brings the step
		/// flow back.
		/// </summary>
		protected override void HideProgressIndicator( bool bHide )
		{
			base.HideProgressIndicator( bHide );

			AdvancedOptions_Panel.Visible= bHide;
			btn_ToggleAdvanced.Text= bHide ? "<< Advanced" : "Advanced >>";
		}

		/// <summary>
		/// A folder typed in by hand on the destination step becomes the profile's destination at
		/// once, as one chosen with Browse does, and Next follows whether the box is empty.
		/// </summary>
		protected void OnArchiveFolderTextChanged( object sender, System.EventArgs e )
		{
			if( CurrentStep == WizardSteps.Step2 && IsLocalBackup.Checked )
			{
				Profile.DestSettings.ArchiveFullName= FullArchiveFolderName.Text;
				UpdateButtonStates();
			}
		}

		/// <summary>
		/// Copies the profile into the pages: the source list, the destination, the schedule and
		/// the name, description and picture. A new profile keeps the default destination folder
		/// that InitializeWizard put in the box.
		/// </summary>
		private void LoadProfileSettings()
		{
			CFileSet pFileSet= Profile.SrcFiles.FileSet;
			for( int ntItemIdx= 0; ntItemIdx < pFileSet.ItemCount; ++ntItemIdx )
			{
				AddFileOrFolder( pFileSet.get_Item( ntItemIdx ) );
			}
			SetTotalFilesSize();

			if( Profile.IsLocalBackup )
			{
				if( !IsNewProfile )
					FullArchiveFolderName.Text= Profile.DestSettings.ArchiveFullName;
				IsLocalBackup.Checked= true;
			}
			else
			{
				IsRemoteBackup.Checked= true;
			}

			// Continuous (0) has no entry in the list, so it shows as Daily.
			int nIntervalIdx= (int)Profile.Sched.IntervalCode - 1;
			ScheduleIntervals.SelectedIndex= nIntervalIdx >= 0 ? nIntervalIdx : 1;
			ScheduledTime.Value= AlbeTec.Schedule.GetScheduleTime( Profile.Sched.Time );
			NumberOfBackupsToSkip.Value= Profile.Sched.SkipInterval + 1;
			piManualBackup.Checked= Profile.IsManualBackup;
			piScheduledBackup.Checked= !Profile.IsManualBackup;
			OnManualChanged( null, null );

			ProfileTitle.Text= Profile.Title;
			LongDesc.Text= Profile.Description;
			ImagePath= Profile.ImageFileName;
			DrawProfileThumbnailImg();
		}

		/// <summary>
		/// Checks the listed host that the profile backs up to, if it is in the list.
		/// </summary>
		private void CheckProfileHost()
		{
			foreach( ListViewItem pItem in lv__RemoteHost.Items )
			{
				if( String.Compare( pItem.Text, Profile.DestSettings.ArchiveFullName, true ) == 0 )
				{
					pItem.Checked= true;
					break;
				}
			}
		}
	}
}
