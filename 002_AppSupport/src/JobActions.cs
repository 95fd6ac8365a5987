/// <summary>
/// Undefined is 0, so an unset action is unknown rather than Backup.
/// </summary>
public enum JobActions
{
    Undefined,              // N/A or unknown
    Backup,                 // Only the backup jobs use this
    ViewArchive,            // Open an archive without restoring it
    Restore,                // restore archive to a media
}
