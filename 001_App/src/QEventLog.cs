using System;
using System.Diagnostics;
using App.Messaging;

/*
	Interface to System.Diagnostics.EventLog class. 
	Entries are optionally mirrored to a trace switch:
		Error   -> QTraceLevel.Error
		Warning -> QTraceLevel.Warning
		other   -> QTraceLevel.Info
*/

public class QEventLog
{
	/// <summary>
	/// Purge is 16 and Restore is 16+2, so the value 16 is shared as a flag bit.
	/// </summary>
	public enum QEventCategory
	{
		QEC_App = 1, 
		QEC_Backup = 2, 
		QEC_Restore = (16 + 2),
		QEC_Purge = 16
	} // End QEventCategory

	protected static String DefaultLogName = "Application";
	protected static String sourceName = null;
	protected QTraceSwitch traceSwitch;
	protected static EventLog eventLog = null;

	/// <summary>
	/// Runs only once per process; later source names are ignored. Creating a source may need
	/// administrator rights and throws otherwise.
	/// </summary>
	public static void Initialize(String pEventSrcName	)
	{
		if( sourceName == null )
		{
			sourceName = pEventSrcName;

			if (!EventLog.SourceExists(pEventSrcName))
			{
				EventLog.CreateEventSource(sourceName, DefaultLogName);
			}

			eventLog = new EventLog(DefaultLogName);
			eventLog.Source = sourceName;

		}
	}	// End Initialize()

	public QEventLog(String pEventSrcName, QTraceSwitch pTraceSwitch	)
	{
		Initialize(pEventSrcName);
		traceSwitch = pTraceSwitch;
	}	// End QEventLog()

	public QEventLog(String pEventSrcName	)
	{
		Initialize(pEventSrcName);
		traceSwitch = null;
	}	// End QEventLog()

	public void LogEvent(EventLogEntryType EventType, Int32 Category, Int32 EventId, String pMsg)
	{
		// additionally log message to Trace Log if the trace switch value is not null.
		QTraceLevel TraceLevel;

	    // Write to event log, if error log and continue...!
		try
		{
			// Category is cast to short, so values above 32767 wrap around.
			eventLog.WriteEntry(pMsg, EventType, EventId, (short)Category);
		}
		catch (Exception E)
        {
			// A write failure is wrapped in a warning and does not stop the trace write below.
			new MyAppException( MyAppException.SetWarning( 11101 ), "QEventLog::LogEvent()", E );
		}

		// The message is mirrored to trace only when a trace switch was given.
		if (traceSwitch != null)
		{
			// Use event type to map to appropriate trace level...
			switch (EventType)
			{
				case EventLogEntryType.Error:
					TraceLevel = QTraceLevel.Error;
					break;
				case EventLogEntryType.Warning:
					TraceLevel = QTraceLevel.Warning;
					break;
				default:
					TraceLevel = QTraceLevel.Info;
					break;
			} // End switch (== EventType)

			TraceLog.WriteSwitch(traceSwitch, TraceLevel, String.Format("Event Category:{0} Id:{1} {2}", Category.ToString(), EventId.ToString(), pMsg)); 
		}
	}	// End LogEvent()

	public void LogInfoEvent(Int32 Category, Int32 EventId, String pMsg)
	{
		LogEvent(EventLogEntryType.Information, Category, EventId, pMsg);
	}	// End LogInfoEvent()

	public void LogWarningEvent(Int32 Category, Int32 EventId, String pMsg)
	{
		LogEvent(EventLogEntryType.Warning, Category, EventId, pMsg);
	}	// End LogWarningEvent()

	public void LogErrorEvent(Int32 Category, Int32 EventId, String pMsg)
	{
		LogEvent(EventLogEntryType.Error, Category, EventId, pMsg);
	}	// End LogErrorEvent

} // End class QEventLog
