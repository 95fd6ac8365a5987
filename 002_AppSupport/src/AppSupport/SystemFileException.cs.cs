namespace AppSupport
{
	/// <summary>
	/// Adds no state; the code and message go unchanged to ErrorCodeException.
	/// </summary>
	internal class ErrorCodeDetailException : ErrorCodeException
	{
		/// <param name="ErrCode">int of the Error Code</param>
		/// <param name="ErrString">string of the Error Code Message</param>
		public ErrorCodeDetailException(int ErrCode, string ErrString)
			: base(ErrCode, ErrString)
		{
		}
	}
}
