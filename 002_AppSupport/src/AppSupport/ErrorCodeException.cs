namespace AppSupport 
{
	/// <summary>
	/// Adds no state; the code and message go unchanged to MyAppException.
	/// </summary>
	internal class ErrorCodeException : MyAppException 
	{
		/// <param name="ErrCode">int of the Error Code</param>
		/// <param name="ErrString">string of the Error Code Message</param>
		public ErrorCodeException(int ErrCode, string ErrString)
			: base(ErrCode, ErrString)
		{
		}
	}
}
