using System;
using System.IO;
using System.Windows.Forms;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Settings")]
    public class RestoreExportTests
    {
        /// <summary>
        /// The export's save dialog can't be answered from a test, so this sets up the record and
        /// writer as OnExportClick does for the whole archive and runs the window's own row writer
        /// over the tree.
        /// </summary>
        internal class Window : RestoreWindow
        {
            public Window(BackupProfile p) : base(ArchiveViewMode.VAM_View, p) { }

            public void Export(string fileName)
            {
                ExportRecord = new QProperties();
                foreach (string column in new[] { "File Name", "Status", "File Date", "File Size", "Date in Archive", "File Size in Archive", "Age (days)" })
                    ExportRecord.Add(column, string.Empty);
                ExportWriterInstance = new ExportWriter(fileName, ExportWriter.ExportFormat.FF_Csv, ExportRecord);
                CArchive.TraverseTree(ArchiveTree.RootNode, WriteExportRow, null);
                ExportWriterInstance.CloseFile();
            }
        }

        [Fact]
        public void Export_WritesTheHeaderAndOneRowPerArchivedFile()
        {
            // The program loads its settings at start, before any profile is made.
            Settings.Load(Path.Combine(Path.GetTempPath(), "albetec-settings-export.xml"));
            var profile = new BackupProfile();
            profile.m_pArchiveTree = new CArchive();
            var archived = new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            foreach (var name in new[] { @"C:\docs\a.txt", @"C:\docs\b,c.txt" })
            {
                var h = new FileHeader(name) { FileSize = 1234 };
                h.FileTimeUtc = new QDateTime(archived);
                profile.m_pArchiveTree.AddNode(h);
            }
            // A folder's own entry after its files joins the node made for them.
            var tree = new CArchive();
            tree.AddNode(new FileHeader("/home/docs/a.txt"));
            tree.AddNode(new FileHeader("/home/docs") { Attributes = (uint)FileAttributes.Directory });
            Assert.Single(tree.RootNode.Nodes[0].Nodes);
            string csv = Path.GetTempFileName();
            try
            {
                using (var window = new Window(profile))
                    window.Export(csv);

                string date = QDateTime.ToDfltString(archived.ToLocalTime());
                Assert.Equal(new[]
                {
                    "File Name,Status,File Date,File Size,Date in Archive,File Size in Archive,Age (days)",
                    @"C:\docs\a.txt,Orphaned,,," + date + ",1234,0.0",
                    "\"C:\\docs\\b,c.txt\",Orphaned,,," + date + ",1234,0.0",
                }, File.ReadAllLines(csv));

                // A file the profile backs up gets its own size beside the archived one.
                string src = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "albetec-export-" + Guid.NewGuid().ToString("N"));
                string file = Path.Combine(Directory.CreateDirectory(src).FullName, "d.txt");
                File.WriteAllText(file, "listed");
                var listed = new BackupProfile();
                listed.SrcFiles.FileSet.AddFile(src, 0, true);
                listed.SrcFiles.FileSet.FolderItems[0].Recalc();
                listed.m_pArchiveTree = new CArchive();
                var header = new FileHeader(file) { FileSize = 4 };
                header.FileTimeUtc = new QDateTime(archived);
                listed.m_pArchiveTree.AddNode(header);
                using (var window = new Window(listed))
                    window.Export(csv);
                Directory.Delete(src, true);
                Assert.Equal("6", File.ReadAllLines(csv)[1].Split(',')[3]);
            }
            finally
            {
                File.Delete(csv);
            }
        }
    }
}
