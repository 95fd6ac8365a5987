/*
 * An exception type that holds an error code and a message, with or without an inner exception;
 * both constructors pass everything straight to MyAppException.
 */
using System;

/* ---------------------------------------------------------------- */

namespace App.Messaging
{
	internal class AppErrorException : MyAppException
	{
		public AppErrorException(int ErrCode, string ErrString, Exception pException) : base(ErrCode, ErrString, pException)
		{
		}

		public AppErrorException(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}
	}
}
