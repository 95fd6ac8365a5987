/*
 * Marks an error as retryable when the base class already reports it as retryable, or when
 * CMath.InRange accepts its error code for bounds 4400 and 4449.
 */
using System;

namespace App.Messaging
{
	#region RetryableException
	internal class RetryableException : MyAppException
	{
		#region Constructors
		public RetryableException(int ErrCode, string ErrString, Exception pException)
			: base(ErrCode, ErrString, pException)
		{}

		public RetryableException(int ErrCode, string ErrString)
			: base(ErrCode, ErrString)
		{}
		#endregion

		public override bool IsRetryableError()
		{
			bool rc					= base.IsRetryableError();
			if (!rc)
				rc					= CMath.InRange(ErrorCode, 4400, 4449);
			return rc;
		}
	};
	#endregion
}
