using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// The host listener and the session pool's upkeep. In host mode the listener accepts TCP
	/// clients on the configured host port and serves each with its own connection and message
	/// handler. Client sessions are taken with GetSession2 and given back with ReleaseSession2.
	/// </summary>
	internal partial class ConnectionManager
	{
		/// <summary>
		/// The handlers serving accepted remote clients.
		/// </summary>
		protected static ArrayList HostSessions = new ArrayList();

		/// <summary>
		/// Hands out a session to the archive pConnId names: an idle pooled one for the same
		/// destination, or a new one, connected (a remote Host is "address:port" or an address on
		/// the configured host port) and started. The use count is 1 until ReleaseSession2.
		/// </summary>
		public static ClientCommands GetSession2(ConnectionIdentifier pConnId)
		{
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				ConnectionManager.RefreshConnections(false);
				for (int i = 0; i < ConnectionManager.Connections.Count; i++)
				{
					ConnectionEntry entry = ConnectionManager.GetConnectionItem(i);
					if (entry.UseCount == 0 && entry.Connection.DestinationArchive.IsSameAs(pConnId) && entry.Connection.SessionActive)
					{
						entry.UseCount++;
						TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Verbose, "CConnMgr::GetSession(): reusing{0}.", entry.DescribeConnection());
						return entry.Connection;
					}
				}
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}

			// Connecting and logging in run outside the lock, so the listener of this same
			// process can accept and serve the link meanwhile.
			Connection connection = null;
			if (!pConnId.IsLocal)
			{
				string address = pConnId.Host;
				int port = Settings.CurrentSettings.HostSettings.HostPort;
				int separator = address.LastIndexOf(':');
				if (separator > 0)
				{
					port = int.Parse(address.Substring(separator + 1));
					address = address.Substring(0, separator);
				}
				connection = new Connection(pConnId, null);
				connection.ConnectTo(address, port);
			}
			ClientCommands session;
			lock (ConnectionManager.SyncRoot)
			{
				session = ConnectionManager.AddConnection2(pConnId, connection);
			}
			try
			{
				session.OpenSession2();
			}
			catch (Exception)
			{
				lock (ConnectionManager.SyncRoot)
				{
					ConnectionManager.EndConnection3(session);
				}
				throw;
			}
			return session;
		}

		/// <summary>
		/// Drops idle sessions whose connection is gone, or every idle session with
		/// EndIdleSessions, and host sessions whose client has left.
		/// </summary>
		public static void RefreshConnections(bool EndIdleSessions)
		{
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				for (int i = ConnectionManager.Connections.Count - 1; i >= 0; i--)
				{
					ConnectionEntry entry = ConnectionManager.GetConnectionItem(i);
					if (entry.UseCount == 0 && (EndIdleSessions || !entry.Connection.IsConnected))
					{
						ConnectionManager.EndConnection3(entry.Connection);
					}
				}
				for (int i = ConnectionManager.HostSessions.Count - 1; i >= 0; i--)
				{
					BackupMessageHandler handler = (BackupMessageHandler)ConnectionManager.HostSessions[i];
					if (!handler.Connection.IsConnected() || handler.RunState >= QThreading.ThreadRunStates.Halted)
					{
						TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::RefreshConnections(): {0} ended.", handler.Describe());
						ConnectionManager.HostSessions.RemoveAt(i);
						handler.Shutdown3();
					}
				}
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}
		}

		/// <summary>
		/// Stops the listener thread, closes its socket and ends the host sessions.
		/// </summary>
		public static void StopListener()
		{
			TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::StopListener()");
			Thread listener = ConnectionManager.ListenerThread;
			ConnectionManager.Instance = null;
			if (ConnectionManager.RunState < QThreading.ThreadRunStates.HaltRequest)
			{
				ConnectionManager.RunState = QThreading.ThreadRunStates.HaltRequest;
			}
			ConnectionManager.ListenerSignal.Set();
			if (listener != null && !listener.Join(30000))
			{
				ThreadHelper.AbortThread(ConnectionManager.RunState, listener);
			}
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				while (ConnectionManager.HostSessions.Count > 0)
				{
					BackupMessageHandler handler = (BackupMessageHandler)ConnectionManager.HostSessions[0];
					ConnectionManager.HostSessions.RemoveAt(0);
					handler.Shutdown3();
				}
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}
		}

		/// <summary>
		/// Program end: stops listening and ends every session.
		/// </summary>
		public static void Terminate()
		{
			TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::Terminate()");
			if (ConnectionManager.Instance != null)
			{
				ConnectionManager.StopListener();
			}
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				while (ConnectionManager.Connections.Count > 0)
				{
					ConnectionManager.EndConnection3(ConnectionManager.GetConnectionItem(0).Connection);
				}
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}
		}

		/// <summary>
		/// Listens on the configured host port and gives each accepted client a connection and a
		/// message handler, until StopListener. ListenerPortNumber is the port bound, and 0 while
		/// not listening.
		/// </summary>
		protected void ListenerThreadProc()
		{
			ConnectionManager.RunState = QThreading.ThreadRunStates.Run;
			try
			{
				int port = Settings.CurrentSettings.HostSettings.HostPort;
				ConnectionManager.ListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				ConnectionManager.ListenerSocket.Bind(new IPEndPoint(IPAddress.Any, port));
				ConnectionManager.ListenerSocket.Listen(10);
				ConnectionManager.ListenerPortNumber = ((IPEndPoint)ConnectionManager.ListenerSocket.LocalEndPoint).Port;
				TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::Listener(): listening on port {0}.", ConnectionManager.ListenerPortNumber.ToString());

				while (ConnectionManager.RunState < QThreading.ThreadRunStates.HaltRequest && !ConnectionManager.ListenerSignal.WaitOne(0, false))
				{
					if (!ConnectionManager.ListenerSocket.Poll(250000, SelectMode.SelectRead))
					{
						ConnectionManager.RefreshConnections(false);
						continue;
					}
					Socket client = ConnectionManager.ListenerSocket.Accept();
					try
					{
						IPEndPoint remote = (IPEndPoint)client.RemoteEndPoint;
						Connection connection = new Connection(new ConnectionIdentifier(false, remote.Address.ToString(), Settings.HostedArchiveFolder, string.Empty), null);
						connection.AssignSocket(client);
						BackupMessageHandler handler = new BackupMessageHandler(connection, false);
						TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::Listener(): accepted {0}.", connection.Describe());
						lock (ConnectionManager.SyncRoot)
						{
							ConnectionManager.HostSessions.Add(handler);
						}
					}
					catch (Exception e)
					{
						TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Warning, "CConnMgr::Listener(): unable to serve a client. {0}", e.Message);
						client.Close();
					}
				}
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				new MyAppException(MyAppException.SetWarning(4409), string.Format("Host listener on port {0} stopped.", Settings.CurrentSettings.HostSettings.HostPort.ToString()), e);
			}
			finally
			{
				if (ConnectionManager.ListenerSocket != null)
				{
					ConnectionManager.ListenerSocket.Close();
					ConnectionManager.ListenerSocket = null;
				}
				ConnectionManager.ListenerPortNumber = 0;
				ConnectionManager.RunState = QThreading.ThreadRunStates.Halted;
			}
		}
	}
}
