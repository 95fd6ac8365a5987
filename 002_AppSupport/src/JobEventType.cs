// The following job events are sent to the Observer
public enum JobEventType
{
    None = 0,

    SessionStart,               // main app session started
    SessionFinish,              // session finished

    JobStart,                   // job successfully started
    JobFinish,                  // job finished (check job status)

    BackupOpStart,              // backup operation started, such as Scan or Snap
    BackupOpFinish,             // backup operation finished
    BackupOpNotify,             // backup operation notification

    /// <summary>
    /// File events are pinned from 100 so adding session or operation events never shifts them;
    /// FileUpdating is 101, before FileUpdated at 102.
    /// </summary>
    FileStarted = 100,          // file backup was started
    FileUpdated = 102,          // file was updated
    FileUpdating = 101,         // file is about to be updated
    FileFinished = 103,         // file backup is finished

    /// <summary>
    /// One past the highest value, usable as an array size; it counts the gap from 7 to 99.
    /// </summary>
    nJobEventTypes = 104
}
