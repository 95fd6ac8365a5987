/*
 * Declares a Windows Forms settings window whose controls are held in fields and built when the
 * constructor runs the parameterless Initialize_Components. Teardown goes through Dispose, which
 * releases the components container first and then lets the base form dispose everything else.
 */
namespace AlbeTec
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Most controls are protected so derived forms can reach them, while the few private
        /// labels can only be used inside this class.
        /// </summary>
        protected Label DestinationLabel;
        protected Label SourceLabel;
        protected ColumnHeader ColumnName;
        protected ColumnHeader ColumnSize;
        protected ColumnHeader ColumnDate;
        protected ColumnHeader ColumnStatus;
        protected Button BrowseButton;
        protected GroupBox OptionsGroup;
        protected TrackBar CompressionLevelBar;
        protected Label CompressionLevelLabel;
        protected Label CompressionValueLabel;
        private Label CompressionHintLabel;
        protected TextBox PathTextBox;
        protected GroupBox ExclusionsGroup;
        protected Button AddExclusionButton;
        protected CheckBox IncludeHiddenCheck;
        protected CheckBox IncludeSystemCheck;
        protected CheckBox FollowLinksCheck;
        protected PictureBox SourceIcon;
        protected PictureBox ExportIcon;
        protected PictureBox WarningIcon;
        protected FolderBrowserDialog FolderDialog;
        protected CheckBox EncryptCheck;
        protected CheckBox CompressCheck;
        protected CheckBox VerifyCheck;
        protected GroupBox ScheduleGroup;
        protected Label ScheduleLabel;
        protected Label IntervalLabel;
        protected Button ScheduleButton;
        protected Label RetentionLabel;
        protected Label LimitLabel;
        private Label LimitHintLabel;
        protected Button ResetButton;
        protected ColumnHeader ColumnPath;
        protected Panel MainPanel;
        protected Panel LeftPanel;
        protected Panel RightPanel;
        protected Panel TopPanel;
        protected Panel BottomPanel;
        protected Panel GeneralPanel;
        protected Panel AdvancedPanel;
        protected Panel ButtonPanel;
        protected TabControl MainTabs;
        protected Button ApplyButton;
        protected TextBox NameTextBox;
        protected CheckBox EnableCheck;
        protected Panel SettingsPanel;
        protected TabControl SubTabs;
        /// <summary>
        /// TextBox_ArchiveSize is the only public control field, so code outside the form hierarchy
        /// can read or change its text directly.
        /// </summary>
        public TextBox TextBox_ArchiveSize;
        protected Button CancelButton;
        protected Button HelpButton;
        protected Button TestButton;
        protected Label ArchiveSizeLabel;
        protected NumericUpDown RetentionCount;
        protected Button PurgeButton;
        protected Label MaxSizeLabel;
        protected ComboBox UnitCombo;
        protected GroupBox ArchiveSizeGroup;
        protected TabPage GeneralTab;
        protected TabPage ExclusionTab;
        protected TabPage AdvancedTab;
        private GroupBox BasicOptionsGroup;
        protected CheckBox ProtectCheck;
        protected GroupBox LoggingGroup;
        protected Button LogBrowseButton;
        private Label LogHintLabel;
        protected Label LogFileLabel;
        protected ComboBox LogLevelCombo;
        protected Button LogClearButton;
        protected ImageList IconList;
        protected TabPage LoggingTab;
        protected TabPage ScheduleTab;
        protected TabPage NetworkTab;
        protected Button ProxyButton;
        protected Label ProxyLabel;
        protected Button AuthButton;
        protected Button DetectButton;
        private Label TimeoutLabel;
        protected TextBox TimeoutTextBox;
        protected ListView ServerList;
        protected Label ServerLabel;
        private Label PortLabel;
        protected TextBox PortTextBox;
        protected TextBox UserTextBox;
        /// <summary>
        /// Holds components that are disposed together with the form; it may be null, which Dispose
        /// checks before releasing it.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Overload resolution picks the parameterless Initialize_Components here, not the
        /// two-argument method of the same name further down, whose signature is that of an event
        /// handler.
        /// </summary>
        public SettingsForm()
        {
            this.Initialize_Components();
        }

        /// <summary>
        /// MarshalAs U1 marks the flag as a one-byte boolean for interop; managed callers still
        /// pass an ordinary bool.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose call, with disposing true, releases the container; the
            // finalizer path passes false and must not touch managed objects that may already be
            // gone.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // Base disposal runs whether or not disposing is true, and always after the container
            // has been handled.
            base.Dispose(disposing);
        }

        private void On_OR2_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR3_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR1_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR4_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR5_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR6_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR7_Click(object Sender, EventArgs e)
        {
        }

        private void Initialize_Components(object Sender, EventArgs e)
        {
        }

        private void On_OR8_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR9_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR10_Click(object Sender, EventArgs e)
        {
        }

        private void On_OR11_Click(object Sender, EventArgs e)
        {
        }
    }
}
