namespace App.Messaging
{
	internal partial class BackupWizardForm
	{
		private System.Windows.Forms.Panel Page_RegCode;
		private System.Windows.Forms.Panel Page_Files;
		private System.Windows.Forms.Panel Page_Destination;
		private System.Windows.Forms.Panel Page_Schedule;
		private System.Windows.Forms.Panel Page_Profile;
		private System.Windows.Forms.Label Label_RegCode;
		protected System.Windows.Forms.TextBox TextBox_RegCode;
		private System.Windows.Forms.Label Label_Files;
		protected System.Windows.Forms.ListView FileBrowser_FileList;
		private System.Windows.Forms.ColumnHeader ColumnHeader_FileName;
		private System.Windows.Forms.ColumnHeader ColumnHeader_FileSize;
		protected System.Windows.Forms.ImageList FileBrowser_ImageList;
		protected System.Windows.Forms.Button FileBrowser_AddFolder;
		protected System.Windows.Forms.Button FileBrowser_AddFiles;
		protected System.Windows.Forms.Button FileBrowser_RemoveItems;
		private System.Windows.Forms.Label Label_TotalSize;
		protected System.Windows.Forms.Label FileBrowser_TotalFileSizes;
		protected System.Windows.Forms.LinkLabel AdvSettings_Link1;
		protected System.Windows.Forms.OpenFileDialog dlgOpenFile;
		private System.Windows.Forms.Label Label_Destination;
		protected System.Windows.Forms.RadioButton IsLocalBackup;
		protected System.Windows.Forms.RadioButton IsRemoteBackup;
		protected System.Windows.Forms.Panel LocalDestination_Panel;
		private System.Windows.Forms.Label Label_ArchiveFolder;
		protected System.Windows.Forms.TextBox FullArchiveFolderName;
		protected System.Windows.Forms.Button btn_SelectArchiveFolder;
		private System.Windows.Forms.Label Label_FreeSpace;
		protected System.Windows.Forms.Label lbl_FreeSpaceValText;
		protected System.Windows.Forms.Panel RemoteDestination_Panel;
		protected System.Windows.Forms.ListView lv__RemoteHost;
		private System.Windows.Forms.ColumnHeader ColumnHeader_Host;
		protected System.Windows.Forms.ColumnHeader ProfileName;
		protected System.Windows.Forms.Button m_RemoteHostReset;
		protected System.Windows.Forms.Button btn_ToggleAdvanced;
		protected System.Windows.Forms.Label RemoteHostStatus;
		protected System.Windows.Forms.LinkLabel AdvSettings_Link2;
		protected System.Windows.Forms.Panel AdvancedOptions_Panel;
		private System.Windows.Forms.Label Label_AddHost;
		protected System.Windows.Forms.TextBox NewRemoteHostName;
		protected System.Windows.Forms.Button btn_AddHost;
		private System.Windows.Forms.Label Label_Schedule;
		protected System.Windows.Forms.RadioButton piManualBackup;
		protected System.Windows.Forms.RadioButton piScheduledBackup;
		protected System.Windows.Forms.Panel Schedule_Panel;
		protected System.Windows.Forms.ComboBox ScheduleIntervals;
		private System.Windows.Forms.Label Label_At;
		protected System.Windows.Forms.DateTimePicker ScheduledTime;
		private System.Windows.Forms.Label Label_Every;
		protected System.Windows.Forms.NumericUpDown NumberOfBackupsToSkip;
		protected System.Windows.Forms.Label lb_IntervalStr;
		protected System.Windows.Forms.Panel ScheduleDetails_Panel;
		protected System.Windows.Forms.Panel panWeekDays;
		protected System.Windows.Forms.CheckBox cbSun;
		protected System.Windows.Forms.CheckBox cbMon;
		protected System.Windows.Forms.CheckBox cbTue;
		protected System.Windows.Forms.CheckBox cbWed;
		protected System.Windows.Forms.CheckBox cbThu;
		protected System.Windows.Forms.CheckBox cbFri;
		protected System.Windows.Forms.CheckBox cbSat;
		protected System.Windows.Forms.Panel panMonthDays;
		private System.Windows.Forms.Label Label_DayOfMonth;
		protected System.Windows.Forms.NumericUpDown DayNumOfMonthTime;
		protected System.Windows.Forms.LinkLabel AdvSettings_Link3;
		private System.Windows.Forms.Label Label_ProfileTitle;
		protected System.Windows.Forms.TextBox ProfileTitle;
		private System.Windows.Forms.Label Label_Description;
		protected System.Windows.Forms.TextBox LongDesc;
		protected System.Windows.Forms.PictureBox ProfileImage;
		protected System.Windows.Forms.Button btn_ChooseImage;
		private System.Windows.Forms.Label Label_TotalSizeSummary;
		protected System.Windows.Forms.Label FileBrowser_TotalFileSizesLabel;
		protected System.Windows.Forms.LinkLabel AdvSettings_Link4;

		#region Windows Form Designer generated code
		/// <summary>
		/// The wizard's pages, one panel per step. wizardform's constructor calls this, so every page
		/// control exists before WireEvents runs in this class's constructor.
		/// </summary>
		protected override void InitializePages()
		{
			this.Page_RegCode = new System.Windows.Forms.Panel();
			this.Page_Files = new System.Windows.Forms.Panel();
			this.Page_Destination = new System.Windows.Forms.Panel();
			this.Page_Schedule = new System.Windows.Forms.Panel();
			this.Page_Profile = new System.Windows.Forms.Panel();
			this.Label_RegCode = new System.Windows.Forms.Label();
			this.TextBox_RegCode = new System.Windows.Forms.TextBox();
			this.Label_Files = new System.Windows.Forms.Label();
			this.FileBrowser_FileList = new System.Windows.Forms.ListView();
			this.ColumnHeader_FileName = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader_FileSize = new System.Windows.Forms.ColumnHeader();
			this.FileBrowser_ImageList = new System.Windows.Forms.ImageList();
			this.FileBrowser_AddFolder = new System.Windows.Forms.Button();
			this.FileBrowser_AddFiles = new System.Windows.Forms.Button();
			this.FileBrowser_RemoveItems = new System.Windows.Forms.Button();
			this.Label_TotalSize = new System.Windows.Forms.Label();
			this.FileBrowser_TotalFileSizes = new System.Windows.Forms.Label();
			this.AdvSettings_Link1 = new System.Windows.Forms.LinkLabel();
			this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.Label_Destination = new System.Windows.Forms.Label();
			this.IsLocalBackup = new System.Windows.Forms.RadioButton();
			this.IsRemoteBackup = new System.Windows.Forms.RadioButton();
			this.LocalDestination_Panel = new System.Windows.Forms.Panel();
			this.Label_ArchiveFolder = new System.Windows.Forms.Label();
			this.FullArchiveFolderName = new System.Windows.Forms.TextBox();
			this.btn_SelectArchiveFolder = new System.Windows.Forms.Button();
			this.Label_FreeSpace = new System.Windows.Forms.Label();
			this.lbl_FreeSpaceValText = new System.Windows.Forms.Label();
			this.RemoteDestination_Panel = new System.Windows.Forms.Panel();
			this.lv__RemoteHost = new System.Windows.Forms.ListView();
			this.ColumnHeader_Host = new System.Windows.Forms.ColumnHeader();
			this.ProfileName = new System.Windows.Forms.ColumnHeader();
			this.m_RemoteHostReset = new System.Windows.Forms.Button();
			this.btn_ToggleAdvanced = new System.Windows.Forms.Button();
			this.RemoteHostStatus = new System.Windows.Forms.Label();
			this.AdvSettings_Link2 = new System.Windows.Forms.LinkLabel();
			this.AdvancedOptions_Panel = new System.Windows.Forms.Panel();
			this.Label_AddHost = new System.Windows.Forms.Label();
			this.NewRemoteHostName = new System.Windows.Forms.TextBox();
			this.btn_AddHost = new System.Windows.Forms.Button();
			this.Label_Schedule = new System.Windows.Forms.Label();
			this.piManualBackup = new System.Windows.Forms.RadioButton();
			this.piScheduledBackup = new System.Windows.Forms.RadioButton();
			this.Schedule_Panel = new System.Windows.Forms.Panel();
			this.ScheduleIntervals = new System.Windows.Forms.ComboBox();
			this.Label_At = new System.Windows.Forms.Label();
			this.ScheduledTime = new System.Windows.Forms.DateTimePicker();
			this.Label_Every = new System.Windows.Forms.Label();
			this.NumberOfBackupsToSkip = new System.Windows.Forms.NumericUpDown();
			this.lb_IntervalStr = new System.Windows.Forms.Label();
			this.ScheduleDetails_Panel = new System.Windows.Forms.Panel();
			this.panWeekDays = new System.Windows.Forms.Panel();
			this.cbSun = new System.Windows.Forms.CheckBox();
			this.cbMon = new System.Windows.Forms.CheckBox();
			this.cbTue = new System.Windows.Forms.CheckBox();
			this.cbWed = new System.Windows.Forms.CheckBox();
			this.cbThu = new System.Windows.Forms.CheckBox();
			this.cbFri = new System.Windows.Forms.CheckBox();
			this.cbSat = new System.Windows.Forms.CheckBox();
			this.panMonthDays = new System.Windows.Forms.Panel();
			this.Label_DayOfMonth = new System.Windows.Forms.Label();
			this.DayNumOfMonthTime = new System.Windows.Forms.NumericUpDown();
			this.AdvSettings_Link3 = new System.Windows.Forms.LinkLabel();
			this.Label_ProfileTitle = new System.Windows.Forms.Label();
			this.ProfileTitle = new System.Windows.Forms.TextBox();
			this.Label_Description = new System.Windows.Forms.Label();
			this.LongDesc = new System.Windows.Forms.TextBox();
			this.ProfileImage = new System.Windows.Forms.PictureBox();
			this.btn_ChooseImage = new System.Windows.Forms.Button();
			this.Label_TotalSizeSummary = new System.Windows.Forms.Label();
			this.FileBrowser_TotalFileSizesLabel = new System.Windows.Forms.Label();
			this.AdvSettings_Link4 = new System.Windows.Forms.LinkLabel();
			this.Page_RegCode.SuspendLayout();
			this.Page_Files.SuspendLayout();
			this.Page_Destination.SuspendLayout();
			this.Page_Schedule.SuspendLayout();
			this.Page_Profile.SuspendLayout();
			this.LocalDestination_Panel.SuspendLayout();
			this.RemoteDestination_Panel.SuspendLayout();
			this.AdvancedOptions_Panel.SuspendLayout();
			this.Schedule_Panel.SuspendLayout();
			this.ScheduleDetails_Panel.SuspendLayout();
			this.panWeekDays.SuspendLayout();
			this.panMonthDays.SuspendLayout();
			this.SuspendLayout();
			// 
			// Page_RegCode
			// 
			this.Page_RegCode.Controls.Add(this.Label_RegCode);
			this.Page_RegCode.Controls.Add(this.TextBox_RegCode);
			this.Page_RegCode.Location = new System.Drawing.Point(160, 8);
			this.Page_RegCode.Name = "Page_RegCode";
			this.Page_RegCode.Size = new System.Drawing.Size(432, 352);
			this.Page_RegCode.TabIndex = 3;
			this.Page_RegCode.Visible = false;
			// 
			// Page_Files
			// 
			this.Page_Files.Controls.Add(this.Label_Files);
			this.Page_Files.Controls.Add(this.FileBrowser_FileList);
			this.Page_Files.Controls.Add(this.FileBrowser_AddFolder);
			this.Page_Files.Controls.Add(this.FileBrowser_AddFiles);
			this.Page_Files.Controls.Add(this.FileBrowser_RemoveItems);
			this.Page_Files.Controls.Add(this.Label_TotalSize);
			this.Page_Files.Controls.Add(this.FileBrowser_TotalFileSizes);
			this.Page_Files.Controls.Add(this.AdvSettings_Link1);
			this.Page_Files.Location = new System.Drawing.Point(160, 8);
			this.Page_Files.Name = "Page_Files";
			this.Page_Files.Size = new System.Drawing.Size(432, 352);
			this.Page_Files.TabIndex = 4;
			this.Page_Files.Visible = false;
			// 
			// Page_Destination
			// 
			this.Page_Destination.Controls.Add(this.Label_Destination);
			this.Page_Destination.Controls.Add(this.IsLocalBackup);
			this.Page_Destination.Controls.Add(this.IsRemoteBackup);
			this.Page_Destination.Controls.Add(this.LocalDestination_Panel);
			this.Page_Destination.Controls.Add(this.RemoteDestination_Panel);
			this.Page_Destination.Controls.Add(this.AdvSettings_Link2);
			this.Page_Destination.Location = new System.Drawing.Point(160, 8);
			this.Page_Destination.Name = "Page_Destination";
			this.Page_Destination.Size = new System.Drawing.Size(432, 352);
			this.Page_Destination.TabIndex = 5;
			this.Page_Destination.Visible = false;
			// 
			// Page_Schedule
			// 
			this.Page_Schedule.Controls.Add(this.Label_Schedule);
			this.Page_Schedule.Controls.Add(this.piManualBackup);
			this.Page_Schedule.Controls.Add(this.piScheduledBackup);
			this.Page_Schedule.Controls.Add(this.Schedule_Panel);
			this.Page_Schedule.Controls.Add(this.ScheduleDetails_Panel);
			this.Page_Schedule.Controls.Add(this.AdvSettings_Link3);
			this.Page_Schedule.Location = new System.Drawing.Point(160, 8);
			this.Page_Schedule.Name = "Page_Schedule";
			this.Page_Schedule.Size = new System.Drawing.Size(432, 352);
			this.Page_Schedule.TabIndex = 6;
			this.Page_Schedule.Visible = false;
			// 
			// Page_Profile
			// 
			this.Page_Profile.Controls.Add(this.Label_ProfileTitle);
			this.Page_Profile.Controls.Add(this.ProfileTitle);
			this.Page_Profile.Controls.Add(this.Label_Description);
			this.Page_Profile.Controls.Add(this.LongDesc);
			this.Page_Profile.Controls.Add(this.ProfileImage);
			this.Page_Profile.Controls.Add(this.btn_ChooseImage);
			this.Page_Profile.Controls.Add(this.Label_TotalSizeSummary);
			this.Page_Profile.Controls.Add(this.FileBrowser_TotalFileSizesLabel);
			this.Page_Profile.Controls.Add(this.AdvSettings_Link4);
			this.Page_Profile.Location = new System.Drawing.Point(160, 8);
			this.Page_Profile.Name = "Page_Profile";
			this.Page_Profile.Size = new System.Drawing.Size(432, 352);
			this.Page_Profile.TabIndex = 7;
			this.Page_Profile.Visible = false;
			// 
			// Label_RegCode
			// 
			this.Label_RegCode.Location = new System.Drawing.Point(8, 16);
			this.Label_RegCode.Name = "Label_RegCode";
			this.Label_RegCode.Size = new System.Drawing.Size(416, 48);
			this.Label_RegCode.TabIndex = 0;
			this.Label_RegCode.Text = "If you have a registration code, enter it below. Leave it empty to go on with the current edition.";
			// 
			// TextBox_RegCode
			// 
			this.TextBox_RegCode.Location = new System.Drawing.Point(8, 72);
			this.TextBox_RegCode.Name = "TextBox_RegCode";
			this.TextBox_RegCode.Size = new System.Drawing.Size(280, 20);
			this.TextBox_RegCode.TabIndex = 1;
			this.TextBox_RegCode.Text = "";
			// 
			// Label_Files
			// 
			this.Label_Files.Location = new System.Drawing.Point(8, 8);
			this.Label_Files.Name = "Label_Files";
			this.Label_Files.Size = new System.Drawing.Size(416, 20);
			this.Label_Files.TabIndex = 0;
			this.Label_Files.Text = "Select the files and folders to back up:";
			// 
			// FileBrowser_FileList
			// 
			this.FileBrowser_FileList.AllowDrop = true;
			this.FileBrowser_FileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.ColumnHeader_FileName,
				this.ColumnHeader_FileSize});
			this.FileBrowser_FileList.FullRowSelect = true;
			this.FileBrowser_FileList.HideSelection = false;
			this.FileBrowser_FileList.Location = new System.Drawing.Point(8, 32);
			this.FileBrowser_FileList.Name = "FileBrowser_FileList";
			this.FileBrowser_FileList.Size = new System.Drawing.Size(320, 256);
			this.FileBrowser_FileList.SmallImageList = this.FileBrowser_ImageList;
			this.FileBrowser_FileList.TabIndex = 1;
			this.FileBrowser_FileList.View = System.Windows.Forms.View.Details;
			// 
			// ColumnHeader_FileName
			// 
			this.ColumnHeader_FileName.Text = "Name";
			this.ColumnHeader_FileName.Width = 220;
			// 
			// ColumnHeader_FileSize
			// 
			this.ColumnHeader_FileSize.Text = "Size";
			this.ColumnHeader_FileSize.Width = 80;
			// 
			// FileBrowser_ImageList
			// 
			this.FileBrowser_ImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.FileBrowser_ImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.FileBrowser_ImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// FileBrowser_AddFolder
			// 
			this.FileBrowser_AddFolder.Location = new System.Drawing.Point(336, 32);
			this.FileBrowser_AddFolder.Name = "FileBrowser_AddFolder";
			this.FileBrowser_AddFolder.Size = new System.Drawing.Size(88, 23);
			this.FileBrowser_AddFolder.TabIndex = 2;
			this.FileBrowser_AddFolder.Text = "Add Folder...";
			// 
			// FileBrowser_AddFiles
			// 
			this.FileBrowser_AddFiles.Location = new System.Drawing.Point(336, 64);
			this.FileBrowser_AddFiles.Name = "FileBrowser_AddFiles";
			this.FileBrowser_AddFiles.Size = new System.Drawing.Size(88, 23);
			this.FileBrowser_AddFiles.TabIndex = 3;
			this.FileBrowser_AddFiles.Text = "Add Files...";
			// 
			// FileBrowser_RemoveItems
			// 
			this.FileBrowser_RemoveItems.Enabled = false;
			this.FileBrowser_RemoveItems.Location = new System.Drawing.Point(336, 96);
			this.FileBrowser_RemoveItems.Name = "FileBrowser_RemoveItems";
			this.FileBrowser_RemoveItems.Size = new System.Drawing.Size(88, 23);
			this.FileBrowser_RemoveItems.TabIndex = 4;
			this.FileBrowser_RemoveItems.Text = "Remove";
			// 
			// Label_TotalSize
			// 
			this.Label_TotalSize.Location = new System.Drawing.Point(8, 296);
			this.Label_TotalSize.Name = "Label_TotalSize";
			this.Label_TotalSize.Size = new System.Drawing.Size(72, 20);
			this.Label_TotalSize.TabIndex = 5;
			this.Label_TotalSize.Text = "Total size:";
			// 
			// FileBrowser_TotalFileSizes
			// 
			this.FileBrowser_TotalFileSizes.Location = new System.Drawing.Point(80, 296);
			this.FileBrowser_TotalFileSizes.Name = "FileBrowser_TotalFileSizes";
			this.FileBrowser_TotalFileSizes.Size = new System.Drawing.Size(160, 20);
			this.FileBrowser_TotalFileSizes.TabIndex = 6;
			this.FileBrowser_TotalFileSizes.Text = "";
			// 
			// AdvSettings_Link1
			// 
			this.AdvSettings_Link1.Location = new System.Drawing.Point(8, 328);
			this.AdvSettings_Link1.Name = "AdvSettings_Link1";
			this.AdvSettings_Link1.Size = new System.Drawing.Size(200, 20);
			this.AdvSettings_Link1.TabIndex = 7;
			this.AdvSettings_Link1.TabStop = true;
			this.AdvSettings_Link1.Text = "Advanced settings...";
			// 
			// dlgOpenFile
			// 
			this.dlgOpenFile.Filter = "All files (*.*)|*.*";
			this.dlgOpenFile.Multiselect = true;
			this.dlgOpenFile.Title = "Select Files to Back Up";
			// 
			// Label_Destination
			// 
			this.Label_Destination.Location = new System.Drawing.Point(8, 8);
			this.Label_Destination.Name = "Label_Destination";
			this.Label_Destination.Size = new System.Drawing.Size(416, 20);
			this.Label_Destination.TabIndex = 0;
			this.Label_Destination.Text = "Where do you want to keep the backup?";
			// 
			// IsLocalBackup
			// 
			this.IsLocalBackup.Checked = true;
			this.IsLocalBackup.Location = new System.Drawing.Point(8, 32);
			this.IsLocalBackup.Name = "IsLocalBackup";
			this.IsLocalBackup.Size = new System.Drawing.Size(200, 24);
			this.IsLocalBackup.TabIndex = 1;
			this.IsLocalBackup.TabStop = true;
			this.IsLocalBackup.Text = "On this computer or a drive";
			// 
			// IsRemoteBackup
			// 
			this.IsRemoteBackup.Location = new System.Drawing.Point(216, 32);
			this.IsRemoteBackup.Name = "IsRemoteBackup";
			this.IsRemoteBackup.Size = new System.Drawing.Size(200, 24);
			this.IsRemoteBackup.TabIndex = 2;
			this.IsRemoteBackup.Text = "On another computer";
			// 
			// LocalDestination_Panel
			// 
			this.LocalDestination_Panel.Controls.Add(this.Label_ArchiveFolder);
			this.LocalDestination_Panel.Controls.Add(this.FullArchiveFolderName);
			this.LocalDestination_Panel.Controls.Add(this.btn_SelectArchiveFolder);
			this.LocalDestination_Panel.Controls.Add(this.Label_FreeSpace);
			this.LocalDestination_Panel.Controls.Add(this.lbl_FreeSpaceValText);
			this.LocalDestination_Panel.Location = new System.Drawing.Point(8, 64);
			this.LocalDestination_Panel.Name = "LocalDestination_Panel";
			this.LocalDestination_Panel.Size = new System.Drawing.Size(416, 224);
			this.LocalDestination_Panel.TabIndex = 3;
			// 
			// Label_ArchiveFolder
			// 
			this.Label_ArchiveFolder.Location = new System.Drawing.Point(0, 8);
			this.Label_ArchiveFolder.Name = "Label_ArchiveFolder";
			this.Label_ArchiveFolder.Size = new System.Drawing.Size(120, 20);
			this.Label_ArchiveFolder.TabIndex = 0;
			this.Label_ArchiveFolder.Text = "Destination folder:";
			// 
			// FullArchiveFolderName
			// 
			this.FullArchiveFolderName.Location = new System.Drawing.Point(0, 32);
			this.FullArchiveFolderName.Name = "FullArchiveFolderName";
			this.FullArchiveFolderName.Size = new System.Drawing.Size(320, 20);
			this.FullArchiveFolderName.TabIndex = 1;
			this.FullArchiveFolderName.Text = "";
			// 
			// btn_SelectArchiveFolder
			// 
			this.btn_SelectArchiveFolder.Location = new System.Drawing.Point(328, 30);
			this.btn_SelectArchiveFolder.Name = "btn_SelectArchiveFolder";
			this.btn_SelectArchiveFolder.Size = new System.Drawing.Size(80, 23);
			this.btn_SelectArchiveFolder.TabIndex = 2;
			this.btn_SelectArchiveFolder.Text = "Browse...";
			// 
			// Label_FreeSpace
			// 
			this.Label_FreeSpace.Location = new System.Drawing.Point(0, 64);
			this.Label_FreeSpace.Name = "Label_FreeSpace";
			this.Label_FreeSpace.Size = new System.Drawing.Size(72, 20);
			this.Label_FreeSpace.TabIndex = 3;
			this.Label_FreeSpace.Text = "Free space:";
			// 
			// lbl_FreeSpaceValText
			// 
			this.lbl_FreeSpaceValText.Location = new System.Drawing.Point(72, 64);
			this.lbl_FreeSpaceValText.Name = "lbl_FreeSpaceValText";
			this.lbl_FreeSpaceValText.Size = new System.Drawing.Size(160, 20);
			this.lbl_FreeSpaceValText.TabIndex = 4;
			this.lbl_FreeSpaceValText.Text = "";
			// 
			// RemoteDestination_Panel
			// 
			this.RemoteDestination_Panel.Controls.Add(this.lv__RemoteHost);
			this.RemoteDestination_Panel.Controls.Add(this.m_RemoteHostReset);
			this.RemoteDestination_Panel.Controls.Add(this.btn_ToggleAdvanced);
			this.RemoteDestination_Panel.Controls.Add(this.RemoteHostStatus);
			this.RemoteDestination_Panel.Location = new System.Drawing.Point(8, 64);
			this.RemoteDestination_Panel.Name = "RemoteDestination_Panel";
			this.RemoteDestination_Panel.Size = new System.Drawing.Size(416, 224);
			this.RemoteDestination_Panel.TabIndex = 4;
			this.RemoteDestination_Panel.Visible = false;
			// 
			// lv__RemoteHost
			// 
			this.lv__RemoteHost.CheckBoxes = true;
			this.lv__RemoteHost.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.ColumnHeader_Host,
				this.ProfileName});
			this.lv__RemoteHost.FullRowSelect = true;
			this.lv__RemoteHost.HideSelection = false;
			this.lv__RemoteHost.Location = new System.Drawing.Point(0, 8);
			this.lv__RemoteHost.MultiSelect = false;
			this.lv__RemoteHost.Name = "lv__RemoteHost";
			this.lv__RemoteHost.Size = new System.Drawing.Size(320, 176);
			this.lv__RemoteHost.TabIndex = 0;
			this.lv__RemoteHost.View = System.Windows.Forms.View.Details;
			// 
			// ColumnHeader_Host
			// 
			this.ColumnHeader_Host.Text = "Computer";
			this.ColumnHeader_Host.Width = 200;
			// 
			// ProfileName
			// 
			this.ProfileName.Text = "";
			this.ProfileName.Width = 100;
			// 
			// m_RemoteHostReset
			// 
			this.m_RemoteHostReset.Location = new System.Drawing.Point(328, 8);
			this.m_RemoteHostReset.Name = "m_RemoteHostReset";
			this.m_RemoteHostReset.Size = new System.Drawing.Size(88, 23);
			this.m_RemoteHostReset.TabIndex = 1;
			this.m_RemoteHostReset.Text = "Credentials...";
			// 
			// btn_ToggleAdvanced
			// 
			this.btn_ToggleAdvanced.Location = new System.Drawing.Point(328, 40);
			this.btn_ToggleAdvanced.Name = "btn_ToggleAdvanced";
			this.btn_ToggleAdvanced.Size = new System.Drawing.Size(88, 23);
			this.btn_ToggleAdvanced.TabIndex = 2;
			this.btn_ToggleAdvanced.Text = "Advanced >>";
			// 
			// RemoteHostStatus
			// 
			this.RemoteHostStatus.Location = new System.Drawing.Point(0, 192);
			this.RemoteHostStatus.Name = "RemoteHostStatus";
			this.RemoteHostStatus.Size = new System.Drawing.Size(416, 20);
			this.RemoteHostStatus.TabIndex = 3;
			this.RemoteHostStatus.Text = "";
			// 
			// AdvSettings_Link2
			// 
			this.AdvSettings_Link2.Location = new System.Drawing.Point(8, 328);
			this.AdvSettings_Link2.Name = "AdvSettings_Link2";
			this.AdvSettings_Link2.Size = new System.Drawing.Size(200, 20);
			this.AdvSettings_Link2.TabIndex = 5;
			this.AdvSettings_Link2.TabStop = true;
			this.AdvSettings_Link2.Text = "Advanced settings...";
			// 
			// AdvancedOptions_Panel
			// 
			this.AdvancedOptions_Panel.Controls.Add(this.Label_AddHost);
			this.AdvancedOptions_Panel.Controls.Add(this.NewRemoteHostName);
			this.AdvancedOptions_Panel.Controls.Add(this.btn_AddHost);
			this.AdvancedOptions_Panel.BackColor = System.Drawing.Color.White;
			this.AdvancedOptions_Panel.Location = new System.Drawing.Point(0, 0);
			this.AdvancedOptions_Panel.Name = "AdvancedOptions_Panel";
			this.AdvancedOptions_Panel.Size = new System.Drawing.Size(152, 368);
			this.AdvancedOptions_Panel.TabIndex = 1;
			this.AdvancedOptions_Panel.Visible = false;
			// 
			// Label_AddHost
			// 
			this.Label_AddHost.Location = new System.Drawing.Point(8, 16);
			this.Label_AddHost.Name = "Label_AddHost";
			this.Label_AddHost.Size = new System.Drawing.Size(136, 32);
			this.Label_AddHost.TabIndex = 0;
			this.Label_AddHost.Text = "Add another computer by name:";
			// 
			// NewRemoteHostName
			// 
			this.NewRemoteHostName.Location = new System.Drawing.Point(8, 56);
			this.NewRemoteHostName.Name = "NewRemoteHostName";
			this.NewRemoteHostName.Size = new System.Drawing.Size(136, 20);
			this.NewRemoteHostName.TabIndex = 1;
			this.NewRemoteHostName.Text = "";
			// 
			// btn_AddHost
			// 
			this.btn_AddHost.Location = new System.Drawing.Point(8, 84);
			this.btn_AddHost.Name = "btn_AddHost";
			this.btn_AddHost.Size = new System.Drawing.Size(75, 23);
			this.btn_AddHost.TabIndex = 2;
			this.btn_AddHost.Text = "Add";
			// 
			// Label_Schedule
			// 
			this.Label_Schedule.Location = new System.Drawing.Point(8, 8);
			this.Label_Schedule.Name = "Label_Schedule";
			this.Label_Schedule.Size = new System.Drawing.Size(416, 20);
			this.Label_Schedule.TabIndex = 0;
			this.Label_Schedule.Text = "When do you want to back up?";
			// 
			// piManualBackup
			// 
			this.piManualBackup.Location = new System.Drawing.Point(8, 32);
			this.piManualBackup.Name = "piManualBackup";
			this.piManualBackup.Size = new System.Drawing.Size(200, 24);
			this.piManualBackup.TabIndex = 1;
			this.piManualBackup.Text = "Only when I start it";
			// 
			// piScheduledBackup
			// 
			this.piScheduledBackup.Location = new System.Drawing.Point(8, 56);
			this.piScheduledBackup.Name = "piScheduledBackup";
			this.piScheduledBackup.Size = new System.Drawing.Size(200, 24);
			this.piScheduledBackup.TabIndex = 2;
			this.piScheduledBackup.Text = "On a schedule";
			// 
			// Schedule_Panel
			// 
			this.Schedule_Panel.Controls.Add(this.ScheduleIntervals);
			this.Schedule_Panel.Controls.Add(this.Label_At);
			this.Schedule_Panel.Controls.Add(this.ScheduledTime);
			this.Schedule_Panel.Controls.Add(this.Label_Every);
			this.Schedule_Panel.Controls.Add(this.NumberOfBackupsToSkip);
			this.Schedule_Panel.Controls.Add(this.lb_IntervalStr);
			this.Schedule_Panel.Location = new System.Drawing.Point(24, 88);
			this.Schedule_Panel.Name = "Schedule_Panel";
			this.Schedule_Panel.Size = new System.Drawing.Size(400, 64);
			this.Schedule_Panel.TabIndex = 3;
			// 
			// ScheduleIntervals
			// 
			this.ScheduleIntervals.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ScheduleIntervals.Location = new System.Drawing.Point(0, 4);
			this.ScheduleIntervals.Name = "ScheduleIntervals";
			this.ScheduleIntervals.Size = new System.Drawing.Size(96, 21);
			this.ScheduleIntervals.TabIndex = 0;
			// 
			// Label_At
			// 
			this.Label_At.Location = new System.Drawing.Point(104, 6);
			this.Label_At.Name = "Label_At";
			this.Label_At.Size = new System.Drawing.Size(24, 20);
			this.Label_At.TabIndex = 1;
			this.Label_At.Text = "at";
			// 
			// ScheduledTime
			// 
			this.ScheduledTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.ScheduledTime.Location = new System.Drawing.Point(128, 4);
			this.ScheduledTime.Name = "ScheduledTime";
			this.ScheduledTime.ShowUpDown = true;
			this.ScheduledTime.Size = new System.Drawing.Size(96, 20);
			this.ScheduledTime.TabIndex = 2;
			// 
			// Label_Every
			// 
			this.Label_Every.Location = new System.Drawing.Point(0, 38);
			this.Label_Every.Name = "Label_Every";
			this.Label_Every.Size = new System.Drawing.Size(40, 20);
			this.Label_Every.TabIndex = 3;
			this.Label_Every.Text = "Every";
			// 
			// NumberOfBackupsToSkip
			// 
			this.NumberOfBackupsToSkip.Location = new System.Drawing.Point(40, 36);
			this.NumberOfBackupsToSkip.Maximum = new decimal(new int[] {99, 0, 0, 0});
			this.NumberOfBackupsToSkip.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.NumberOfBackupsToSkip.Name = "NumberOfBackupsToSkip";
			this.NumberOfBackupsToSkip.Size = new System.Drawing.Size(48, 20);
			this.NumberOfBackupsToSkip.TabIndex = 4;
			this.NumberOfBackupsToSkip.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// lb_IntervalStr
			// 
			this.lb_IntervalStr.Location = new System.Drawing.Point(96, 38);
			this.lb_IntervalStr.Name = "lb_IntervalStr";
			this.lb_IntervalStr.Size = new System.Drawing.Size(120, 20);
			this.lb_IntervalStr.TabIndex = 5;
			this.lb_IntervalStr.Text = "day(s)";
			// 
			// ScheduleDetails_Panel
			// 
			this.ScheduleDetails_Panel.Controls.Add(this.panWeekDays);
			this.ScheduleDetails_Panel.Controls.Add(this.panMonthDays);
			this.ScheduleDetails_Panel.Location = new System.Drawing.Point(24, 160);
			this.ScheduleDetails_Panel.Name = "ScheduleDetails_Panel";
			this.ScheduleDetails_Panel.Size = new System.Drawing.Size(400, 80);
			this.ScheduleDetails_Panel.TabIndex = 4;
			// 
			// panWeekDays
			// 
			this.panWeekDays.Controls.Add(this.cbSun);
			this.panWeekDays.Controls.Add(this.cbMon);
			this.panWeekDays.Controls.Add(this.cbTue);
			this.panWeekDays.Controls.Add(this.cbWed);
			this.panWeekDays.Controls.Add(this.cbThu);
			this.panWeekDays.Controls.Add(this.cbFri);
			this.panWeekDays.Controls.Add(this.cbSat);
			this.panWeekDays.Location = new System.Drawing.Point(0, 0);
			this.panWeekDays.Name = "panWeekDays";
			this.panWeekDays.Size = new System.Drawing.Size(400, 32);
			this.panWeekDays.TabIndex = 0;
			this.panWeekDays.Visible = false;
			// 
			// cbSun
			// 
			this.cbSun.Location = new System.Drawing.Point(0, 4);
			this.cbSun.Name = "cbSun";
			this.cbSun.Size = new System.Drawing.Size(52, 24);
			this.cbSun.TabIndex = 0;
			this.cbSun.Text = "Sun";
			// 
			// cbMon
			// 
			this.cbMon.Location = new System.Drawing.Point(56, 4);
			this.cbMon.Name = "cbMon";
			this.cbMon.Size = new System.Drawing.Size(52, 24);
			this.cbMon.TabIndex = 1;
			this.cbMon.Text = "Mon";
			// 
			// cbTue
			// 
			this.cbTue.Location = new System.Drawing.Point(112, 4);
			this.cbTue.Name = "cbTue";
			this.cbTue.Size = new System.Drawing.Size(52, 24);
			this.cbTue.TabIndex = 2;
			this.cbTue.Text = "Tue";
			// 
			// cbWed
			// 
			this.cbWed.Location = new System.Drawing.Point(168, 4);
			this.cbWed.Name = "cbWed";
			this.cbWed.Size = new System.Drawing.Size(52, 24);
			this.cbWed.TabIndex = 3;
			this.cbWed.Text = "Wed";
			// 
			// cbThu
			// 
			this.cbThu.Location = new System.Drawing.Point(224, 4);
			this.cbThu.Name = "cbThu";
			this.cbThu.Size = new System.Drawing.Size(52, 24);
			this.cbThu.TabIndex = 4;
			this.cbThu.Text = "Thu";
			// 
			// cbFri
			// 
			this.cbFri.Location = new System.Drawing.Point(280, 4);
			this.cbFri.Name = "cbFri";
			this.cbFri.Size = new System.Drawing.Size(52, 24);
			this.cbFri.TabIndex = 5;
			this.cbFri.Text = "Fri";
			// 
			// cbSat
			// 
			this.cbSat.Location = new System.Drawing.Point(336, 4);
			this.cbSat.Name = "cbSat";
			this.cbSat.Size = new System.Drawing.Size(52, 24);
			this.cbSat.TabIndex = 6;
			this.cbSat.Text = "Sat";
			// 
			// panMonthDays
			// 
			this.panMonthDays.Controls.Add(this.Label_DayOfMonth);
			this.panMonthDays.Controls.Add(this.DayNumOfMonthTime);
			this.panMonthDays.Location = new System.Drawing.Point(0, 40);
			this.panMonthDays.Name = "panMonthDays";
			this.panMonthDays.Size = new System.Drawing.Size(400, 32);
			this.panMonthDays.TabIndex = 1;
			this.panMonthDays.Visible = false;
			// 
			// Label_DayOfMonth
			// 
			this.Label_DayOfMonth.Location = new System.Drawing.Point(0, 6);
			this.Label_DayOfMonth.Name = "Label_DayOfMonth";
			this.Label_DayOfMonth.Size = new System.Drawing.Size(80, 20);
			this.Label_DayOfMonth.TabIndex = 0;
			this.Label_DayOfMonth.Text = "Day of month:";
			// 
			// DayNumOfMonthTime
			// 
			this.DayNumOfMonthTime.Location = new System.Drawing.Point(80, 4);
			this.DayNumOfMonthTime.Maximum = new decimal(new int[] {31, 0, 0, 0});
			this.DayNumOfMonthTime.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.DayNumOfMonthTime.Name = "DayNumOfMonthTime";
			this.DayNumOfMonthTime.Size = new System.Drawing.Size(48, 20);
			this.DayNumOfMonthTime.TabIndex = 1;
			this.DayNumOfMonthTime.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// AdvSettings_Link3
			// 
			this.AdvSettings_Link3.Location = new System.Drawing.Point(8, 328);
			this.AdvSettings_Link3.Name = "AdvSettings_Link3";
			this.AdvSettings_Link3.Size = new System.Drawing.Size(200, 20);
			this.AdvSettings_Link3.TabIndex = 5;
			this.AdvSettings_Link3.TabStop = true;
			this.AdvSettings_Link3.Text = "Advanced settings...";
			// 
			// Label_ProfileTitle
			// 
			this.Label_ProfileTitle.Location = new System.Drawing.Point(8, 8);
			this.Label_ProfileTitle.Name = "Label_ProfileTitle";
			this.Label_ProfileTitle.Size = new System.Drawing.Size(120, 20);
			this.Label_ProfileTitle.TabIndex = 0;
			this.Label_ProfileTitle.Text = "Profile name:";
			// 
			// ProfileTitle
			// 
			this.ProfileTitle.Location = new System.Drawing.Point(8, 32);
			this.ProfileTitle.Name = "ProfileTitle";
			this.ProfileTitle.Size = new System.Drawing.Size(320, 20);
			this.ProfileTitle.TabIndex = 1;
			this.ProfileTitle.Text = "";
			// 
			// Label_Description
			// 
			this.Label_Description.Location = new System.Drawing.Point(8, 64);
			this.Label_Description.Name = "Label_Description";
			this.Label_Description.Size = new System.Drawing.Size(120, 20);
			this.Label_Description.TabIndex = 2;
			this.Label_Description.Text = "Description:";
			// 
			// LongDesc
			// 
			this.LongDesc.Location = new System.Drawing.Point(8, 88);
			this.LongDesc.Multiline = true;
			this.LongDesc.Name = "LongDesc";
			this.LongDesc.Size = new System.Drawing.Size(320, 80);
			this.LongDesc.TabIndex = 3;
			this.LongDesc.Text = "";
			// 
			// ProfileImage
			// 
			this.ProfileImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ProfileImage.Location = new System.Drawing.Point(344, 32);
			this.ProfileImage.Name = "ProfileImage";
			this.ProfileImage.Size = new System.Drawing.Size(64, 64);
			this.ProfileImage.TabIndex = 4;
			this.ProfileImage.TabStop = false;
			// 
			// btn_ChooseImage
			// 
			this.btn_ChooseImage.Location = new System.Drawing.Point(336, 104);
			this.btn_ChooseImage.Name = "btn_ChooseImage";
			this.btn_ChooseImage.Size = new System.Drawing.Size(80, 23);
			this.btn_ChooseImage.TabIndex = 5;
			this.btn_ChooseImage.Text = "Picture...";
			// 
			// Label_TotalSizeSummary
			// 
			this.Label_TotalSizeSummary.Location = new System.Drawing.Point(8, 184);
			this.Label_TotalSizeSummary.Name = "Label_TotalSizeSummary";
			this.Label_TotalSizeSummary.Size = new System.Drawing.Size(120, 20);
			this.Label_TotalSizeSummary.TabIndex = 6;
			this.Label_TotalSizeSummary.Text = "Total size of files:";
			// 
			// FileBrowser_TotalFileSizesLabel
			// 
			this.FileBrowser_TotalFileSizesLabel.Location = new System.Drawing.Point(128, 184);
			this.FileBrowser_TotalFileSizesLabel.Name = "FileBrowser_TotalFileSizesLabel";
			this.FileBrowser_TotalFileSizesLabel.Size = new System.Drawing.Size(160, 20);
			this.FileBrowser_TotalFileSizesLabel.TabIndex = 7;
			this.FileBrowser_TotalFileSizesLabel.Text = "";
			// 
			// AdvSettings_Link4
			// 
			this.AdvSettings_Link4.Location = new System.Drawing.Point(8, 328);
			this.AdvSettings_Link4.Name = "AdvSettings_Link4";
			this.AdvSettings_Link4.Size = new System.Drawing.Size(200, 20);
			this.AdvSettings_Link4.TabIndex = 8;
			this.AdvSettings_Link4.TabStop = true;
			this.AdvSettings_Link4.Text = "Advanced settings...";
			// 
			// BackupWizardForm
			// 
			this.Controls.Add(this.Page_RegCode);
			this.Controls.Add(this.Page_Files);
			this.Controls.Add(this.Page_Destination);
			this.Controls.Add(this.Page_Schedule);
			this.Controls.Add(this.Page_Profile);
			this.Controls.Add(this.AdvancedOptions_Panel);
			this.StepPages = new System.Windows.Forms.Control[] {
				this.Page_RegCode,
				this.Page_Files,
				this.Page_Destination,
				this.Page_Schedule,
				this.Page_Profile};
			this.Name = "BackupWizardForm";
			this.Page_RegCode.ResumeLayout(false);
			this.Page_Files.ResumeLayout(false);
			this.Page_Destination.ResumeLayout(false);
			this.Page_Schedule.ResumeLayout(false);
			this.Page_Profile.ResumeLayout(false);
			this.LocalDestination_Panel.ResumeLayout(false);
			this.RemoteDestination_Panel.ResumeLayout(false);
			this.AdvancedOptions_Panel.ResumeLayout(false);
			this.Schedule_Panel.ResumeLayout(false);
			this.ScheduleDetails_Panel.ResumeLayout(false);
			this.panWeekDays.ResumeLayout(false);
			this.panMonthDays.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
