/*
 * Carries a new JobStatus, stamped with the local time at construction.
 */
using System;

public class JobStatusEventArgs : EventArgs
{
	public QDateTime m_pEventTime;
	public JobStatus m_pJobStatus;

	public JobStatusEventArgs() 
	{
		m_pJobStatus = new JobStatus();
		DateTime DT = DateTime.Now;
		m_pEventTime = new QDateTime(DT);
	}
} // End class JobStatusEventArgs
