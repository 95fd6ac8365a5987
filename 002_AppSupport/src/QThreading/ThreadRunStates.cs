/*
 * Thread run states with explicit values, so reordering lines keeps them.
 */
namespace QThreading
{
    public enum ThreadRunStates
    {
        Startup = 0,
        Idle = 1,
        RunRequest = 2,
        Run = 3,
        CancelRequest = 4,
        HaltRequest = 5,
        Halted = 6
    }
}
