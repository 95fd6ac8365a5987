/*
 * Binds the settings dialog's controls to a Settings object and copies edited values back only on
 * OK or Cancel. The constructor runs Init, which loads every control from the settings, the
 * registry and the host manager, and then attaches most event handlers, so loading does not raise
 * them. Clicking one of three icons swaps which of three panels is visible. m_UpdateSettings
 * writes the controls back into m_pSettings. A one-second timer repaints the hosted-user panel so
 * the storage totals are recalculated while host mode is on. On OK, the typed login name and
 * password are kept for the UserName and Password properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;

using App.Messaging;

public partial class SettingsWindow : AlbeTec.SettingsForm {
   /// <summary>
   /// Init must run before the handlers below are attached. Because of this, Init's own assignments
   /// to checkboxes and combos do not raise those handlers, and Init calls them directly where it
   /// needs their side effects.
   /// </summary>
   public SettingsWindow(Settings pSettings) {
      Init(pSettings);

      WarningIcon.Click += new System.EventHandler(SettingsWindow_SS_Click);
      WarningIcon.MouseEnter += new System.EventHandler(SettingsWindow_SS_MouseEnter);
      WarningIcon.MouseLeave += new System.EventHandler(SettingsWindow_SS_MouseLeave);
      ExportIcon.Click += new System.EventHandler(SettingsWindow_SS_Click);
      ExportIcon.MouseEnter += new System.EventHandler(SettingsWindow_SS_MouseEnter);
      ExportIcon.MouseLeave += new System.EventHandler(SettingsWindow_SS_MouseLeave);
      SourceIcon.Click += new System.EventHandler(SettingsWindow_SS_Click);
      SourceIcon.MouseEnter += new System.EventHandler(SettingsWindow_SS_MouseEnter);
      SourceIcon.MouseLeave += new System.EventHandler(SettingsWindow_SS_MouseLeave);

      DetectButton.Click += new System.EventHandler(m_OnLocalTempPathClick);
      ApplyButton.Click += new System.EventHandler(m_OnHostPathClick);
      MaxSizeLabel.DoubleClick += new System.EventHandler(m_OnTraceLevelDblClick);
      EnableCheck.CheckedChanged += new System.EventHandler(m_OnLogin_UseHostCheckedChanged);

      // The control names below do not match their handlers; each button's behaviour is set by the
      // handler it is given here. For example, AddExclusionButton acts as OK and BrowseButton acts
      // as Cancel.
      AddExclusionButton.Click += new System.EventHandler(m_OnOkClick);
      BrowseButton.Click += new System.EventHandler(m_OnCancelClick);
      ProxyButton.Click += new System.EventHandler(m_OnHelpClick);
      AuthButton.Click += new System.EventHandler(m_OnLogFileClick);
      ScheduleButton.Click += new System.EventHandler(m_OnRegisterClick);
      CancelButton.Click += new System.EventHandler(m_OnAcctMgtClick);
      PurgeButton.Click += new System.EventHandler(m_OnHostModeRequestClick);
      HelpButton.Click += new System.EventHandler(m_OnRefreshClick);
      LeftPanel.Paint += new System.Windows.Forms.PaintEventHandler(m_OnLogin_Hosted_Paint);
      LogLevelCombo.SelectedIndexChanged += new EventHandler(m_OnTreeView_SndEvents_SelectedIndexChanged);
      ProtectCheck.CheckedChanged += new EventHandler(m_OnSounds_OnCheckedChanged);
      LogBrowseButton.Click += new EventHandler(m_OnSound_BrowseClick);
      LogClearButton.Click += new EventHandler(m_OnSound_ResetClick);
      TestButton.Click += new EventHandler(m_OnAcctMgtClick);

      ServerList.DoubleClick += new EventHandler(m_OnHostedUserDblClick);
      ServerList.SelectedIndexChanged += new EventHandler(m_OnListView_HUsersSelectedIndexChanged);
      ResetButton.Click += new EventHandler(m_OnHostedUserPropertiesClick);
   }

   /// <summary>
   /// Hover highlight for the three page icons. The icon that is currently active keeps its
   /// selected colour and is skipped.
   /// </summary>
   private void SettingsWindow_SS_MouseEnter(object sender, EventArgs e) {
      if(sender != m_LastActivePageButton) {
         System.Drawing.Color mouseOverColor = System.Drawing.Color.FromArgb(224, 232, 246);
         ((PictureBox)sender).Parent.BackColor = mouseOverColor;
      }
   }

   private void SettingsWindow_SS_MouseLeave(object sender, EventArgs e) {
      if(sender != m_LastActivePageButton) {
         ((PictureBox)sender).Parent.BackColor =  System.Drawing.Color.White;
      }
   }

   private void SettingsWindow_SS_Click(object sender, EventArgs e) {
      if(m_LastActivePageButton != sender) {
         ((PictureBox)sender).Parent.BackColor = System.Drawing.Color.FromArgb(193, 210, 238);
         m_LastActivePageButton.Parent.BackColor =System.Drawing.Color.White;

         if(sender == WarningIcon) {
            m_LastActivePageButton = WarningIcon;
            MainTabs.Show();
            SettingsPanel.Hide();
            SubTabs.Hide();
         }
         else if(sender == ExportIcon) {
            m_LastActivePageButton = ExportIcon;
            MainTabs.Hide();
            SettingsPanel.Show();
            SubTabs.Hide();
         }
         else if(sender == SourceIcon) {
            m_LastActivePageButton = SourceIcon;
            MainTabs.Hide();
            SettingsPanel.Hide();
            SubTabs.Show();
         }
      }
   }

   /// <summary>
   /// The folder dialog starts at the text box path, or at the last chosen path when the box is
   /// empty. m_NewArchivePath takes the dialog's path even when the user cancels.
   /// </summary>
   private void m_OnHostPathClick(object sender, System.EventArgs e) {
      if(NameTextBox.Text.Length > 0) {
         FolderDialog.SelectedPath = NameTextBox.Text;
      }
      else {
         FolderDialog.SelectedPath = m_NewArchivePath;
      }

      if(FolderDialog.ShowDialog() == DialogResult.OK) {
         string currFolder = FolderDialog.SelectedPath;
         NameTextBox.Text = currFolder;
      }
      m_NewArchivePath = FolderDialog.SelectedPath;
   }

   private void TrackBar_DataSpeed_ValueChanged(object sender, EventArgs e) {
      m_OnDataValueUpdate();
   }

   // Set label to match TrackBar Value
   private void m_OnDataValueUpdate() {
      string str = SizeFormatter.FormatBytes((long)m_GetDataTransfer());
      LimitLabel.Text = string.Format("Current setting: {0} per second", str);
   }

   /// <summary>
   /// Maps the trackbar position v to bytes per second as 10^(3 + v/20), a log scale. v=0 gives
   /// 1,000, v=20 gives 10,000, and v=50 gives 10^5.5, which truncates to 316,227. v=100 gives
   /// 100,000,000, which stays below Int32.MaxValue, as the asserts check.
   /// </summary>
   private int m_GetDataTransfer() {
      double power;

      double exp = CompressionLevelBar.Value * 0.05d + 3d;
      power = Math.Pow(10.0d, exp);

      System.Diagnostics.Debug.Assert(power >= 1000.0d);
      System.Diagnostics.Debug.Assert(power <= Int32.MaxValue);

      return (Int32)power;
   }

   /// <summary>
   /// Inverse of m_GetDataTransfer: round((log10(x) - 3) * 20). For example, 10,000 gives 20.
   /// Inputs below 1,000 are raised to 1,000, so the result is never below 0 in practice. Results
   /// above m_TBarRange are capped; for example, 10^9 gives 120, which becomes 100.
   /// </summary>
   private int m_GetTrackBarSetting(int dataTransfer) {
      int result;
      double log;

      if(dataTransfer < 1000) dataTransfer = 1000;

      log = System.Math.Log10(dataTransfer);
      result = (Int32)System.Math.Round((log - 3.0d) * 20.0d);

      if(result > m_TBarRange) result = m_TBarRange;

      System.Diagnostics.Debug.Assert(result >= 0, "SettingsWindow::GetTrackBarSetting()");
      if(result < 0) result = 0;

      return result;
   }

   /// <summary>
   /// The exclusions group, server list and test button follow the checkbox. The purge button is
   /// enabled only when host mode was already on when the dialog opened and is still checked. Help
   /// and Reset are always disabled here, so callers that need them enable them afterwards.
   /// </summary>
   private void m_OnLogin_UseHostCheckedChanged(object sender, System.EventArgs e) {
      bool enb = EnableCheck.Checked;
      ExclusionsGroup.Enabled = enb;
      if(m_InitialHostModeEnb && EnableCheck.Checked) {
         PurgeButton.Enabled = true;
      } else {
         PurgeButton.Enabled = false;
      }

      ServerList.Enabled = enb;
      TestButton.Enabled = enb;
      HelpButton.Enabled = false;
      ResetButton.Enabled = false;
   }

   /// <summary>
   /// The settings are copied first. The login fields are captured only on OK, so UserName and
   /// Password stay empty after a cancel.
   /// </summary>
   private void m_OnOkClick(object sender, System.EventArgs e) {
      m_UpdateSettings();
      m_LoginNameInput = PortTextBox.Text;
      m_LoginPassInput = UserTextBox.Text;

      m_StopReportTimer();
      DialogResult = DialogResult.OK;
      Close();
   }

   /// <summary>
   /// m_UpdateSettings runs with registry sound writes suppressed, so the in-memory m_pSettings
   /// reflects the controls without touching the registry. It is then compared with a freshly
   /// loaded copy. The finally block restores the flag even if the update throws. Answering
   /// anything but Yes keeps the dialog open.
   /// </summary>
   private void m_OnCancelClick(object sender, System.EventArgs e) {
      m_ApplySoundPaths = false;
      try {
         m_UpdateSettings();
      } finally {
         m_ApplySoundPaths = true;
      }

      Settings loadedSettings = Settings.LoadCopy();
      if(!m_pSettings.Equals(loadedSettings) && MessageBox.Show("Settings have changed and will not be saved. Are you sure you want to cancel?", "Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
         return;
      }

      m_StopReportTimer();
      DialogResult = DialogResult.Cancel;
      Close();
   }

   private void m_OnHelpClick(object sender, System.EventArgs e) {
      LinkOpener.OpenLink(Settings.GetDSUrl(TSWebLinkT.TSWL_Help_Settings), 1);
   }

   private void m_OnLogFileClick(object sender, System.EventArgs e) {
      if(PathTextBox.Text.Length > 0) {
         FolderDialog.SelectedPath = PathTextBox.Text;
      }
      else {
         FolderDialog.SelectedPath = m_NewLogFilePath;
      }

      if(FolderDialog.ShowDialog() == DialogResult.OK) {
         string currFolder = FolderDialog.SelectedPath;
         PathTextBox.Text = currFolder;
      }
      m_NewLogFilePath = FolderDialog.SelectedPath;
   }

   private void m_OnRegisterClick(object sender, System.EventArgs e) {
      LinkOpener.OpenLink(Settings.GetDSUrl(TSWebLinkT.TSWL_Register), 1);
   }

   /// <summary>
   /// Sends the current user name, machine name and machine GUID to the host manager.
   /// </summary>
   private void m_OnHostModeRequestClick(object sender, System.EventArgs e) {
      Msg_UserCredentials userCredentials = new Msg_UserCredentials();
      userCredentials.pUserName = UserManager.UserName;
      userCredentials.pMachineName = UserManager.ComputerName;
      userCredentials.pMachineGUID = UserManager.ComputerGuid;
      HostManager.TestHost2(userCredentials);
   }

   /// <summary>
   /// Properties can only be opened when a hosted user is selected.
   /// </summary>
   private void m_OnListView_HUsersSelectedIndexChanged(object sender, System.EventArgs e) {
      if(ServerList.SelectedItems.Count > 0) ResetButton.Enabled = true;
      else ResetButton.Enabled = false; 
   }

   private void m_OnSounds_OnCheckedChanged(object sender, System.EventArgs e) {
      bool enb = ProtectCheck.Checked;
      LoggingGroup.Enabled = enb;
   }

   /// <summary>
   /// m_TmpFilePaths, SoundEventNames and the combo items share one index, so a combo item must be
   /// selected. An empty path is shown as "(None)". The Clear button ends up enabled in both
   /// branches.
   /// </summary>
   private void m_OnTreeView_SndEvents_SelectedIndexChanged(object sender, System.EventArgs e) {
      string fileName;
      int index = LogLevelCombo.SelectedIndex;
      fileName = m_TmpFilePaths[index];
      if(fileName.Length == 0) {
         fileName = "(None)";
         LogClearButton.Enabled = true;
      }
      else {
         LogClearButton.Enabled = true;
      }

      LogFileLabel.Text = string.Format("Sound: {0}", fileName);
   }

   /// <summary>
   /// Replaces the pending path for the selected event only. The registry is written later, by
   /// m_UpdateSettings.
   /// </summary>
   private void m_OnSound_BrowseClick(object sender, System.EventArgs e) {
      OpenFileDialog fileDlg = new OpenFileDialog();

      fileDlg.Filter = "Sounds (*.wav)|*.wav";
      fileDlg.FilterIndex = 1;
      fileDlg.DereferenceLinks = true;
      fileDlg.RestoreDirectory = false;
      fileDlg.AddExtension = true;
      fileDlg.CheckFileExists = true;
      fileDlg.CheckPathExists = true;
      fileDlg.Title = "Select a Sound File";
      fileDlg.Multiselect = false;

      if(fileDlg.ShowDialog() == DialogResult.OK) {
         int index = LogLevelCombo.SelectedIndex;
         m_TmpFilePaths[index] = fileDlg.FileName;
         m_OnTreeView_SndEvents_SelectedIndexChanged(null, null);
      }
   }

   /// <summary>
   /// Clearing stores an empty string. m_UpdateSettings then writes that empty value to the
   /// registry for this event.
   /// </summary>
   private void m_OnSound_ResetClick(object sender, System.EventArgs e) {
      int index = LogLevelCombo.SelectedIndex;
      m_TmpFilePaths[index] = string.Empty;
      m_OnTreeView_SndEvents_SelectedIndexChanged(null, null);
   }

   /// <summary>
   /// Only fills the text box. m_UpdateSettings decides later whether the folder is stored.
   /// </summary>
   private void m_OnLocalTempPathClick(object sender, System.EventArgs e) {
      FolderBrowserDialog TempFolderDialog = new FolderBrowserDialog();

      TempFolderDialog.Description = "Select a folder for temporary files. Choose a location with maximum free space.";
      if(TempFolderDialog.ShowDialog() == DialogResult.OK) {
         string currPath= TempFolderDialog.SelectedPath;
         TimeoutTextBox.Text = currPath;
      }
   }

   /// <summary>
   /// Works only when the selected reporting level is a trace level. The current level is shown in
   /// hex; a stored value of 0 means "no custom level", so the global TraceLog.DoubleTraceLevel is
   /// shown instead. New text is parsed only when it differs, compared case-sensitively, from what
   /// was shown; for example, "1F" parses to 31. A parse result of 0 is ignored and the previous
   /// value is kept.
   /// </summary>
   private void m_OnTraceLevelDblClick(object sender, System.EventArgs e) {
      if(m_pSettings.LogSettings.IsTraceReportingLevel(UnitCombo.Text)) {
         QProperties props = new QProperties();

         props.Add("DialogTitle", "Set Trace Level");
         props.Add("Label1", "Trace Level (hex):");
         ulong curTraceLevel = m_CustomTraceLevel==0 ? (ulong)TraceLog.DoubleTraceLevel : m_CustomTraceLevel;
         string nowTraceLevel = curTraceLevel.ToString("X");
         props.Add("Textbox1", nowTraceLevel);

         AlbeTec.TextEntryDlg inputDlg = new AlbeTec.TextEntryDlg(props);
         if(inputDlg.ShowDialog() == DialogResult.OK) {
            string traceLevel = props.get_Value("Textbox1");
            if(String.Compare(nowTraceLevel, traceLevel, false) != 0) {
               curTraceLevel = SizeFormatter.ParseHexQword(traceLevel);
               if(curTraceLevel != 0) {
                  m_CustomTraceLevel = (ulong)curTraceLevel;
               }
            }
         }
      }
   }

   private void Init(Settings pSettings) {
      try {
         TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "SettingsWindow::Init(): Entry");
         m_pSettings = pSettings;
         // A null settings object is reported as MyAppException 6150. Any other failure below is
         // wrapped as 6151, while MyAppExceptions pass through unchanged.
         if(m_pSettings == null) throw new MyAppException(6150, "SettingsWindow::Init(): settings not found.");

         WarningIcon.Image = IconList.Images[0];
         ExportIcon.Image = IconList.Images[1];
         SourceIcon.Image = IconList.Images[2];
         // The first page is active at start; the click handler relies on this field never being
         // null.
         m_LastActivePageButton = WarningIcon;

         // data transfer settings
         AdvancedPanel.BackColor = System.Drawing.Color.FromArgb(193, 210, 238);
         // Multiplying by 0.125 is the inverse of the << 3 applied when the speed is saved in
         // m_UpdateSettings.
         Int32 trackBarPos = (int)(Settings.DataTransferSpeed * 0.125);
         m_TBarRange = 100;
         CompressionLevelBar.Minimum = 0;
         CompressionLevelBar.Maximum = m_TBarRange;
         CompressionLevelBar.TickFrequency = 10;
         // The value is set before ValueChanged is attached, so initialization does not raise the
         // handler. The label is refreshed explicitly on the next line instead.
         CompressionLevelBar.Value = m_GetTrackBarSetting(trackBarPos);
         m_TBarVal = CompressionLevelBar.Value;
         m_OnDataValueUpdate();
         CompressionLevelBar.ValueChanged += new System.EventHandler(TrackBar_DataSpeed_ValueChanged);

         // other setting
         IncludeHiddenCheck.Checked = m_pSettings.WakeComputerOnStandBy;
         EncryptCheck.Checked = m_pSettings.KeepAwake;
         IncludeSystemCheck.Checked = m_pSettings.HideWhenMinimized;
         if(Edition2.EnbLaunchOnStartup) {
            FollowLinksCheck.Enabled = true;
            FollowLinksCheck.Checked = m_pSettings.AutoStart;
         }
         else {
            FollowLinksCheck.Enabled = false;
            FollowLinksCheck.Checked = false;
         }
         TimeoutTextBox.Text = m_pSettings.SystemSettings.GetEffectiveTmpDir();

         // trace reporting
         UnitCombo.Items.Clear();
         UnitCombo.Items.AddRange(CLogSettings.m_ReportingLevels);

         // An unknown stored reporting level falls back to index 1.
         int index = Array.IndexOf(CLogSettings.m_ReportingLevels, m_pSettings.LogSettings.ReportingLevel); 
         if(index < 0) index = 1;
         UnitCombo.SelectedIndex = index;
         // A custom trace code is kept only for trace levels; 0 marks "none" for the double-click
         // dialog and for ChangeReportingLevel.
         if(m_pSettings.LogSettings.IsTraceReportingLevel(UnitCombo.Text)) {
            m_CustomTraceLevel = m_pSettings.LogSettings.TraceLevelCode;
         } else {
            m_CustomTraceLevel = 0;
         }

         decimal maxLogFileSize = new decimal();
         maxLogFileSize = m_pSettings.LogSettings.LogFileMaxSizeMB;
         RetentionCount.Value = maxLogFileSize;
         ProxyLabel.Text = string.Format("Location: {0}", TraceLog.LogFileName);
         AuthButton.Visible = false;
         PathTextBox.Visible = false;

         // notifications
         if(Edition2.EnbSounds) {
            ExclusionTab.Enabled = true;
            ProtectCheck.Enabled = true;
            ProtectCheck.Checked = m_pSettings.SoundsOn;
         } else {
            ExclusionTab.Enabled = false;
            ProtectCheck.Enabled = false;
            ProtectCheck.Checked = m_pSettings.SoundsOn;
         }
         // Called directly because the CheckedChanged handler is attached only after Init returns.
         m_OnSounds_OnCheckedChanged(null, null);

         // One pending sound path per entry in SoundEventNames, read from the registry. Changes
         // stay in this array until m_UpdateSettings.
         m_TmpFilePaths = new string[5];
         for(int i=0; i<m_TmpFilePaths.Length; i++) {
            m_TmpFilePaths[i] = RegistryHelper.GetAppEventKeyValue2(SoundEventNames[i]);
         }
         LogLevelCombo.Items.Clear();
         LogLevelCombo.Items.AddRange(SoundEventNames);
         // Index 0 is selected before the handler call, so the shared index is valid.
         LogLevelCombo.SelectedIndex = 0;
         m_OnTreeView_SndEvents_SelectedIndexChanged(null, null);

         // host mode
         m_InitialHostModeEnb = m_pSettings.HostSettings.HostModeEnabled;
         bool hostModeEnb = m_InitialHostModeEnb;
         // An edition that allows no hosted users forces host mode off in the UI and locks the
         // checkbox. The stored setting is left unchanged until m_UpdateSettings.
         if(Edition2.MaxHostedUsers == 0) {
            hostModeEnb = false;
            EnableCheck.Enabled = false;
         }
         EnableCheck.Checked = hostModeEnb;
         NameTextBox.Text = m_pSettings.HostSettings.HostedArchivePath;
         m_OnLogin_UseHostCheckedChanged(null, null);
         // Re-enabled here because m_OnLogin_UseHostCheckedChanged always disables it.
         HelpButton.Enabled = true;
         ResetButton.Enabled = false;
         ColumnStatus.Text = "Storage Quota";
         ColumnPath.Text = "Storage Used";
         SourceLabel.Text = string.Format("Total {0}:", "Storage Quota");

         if(hostModeEnb) {
            NetworkTab.Enabled = true;
            m_OnRefreshClick(null, null);
         }else{
            NetworkTab.Enabled = false;
         }

         // First tick after half a second, then one every second. The callback runs on a
         // thread-pool thread.
         TimeSpan period = new TimeSpan(TimeSpan.TicksPerSecond);
         TimeSpan startIn = new TimeSpan(0 * TimeSpan.TicksPerSecond + TimeSpan.TicksPerSecond / 2);
         m_Timer = new System.Threading.Timer(this.m_OnTimerTick, null, startIn, period);

         // set initial credentials
         m_LoginNameInput = string.Empty;
         m_LoginPassInput = string.Empty;
         // Saved credentials are prefilled only when "remember login" was set.
         CompressCheck.Checked = Settings.TheRememberLogin;
         if(CompressCheck.Checked) {
            PortTextBox.Text = UserManager.UserName;
            UserTextBox.Text = UserManager.DisplayPassword;
         }
         RetentionLabel.Text = "Computer Name: " + UserManager.ComputerName;
      } catch(MyAppException) {
         throw;
      } catch(Exception e) {
         throw new MyAppException(6151, "SettingsWindow::Init()", e);
      }
   }

   /// <summary>
   /// Rebuilds the row for one hosted user. The item text and the four sub-items added below occupy
   /// indices 0–4, in the same order as HUListViewSubItemIndexT; the paint handler updates index 4
   /// by that number. The row keeps the HostedUserInfo in Tag so it can be found again. Unknown
   /// authorization states show an empty string.
   /// </summary>
   private void m_SetListViewItem(ListViewItem listViewItem, HostedUserInfo hostedUser) {
      listViewItem.SubItems.Clear();
      listViewItem.Text = hostedUser.UserName;
      listViewItem.Tag = hostedUser;

      string authStatus;
      switch(hostedUser.AuthorizationStatus) {
      case AuthStatus.HMA_AccessRequested: authStatus = "Access Requested"; break;
      case AuthStatus.HMA_AccessAuthorized: authStatus = "Authorized"; break;
      default: System.Diagnostics.Debug.Assert(false, "SettingsWindow::SetItem()"); authStatus = string.Empty; break;
      }

      listViewItem.SubItems.Add(hostedUser.MachineName);
      listViewItem.SubItems.Add(authStatus);
      listViewItem.SubItems.Add(hostedUser.SpaceAllocatedStr);
      listViewItem.SubItems.Add(hostedUser[HostedUserInfo.CalcMode.CalcNoWait]);
   }
   
   /// <summary>
   /// Repaints only while host mode is checked; the repaint is what refreshes the storage figures.
   /// </summary>
   private void m_OnTimerTick(object state) {
      if(EnableCheck.Checked) {
         LeftPanel.Invalidate();
      }
   }

   /// <summary>
   /// For each user in the static m_HostedUsersLI list, recalculates space used without waiting,
   /// adds it to the total and updates the matching row's "Storage Used" cell. Users with no row
   /// still count toward the total. With no list, the total shows 0.
   /// </summary>
   private void m_OnLogin_Hosted_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
      // update the disk space used label
      long totalSpaceUsed = 0;
      if(m_HostedUsersLI != null) {
         for(int i=0; i<m_HostedUsersLI.Count; i++) {
            HostedUserInfo hostedUser = (HostedUserInfo)m_HostedUsersLI[i];
            long curSpaceUsed = hostedUser.CalculateSpaceUsed(HostedUserInfo.CalcMode.CalcNoWait);
            totalSpaceUsed += curSpaceUsed;
            ListViewItem listViewItem = m_FndLvItemByHU(hostedUser);
            if(listViewItem != null) {
               
               listViewItem.SubItems[(int)HUListViewSubItemIndexT.HULVI_StorageUsed].Text = SizeFormatter.FormatBytes(curSpaceUsed);
            }
         }
      }
      ServerLabel.Text = SizeFormatter.FormatBytes(totalSpaceUsed);
   }

   /// <summary>
   /// Linear search by IsSameUser over the row tags. Returns null when no row matches. Each paint
   /// calls it once per user.
   /// </summary>
   private ListViewItem m_FndLvItemByHU(HostedUserInfo pHU) {
      ListViewItem retv = null;
      for(int i=0; i<ServerList.Items.Count; i++) {
         ListViewItem listViewItem = ServerList.Items[i];
         HostedUserInfo hostedUser = (HostedUserInfo)listViewItem.Tag;
         if(pHU.IsSameUser(hostedUser)) {
            retv = listViewItem;
            break;
         }
      }

      return retv;
   }

   /// <summary>
   /// Reloads the allocated archive size and the hosted-user list from the host manager, then
   /// rebuilds every row. For example, a SpaceAllocated of 5,368,709,120 divided by 1024 twice
   /// shows 5120. The static list is replaced here and then read by the paint handler. Failures
   /// follow the same wrapping rule as Init, with code 6152.
   /// </summary>
   private void m_OnRefreshClick(object sender, System.EventArgs e) {
      try {
         TraceLog.WriteSwitch(TraceLog.AppSwitch, QTraceLevel.Verbose, "SettingsWindow::RefreshHostedUsers(): Entry.");

         ListViewItem listViewItem;
         HostedUserInfo hostedUser;
         Msg_HostInfo hostInfo = HostManager.GetHostInfo();
         if(hostInfo != null) {
            long archiveSizeMB = (long)((float)hostInfo.SpaceAllocated / 1024 / 1024);
            TextBox_ArchiveSize.Text = archiveSizeMB.ToString();
         }

         m_HostedUsersLI = HostManager.GetHostedUsers2();
         long totalSpaceUsed = 0;

         ServerList.Items.Clear();
         if(m_HostedUsersLI != null) {
            for(int i=0; i<m_HostedUsersLI.Count; i++) {
               hostedUser = (HostedUserInfo)m_HostedUsersLI[i];
               listViewItem = new ListViewItem();
               totalSpaceUsed += hostedUser.CalculateSpaceUsed(HostedUserInfo.CalcMode.CalcNoWait);
               m_SetListViewItem(listViewItem, hostedUser);
               ServerList.Items.Add(listViewItem);
            }
         }
         ServerLabel.Text = SizeFormatter.FormatBytes(totalSpaceUsed);
      } catch(MyAppException) {
         throw;
      } catch(Exception exc) {
         throw new MyAppException(6152, "SettingsWindow::RefreshHostedUsers()", exc);
      }
   }

   private void m_OnAcctMgtClick(object sender, EventArgs e) {
      LinkOpener.OpenLink(Settings.GetDSUrl(TSWebLinkT.TSWL_AcctMgt), 1);
   }

   private void m_OnHostedUserDblClick(object sender, EventArgs e) {
      m_OnHostedUserPropertiesClick(sender, e);
   }

   /// <summary>
   /// Shows the selected user's details in a read-only dialog: the fields and spinner are disabled
   /// and Cancel is hidden. SpaceAllocated is divided by 1024 twice; for example, 2,147,483,648
   /// gives 2048. With no selection, only the debug assert reacts.
   /// </summary>
   private void m_OnHostedUserPropertiesClick(object sender, EventArgs e) {
      System.Diagnostics.Debug.Assert(ServerList.SelectedItems.Count > 0, "SettingsWindow::HUProperties()");
      if(ServerList.SelectedItems.Count > 0) {
         AlbeTec.AddHostedUserDlg hubp = new AlbeTec.AddHostedUserDlg();
         HostedUserInfo pHU = (HostedUserInfo)ServerList.SelectedItems[0].Tag;

         hubp.Text = "Hosted User Properties";
         hubp.TextBox_UserName.Text = pHU.UserName;
         hubp.TextBox_UserName.Enabled = false;
         hubp.TextBox_ComputerName.Text = pHU.MachineName;
         hubp.TextBox_ComputerName.Enabled = false;

         decimal GBspace = new decimal();
         GBspace = new decimal((float)pHU.SpaceAllocated / 1024 / 1024);
         hubp.Spinner_Space.Value = GBspace;
         hubp.Spinner_Space.Enabled = false;
         hubp.Button_Cancel.Visible = false;

         hubp.ShowDialog();
      }
   }

   /// <summary>
   /// Cleared only during Cancel, so the registry sound entries are written only on OK.
   /// </summary>
   private bool m_ApplySoundPaths = true;

   /// <summary>
   /// Copies the controls into m_pSettings. It does not save them; OK and Cancel decide what
   /// happens next.
   /// </summary>
   private void m_UpdateSettings() {
      m_pSettings.WakeComputerOnStandBy = IncludeHiddenCheck.Checked;
      m_pSettings.KeepAwake = EncryptCheck.Checked;
      m_pSettings.AutoStart = FollowLinksCheck.Checked;
      m_pSettings.HideWhenMinimized = IncludeSystemCheck.Checked;
      
      string tmpDir = TimeoutTextBox.Text;
      // The folder is stored only when it differs, ignoring case, from the system temp path and
      // the directory exists. Otherwise the earlier TmpDir is kept.
      if(string.Compare(tmpDir, Path.GetTempPath(), true) != 0) {
         if(FileIoManager.DirectoryExists(tmpDir)) {
            m_pSettings.SystemSettings.TmpDir = tmpDir;
         }
      }

      Decimal pDecimal = RetentionCount.Value;

      // Convert.ToInt32 rounds the spinner's decimal to the nearest integer, with ties going to
      // even.
      m_pSettings.LogSettings.LogFileMaxSizeMB = Convert.ToInt32(pDecimal);
      m_pSettings.LogSettings.ChangeReportingLevel(UnitCombo.Text, m_CustomTraceLevel);

      m_pSettings.SoundsOn = ProtectCheck.Checked;
      // Sounds on: write each pending path. Sounds off: clear every event's registry entry. Flag
      // cleared: leave the registry untouched.
      if(m_ApplySoundPaths && ProtectCheck.Checked) {
         for(int i=0; i<m_TmpFilePaths.Length; i++) {
            RegistryHelper.SetAppEventKeyValue(SoundEventNames[i], m_TmpFilePaths[i]);
         }
      } else if(m_ApplySoundPaths) {
         for(int i=0; i<m_TmpFilePaths.Length; i++) {
            RegistryHelper.SetAppEventKeyValue(SoundEventNames[i], string.Empty);
         }
      }
      // The << 3 multiplies by 8; at the maximum of 100,000,000 this gives 800,000,000, which
      // still fits in an int.
      m_pSettings.DataTransferSpeedBps = m_GetDataTransfer() << 3;
      m_pSettings.HostSettings.HostModeEnabled = EnableCheck.Checked;
      m_pSettings.HostSettings.HostedArchivePath = NameTextBox.Text;
      m_pSettings.RememberLogin = CompressCheck.Checked;
   }

   /// <summary>
   /// Timer.Change(0, Infinite) schedules one immediate callback and no further periodic ticks.
   /// </summary>
   private void m_StopReportTimer() {
      if(m_Timer != null) m_Timer.Change(0, Timeout.Infinite);
   }

   //----- Public properties -----

   [XmlIgnoreAttribute]
   public string UserName {
      // Filled only by OK; until then it holds the empty string set in Init.
      get {
         return m_LoginNameInput;
      }
   }

   /// <summary>
   /// XmlIgnore keeps the typed password out of XML serialization of this object.
   /// </summary>
   [XmlIgnoreAttribute]
   public string Password {
      get {
         return m_LoginPassInput;
      }
   }
}
