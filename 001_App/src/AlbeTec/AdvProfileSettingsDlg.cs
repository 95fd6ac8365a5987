/*
 * Edits a backup profile's advanced settings. The constructor copies the profile's values into the
 * controls, maps the archive type to a combo index through m_ArchiveTypes, disables the archive
 * tab for a profile that is not local, applies the notification enable rule and opens the tab that
 * matches the wizard step. Button_OK_Click is the only place that writes to the profile: it copies
 * every control back and then closes with OK. Cancel closes without touching the profile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	/// <summary>
	/// The profile's advanced settings, one tab per wizard step: the source files, the archive
	/// format, the schedule and the notifications. It opens on the tab of the step it is called
	/// from. OK writes the settings into the profile; Cancel leaves it as it was.
	/// </summary>
	public class AdvProfileSettingsDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set once in the constructor; it is written to only in Button_OK_Click.
		/// </summary>
		protected BackupProfile m_pProfile;

		private System.Windows.Forms.TabControl Tab_AdvSettings;
		private System.Windows.Forms.TabPage Tab_Files;
		private System.Windows.Forms.CheckBox CheckBox_IncludeHidden;
		private System.Windows.Forms.CheckBox CheckBox_IncludeSystem;
		private System.Windows.Forms.TabPage Tab_Archive;
		private System.Windows.Forms.Label Label_ArchiveType;
		private System.Windows.Forms.ComboBox ComboBox_ArchiveType;
		private System.Windows.Forms.CheckBox CheckBox_Compress;
		private System.Windows.Forms.CheckBox CheckBox_PromptMedia;
		private System.Windows.Forms.TabPage Tab_Schedule;
		private System.Windows.Forms.CheckBox CheckBox_RunIfOverdue;
		private System.Windows.Forms.CheckBox CheckBox_MediaInsert;
		private System.Windows.Forms.TabPage Tab_Notifications;
		private System.Windows.Forms.CheckBox CheckBox_Notify;
		private System.Windows.Forms.CheckBox CheckBox_OnComplete;
		private System.Windows.Forms.CheckBox CheckBox_OnError;
		private System.Windows.Forms.CheckBox CheckBox_OnWarning;
		private System.Windows.Forms.CheckBox CheckBox_OnOverdue;
		private System.Windows.Forms.Button Button_OK;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The archive types offered, in the order of ComboBox_ArchiveType.
		/// </summary>
		protected static ArchiveTypes[] m_ArchiveTypes = new ArchiveTypes[] { ArchiveTypes.Native, ArchiveTypes.Zip };

		public AdvProfileSettingsDlg( BackupProfile pProfile, WizardSteps eStep )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			m_pProfile = pProfile;

			CheckBox_IncludeHidden.Checked = pProfile.SrcFiles.IncludeHiddenFiles;
			CheckBox_IncludeSystem.Checked = pProfile.SrcFiles.IncludeSystemFiles;

			// Array.IndexOf returns -1 when the profile's type is not in the list.
			int nTypeIdx = Array.IndexOf( m_ArchiveTypes, pProfile.DestSettings.ArchiveTypeCode );
			// A type outside the list falls back to index 0 (Native), so pressing OK saves it as
			// Native.
			ComboBox_ArchiveType.SelectedIndex = nTypeIdx >= 0 ? nTypeIdx : 0;
			CheckBox_Compress.Checked = pProfile.DestSettings.Compressed;
			// This box sits on the archive tab, so it is disabled for a profile that is not local,
			// but OK still writes its value back.
			CheckBox_PromptMedia.Checked = pProfile.IsMediaNotification;
			// The archive format applies to a local archive only.
			Tab_Archive.Enabled = pProfile.IsLocalBackup;

			CheckBox_RunIfOverdue.Checked = pProfile.Sched.RunIfOverdue;
			// Only True checks the box. Any other state shows as unchecked, and OK then saves it
			// as False.
			CheckBox_MediaInsert.Checked = pProfile.Sched.ActivateOnMediaInsertState == QUtils.TriStates.True;

			NotificationSettings pNotify = pProfile.Notifications;
			CheckBox_Notify.Checked = pNotify.Enabled;
			CheckBox_OnComplete.Checked = pNotify.OnComplete;
			CheckBox_OnError.Checked = pNotify.OnError;
			CheckBox_OnWarning.Checked = pNotify.OnWarning;
			CheckBox_OnOverdue.Checked = pNotify.OnOverdue;
			// Called directly because setting Checked to its default false raises no
			// CheckedChanged, and the sub-options would otherwise stay enabled. The handler
			// ignores its arguments, so null is fine.
			CheckBox_Notify_CheckedChanged( null, null );

			// Step2 opens Archive, Step3 Schedule and Step4 Notifications; any other step, Step1
			// included, opens Files. Step2 selects the archive tab even when it is disabled.
			switch( eStep )
			{
				case WizardSteps.Step2: Tab_AdvSettings.SelectedTab = Tab_Archive; break;
				case WizardSteps.Step3: Tab_AdvSettings.SelectedTab = Tab_Schedule; break;
				case WizardSteps.Step4: Tab_AdvSettings.SelectedTab = Tab_Notifications; break;
				default: Tab_AdvSettings.SelectedTab = Tab_Files; break;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor
		/// </summary>
		private void InitializeComponent()
		{
			this.Tab_AdvSettings = new System.Windows.Forms.TabControl();
			this.Tab_Files = new System.Windows.Forms.TabPage();
			this.CheckBox_IncludeHidden = new System.Windows.Forms.CheckBox();
			this.CheckBox_IncludeSystem = new System.Windows.Forms.CheckBox();
			this.Tab_Archive = new System.Windows.Forms.TabPage();
			this.Label_ArchiveType = new System.Windows.Forms.Label();
			this.ComboBox_ArchiveType = new System.Windows.Forms.ComboBox();
			this.CheckBox_Compress = new System.Windows.Forms.CheckBox();
			this.CheckBox_PromptMedia = new System.Windows.Forms.CheckBox();
			this.Tab_Schedule = new System.Windows.Forms.TabPage();
			this.CheckBox_RunIfOverdue = new System.Windows.Forms.CheckBox();
			this.CheckBox_MediaInsert = new System.Windows.Forms.CheckBox();
			this.Tab_Notifications = new System.Windows.Forms.TabPage();
			this.CheckBox_Notify = new System.Windows.Forms.CheckBox();
			this.CheckBox_OnComplete = new System.Windows.Forms.CheckBox();
			this.CheckBox_OnError = new System.Windows.Forms.CheckBox();
			this.CheckBox_OnWarning = new System.Windows.Forms.CheckBox();
			this.CheckBox_OnOverdue = new System.Windows.Forms.CheckBox();
			this.Button_OK = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.Tab_AdvSettings.SuspendLayout();
			this.Tab_Files.SuspendLayout();
			this.Tab_Archive.SuspendLayout();
			this.Tab_Schedule.SuspendLayout();
			this.Tab_Notifications.SuspendLayout();
			this.SuspendLayout();
			// 
			// Tab_AdvSettings
			// 
			this.Tab_AdvSettings.Controls.Add(this.Tab_Files);
			this.Tab_AdvSettings.Controls.Add(this.Tab_Archive);
			this.Tab_AdvSettings.Controls.Add(this.Tab_Schedule);
			this.Tab_AdvSettings.Controls.Add(this.Tab_Notifications);
			this.Tab_AdvSettings.Location = new System.Drawing.Point(16, 16);
			this.Tab_AdvSettings.Name = "Tab_AdvSettings";
			this.Tab_AdvSettings.SelectedIndex = 0;
			this.Tab_AdvSettings.Size = new System.Drawing.Size(392, 208);
			this.Tab_AdvSettings.TabIndex = 0;
			// 
			// Tab_Files
			// 
			this.Tab_Files.Controls.Add(this.CheckBox_IncludeHidden);
			this.Tab_Files.Controls.Add(this.CheckBox_IncludeSystem);
			this.Tab_Files.Location = new System.Drawing.Point(4, 22);
			this.Tab_Files.Name = "Tab_Files";
			this.Tab_Files.Size = new System.Drawing.Size(384, 182);
			this.Tab_Files.TabIndex = 0;
			this.Tab_Files.Text = "Files";
			// 
			// CheckBox_IncludeHidden
			// 
			this.CheckBox_IncludeHidden.Location = new System.Drawing.Point(16, 16);
			this.CheckBox_IncludeHidden.Name = "CheckBox_IncludeHidden";
			this.CheckBox_IncludeHidden.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_IncludeHidden.TabIndex = 0;
			this.CheckBox_IncludeHidden.Text = "Back up hidden files";
			// 
			// CheckBox_IncludeSystem
			// 
			this.CheckBox_IncludeSystem.Location = new System.Drawing.Point(16, 40);
			this.CheckBox_IncludeSystem.Name = "CheckBox_IncludeSystem";
			this.CheckBox_IncludeSystem.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_IncludeSystem.TabIndex = 1;
			this.CheckBox_IncludeSystem.Text = "Back up system files";
			// 
			// Tab_Archive
			// 
			this.Tab_Archive.Controls.Add(this.Label_ArchiveType);
			this.Tab_Archive.Controls.Add(this.ComboBox_ArchiveType);
			this.Tab_Archive.Controls.Add(this.CheckBox_Compress);
			this.Tab_Archive.Controls.Add(this.CheckBox_PromptMedia);
			this.Tab_Archive.Location = new System.Drawing.Point(4, 22);
			this.Tab_Archive.Name = "Tab_Archive";
			this.Tab_Archive.Size = new System.Drawing.Size(384, 182);
			this.Tab_Archive.TabIndex = 1;
			this.Tab_Archive.Text = "Archive";
			// 
			// Label_ArchiveType
			// 
			this.Label_ArchiveType.Location = new System.Drawing.Point(16, 18);
			this.Label_ArchiveType.Name = "Label_ArchiveType";
			this.Label_ArchiveType.Size = new System.Drawing.Size(96, 20);
			this.Label_ArchiveType.TabIndex = 3;
			this.Label_ArchiveType.Text = "Archive format:";
			// 
			// ComboBox_ArchiveType
			// 
			this.ComboBox_ArchiveType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboBox_ArchiveType.Items.AddRange(new object[] {
				"Files and folders",
				"Zip file"});
			this.ComboBox_ArchiveType.Location = new System.Drawing.Point(112, 16);
			this.ComboBox_ArchiveType.Name = "ComboBox_ArchiveType";
			this.ComboBox_ArchiveType.Size = new System.Drawing.Size(160, 21);
			this.ComboBox_ArchiveType.TabIndex = 0;
			// 
			// CheckBox_Compress
			// 
			this.CheckBox_Compress.Location = new System.Drawing.Point(16, 48);
			this.CheckBox_Compress.Name = "CheckBox_Compress";
			this.CheckBox_Compress.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_Compress.TabIndex = 1;
			this.CheckBox_Compress.Text = "Compress the archived files";
			// 
			// CheckBox_PromptMedia
			// 
			this.CheckBox_PromptMedia.Location = new System.Drawing.Point(16, 72);
			this.CheckBox_PromptMedia.Name = "CheckBox_PromptMedia";
			this.CheckBox_PromptMedia.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_PromptMedia.TabIndex = 2;
			this.CheckBox_PromptMedia.Text = "Ask me to insert the backup media";
			// 
			// Tab_Schedule
			// 
			this.Tab_Schedule.Controls.Add(this.CheckBox_RunIfOverdue);
			this.Tab_Schedule.Controls.Add(this.CheckBox_MediaInsert);
			this.Tab_Schedule.Location = new System.Drawing.Point(4, 22);
			this.Tab_Schedule.Name = "Tab_Schedule";
			this.Tab_Schedule.Size = new System.Drawing.Size(384, 182);
			this.Tab_Schedule.TabIndex = 2;
			this.Tab_Schedule.Text = "Schedule";
			// 
			// CheckBox_RunIfOverdue
			// 
			this.CheckBox_RunIfOverdue.Location = new System.Drawing.Point(16, 16);
			this.CheckBox_RunIfOverdue.Name = "CheckBox_RunIfOverdue";
			this.CheckBox_RunIfOverdue.Size = new System.Drawing.Size(352, 24);
			this.CheckBox_RunIfOverdue.TabIndex = 0;
			this.CheckBox_RunIfOverdue.Text = "Run a missed backup as soon as possible";
			// 
			// CheckBox_MediaInsert
			// 
			this.CheckBox_MediaInsert.Location = new System.Drawing.Point(16, 40);
			this.CheckBox_MediaInsert.Name = "CheckBox_MediaInsert";
			this.CheckBox_MediaInsert.Size = new System.Drawing.Size(352, 24);
			this.CheckBox_MediaInsert.TabIndex = 1;
			this.CheckBox_MediaInsert.Text = "Run a backup when the destination device is connected";
			// 
			// Tab_Notifications
			// 
			this.Tab_Notifications.Controls.Add(this.CheckBox_Notify);
			this.Tab_Notifications.Controls.Add(this.CheckBox_OnComplete);
			this.Tab_Notifications.Controls.Add(this.CheckBox_OnError);
			this.Tab_Notifications.Controls.Add(this.CheckBox_OnWarning);
			this.Tab_Notifications.Controls.Add(this.CheckBox_OnOverdue);
			this.Tab_Notifications.Location = new System.Drawing.Point(4, 22);
			this.Tab_Notifications.Name = "Tab_Notifications";
			this.Tab_Notifications.Size = new System.Drawing.Size(384, 182);
			this.Tab_Notifications.TabIndex = 3;
			this.Tab_Notifications.Text = "Notifications";
			// 
			// CheckBox_Notify
			// 
			this.CheckBox_Notify.Location = new System.Drawing.Point(16, 16);
			this.CheckBox_Notify.Name = "CheckBox_Notify";
			this.CheckBox_Notify.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_Notify.TabIndex = 0;
			this.CheckBox_Notify.Text = "Send notifications for this profile";
			this.CheckBox_Notify.CheckedChanged += new System.EventHandler(this.CheckBox_Notify_CheckedChanged);
			// 
			// CheckBox_OnComplete
			// 
			this.CheckBox_OnComplete.Location = new System.Drawing.Point(40, 40);
			this.CheckBox_OnComplete.Name = "CheckBox_OnComplete";
			this.CheckBox_OnComplete.Size = new System.Drawing.Size(296, 24);
			this.CheckBox_OnComplete.TabIndex = 1;
			this.CheckBox_OnComplete.Text = "When a backup completes";
			// 
			// CheckBox_OnError
			// 
			this.CheckBox_OnError.Location = new System.Drawing.Point(40, 64);
			this.CheckBox_OnError.Name = "CheckBox_OnError";
			this.CheckBox_OnError.Size = new System.Drawing.Size(296, 24);
			this.CheckBox_OnError.TabIndex = 2;
			this.CheckBox_OnError.Text = "When a backup fails";
			// 
			// CheckBox_OnWarning
			// 
			this.CheckBox_OnWarning.Location = new System.Drawing.Point(40, 88);
			this.CheckBox_OnWarning.Name = "CheckBox_OnWarning";
			this.CheckBox_OnWarning.Size = new System.Drawing.Size(296, 24);
			this.CheckBox_OnWarning.TabIndex = 3;
			this.CheckBox_OnWarning.Text = "When a backup has warnings";
			// 
			// CheckBox_OnOverdue
			// 
			this.CheckBox_OnOverdue.Location = new System.Drawing.Point(40, 112);
			this.CheckBox_OnOverdue.Name = "CheckBox_OnOverdue";
			this.CheckBox_OnOverdue.Size = new System.Drawing.Size(296, 24);
			this.CheckBox_OnOverdue.TabIndex = 4;
			this.CheckBox_OnOverdue.Text = "When a backup is overdue";
			// 
			// Button_OK
			// 
			this.Button_OK.Location = new System.Drawing.Point(240, 240);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 1;
			this.Button_OK.Text = "OK";
			this.Button_OK.Click += new System.EventHandler(this.Button_OK_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(328, 240);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 2;
			this.Button_Cancel.Text = "Cancel";
			// 
			// AdvProfileSettingsDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(424, 278);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.Tab_AdvSettings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdvProfileSettingsDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Advanced Settings";
			this.Tab_AdvSettings.ResumeLayout(false);
			this.Tab_Files.ResumeLayout(false);
			this.Tab_Archive.ResumeLayout(false);
			this.Tab_Schedule.ResumeLayout(false);
			this.Tab_Notifications.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The kinds of notification apply only while notifications are on.
		/// </summary>
		private void CheckBox_Notify_CheckedChanged(object sender, System.EventArgs e)
		{
			// The sub-options keep their checked state while disabled, and OK saves those values
			// as they are.
			bool bEnb = CheckBox_Notify.Checked;
			CheckBox_OnComplete.Enabled = bEnb;
			CheckBox_OnError.Enabled = bEnb;
			CheckBox_OnWarning.Enabled = bEnb;
			CheckBox_OnOverdue.Enabled = bEnb;
		}

		/// <summary>
		/// Button_OK has no DialogResult in the designer, so this handler sets it after writing the
		/// fields in order.
		/// </summary>
		private void Button_OK_Click(object sender, System.EventArgs e)
		{
			m_pProfile.SrcFiles.IncludeHiddenFiles = CheckBox_IncludeHidden.Checked;
			m_pProfile.SrcFiles.IncludeSystemFiles = CheckBox_IncludeSystem.Checked;

			// SelectedIndex is 0 or 1 here, because the list is drop-down only and the constructor
			// always selects an item. The combo items must stay in the same order as
			// m_ArchiveTypes: "Files and folders" maps to Native and "Zip file" to Zip.
			m_pProfile.DestSettings.ArchiveTypeCode = m_ArchiveTypes[ ComboBox_ArchiveType.SelectedIndex ];
			m_pProfile.DestSettings.Compressed = CheckBox_Compress.Checked;
			m_pProfile.IsMediaNotification = CheckBox_PromptMedia.Checked;

			m_pProfile.Sched.RunIfOverdue = CheckBox_RunIfOverdue.Checked;
			// Writes only True or False, so a profile's third state does not survive an OK.
			m_pProfile.Sched.ActivateOnMediaInsertState = CheckBox_MediaInsert.Checked ? QUtils.TriStates.True : QUtils.TriStates.False;

			NotificationSettings pNotify = m_pProfile.Notifications;
			pNotify.Enabled = CheckBox_Notify.Checked;
			pNotify.OnComplete = CheckBox_OnComplete.Checked;
			pNotify.OnError = CheckBox_OnError.Checked;
			pNotify.OnWarning = CheckBox_OnWarning.Checked;
			pNotify.OnOverdue = CheckBox_OnOverdue.Checked;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
