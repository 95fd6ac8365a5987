/*
 * Unsafe callback delegate and flags whose values match the Win32 ES_ execution-state constants.
 */
namespace Win32Call
{
	internal unsafe delegate void CallBack(void* context, uint lowValue, uint highValue);

	internal enum ThreadExecStates : int {
		EXECSTATE_SYSTEM_REQUIRED   = 0x00000001,     
		EXECSTATE_DISPLAY_REQUIRED  = 0x00000002,    
		EXECSTATE_USER_PRESENT      = 0x00000004,      
		/// <summary>
		/// unchecked is required because 0x80000000 exceeds int.MaxValue; the member becomes
		/// int.MinValue.
		/// </summary>
		EXECSTATE_CONTINUOUS        = unchecked((int) 0x80000000)
	};
}
