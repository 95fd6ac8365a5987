/*
 * Serializable enums selecting log file mode, format and trace level.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public enum LogFileMode
{
    LogMaxSize,
    LogSplitBySize,
    LogSplitByTime
};

[Serializable]
public enum LogFileFormat
{
    Default,
    Text = Default,
    Delimited
};

[Serializable]
public enum QTraceLevel
{
    /// <summary>
    /// Off and Event share 0, so Error is 1 and Max is 5.
    /// </summary>
    Off = 0,
    Event = 0,
    Error,
    Warning,
    Info,
    Verbose,
    Max
};
