/*
 * Offers a backup of one profile now, or one of three other actions supplied by the caller. The
 * constructor stores the profile and the three handlers, sets the prompt text, and gives focus and
 * the Enter key to the chosen default button. Run asks the backup manager for a manual backup by
 * the profile's guid. Edit, Remove and view archive all go through Hand, which runs the caller's
 * handler while this dialog is hidden. Every button except Cancel ends the dialog with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	/// <summary>
	/// Run now: starts a backup of the profile, or hands over to the caller's Edit, Remove or
	/// view-archive (RestoreOnly) action. The int names the button that has the focus first: 0
	/// Run, 1 Edit, 2 Remove, 3 view archive.
	/// </summary>
	public class RunBackupDialog : System.Windows.Forms.Form
	{
		protected BackupProfile m_pProfile;
		/// <summary>
		/// Callbacks supplied by the caller and run by Hand; this dialog is passed to them as the
		/// sender.
		/// </summary>
		protected System.EventHandler m_pEditHandler;
		protected System.EventHandler m_pRemoveHandler;
		protected System.EventHandler m_pRestoreOnlyHandler;

		private System.Windows.Forms.Label Label_Text;
		private System.Windows.Forms.Button Button_Run;
		private System.Windows.Forms.Button Button_Edit;
		private System.Windows.Forms.Button Button_Remove;
		private System.Windows.Forms.Button Button_RestoreOnly;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public RunBackupDialog( BackupProfile pProfile, int nDefaultAction
			, System.EventHandler pEditHandler
			, System.EventHandler pRemoveHandler
			, System.EventHandler pRestoreOnlyHandler )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			m_pProfile = pProfile;
			m_pEditHandler = pEditHandler;
			m_pRemoveHandler = pRemoveHandler;
			m_pRestoreOnlyHandler = pRestoreOnlyHandler;

			Label_Text.Text = string.Format( "Run a backup of \"{0}\" now?", pProfile.Title );

			Button[] pActions = new Button[] { Button_Run, Button_Edit, Button_Remove, Button_RestoreOnly };
			// A default action outside 0 to 3 leaves no AcceptButton and keeps the designer's
			// focus, so Enter does not pick any action.
			if( nDefaultAction >= 0 && nDefaultAction < pActions.Length )
			{
				this.AcceptButton = pActions[ nDefaultAction ];
				this.ActiveControl = pActions[ nDefaultAction ];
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
			this.Label_Text = new System.Windows.Forms.Label();
			this.Button_Run = new System.Windows.Forms.Button();
			this.Button_Edit = new System.Windows.Forms.Button();
			this.Button_Remove = new System.Windows.Forms.Button();
			this.Button_RestoreOnly = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label_Text
			// 
			this.Label_Text.Location = new System.Drawing.Point(16, 16);
			this.Label_Text.Name = "Label_Text";
			this.Label_Text.Size = new System.Drawing.Size(416, 40);
			this.Label_Text.TabIndex = 5;
			// 
			// Button_Run
			// 
			this.Button_Run.Location = new System.Drawing.Point(16, 72);
			this.Button_Run.Name = "Button_Run";
			this.Button_Run.Size = new System.Drawing.Size(80, 23);
			this.Button_Run.TabIndex = 0;
			this.Button_Run.Text = "Run Now";
			this.Button_Run.Click += new System.EventHandler(this.Button_Run_Click);
			// 
			// Button_Edit
			// 
			this.Button_Edit.Location = new System.Drawing.Point(104, 72);
			this.Button_Edit.Name = "Button_Edit";
			this.Button_Edit.Size = new System.Drawing.Size(80, 23);
			this.Button_Edit.TabIndex = 1;
			this.Button_Edit.Text = "Edit...";
			this.Button_Edit.Click += new System.EventHandler(this.Button_Edit_Click);
			// 
			// Button_Remove
			// 
			this.Button_Remove.Location = new System.Drawing.Point(192, 72);
			this.Button_Remove.Name = "Button_Remove";
			this.Button_Remove.Size = new System.Drawing.Size(80, 23);
			this.Button_Remove.TabIndex = 2;
			this.Button_Remove.Text = "Remove";
			this.Button_Remove.Click += new System.EventHandler(this.Button_Remove_Click);
			// 
			// Button_RestoreOnly
			// 
			this.Button_RestoreOnly.Location = new System.Drawing.Point(280, 72);
			this.Button_RestoreOnly.Name = "Button_RestoreOnly";
			this.Button_RestoreOnly.Size = new System.Drawing.Size(80, 23);
			this.Button_RestoreOnly.TabIndex = 3;
			this.Button_RestoreOnly.Text = "View Archive...";
			this.Button_RestoreOnly.Click += new System.EventHandler(this.Button_RestoreOnly_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(368, 72);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.Size = new System.Drawing.Size(64, 23);
			this.Button_Cancel.TabIndex = 4;
			this.Button_Cancel.Text = "Cancel";
			// 
			// RunBackupDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(448, 110);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_RestoreOnly);
			this.Controls.Add(this.Button_Remove);
			this.Controls.Add(this.Button_Edit);
			this.Controls.Add(this.Button_Run);
			this.Controls.Add(this.Label_Text);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RunBackupDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Run Backup";
			this.ResumeLayout(false);
		}
		#endregion

		private void Button_Run_Click(object sender, System.EventArgs e)
		{
			// The dialog closes as soon as this call returns.
			BackupManager.Manager2.ManualBackupRequest2( m_pProfile.ProfileGuid, false );
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void Button_Edit_Click(object sender, System.EventArgs e)
		{
			Hand( m_pEditHandler );
		}

		private void Button_Remove_Click(object sender, System.EventArgs e)
		{
			Hand( m_pRemoveHandler );
		}

		private void Button_RestoreOnly_Click(object sender, System.EventArgs e)
		{
			Hand( m_pRestoreOnlyHandler );
		}

		/// <summary>
		/// This dialog is hidden first, so the caller's action does not open its windows on top
		/// of it, and closed once the action returns.
		/// </summary>
		private void Hand( System.EventHandler pHandler )
		{
			// OK is set before the handler runs, so the caller of ShowDialog sees OK for Edit,
			// Remove and view archive as well as for Run.
			this.DialogResult = DialogResult.OK;
			this.Hide();
			pHandler( this, EventArgs.Empty );
			this.Close();
		}
	}
}
