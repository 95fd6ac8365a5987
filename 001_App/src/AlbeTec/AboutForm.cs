/*
 * Shows an about box filled from a branding message. The constructor first builds the controls,
 * then sets the caption, the title, the about text and the support link from the message, and sets
 * the version from the assembly that contains this form. The link label's text is the URL itself,
 * so the click handler reads it back from the label. OK is both the accept and the cancel button,
 * so Enter and Esc both close the box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	/// <summary>
	/// About box: the application title, the program version, the branding's about text and its
	/// support link.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label Label_Title;
		private System.Windows.Forms.Label Label_Version;
		private System.Windows.Forms.Label Label_AboutText;
		private System.Windows.Forms.LinkLabel LinkLabel_Support;
		private System.Windows.Forms.Button Button_OK;
		private System.ComponentModel.Container components = null;

		public AboutForm( Msg_BrandingInfo pBrandingInfo )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			// For an app title of "Foo", the caption reads "About Foo".
			Text = string.Format( "About {0}", pBrandingInfo.m_pAppTitle );
			Label_Title.Text = pBrandingInfo.m_pAppTitle;
			// The version is the full four-part version of the assembly that contains AboutForm,
			// which is not necessarily the executable's.
			Label_Version.Text = string.Format( "Version {0}", typeof( AboutForm ).Assembly.GetName().Version );
			Label_AboutText.Text = pBrandingInfo.m_pAboutText;
			// The click handler reads the URL back from this text, so the label must show the URL
			// itself and not a caption.
			LinkLabel_Support.Text = pBrandingInfo.m_pSupportUrl;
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
			this.Label_Title = new System.Windows.Forms.Label();
			this.Label_Version = new System.Windows.Forms.Label();
			this.Label_AboutText = new System.Windows.Forms.Label();
			this.LinkLabel_Support = new System.Windows.Forms.LinkLabel();
			this.Button_OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label_Title
			// 
			this.Label_Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Label_Title.Location = new System.Drawing.Point(16, 16);
			this.Label_Title.Name = "Label_Title";
			this.Label_Title.Size = new System.Drawing.Size(320, 24);
			this.Label_Title.TabIndex = 1;
			// 
			// Label_Version
			// 
			this.Label_Version.Location = new System.Drawing.Point(16, 48);
			this.Label_Version.Name = "Label_Version";
			this.Label_Version.Size = new System.Drawing.Size(320, 20);
			this.Label_Version.TabIndex = 2;
			// 
			// Label_AboutText
			// 
			this.Label_AboutText.Location = new System.Drawing.Point(16, 72);
			this.Label_AboutText.Name = "Label_AboutText";
			this.Label_AboutText.Size = new System.Drawing.Size(320, 56);
			this.Label_AboutText.TabIndex = 3;
			// 
			// LinkLabel_Support
			// 
			this.LinkLabel_Support.Location = new System.Drawing.Point(16, 136);
			this.LinkLabel_Support.Name = "LinkLabel_Support";
			this.LinkLabel_Support.Size = new System.Drawing.Size(320, 20);
			this.LinkLabel_Support.TabIndex = 4;
			this.LinkLabel_Support.TabStop = true;
			this.LinkLabel_Support.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_Support_LinkClicked);
			// 
			// Button_OK
			// 
			this.Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Button_OK.Location = new System.Drawing.Point(264, 168);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 0;
			this.Button_OK.Text = "OK";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.Button_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_OK;
			this.ClientSize = new System.Drawing.Size(352, 206);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.LinkLabel_Support);
			this.Controls.Add(this.Label_AboutText);
			this.Controls.Add(this.Label_Version);
			this.Controls.Add(this.Label_Title);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		private void LinkLabel_Support_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Opens whatever the label currently shows; the second argument is passed through as
			// it stands.
			LinkOpener.OpenLink( LinkLabel_Support.Text, 1 );
		}
	}
}
