namespace App.Messaging
{
    using System;
    using System.Windows.Forms;
    using AlbeTec;

    internal partial class RestoreWindow
    {
        /// <summary>
        /// Applies the profile: default restore options, no alternate folder yet, the shell
        /// icons at the image indexes the views use (0 file, 1 folder, 2 archive root, 3
        /// top-level folder), and the whole archive shown with its root folder selected. A
        /// profile without an archive tree leaves the views empty; GetRootNodeCount then reports
        /// it.
        /// </summary>
        protected void ApplyProfile(BackupProfile pProfile)
        {
            this.Profile = pProfile;
            this.Options = new RestoreOptions();
            this.Filter = ArchiveFilter.All;
            this.RestoreFolder = string.Empty;
            this.RestoreFolderTextBox.Text = "Select New Location";
            // The designer layout shows the details.
            this.ShowDetails = true;

            this.ItemIcon = Module.GetStockIcon(0);
            this.FolderIcon = Module.GetStockIcon(3);
            this.ShellImageList.Images.Add(this.ItemIcon);
            this.ShellImageList.Images.Add(this.FolderIcon);
            this.ShellImageList.Images.Add(Module.GetStockIcon(15));
            this.ShellImageList.Images.Add(Module.GetStockIcon(8));
            this.IconCount = this.ShellImageList.Images.Count;

            this.ShowComboBox.SelectedIndex = (int)this.Filter;
            if (this.Profile.m_pArchiveTree != null)
            {
                this.ApplyFilter(this.Filter);
                this.FoldersTree.SelectedNode = this.FoldersTree.Nodes[0];
            }
        }

        /// <summary>
        /// Opens the named folder: selecting its node in the folder tree lists its contents.
        /// </summary>
        protected void OpenFolder(string pFolderName)
        {
            TreeNode node = this.FolderTree.FindFolderNode(pFolderName);
            if (node != null)
            {
                this.FoldersTree.SelectedNode = node;
            }
        }

        /// <summary>
        /// Adds the selected rows of the folder contents, or all of them, to the restore list.
        /// A row already in the list is not added twice. The new row shows the full path, the
        /// file's size and time, and the number of its selected version.
        /// </summary>
        protected void AddToRestoreList(bool bAll)
        {
            System.Collections.IEnumerable items = bAll ? (System.Collections.IEnumerable)this.FolderContentsView.Items : this.FolderContentsView.SelectedItems;
            foreach (ListViewItem source in items)
            {
                bool found = false;
                foreach (ListViewItem existing in this.SelectedItemsView.Items)
                {
                    if (this.AreSameItem(existing, source))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    continue;
                }

                FileHeader header = this.GetFileHeader(source);
                ListViewItem item = new ListViewItem();
                item.Tag = source.Tag;
                item.Text = header.pFileName;
                if (header.IsDir)
                {
                    item.SubItems.Add(string.Empty);
                    item.SubItems.Add(header.FileTimeUtc.ToLocalTime().ToString());
                    item.SubItems.Add(string.Empty);
                }
                else
                {
                    item.SubItems.Add(SizeFormatter.FormatSize(header.FileSize));
                    item.SubItems.Add(header.FileTimeUtc.ToLocalTime().ToString());
                    QFileVersionInfo info = header.m_pFileVersionInfo[header.m_SelectedVersionIndex];
                    item.SubItems.Add((info != null) ? FileVersionArchive.Increment(info.Version).ToString() : string.Empty);
                }
                this.SelectedItemsView.Items.Add(item);
            }
            this.UpdateButtons();
        }

        /// <summary>
        /// Shows or hides the details: the alternate restore destination below the lists. The
        /// window grows or shrinks by its height and the Advanced button tells which way it
        /// goes next.
        /// </summary>
        protected void SetDetailsVisible(bool bShow)
        {
            if (bShow != this.ShowDetails)
            {
                int height = this.AltRestoreGroup.Height + 8;
                this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height + (bShow ? height : -height));
            }
            this.ShowDetails = bShow;
            this.AltRestoreGroup.Visible = bShow;
            this.AdvancedButton.Text = bShow ? "<< Advanced" : "Advanced >>";
        }
    }
}
