namespace QThreading
{
	using System;
	using System.Diagnostics;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using QUtils;
	using AppSupport;
	using App.Messaging;

	#region public abstract class QThread
	/// <summary>
	/// Base for a background job runner; subclasses do the work in JobHandler and run it on the
	/// thread from StartWorkerThread. States only move forward, except the Run or CancelRequest to
	/// Idle step in TransitionState.
	/// </summary>
	public abstract class QThread
	{
		// In-Use data
		protected AutoResetEvent startSignal;
		protected AutoResetEvent completeSignal;
		protected object stateLock;
		protected volatile ThreadRunStates runState;
		protected Thread workerThread;
		protected bool abortOnTimeout;


		// Thread name and Timeout are important and need to be exposed to user ...
		protected string threadName;
		[XmlIgnore] public string Name
		{
			get	{ return threadName; }
			set { threadName = value; }
		}
		private int m_ThreadTimeoutMsec;
		[XmlIgnore] public int JobTimeoutMsec
		{
			get	{ return m_ThreadTimeoutMsec; }
			set { m_ThreadTimeoutMsec = value; }
		}

		private CountdownTimer m_JobCompleteDelay;	// this is complex ...

		//
		// Just Be Careful:  Ready status depends on two things, and this could lead to confusion;
		// first, the thread may be executing the job anyway, so setting Ready will have no effect;
		// And often, Ready has been cleared during the operation.
		//
		[XmlIgnore] public bool Ready
		{
			get
			{
				// Not ready from RunRequest through Halted, ready outside that range, so Startup
				// and Idle count as ready.
				if ( runState >= ThreadRunStates.RunRequest && runState <= ThreadRunStates.Halted )
					return false;	// if it's running or about to be, we're not ready ... if it's done, we're ready (based on client request
				else
					return true;
			}
		}

		// Thread errors and exceptions are kept here
		// and re-thrown by CheckForError
		private MyAppException m_ExceptionHandler;
		[XmlIgnore] public MyAppException Error { set { m_ExceptionHandler=value; } }
		[XmlIgnore] public int ErrorCode { get	{ return m_ExceptionHandler!=null ? m_ExceptionHandler.ErrorCode : 0; } }
		private MyAppException m_ReadyException;
		[XmlIgnore] public MyAppException LastException
		{
			get
			{
				// Reading this property clears the stored error, so a second read returns null and
				// trips the assert.
				m_ReadyException = m_ExceptionHandler;
				System.Diagnostics.Debug.Assert( m_ExceptionHandler!=null, StringTable.DecodeText5764Len56() );
				m_ExceptionHandler = null;
				return m_ReadyException;
			}
		}

		protected bool CancelRequest
		{ get { return runState >= ThreadRunStates.CancelRequest; } }
		protected bool HaltRequest
		{ get { return runState >= ThreadRunStates.HaltRequest; } }


		// Methods must be implemented in derived classes
		protected abstract void JobHandler();

		public QThread()
		{
			InitializeState( StringTable.DecodeText0Len14() );
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool StartJob()		// start the job of executing this thread ....
		{
			// A second StartJob before the job leaves the busy range throws instead of queuing
			// another run.
			if ( Ready )
			{
				TransitionState( ThreadRunStates.RunRequest );

				// Reset before Set so a completion left over from the last run cannot satisfy the
				// next wait.
				completeSignal.Reset();
				startSignal.Set();
				return true;
			}
			else
				throw new MyAppException( 3023, String.Format( StringTable.DecodeText472Len72(), Name, GetStateMessage() ) );
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool CancelJob( [MarshalAs(UnmanagedType.U1)] bool WaitForHalt )
		{
			bool	fRet = true;

			TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, String.Format( StringTable.DecodeText12912Len50(), Name ) );
			// CancelRequest is ignored while Startup or Idle, so the returned state tells whether
			// a cancel actually took.
			ThreadRunStates State = TransitionState( ThreadRunStates.CancelRequest );

			// Bit of advanced programming here:
			// We can make this call synchronous, in case user just DOESN'T care and just wants the job to go away.
			if ( WaitForHalt && State == ThreadRunStates.CancelRequest )
				fRet = WaitForJobComplete(0);

			return fRet;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsJobComplete()
		{
			bool	Ret = Ready;	// so let's try this w/ property on the fly
			if ( Ready )
				CheckForError();

			return Ret;
		}

		/// <summary>
		/// Waits for job to complete, based on member Timeout, but can override
		/// </summary>
		/// <param name="TimeoutExceptionCode">pass 0 to turn off</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool WaitForJobComplete( int TimeoutExceptionCode )
		{
			bool	fRetVal = false;
			do
			{
				// Each wait is one JobTimeoutMsec slice; the loop ends on the signal or when the
				// delay timer, which ResetTimer restarts, is done.
				fRetVal = completeSignal.WaitOne( m_ThreadTimeoutMsec, false );
				if ( m_JobCompleteDelay.Done )
					break;
			} while ( !fRetVal );

			// A zero code returns false on timeout instead of throwing.
			if ( !fRetVal && TimeoutExceptionCode != 0 )		// couldn't complete...
			{
				Debug.Assert(false, StringTable.DecodeText9676Len132() );
				throw new MyAppException(TimeoutExceptionCode, String.Format( StringTable.DecodeText5022Len76(), Name ));
			}

			// Runs even after a timeout, so a stored job error is thrown ahead of the false
			// result.
			CheckForError();	// check ready first, woudl have thrown (sync), can also test asynchronously
			return fRetVal;		// if true, finished completly -- ready...
		}

		/// <summary>
		/// called to hard-stop my thred (long wait times...)
		/// </summary>
		/// <returns>current state</returns>
		public ThreadRunStates Stop( [MarshalAs(UnmanagedType.U1)] bool WaitForHalt )
		{
			// Halt outranks every earlier state, so a second Stop does nothing and just returns
			// the current state.
			if ( !HaltRequest )		// no repeats...
			{
				// (change thread state before setting event...)
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, String.Format( StringTable.DecodeText13740Len40(), Name ) );

				// The state must change before the start event is set, so the woken worker sees
				// the halt request.
				TransitionState( ThreadRunStates.HaltRequest );
				startSignal.Set();

				if ( WaitForHalt )
				{
					// Waits at most about 6000 ms, polling every 2 ms, for the worker to reach
					// Halted.
					CountdownTimer	SyncTimer = new CountdownTimer( 6000d );
					//
					// Work heare:  We don't want to wait "too long," but
					// want to wait till we get halted.  If you think
					// it's taking too long, take a look at your Runthread() handler
					// and see what the heck is going on in there ...
					//
					if ( !SyncTimer.Done )
					{
						while( (int)runState < (int)ThreadRunStates.Halted )
						{
							System.Threading.Thread.Sleep(2);	// this is enough for 2 task switches...
							if ( SyncTimer.Done )
								break;
						}
					}

					Debug.Assert( runState == ThreadRunStates.Halted, String.Format( StringTable.DecodeText384Len88(), Name ) );

					// With abortOnTimeout, a worker that has not reached Halted in time is
					// aborted.
					if ( abortOnTimeout )
						ThreadAbortHelper.TryAbortThread( runState, workerThread );
				}
			}

			return runState;
		}

		// called internally only, to catch errors and re-throw here...
		protected void CheckForError()
		{
			// Only meant to be called once the job is no longer in the busy range.
			Debug.Assert( Ready, String.Format( StringTable.DecodeText5976Len70(), Name ) );
			if ( ErrorCode!=0 )
			{
				int code = ErrorCode;
				TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, String.Format( StringTable.DecodeText0Len76(), Name, code.ToString() ) );
				// Throws the stored error and clears it, so each error reaches the client once.
				throw LastException;	// client doesn't have to get errors async this way
			}
		}

		protected void InitializeState( string pName )
		{
			stateLock = new object();
			startSignal = new AutoResetEvent(false);
			completeSignal = new AutoResetEvent(false);
			m_ThreadTimeoutMsec = 1000;
			// The delay timer is sized from the 1000 ms default; a later change to JobTimeoutMsec
			// does not resize it.
			m_JobCompleteDelay = new CountdownTimer( (UInt32)m_ThreadTimeoutMsec, false );
			m_ExceptionHandler = null;
			threadName = pName;
			runState = ThreadRunStates.Startup;
			abortOnTimeout = true;
		}

		protected void StartWorkerThread( ThreadStart pJobHandler )
		{
			workerThread = new Thread( pJobHandler );
			workerThread.Name = threadName;
			// Background thread, so a worker that never halts does not keep the process alive.
			workerThread.IsBackground = true;
			workerThread.Priority = ThreadPriority.BelowNormal;
			workerThread.Start();
		}

		protected string GetStateMessage()
		{
			string sRet;
			switch( runState )
			{
				case ThreadRunStates.Startup:
					sRet = StringTable.DecodeText9942Len14();
					break;

				case ThreadRunStates.Idle:
					sRet = StringTable.DecodeText10346Len8();
					break;

				case ThreadRunStates.RunRequest:
					sRet = StringTable.DecodeText10138Len22();
					break;

				case ThreadRunStates.CancelRequest:
					sRet = StringTable.DecodeText8208Len28();
					break;

				case ThreadRunStates.Run:
					sRet = StringTable.DecodeText6498Len6();
					break;

				case ThreadRunStates.HaltRequest:
					sRet = StringTable.DecodeText6890Len24();
					break;

				case ThreadRunStates.Halted:
					sRet = StringTable.DecodeText7286Len12();
					break;

				default:
					sRet = StringTable.DecodeText5120Len16();
					break;
			}
			return sRet;
		}

		/// <summary>
		/// Sets the thread state, taking into account transition errors
		/// </summary>
		protected ThreadRunStates TransitionState( ThreadRunStates state )
		{
			Monitor.Enter( stateLock );
			// Forward moves are allowed, except that a cancel only applies once the job is past
			// Idle.
			if ( (int)state > (int)runState )
			{
				if ( state != ThreadRunStates.CancelRequest )
					runState = state;
				else if ( runState > ThreadRunStates.Idle )
					runState = ThreadRunStates.CancelRequest;
			}
			else if ( (int)state < (int)runState )
			{
				// The only backward moves allowed are Run or CancelRequest back to Idle, when the
				// job finishes or is cancelled.
				if ( runState == ThreadRunStates.Run && state == ThreadRunStates.Idle )
					runState = state;

				else if ( runState == ThreadRunStates.CancelRequest && state == ThreadRunStates.Idle )
					runState = state;
			}
			Monitor.Exit( stateLock );

			// Read after the lock is released, so another thread may already have changed it.
			return runState;
		}

		protected void ResetTimer()
		{
			m_JobCompleteDelay.Restart();
		}
	}
	#endregion // QThread
}
