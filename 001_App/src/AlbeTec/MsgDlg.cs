using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Message box built from properties: "DialogTitle" and "Label1" (the message), with Yes,
	/// Yes to All, No and Cancel ("DialogMode" 2, the one mode its caller asks for).
	/// </summary>
	public class MsgDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Result of "Yes to All", beyond the DialogResult values.
		/// </summary>
		public const DialogResult YesToAll = (DialogResult)128;

		/// <summary>
		/// The answer: Yes, No, Cancel or YesToAll. Closing the window answers Cancel.
		/// </summary>
		public DialogResult Result;

		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Button Button_Yes;
		private System.Windows.Forms.Button Button_YesToAll;
		private System.Windows.Forms.Button Button_No;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public MsgDlg( QProperties pProps )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			Result = DialogResult.Cancel;
			Text = pProps.get_Value( "DialogTitle" );
			Label1.Text = pProps.get_Value( "Label1" );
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
			this.Label1 = new System.Windows.Forms.Label();
			this.Button_Yes = new System.Windows.Forms.Button();
			this.Button_YesToAll = new System.Windows.Forms.Button();
			this.Button_No = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label1
			// 
			this.Label1.Location = new System.Drawing.Point(16, 16);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(336, 56);
			this.Label1.TabIndex = 4;
			// 
			// Button_Yes
			// 
			this.Button_Yes.Location = new System.Drawing.Point(16, 88);
			this.Button_Yes.Name = "Button_Yes";
			this.Button_Yes.Size = new System.Drawing.Size(80, 23);
			this.Button_Yes.TabIndex = 0;
			this.Button_Yes.Text = "Yes";
			this.Button_Yes.Click += new System.EventHandler(this.Button_Yes_Click);
			// 
			// Button_YesToAll
			// 
			this.Button_YesToAll.Location = new System.Drawing.Point(104, 88);
			this.Button_YesToAll.Name = "Button_YesToAll";
			this.Button_YesToAll.Size = new System.Drawing.Size(80, 23);
			this.Button_YesToAll.TabIndex = 1;
			this.Button_YesToAll.Text = "Yes to All";
			this.Button_YesToAll.Click += new System.EventHandler(this.Button_YesToAll_Click);
			// 
			// Button_No
			// 
			this.Button_No.Location = new System.Drawing.Point(192, 88);
			this.Button_No.Name = "Button_No";
			this.Button_No.Size = new System.Drawing.Size(80, 23);
			this.Button_No.TabIndex = 2;
			this.Button_No.Text = "No";
			this.Button_No.Click += new System.EventHandler(this.Button_No_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.Location = new System.Drawing.Point(280, 88);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.Size = new System.Drawing.Size(80, 23);
			this.Button_Cancel.TabIndex = 3;
			this.Button_Cancel.Text = "Cancel";
			this.Button_Cancel.Click += new System.EventHandler(this.Button_Cancel_Click);
			// 
			// MsgDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 128);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_No);
			this.Controls.Add(this.Button_YesToAll);
			this.Controls.Add(this.Button_Yes);
			this.Controls.Add(this.Label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MsgDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		private void Button_Yes_Click(object sender, System.EventArgs e)
		{
			Answer( DialogResult.Yes );
		}

		private void Button_YesToAll_Click(object sender, System.EventArgs e)
		{
			Answer( YesToAll );
		}

		private void Button_No_Click(object sender, System.EventArgs e)
		{
			Answer( DialogResult.No );
		}

		private void Button_Cancel_Click(object sender, System.EventArgs e)
		{
			Answer( DialogResult.Cancel );
		}

		/// <summary>
		/// The form's own DialogResult takes Yes for Yes to All, which it cannot hold.
		/// </summary>
		private void Answer( DialogResult eResult )
		{
			Result = eResult;
			this.DialogResult = ( eResult == YesToAll ) ? DialogResult.Yes : eResult;
			this.Close();
		}
	}
}
