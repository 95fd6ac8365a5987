namespace QThreading
{
    /// <summary>
    /// Request states sit between the stable states they lead to; Startup is 0, so it is the
    /// default. The other names are aliases the callers compare against: a thread is started
    /// past NotStarted, may still send up to Stop, and is done from Halted (Finished,
    /// HaltComplete, SafeToKill) on.
    /// </summary>
    public enum ThreadRunStates
    {
        Idle = 1,
        Halted = 6,
        Finished = Halted,
        HaltComplete = Halted,
        SafeToKill = Halted,
        HaltRequest = 5,
        CancelRequest = 4,
        Stop = CancelRequest,
        Run = 3,
        RunRequest = 2,
        Startup = 0,
        NotStarted = Startup,
    }
}
