using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Tells the user that this computer has had its trial license already.
	/// </summary>
	public class EvalExpiredDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label Label_Text;
		private System.Windows.Forms.Button Button_OK;
		private System.ComponentModel.Container components = null;

		public EvalExpiredDlg()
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
			this.Label_Text = new System.Windows.Forms.Label();
			this.Button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label_Text
			// 
			this.Label_Text.Location = new System.Drawing.Point(16, 16);
			this.Label_Text.Name = "Label_Text";
			this.Label_Text.Size = new System.Drawing.Size(320, 48);
			this.Label_Text.TabIndex = 1;
			this.Label_Text.Text = "The trial period for this computer has already been used. A trial license can be requested only once per computer.";
			// 
			// Button_OK
			// 
			this.Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_OK.Location = new System.Drawing.Point(264, 80);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 0;
			this.Button_OK.Text = "OK";
			// 
			// EvalExpiredDlg
			// 
			this.AcceptButton = this.Button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_OK;
			this.ClientSize = new System.Drawing.Size(352, 118);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.Label_Text);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EvalExpiredDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Trial License";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
