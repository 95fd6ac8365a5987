/*
 * Flags matching the Win32 SetThreadExecutionState values, combinable with bitwise OR.
 */
namespace Win32Call
{
    internal enum ThreadExecStates
    {
        /// <summary>
        /// -2147483648 is the top bit, 0x80000000, written as a signed int.
        /// </summary>
        EXECSTATE_CONTINUOUS = -2147483648,
        EXECSTATE_USER_PRESENT = 4,
        EXECSTATE_DISPLAY_REQUIRED = 2,
        EXECSTATE_SYSTEM_REQUIRED = 1
    }
}
