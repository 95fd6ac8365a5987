/*
 * Lets the user pick one archived version of the file a FileHeader describes. The constructor
 * makes one row per filled version slot and preselects the header's current index. OK is enabled
 * only while exactly one row is selected. OK or a double-click writes that row's slot index back
 * into the header and closes with DialogResult.OK, while Cancel leaves the header unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Messaging;

namespace AlbeTec
{
	/// <summary>
	/// Lists the archived versions of one file. OK stores the chosen one in the header's
	/// m_SelectedVersionIndex.
	/// </summary>
	public class VersionSelDlg : System.Windows.Forms.Form
	{
		protected FileHeader m_pHeader;

		private System.Windows.Forms.Label Label_FileName;
		private System.Windows.Forms.ListView ListView_Versions;
		private System.Windows.Forms.ColumnHeader ColumnHeader_Version;
		private System.Windows.Forms.ColumnHeader ColumnHeader_Modified;
		private System.Windows.Forms.ColumnHeader ColumnHeader_Size;
		private System.Windows.Forms.Button Button_OK;
		private System.Windows.Forms.Button Button_Cancel;
		private System.ComponentModel.Container components = null;

		public VersionSelDlg( FileHeader pHeader )
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			m_pHeader = pHeader;
			Label_FileName.Text = pHeader.pFileName;

			// Each row's Tag holds its index in m_pFileVersionInfo; slots not filled by the archive
			// listing are left out.
			for( int ntVersionIdx = 0; ntVersionIdx < pHeader.Versions; ++ntVersionIdx )
			{
				QFileVersionInfo pInfo = pHeader.m_pFileVersionInfo[ ntVersionIdx ];
				if( pInfo == null )
					continue;

				// The Version column shows what FileVersionArchive.Increment returns for the
				// stored Version, not the stored value itself.
				ListViewItem pItem = new ListViewItem( FileVersionArchive.Increment( pInfo.Version ).ToString() );
				pItem.SubItems.Add( pInfo.ModDateUtc.ToLocalTime().ToString() );
				pItem.SubItems.Add( SizeFormatter.FormatSize( pInfo.FileSize ) );
				pItem.Tag = ntVersionIdx;
				ListView_Versions.Items.Add( pItem );
				// If the header's index points at a skipped null slot or lies outside
				// 0..Versions-1, no row starts selected.
				if( ntVersionIdx == pHeader.m_SelectedVersionIndex )
					pItem.Selected = true;
			}
			// Called once after the loop so that OK's state matches the preselection whether or
			// not a selection event fired while the rows were added.
			UpdateButtons();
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
			this.Label_FileName = new System.Windows.Forms.Label();
			this.ListView_Versions = new System.Windows.Forms.ListView();
			this.ColumnHeader_Version = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader_Modified = new System.Windows.Forms.ColumnHeader();
			this.ColumnHeader_Size = new System.Windows.Forms.ColumnHeader();
			this.Button_OK = new System.Windows.Forms.Button();
			this.Button_Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label_FileName
			// 
			this.Label_FileName.Location = new System.Drawing.Point(16, 16);
			this.Label_FileName.Name = "Label_FileName";
			this.Label_FileName.Size = new System.Drawing.Size(384, 20);
			this.Label_FileName.TabIndex = 3;
			// 
			// ListView_Versions
			// 
			this.ListView_Versions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.ColumnHeader_Version,
				this.ColumnHeader_Modified,
				this.ColumnHeader_Size});
			this.ListView_Versions.FullRowSelect = true;
			this.ListView_Versions.HideSelection = false;
			this.ListView_Versions.Location = new System.Drawing.Point(16, 40);
			this.ListView_Versions.MultiSelect = false;
			this.ListView_Versions.Name = "ListView_Versions";
			this.ListView_Versions.Size = new System.Drawing.Size(384, 160);
			this.ListView_Versions.TabIndex = 0;
			this.ListView_Versions.View = System.Windows.Forms.View.Details;
			this.ListView_Versions.SelectedIndexChanged += new System.EventHandler(this.ListView_Versions_SelectedIndexChanged);
			this.ListView_Versions.DoubleClick += new System.EventHandler(this.Button_OK_Click);
			// 
			// ColumnHeader_Version
			// 
			this.ColumnHeader_Version.Text = "Version";
			this.ColumnHeader_Version.Width = 64;
			// 
			// ColumnHeader_Modified
			// 
			this.ColumnHeader_Modified.Text = "Modified";
			this.ColumnHeader_Modified.Width = 200;
			// 
			// ColumnHeader_Size
			// 
			this.ColumnHeader_Size.Text = "Size";
			this.ColumnHeader_Size.Width = 96;
			// 
			// Button_OK
			// 
			this.Button_OK.Location = new System.Drawing.Point(240, 216);
			this.Button_OK.Name = "Button_OK";
			this.Button_OK.TabIndex = 1;
			this.Button_OK.Text = "OK";
			this.Button_OK.Click += new System.EventHandler(this.Button_OK_Click);
			// 
			// Button_Cancel
			// 
			this.Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Button_Cancel.Location = new System.Drawing.Point(328, 216);
			this.Button_Cancel.Name = "Button_Cancel";
			this.Button_Cancel.TabIndex = 2;
			this.Button_Cancel.Text = "Cancel";
			// 
			// VersionSelDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Button_Cancel;
			this.ClientSize = new System.Drawing.Size(416, 254);
			this.Controls.Add(this.Button_Cancel);
			this.Controls.Add(this.Button_OK);
			this.Controls.Add(this.ListView_Versions);
			this.Controls.Add(this.Label_FileName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VersionSelDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Version";
			this.ResumeLayout(false);
		}
		#endregion

		private void UpdateButtons()
		{
			Button_OK.Enabled = ( ListView_Versions.SelectedItems.Count == 1 );
		}

		private void ListView_Versions_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateButtons();
		}

		private void Button_OK_Click(object sender, System.EventArgs e)
		{
			// Double-clicking the list also lands here, so this guard stops the Tag read when no
			// row is selected.
			if( ListView_Versions.SelectedItems.Count != 1 )
				return;

			// The cast unboxes the int slot index that the constructor stored in Tag.
			m_pHeader.m_SelectedVersionIndex = (int)ListView_Versions.SelectedItems[ 0 ].Tag;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
