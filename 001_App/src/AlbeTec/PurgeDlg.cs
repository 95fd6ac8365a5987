/*
 * Lets the user pick a purgeable profile and set up a one-off purge of its archive. The
 * constructor lists the profiles and selects the first one. Each change of selection copies that
 * profile's stored purge settings into the controls as starting values. Clicking Purge builds a
 * separate QPurgeSettings from the controls, with the age turned into seconds, and closes the
 * dialog with OK. The caller should read SelectedProfile and PurgeSettings only after an OK
 * result, because Cancel leaves both unset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	/// <summary>
	/// Purge now: picks one of the purgeable profiles and the settings for this purge (the age
	/// past which old versions go, whether orphaned items go too, and whether each file is
	/// confirmed first). OK leaves them in SelectedProfile and PurgeSettings.
	/// </summary>
	public class PurgeDlg : System.Windows.Forms.Form
	{
		public BackupProfile SelectedProfile;
		public QPurgeSettings PurgeSettings;

		private System.Windows.Forms.Label Label_Profile;
		private System.Windows.Forms.ComboBox ComboBox_Profile;
		private System.Windows.Forms.Label Label_MaxAge;
		private System.Windows.Forms.NumericUpDown Spinner_MaxAgeDays;
		private System.Windows.Forms.Label Label_Days;
		private System.Windows.Forms.CheckBox CheckBox_PurgeOrphans;
		private System.Windows.Forms.CheckBox CheckBox_Confirm;
		private System.Windows.Forms.Button Button_OK;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public PurgeDlg()
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			// The list holds the BackupProfile objects themselves and displays their Title, so
			// both handlers below can cast SelectedItem back to a profile.
			ComboBox_Profile.DisplayMember = "Title";
			ComboBox_Profile.Items.AddRange( BackupProfile.GetPurgeableProfiles( null ) );
			// Setting index 0 raises SelectedIndexChanged, so the first profile's settings fill
			// the controls at once. With no profiles OK stays disabled, so Button_OK_Click never
			// casts an empty selection.
			if( ComboBox_Profile.Items.Count > 0 )
				ComboBox_Profile.SelectedIndex = 0;
			else
				Button_OK.Enabled = false;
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
			this.Label_Profile = new System.Windows.Forms.Label();
			this.ComboBox_Profile = new System.Windows.Forms.ComboBox();
			this.Label_MaxAge = new System.Windows.Forms.Label();
			this.Spinner_MaxAgeDays = new System.Windows.Forms.NumericUpDown();
			this.Label_Days = new System.Windows.Forms.Label();
			this.CheckBox_PurgeOrphans = new System.Windows.Forms.CheckBox();
			this.CheckBox_Confirm = new System.Windows.Forms.CheckBox();
			this.Button_OK = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.Spinner_MaxAgeDays)).BeginInit();
			this.SuspendLayout();
			// 
			// Label_Profile
			// 
			this.Label_Profile.Location = new System.Drawing.Point(16, 16);
			this.Label_Profile.Name = "Label_Profile";
			this.Label_Profile.Size = new System.Drawing.Size(96, 20);
			this.Label_Profile.TabIndex = 7;
			this.Label_Profile.Text = "Profile:";
			// 
			// ComboBox_Profile
			// 
			this.ComboBox_Profile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboBox_Profile.Location = new System.Drawing.Point(112, 16);
			this.ComboBox_Profile.Name = "ComboBox_Profile";
			this.ComboBox_Profile.Size = new System.Drawing.Size(224, 21);
			this.ComboBox_Profile.TabIndex = 0;
			this.ComboBox_Profile.SelectedIndexChanged += new System.EventHandler(this.ComboBox_Profile_SelectedIndexChanged);
			// 
			// Label_MaxAge
			// 
			this.Label_MaxAge.Location = new System.Drawing.Point(16, 52);
			this.Label_MaxAge.Name = "Label_MaxAge";
			this.Label_MaxAge.Size = new System.Drawing.Size(160, 20);
			this.Label_MaxAge.TabIndex = 8;
			this.Label_MaxAge.Text = "Purge versions older than:";
			// 
			// Spinner_MaxAgeDays
			// 
			this.Spinner_MaxAgeDays.Location = new System.Drawing.Point(176, 50);
			this.Spinner_MaxAgeDays.Maximum = new decimal(new int[] {3650, 0, 0, 0});
			this.Spinner_MaxAgeDays.Name = "Spinner_MaxAgeDays";
			this.Spinner_MaxAgeDays.Size = new System.Drawing.Size(64, 20);
			this.Spinner_MaxAgeDays.TabIndex = 1;
			// 
			// Label_Days
			// 
			this.Label_Days.Location = new System.Drawing.Point(248, 52);
			this.Label_Days.Name = "Label_Days";
			this.Label_Days.Size = new System.Drawing.Size(48, 20);
			this.Label_Days.TabIndex = 9;
			this.Label_Days.Text = "days";
			// 
			// CheckBox_PurgeOrphans
			// 
			this.CheckBox_PurgeOrphans.Location = new System.Drawing.Point(16, 80);
			this.CheckBox_PurgeOrphans.Name = "CheckBox_PurgeOrphans";
			this.CheckBox_PurgeOrphans.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_PurgeOrphans.TabIndex = 2;
			this.CheckBox_PurgeOrphans.Text = "Purge items no longer in the backup source";
			// 
			// CheckBox_Confirm
			// 
			this.CheckBox_Confirm.Location = new System.Drawing.Point(16, 104);
			this.CheckBox_Confirm.Name = "CheckBox_Confirm";
			this.CheckBox_Confirm.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_Confirm.TabIndex = 3;
			this.CheckBox_Confirm.Text = "Confirm each file before it is purged";
			// 
			// Button_OK
			// 
			this.Button_OK.Location = new System.Drawing.Point(176, 144);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 4;
			this.Button_OK.Text = "Purge";
			this.Button_OK.Click += new System.EventHandler(this.Button_OK_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(264, 144);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 5;
			this.Button_Cancel.Text = "Cancel";
			// 
			// PurgeDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(352, 182);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.CheckBox_Confirm);
			this.Controls.Add(this.CheckBox_PurgeOrphans);
			this.Controls.Add(this.Label_Days);
			this.Controls.Add(this.Spinner_MaxAgeDays);
			this.Controls.Add(this.Label_MaxAge);
			this.Controls.Add(this.ComboBox_Profile);
			this.Controls.Add(this.Label_Profile);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PurgeDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Purge Archive";
			((System.ComponentModel.ISupportInitialize)(this.Spinner_MaxAgeDays)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The chosen profile's own purge settings are shown as the starting values.
		/// </summary>
		private void ComboBox_Profile_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			QPurgeSettings pSettings = ((BackupProfile)ComboBox_Profile.SelectedItem).DestSettings.PurgeSettings;
			// NumericUpDown rejects a Value above its Maximum of 3650, so a stored age of 5000
			// days is shown as 3650.
			Spinner_MaxAgeDays.Value = Math.Min( pSettings.MaxAgeDays, (int)Spinner_MaxAgeDays.Maximum );
			CheckBox_PurgeOrphans.Checked = pSettings.PurgeOrphanedItems;
			CheckBox_Confirm.Checked = pSettings.ConfirmPurge;
		}

		private void Button_OK_Click(object sender, System.EventArgs e)
		{
			SelectedProfile = (BackupProfile)ComboBox_Profile.SelectedItem;

			// A new object rather than the profile's own settings, so this purge leaves the stored
			// settings untouched, and it is always Enabled.
			PurgeSettings = new QPurgeSettings();
			PurgeSettings.Enabled = true;
			// The age is stored in seconds: 30 in the spinner gives 30 times
			// CountdownTimer.SecondsPerDay().
			PurgeSettings.MaxAgeSec = Convert.ToInt32( Spinner_MaxAgeDays.Value ) * CountdownTimer.SecondsPerDay();
			PurgeSettings.PurgeOrphanedItems = CheckBox_PurgeOrphans.Checked;
			PurgeSettings.ConfirmPurge = CheckBox_Confirm.Checked;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
