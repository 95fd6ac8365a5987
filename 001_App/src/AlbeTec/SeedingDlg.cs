/*
 * A dialog that copies one folder tree to another, in one of two directions relative to a host
 * archive folder. The constructor fills in the host folder and allows or blocks decryption
 * depending on the mode. Copy checks the inputs and queues the work on a ThreadedHostFile, passing
 * a progress callback. Each callback stores the latest statistics and invalidates the title label
 * and Cancel button. Their Paint handlers then turn those statistics into status text and change
 * Cancel to Close once the job is done.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace AlbeTec
{
	/// <summary>
	/// Seeding dlg
	/// </summary>
	public class SeedingDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Decides which side the host archive folder goes on: the destination for ToHost, the
		/// source for FromHost.
		/// </summary>
		public enum SeedDlgMode
		{
			SDM_ToHost,
			SDM_FromHost
		}

		private System.Windows.Forms.Label Label_SrcFolder;
		private System.Windows.Forms.TextBox TextBox_Src;
		private System.Windows.Forms.TextBox TextBox_Dst;
		private System.Windows.Forms.TextBox TextBox_Key;
		private System.Windows.Forms.Label Label_Title;
		private System.Windows.Forms.Button Button_BrowseSrc;
		private System.Windows.Forms.Button Button_BrowseDst;
		private System.Windows.Forms.Label Label_DstFolder;
		private System.Windows.Forms.Label Label_Key;
		protected System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button Button_Copy;
		private System.Windows.Forms.GroupBox GroupBox_Decryption;
		private System.Windows.Forms.CheckBox CheckBox_Decrypt;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set to ToHost by ResetMode; nothing else here assigns it.
		/// </summary>
		private SeedDlgMode m_Mode;
		/// <summary>
		/// Becomes true once a sync is queued and is not reset in this class, so it also decides
		/// whether Copy is enabled again afterwards.
		/// </summary>
		private bool m_SeedRunning;
		private App.Messaging.ThreadedHostFile m_db;
		/// <summary>
		/// The latest snapshot passed to the progress callback; it stays null until the first
		/// callback, and both Paint handlers do nothing while it is null.
		/// </summary>
		private App.Messaging.ThreadedHostFile.FileProgress m_Stats;

		public SeedingDlg(SeedDlgMode Mode, string pHostArchiveFolder)
		{
			InitializeComponent();
			// Runs before the mode branch so the branch can overwrite the title that ResetMode
			// clears.
			ResetMode();

			if(Mode == SeedDlgMode.SDM_ToHost)
			{
				this.Text = "Seed Copy - To Host Archive";
				Label_Title.Text = "Set the Destination Folder to the folder corresponding to the User Computer on your host.";
				// Sending to the host never decrypts, so the key box is cleared and the whole
				// decryption group is locked.
				GroupBox_Decryption.Enabled = false;
				CheckBox_Decrypt.Checked = false;
				TextBox_Key.Text = string.Empty;
				TextBox_Dst.Text = pHostArchiveFolder;
			}
			else if(Mode == SeedDlgMode.SDM_FromHost)
			{
				this.Text = "Seed Copy - From Host Archive";
				Label_Title.Text = "Set the Source Folder to the folder corresponding to the User Computer on your host.";
				GroupBox_Decryption.Enabled = true;
				CheckBox_Decrypt.Checked = false;
				TextBox_Src.Text = pHostArchiveFolder;
			}
			
			// The checkbox was set to false in each mode branch, so this disables the key label
			// and key box at startup.
			FixControls();
		}

		/// <summary>
		/// Parameterless form with no mode text and no prefilled folder.
		/// </summary>
		public SeedingDlg()
		{
			InitializeComponent();
			ResetMode();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SeedingDlg));
			this.Label_SrcFolder = new System.Windows.Forms.Label();
			this.TextBox_Src = new System.Windows.Forms.TextBox();
			this.TextBox_Dst = new System.Windows.Forms.TextBox();
			this.TextBox_Key = new System.Windows.Forms.TextBox();
			this.Label_Title = new System.Windows.Forms.Label();
			this.Button_BrowseSrc = new System.Windows.Forms.Button();
			this.Button_BrowseDst = new System.Windows.Forms.Button();
			this.Label_DstFolder = new System.Windows.Forms.Label();
			this.Label_Key = new System.Windows.Forms.Label();
			this.Button_Copy = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.GroupBox_Decryption = new System.Windows.Forms.GroupBox();
			this.CheckBox_Decrypt = new System.Windows.Forms.CheckBox();
			this.GroupBox_Decryption.SuspendLayout();
			this.SuspendLayout();
			// 
			// Label_SrcFolder
			// 
			this.Label_SrcFolder.Location = new System.Drawing.Point(15, 72);
			this.Label_SrcFolder.Name = "Label_SrcFolder";
			this.Label_SrcFolder.Size = new System.Drawing.Size(256, 16);
			this.Label_SrcFolder.TabIndex = 12;
			this.Label_SrcFolder.Text = "Source Folder:";
			// 
			// TextBox_Src
			// 
			this.TextBox_Src.Location = new System.Drawing.Point(15, 92);
			this.TextBox_Src.Name = "TextBox_Src";
			this.TextBox_Src.Size = new System.Drawing.Size(336, 20);
			this.TextBox_Src.TabIndex = 9;
			this.TextBox_Src.Text = "";
			// 
			// TextBox_Dst
			// 
			this.TextBox_Dst.Location = new System.Drawing.Point(15, 140);
			this.TextBox_Dst.Name = "TextBox_Dst";
			this.TextBox_Dst.Size = new System.Drawing.Size(336, 20);
			this.TextBox_Dst.TabIndex = 10;
			this.TextBox_Dst.Text = "";
			// 
			// TextBox_Key
			// 
			this.TextBox_Key.Location = new System.Drawing.Point(116, 46);
			this.TextBox_Key.Name = "TextBox_Key";
			this.TextBox_Key.Size = new System.Drawing.Size(212, 20);
			this.TextBox_Key.TabIndex = 11;
			this.TextBox_Key.Text = string.Empty;
			// 
			// Label_Title
			// 
			this.Label_Title.Location = new System.Drawing.Point(24, 12);
			this.Label_Title.Name = "Label_Title";
			this.Label_Title.Size = new System.Drawing.Size(416, 48);
			this.Label_Title.TabIndex = 8;
			this.Label_Title.Text = "<Title>";
			this.Label_Title.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.Label_Title.Paint += new System.Windows.Forms.PaintEventHandler(this.Label_Title_Paint);
			// 
			// Button_BrowseSrc
			// 
			this.Button_BrowseSrc.Location = new System.Drawing.Point(368, 92);
			this.Button_BrowseSrc.Name = "Button_BrowseSrc";
			this.Button_BrowseSrc.TabIndex = 4;
			this.Button_BrowseSrc.Text = "Browse...";
			this.Button_BrowseSrc.Click += new System.EventHandler(this.Button_BrowseSrc_Click);
			// 
			// Button_BrowseDst
			// 
			this.Button_BrowseDst.Location = new System.Drawing.Point(368, 140);
			this.Button_BrowseDst.Name = "Button_BrowseDst";
			this.Button_BrowseDst.TabIndex = 7;
			this.Button_BrowseDst.Text = "Browse...";
			this.Button_BrowseDst.Click += new System.EventHandler(this.Button_BrowseDst_Click);
			// 
			// Label_DstFolder
			// 
			this.Label_DstFolder.Location = new System.Drawing.Point(15, 124);
			this.Label_DstFolder.Name = "Label_DstFolder";
			this.Label_DstFolder.Size = new System.Drawing.Size(256, 16);
			this.Label_DstFolder.TabIndex = 14;
			this.Label_DstFolder.Text = "Destination Folder:";
			// 
			// Label_Key
			// 
			this.Label_Key.Location = new System.Drawing.Point(8, 48);
			this.Label_Key.Name = "Label_Key";
			this.Label_Key.Size = new System.Drawing.Size(96, 16);
			this.Label_Key.TabIndex = 13;
			this.Label_Key.Text = "Decryption Key:";
			// 
			// Button_Copy
			// 
			this.Button_Copy.Location = new System.Drawing.Point(272, 274);
			this.Button_Copy.Name = "Button_Copy";
			this.Button_Copy.TabIndex = 6;
			this.Button_Copy.Text = "Copy...";
			this.Button_Copy.Click += new System.EventHandler(this.Button_Copy_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(368, 274);
			this.cancelButton.Name = "Button_Cancel";
			this.cancelButton.TabIndex = 15;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Paint += new System.Windows.Forms.PaintEventHandler(this.Button_Cancel_Paint);
			// 
			// GroupBox_Decryption
			// 
			this.GroupBox_Decryption.Controls.Add(this.CheckBox_Decrypt);
			this.GroupBox_Decryption.Controls.Add(this.Label_Key);
			this.GroupBox_Decryption.Controls.Add(this.TextBox_Key);
			this.GroupBox_Decryption.Location = new System.Drawing.Point(16, 172);
			this.GroupBox_Decryption.Name = "GroupBox_Decryption";
			this.GroupBox_Decryption.Size = new System.Drawing.Size(336, 80);
			this.GroupBox_Decryption.TabIndex = 16;
			this.GroupBox_Decryption.TabStop = false;
			this.GroupBox_Decryption.Text = "Decryption";
			// 
			// CheckBox_Decrypt
			// 
			this.CheckBox_Decrypt.Location = new System.Drawing.Point(8, 16);
			this.CheckBox_Decrypt.Name = "CheckBox_Decrypt";
			this.CheckBox_Decrypt.TabIndex = 14;
			this.CheckBox_Decrypt.Text = "Decrypt";
			this.CheckBox_Decrypt.CheckedChanged += new System.EventHandler(this.CheckBox_Decrypt_CheckedChanged);
			// 
			// SeedingDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(458, 312);
			this.Controls.Add(this.GroupBox_Decryption);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.Label_SrcFolder);
			this.Controls.Add(this.TextBox_Src);
			this.Controls.Add(this.TextBox_Dst);
			this.Controls.Add(this.Label_Title);
			this.Controls.Add(this.Button_BrowseSrc);
			this.Controls.Add(this.Button_BrowseDst);
			this.Controls.Add(this.Label_DstFolder);
			this.Controls.Add(this.Button_Copy);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SeedingDlg";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Seed Copy";
			this.GroupBox_Decryption.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	
		protected void ResetMode()
		{
			m_Mode = SeedDlgMode.SDM_ToHost;
			Label_Title.Text = string.Empty;
		}

		/// <summary>
		/// Returns an empty string when the user cancels; otherwise returns the chosen path.
		/// </summary>
		protected string BrowseForFolder(string pInitialPath, string pDescription)
		{
			string sFolder = string.Empty;
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

			dlg.SelectedPath = pInitialPath;
			dlg.Description = pDescription;
		
			if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				sFolder = dlg.SelectedPath;

			return sFolder;
		}

		private void Button_BrowseSrc_Click(object sender, System.EventArgs e)
		{
			string sFolder = BrowseForFolder(TextBox_Src.Text, "Choose the source folder");
			// A cancelled browse leaves the existing text box value unchanged.
			if(App.Messaging.SizeFormatter.IsSet(sFolder))
				TextBox_Src.Text = sFolder;
		}

		private void Button_BrowseDst_Click(object sender, System.EventArgs e)
		{
			string sFolder = BrowseForFolder(TextBox_Dst.Text, "Choose the destination folder");
			if(App.Messaging.SizeFormatter.IsSet(sFolder))
				TextBox_Dst.Text = sFolder;
		}

		private void Button_Copy_Click(object sender, System.EventArgs e)
		{
			Label_Title.Text = "Starting...";
			Button_Copy.Enabled = false;
			Sync();
			// If validation failed and no earlier sync was queued, m_SeedRunning is still false
			// and Copy stays disabled.
			Button_Copy.Enabled = m_SeedRunning;
		}

		private void Sync()
		{
			try
			{
				// The checks stop at the first problem: source, then destination, then the key
				// only when Decrypt is checked.
				if(TextBox_Src.Text.Length == 0)
				{
					System.Windows.Forms.MessageBox.Show("Missing Source", "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
	
				if(TextBox_Dst.Text.Length == 0)
				{
					System.Windows.Forms.MessageBox.Show("Missing Destination", "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			
				if(CheckBox_Decrypt.Checked == true)
				{
					string s = string.Empty;

					if(App.Messaging.SizeFormatter.IsSet(TextBox_Key.Text) == false)
						s = "Missing Decryption Key";
					else if(TextBox_Key.Text.Length != 32)
						s = "Invalid Decryption Key";

					if(App.Messaging.SizeFormatter.IsSet(s))
					{
						System.Windows.Forms.MessageBox.Show(s, "Invalid Entry", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}

				m_db = new App.Messaging.ThreadedHostFile();
				App.Messaging.ThreadedHostFile.ProgressHandler Callback = new App.Messaging.ThreadedHostFile.ProgressHandler(pProgressCallback);

				// The key text is passed even when Decrypt is unchecked; in ToHost mode the
				// constructor clears it.
				m_db.QueueSync(TextBox_Src.Text, TextBox_Dst.Text, TextBox_Key.Text, Callback, false);
				m_SeedRunning = true;
			}
			catch(MyAppException e)
			{
				ShowError(e);
			}
			catch (System.Exception e)
			{
				MyAppException a2 = new MyAppException(100, "Sync", e);
				ShowError(a2);
			}
		}

		/// <summary>
		/// Does no UI work here except invalidation; the Paint handlers build the display.
		/// Returning 0 is the value this callback always reports.
		/// </summary>
		private int pProgressCallback(App.Messaging.ThreadedHostFile.FileProgress pStats)
		{
			m_Stats = pStats;
			Label_Title.Invalidate();
			if(m_Stats.Done)
				cancelButton.Invalidate();
			return 0;
		}

		private void ShowError(MyAppException e)
		{
			int n = e.ErrorCode;
			System.Windows.Forms.MessageBox.Show(string.Format("Error {0} {1}", n.ToString(), e.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void FixControls()
		{
			bool b = CheckBox_Decrypt.Checked;
			Label_Key.Enabled = b;
			TextBox_Key.Enabled = b;
		}

		/// <summary>
		/// Example output: 1234 copied files give "1,234 files (...) copied." on the first line and
		/// " 5 of 10" processed on the next (N0 adds group separators per culture), with "Done"
		/// added when the job ends.
		/// </summary>
		private void Label_Title_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(m_Stats != null)
			{
				System.Text.StringBuilder sb = new StringBuilder(256);

				long n1, n2;

				n1 = m_Stats.m_Touched.Count;
				sb.AppendFormat("{0} files ({1}) copied.", n1.ToString("N0"), App.Messaging.SizeFormatter.FormatSize(m_Stats.m_Touched.Size));
				sb.Append(System.Environment.NewLine);

				n2 = m_Stats.m_Total.Count;
				n1 = m_Stats.m_Processed.Count;
				sb.AppendFormat(" {0} of {1}", n1.ToString("N0"), n2.ToString("N0"));
				sb.AppendFormat(" ({0} of {1}) processed.", App.Messaging.SizeFormatter.FormatSize(m_Stats.m_Processed.Size), App.Messaging.SizeFormatter.FormatSize(m_Stats.m_Total.Size));

				if(m_Stats.Done == true)
				{
					sb.Append(System.Environment.NewLine);
					sb.Append("Done");
					// Any positive status adds the error note after "Done".
					if(m_Stats.m_Status > 0)
						sb.Append("- Error, refer to log file");
				}

				this.Label_Title.Text = sb.ToString();
			}
		}

		/// <summary>
		/// Once the job reports done, Cancel becomes Close and Copy is hidden so the job cannot be
		/// started again.
		/// </summary>
		private void Button_Cancel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(m_Stats != null)
			{
				if(m_Stats.Done)
				{
					this.cancelButton.Text = "Close";
					this.Button_Copy.Visible = false;
				}
			}
		}

		private void CheckBox_Decrypt_CheckedChanged(object sender, System.EventArgs e)
		{
			FixControls();
		}
	}
}
