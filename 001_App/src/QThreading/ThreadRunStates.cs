namespace QThreading
{
    /// <summary>
    /// Request states sit between the stable states they lead to; Startup is 0, so it is the
    /// default.
    /// </summary>
    public enum ThreadRunStates
    {
        Idle = 1,
        Halted = 6,
        HaltRequest = 5,
        CancelRequest = 4,
        Run = 3,
        RunRequest = 2,
        Startup = 0,
    }
}
