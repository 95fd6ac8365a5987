/*
 * Forcibly aborts a worker thread as a last resort. It skips null threads and callers whose
 * reported run state is Halted, then waits 250 ms. It calls Thread.Abort only if the thread is
 * still running, and returns whether an abort was attempted.
 */
namespace AppSupport
{
	using System;
	using System.Diagnostics;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using QUtils;
	using QThreading;
	using App.Messaging;


	internal class ThreadAbortHelper
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool TryAbortThread( QThreading.ThreadRunStates runState, System.Threading.Thread pTheThread )
		{
			Debug.Assert(pTheThread != null, StringTable.DecodeText2914Len50());

			bool	aborted = false;
			if ( pTheThread != null && runState != QThreading.ThreadRunStates.Halted )
			{
				System.Threading.Thread.Sleep(250);
				// Abort only when none of the Unstarted, Stopped, AbortRequested or Aborted bits
				// is set.
				if ( (pTheThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped | System.Threading.ThreadState.AbortRequested | System.Threading.ThreadState.Aborted)) == 0 )
				{
					try
					{
						TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Info, StringTable.DecodeText2914Len92(), pTheThread.Name );
						// Set before Abort, so the result is true even if Abort throws and the
						// exception is only traced.
						aborted = true;		// this is hacking at it, for sure
						pTheThread.Abort();
						TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose, StringTable.DecodeText11228Len108(), pTheThread.Name );
					}
					catch( System.Exception e )
					{
						TraceLog.WriteSwitch( TraceLog.UtilSwitch, QTraceLevel.Verbose, StringTable.DecodeText4910Len112(), e.Message );
					}
				}
			}
			return aborted;
		}
	}
}
