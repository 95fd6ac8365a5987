using System;
using System.Threading;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;


namespace App.Messaging
{
	internal class FileTraceListener : TraceListener
	{
		private static object syncRoot = new object();

		private bool testMode = false; // true if testing

		private bool notReentered = true;		// re-entrancy flag
		private string logFileName;
		private bool logCallerInfo = false;
		private System.IO.FileStream logStream;
		// properties
		private long maxLogSize;			// max log size
		private int  truncateSlack;			// adjust for fixup
		private bool timestampHi = false;
		private LogFileFormat logFormat = LogFileFormat.Delimited;
		private LogFileMode  logMode = LogFileMode.LogMaxSize;
		private long maxArchiveSize;			// max archive size

		// pLogFileName expects a full path name
		public FileTraceListener(string pLogFileName)
		{
			logFileName = pLogFileName;
			this.timestampHi = false;
			this.LogFileSize = 8000000;
			this.LogFileArchiveSize = this.LogFileSize * 10;
            OpenTraceFile();
		}

		public override void  Fail(string Msg)
		{
			TraceLog.Assert(false);
			base.Fail(Msg);
		}

		public override void  Write(string Str)
		{
            int iFail = 0;
            if (logFormat == LogFileFormat.Delimited)
            {
                WriteLocked(String.Format("{0}", GetTimestamp()));
            }
            else
            {
                WriteLocked(String.Format("{0} ", GetTimestamp()));
            }

            if (String.Compare(Str, "Fail: ") == 0)
            {
                iFail = 1;
            }

            if (this.logCallerInfo)
            {
                // log the position in the heirarchy where this Write call was made
                WriteLocked(GetCallerInfo(iFail));
            }

            WriteLocked(Str);
		}

        public override void  WriteLine(string Str)
		{
			this.Write(Str);
			WriteLocked("\r\n");
		}

		public bool TimestampResolutionHi
		{
            [param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.timestampHi = value;
			}
		} // TimestampResolution

		public bool TestMode
		{
            [param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.testMode = value;
			}
		} // TestMode

		// value that can be set to determine logfile behavior
		public LogFileFormat LogFormat
		{
			set 
			{
				this.logFormat = value;
			}
		}

		// value that can be set to determine logfile behavior
		public LogFileMode LogMode
		{
			set 
			{
				this.logMode = value;
			}
		}

		// initialized with the current log file size so we don't waste time querying with OS all the time
		public long LogFileSize
		{
			get
			{
				return maxLogSize;
			}
			set 
			{
				maxLogSize = value;
				truncateSlack = (int)(maxLogSize * .25);
			}
		}

        public long LogFileArchiveSize
        {
            get
            {
                return maxArchiveSize;
            }
            set
            {
                maxArchiveSize = value;
            }
        }

        private void OpenTraceFile()
        {
            logStream = new System.IO.FileStream(
                logFileName,
                FileMode.Append,
                FileAccess.Write,
                FileShare.Read,
                8096);
        } // OpenTraceFile

        private string GetTimestamp()
        {
            System.DateTime now = System.DateTime.Now;

            string str;
            if (this.timestampHi)
            {
                str = now.ToString("MM/dd/yy HH:mm:ss:ff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }
            else
            {
                str = now.ToString("MM/dd/yy HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            }

            return str;
        }

        private string GetCallerInfo(int fail)
        {
            string str = string.Empty;
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(4, true);

            {
                int Nxt;
                for (Nxt = 0; Nxt < st.FrameCount; Nxt++)
                {
                    System.Diagnostics.StackFrame sf = st.GetFrame(Nxt);
                    string funcName = sf.GetMethod().ToString(); funcName = funcName;
                    string filename = System.IO.Path.GetFileNameWithoutExtension(sf.GetFileName()); filename = filename + ":";
                    string FullStackTrace = st.ToString(); FullStackTrace = FullStackTrace;
                    int LineNumber = sf.GetFileLineNumber(); LineNumber.ToString();
                    str = filename;
                    if (fail == 1)
                    {
                        str = str + FullStackTrace;
                    }
                }
            }

            return str;
        }

        private void WriteToFile(string str)
        {
            UTF8Encoding encodedStr = new UTF8Encoding(true);

            byte[] myByteArray = encodedStr.GetBytes(str);

            if (null != logStream)
            {
                logStream.Write(myByteArray, 0, myByteArray.Length);
                logStream.Flush();
            }
        }

        // critical region
        private void WriteLocked(string str)
        {
            // we don't use try blocks inside the critsec because this is a low-level routine that
            // many functions use, they'll catch exceptions and handle as neccessary
            if (null != logStream && this.notReentered)
            {
                try
                {
                    Monitor.Enter(syncRoot);
                    notReentered = false;

                    WriteToFile(str);

                    //Check Log File size
                    long len = logStream.Length;
                    if (LogFileMode.LogSplitBySize != this.logMode)
                    {
                        if (len > this.truncateSlack + this.maxLogSize)
                        {
                            TruncateLog();
                        }
                    }
                    else
                    {
                        if (len > this.maxLogSize)
                        {
                            SplitLog();
                        }
                    }
                }
                catch
                {
                    // just eat any errors
                }
                finally
                {
                    notReentered = true;
                    Monitor.Exit(syncRoot);
                }
            }
        }

        // truncate log at the top, leaving only the most recent max log size
        private void TruncateLog()
        {
            try
            {
                string tmpFName = Path.GetTempFileName();

                if (testMode) WriteToFile(string.Format("<Truncating Log, Tmp={0}>\r\n", tmpFName));

                //Open the temporary file
                byte[] buf;
                System.IO.FileStream fs = System.IO.File.Open(tmpFName, FileMode.Open, FileAccess.Write, FileShare.None);

                long pos = this.logStream.Length - this.maxLogSize;
                this.logStream.Close();
                this.logStream = null;
                this.logStream = new FileStream(
                    logFileName,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    32768);

                this.logStream.Seek(pos, System.IO.SeekOrigin.Begin);

                buf = new byte[32768];

                int nRead;
                while (true)
                {
                    nRead = logStream.Read(buf, 0, buf.Length);
                    if (0 >= nRead)
                        break;
                    fs.Write(buf, 0, nRead);
                }

                fs.Close();
                this.logStream.Close();
                this.logStream = null;
                try
                {
                    System.IO.File.Delete(logFileName);
                    System.IO.File.Move(tmpFName, logFileName);
                }
                catch
                {
                }

                OpenTraceFile();
            }
            catch
            {
            }
        }

		//split and save the current logfile
		private void SplitLog()
		{
			try
			{
				string fulPath = CPath.GetPath(logFileName);

				// save in 'Logs' directory
				fulPath = CPath.AppendPath(fulPath, "Logs\\");

				System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
				sb.Append(fulPath);
				sb.Append(CPath.GetFileNameNoExt(logFileName));

				System.DateTime currTime = System.DateTime.Now;
				int day = currTime.Day;
				int month = currTime.Month;
				int year = currTime.Year;

				string strDate = string.Format("_{0}_{1}_{2}", 
                    year.ToString(), 
                    month.ToString("D2"), 
                    day.ToString("D2"));

				sb.Append(strDate);
				sb.Append((Path.GetExtension(logFileName)));

				string strFName = sb.ToString();

				string strTime = string.Format("{0}_{1}",
					CPath.GetFileNameNoExt(strFName),
                    currTime.ToString("HHmm", System.Globalization.DateTimeFormatInfo.InvariantInfo));
				strFName = string.Format("{0}{1}{2}", fulPath, strTime, 
                    Path.GetExtension(logFileName));

                if (testMode) WriteToFile(string.Format("<Splitting Log to {0}>\r\n", strFName));

                this.logStream.Close();
                this.logStream = null;
                FileIoManager.MoveFile(logFileName, strFName);

                OpenTraceFile();

                CheckArchiveSize();
			}
			catch
			{
			}
		}

		// ensure archive directory is below the max limit
		private void CheckArchiveSize()
		{
			try
			{
				string strPath = CPath.GetPath(logFileName);

				// search 'Logs' directory
				strPath = CPath.AppendPath(strPath, "Logs");

				System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(strPath);

				System.IO.FileSystemInfo[] fii = di.GetFileSystemInfos();
				fii = fii;

				System.Array.Sort(fii, new LastWriteTimeComparer());

				long lSum = 0;
                bool Delete = false;

				// delete the files once the summed size exceeds the archive limit
				for(int i = 0; i < fii.Length; i++) 
				{
					System.IO.FileSystemInfo fi = fii[i];

					if(!(fi is System.IO.DirectoryInfo)) 
					{
						if(fi is System.IO.FileInfo) 
						{
							System.IO.FileInfo tempFI = (System.IO.FileInfo)fi;
							lSum = lSum + ((System.IO.FileInfo)fi).Length;

                            if(lSum > LogFileArchiveSize)
                            {
                                Delete = true;
                            }
                            else if(!Delete)
                                continue;
                            
							((System.IO.FileInfo)fi).Delete();
						}
					}
				}
			}
			catch
			{
			}
		} // CheckArchiveSize

        public void Destruct()
        {
            GC.SuppressFinalize(this);
        }
    };
}


public class QTraceSwitch : TraceSwitch
{
	protected QTraceLevel currentLevel = QTraceLevel.Event;
	protected QTraceLevel pulseLevel = QTraceLevel.Event;
	protected PulseTimer pulseTimer = null;

	public static string GetLevelStr(QTraceLevel Level)
	{
		string str = string.Empty;

		switch(Level)
		{
			case QTraceLevel.Event:
				str = "Event";
				break;
			case QTraceLevel.Error:
				str = "Error";
				break;
			case QTraceLevel.Warning:
				str = "Warning";
				break;
			case QTraceLevel.Info:
				str = "Info";
				break;
			case QTraceLevel.Verbose:
				str = "Verbose";
				break;
			case QTraceLevel.Max:
				str = "Max";
                break;
            default:
                break;
		}
		return str.PadRight(7);
	}

	public QTraceSwitch(string pDisplayName, string pDesc) : base(pDisplayName, pDesc)
	{
	}

	public int Compare(QTraceLevel Threshold)
	{
		return ((int)this.Level - (int)Threshold);
	}

    [return:MarshalAs(UnmanagedType.U1)]
	public bool TraceEnb(QTraceLevel Threshold)
	{
		if(Compare(Threshold) < 0) return false;
		return true;
	}

	public QTraceLevel Level
	{
		get
		{
			QTraceLevel qLevel = this.currentLevel;
			if(this.pulseTimer != null) 
			{
				if(this.pulseTimer.Pulse) 
				{
					// in pulse mode
					qLevel = this.pulseLevel;
				}
			}
			return qLevel;
		}
		set
		{
			this.currentLevel = value;
			this.pulseLevel = (QTraceLevel)Math.Max((int)value + 1, (int)QTraceLevel.Max);
		}
	}

	public bool TraceError
	{
        [return:MarshalAs(UnmanagedType.U1)]
		get
		{
			if((int)this.currentLevel < (int)QTraceLevel.Error) return false;
			return true;
		}
	}

    public bool TraceWarning
	{
        [return:MarshalAs(UnmanagedType.U1)]
		get
		{
			if((int)this.currentLevel < (int)QTraceLevel.Warning) return false;
			return true;
		}
	}

	public bool TraceInfo
	{
        [return:MarshalAs(UnmanagedType.U1)]
		get
		{
			if((int)this.currentLevel < (int)QTraceLevel.Info) return false;
			return true;
		}
	}

    public bool TraceVerbose
	{
        [return:MarshalAs(UnmanagedType.U1)]
		get
		{
			if((int)this.currentLevel < (int)QTraceLevel.Verbose) return false;
			return true;
		}
	}

    public bool TraceMax
	{
        [return:MarshalAs(UnmanagedType.U1)]
		get
		{
			if((int)this.currentLevel < (int)QTraceLevel.Max) return false;
			return true;
		}
	}

	public QTraceLevel Level2
	{
		set
		{
			this.pulseLevel = value;
		}
	}

	public PulseTimer Timer
	{
		set
		{
			this.pulseTimer = value;
		}
	}
}
