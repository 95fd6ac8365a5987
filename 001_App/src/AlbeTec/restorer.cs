/*
 * Builds a restore-file selection dialog. A folder tree and a contents list sit above a
 * selected-items list, and each pair is separated by a splitter. A column of action buttons sits
 * to the right and an alternate-destination group below. The constructor runs InitializeComponent,
 * which creates every control, docks or places it, and hooks its events to the handlers below. Of
 * those handlers, only the restore-folder box's Enter handler and the Cancel handler have bodies.
 * Dispose releases the component container that holds the shell image list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;



namespace AlbeTec
{
  public partial class restorer : System.Windows.Forms.Form
  {
    #region Designer Variables
    protected System.Windows.Forms.Label FoldersLabel;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.ColumnHeader columnHeader4;
    protected System.Windows.Forms.Label TitleLabel;
    protected System.Windows.Forms.FolderBrowserDialog FolderDialog;
    protected System.Windows.Forms.GroupBox AltRestoreGroup;
    protected System.Windows.Forms.CheckBox UseFolderNamesCheckBox;
    private System.Windows.Forms.Panel Panel_All;
    private System.Windows.Forms.Panel Panel_Top;
    protected System.Windows.Forms.Panel ButtonsPanel;
    private System.Windows.Forms.Panel Panel_TitlePane;
    private System.Windows.Forms.Splitter Splitter_Top;
    protected System.Windows.Forms.Splitter HorzSplitter;
    protected System.Windows.Forms.ListView FolderContentsView;
    protected System.Windows.Forms.TreeView FoldersTree;
    protected System.Windows.Forms.ImageList ShellImageList;
    protected System.Windows.Forms.ListView SelectedItemsView;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    private System.Windows.Forms.ColumnHeader columnHeader6;
    private System.Windows.Forms.ColumnHeader columnHeader5;
    protected System.Windows.Forms.ColumnHeader FolderVersionsHeader;
    private System.Windows.Forms.ColumnHeader columnHeader8;
    protected System.Windows.Forms.Button AddButton;
    protected System.Windows.Forms.Button VersionButton;
    protected System.Windows.Forms.Button RemoveButton;
    protected System.Windows.Forms.Button AddAllButton;
    protected System.Windows.Forms.Button RestoreButton;
    /// <summary>
    /// The new modifier hides Form.CancelButton, so this.CancelButton in this class means the
    /// Button field, and InitializeComponent never assigns the form's own Escape-key cancel
    /// property.
    /// </summary>
    protected new System.Windows.Forms.Button CancelButton;
    protected System.Windows.Forms.Button BrowseButton;
    protected System.Windows.Forms.Button RemoveAllButton;
    protected System.Windows.Forms.Button SpareButton;
    protected System.Windows.Forms.TextBox RestoreFolderTextBox;
    protected System.Windows.Forms.Button OptionsButton;
    protected System.Windows.Forms.ComboBox ShowComboBox;
    protected System.Windows.Forms.Label ShowLabel;
    protected System.Windows.Forms.Button ExportButton;
    protected System.Windows.Forms.Button AdvancedButton;
    private System.ComponentModel.IContainer components;
    #endregion
    /// <summary>
    /// InitializeComponent must run before anything touches a control, because every control field
    /// stays null until this call creates it.
    /// </summary>
    public restorer()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
    }

    #region "Windows Form Designer generated code"
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // ShellImageList was created with this container in InitializeComponent, so disposing the
      // container frees the image list along with it.
      if(disposing && components != null)
      {
        components.Dispose();
      }
      // Base disposal runs whether or not disposing is true, so the form's window and child
      // controls are always released through Form's own path.
      base.Dispose(disposing);
    }

    // NOTE: The following procedure is required by the Windows Form Designer
    // It can be modified using the Windows Form Designer.  
    // Do not modify it using the code editor.
    private void InitializeComponent()
	{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(restorer));
			this.FoldersTree = new System.Windows.Forms.TreeView();
			this.FolderContentsView = new System.Windows.Forms.ListView();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.FolderVersionsHeader = new System.Windows.Forms.ColumnHeader();
			this.ShellImageList = new System.Windows.Forms.ImageList(this.components);
			this.SelectedItemsView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.AddButton = new System.Windows.Forms.Button();
			this.RemoveButton = new System.Windows.Forms.Button();
			this.RestoreButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.FoldersLabel = new System.Windows.Forms.Label();
			this.Panel_All = new System.Windows.Forms.Panel();
			this.Panel_Top = new System.Windows.Forms.Panel();
			this.Splitter_Top = new System.Windows.Forms.Splitter();
			this.HorzSplitter = new System.Windows.Forms.Splitter();
			this.AddAllButton = new System.Windows.Forms.Button();
			this.RemoveAllButton = new System.Windows.Forms.Button();
			this.ButtonsPanel = new System.Windows.Forms.Panel();
			this.ShowLabel = new System.Windows.Forms.Label();
			this.ShowComboBox = new System.Windows.Forms.ComboBox();
			this.VersionButton = new System.Windows.Forms.Button();
			this.OptionsButton = new System.Windows.Forms.Button();
			this.Panel_TitlePane = new System.Windows.Forms.Panel();
			this.TitleLabel = new System.Windows.Forms.Label();
			this.FolderDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.AltRestoreGroup = new System.Windows.Forms.GroupBox();
			this.UseFolderNamesCheckBox = new System.Windows.Forms.CheckBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.RestoreFolderTextBox = new System.Windows.Forms.TextBox();
			this.AdvancedButton = new System.Windows.Forms.Button();
			this.ExportButton = new System.Windows.Forms.Button();
			this.Panel_All.SuspendLayout();
			this.Panel_Top.SuspendLayout();
			this.ButtonsPanel.SuspendLayout();
			this.Panel_TitlePane.SuspendLayout();
			this.AltRestoreGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// FoldersTree
			// 
			this.FoldersTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FoldersTree.ImageIndex = -1;
			this.FoldersTree.Location = new System.Drawing.Point(0, 0);
			this.FoldersTree.Name = "TreeView_Folders";
			this.FoldersTree.SelectedImageIndex = -1;
			this.FoldersTree.Size = new System.Drawing.Size(241, 205);
			this.FoldersTree.TabIndex = 0;
			this.FoldersTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeView_Folders_AfterSelect);
			// 
			// FolderContentsView
			// 
			this.FolderContentsView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
			this.FolderContentsView.AllowDrop = true;
			this.FolderContentsView.AutoArrange = false;
			this.FolderContentsView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																															 this.columnHeader5,
																																															 this.columnHeader6,
																																															 this.columnHeader3,
																																															 this.FolderVersionsHeader});
			this.FolderContentsView.Dock = System.Windows.Forms.DockStyle.Right;
			this.FolderContentsView.FullRowSelect = true;
			this.FolderContentsView.HideSelection = false;
			this.FolderContentsView.Location = new System.Drawing.Point(244, 0);
			this.FolderContentsView.Name = "ListView_FolderContents";
			this.FolderContentsView.Size = new System.Drawing.Size(448, 205);
			this.FolderContentsView.SmallImageList = this.ShellImageList;
			this.FolderContentsView.TabIndex = 1;
			this.FolderContentsView.View = System.Windows.Forms.View.Details;
			this.FolderContentsView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ListView_FolderContents_MouseDown);
			this.FolderContentsView.DoubleClick += new System.EventHandler(this.ListView_FolderContents_DoubleClick);
			this.FolderContentsView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ListView_FolderContents_MouseUp);
			this.FolderContentsView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ListView_FolderContents_ItemDrag);
			this.FolderContentsView.DragOver += new System.Windows.Forms.DragEventHandler(this.ListView_SelectedItems_DragEnter);
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Name";
			this.columnHeader5.Width = 182;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Size";
			this.columnHeader6.Width = 67;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Last Modified";
			this.columnHeader3.Width = 131;
			// 
			// FolderVersionsHeader
			// 
			this.FolderVersionsHeader.Text = "Versions";
			// 
			// ShellImageList
			// 
			this.ShellImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.ShellImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.ShellImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList_Shell.ImageStream")));
			this.ShellImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// SelectedItemsView
			// 
			this.SelectedItemsView.Alignment = System.Windows.Forms.ListViewAlignment.Default;
			this.SelectedItemsView.AllowDrop = true;
			this.SelectedItemsView.AutoArrange = false;
			this.SelectedItemsView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																																														 this.columnHeader1,
																																														 this.columnHeader2,
																																														 this.columnHeader4,
																																														 this.columnHeader8});
			this.SelectedItemsView.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.SelectedItemsView.FullRowSelect = true;
			this.SelectedItemsView.HideSelection = false;
			this.SelectedItemsView.Location = new System.Drawing.Point(0, 208);
			this.SelectedItemsView.Name = "ListView_SelectedItems";
			this.SelectedItemsView.Size = new System.Drawing.Size(692, 176);
			this.SelectedItemsView.TabIndex = 4;
			this.SelectedItemsView.TabStop = false;
			this.SelectedItemsView.View = System.Windows.Forms.View.Details;
			this.SelectedItemsView.DragDrop += new System.Windows.Forms.DragEventHandler(this.ListView_SelectedItems_DragDrop);
			this.SelectedItemsView.DragEnter += new System.Windows.Forms.DragEventHandler(this.ListView_SelectedItems_DragEnter);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 412;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 81;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Modified";
			this.columnHeader4.Width = 129;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "Version";
			// 
			// AddButton
			// 
			this.AddButton.Enabled = false;
			this.AddButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AddButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.AddButton.Location = new System.Drawing.Point(2, 112);
			this.AddButton.Name = "Button_Add";
			this.AddButton.Size = new System.Drawing.Size(75, 20);
			this.AddButton.TabIndex = 2;
			this.AddButton.Text = "Add";
			this.AddButton.Click += new System.EventHandler(this.Button_Add_Click);
			// 
			// RemoveButton
			// 
			this.RemoveButton.Enabled = false;
			this.RemoveButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RemoveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.RemoveButton.Location = new System.Drawing.Point(2, 280);
			this.RemoveButton.Name = "Button_Remove";
			this.RemoveButton.Size = new System.Drawing.Size(75, 20);
			this.RemoveButton.TabIndex = 5;
			this.RemoveButton.Text = "Remove";
			this.RemoveButton.Click += new System.EventHandler(this.Button_Remove_Click);
			// 
			// RestoreButton
			// 
			this.RestoreButton.Enabled = false;
			this.RestoreButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RestoreButton.Location = new System.Drawing.Point(706, 456);
			this.RestoreButton.Name = "Button_Restore";
			this.RestoreButton.Size = new System.Drawing.Size(75, 20);
			this.RestoreButton.TabIndex = 9;
			this.RestoreButton.Text = "Restore...";
			this.RestoreButton.Click += new System.EventHandler(this.Button_Restore_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CancelButton.Location = new System.Drawing.Point(706, 488);
			this.CancelButton.Name = "Button_Cancel";
			this.CancelButton.Size = new System.Drawing.Size(75, 20);
			this.CancelButton.TabIndex = 10;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.Click += new System.EventHandler(this.Button_Cancel_Click);
			// 
			// FoldersLabel
			// 
			this.FoldersLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.FoldersLabel.Location = new System.Drawing.Point(8, 48);
			this.FoldersLabel.Name = "folderslabel";
			this.FoldersLabel.Size = new System.Drawing.Size(120, 16);
			this.FoldersLabel.TabIndex = 7;
			this.FoldersLabel.Text = "Folders";
			// 
			// Panel_All
			// 
			this.Panel_All.Controls.AddRange(new System.Windows.Forms.Control[] {
																																						 this.Panel_Top,
																																						 this.HorzSplitter,
																																						 this.SelectedItemsView});
			this.Panel_All.Location = new System.Drawing.Point(8, 64);
			this.Panel_All.Name = "Panel_All";
			this.Panel_All.Size = new System.Drawing.Size(692, 384);
			this.Panel_All.TabIndex = 0;
			// 
			// Panel_Top
			// 
			this.Panel_Top.Controls.AddRange(new System.Windows.Forms.Control[] {
																																						 this.FoldersTree,
																																						 this.Splitter_Top,
																																						 this.FolderContentsView});
			this.Panel_Top.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Panel_Top.Location = new System.Drawing.Point(0, 0);
			this.Panel_Top.Name = "Panel_Top";
			this.Panel_Top.Size = new System.Drawing.Size(692, 205);
			this.Panel_Top.TabIndex = 4;
			// 
			// Splitter_Top
			// 
			this.Splitter_Top.Dock = System.Windows.Forms.DockStyle.Right;
			this.Splitter_Top.Location = new System.Drawing.Point(241, 0);
			this.Splitter_Top.Name = "Splitter_Top";
			this.Splitter_Top.Size = new System.Drawing.Size(3, 205);
			this.Splitter_Top.TabIndex = 2;
			this.Splitter_Top.TabStop = false;
			// 
			// HorzSplitter
			// 
			this.HorzSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.HorzSplitter.Location = new System.Drawing.Point(0, 205);
			this.HorzSplitter.Name = "Splitter_Horz";
			this.HorzSplitter.Size = new System.Drawing.Size(692, 3);
			this.HorzSplitter.TabIndex = 3;
			this.HorzSplitter.TabStop = false;
			// 
			// AddAllButton
			// 
			this.AddAllButton.Enabled = false;
			this.AddAllButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AddAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.AddAllButton.Location = new System.Drawing.Point(2, 136);
			this.AddAllButton.Name = "Button_AddAll";
			this.AddAllButton.Size = new System.Drawing.Size(75, 20);
			this.AddAllButton.TabIndex = 3;
			this.AddAllButton.Text = "Add All";
			this.AddAllButton.Click += new System.EventHandler(this.Button_AddAll_Click);
			// 
			// RemoveAllButton
			// 
			this.RemoveAllButton.Enabled = false;
			this.RemoveAllButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RemoveAllButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.RemoveAllButton.Location = new System.Drawing.Point(2, 312);
			this.RemoveAllButton.Name = "Button_RemoveAll";
			this.RemoveAllButton.Size = new System.Drawing.Size(75, 20);
			this.RemoveAllButton.TabIndex = 6;
			this.RemoveAllButton.Text = "Remove All";
			this.RemoveAllButton.Click += new System.EventHandler(this.Button_RemoveAll_Click);
			// 
			// ButtonsPanel
			// 
			this.ButtonsPanel.BackColor = System.Drawing.SystemColors.Control;
			this.ButtonsPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																																							 this.ShowLabel,
																																							 this.ShowComboBox,
																																							 this.RemoveButton,
																																							 this.RemoveAllButton,
																																							 this.AddAllButton,
																																							 this.AddButton,
																																							 this.VersionButton,
																																							 this.OptionsButton,
																																							 this.ExportButton});
			this.ButtonsPanel.Location = new System.Drawing.Point(704, 48);
			this.ButtonsPanel.Name = "Panel_Buttons";
			this.ButtonsPanel.Size = new System.Drawing.Size(80, 400);
			this.ButtonsPanel.TabIndex = 1;
			this.ButtonsPanel.TabStop = true;
			// 
			// ShowLabel
			// 
			this.ShowLabel.Location = new System.Drawing.Point(2, 8);
			this.ShowLabel.Name = "Label_Show";
			this.ShowLabel.Size = new System.Drawing.Size(75, 16);
			this.ShowLabel.TabIndex = 8;
			this.ShowLabel.Text = "Show:";
			// 
			// ShowComboBox
			// 
			this.ShowComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ShowComboBox.Items.AddRange(new object[] {
																											 "Archive",
																											 "Missing",
																											 "Orphaned",
																											 "Stale",
																											 "All"});
			this.ShowComboBox.Location = new System.Drawing.Point(2, 24);
			this.ShowComboBox.Name = "ComboBox_Show";
			this.ShowComboBox.Size = new System.Drawing.Size(75, 21);
			this.ShowComboBox.TabIndex = 7;
			this.ShowComboBox.SelectionChangeCommitted += new System.EventHandler(this.ComboBox_Show_SelectionChangeCommitted);
			// 
			// VersionButton
			// 
			this.VersionButton.Enabled = false;
			this.VersionButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.VersionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.VersionButton.Location = new System.Drawing.Point(2, 248);
			this.VersionButton.Name = "Button_Version";
			this.VersionButton.Size = new System.Drawing.Size(75, 20);
			this.VersionButton.TabIndex = 5;
			this.VersionButton.Text = "Version...";
			// 
			// OptionsButton
			// 
			this.OptionsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OptionsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.OptionsButton.Location = new System.Drawing.Point(2, 368);
			this.OptionsButton.Name = "Button_Options";
			this.OptionsButton.Size = new System.Drawing.Size(75, 20);
			this.OptionsButton.TabIndex = 6;
			this.OptionsButton.Text = "Options...";
			// 
			// Panel_TitlePane
			// 
			this.Panel_TitlePane.BackColor = System.Drawing.Color.White;
			this.Panel_TitlePane.Controls.AddRange(new System.Windows.Forms.Control[] {
																																									this.TitleLabel});
			this.Panel_TitlePane.Dock = System.Windows.Forms.DockStyle.Top;
			this.Panel_TitlePane.Location = new System.Drawing.Point(0, 0);
			this.Panel_TitlePane.Name = "Panel_TitlePane";
			this.Panel_TitlePane.Size = new System.Drawing.Size(792, 40);
			this.Panel_TitlePane.TabIndex = 13;
			// 
			// TitleLabel
			// 
			this.TitleLabel.AutoSize = true;
			this.TitleLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TitleLabel.Location = new System.Drawing.Point(16, 8);
			this.TitleLabel.Name = "titlelabel";
			this.TitleLabel.Size = new System.Drawing.Size(177, 22);
			this.TitleLabel.TabIndex = 0;
			this.TitleLabel.Text = "Select Files To Restore";
			// 
			// AltRestoreGroup
			// 
			this.AltRestoreGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
																																											 this.UseFolderNamesCheckBox,
																																											 this.BrowseButton,
																																											 this.RestoreFolderTextBox});
			this.AltRestoreGroup.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.AltRestoreGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AltRestoreGroup.Location = new System.Drawing.Point(8, 536);
			this.AltRestoreGroup.Name = "GroupBox_AltRestore";
			this.AltRestoreGroup.Size = new System.Drawing.Size(584, 88);
			this.AltRestoreGroup.TabIndex = 11;
			this.AltRestoreGroup.TabStop = false;
			this.AltRestoreGroup.Text = "Specify an Alternate Restore Destination";
			// 
			// UseFolderNamesCheckBox
			// 
			this.UseFolderNamesCheckBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.UseFolderNamesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.UseFolderNamesCheckBox.Location = new System.Drawing.Point(16, 56);
			this.UseFolderNamesCheckBox.Name = "CheckBox_UserFolderNames";
			this.UseFolderNamesCheckBox.Size = new System.Drawing.Size(184, 24);
			this.UseFolderNamesCheckBox.TabIndex = 13;
			this.UseFolderNamesCheckBox.Text = "Use Folder Names";
			this.UseFolderNamesCheckBox.Visible = false;
			// 
			// BrowseButton
			// 
			this.BrowseButton.Cursor = System.Windows.Forms.Cursors.Default;
			this.BrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BrowseButton.Location = new System.Drawing.Point(264, 24);
			this.BrowseButton.Name = "Button_Browse";
			this.BrowseButton.TabIndex = 14;
			this.BrowseButton.Text = "Browse...";
			// 
			// RestoreFolderTextBox
			// 
			this.RestoreFolderTextBox.Location = new System.Drawing.Point(16, 24);
			this.RestoreFolderTextBox.Name = "TextBox_RestoreFolder";
			this.RestoreFolderTextBox.Size = new System.Drawing.Size(240, 20);
			this.RestoreFolderTextBox.TabIndex = 11;
			this.RestoreFolderTextBox.Text = "<Tip>";
			this.RestoreFolderTextBox.Enter += new System.EventHandler(this.TextBox_RestoreFolder_Enter);
			// 
			// AdvancedButton
			// 
			this.AdvancedButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AdvancedButton.Location = new System.Drawing.Point(16, 480);
			this.AdvancedButton.Name = "Button_Advanced";
			this.AdvancedButton.Size = new System.Drawing.Size(75, 20);
			this.AdvancedButton.TabIndex = 15;
			this.AdvancedButton.Text = "Advanced >>";
			// 
			// ExportButton
			// 
			this.ExportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ExportButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ExportButton.Location = new System.Drawing.Point(2, 64);
			this.ExportButton.Name = "Button_Export";
			this.ExportButton.Size = new System.Drawing.Size(75, 20);
			this.ExportButton.TabIndex = 6;
			this.ExportButton.Text = "Export...";
			// 
			// restorer
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 632);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.AdvancedButton,
																																	this.AltRestoreGroup,
																																	this.Panel_TitlePane,
																																	this.ButtonsPanel,
																																	this.Panel_All,
																																	this.CancelButton,
																																	this.RestoreButton,
																																	this.FoldersLabel});
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "restorer";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Restore Files";
			this.Click += new System.EventHandler(this.restorer_Click);
			this.Load += new System.EventHandler(this.restorer_Load);
			this.Panel_All.ResumeLayout(false);
			this.Panel_Top.ResumeLayout(false);
			this.ButtonsPanel.ResumeLayout(false);
			this.Panel_TitlePane.ResumeLayout(false);
			this.AltRestoreGroup.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void Button_Add_Click(object sender, System.EventArgs e)
		{
		}

		private void restorer_Load(object sender, System.EventArgs e)
		{
		}

		private void Button_Remove_Click(object sender, System.EventArgs e)
		{
		}

		private void TreeView_Folders_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}

		private void ListView_FolderContents_DoubleClick(object sender, System.EventArgs e)
		{
		}

		private void ListView_FolderContents_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Two events share this handler: it receives SelectedItemsView's DragEnter and also
		/// FolderContentsView's DragOver, so any change here affects both lists.
		/// </summary>
		private void ListView_SelectedItems_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void ListView_FolderContents_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void ListView_SelectedItems_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void ListView_FolderContents_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
		}

		private void restorer_Click(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Entering the box selects its text, so typing a folder replaces the hint it shows.
		/// </summary>
		private void TextBox_RestoreFolder_Enter(object sender, System.EventArgs e)
		{
			this.RestoreFolderTextBox.SelectAll();
		}

		private void Button_AddAll_Click(object sender, System.EventArgs e)
		{
		
		}

		private void Button_RemoveAll_Click(object sender, System.EventArgs e)
		{

		}

		private void Button_Restore_Click(object sender, System.EventArgs e)
		{

		}

		private void Button_Cancel_Click(object sender, System.EventArgs e)
		{
			// DialogResult is set before Close so that a caller using ShowDialog gets Cancel back
			// as the result.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// This event is raised only when the user commits a pick from the Archive, Missing,
		/// Orphaned, Stale and All list, not when code changes SelectedIndex, so setting the box in
		/// code will not reach this handler.
		/// </summary>
		private void ComboBox_Show_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
		}

	}
}
