/*
 * Public enums for archive kinds, backup and job run states, file actions, log settings, trace
 * levels, events and wizard steps. Several members share one value (Initializing and Running,
 * Urgent and Error, Off and Event), so ToString and a switch cannot tell them apart. Only
 * FileAction and JobRunStates are marked as flags.
 */
using System;

public enum ArchiveTypes : int
{
    Encrypted = 4,
    Packed = 3,
    Zip = 2,
    Native = 1,
    Undefined = 0
}

/// <summary>
/// Initializing..Max (Running up to, not including, Canceled) is the running range the main
/// menu tests. NoFilesProcessed..SkippedByUser are the outcomes the scheduler also handles.
/// </summary>
public enum BackupRunStates : int
{
    Aborted = 10,
    Running = 5,
    Initializing = Running,
    /// <summary>
    /// Max equals Canceled (9). The range Running..Max, excluding Max, covers 5 to 8, so
    /// SuspendRequest (7) counts as running and Canceled does not.
    /// </summary>
    Max = Canceled,
    Scheduled = 3,
    Idle = 2,
    Disabled = 1,
    CancelRequest = 6,
    RunComplete = 12,
    NoFilesProcessed = 13,
    Overdue = 14,
    NoFilesFound = 15,
    SkippedByUser = 16,
    Suspended = 11,
    Canceled = 9,
    DisableRequest = 8,
    SuspendRequest = 7,
    TimeToRun = 4
}

/// <summary>
/// 768 is the 512 and 256 bits together. Values 100 to 102 are plain numbers, not bits: 101
/// contains GetStatus's bit 1 and 102 contains Get's bit 2.
/// </summary>
[Flags]
public enum FileAction : int
{
    Get = 2,
    None = 0,
    /// <summary>
    /// 16384 is bit 14, clear of the backup algorithm bits 256 and 512.
    /// </summary>
    FA_Resume = 16384,
    FA_BackupAlg_Direct = 768,
    FA_BackupAlg_Block = 512,
    FA_BackupAlg_Std = 256,
    FA_BackupAlg_Unspecified = 0,
    FA_BackupAlgDirect = 102,
    FA_BackupAlgBlock = 101,
    FA_BackupAlgStd = 100,
    GetStatus = 1
}

public enum FileStatusValues : int
{
    Undefined = 4,
    Locked = 3,
    NotFound = 2,
    Found = 1
}

public enum JobActions : int
{
    JAT_Purge = 4,
    Restore = 3,
    ViewArchive = 2,
    Backup = 1,
    Undefined = 0
}

/// <summary>
/// Higher is worse. The main window calls Warning Overdue and Error Urgent.
/// </summary>
public enum JobErrorStates : int
{
    /// <summary>
    /// None (-1) sorts below Ok, so a worst-state comparison never picks it over a real state.
    /// </summary>
    Error = 2,
    Urgent = Error,
    Warning = 1,
    Overdue = Warning,
    Ok = 0,
    NoError = Ok,
    None = -1
}

public enum JobEventType : int
{
    nJobEventTypes = 406,
    App_Update = 405,
    App_Reserved3 = 404,
    App_Reserved2 = 403,
    App_Reserved1 = 402,
    App_Terminate = 401,
    App_Launch = 400,
    /// <summary>
    /// AppEvent_Start is the same 400 as App_Launch, and nJobEventTypes (406) is one past
    /// App_Update.
    /// </summary>
    AppEvent_Start = 400,
    Purge_FileProcessed = 131,
    Purge_FilePurged = 130,
    PurgeOpFinish = 129,
    PurgeOpStart = 128,
    PhaseProgress = 109,
    ByteProgress = 108,
    FileProgress = 107,
    FileError = 106,
    FileStatus = 105,
    FileTransmitStart = 104,
    FileFinished = 103,
    FileUpdated = 102,
    FileUpdating = 101,
    FileStarted = 100,
    RestoreOpFinish = 9,
    RestoreOpStart = 8,
    BackupOpNotify = 7,
    BackupOpFinish = 6,
    BackupOpStart = 5,
    JobFinish = 4,
    JobEnd = JobFinish,
    JobStart = 3,
    SessionFinish = 2,
    SessionEnd = SessionFinish,
    SessionStart = 1,
    None = 0
}

/// <summary>
/// There is no bit 4. Idle is 0, so HasFlag(Idle) is true for every value.
/// </summary>
[Flags]
public enum JobRunStates : int
{
    CanceledDisable = 64,
    CanceledSuspend = 32,
    CanceledUser = 16,
    Abort_Error = 8,
    Finished = 2,
    Running = 1,
    Idle = 0
}

[Serializable]
public enum LogFileFormat : int
{
    Text = 0,
    Delimited = 1,
    Default = 1
}

[Serializable]
public enum LogFileMode : int
{
    LogSplitByTime = 2,
    LogSplitBySize = 1,
    LogMaxSize = 0
}

public enum MgrSuspendOps : int
{
    MachineTerminate = 4,
    MachineWake_ResumeSuspend = 3,
    MachineWake_ResumeAutomatic = 2,
    MachineSleep = 1,
    MachineNormal = 0
}

public enum ProfileStatus : int
{
    StaleOverdue = 11,
    Stale = 10,
    InitialComplete = 4,
    /// <summary>
    /// New, Modified and InitialPartial (1 to 3) all test below Running. Stale (10) and Current
    /// (100) both test above it.
    /// </summary>
    Running = InitialComplete,  // first completed run; ProfileSts < Running means never completed
    InitialPartial = 3,
    Modified = 2,
    New = 1,
    Invalid = 0,
    Current = 100,
    Good = Current              // set by every later completed run
}

[Serializable]
public enum QTraceLevel : int
{
    Max = 5,
    Verbose = 4,
    Info = 3,
    Warning = 2,
    Error = 1,
    Event = 0,
    /// <summary>
    /// Off and Event are both 0, so ToString on 0 gives only one of the two names.
    /// </summary>
    Off = 0
}

public enum SoundEvents : int
{
    /// <summary>
    /// nEvents (5) counts the events 0 to 4, so it can size an array indexed by them.
    /// </summary>
    nEvents = 5,
    BackupFinishError = 4,
    BackupFinishOk = 3,
    BackupStart = 2,
    AppExit = 1,
    AppLaunch = 0
}

public enum TSWebLinkT : int
{
    TSWL_Help_PurgeDlg = 10,
    TSWL_Help_Settings = 9,
    TSWL_Help_Menu = 8,
    TSWL_Buy = 7,
    TSWL_ViewKey = 6,
    TSWL_ViewHost = 5,
    TSWL_AcctMgt = 4,
    TSWL_Logout = 3,
    TSWL_Login = 2,
    TSWL_Register = 1,
    TSWL_NoChange = 0
}

public enum UpdateMgrStates : int
{
    /// <summary>
    /// The values are not in declaration order: Idle is 2, between UpdateRestart (1) and
    /// VersionInfoRequest (3).
    /// </summary>
    Idle = 2,
    BeginShutdown = 7,
    UpdateReady = 6,
    UpdateStarted = 5,
    UpdateGranted = 4,
    VersionInfoRequest = 3,
    UpdateRestart = 1,
    UpdatesOff = 0
}

public enum VersioningMethods : int
{
    /// <summary>
    /// 512 is a separate bit, clear of the values 0 to 2 below it.
    /// </summary>
    VMT_On = 512,
    VMT_OnChangedInterval = 2,
    VMT_OnChanged = 1,
    VMT_None = 0
}

public enum WizardSteps : int
{
    /// <summary>
    /// nSteps (5) counts Step0 to Step4.
    /// </summary>
    nSteps = 5,
    Step4 = 4,
    Step3 = 3,
    Step2 = 2,
    Step1 = 1,
    Step0 = 0
}
