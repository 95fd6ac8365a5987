using System;
using System.Threading;

namespace App.Messaging
{
	internal abstract partial class HostMessageService
	{
		public int Id
		{
			get { return InstanceId; }
		}

		/// <summary>
		/// Serves the connection until a halt or stop is requested or the connection ends: each
		/// wake-up handles the waiting messages and sends a heartbeat when one is due. An error
		/// that escapes a handler (a failed authentication) ends the session. On exit the
		/// connection is ended as well, which stops its worker.
		/// </summary>
		protected void RunHostThread()
		{
			RunState = QThreading.ThreadRunStates.Run;
			TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]HostMsgSvc::RunHostThread(): Entry.", this.ConnectionName );
			try
			{
				while ( RunState <= QThreading.ThreadRunStates.Stop && OwnerConnection.IsConnected() )
				{
					int signaled = WaitHandle.WaitAny( WaitHandles, 1000, false );
					if ( 1 == signaled || 2 == signaled )
					{
						break;
					}
					CheckMessages();
					CheckHeartbeat();
				}
			}
			catch ( ThreadAbortException )
			{
				throw;
			}
			catch ( Exception e )
			{
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Warning, "[{0}]HostMsgSvc::RunHostThread(): session ended. {1}", this.ConnectionName, e.Message );
			}
			finally
			{
				HaltCleanup();
				OwnerConnection.EndConnection2();
				TraceLog.WriteSwitch( TraceLog.MsgHandlerSwitch, QTraceLevel.Verbose, "[{0}]HostMsgSvc::RunHostThread(): Exit.", this.ConnectionName );
				RunState = QThreading.ThreadRunStates.Halted;
			}
		}
	}
}
