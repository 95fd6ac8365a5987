/*
 * Drives ClientCommands' private PurgeTreeNode, reached by reflection, over a two-file archive
 * with ConfirmPurge on. DialogAnswerer answers the MsgDlg that the step shows. With No, traversal
 * continues and each file is asked about; with Cancel, it halts after the first question.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    [Collection("Settings")]
    public class PurgeConfirmTests
    {
        public PurgeConfirmTests()
        {
            // xUnit builds a new instance for every test, so default settings are loaded again
            // before each one.
            Shared.LoadDefaultSettings();
        }

        /// <summary>
        /// Runs ClientCommands' purge step over an archive of two old files with confirmation on.
        /// The MsgDlg it shows modally is answered by the test through its own buttons.
        /// </summary>
        private static CArchive.TreeTraverseResult[] Purge(string answer, out int asked)
        {
            var profile = new BackupProfile();
            profile.DestSettings.PurgeSettings.ConfirmPurge = true;
            var archive = new CArchive();
            foreach (var name in new[] { @"C:\docs\a.txt", @"C:\docs\b.txt" })
            {
                var h = new FileHeader(name) { FileSize = 10 };
                // Both file times lie far before the context's UtcNow time, so each file reaches
                // the purge question.
                h.FileTimeUtc = new QDateTime(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                archive.AddNode(h);
            }

            // The commands object is not connected: with No or Cancel nothing is sent to the host.
            var commands = (ClientCommands)FormatterServices.GetUninitializedObject(typeof(ClientCommands));
            commands.Profile = profile;
            MethodInfo step = typeof(ClientCommands).GetMethod("PurgeTreeNode", BindingFlags.Instance | BindingFlags.NonPublic);
            var context = new ClientCommands.PurgeContext(DateTime.UtcNow, new FileStsItem());

            var results = new System.Collections.Generic.List<CArchive.TreeTraverseResult>();
            using (var dialogs = new DialogAnswerer(f => f is MsgDlg && DialogAnswerer.Click(f, answer)))
            {
                // TraverseTree calls the lambda for each node with context as p. Folder nodes
                // return TTR_Continue without reaching the step, so only the two files are
                // counted.
                CArchive.TraverseTree(archive.RootNode, (node, p) =>
                {
                    if (!CArchive.GetFileHeader(node).IsDir)
                    {
                        // The step's result is returned to TraverseTree, so TTR_Halt stops the
                        // walk. With Cancel, the first file halts it, leaving one result and one
                        // answered dialog.
                        var r = (CArchive.TreeTraverseResult)step.Invoke(commands, new object[] { node, p });
                        results.Add(r);
                        return r;
                    }
                    return CArchive.TreeTraverseResult.TTR_Continue;
                }, context);
                // The answered count is read while the answerer is still in scope.
                asked = dialogs.Answered.Count;
            }
            return results.ToArray();
        }

        [Fact]
        public void ConfirmationOn_AsksPerFile_CancelHalts()
        {
            int asked;
            Assert.Equal(new[] { CArchive.TreeTraverseResult.TTR_Continue, CArchive.TreeTraverseResult.TTR_Continue }, Purge("No", out asked));
            Assert.Equal(2, asked);

            Assert.Equal(new[] { CArchive.TreeTraverseResult.TTR_Halt }, Purge("Cancel", out asked));
            Assert.Equal(1, asked);
        }
    }
}
