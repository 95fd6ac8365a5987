/*
 * Shows a backup profile's archive as a folder tree beside a contents list and, in restore or
 * purge mode, lets the user build a second list of chosen entries. The constructor wires events,
 * applies the profile and sets the mode, which decides which controls appear. A filter choice
 * rebuilds ArchiveTree from the profile's tree and a lazily loaded file list, then refills the
 * folder tree; selecting a folder lists the matching ArchiveTree node's children. Confirming
 * stores the chosen tree nodes and restore path and closes with OK; export walks ArchiveTree
 * writing one CSV row per file.
 */
namespace App.Messaging
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using AlbeTec;

    internal partial class RestoreWindow : restorer
    {
        /// <summary>
        /// Reset to a new empty list each time the user confirms; no other method in this class
        /// assigns it.
        /// </summary>
        public ArrayList PendingItems;
        /// <summary>
        /// Filled on confirm with the tree node behind every entry of the chosen list, in list
        /// order; entries whose Tag is null are skipped.
        /// </summary>
        public TreeNode[] SelectedNodes;
        /// <summary>
        /// Receives the restore path on confirm and is handed to the options dialog for editing, so
        /// it must be non-null by the time the user confirms.
        /// </summary>
        public RestoreOptions Options;
        /// <summary>
        /// Starts as VAM_View, the enum's zero value, until SetMode stores the requested mode;
        /// UpdateButtons switches on it.
        /// </summary>
        protected ArchiveViewMode Mode;
        /// <summary>
        /// Holds the ShowComboBox index whose tree is on display. It starts as All (0) and is
        /// assigned only after ApplyFilter has run.
        /// </summary>
        protected ArchiveFilter Filter;
        protected Icon FolderIcon;
        protected Icon ItemIcon;
        /// <summary>
        /// Image index handed to the next file entry in AddListItem; it grows by one per file entry
        /// and nothing in this class resets it.
        /// </summary>
        protected int IconCount;
        /// <summary>
        /// Tree behind both the contents list and the export; ApplyFilter replaces it whenever the
        /// filter changes.
        /// </summary>
        protected CArchive ArchiveTree;
        /// <summary>
        /// Folder tree derived from ArchiveTree by PopulateFolderView2. FoldersTree displays its
        /// nodes, so a selection there has to be mapped back into ArchiveTree by path.
        /// </summary>
        protected CArchive FolderTree;
        /// <summary>
        /// Cached result of Profile.GetBFL, loaded on the first GetFileList call and reused by
        /// every filter and export row after that.
        /// </summary>
        protected BackupFileList FileList;
        /// <summary>
        /// Last path taken from the folder dialog, used to seed the dialog the next time it opens.
        /// </summary>
        protected string RestoreFolder;
        protected BackupProfile Profile;
        /// <summary>
        /// Read and inverted by the details toggle.
        /// </summary>
        protected bool ShowDetails;
        /// <summary>
        /// Non-null only while an export is running; the export's finally block closes and clears
        /// it.
        /// </summary>
        protected ExportWriter ExportWriterInstance;
        /// <summary>
        /// Column set for the export. WriteExportRow clears and refills this same instance for
        /// every row, so its keys decide which columns get values.
        /// </summary>
        protected QProperties ExportRecord;

        /// <summary>
        /// The parameter Mode hides the field of the same name, so SetMode receives the argument.
        /// UpdateButtons dereferences Profile, which must be set by the time it runs.
        /// </summary>
        public RestoreWindow(ArchiveViewMode Mode, BackupProfile pProfile)
        {
            this.WireEvents();
            this.ApplyProfile(pProfile);
            this.UpdateButtons();
            this.SetMode(Mode);
        }

        /// <summary>
        /// Counts only the direct children of the root of the profile's own archive tree, not the
        /// filtered ArchiveTree. A missing profile raises MyAppException 0x183a and a missing tree
        /// raises 0x183b, instead of a null dereference.
        /// </summary>
        public int GetRootNodeCount()
        {
            if (this.Profile == null)
            {
                throw new MyAppException(0x183a, "Profile not valid.");
            }
            if (this.Profile.m_pArchiveTree == null)
            {
                throw new MyAppException(0x183b, "Missing archive tree.");
            }
            return this.Profile.m_pArchiveTree.RootNode.Nodes.Count;
        }

        /// <summary>
        /// Has the same effect as the remove-all button; that handler ignores its arguments, so
        /// null is passed for both.
        /// </summary>
        public void RemoveAll()
        {
            this.OnRemoveAllClick(null, null);
        }

        /// <summary>
        /// Replaces the whole folder tree with the root of a fresh FolderTree. The root gets image
        /// 2 and its direct children get image 3, while deeper levels keep the index their nodes
        /// already carry. The contents list is cleared because its entries belong to the previous
        /// tree.
        /// </summary>
        protected void PopulateFolderView2()
        {
            this.FolderTree = this.ArchiveTree.BuildFolderTree();
            this.FoldersTree.Nodes.Clear();
            this.FoldersTree.Nodes.Add(this.FolderTree.RootNode);
            // The assertion is checked only in debug builds; in a release build an empty tree
            // fails at Nodes[0] on the next line.
            Debug.Assert((this.FoldersTree.Nodes.Count > 0), "RestoreWindow::PopulateFolderView()");
            this.FoldersTree.Nodes[0].ImageIndex = 2;
            this.FoldersTree.Nodes[0].SelectedImageIndex = 2;
            for (int index = 0; index < this.FoldersTree.Nodes[0].Nodes.Count; index++)
            {
                this.FoldersTree.Nodes[0].Nodes[index].ImageIndex = 3;
                this.FoldersTree.Nodes[0].Nodes[index].SelectedImageIndex = 3;
            }
            this.FolderContentsView.Items.Clear();
        }

        /// <summary>
        /// Must run only once, because each call adds another subscription and a second call would
        /// make every event fire its handler twice. Click and SelectedIndexChanged both refresh the
        /// buttons, so clicking an item that is already selected also updates them.
        /// </summary>
        protected void WireEvents()
        {
            this.AddButton.Click += new EventHandler(this.OnOpenClick);
            this.RemoveButton.Click += new EventHandler(this.OnRemoveSelectedClick);
            this.AddAllButton.Click += new EventHandler(this.OnRestoreClick);
            this.RemoveAllButton.Click += new EventHandler(this.OnRemoveAllClick);
            this.VersionButton.Click += new EventHandler(this.OnVersionClick);
            this.BrowseButton.Click += new EventHandler(this.OnBrowseClick);
            this.RestoreButton.Click += new EventHandler(this.OnConfirmClick);
            this.AdvancedButton.Click += new EventHandler(this.OnToggleDetailsClick);
            this.OptionsButton.Click += new EventHandler(this.OnOptionsClick);
            this.ExportButton.Click += new EventHandler(this.OnExportClick);
            this.FolderContentsView.Click += new EventHandler(this.OnFileSelectionChanged);
            this.FolderContentsView.SelectedIndexChanged += new EventHandler(this.OnFileSelectionChanged);
            this.FolderContentsView.MouseDown += new MouseEventHandler(this.OnListMouseDown);
            // DragOver and DragEnter both grant Copy, so the effect holds while the pointer moves
            // over the list.
            this.FolderContentsView.DragOver += new DragEventHandler(this.OnDragEnter);
            this.FolderContentsView.DragEnter += new DragEventHandler(this.OnDragEnter);
            this.FolderContentsView.MouseUp += new MouseEventHandler(this.OnListMouseUp);
            this.FolderContentsView.ItemDrag += new ItemDragEventHandler(this.OnItemDrag);
            this.SelectedItemsView.Click += new EventHandler(this.OnVersionSelectionChanged);
            this.SelectedItemsView.SelectedIndexChanged += new EventHandler(this.OnVersionSelectionChanged);
            this.SelectedItemsView.DragEnter += new DragEventHandler(this.OnDragEnter);
            this.SelectedItemsView.DragDrop += new DragEventHandler(this.OnDragDrop);
            this.ShowComboBox.SelectionChangeCommitted += new EventHandler(this.OnFilterChanged);
            this.FolderContentsView.DoubleClick += new EventHandler(this.OnFileDoubleClick);
            this.FoldersTree.AfterSelect += new TreeViewEventHandler(this.OnTreeAfterSelect);
            base.Load += new EventHandler(this.OnFormLoad);
            this.SelectedItemsView.DoubleClick += new EventHandler(this.OnVersionDoubleClick);
        }

        protected BackupFileList GetFileList()
        {
            try
            {
                // Only the first call loads the list and shows a wait cursor; later calls return
                // the cached list. If GetBFL returns null, the next call tries again.
                if (this.FileList == null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    this.FileList = this.Profile.GetBFL();
                }
            }
            finally
            {
                // Runs even when GetBFL throws, so the cursor goes back to normal before the
                // exception leaves this method.
                this.Cursor = Cursors.Default;
            }
            return this.FileList;
        }

        protected void SetMode(ArchiveViewMode mode)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.Mode = mode;
            // Only view mode changes the layout: the chosen list, splitter and alternate-restore
            // group are hidden, both browsing views are stretched to 500 pixels and dropping is
            // turned off. Restore and purge keep the layout the form was built with.
            if (mode == ArchiveViewMode.VAM_View)
            {
                this.SelectedItemsView.Hide();
                this.HorzSplitter.Hide();
                this.AltRestoreGroup.Hide();
                this.FolderContentsView.Height = 500;
                this.FoldersTree.Height = 500;
                // Reads Profile.ArchivePath, so a profile must already be set.
                this.TitleLabel.Text = "Viewing Archive at " + this.Profile.ArchivePath;
                this.FolderContentsView.AllowDrop = false;
                this.Text = "Archive Contents";
            }
            // Every mode sets its buttons here; the constructor's earlier UpdateButtons ran
            // before Mode was set.
            this.UpdateButtons();
            this.Cursor = Cursors.Default;
        }

        protected void SelectFolderNode()
        {
            // Assumes a node is selected, which holds when this runs from AfterSelect.
            TreeNode selectedNode = this.FoldersTree.SelectedNode;
            selectedNode.Expand();
            selectedNode.EnsureVisible();
            // FoldersTree shows FolderTree nodes rather than ArchiveTree nodes, so the folder's
            // path is looked up in ArchiveTree to reach the node that also holds its files.
            string pFileName = CArchive.GetFileHeader(selectedNode).pFileName;
            TreeNode folderNode = this.ArchiveTree.FindFolderNode(pFileName);
            Debug.Assert((folderNode != null), "RestoreWindow::TreeView_SetSelectedFolder()");
            this.ShowNodeChildren(folderNode);
        }

        /// <summary>
        /// Rebuilds the contents list from the node's direct children only, then refreshes the
        /// buttons because the add buttons depend on the list's item and selection counts.
        /// </summary>
        protected void ShowNodeChildren(TreeNode node)
        {
            this.FolderContentsView.Items.Clear();
            foreach (TreeNode child in node.Nodes)
            {
                this.AddListItem(child);
            }
            this.UpdateButtons();
        }

        protected void AddListItem(TreeNode node)
        {
            // The item keeps its tree node in Tag; GetFileHeader and the chosen list rely on that
            // link.
            ListViewItem item = new ListViewItem();
            item.Tag = node;
            FileHeader header = this.GetFileHeader(item);
            // Shows only the last path element; the full path stays in the header.
            string str = CPath.GetFileName(header.pFileName);
            item.Text = str;
            string sizeText;
            string versionCount;
            // Entries with bit 0x10 of Attributes clear get a type icon, a formatted size and a
            // version count. Entries with that bit set get a fixed image and blank size and
            // version columns. For example, a file with three stored versions shows 3 in the last
            // column.
            if ((header.Attributes & 0x10) == 0)
            {
                Icon icon = Module.GetFileTypeIcon(str);
                // A new icon is appended for every file entry shown, and IconCount is advanced in
                // step so the next entry takes the next index.
                this.ShellImageList.Images.Add(icon);
                int imageIndex = this.IconCount;
                this.IconCount++;
                item.ImageIndex = imageIndex;
                sizeText = SizeFormatter.FormatSize(header.FileSize);
                versionCount = header.m_pFileVersionInfo.Length.ToString();
            }
            else
            {
                // Image 3 goes to entries whose parent has no parent of its own, and image 1 to
                // deeper entries; node.Parent must not be null here.
                if (node.Parent.Parent == null)
                {
                    item.ImageIndex = 3;
                }
                else
                {
                    item.ImageIndex = 1;
                }
                sizeText = string.Empty;
                versionCount = string.Empty;
            }
            // Subitems follow column order: size, local modification date, version count.
            item.SubItems.Add(sizeText);
            DateTime fileTimeUtc = header.FileTimeUtc.ToLocalTime();
            item.SubItems.Add(QDateTime.ToCurrentInfoString(fileTimeUtc));
            item.SubItems.Add(versionCount);
            this.FolderContentsView.Items.Add(item);
        }

        protected void OnExportClick(object sender, EventArgs e)
        {
            try
            {
                // Only CSV is offered. CheckFileExists false allows a new file name, and
                // CheckPathExists requires the folder to exist.
                SaveFileDialog dialog = new SaveFileDialog {
                    Filter = "CSV (Comma delimited)|*.csv",
                    FilterIndex = 1,
                    DereferenceLinks = true,
                    RestoreDirectory = false,
                    AddExtension = true,
                    CheckFileExists = false,
                    CheckPathExists = true,
                    Title = "Save Export File"
                };
                string fileName = null;
                // Cancelling or an empty name skips the export entirely, and the finally block
                // still runs.
                if ((dialog.ShowDialog() == DialogResult.OK) && (dialog.FileName.Length > 0))
                {
                    fileName = dialog.FileName;
                    Cursor.Current = Cursors.WaitCursor;
                    // A fresh record is made for each export, so columns from a previous filter do
                    // not carry over.
                    this.ExportRecord = new QProperties();
                    this.ExportRecord.Add("File Name", string.Empty);
                    this.ExportRecord.Add("Status", string.Empty);
                    this.ExportRecord.Add("File Date", string.Empty);
                    this.ExportRecord.Add("File Size", string.Empty);
                    // Columns depend on the filter. Missing keeps the four base columns and
                    // Orphaned adds the two archive columns. All, MissingAndOrphaned and Join add
                    // those two plus Age, giving seven. WriteExportRow fills only the columns that
                    // exist.
                    switch (this.Filter)
                    {
                        case ArchiveFilter.Missing:
                            break;

                        case ArchiveFilter.Orphaned:
                            this.ExportRecord.Add("Date in Archive", string.Empty);
                            this.ExportRecord.Add("File Size in Archive", string.Empty);
                            break;

                        default:
                            this.ExportRecord.Add("Date in Archive", string.Empty);
                            this.ExportRecord.Add("File Size in Archive", string.Empty);
                            this.ExportRecord.Add("Age (days)", string.Empty);
                            break;
                    }
                    // If the writer cannot be created, the error box is shown and the traversal
                    // still runs. The outer catch then reports the resulting failure.
                    try
                    {
                        // The record is passed as the writer's header before any of its values are
                        // set.
                        this.ExportWriterInstance = new ExportWriter(fileName, ExportWriter.ExportFormat.FF_Csv, this.ExportRecord);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Unable to create export file. Please try again.", "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    CArchive.TraverseTreeCallbackDelegate pfnCallback = new CArchive.TraverseTreeCallbackDelegate(this.WriteExportRow);
                    // Walks the filtered ArchiveTree from its root, so the export matches the view
                    // the user chose.
                    CArchive.TraverseTree(this.ArchiveTree.RootNode, pfnCallback, null);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Export did not complete. The export file may be incomplete.", "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // The writer is closed and cleared in finally, so a failed export does not leave
                // the file open and the next export starts with a null writer.
                this.Cursor = Cursors.Default;
                if (this.ExportWriterInstance != null)
                {
                    this.ExportWriterInstance.CloseFile();
                    this.ExportWriterInstance = null;
                }
            }
        }

        protected CArchive.TreeTraverseResult WriteExportRow(TreeNode node, object param)
        {
            // Called once per node during export traversal; it always returns TTR_Continue, so
            // every node is visited.
            FileHeader fileHeader = CArchive.GetFileHeader(node);
            // Nodes marked as directories and nodes without a name produce no row.
            if (!fileHeader.IsDir && (fileHeader.pFileName.Length > 0))
            {
                BackupFileList list = this.GetFileList();
                // Looks the archived path up in the source file list. The result, found, decides
                // the Orphaned status and whether source dates and sizes are available.
                BackupFileList.BackupFileListItem item = list.GetItem(fileHeader.pFileName);
                bool found = item != null;
                // Clears the previous row's values so that a column left unset in this row stays
                // empty.
                this.ExportRecord.ClearValues();
                string fileName = "File Name";
                // Each SetAt is guarded by Exists because the column set differs by filter.
                if (this.ExportRecord.Exists(fileName))
                {
                    this.ExportRecord.SetAt(fileName, fileHeader.pFileName);
                }

                string name;
                string value;
                // In the Missing view, File Date gets the source modification time, or
                // DateTime.MinValue when the file is not listed. In the other views, Date in
                // Archive gets the archived time converted to local time.
                if (this.Filter == ArchiveFilter.Missing)
                {
                    name = "File Date";
                    DateTime pDefValue = DateTime.MinValue;
                    if (item != null)
                    {
                        pDefValue = item.m_pFileItem.m_LastModTime;
                    }
                    value = QDateTime.ToDfltString(pDefValue);
                }
                else
                {
                    name = "Date in Archive";
                    DateTime fileTime = fileHeader.FileTimeUtc.ToLocalTime();
                    value = QDateTime.ToDfltString(fileTime);
                }
                if (this.ExportRecord.Exists(name))
                {
                    this.ExportRecord.SetAt(name, value);
                }

                // Size follows the same split: the source size, or 0 when unlisted, in the Missing
                // view, and the archived size otherwise.
                if (this.Filter == ArchiveFilter.Missing)
                {
                    name = "File Size";
                    long pFileSize = 0L;
                    if (item != null)
                    {
                        pFileSize = item.m_pFileItem.m_FileSize;
                    }
                    value = pFileSize.ToString();
                }
                else
                {
                    name = "File Size in Archive";
                    value = fileHeader.FileSize.ToString();
                }
                if (this.ExportRecord.Exists(name))
                {
                    this.ExportRecord.SetAt(name, value);
                }

                // In the All, Join and MissingAndOrphaned views, the File Date and File Size columns
                // hold the source file's modification time and size, but only when the file is listed.
                if (found && (this.Filter != ArchiveFilter.Missing) && (this.Filter != ArchiveFilter.Orphaned))
                {
                    name = "File Date";
                    value = QDateTime.ToDfltString(item.m_pFileItem.m_LastModTime);
                    if (this.ExportRecord.Exists(name))
                    {
                        this.ExportRecord.SetAt(name, value);
                    }
                    name = "File Size";
                    value = item.m_pFileItem.m_FileSize.ToString();
                    if (this.ExportRecord.Exists(name))
                    {
                        this.ExportRecord.SetAt(name, value);
                    }
                }

                // Age is the source modification time minus the archived time, both in local time.
                // For example, a source changed 3 days 12 hours after the archived copy gives 3.5.
                // Unlisted files give 0.0, and an archived copy newer than the source gives a
                // negative value.
                TimeSpan span = new TimeSpan(0L);
                if (found)
                {
                    DateTime fileTimeUtc = fileHeader.FileTimeUtc.ToLocalTime();
                    span = item.m_pFileItem.m_LastModTime - fileTimeUtc;
                }

                string ageName = "Age (days)";
                if (this.ExportRecord.Exists(ageName))
                {
                    double num = span.TotalDays;
                    value = num.ToString("0.0");
                    this.ExportRecord.SetAt(ageName, value);
                }

                string statusName = "Status";
                if (this.ExportRecord.Exists(statusName))
                {
                    // Precedence: a header Tag of 1 gives Missing before anything else is checked.
                    // Next an unlisted file is Orphaned, then the profile's staleness test on the
                    // age span gives Stale, and otherwise the status is Ok.
                    if (fileHeader.Tag == 1)
                    {
                        value = "Missing";
                    }
                    else if (!found)
                    {
                        value = "Orphaned";
                    }
                    else if (this.Profile.IsFileStale(span))
                    {
                        value = "Stale";
                    }
                    else
                    {
                        value = "Ok";
                    }
                    this.ExportRecord.SetAt(statusName, value);
                }
                // Writes one line of values per file, in the record's column order.
                this.ExportWriterInstance.WriteValues(this.ExportRecord);
            }
            return CArchive.TreeTraverseResult.TTR_Continue;
        }

        /// <summary>
        /// Passes false to AddToRestoreList, whereas the add-all handler passes true.
        /// </summary>
        protected void OnOpenClick(object sender, EventArgs e)
        {
            this.AddToRestoreList(false);
        }

        protected void OnFormLoad(object sender, EventArgs e)
        {
        }

        protected void OnRemoveSelectedClick(object sender, EventArgs e)
        {
            // Copies the selection first, because removing items while enumerating the live
            // SelectedItems collection would change it during the loop.
            IEnumerator enumerator = new ArrayList(this.SelectedItemsView.SelectedItems).GetEnumerator();
            while (enumerator.MoveNext())
            {
                ((ListViewItem)enumerator.Current).Remove();
            }
            this.UpdateButtons();
        }

        protected void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            this.SelectFolderNode();
        }

        /// <summary>
        /// A leaf entry that is not a directory is added to the restore list. Folders and nodes
        /// with children are passed to OpenFolder by path.
        /// </summary>
        protected void OnFileDoubleClick(object sender, EventArgs e)
        {
            if (this.FolderContentsView.SelectedItems.Count > 0)
            {
                ListViewItem item = this.FolderContentsView.SelectedItems[0];
                FileHeader header = this.GetFileHeader(item);
                if ((((TreeNode)item.Tag).Nodes.Count == 0) && !header.IsDir)
                {
                    this.AddToRestoreList(false);
                }
                else
                {
                    this.OpenFolder(header.pFileName);
                }
            }
        }

        protected void OnListMouseDown(object sender, MouseEventArgs e)
        {
        }

        protected void OnDragEnter(object sender, DragEventArgs e)
        {
            // Grants Copy for any drag over either list, whatever data it carries.
            e.Effect = DragDropEffects.Copy;
        }

        protected void OnListMouseUp(object sender, MouseEventArgs e)
        {
        }

        protected void OnDragDrop(object sender, DragEventArgs e)
        {
            // Ignores the dropped data and adds the contents list's current selection instead,
            // which is the selection the drag started from in OnItemDrag.
            this.OnOpenClick(null, null);
        }

        protected void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            // No drag starts without a selection; the payload is the contents list's selected
            // indices.
            if (this.FolderContentsView.SelectedItems.Count > 0)
            {
                this.FolderContentsView.DoDragDrop(this.FolderContentsView.SelectedIndices, DragDropEffects.Copy);
            }
        }

        protected void OnRestoreClick(object sender, EventArgs e)
        {
            this.AddToRestoreList(true);
        }

        /// <summary>
        /// Relies on exactly one chosen item being selected, which UpdateButtons enforces for the
        /// button; the assertion checks this only in debug builds.
        /// </summary>
        protected void OnVersionClick(object sender, EventArgs e)
        {
            Debug.Assert((this.SelectedItemsView.SelectedItems.Count > 0), "RestoreWindow::On_Version_Click()");
            ListViewItem item = this.SelectedItemsView.SelectedItems[0];
            FileHeader header = this.GetFileHeader(item);
            // After OK, the header's selected version index picks the version whose details
            // replace the item's columns.
            if (new VersionSelDlg(header).ShowDialog() == DialogResult.OK)
            {
                QFileVersionInfo info = header.m_pFileVersionInfo[header.m_SelectedVersionIndex];
                // Clearing the subitems also clears the item's text, so Text is set again before
                // the size, local date and number columns are appended. The name shown here is the
                // full path, unlike in the contents list.
                item.SubItems.Clear();
                item.Text = header.pFileName;
                string str = SizeFormatter.FormatSize(info.FileSize);
                item.SubItems.Add(str);
                DateTime time = info.pModDateUtc.ToLocalTime();
                item.SubItems.Add(time.ToString());
                int num = FileVersionArchive.Increment(info.Version);
                item.SubItems.Add(num.ToString());
            }
            this.UpdateButtons();
        }

        protected void OnRemoveAllClick(object sender, EventArgs e)
        {
            // Takes a snapshot of all items, for the same reason the selected-item removal copies
            // its collection first.
            IEnumerator enumerator = new ArrayList(this.SelectedItemsView.Items).GetEnumerator();
            while (enumerator.MoveNext())
            {
                ((ListViewItem)enumerator.Current).Remove();
            }
            this.UpdateButtons();
        }

        protected void OnBrowseClick(object sender, EventArgs e)
        {
            // Seeds the dialog with the last folder. Only OK updates the text box, while
            // RestoreFolder takes the dialog's path either way, which after a cancel is still the
            // seeded one.
            this.FolderDialog.SelectedPath = this.RestoreFolder;
            if (this.FolderDialog.ShowDialog() == DialogResult.OK)
            {
                string selectedPath = this.FolderDialog.SelectedPath;
                this.RestoreFolderTextBox.Text = selectedPath;
            }
            this.RestoreFolder = this.FolderDialog.SelectedPath;
        }

        protected void OnConfirmClick(object sender, EventArgs e)
        {
            // The warning appears only when the text box still holds exactly the placeholder
            // Select New Location, compared case-sensitively; any other text proceeds without
            // asking. Answering No returns without changes, and No is the default button.
            if ((string.Compare(this.RestoreFolderTextBox.Text, "Select New Location", false) != 0) ? false : (MessageBox.Show(string.Format("An alternate {0} folder has not been set. {1} may overwrite existing files. Do you want to continue?", "Restore", "Restore"), string.Format("{0} Folder", "Restore"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes))
            {
                return;
            }
            this.PendingItems = new ArrayList();
            ArrayList list = new ArrayList();
            IEnumerator enumerator = this.SelectedItemsView.Items.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Each chosen item's Tag is its tree node; items without one are left out.
                TreeNode tag = (TreeNode)((ListViewItem)enumerator.Current).Tag;
                if (tag != null)
                {
                    list.Add(tag);
                }
            }
            this.SelectedNodes = (TreeNode[])list.ToArray(typeof(TreeNode));
            // The placeholder means no alternate folder was chosen, so an empty restore path is
            // stored.
            if (string.Compare(this.RestoreFolderTextBox.Text, "Select New Location", false) != 0)
            {
                this.Options.m_pRestorePath = this.RestoreFolderTextBox.Text;
            }
            else
            {
                this.Options.m_pRestorePath = string.Empty;
            }
            // Closes with OK only after SelectedNodes and the restore path are in place, so a
            // caller that checks for OK finds them set.
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        protected void OnToggleDetailsClick(object sender, EventArgs e)
        {
            this.SetDetailsVisible(!this.ShowDetails);
        }

        /// <summary>
        /// The dialog edits the shared Options object, and its result is not checked.
        /// </summary>
        protected void OnOptionsClick(object sender, EventArgs e)
        {
            new RestoreOptionsDlg(this.Options).ShowDialog();
        }

        protected void UpdateButtons()
        {
            bool visible = true;
            // The Standard edition hides the filter combo, its label and Export in view mode.
            if (Edition2.EditionCode == Edition.Standard)
            {
                visible = false;
            }
            // Modes outside these cases leave visibility as it was; the enable states below apply
            // in every mode.
            switch (this.Mode)
            {
                case ArchiveViewMode.VAM_View:
                    this.ShowLabel.Visible = visible;
                    this.ShowComboBox.Visible = visible;
                    this.ExportButton.Visible = visible;
                    this.AddButton.Visible = false;
                    this.AddAllButton.Visible = false;
                    this.RemoveButton.Visible = false;
                    this.RemoveAllButton.Visible = false;
                    this.RestoreButton.Visible = false;
                    this.OptionsButton.Visible = false;
                    this.SetDetailsVisible(false);
                    this.CancelButton.Text = "Close";
                    break;

                case ArchiveViewMode.VAM_Restore:
                case ArchiveViewMode.VAM_Purge:
                    this.ShowLabel.Visible = false;
                    this.ShowComboBox.Visible = false;
                    this.ExportButton.Visible = false;
                    this.AddButton.Visible = true;
                    this.AddAllButton.Visible = true;
                    this.RemoveButton.Visible = true;
                    this.RemoveAllButton.Visible = true;
                    this.SetDetailsVisible(true);
                    if (this.Mode == ArchiveViewMode.VAM_Restore)
                    {
                        this.RestoreButton.Visible = true;
                        this.OptionsButton.Visible = true;
                        this.CancelButton.Text = "Cancel";
                    }
                    else
                    {
                        this.RestoreButton.Visible = false;
                        this.OptionsButton.Visible = false;
                        this.CancelButton.Text = "Close";
                    }
                    break;
            }
            // Enable states follow the list counts. Add All needs any contents entry and Add needs
            // a selected one. Restore and Remove All need any chosen entry, and Remove needs a
            // selected chosen entry.
            if (this.FolderContentsView.Items.Count > 0)
            {
                this.AddAllButton.Enabled = true;
            }
            else
            {
                this.AddAllButton.Enabled = false;
            }
            if (this.FolderContentsView.SelectedItems.Count > 0)
            {
                this.AddButton.Enabled = true;
            }
            else
            {
                this.AddButton.Enabled = false;
            }
            if (this.SelectedItemsView.Items.Count > 0)
            {
                this.RestoreButton.Enabled = true;
                this.RemoveAllButton.Enabled = true;
            }
            else
            {
                this.RestoreButton.Enabled = false;
                this.RemoveAllButton.Enabled = false;
            }
            if (this.SelectedItemsView.SelectedItems.Count > 0)
            {
                this.RemoveButton.Enabled = true;
            }
            else
            {
                this.RemoveButton.Enabled = false;
            }
            // The version button appears only when the profile's versioning code is above zero. It
            // is enabled only when exactly one chosen entry is selected, the precondition
            // OnVersionClick depends on.
            if ((int)this.Profile.Algorithm.VersioningMethodCode > 0)
            {
                this.VersionButton.Visible = true;
                if (this.SelectedItemsView.SelectedItems.Count == 1)
                {
                    this.VersionButton.Enabled = true;
                }
                else
                {
                    this.VersionButton.Enabled = false;
                }
            }
            else
            {
                this.VersionButton.Visible = false;
            }
        }

        protected void OnVersionSelectionChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        protected void OnFileSelectionChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        protected FileHeader GetFileHeader(ListViewItem item)
        {
            // Takes two hops: the list item's Tag is a tree node, and that node's Tag is the
            // FileHeader. An item without a tree node in Tag fails here.
            return (FileHeader)((TreeNode)item.Tag).Tag;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool AreSameItem(ListViewItem first, ListViewItem pLV2)
        {
            // Compares the Tags by reference, so the result is true only when both items point at
            // the same tree node.
            return (first.Tag == pLV2.Tag);
        }

        protected void OnVersionDoubleClick(object sender, EventArgs e)
        {
            // Shares the version handler, so a double-click opens the same dialog as the button.
            this.OnVersionClick(null, null);
        }

        /// <summary>
        /// The combo box index is cast straight to ArchiveFilter, so the combo items must stay in
        /// enum order.
        /// </summary>
        protected void ApplyFilter(ArchiveFilter filter)
        {
            Cursor.Current = Cursors.WaitCursor;
            switch (filter)
            {
                case ArchiveFilter.Missing:
                    // Missing and Orphaned build derived trees from the profile's tree and the
                    // cached file list.
                    this.ArchiveTree = this.Profile.m_pArchiveTree.BuildMissingArchiveItemsTree(this.GetFileList());
                    this.PopulateFolderView2();
                    break;

                case ArchiveFilter.Orphaned:
                    this.ArchiveTree = this.Profile.m_pArchiveTree.BuildOrphanedArchiveItemsTree(this.GetFileList());
                    this.PopulateFolderView2();
                    break;

                case ArchiveFilter.MissingAndOrphaned:
                    // MissingAndOrphaned starts from the missing-items tree and walks the full
                    // profile tree, letting AddOrphanedNode add entries to it, then shows the
                    // combined tree.
                    CArchive.TraverseTreeCallbackDelegate pfnCallback = new CArchive.TraverseTreeCallbackDelegate(this.AddOrphanedNode);
                    CArchive missingTree = this.Profile.m_pArchiveTree.BuildMissingArchiveItemsTree(this.GetFileList());
                    CArchive.OrphanCallbackParams p = new CArchive.OrphanCallbackParams(missingTree, this.GetFileList());
                    CArchive.TraverseTree(this.Profile.m_pArchiveTree.RootNode, pfnCallback, p);
                    this.ArchiveTree = missingTree;
                    this.PopulateFolderView2();
                    break;

                case ArchiveFilter.Join:
                    // Join merges the profile's tree with its missing-items tree.
                    CArchive missingItems = this.Profile.m_pArchiveTree.BuildMissingArchiveItemsTree(this.GetFileList());
                    this.ArchiveTree = this.Profile.m_pArchiveTree.Join(missingItems);
                    this.PopulateFolderView2();
                    break;

                default:
                    // All shows the profile's own tree.
                    this.ArchiveTree = this.Profile.m_pArchiveTree;
                    this.PopulateFolderView2();
                    break;
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// For each file node listed in the file list, adds its header to the target tree when the
        /// profile judges the age stale and the tree has no such node yet; the FindNode check keeps
        /// a node from being added twice. param must be an OrphanCallbackParams. For example, an
        /// archived copy 10 days older than the source's last change is added if a 10-day span
        /// counts as stale.
        /// </summary>
        protected CArchive.TreeTraverseResult AddOrphanedNode(TreeNode node, object param)
        {
            BackupFileList list = ((CArchive.OrphanCallbackParams)param).m_pBFL;
            FileHeader fileHeader = CArchive.GetFileHeader(node);
            CArchive archive = ((CArchive.OrphanCallbackParams)param).m_pArchive;
            if (!fileHeader.IsDir)
            {
                BackupFileList.BackupFileListItem item = list.GetItem(fileHeader.pFileName);
                if (item != null)
                {
                    DateTime fileTimeUtc = fileHeader.FileTimeUtc.ToLocalTime();
                    TimeSpan span = item.m_pFileItem.m_LastModTime - fileTimeUtc;
                    if ((archive.FindNode(fileHeader) == null) && this.Profile.IsFileStale(span))
                    {
                        archive.AddNode(fileHeader);
                    }
                }
            }
            return CArchive.TreeTraverseResult.TTR_Continue;
        }

        protected void OnFilterChanged(object sender, EventArgs e)
        {
            int index = this.ShowComboBox.SelectedIndex;
            // Reselecting the current filter does nothing. Filter is assigned only after
            // ApplyFilter returns, so if ApplyFilter throws, Filter keeps its previous value.
            if (index != ((int)this.Filter))
            {
                this.ApplyFilter((ArchiveFilter)index);
                this.Filter = (ArchiveFilter)index;
            }
        }

        /// <summary>
        /// Suppresses finalization, then calls Dispose with false, which skips the cleanup that
        /// runs only when disposing is true.
        /// </summary>
        public void ReleaseResources()
        {
            GC.SuppressFinalize(this);
            this.Dispose(false);
        }

        /// <summary>
        /// Restore and View are aliases that share the values of VAM_Restore and VAM_View, so
        /// either name matches the same switch cases.
        /// </summary>
        public enum ArchiveViewMode
        {
            VAM_Purge = 2,
            VAM_Restore = 1,
            Restore = VAM_Restore,
            VAM_View = 0,
            View = VAM_View
        }

        /// <summary>
        /// Values match the ShowComboBox indices, which OnFilterChanged casts directly.
        /// </summary>
        protected enum ArchiveFilter
        {
            Join = 4,
            MissingAndOrphaned = 3,
            Orphaned = 2,
            Missing = 1,
            All = 0
        }
    }
}
