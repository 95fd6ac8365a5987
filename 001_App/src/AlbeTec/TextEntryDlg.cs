using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Asks for one line of text. The properties give "DialogTitle", "Label1" (the prompt) and
	/// "Textbox1" (the starting text); OK writes the entered text back to "Textbox1".
	/// </summary>
	public class TextEntryDlg : System.Windows.Forms.Form
	{
		protected QProperties m_pProps;

		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.TextBox Textbox1;
		private System.Windows.Forms.Button Button_OK;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public TextEntryDlg( QProperties pProps )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			m_pProps = pProps;
			Text = pProps.get_Value( "DialogTitle" );
			Label1.Text = pProps.get_Value( "Label1" );
			Textbox1.Text = pProps.get_Value( "Textbox1" );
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
			this.Textbox1 = new System.Windows.Forms.TextBox();
			this.Button_OK = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label1
			// 
			this.Label1.Location = new System.Drawing.Point(16, 16);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(240, 20);
			this.Label1.TabIndex = 3;
			// 
			// Textbox1
			// 
			this.Textbox1.Location = new System.Drawing.Point(16, 40);
			this.Textbox1.Name = "Textbox1";
			this.Textbox1.Size = new System.Drawing.Size(240, 20);
			this.Textbox1.TabIndex = 0;
			this.Textbox1.Text = "";
			// 
			// Button_OK
			// 
			this.Button_OK.Location = new System.Drawing.Point(96, 80);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 1;
			this.Button_OK.Text = "OK";
			this.Button_OK.Click += new System.EventHandler(this.Button_OK_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(184, 80);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 2;
			this.Button_Cancel.Text = "Cancel";
			// 
			// TextEntryDlg
			// 
			this.AcceptButton = this.Button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(272, 118);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.Textbox1);
			this.Controls.Add(this.Label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TextEntryDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		private void Button_OK_Click(object sender, System.EventArgs e)
		{
			m_pProps.SetAt( "Textbox1", Textbox1.Text );
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
