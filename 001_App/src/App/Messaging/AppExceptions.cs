using System;

namespace App.Messaging
{
	/// <summary>
	/// Failure of an archive (zip or host file) operation; made without a code when the user
	/// cancels a progress callback.
	/// </summary>
	internal class ArchiveException : MyAppException
	{
		public ArchiveException() : base(MyAppException.SetWarning(3177), "Operation Canceled.")
		{
		}

		public ArchiveException(int ErrCode) : base(ErrCode, "Archive operation stopped.")
		{
		}

		public ArchiveException(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}
	}

	/// <summary>
	/// Failure of a call to the directory server.
	/// </summary>
	internal class ServiceException : MyAppException
	{
		public ServiceException(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}

		public ServiceException(int ErrCode, string ErrString, Exception pException) : base(ErrCode, ErrString, pException)
		{
		}
	}

	/// <summary>
	/// Ends a backup session.
	/// </summary>
	internal class BackupException : MyAppException
	{
		public BackupException(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}

		public BackupException(int ErrCode, string ErrString, Exception pException) : base(ErrCode, ErrString, pException)
		{
			Warning = (pException is MyAppException) && ((MyAppException)pException).Warning;
		}

		public BackupException(MyAppException pException) : this(pException.ErrorCode, pException.Message, pException)
		{
		}
	}

	/// <summary>
	/// A client's credentials were refused.
	/// </summary>
	internal class LogonFailure : MyAppException
	{
		public LogonFailure(int ErrCode, string ErrString) : base(ErrCode, ErrString)
		{
		}
	}
}
