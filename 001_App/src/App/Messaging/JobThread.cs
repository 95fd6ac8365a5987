using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using ThreadRunStates = QThreading.ThreadRunStates;
using ThreadState = System.Threading.ThreadState;

namespace App.Messaging
{
	#region JobThread
	/// <summary>
	/// Note that this class does not derive from Thread or implement IThread.
	/// </summary>
	public abstract class JobThread
	{
		#region Member Variables
		protected AutoResetEvent	RunEvent;
		protected AutoResetEvent	DoneEvent;
		protected AutoResetEvent	CancelEvent;

		protected Object			StateLock;			// locking object
		protected Thread			Thread;				// thread
		protected String			ThreadName;      	

		protected volatile ThreadRunStates	RunState;		// thread run state

		protected CountdownTimer	StateTimer;
		protected bool				KillOnHaltTimeout;
		protected int				HaltTimeoutMsec;
		protected int				JobTimeoutPeriod;
		protected CountdownTimer	JobClock;

		protected DateTime			StartTime;

		uint						m_nTimeoutExceptionCode;
		uint						m_nHaltExceptionCode;
		MyAppException				m_aex;
		MyAppException				m_aexcheck;
		#endregion

		#region Abstract
		protected abstract void	JobHandler();
		#endregion

		#region Constructors
		/// <exception cref="OutOfMemoryException"/>
		public JobThread()
		{
			Initialize("QThread");
			// The worker waits on RunEvent from the start, so a job can be started as soon as
			// the derived constructor has set its fields.
			StartThread(new ThreadStart(RunThread), ThreadPriority.Normal);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets and sets the name of a thread
		/// </summary>
		[XmlIgnore()]
		public String Name
		{
			set
			{
				ThreadName	= value;
			}
			get { return ThreadName; }
		}

		[XmlIgnore()]
		public int JobTimeoutMsec
		{
			get{ return JobTimeoutPeriod;	}
			set{ JobTimeoutPeriod   = value; }
		}

		public uint TimeoutExceptionCode
		{
			set{ m_nTimeoutExceptionCode	= value;	}
		}

		[XmlIgnore()]
		public bool Ready
		{
			get
			{
				ThreadRunStates state = RunState;
				// Ready is true outside the RunRequest..Halted range, so it relies on the
				// ThreadRunStates values being ordered Startup, Idle, RunRequest, Run,
				// CancelRequest, HaltRequest, Halted.
				return !((state >= ThreadRunStates.RunRequest) && (state <= ThreadRunStates.Halted));
			}
		}

		[XmlIgnore()]
		public bool Halted
		{
			get{ return RunState >= ThreadRunStates.Halted; }
		}

		[XmlIgnore()]
		public bool HaltRequest
		{
			get{ return RunState >= ThreadRunStates.HaltRequest; }
		}


		[XmlIgnore()]
		public MyAppException Error
		{
			get		{ return m_aex;    }
			set			
			{
				m_aex		= value;
			}
		}

		[XmlIgnore()]
		public int	ErrorCode
		{
			get
			{ 
				if (m_aex != null)
					return m_aex.ErrorCode;
				return 0;
			}
		}

		protected bool CancelRequest
		{
			get
			{
				return (RunState >= ThreadRunStates.CancelRequest);
			}
		}

		protected CountdownTimer JobTimer
		{
			get{ return JobClock; }
		}
		#endregion

		#region Public member functions
		/// <summary>
		/// DEBUG AND ASSERT SUPPORT
		/// </summary>
		/// <returns>dump state information as string</returns>
		public string Describe()
		{
			StringBuilder str			= new StringBuilder(512);

			str.AppendFormat("QThread {0}", ThreadName);
			str.AppendFormat(" State:{0}", RunState);
			return str.ToString();
		}

		/// <summary>
		/// Issues the run request and optionally waits for the job to complete before returning.
		/// </summary>
		/// <exception cref="MyAppException" />
		public void RunJob(int exceptionCode, [MarshalAs(UnmanagedType.I1)] bool waitForCompletion)
		{
			StartJob2();
			if (waitForCompletion)
			{
				WaitForJobComplete2(exceptionCode);
			}
			if (ErrorCode != 0)
				throw TakeLastError();
		}

		/// <summary>
		/// Issues the run request, causing the thread state to change to RunRequest and 
		/// signaling the thread itself to start running.
		/// </summary>
		/// <exception cref="MyAppException">10001</exception>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool StartJob2()
		{
			if (Ready)
			{
				// make sure we are ready to run a job
				SetRunState(ThreadRunStates.RunRequest);
				// The job clock is restarted with each run request, so the timeout counts from
				// StartJob2 and not from when the worker begins.
				JobClock.SetPeriod(JobTimeoutPeriod, true);

				// Indicate our wait state
				DoneEvent.Reset();
				// Run Thread
				RunEvent.Set();
				return true;
			}
			throw new MyAppException(10001, String.Format("StartJob(): {0} not ready, state={1}", Name, GetStateName()) );
		}

		/// <summary>
		/// Issues the cancel request, causing the thread state to change to CancelRequest
		/// and signaling the thread itself to react on the new state.
		/// CheckRunning may be called on the thread (JobHandler context only) in order to
		/// sqeeze out of job state as soon as posible
		/// </summary>
		/// <exception cref="MyAppException">10064</exception>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool CancelJob2([MarshalAs(UnmanagedType.I1)] bool WaitForHalt)
		{
			bool rc						= true;
			ThreadRunStates	rusCurrent;

			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info, String.Format("QThread::CancelJob(): {0}", Name));
			// The returned state is CancelRequest only when the cancel was taken, so the wait
			// below is skipped when there was no job to cancel or the thread is already halting.
			rusCurrent					= SetRunState(ThreadRunStates.CancelRequest);

			CancelEvent.Set();

			if (WaitForHalt && (rusCurrent == ThreadRunStates.CancelRequest))
			{
				rc							= WaitForJobComplete2(0);
			}
			return rc;
		}

		/// <summary>
		/// Throws when the job was canceled or has timed out, optionally restarts the job timer.
		/// </summary>
		/// <exception cref="MyAppException" />
		/// <remarks>
		/// Used by worker thread.
		/// </remarks>
		public void CheckRunning([MarshalAs(UnmanagedType.I1)] bool restartTimer)
		{
			// A cancel or halt request is checked before the timeout, so a canceled job reports
			// m_nHaltExceptionCode even if its clock has also run out.
			if(CancelRequest)
                throw new ArchiveException((int)m_nHaltExceptionCode);
			if (JobTimer.Done)
				throw new MyAppException((int)m_nTimeoutExceptionCode, String.Format("Timeout waiting for {0}.", ThreadName) );
			if (restartTimer)
				ResetJobTimer();
		}

		[return:MarshalAs(UnmanagedType.I1)]
		public bool IsReady()
		{
			return WaitReady(0);
		}

		/// <summary>
		/// Checks whether the issued request has completed and reaps the job error once it has.
		/// </summary>
        /// <exception cref="MyAppException"></exception>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool WaitReady(int TimeoutExceptionCode)
		{
			bool	rc				= Ready;
			// Once the thread is Ready or Halted, the job error is reaped and thrown here. While
			// it is still busy, only an expired JobTimer with a nonzero code ends the wait.
			if (!Ready && !Halted)
			{
				// have not timed out and wait the same as waiting indefinately.
				if ((TimeoutExceptionCode != 0) && JobTimer.Done)
				{
					throw new MyAppException(TimeoutExceptionCode, String.Format("Timeout waiting for {0}.", ThreadName));
				}
			}
			else
				CloseJob2();
			return rc;
		}

		/// <summary>
		/// Reaps the error of the job, if any, and throws it.
		/// </summary>
		/// <exception cref="MyAppException" />
		public void CloseJob2()
		{
			if (ErrorCode != 0)
			{
				MyAppException aex		= TakeLastError();
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info, String.Format("QThread::CloseJob(): {0} throwing {1}.", Name, aex.Dump()));
				throw aex;
			}
		}

		/// <summary>
		/// Waits for pending job complete signal, OR the timeout value tro tranpire then signals the worker thread
		/// that we are waiting and then reaps job error..
		/// </summary>
		/// <param name="TimeoutExceptionCode"></param>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool WaitForJobComplete2(int TimeoutExceptionCode)
		{	
			bool rc;
			// This loops until DoneEvent is signaled or JobClock runs out. Each wait is bounded by
			// JobTimeoutPeriod, so the clock is checked at least once per period.
			while (true)
			{
				// Expected job completion signal received as quickly as possible
				rc = DoneEvent.WaitOne(JobTimeoutPeriod, false);
				if (!JobClock.Done)
				{
					if (rc)
					{
						break;
					}
					continue;
				}
				break;
			}
			
			// A timeout code of 0 means a timeout gives no exception here; the caller gets false,
			// and any job error is still reaped below.
			if (!rc && TimeoutExceptionCode != 0)
			{
				Debug.Assert(false, "QThread::WaitForJobComplete() timeout waiting for job to complete.");
				throw new MyAppException(TimeoutExceptionCode, String.Format("WaitForJobComplete(): {0} job timeout.", Name));
			}
			CloseJob2();

			return rc;
		}


		/// <summary>
		/// Pings the state of the task thread regularly to display percentage for complete.
		/// </summary>
		/// <exception cref="MyAppException"/>
		public void WaitWithProgress(QProgressInfo thdProgress, uint nTimeoutExceptionCode, bool fStopOnCancel )
		{
			while(true)
			{
				try
				{
					// A cancel on the progress side is passed on to this thread as a stop or a
					// cancel before it is rethrown to the caller.
					thdProgress.CheckCancel(true);
				}
				catch (ArchiveException)
				{
					if (fStopOnCancel)
						StopThread(false);
					else
						CancelJob2(false);

					// re-throw, used to stop on progress thread and let the task finalize.
					throw;
				}

				try
				{
					if (WaitReady((int)nTimeoutExceptionCode) || Halted)
					{
						if (fStopOnCancel)
							StopThread(false);
						break;
					}
				}
				catch (MyAppException)
				{
					// this job will be closed by caller, stop thread and re-throw
					if (fStopOnCancel)
						StopThread(false);
					throw;
				}
				// WaitReady() returns false since not ready and not halted.
				Thread.Sleep(50);
			}
		}


		/// <summary>
		/// Use this routine to issue a halt/exit instruction to a thread. Optionally waits for the
		/// thread to halt and kills it when it does not halt in time.
		/// </summary>
		/// <returns>thread state</returns>
		/// <remarks>NOTES: if waiting, the run request should also be issued then this halt request. CheckRunning
		///	through exception will also result.
		/// </remarks>
		public ThreadRunStates StopThread([MarshalAs(UnmanagedType.I1)] bool WaitForHalt)
		{
			if(!HaltRequest)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, String.Format("QThread::Stop(): Issuing halt request, {0} Wait:{1}", Describe(), WaitForHalt.ToString() ) );
				SetRunState(ThreadRunStates.HaltRequest);
				RunEvent.Set();
			}

			// if looking to wait for this thread to halt
			if (WaitForHalt && !Halted)
			{
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, String.Format("QThread::Stop(): wait for halt, {0} Wait:{1}", Describe(), WaitForHalt.ToString() ) );
				if (!Halted)
				while (StateTimer.TimeTranspiredMsec < HaltTimeoutMsec)
				{
					Thread.Sleep(5);
					if (Halted)
						break;
				}
				// if a thread is hung, then must abort!!!
				if (KillOnHaltTimeout && !Halted)
				{
					TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Warning, String.Format("QThread::Stop(): not halted. {0}", Describe() ) );
					KillThread();
				}
			}
			return RunState;
		}

		public MyAppException TakeLastError()
		{
			// This clears the stored error, so the same error is thrown only once. ErrorCode then
			// reads 0 until the worker sets a new one.
			m_aexcheck					= m_aex;
			Debug.Assert(m_aexcheck != null, "QThread::get_LastException()");
			m_aex						= null;
           
			return m_aexcheck;
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Protected member functions
		/// <summary>
		/// Does all the base class constructor initializations.
		/// </summary>
		/// <param name="pNameText">Text name is only used for debug aid.</param>
		/// <exception cref="OutOfMemoryException" />
		protected void Initialize(string pNameText)
		{
			StateLock					= new Object();

			
			RunEvent					= new AutoResetEvent(false);
			DoneEvent					= new AutoResetEvent(false);
			CancelEvent					= new AutoResetEvent(false);
			
			JobTimeoutPeriod			= 1000;
			// JobTimeoutPeriod defaults to 1000 ms, and the job clock is reset to the current
			// period on every StartJob2.
			JobClock					= new CountdownTimer((uint)JobTimeoutPeriod, false);
			m_nTimeoutExceptionCode = 0;
			// This code is thrown by CheckRunning on a cancel or halt; there is no setter for it.
			m_nHaltExceptionCode		= 500;
			m_aex					= null;
			m_aexcheck 				= null;
			ThreadName					= pNameText;
			RunState					= ThreadRunStates.Startup;

			StateTimer					= new CountdownTimer((double)30000);
			KillOnHaltTimeout			= true;
			HaltTimeoutMsec				= 30000;
		}

		/// <summary>
		/// Common worker thread startup.
		/// </summary>
		protected void StartThread(ThreadStart handler, ThreadPriority priority)
		{
			Thread						= new Thread(handler);
			Thread.Name					= ThreadName;
			Thread.IsBackground			= true;
			Thread.Priority				= priority;
			Thread.Start();
		}

		/// <summary>
		/// Worker loop: waits on RunEvent, runs JobHandler once per run request and signals
		/// DoneEvent, until a halt request ends it in the Halted state.
		/// </summary>
		protected void RunThread()
		{
			// Startup becomes Idle unless a run request came in before the thread ran.
			SetRunState(ThreadRunStates.Idle);
			try
			{
				while (!HaltRequest)
				{
					RunEvent.WaitOne();
					if (HaltRequest)
						break;

					// A job canceled before it started stays in CancelRequest and is not run; it
					// ends with the halt code that CheckRunning gives a canceled job.
					if (SetRunState(ThreadRunStates.Run) == ThreadRunStates.Run)
					{
						StartTime				= DateTime.Now;
						CancelEvent.Reset();
						try
						{
							JobHandler();
						}
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (MyAppException aex)
						{
							Error				= aex;
						}
						catch (Exception ex)
						{
							Error				= new MyAppException(10050, String.Format("QThread::RunThread() {0}", Name), ex);
						}
					}
					else if (RunState == ThreadRunStates.CancelRequest)
					{
						Error					= new ArchiveException((int)m_nHaltExceptionCode);
					}

					// Idle and the done signal change together under StateLock, so a StartJob2
					// that sees Idle resets DoneEvent only after this job's signal.
					Monitor.Enter(StateLock);
					SetRunState(ThreadRunStates.Idle);
					DoneEvent.Set();
					Monitor.Exit(StateLock);
				}
			}
			catch (ThreadAbortException)
			{
				// KillThread aborts a thread that does not halt in time.
			}
			finally
			{
				SetRunState(ThreadRunStates.Halted);
				DoneEvent.Set();
				TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QThread::RunThread(): {0} halted.", Name);
			}
		}

		protected string GetStateName()
		{
			switch (RunState)
			{
				case ThreadRunStates.Startup:			return "Startup";
				case ThreadRunStates.Idle:				return "Idle";
				case ThreadRunStates.RunRequest:			return "Run Request";
				case ThreadRunStates.Run:					return "Run";
				case ThreadRunStates.CancelRequest:		return "Cancel Request";
				case ThreadRunStates.HaltRequest:				return "Halt Request";
				case ThreadRunStates.Halted:				return "Halted";
				default:											return "Unknown!";
			}
		}

		/// <summary>
		/// States only move forward, except Run-&gt;Idle and CancelRequest-&gt;Idle. Any other
		/// backward request is ignored, so callers must use the returned state rather than assume
		/// the change took effect.
		/// </summary>
		protected ThreadRunStates SetRunState(ThreadRunStates NewState)
		{
			// Every accepted change restarts StateTimer, which StopThread uses to measure the halt
			// timeout from the moment the halt was requested.
			Monitor.Enter(StateLock);

			// For simplicity, the assumption is made that the destination thread can not 
			// move from Halted back to any other state
			if(NewState > RunState)
			{
				if (NewState != ThreadRunStates.CancelRequest)
				{
					RunState		= NewState;
					StateTimer.Restart();
				}
				else if (RunState > ThreadRunStates.Idle)
				{
					RunState = ThreadRunStates.CancelRequest;
					StateTimer.Restart();
				}
			}
			else if(NewState < RunState)
			{
				// the only way to move to an earlier state is Run->Idle or CancelRequest->Idle
				if ( (RunState == ThreadRunStates.Run && NewState == ThreadRunStates.Idle)
					|| (RunState == ThreadRunStates.CancelRequest && NewState == ThreadRunStates.Idle)
					)
				{
					RunState	= NewState;
					StateTimer.Restart();
				}
			}
			Monitor.Exit(StateLock);

			return RunState;
		}

		protected void ResetJobTimer()
		{
			JobClock.RestartNow();
		}

		protected bool IsHaltTimerDone()
		{
			return StateTimer.Done;
		}

		/// <summary>
		/// Last chance to end thread if detected not halted.
		/// </summary>
		protected void KillThread()
		{
			if (!Halted)
			{
				// The thread gets 250 ms more grace before its state is read. Threads that have
				// already stopped, been aborted, or never started are not aborted.
				Thread.Sleep(250);
				ThreadState ts		= Thread.ThreadState;
				if((ts & (ThreadState.Aborted | ThreadState.AbortRequested | ThreadState.Stopped | ThreadState.Unstarted )) == 0)
				{
					try
					{
                        TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info, "QThread::Kill(): aborting thread {0}. State:{1}", Describe(), ts);
						Thread.Abort();
					}
					catch (Exception e)
					{
                        TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QThread::Kill(): exception {0} {1}.", e.Message, Describe());
					}
				}
			}
		}
		#endregion
	}
	#endregion
	#region TaskThread
	/// <summary>
	/// A simple task runner
	/// </summary>
	class TaskThread : JobThread
	{
		public delegate int TaskMethod();

		protected TaskMethod	CurrentTask;
		/// <summary>
		/// Determines whether JobHandler stops after the first task call or loops until the task returns an error code.
		/// </summary>
		protected bool			RunOnce;

		/// <summary>
		/// Starts the task at once; it runs again and again until a halt request or a nonzero
		/// result.
		/// </summary>
		public TaskThread(string pName, TaskMethod pTaskFunction)
		{
			Name					= pName;
			SetTask(pTaskFunction, false);
		}

		protected void SetTask(TaskMethod pTaskFunction, bool runOnce)
		{
			CurrentTask				= pTaskFunction;

			RunOnce					= runOnce;

			// The task must be assigned before StartJob2, or the worker could run with the
			// previous task. StartJob2 throws 10001 if a job is still active.
			this.StartJob2();
		}

		protected override void JobHandler()
		{
			int		exceptionCode						= 0;
			try
			{
				// This loop stops on a halt request or a nonzero task result. With RunOnce set,
				// the task is called at most once.
				while(RunState < ThreadRunStates.HaltRequest && exceptionCode == 0)
				{
					// Perform the the task
					if(CurrentTask != null)
						exceptionCode					= CurrentTask();

					if(RunOnce)		
						break;
				}
				if (exceptionCode != 0)
					Error						= new MyAppException(exceptionCode, String.Format("QTaskThread::JobHandler() {0}", Name));
			}
			catch(MyAppException mex)
			{
				Error							= mex;
			}
			catch (ThreadAbortException)
			{}
			catch(Exception ex)
			{
				// Unexpected exceptions are wrapped in code 10050, so ErrorCode is nonzero and
				// callers reap them like any job error.
				Error							= new MyAppException(10050, String.Format("QTaskThread::JobHandler() {0}", Name), ex);
			}

			TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "QTaskThread::JobHandler(): {0} Exit.", Name);
		}

		public void Dispose2()
		{
			GC.SuppressFinalize(this);
		}
	} // TaskThread
	#endregion
	#region ThreadHelper
	/// <summary>
	/// Contains "extension" code common to multiple JobThread objects,
	/// which are not part of the base.
	/// </summary>
	class ThreadHelper
	{
		/// <summary>
		/// Aborts the parameter thread
		/// </summary>
		/// <param name="trs">Current state</param>
		[return: MarshalAs(UnmanagedType.I1)]
		public static bool AbortThread(ThreadRunStates trs, Thread pTheThread)
		{
			Debug.Assert(pTheThread != null, "CThreading::ThreadAbort()");
			bool		fAborted		= false;

			// Only an unhalted, live thread is aborted. The result is true once an abort was
			// attempted, even if Abort then threw.
			if(pTheThread != null && trs != ThreadRunStates.Halted)
			{
				Thread.Sleep(250);
				ThreadState ts			= pTheThread.ThreadState;
				if((ts & (ThreadState.Aborted | ThreadState.AbortRequested | ThreadState.Stopped | ThreadState.Unstarted )) == 0)
				{
					try
					{
						TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Info, "CThreading::ThreadAbort(): aborting thread {0}", pTheThread.Name);
						fAborted		= true;
						pTheThread.Abort();
						TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "CThreading::ThreadAbort(): thread abort issued for {0}", pTheThread.Name);
					}
					catch(Exception e)
					{
                        TraceLog.WriteSwitch(TraceLog.UtilSwitch, QTraceLevel.Verbose, "CThreading::ThreadAbort(): ignoring abort exception {0}.", e.Message);
					}
				}
			}
			return fAborted;
		}
	}
	#endregion
}
