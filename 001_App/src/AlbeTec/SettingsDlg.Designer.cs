partial class SettingsWindow
{
protected static string[] SoundEventNames;
private System.Windows.Forms.PictureBox m_LastActivePageButton;
private System.Drawing.Image image_General;
private System.Drawing.Image image_CommonSettings;
private System.Drawing.Image image_Host;
private System.Drawing.Image image_Account;
private System.Drawing.Image image_Sounds;
private System.Drawing.Image image_GeneralOn;
private System.Drawing.Image image_CommonSettingsOn;
private System.Drawing.Image image_HostOn;
private System.Drawing.Image image_AccountOn;
private System.Drawing.Image image_SoundsOn;
private static System.Collections.ArrayList m_HostedUsersLI;
private System.Threading.Timer m_Timer;
private int m_TBarVal;
private int m_TBarRange;
private string m_NewArchivePath;
private string m_NewLogFilePath;
private string[] m_TmpFilePaths;
private string m_LoginNameInput;
private string m_LoginPassInput;
public Settings m_pSettings;
public bool m_InitialHostModeEnb;
public ulong m_CustomTraceLevel;
static SettingsWindow()
{
	SoundEventNames = new string[5];
	SoundEventNames[0] = "AppLaunch";
	SoundEventNames[1] = "AppExit";
	SoundEventNames[2] = "BackupStart";
	SoundEventNames[3] = "BackupFinishOk";
	SoundEventNames[4] = "BackupFinishError";
	m_HostedUsersLI = null;
}


}

public partial class SettingsWindow : AlbeTec.SettingsForm {
   public enum HUListViewSubItemIndexT {
      HULVI_StorageUsed = 4,
      HULVI_StorageQuota = 3,
      HULVI_Access = 2,
      HULVI_ComputerName = 1,
      HULVI_UserName = 0
   }
}

namespace AlbeTec
{
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Threading;

using App.Messaging;

public class ProgressForm : System.Windows.Forms.Form
{
	protected System.Windows.Forms.Panel StatusPanel;
	protected System.Windows.Forms.ProgressBar ArchiveProgress;
	protected new System.Windows.Forms.Button CancelButton;
	protected System.Windows.Forms.Label StatusLabel;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;
	protected static int ProgressRowHeight = 52;

	public ProgressForm()
	{
		InitializeComponent();
	}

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

	private void InitializeComponent()
	{   
		System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProgressForm));
		this.StatusPanel = new System.Windows.Forms.Panel();
		this.CancelButton = new System.Windows.Forms.Button();
		this.StatusLabel = new System.Windows.Forms.Label();
		this.ArchiveProgress = new System.Windows.Forms.ProgressBar();
		this.StatusPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// StatusPanel
		// 
		this.StatusPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.StatusPanel.Controls.Add(this.CancelButton);
		this.StatusPanel.Controls.Add(this.StatusLabel);
		this.StatusPanel.Controls.Add(this.ArchiveProgress);
		this.StatusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.StatusPanel.Location = new System.Drawing.Point(0, 0);
		this.StatusPanel.Name = "panel1";
		this.StatusPanel.Size = new System.Drawing.Size(306, 96);
		this.StatusPanel.TabIndex = 0;
		// 
		// CancelButton
		// 
		this.CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.CancelButton.Location = new System.Drawing.Point(115, 64);
		this.CancelButton.Name = "cancelbutton";
		this.CancelButton.TabIndex = 2;
		this.CancelButton.Text = "Cancel";
		// 
		// StatusLabel
		// 
		this.StatusLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
		this.StatusLabel.Location = new System.Drawing.Point(8, 8);
		this.StatusLabel.Name = "Label_Status";
		this.StatusLabel.Size = new System.Drawing.Size(288, 16);
		this.StatusLabel.TabIndex = 1;
		this.StatusLabel.Text = "Getting archive contents...";
		this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// 
		// ArchiveProgress
		// 
		this.ArchiveProgress.Location = new System.Drawing.Point(8, 32);
		this.ArchiveProgress.Name = "progressBar1";
		this.ArchiveProgress.Size = new System.Drawing.Size(280, 24);
		this.ArchiveProgress.Step = 1;
		this.ArchiveProgress.TabIndex = 0;
		// 
		// ProgressForm
		// 
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.ClientSize = new System.Drawing.Size(306, 96);
		this.ControlBox = false;
		this.Controls.Add(this.StatusPanel);
      this.Cursor = System.Windows.Forms.Cursors.Arrow;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "ProgressForm";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Reading Archive";
		this.StatusPanel.ResumeLayout(false);
		this.ResumeLayout(false);

	}
	#endregion
}
}
