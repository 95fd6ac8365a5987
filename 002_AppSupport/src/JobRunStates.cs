/*
 * Job run states as bit flags that can be combined.
 */
using System;

[Flags]
public enum JobRunStates
{
    /// <summary>
    /// Idle is 0, so HasFlag(Idle) is true for every value.
    /// </summary>
    Idle = 0,
    Running = 1,
    Finished = 2,

    Abort_Error = 8,
    CanceledUser = 16,
    CanceledSuspend = 32,
    CanceledDisable = 64
}
