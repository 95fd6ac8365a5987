using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Offers a trial license. The caller writes the offer into LinkLabel_Text and links part of
	/// it; Yes answers OK.
	/// </summary>
	public class EvalRequestDlg : System.Windows.Forms.Form
	{
		public System.Windows.Forms.LinkLabel LinkLabel_Text;
		private System.Windows.Forms.Button Button_Yes;
		private System.Windows.Forms.Button Button_No;
		private System.ComponentModel.Container components = null;

		public EvalRequestDlg()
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
			this.LinkLabel_Text = new System.Windows.Forms.LinkLabel();
			this.Button_Yes = new System.Windows.Forms.Button();
			this.Button_No = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LinkLabel_Text
			// 
			this.LinkLabel_Text.Location = new System.Drawing.Point(16, 16);
			this.LinkLabel_Text.Name = "LinkLabel_Text";
			this.LinkLabel_Text.Size = new System.Drawing.Size(352, 96);
			this.LinkLabel_Text.TabIndex = 2;
			this.LinkLabel_Text.TabStop = true;
			// 
			// Button_Yes
			// 
			this.Button_Yes.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_Yes.Location = new System.Drawing.Point(208, 128);
			this.Button_Yes.Name = "Button_Yes";
			this.Button_Yes.TabIndex = 0;
			this.Button_Yes.Text = "Yes";
			// 
			// Button_No
			// 
			this.Button_No.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_No.Location = new System.Drawing.Point(296, 128);
			this.Button_No.Name = "Button_No";
			this.Button_No.TabIndex = 1;
			this.Button_No.Text = "No";
			// 
			// EvalRequestDlg
			// 
			this.AcceptButton = this.Button_Yes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_No;
			this.ClientSize = new System.Drawing.Size(384, 166);
			this.Controls.Add(this.Button_No);
			this.Controls.Add(this.Button_Yes);
			this.Controls.Add(this.LinkLabel_Text);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EvalRequestDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Trial License";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
