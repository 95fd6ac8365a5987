/*
 * Wraps a backup session state and file attributes in holder classes, and declares SelectionMode.
 */
namespace App.Messaging
{
    class DataRecordHolder
    {
        public BackupMessageHandler.BackupSessionState Item;
    }

    class FileAttributesHolder
    {
        public System.IO.FileAttributes Attributes;
    }

    /// <summary>
    /// Choice0 to Choice4 are numbered implicitly 0 to 4, so Choice0 is the default.
    /// </summary>
    enum SelectionMode
    {
        Choice0,
        Choice1,
        Choice2,
        Choice3,
        Choice4
    }
}
