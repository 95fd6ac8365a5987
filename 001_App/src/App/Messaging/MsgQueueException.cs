/*
 * Exception for message-queue failures, passing a numeric code, text and optional inner exception
 * to MyAppException.
 */
using System;

namespace App.Messaging
{
	internal class MsgQueueException : MyAppException
	{
		public MsgQueueException(int ErrCode, string ErrString, Exception pException)
			: base(ErrCode, ErrString, pException)
		{
		}

		public MsgQueueException(int ErrCode, string ErrString)
			: base(ErrCode, ErrString)
		{
		}
	}
}
