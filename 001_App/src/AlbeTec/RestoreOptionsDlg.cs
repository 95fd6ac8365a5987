/*
 * A fixed-size dialog that edits the restore options it is given. The constructor loads two check
 * boxes from the RestoreOptions fields and disables them unless Edition2.EditionCode is above 1.
 * OK writes the check box states back into those fields and closes with DialogResult.OK. Cancel
 * closes with DialogResult.Cancel and writes nothing. The ignore-errors box is hidden, but its
 * value is still loaded and written back.
 */
using System;
using System.Windows.Forms;
using AlbeTec;
using App.Messaging;


namespace AlbeTec
{
	/// <summary>
	/// Summary description for RestoreOptionsDlg.
	/// </summary>
	public class RestoreOptionsDlg : System.Windows.Forms.Form
	{
		#region Member Variables

		/// <summary>
		/// Callers read the chosen values from this public field after the dialog closes with OK.
		/// </summary>
		public  RestoreOptions	m_pRestoreOptions;

		#endregion
		#region Constructors

		public RestoreOptionsDlg(RestoreOptions pRestoreOptions)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Copy the restore options
			//
			m_pRestoreOptions = pRestoreOptions;

			//
			// Make Ignore Errors Hidden
			//
			CheckBox_IgnoreErrors.Visible = false;

			// these options are enabled only for edition codes above 1
			bool fEnable = ((int)Edition2.EditionCode > 1);
			// A disabled box keeps the value loaded below, so OK writes that same value back
			// unchanged.
			CheckBox_RestoreNewer.Enabled = fEnable;
			CheckBox_IgnoreErrors.Enabled = fEnable;

			// This must come after InitializeComponent, because the check boxes exist only once it
			// has run.
			CheckBox_RestoreNewer.Checked   = m_pRestoreOptions.m_RestoreNewerOnly;
			CheckBox_IgnoreErrors.Checked   = m_pRestoreOptions.m_IgnoreErrors;

		}

		#endregion

		#region Overides
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreOptionsDlg));
			this.optionsTabs = new System.Windows.Forms.TabControl();
			this.Tab_General = new System.Windows.Forms.TabPage();
			this.CheckBox_IgnoreErrors = new System.Windows.Forms.CheckBox();
			this.CheckBox_RestoreNewer = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.optionsTabs.SuspendLayout();
			this.Tab_General.SuspendLayout();
			this.SuspendLayout();
			//
			// optionsTabs
			//
			this.optionsTabs.Controls.Add(this.Tab_General);
			this.optionsTabs.Location = new System.Drawing.Point(24, 21);
			this.optionsTabs.Name = "Tab_AdvSettings";
			this.optionsTabs.SelectedIndex = 0;
			this.optionsTabs.Size = new System.Drawing.Size(440, 259);
			this.optionsTabs.TabIndex = 1;
			//
			// Tab_General
			//
			this.Tab_General.Controls.Add(this.CheckBox_IgnoreErrors);
			this.Tab_General.Controls.Add(this.CheckBox_RestoreNewer);
			this.Tab_General.Location = new System.Drawing.Point(4, 22);
			this.Tab_General.Name = "Tab_General";
			this.Tab_General.Size = new System.Drawing.Size(432, 233);
			this.Tab_General.TabIndex = 1;
			this.Tab_General.Text = "General";
			//
			// CheckBox_IgnoreErrors
			//
			this.CheckBox_IgnoreErrors.Location = new System.Drawing.Point(17, 45);
			this.CheckBox_IgnoreErrors.Name = "CheckBox_IgnoreErrors";
			this.CheckBox_IgnoreErrors.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_IgnoreErrors.TabIndex = 1;
			this.CheckBox_IgnoreErrors.Text = "Ignore errors";
			//
			// CheckBox_RestoreNewer
			//
			this.CheckBox_RestoreNewer.Location = new System.Drawing.Point(17, 21);
			this.CheckBox_RestoreNewer.Name = "CheckBox_RestoreNewer";
			this.CheckBox_RestoreNewer.Size = new System.Drawing.Size(320, 24);
			this.CheckBox_RestoreNewer.TabIndex = 0;
			this.CheckBox_RestoreNewer.Text = "Skip restore of (do not overwrite) existing items";
			//
			// cancelButton
			//
			this.cancelButton.Location = new System.Drawing.Point(390, 298);
			this.cancelButton.Name = "Button_Cancel";
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.Button_CancelClick);
			//
			// okButton
			//
			this.okButton.Location = new System.Drawing.Point(294, 298);
			this.okButton.Name = "Button_OK";
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.OnOkClick);
			//
			// RestoreOptionsDlg
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(482, 336);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.optionsTabs);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestoreOptionsDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Restore Options";
			this.optionsTabs.ResumeLayout(false);
			this.Tab_General.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Form Event Handlers
		private void Button_CancelClick(object sender, System.EventArgs e)
		{
			// The RestoreOptions fields are left exactly as loaded, because only OnOkClick assigns
			// them.
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected void OnOkClick(object sender, System.EventArgs e)
		{
			//
			// Update the configuration values
			//
			m_pRestoreOptions.m_RestoreNewerOnly = CheckBox_RestoreNewer.Checked;
			// The ignore-errors box is hidden, so this writes back the value the constructor
			// loaded.
			m_pRestoreOptions.m_IgnoreErrors     = CheckBox_IgnoreErrors.Checked;

			DialogResult = DialogResult.OK;
			Close();
		}
		#endregion

		#region Member Variables

		protected System.ComponentModel.Container         components;

		protected System.Windows.Forms.TabControl         optionsTabs;
		protected System.Windows.Forms.Button             okButton;
		protected System.Windows.Forms.Button             cancelButton;
		private   System.Windows.Forms.TabPage            Tab_General;
		private   System.Windows.Forms.CheckBox           CheckBox_IgnoreErrors;
		private   System.Windows.Forms.CheckBox           CheckBox_RestoreNewer;

		#endregion
	}
}
