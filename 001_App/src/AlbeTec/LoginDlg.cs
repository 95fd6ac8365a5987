/*
 * Shows a modal sign-in dialog that collects a user name, a masked password and a remember
 * checkbox, which callers read through public fields. OK and Cancel set DialogResult and close the
 * dialog. The constructor builds the controls, then applies branding, which sets the window title
 * and the URL that the Register button opens.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	public class LoginDlg : Form
	{
		private Label Label_UserName;

		private Label Label_Password;

		public TextBox TextBox_UserName;

		public TextBox TextBox_Password;

		public CheckBox CheckBox_RememberPassword;

		private Button Button_OK;

		private Button Button_Cancel;

		private GroupBox GroupBox_Note;

		private Button Button_Register;

		public Label Label_TipEnter;

		public TextBox TextBox_TipSignInReason;

		private Container components;

		private string registrationUrl;

		public LoginDlg(Msg_BrandingInfo pBrandingInfo)
		{
			InitializeComponent();
			// This must run after InitializeComponent, whose fixed Text would otherwise overwrite
			// the branded title.
			ApplyBranding(pBrandingInfo);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(LoginDlg));
			Label_UserName = new Label();
			Label_Password = new Label();
			TextBox_UserName = new TextBox();
			TextBox_Password = new TextBox();
			CheckBox_RememberPassword = new CheckBox();
			Button_OK = new Button();
			Button_Cancel = new Button();
			GroupBox_Note = new GroupBox();
			TextBox_TipSignInReason = new TextBox();
			Button_Register = new Button();
			Label_TipEnter = new Label();
			GroupBox_Note.SuspendLayout();
			SuspendLayout();
			Label_UserName.Location = new Point(12, 15);
			Label_UserName.Name = "Label_UserName";
			Label_UserName.Size = new Size(64, 24);
			Label_UserName.TabIndex = 0;
			Label_UserName.Text = "User Name:";
			Label_UserName.TextAlign = ContentAlignment.MiddleRight;
			Label_Password.Location = new Point(12, 46);
			Label_Password.Name = "Label_Password";
			Label_Password.Size = new Size(64, 24);
			Label_Password.TabIndex = 0;
			Label_Password.Text = "Password:";
			Label_Password.TextAlign = ContentAlignment.MiddleRight;
			TextBox_UserName.Location = new Point(84, 16);
			TextBox_UserName.Name = "TextBox_UserName";
			TextBox_UserName.Size = new Size(196, 20);
			TextBox_UserName.TabIndex = 1;
			TextBox_UserName.Text = "";
			TextBox_Password.Location = new Point(84, 48);
			TextBox_Password.Name = "TextBox_Password";
			TextBox_Password.PasswordChar = '*';
			TextBox_Password.Size = new Size(196, 20);
			TextBox_Password.TabIndex = 2;
			TextBox_Password.Text = "";
			CheckBox_RememberPassword.Checked = true;
			CheckBox_RememberPassword.CheckState = CheckState.Checked;
			CheckBox_RememberPassword.Location = new Point(12, 124);
			CheckBox_RememberPassword.Name = "CheckBox_RememberPassword";
			CheckBox_RememberPassword.Size = new Size(256, 24);
			CheckBox_RememberPassword.TabIndex = 6;
			CheckBox_RememberPassword.Text = "Remember my User Name and Password";
			Button_OK.Location = new Point(130, 249);
			Button_OK.Name = "Button_OK";
			Button_OK.TabIndex = 3;
			Button_OK.Text = "OK";
			Button_OK.Click += new EventHandler(Button_OK_Click);
			Button_Cancel.Location = new Point(226, 249);
			Button_Cancel.Name = "Button_Cancel";
			Button_Cancel.TabIndex = 4;
			Button_Cancel.Text = "Cancel";
			Button_Cancel.Click += new EventHandler(Button_Cancel_Click);
			GroupBox_Note.Controls.Add(TextBox_TipSignInReason);
			GroupBox_Note.Location = new Point(12, 155);
			GroupBox_Note.Name = "GroupBox_Note";
			GroupBox_Note.Size = new Size(292, 84);
			GroupBox_Note.TabIndex = 0;
			GroupBox_Note.TabStop = false;
			GroupBox_Note.Text = "Note";
			TextBox_TipSignInReason.BackColor = SystemColors.Control;
			TextBox_TipSignInReason.BorderStyle = BorderStyle.None;
			TextBox_TipSignInReason.Location = new Point(16, 16);
			TextBox_TipSignInReason.Multiline = true;
			TextBox_TipSignInReason.Name = "TextBox_TipSignInReason";
			TextBox_TipSignInReason.ReadOnly = true;
			TextBox_TipSignInReason.Size = new Size(264, 60);
			TextBox_TipSignInReason.TabIndex = 0;
			TextBox_TipSignInReason.TabStop = false;
			TextBox_TipSignInReason.Text = "<Tip>";
			Button_Register.Location = new Point(229, 88);
			Button_Register.Name = "Button_Register";
			Button_Register.Size = new Size(72, 24);
			Button_Register.TabIndex = 5;
			Button_Register.Text = "&Register...";
			Button_Register.Click += new EventHandler(Button_Register_Click);
			Label_TipEnter.Location = new Point(12, 84);
			Label_TipEnter.Name = "Label_TipEnter";
			Label_TipEnter.Size = new Size(204, 32);
			Label_TipEnter.TabIndex = 0;
			Label_TipEnter.Text = "Enter the User Name (email address) and Password you used for registration.";
			Label_TipEnter.TextAlign = ContentAlignment.MiddleLeft;
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(314, 280);
			ControlBox = false;
			Controls.Add(GroupBox_Note);
			Controls.Add(Button_Cancel);
			Controls.Add(Button_OK);
			Controls.Add(CheckBox_RememberPassword);
			Controls.Add(TextBox_Password);
			Controls.Add(TextBox_UserName);
			Controls.Add(Label_Password);
			Controls.Add(Label_UserName);
			Controls.Add(Label_TipEnter);
			Controls.Add(Button_Register);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject("$this.Icon");
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "LoginDlg";
			StartPosition = FormStartPosition.CenterParent;
			Text = "AlbeTec Sign In";
			GroupBox_Note.ResumeLayout(false);
			ResumeLayout(false);
		}

		private void Button_OK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void Button_Cancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void Button_Register_Click(object sender, EventArgs e)
		{
			LinkOpener.Open(registrationUrl, 1);
		}

		private void ApplyBranding(Msg_BrandingInfo brandingInfo)
		{
			// For example, an app title of "Foo" gives "Foo Sign In".
			Text = string.Format("{0} Sign In", brandingInfo.m_pAppTitle);
			registrationUrl = brandingInfo.m_pRegistrationUrl;
		}
	}
}
