namespace AlbeTec
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class SettingsForm
    {
        /// <summary>
        /// Creates the window's controls: the page buttons on the left (General, Account and Host,
        /// whose images are blank placeholders), the General, Data Transfer, Sounds and Logging tabs,
        /// the Account panel, the Host Mode and Hosted Users tabs, and OK, Cancel and Help. The
        /// field names are kept; each control's text fits the handler and setting SettingsWindow
        /// gives it.
        /// </summary>
        private void Initialize_Components()
        {
            this.components = new Container();
            this.MainPanel = new Panel();
            this.AdvancedPanel = new Panel();
            this.WarningIcon = new PictureBox();
            this.ScheduleLabel = new Label();
            this.GeneralPanel = new Panel();
            this.ExportIcon = new PictureBox();
            this.IntervalLabel = new Label();
            this.TopPanel = new Panel();
            this.SourceIcon = new PictureBox();
            this.DestinationLabel = new Label();
            this.RightPanel = new Panel();
            this.MainTabs = new TabControl();
            this.GeneralTab = new TabPage();
            this.OptionsGroup = new GroupBox();
            this.FollowLinksCheck = new CheckBox();
            this.IncludeSystemCheck = new CheckBox();
            this.IncludeHiddenCheck = new CheckBox();
            this.EncryptCheck = new CheckBox();
            this.BasicOptionsGroup = new GroupBox();
            this.TimeoutLabel = new Label();
            this.TimeoutTextBox = new TextBox();
            this.DetectButton = new Button();
            this.AdvancedTab = new TabPage();
            this.CompressionHintLabel = new Label();
            this.CompressionLevelBar = new TrackBar();
            this.CompressionLevelLabel = new Label();
            this.CompressionValueLabel = new Label();
            this.LimitLabel = new Label();
            this.ExclusionTab = new TabPage();
            this.ProtectCheck = new CheckBox();
            this.LoggingGroup = new GroupBox();
            this.LogLevelCombo = new ComboBox();
            this.LogFileLabel = new Label();
            this.LogBrowseButton = new Button();
            this.LogClearButton = new Button();
            this.LoggingTab = new TabPage();
            this.ArchiveSizeGroup = new GroupBox();
            this.MaxSizeLabel = new Label();
            this.UnitCombo = new ComboBox();
            this.LogHintLabel = new Label();
            this.RetentionCount = new NumericUpDown();
            this.ProxyLabel = new Label();
            this.PathTextBox = new TextBox();
            this.AuthButton = new Button();
            this.SettingsPanel = new Panel();
            this.ScheduleGroup = new GroupBox();
            this.PortLabel = new Label();
            this.PortTextBox = new TextBox();
            this.LimitHintLabel = new Label();
            this.UserTextBox = new TextBox();
            this.CompressCheck = new CheckBox();
            this.RetentionLabel = new Label();
            this.ScheduleButton = new Button();
            this.CancelButton = new Button();
            this.SubTabs = new TabControl();
            this.ScheduleTab = new TabPage();
            this.EnableCheck = new CheckBox();
            this.ExclusionsGroup = new GroupBox();
            this.NameTextBox = new TextBox();
            this.ApplyButton = new Button();
            this.ArchiveSizeLabel = new Label();
            this.TextBox_ArchiveSize = new TextBox();
            this.PurgeButton = new Button();
            this.NetworkTab = new TabPage();
            this.LeftPanel = new Panel();
            this.ServerList = new ListView();
            this.ColumnName = new ColumnHeader();
            this.ColumnSize = new ColumnHeader();
            this.ColumnDate = new ColumnHeader();
            this.ColumnStatus = new ColumnHeader();
            this.ColumnPath = new ColumnHeader();
            this.SourceLabel = new Label();
            this.ServerLabel = new Label();
            this.HelpButton = new Button();
            this.ResetButton = new Button();
            this.TestButton = new Button();
            this.BottomPanel = new Panel();
            this.AddExclusionButton = new Button();
            this.BrowseButton = new Button();
            this.ProxyButton = new Button();
            this.FolderDialog = new FolderBrowserDialog();
            this.IconList = new ImageList(this.components);
            this.MainPanel.SuspendLayout();
            this.AdvancedPanel.SuspendLayout();
            this.GeneralPanel.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.RightPanel.SuspendLayout();
            this.MainTabs.SuspendLayout();
            this.GeneralTab.SuspendLayout();
            this.OptionsGroup.SuspendLayout();
            this.BasicOptionsGroup.SuspendLayout();
            this.AdvancedTab.SuspendLayout();
            this.ExclusionTab.SuspendLayout();
            this.LoggingGroup.SuspendLayout();
            this.LoggingTab.SuspendLayout();
            this.ArchiveSizeGroup.SuspendLayout();
            this.SettingsPanel.SuspendLayout();
            this.ScheduleGroup.SuspendLayout();
            this.SubTabs.SuspendLayout();
            this.ScheduleTab.SuspendLayout();
            this.ExclusionsGroup.SuspendLayout();
            this.NetworkTab.SuspendLayout();
            this.LeftPanel.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            ((ISupportInitialize)(this.CompressionLevelBar)).BeginInit();
            ((ISupportInitialize)(this.RetentionCount)).BeginInit();
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.AdvancedPanel);
            this.MainPanel.Controls.Add(this.GeneralPanel);
            this.MainPanel.Controls.Add(this.TopPanel);
            this.MainPanel.BackColor = Color.White;
            this.MainPanel.Location = new Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new Size(88, 400);
            this.MainPanel.TabIndex = 0;
            // 
            // AdvancedPanel
            // 
            this.AdvancedPanel.Controls.Add(this.WarningIcon);
            this.AdvancedPanel.Controls.Add(this.ScheduleLabel);
            this.AdvancedPanel.Location = new Point(0, 8);
            this.AdvancedPanel.Name = "AdvancedPanel";
            this.AdvancedPanel.Size = new Size(88, 88);
            this.AdvancedPanel.TabIndex = 0;
            // 
            // WarningIcon
            // 
            this.WarningIcon.Cursor = Cursors.Hand;
            this.WarningIcon.Location = new Point(20, 8);
            this.WarningIcon.Name = "WarningIcon";
            this.WarningIcon.Size = new Size(48, 48);
            this.WarningIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            this.WarningIcon.TabIndex = 0;
            this.WarningIcon.TabStop = false;
            // 
            // ScheduleLabel
            // 
            this.ScheduleLabel.Location = new Point(0, 60);
            this.ScheduleLabel.Name = "ScheduleLabel";
            this.ScheduleLabel.Size = new Size(88, 20);
            this.ScheduleLabel.TabIndex = 1;
            this.ScheduleLabel.Text = "General";
            this.ScheduleLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // GeneralPanel
            // 
            this.GeneralPanel.Controls.Add(this.ExportIcon);
            this.GeneralPanel.Controls.Add(this.IntervalLabel);
            this.GeneralPanel.Location = new Point(0, 104);
            this.GeneralPanel.Name = "GeneralPanel";
            this.GeneralPanel.Size = new Size(88, 88);
            this.GeneralPanel.TabIndex = 1;
            // 
            // ExportIcon
            // 
            this.ExportIcon.Cursor = Cursors.Hand;
            this.ExportIcon.Location = new Point(20, 8);
            this.ExportIcon.Name = "ExportIcon";
            this.ExportIcon.Size = new Size(48, 48);
            this.ExportIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            this.ExportIcon.TabIndex = 0;
            this.ExportIcon.TabStop = false;
            // 
            // IntervalLabel
            // 
            this.IntervalLabel.Location = new Point(0, 60);
            this.IntervalLabel.Name = "IntervalLabel";
            this.IntervalLabel.Size = new Size(88, 20);
            this.IntervalLabel.TabIndex = 1;
            this.IntervalLabel.Text = "Account";
            this.IntervalLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.SourceIcon);
            this.TopPanel.Controls.Add(this.DestinationLabel);
            this.TopPanel.Location = new Point(0, 200);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(88, 88);
            this.TopPanel.TabIndex = 2;
            // 
            // SourceIcon
            // 
            this.SourceIcon.Cursor = Cursors.Hand;
            this.SourceIcon.Location = new Point(20, 8);
            this.SourceIcon.Name = "SourceIcon";
            this.SourceIcon.Size = new Size(48, 48);
            this.SourceIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            this.SourceIcon.TabIndex = 0;
            this.SourceIcon.TabStop = false;
            // 
            // DestinationLabel
            // 
            this.DestinationLabel.Location = new Point(0, 60);
            this.DestinationLabel.Name = "DestinationLabel";
            this.DestinationLabel.Size = new Size(88, 20);
            this.DestinationLabel.TabIndex = 1;
            this.DestinationLabel.Text = "Host";
            this.DestinationLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // RightPanel
            // 
            this.RightPanel.Controls.Add(this.MainTabs);
            this.RightPanel.Controls.Add(this.SettingsPanel);
            this.RightPanel.Controls.Add(this.SubTabs);
            this.RightPanel.Location = new Point(96, 8);
            this.RightPanel.Name = "RightPanel";
            this.RightPanel.Size = new Size(456, 384);
            this.RightPanel.TabIndex = 1;
            // 
            // MainTabs
            // 
            this.MainTabs.Controls.Add(this.GeneralTab);
            this.MainTabs.Controls.Add(this.AdvancedTab);
            this.MainTabs.Controls.Add(this.ExclusionTab);
            this.MainTabs.Controls.Add(this.LoggingTab);
            this.MainTabs.Dock = DockStyle.Fill;
            this.MainTabs.Location = new Point(0, 0);
            this.MainTabs.Name = "MainTabs";
            this.MainTabs.SelectedIndex = 0;
            this.MainTabs.Size = new Size(456, 384);
            this.MainTabs.TabIndex = 0;
            // 
            // GeneralTab
            // 
            this.GeneralTab.Controls.Add(this.OptionsGroup);
            this.GeneralTab.Controls.Add(this.BasicOptionsGroup);
            this.GeneralTab.Location = new Point(4, 22);
            this.GeneralTab.Name = "GeneralTab";
            this.GeneralTab.Size = new Size(448, 358);
            this.GeneralTab.TabIndex = 0;
            this.GeneralTab.Text = "General";
            // 
            // OptionsGroup
            // 
            this.OptionsGroup.Controls.Add(this.FollowLinksCheck);
            this.OptionsGroup.Controls.Add(this.IncludeSystemCheck);
            this.OptionsGroup.Controls.Add(this.IncludeHiddenCheck);
            this.OptionsGroup.Controls.Add(this.EncryptCheck);
            this.OptionsGroup.Location = new Point(8, 8);
            this.OptionsGroup.Name = "OptionsGroup";
            this.OptionsGroup.Size = new Size(432, 128);
            this.OptionsGroup.TabIndex = 0;
            this.OptionsGroup.TabStop = false;
            this.OptionsGroup.Text = "Options";
            // 
            // FollowLinksCheck
            // 
            this.FollowLinksCheck.Location = new Point(16, 20);
            this.FollowLinksCheck.Name = "FollowLinksCheck";
            this.FollowLinksCheck.Size = new Size(400, 24);
            this.FollowLinksCheck.TabIndex = 0;
            this.FollowLinksCheck.Text = "Start when I log on to Windows";
            // 
            // IncludeSystemCheck
            // 
            this.IncludeSystemCheck.Location = new Point(16, 44);
            this.IncludeSystemCheck.Name = "IncludeSystemCheck";
            this.IncludeSystemCheck.Size = new Size(400, 24);
            this.IncludeSystemCheck.TabIndex = 1;
            this.IncludeSystemCheck.Text = "Hide the window when it is minimized";
            // 
            // IncludeHiddenCheck
            // 
            this.IncludeHiddenCheck.Location = new Point(16, 68);
            this.IncludeHiddenCheck.Name = "IncludeHiddenCheck";
            this.IncludeHiddenCheck.Size = new Size(400, 24);
            this.IncludeHiddenCheck.TabIndex = 2;
            this.IncludeHiddenCheck.Text = "Wake the computer from standby to run scheduled backups";
            // 
            // EncryptCheck
            // 
            this.EncryptCheck.Location = new Point(16, 92);
            this.EncryptCheck.Name = "EncryptCheck";
            this.EncryptCheck.Size = new Size(400, 24);
            this.EncryptCheck.TabIndex = 3;
            this.EncryptCheck.Text = "Keep the computer awake while a backup runs";
            // 
            // BasicOptionsGroup
            // 
            this.BasicOptionsGroup.Controls.Add(this.TimeoutLabel);
            this.BasicOptionsGroup.Controls.Add(this.TimeoutTextBox);
            this.BasicOptionsGroup.Controls.Add(this.DetectButton);
            this.BasicOptionsGroup.Location = new Point(8, 144);
            this.BasicOptionsGroup.Name = "BasicOptionsGroup";
            this.BasicOptionsGroup.Size = new Size(432, 80);
            this.BasicOptionsGroup.TabIndex = 1;
            this.BasicOptionsGroup.TabStop = false;
            this.BasicOptionsGroup.Text = "Temporary Files";
            // 
            // TimeoutLabel
            // 
            this.TimeoutLabel.Location = new Point(16, 20);
            this.TimeoutLabel.Name = "TimeoutLabel";
            this.TimeoutLabel.Size = new Size(400, 20);
            this.TimeoutLabel.TabIndex = 0;
            this.TimeoutLabel.Text = "Folder for temporary files:";
            // 
            // TimeoutTextBox
            // 
            this.TimeoutTextBox.Location = new Point(16, 44);
            this.TimeoutTextBox.Name = "TimeoutTextBox";
            this.TimeoutTextBox.Size = new Size(312, 20);
            this.TimeoutTextBox.TabIndex = 1;
            this.TimeoutTextBox.Text = "";
            // 
            // DetectButton
            // 
            this.DetectButton.Location = new Point(336, 42);
            this.DetectButton.Name = "DetectButton";
            this.DetectButton.Size = new Size(80, 23);
            this.DetectButton.TabIndex = 2;
            this.DetectButton.Text = "Browse...";
            // 
            // AdvancedTab
            // 
            this.AdvancedTab.Controls.Add(this.CompressionHintLabel);
            this.AdvancedTab.Controls.Add(this.CompressionLevelBar);
            this.AdvancedTab.Controls.Add(this.CompressionLevelLabel);
            this.AdvancedTab.Controls.Add(this.CompressionValueLabel);
            this.AdvancedTab.Controls.Add(this.LimitLabel);
            this.AdvancedTab.Location = new Point(4, 22);
            this.AdvancedTab.Name = "AdvancedTab";
            this.AdvancedTab.Size = new Size(448, 358);
            this.AdvancedTab.TabIndex = 1;
            this.AdvancedTab.Text = "Data Transfer";
            // 
            // CompressionHintLabel
            // 
            this.CompressionHintLabel.Location = new Point(16, 16);
            this.CompressionHintLabel.Name = "CompressionHintLabel";
            this.CompressionHintLabel.Size = new Size(416, 32);
            this.CompressionHintLabel.TabIndex = 0;
            this.CompressionHintLabel.Text = "Limits the speed at which backup data is sent to another computer.";
            // 
            // CompressionLevelBar
            // 
            this.CompressionLevelBar.Location = new Point(16, 56);
            this.CompressionLevelBar.Name = "CompressionLevelBar";
            this.CompressionLevelBar.Size = new Size(416, 45);
            this.CompressionLevelBar.TabIndex = 1;
            // 
            // CompressionLevelLabel
            // 
            this.CompressionLevelLabel.Location = new Point(16, 104);
            this.CompressionLevelLabel.Name = "CompressionLevelLabel";
            this.CompressionLevelLabel.Size = new Size(80, 20);
            this.CompressionLevelLabel.TabIndex = 2;
            this.CompressionLevelLabel.Text = "Slower";
            // 
            // CompressionValueLabel
            // 
            this.CompressionValueLabel.Location = new Point(352, 104);
            this.CompressionValueLabel.Name = "CompressionValueLabel";
            this.CompressionValueLabel.Size = new Size(80, 20);
            this.CompressionValueLabel.TabIndex = 3;
            this.CompressionValueLabel.Text = "Faster";
            this.CompressionValueLabel.TextAlign = ContentAlignment.TopRight;
            // 
            // LimitLabel
            // 
            this.LimitLabel.Location = new Point(16, 136);
            this.LimitLabel.Name = "LimitLabel";
            this.LimitLabel.Size = new Size(416, 20);
            this.LimitLabel.TabIndex = 4;
            this.LimitLabel.Text = "";
            // 
            // ExclusionTab
            // 
            this.ExclusionTab.Controls.Add(this.ProtectCheck);
            this.ExclusionTab.Controls.Add(this.LoggingGroup);
            this.ExclusionTab.Location = new Point(4, 22);
            this.ExclusionTab.Name = "ExclusionTab";
            this.ExclusionTab.Size = new Size(448, 358);
            this.ExclusionTab.TabIndex = 2;
            this.ExclusionTab.Text = "Sounds";
            // 
            // ProtectCheck
            // 
            this.ProtectCheck.Location = new Point(16, 16);
            this.ProtectCheck.Name = "ProtectCheck";
            this.ProtectCheck.Size = new Size(416, 24);
            this.ProtectCheck.TabIndex = 0;
            this.ProtectCheck.Text = "Play sounds for program events";
            // 
            // LoggingGroup
            // 
            this.LoggingGroup.Controls.Add(this.LogLevelCombo);
            this.LoggingGroup.Controls.Add(this.LogFileLabel);
            this.LoggingGroup.Controls.Add(this.LogBrowseButton);
            this.LoggingGroup.Controls.Add(this.LogClearButton);
            this.LoggingGroup.Location = new Point(8, 48);
            this.LoggingGroup.Name = "LoggingGroup";
            this.LoggingGroup.Size = new Size(432, 120);
            this.LoggingGroup.TabIndex = 1;
            this.LoggingGroup.TabStop = false;
            this.LoggingGroup.Text = "Event Sounds";
            // 
            // LogLevelCombo
            // 
            this.LogLevelCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.LogLevelCombo.Location = new Point(16, 24);
            this.LogLevelCombo.Name = "LogLevelCombo";
            this.LogLevelCombo.Size = new Size(240, 21);
            this.LogLevelCombo.TabIndex = 0;
            // 
            // LogFileLabel
            // 
            this.LogFileLabel.Location = new Point(16, 56);
            this.LogFileLabel.Name = "LogFileLabel";
            this.LogFileLabel.Size = new Size(400, 20);
            this.LogFileLabel.TabIndex = 1;
            this.LogFileLabel.Text = "";
            // 
            // LogBrowseButton
            // 
            this.LogBrowseButton.Location = new Point(16, 84);
            this.LogBrowseButton.Name = "LogBrowseButton";
            this.LogBrowseButton.Size = new Size(80, 23);
            this.LogBrowseButton.TabIndex = 2;
            this.LogBrowseButton.Text = "Browse...";
            // 
            // LogClearButton
            // 
            this.LogClearButton.Location = new Point(104, 84);
            this.LogClearButton.Name = "LogClearButton";
            this.LogClearButton.Size = new Size(80, 23);
            this.LogClearButton.TabIndex = 3;
            this.LogClearButton.Text = "None";
            // 
            // LoggingTab
            // 
            this.LoggingTab.Controls.Add(this.ArchiveSizeGroup);
            this.LoggingTab.Location = new Point(4, 22);
            this.LoggingTab.Name = "LoggingTab";
            this.LoggingTab.Size = new Size(448, 358);
            this.LoggingTab.TabIndex = 3;
            this.LoggingTab.Text = "Logging";
            // 
            // ArchiveSizeGroup
            // 
            this.ArchiveSizeGroup.Controls.Add(this.MaxSizeLabel);
            this.ArchiveSizeGroup.Controls.Add(this.UnitCombo);
            this.ArchiveSizeGroup.Controls.Add(this.LogHintLabel);
            this.ArchiveSizeGroup.Controls.Add(this.RetentionCount);
            this.ArchiveSizeGroup.Controls.Add(this.ProxyLabel);
            this.ArchiveSizeGroup.Controls.Add(this.PathTextBox);
            this.ArchiveSizeGroup.Controls.Add(this.AuthButton);
            this.ArchiveSizeGroup.Location = new Point(8, 8);
            this.ArchiveSizeGroup.Name = "ArchiveSizeGroup";
            this.ArchiveSizeGroup.Size = new Size(432, 160);
            this.ArchiveSizeGroup.TabIndex = 0;
            this.ArchiveSizeGroup.TabStop = false;
            this.ArchiveSizeGroup.Text = "Log File";
            // 
            // MaxSizeLabel
            // 
            this.MaxSizeLabel.Location = new Point(16, 24);
            this.MaxSizeLabel.Name = "MaxSizeLabel";
            this.MaxSizeLabel.Size = new Size(160, 20);
            this.MaxSizeLabel.TabIndex = 0;
            this.MaxSizeLabel.Text = "Report level:";
            // 
            // UnitCombo
            // 
            this.UnitCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.UnitCombo.Location = new Point(176, 22);
            this.UnitCombo.Name = "UnitCombo";
            this.UnitCombo.Size = new Size(160, 21);
            this.UnitCombo.TabIndex = 1;
            // 
            // LogHintLabel
            // 
            this.LogHintLabel.Location = new Point(16, 56);
            this.LogHintLabel.Name = "LogHintLabel";
            this.LogHintLabel.Size = new Size(160, 20);
            this.LogHintLabel.TabIndex = 2;
            this.LogHintLabel.Text = "Maximum size (MB):";
            // 
            // RetentionCount
            // 
            this.RetentionCount.Location = new Point(176, 54);
            this.RetentionCount.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.RetentionCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.RetentionCount.Name = "RetentionCount";
            this.RetentionCount.Size = new Size(64, 20);
            this.RetentionCount.TabIndex = 3;
            this.RetentionCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // ProxyLabel
            // 
            this.ProxyLabel.Location = new Point(16, 88);
            this.ProxyLabel.Name = "ProxyLabel";
            this.ProxyLabel.Size = new Size(400, 32);
            this.ProxyLabel.TabIndex = 4;
            this.ProxyLabel.Text = "";
            // 
            // PathTextBox
            // 
            this.PathTextBox.Location = new Point(16, 124);
            this.PathTextBox.Name = "PathTextBox";
            this.PathTextBox.Size = new Size(312, 20);
            this.PathTextBox.TabIndex = 5;
            this.PathTextBox.Text = "";
            // 
            // AuthButton
            // 
            this.AuthButton.Location = new Point(336, 122);
            this.AuthButton.Name = "AuthButton";
            this.AuthButton.Size = new Size(80, 23);
            this.AuthButton.TabIndex = 6;
            this.AuthButton.Text = "Browse...";
            // 
            // SettingsPanel
            // 
            this.SettingsPanel.Controls.Add(this.ScheduleGroup);
            this.SettingsPanel.Controls.Add(this.ScheduleButton);
            this.SettingsPanel.Controls.Add(this.CancelButton);
            this.SettingsPanel.Dock = DockStyle.Fill;
            this.SettingsPanel.Location = new Point(0, 0);
            this.SettingsPanel.Name = "SettingsPanel";
            this.SettingsPanel.Size = new Size(456, 384);
            this.SettingsPanel.TabIndex = 1;
            this.SettingsPanel.Visible = false;
            // 
            // ScheduleGroup
            // 
            this.ScheduleGroup.Controls.Add(this.PortLabel);
            this.ScheduleGroup.Controls.Add(this.PortTextBox);
            this.ScheduleGroup.Controls.Add(this.LimitHintLabel);
            this.ScheduleGroup.Controls.Add(this.UserTextBox);
            this.ScheduleGroup.Controls.Add(this.CompressCheck);
            this.ScheduleGroup.Controls.Add(this.RetentionLabel);
            this.ScheduleGroup.Location = new Point(8, 8);
            this.ScheduleGroup.Name = "ScheduleGroup";
            this.ScheduleGroup.Size = new Size(440, 168);
            this.ScheduleGroup.TabIndex = 0;
            this.ScheduleGroup.TabStop = false;
            this.ScheduleGroup.Text = "Sign In";
            // 
            // PortLabel
            // 
            this.PortLabel.Location = new Point(16, 24);
            this.PortLabel.Name = "PortLabel";
            this.PortLabel.Size = new Size(96, 20);
            this.PortLabel.TabIndex = 0;
            this.PortLabel.Text = "User name:";
            // 
            // PortTextBox
            // 
            this.PortTextBox.Location = new Point(112, 22);
            this.PortTextBox.Name = "PortTextBox";
            this.PortTextBox.Size = new Size(200, 20);
            this.PortTextBox.TabIndex = 1;
            this.PortTextBox.Text = "";
            // 
            // LimitHintLabel
            // 
            this.LimitHintLabel.Location = new Point(16, 56);
            this.LimitHintLabel.Name = "LimitHintLabel";
            this.LimitHintLabel.Size = new Size(96, 20);
            this.LimitHintLabel.TabIndex = 2;
            this.LimitHintLabel.Text = "Password:";
            // 
            // UserTextBox
            // 
            this.UserTextBox.Location = new Point(112, 54);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.PasswordChar = '*';
            this.UserTextBox.Size = new Size(200, 20);
            this.UserTextBox.TabIndex = 3;
            this.UserTextBox.Text = "";
            // 
            // CompressCheck
            // 
            this.CompressCheck.Location = new Point(112, 84);
            this.CompressCheck.Name = "CompressCheck";
            this.CompressCheck.Size = new Size(312, 24);
            this.CompressCheck.TabIndex = 4;
            this.CompressCheck.Text = "Remember my user name and password";
            // 
            // RetentionLabel
            // 
            this.RetentionLabel.Location = new Point(16, 128);
            this.RetentionLabel.Name = "RetentionLabel";
            this.RetentionLabel.Size = new Size(400, 20);
            this.RetentionLabel.TabIndex = 5;
            this.RetentionLabel.Text = "";
            // 
            // ScheduleButton
            // 
            this.ScheduleButton.Location = new Point(8, 192);
            this.ScheduleButton.Name = "ScheduleButton";
            this.ScheduleButton.Size = new Size(112, 23);
            this.ScheduleButton.TabIndex = 1;
            this.ScheduleButton.Text = "Register...";
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new Point(128, 192);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new Size(112, 23);
            this.CancelButton.TabIndex = 2;
            this.CancelButton.Text = "Manage Account...";
            // 
            // SubTabs
            // 
            this.SubTabs.Controls.Add(this.ScheduleTab);
            this.SubTabs.Controls.Add(this.NetworkTab);
            this.SubTabs.Dock = DockStyle.Fill;
            this.SubTabs.Location = new Point(0, 0);
            this.SubTabs.Name = "SubTabs";
            this.SubTabs.SelectedIndex = 0;
            this.SubTabs.Size = new Size(456, 384);
            this.SubTabs.TabIndex = 2;
            this.SubTabs.Visible = false;
            // 
            // ScheduleTab
            // 
            this.ScheduleTab.Controls.Add(this.EnableCheck);
            this.ScheduleTab.Controls.Add(this.ExclusionsGroup);
            this.ScheduleTab.Controls.Add(this.PurgeButton);
            this.ScheduleTab.Location = new Point(4, 22);
            this.ScheduleTab.Name = "ScheduleTab";
            this.ScheduleTab.Size = new Size(448, 358);
            this.ScheduleTab.TabIndex = 0;
            this.ScheduleTab.Text = "Host Mode";
            // 
            // EnableCheck
            // 
            this.EnableCheck.Location = new Point(16, 16);
            this.EnableCheck.Name = "EnableCheck";
            this.EnableCheck.Size = new Size(416, 24);
            this.EnableCheck.TabIndex = 0;
            this.EnableCheck.Text = "Let other computers back up to this computer";
            // 
            // ExclusionsGroup
            // 
            this.ExclusionsGroup.Controls.Add(this.NameTextBox);
            this.ExclusionsGroup.Controls.Add(this.ApplyButton);
            this.ExclusionsGroup.Controls.Add(this.ArchiveSizeLabel);
            this.ExclusionsGroup.Controls.Add(this.TextBox_ArchiveSize);
            this.ExclusionsGroup.Location = new Point(8, 48);
            this.ExclusionsGroup.Name = "ExclusionsGroup";
            this.ExclusionsGroup.Size = new Size(432, 112);
            this.ExclusionsGroup.TabIndex = 1;
            this.ExclusionsGroup.TabStop = false;
            this.ExclusionsGroup.Text = "Hosted Archives";
            // 
            // NameTextBox
            // 
            this.NameTextBox.Location = new Point(16, 24);
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.Size = new Size(312, 20);
            this.NameTextBox.TabIndex = 0;
            this.NameTextBox.Text = "";
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new Point(336, 22);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new Size(80, 23);
            this.ApplyButton.TabIndex = 1;
            this.ApplyButton.Text = "Browse...";
            // 
            // ArchiveSizeLabel
            // 
            this.ArchiveSizeLabel.Location = new Point(16, 60);
            this.ArchiveSizeLabel.Name = "ArchiveSizeLabel";
            this.ArchiveSizeLabel.Size = new Size(200, 20);
            this.ArchiveSizeLabel.TabIndex = 2;
            this.ArchiveSizeLabel.Text = "Storage space for hosted users (MB):";
            // 
            // TextBox_ArchiveSize
            // 
            this.TextBox_ArchiveSize.Location = new Point(216, 58);
            this.TextBox_ArchiveSize.Name = "TextBox_ArchiveSize";
            this.TextBox_ArchiveSize.ReadOnly = true;
            this.TextBox_ArchiveSize.Size = new Size(112, 20);
            this.TextBox_ArchiveSize.TabIndex = 3;
            this.TextBox_ArchiveSize.Text = "";
            // 
            // PurgeButton
            // 
            this.PurgeButton.Location = new Point(16, 168);
            this.PurgeButton.Name = "PurgeButton";
            this.PurgeButton.Size = new Size(112, 23);
            this.PurgeButton.TabIndex = 2;
            this.PurgeButton.Text = "Test Host Mode";
            // 
            // NetworkTab
            // 
            this.NetworkTab.Controls.Add(this.LeftPanel);
            this.NetworkTab.Location = new Point(4, 22);
            this.NetworkTab.Name = "NetworkTab";
            this.NetworkTab.Size = new Size(448, 358);
            this.NetworkTab.TabIndex = 1;
            this.NetworkTab.Text = "Hosted Users";
            // 
            // LeftPanel
            // 
            this.LeftPanel.Controls.Add(this.ServerList);
            this.LeftPanel.Controls.Add(this.SourceLabel);
            this.LeftPanel.Controls.Add(this.ServerLabel);
            this.LeftPanel.Controls.Add(this.HelpButton);
            this.LeftPanel.Controls.Add(this.ResetButton);
            this.LeftPanel.Controls.Add(this.TestButton);
            this.LeftPanel.Dock = DockStyle.Fill;
            this.LeftPanel.Location = new Point(0, 0);
            this.LeftPanel.Name = "LeftPanel";
            this.LeftPanel.Size = new Size(448, 358);
            this.LeftPanel.TabIndex = 0;
            // 
            // ServerList
            // 
            this.ServerList.Columns.AddRange(new ColumnHeader[] { this.ColumnName, this.ColumnSize, this.ColumnDate, this.ColumnStatus, this.ColumnPath });
            this.ServerList.FullRowSelect = true;
            this.ServerList.HideSelection = false;
            this.ServerList.Location = new Point(8, 8);
            this.ServerList.MultiSelect = false;
            this.ServerList.Name = "ServerList";
            this.ServerList.Size = new Size(432, 256);
            this.ServerList.TabIndex = 0;
            this.ServerList.View = View.Details;
            // 
            // ColumnName
            // 
            this.ColumnName.Text = "User";
            this.ColumnName.Width = 96;
            // 
            // ColumnSize
            // 
            this.ColumnSize.Text = "Computer";
            this.ColumnSize.Width = 96;
            // 
            // ColumnDate
            // 
            this.ColumnDate.Text = "Access";
            this.ColumnDate.Width = 88;
            // 
            // ColumnStatus
            // 
            this.ColumnStatus.Text = "Storage Quota";
            this.ColumnStatus.Width = 72;
            // 
            // ColumnPath
            // 
            this.ColumnPath.Text = "Storage Used";
            this.ColumnPath.Width = 72;
            // 
            // SourceLabel
            // 
            this.SourceLabel.Location = new Point(8, 272);
            this.SourceLabel.Name = "SourceLabel";
            this.SourceLabel.Size = new Size(136, 20);
            this.SourceLabel.TabIndex = 1;
            this.SourceLabel.Text = "";
            // 
            // ServerLabel
            // 
            this.ServerLabel.Location = new Point(144, 272);
            this.ServerLabel.Name = "ServerLabel";
            this.ServerLabel.Size = new Size(160, 20);
            this.ServerLabel.TabIndex = 2;
            this.ServerLabel.Text = "";
            // 
            // HelpButton
            // 
            this.HelpButton.Location = new Point(8, 304);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new Size(96, 23);
            this.HelpButton.TabIndex = 3;
            this.HelpButton.Text = "Refresh";
            // 
            // ResetButton
            // 
            this.ResetButton.Location = new Point(112, 304);
            this.ResetButton.Name = "ResetButton";
            this.ResetButton.Size = new Size(96, 23);
            this.ResetButton.TabIndex = 4;
            this.ResetButton.Text = "Properties...";
            // 
            // TestButton
            // 
            this.TestButton.Location = new Point(216, 304);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new Size(112, 23);
            this.TestButton.TabIndex = 5;
            this.TestButton.Text = "Manage Users...";
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.AddExclusionButton);
            this.BottomPanel.Controls.Add(this.BrowseButton);
            this.BottomPanel.Controls.Add(this.ProxyButton);
            this.BottomPanel.Location = new Point(0, 400);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new Size(560, 40);
            this.BottomPanel.TabIndex = 2;
            // 
            // AddExclusionButton
            // 
            this.AddExclusionButton.Location = new Point(304, 8);
            this.AddExclusionButton.Name = "AddExclusionButton";
            this.AddExclusionButton.Size = new Size(75, 23);
            this.AddExclusionButton.TabIndex = 0;
            this.AddExclusionButton.Text = "OK";
            // 
            // BrowseButton
            // 
            this.BrowseButton.Location = new Point(388, 8);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new Size(75, 23);
            this.BrowseButton.TabIndex = 1;
            this.BrowseButton.Text = "Cancel";
            // 
            // ProxyButton
            // 
            this.ProxyButton.Location = new Point(472, 8);
            this.ProxyButton.Name = "ProxyButton";
            this.ProxyButton.Size = new Size(75, 23);
            this.ProxyButton.TabIndex = 2;
            this.ProxyButton.Text = "Help";
            // 
            // FolderDialog
            // 
            // 
            // IconList
            // 
            this.IconList.ColorDepth = ColorDepth.Depth32Bit;
            this.IconList.ImageSize = new Size(32, 32);
            this.IconList.Images.Add(new Bitmap(32, 32));
            this.IconList.Images.Add(new Bitmap(32, 32));
            this.IconList.Images.Add(new Bitmap(32, 32));
            // 
            // SettingsForm
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(560, 440);
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.RightPanel);
            this.Controls.Add(this.BottomPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            ((ISupportInitialize)(this.CompressionLevelBar)).EndInit();
            ((ISupportInitialize)(this.RetentionCount)).EndInit();
            this.MainPanel.ResumeLayout(false);
            this.AdvancedPanel.ResumeLayout(false);
            this.GeneralPanel.ResumeLayout(false);
            this.TopPanel.ResumeLayout(false);
            this.RightPanel.ResumeLayout(false);
            this.MainTabs.ResumeLayout(false);
            this.GeneralTab.ResumeLayout(false);
            this.OptionsGroup.ResumeLayout(false);
            this.BasicOptionsGroup.ResumeLayout(false);
            this.AdvancedTab.ResumeLayout(false);
            this.ExclusionTab.ResumeLayout(false);
            this.LoggingGroup.ResumeLayout(false);
            this.LoggingTab.ResumeLayout(false);
            this.ArchiveSizeGroup.ResumeLayout(false);
            this.SettingsPanel.ResumeLayout(false);
            this.ScheduleGroup.ResumeLayout(false);
            this.SubTabs.ResumeLayout(false);
            this.ScheduleTab.ResumeLayout(false);
            this.ExclusionsGroup.ResumeLayout(false);
            this.NetworkTab.ResumeLayout(false);
            this.LeftPanel.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
