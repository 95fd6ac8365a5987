using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using App.Messaging;

/// <summary>
/// Root of the program's exceptions: an error code and a message. Making one reports it: it is
/// written to the trace log, and shown in a message box when Dialog is asked for, so callers
/// construct it without throwing where they only report an error.
/// </summary>
public class MyAppException : Exception
{
	[Flags]
	public enum ExceptionNotificationType
	{
		Dialog	= 1,
		Log		= 2
	}

	// codes that SetWarning marked as warnings
	protected static Hashtable	warningCodes	= Hashtable.Synchronized(new Hashtable());

	protected int		errorCode;
	protected string	message;
	protected bool		warning;

	public MyAppException(int ErrCode, string ErrString)
		: this(ErrCode, ErrString, null, ExceptionNotificationType.Log, null)
	{
	}

	public MyAppException(int ErrCode, string ErrString, Exception pException)
		: this(ErrCode, ErrString, pException, ExceptionNotificationType.Log, null)
	{
	}

	public MyAppException(int ErrCode, string ErrString, [MarshalAs(UnmanagedType.U1)] bool LogIt)
		: this(ErrCode, ErrString, null, LogIt ? ExceptionNotificationType.Log : 0, null)
	{
	}

	public MyAppException(int ErrCode, string ErrString, Exception pException, ExceptionNotificationType Notify, string Caption)
		: base(ErrString, pException)
	{
		errorCode	= ErrCode;
		message		= ErrString;
		warning		= warningCodes.ContainsKey(ErrCode);

		if ((Notify & ExceptionNotificationType.Log) != 0)
		{
			TraceLog.WriteSwitch(TraceLog.AppSwitch, warning ? QTraceLevel.Warning : QTraceLevel.Error, "MyAppException: {0}", Dump());
		}
		if ((Notify & ExceptionNotificationType.Dialog) != 0)
		{
			string text = message;
			if (pException != null)
				text = string.Format("{0}\n\n{1}", message, pException.Message);
			MessageBox.Show(text, Caption, MessageBoxButtons.OK, warning ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Marks the code as a warning and returns it, to be passed as the error code.
	/// </summary>
	public static int SetWarning(int ErrCode)
	{
		warningCodes[ErrCode] = true;
		return ErrCode;
	}

	public int ErrorCode
	{
		get { return errorCode; }
	}

	public new string Message
	{
		get { return message; }
		set { message = value; }
	}

	public bool Warning
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get { return warning; }
		[param: MarshalAs(UnmanagedType.U1)]
		set { warning = value; }
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsWarning()
	{
		return warning;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public virtual bool IsRetryableError()
	{
		return false;
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("{0} {1}{2}: {3}", GetType().Name, errorCode, warning ? " (warning)" : "", message);
		if (InnerException != null)
			sb.AppendFormat(" <- {0}", DumpException(InnerException));
		return sb.ToString();
	}

	public static string DumpException(Exception e)
	{
		return DumpException(e, null);
	}

	/// <summary>
	/// Describes an exception and its inner ones; with the stack when the switch traces verbose.
	/// </summary>
	public static string DumpException(Exception e, QTraceSwitch qSwitch)
	{
		if (e == null)
			return string.Empty;
		string s;
		MyAppException aex = e as MyAppException;
		if (aex != null)
			s = aex.Dump();
		else
		{
			s = string.Format("{0}: {1}", e.GetType().Name, e.Message);
			if (e.InnerException != null)
				s += " <- " + DumpException(e.InnerException);
		}
		if (qSwitch != null && qSwitch.TraceVerbose && e.StackTrace != null)
			s += Environment.NewLine + e.StackTrace;
		return s;
	}
}
