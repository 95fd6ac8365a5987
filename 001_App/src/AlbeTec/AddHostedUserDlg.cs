/*
 * Collects a hosted user's name, computer name and storage quota. The controls are public: the
 * caller sets their values before showing the dialog and reads them back afterwards. OK and Cancel
 * only set DialogResult, so ShowDialog returns OK or Cancel and nothing is checked here; empty
 * names come back as they were typed. The quota spinner runs from its default minimum of 0 up to
 * 100,000,000 and shows thousands separators.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// A hosted user: user name, computer name and storage quota in MB. The caller fills the
	/// public controls and may disable them to show a user's properties.
	/// </summary>
	public class AddHostedUserDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label Label_UserName;
		public System.Windows.Forms.TextBox TextBox_UserName;
		private System.Windows.Forms.Label Label_ComputerName;
		public System.Windows.Forms.TextBox TextBox_ComputerName;
		private System.Windows.Forms.Label Label_Space;
		/// <summary>
		/// Assigning a Value outside 0..100,000,000 throws ArgumentOutOfRangeException, so the
		/// caller must keep a preset quota within this range.
		/// </summary>
		public System.Windows.Forms.NumericUpDown Spinner_Space;
		/// <summary>
		/// OK closes the dialog without any validation, so the caller has to check the fields
		/// itself.
		/// </summary>
		public System.Windows.Forms.Button Button_OK;
		public System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public AddHostedUserDlg()
		{
			// Required for Windows Form Designer support.
			InitializeComponent();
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
			this.Label_UserName = new System.Windows.Forms.Label();
			this.TextBox_UserName = new System.Windows.Forms.TextBox();
			this.Label_ComputerName = new System.Windows.Forms.Label();
			this.TextBox_ComputerName = new System.Windows.Forms.TextBox();
			this.Label_Space = new System.Windows.Forms.Label();
			this.Spinner_Space = new System.Windows.Forms.NumericUpDown();
			this.Button_OK = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.Spinner_Space)).BeginInit();
			this.SuspendLayout();
			// 
			// Label_UserName
			// 
			this.Label_UserName.Location = new System.Drawing.Point(16, 16);
			this.Label_UserName.Name = "Label_UserName";
			this.Label_UserName.Size = new System.Drawing.Size(120, 20);
			this.Label_UserName.TabIndex = 5;
			this.Label_UserName.Text = "User name:";
			// 
			// TextBox_UserName
			// 
			this.TextBox_UserName.Location = new System.Drawing.Point(136, 16);
			this.TextBox_UserName.Name = "TextBox_UserName";
			this.TextBox_UserName.Size = new System.Drawing.Size(160, 20);
			this.TextBox_UserName.TabIndex = 0;
			this.TextBox_UserName.Text = "";
			// 
			// Label_ComputerName
			// 
			this.Label_ComputerName.Location = new System.Drawing.Point(16, 48);
			this.Label_ComputerName.Name = "Label_ComputerName";
			this.Label_ComputerName.Size = new System.Drawing.Size(120, 20);
			this.Label_ComputerName.TabIndex = 6;
			this.Label_ComputerName.Text = "Computer name:";
			// 
			// TextBox_ComputerName
			// 
			this.TextBox_ComputerName.Location = new System.Drawing.Point(136, 48);
			this.TextBox_ComputerName.Name = "TextBox_ComputerName";
			this.TextBox_ComputerName.Size = new System.Drawing.Size(160, 20);
			this.TextBox_ComputerName.TabIndex = 1;
			this.TextBox_ComputerName.Text = "";
			// 
			// Label_Space
			// 
			this.Label_Space.Location = new System.Drawing.Point(16, 80);
			this.Label_Space.Name = "Label_Space";
			this.Label_Space.Size = new System.Drawing.Size(120, 20);
			this.Label_Space.TabIndex = 7;
			this.Label_Space.Text = "Storage quota (MB):";
			// 
			// Spinner_Space
			// 
			this.Spinner_Space.Location = new System.Drawing.Point(136, 80);
			this.Spinner_Space.Maximum = new decimal(new int[] {100000000, 0, 0, 0});
			this.Spinner_Space.Name = "Spinner_Space";
			this.Spinner_Space.Size = new System.Drawing.Size(96, 20);
			this.Spinner_Space.TabIndex = 2;
			this.Spinner_Space.ThousandsSeparator = true;
			// 
			// Button_OK
			// 
			this.Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_OK.Location = new System.Drawing.Point(136, 120);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 3;
			this.Button_OK.Text = "OK";
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(224, 120);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 4;
			this.Button_Cancel.Text = "Cancel";
			// 
			// AddHostedUserDlg
			// 
			this.AcceptButton = this.Button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(312, 158);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.Spinner_Space);
			this.Controls.Add(this.Label_Space);
			this.Controls.Add(this.TextBox_ComputerName);
			this.Controls.Add(this.Label_ComputerName);
			this.Controls.Add(this.TextBox_UserName);
			this.Controls.Add(this.Label_UserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddHostedUserDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Hosted User";
			((System.ComponentModel.ISupportInitialize)(this.Spinner_Space)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
