using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using App.Messaging;

/// <summary>
/// Log file and trace settings.
/// </summary>
[Serializable]
public class CLogSettings
{
	/// <summary>
	/// The reporting levels the settings dialog offers. Each sets TraceLevelCode to one of
	/// TraceLog's presets, except the trace level, which takes a level of its own.
	/// </summary>
	public static string[] m_ReportingLevels = { "Minimal", "Normal", "Detailed", "Trace" };

	public int LogFileMaxSizeMB;
	public LogFileFormat LogFormat;
	public LogFileMode LogMode;
	public int TracePulseModeCode;
	public string ReportingLevel;
	// One nibble per trace switch (see TraceLog.TraceLevel).
	public ulong TraceLevelCode;

	public CLogSettings()
	{
		LogFileMaxSizeMB = 8;
		LogFormat = LogFileFormat.Delimited;
		LogMode = LogFileMode.LogMaxSize;
		TracePulseModeCode = 0;
		ReportingLevel = m_ReportingLevels[1];
		TraceLevelCode = (ulong)TraceLog.DefaultTraceLevel;
	}

	[XmlIgnore]
	public long MaxLogFileSize
	{
		get { return (long)LogFileMaxSizeMB * 1000000; }
	}

	/// <summary>
	/// Ten log files' worth, as the trace listener keeps by default.
	/// </summary>
	[XmlIgnore]
	public long MaxLogArchiveSize
	{
		get { return MaxLogFileSize * 10; }
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool IsTraceReportingLevel(string pLevel)
	{
		return 0 == String.Compare(pLevel, m_ReportingLevels[3], true);
	}

	/// <summary>
	/// Sets the reporting level by name. The trace level takes CustomTraceLevel, or the detailed
	/// preset while none is given (0); an unknown name gives the normal preset.
	/// </summary>
	public void ChangeReportingLevel(string pLevel, ulong CustomTraceLevel)
	{
		int nIndex = Array.IndexOf(m_ReportingLevels, pLevel);
		switch (nIndex)
		{
		case 0:
			TraceLevelCode = (ulong)TraceLog.HalfTraceLevel;
			break;
		case 2:
			TraceLevelCode = (ulong)TraceLog.DoubleTraceLevel;
			break;
		case 3:
			TraceLevelCode = (CustomTraceLevel != 0) ? CustomTraceLevel : (ulong)TraceLog.DoubleTraceLevel;
			break;
		default:
			nIndex = 1;
			TraceLevelCode = (ulong)TraceLog.DefaultTraceLevel;
			break;
		}
		ReportingLevel = m_ReportingLevels[nIndex];
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool Equals(CLogSettings pOther)
	{
		return LogFileMaxSizeMB == pOther.LogFileMaxSizeMB
			&& LogFormat == pOther.LogFormat
			&& LogMode == pOther.LogMode
			&& TracePulseModeCode == pOther.TracePulseModeCode
			&& 0 == String.Compare(ReportingLevel, pOther.ReportingLevel, true)
			&& TraceLevelCode == pOther.TraceLevelCode;
	}
}
