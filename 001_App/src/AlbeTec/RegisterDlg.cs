/*
 * A modal registration-code prompt: the code typed into the text box stays readable after the
 * dialog closes, and the OK and Cancel buttons end it with the matching DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Rezistration dialog
	/// </summary>
	public class RegisterDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button Button_OK;
		private System.Windows.Forms.Label Label_RegLabel;
		private System.Windows.Forms.Button Button_Cancel;
		/// <summary>
		/// Public so code holding the dialog can read the entered code after ShowDialog returns; it
		/// starts empty.
		/// </summary>
		public System.Windows.Forms.TextBox TextBox_RegCode;
		private System.ComponentModel.Container components = null;

		public RegisterDlg()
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RegisterDlg));
			this.Button_OK = new System.Windows.Forms.Button();
			this.Label_RegLabel = new System.Windows.Forms.Label();
			this.TextBox_RegCode = new System.Windows.Forms.TextBox();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Button_OK
			// 
			this.Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_OK.Location = new System.Drawing.Point(96, 120);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 1;
			this.Button_OK.Text = "OK";
			// 
			// Label_RegLabel
			// 
			this.Label_RegLabel.Location = new System.Drawing.Point(24, 32);
			this.Label_RegLabel.Name = "Label_RegHelpText";
			this.Label_RegLabel.Size = new System.Drawing.Size(216, 23);
			this.Label_RegLabel.TabIndex = 3;
			this.Label_RegLabel.Text = "Please enter your Registration Code:";
			this.Label_RegLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBox_RegCode
			// 
			this.TextBox_RegCode.Location = new System.Drawing.Point(24, 64);
			this.TextBox_RegCode.Name = "TextBox_RegCode";
			this.TextBox_RegCode.Size = new System.Drawing.Size(232, 20);
			this.TextBox_RegCode.TabIndex = 0;
			this.TextBox_RegCode.Text = "";
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(184, 120);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 2;
			this.Button_Cancel.Text = "Cancel";
			this.Button_Cancel.Click += new System.EventHandler(this.Button_Cancel_Click);
			// 
			// RegisterDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 158);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.TextBox_RegCode);
			this.Controls.Add(this.Label_RegLabel);
			this.Controls.Add(this.Button_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Registration Information";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// OK needs no handler because its DialogResult property alone closes the form; Cancel sets
		/// the same result explicitly before closing.
		/// </summary>
		private void Button_Cancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
	}
}
