/*
 * Keeps a process-wide list of ConnectionEntry objects in static fields, each entry holding one
 * ClientCommands. The public release and query methods take SyncRoot before touching the list.
 * Sessions are added with a UseCount of 1 and looked up by reference or by matching destination
 * archive. They are released by decrementing UseCount and, when discard is asked for, shut down
 * and removed. SetListening(true) creates the single instance, whose constructor starts a
 * background listener thread, and SetListening(false) passes an existing instance to StopListener.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Messaging
{

	internal partial class ConnectionManager
	{
		
		public static ConnectionManager Instance;

		
		protected static object SyncRoot;

		
		protected static volatile QThreading.ThreadRunStates RunState;

		
		protected static bool Ready;

		
		protected static ManualResetEvent ListenerSignal;

		
		protected static ManualResetEvent[] SignalEvents;

		
		protected static ArrayList Connections;

		
		protected static Thread ListenerThread;

		
		protected static Socket ListenerSocket;

		
		protected static int ListenerPortNumber;

		
		protected static Connection DefaultClientCommands;

		
		/// <summary>
		/// Slot 0 of SignalEvents shares the static ListenerSignal; slot 1 is left unset here. The
		/// listener is a background thread at below-normal priority, so it does not keep the
		/// process alive.
		/// </summary>
		public ConnectionManager()
		{
			ConnectionManager.SignalEvents = new ManualResetEvent[2];
			ConnectionManager.SignalEvents[0] = ConnectionManager.ListenerSignal;
			ConnectionManager.ListenerThread = new Thread(new ThreadStart(this.ListenerThreadProc));
			ConnectionManager.ListenerThread.Name = "Listener";
			ConnectionManager.ListenerThread.IsBackground = true;
			ConnectionManager.ListenerThread.Priority = ThreadPriority.BelowNormal;
			ConnectionManager.ListenerThread.Start();
		}

		
		public static void SetListening([MarshalAs(UnmanagedType.U1)] bool b)
		{
			// Reset on every call, including a true call when an instance already exists, in which
			// case nothing else happens.
			ConnectionManager.ListenerSignal.Reset();
			if (b)
			{
				if (ConnectionManager.Instance == null)
				{
					ConnectionManager.Instance = new ConnectionManager();
					return;
				}
			}
			else if (ConnectionManager.Instance != null)
			{
				ConnectionManager.StopListener();
			}
		}

		
		/// <summary>
		/// Under SyncRoot it finds the entry and drops its UseCount; debug builds expect that count
		/// to be 1, leaving 0. When c is true it also shuts the connection down and removes it,
		/// while an entry that is not found is only logged. The list is refreshed afterwards
		/// whether or not the entry was found, and null is returned on every path.
		/// </summary>
		public static ClientCommands ReleaseSession2(ClientCommands b, [MarshalAs(UnmanagedType.U1)] bool c)
		{
			TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::ReleaseSession(): Discard:{0}", c.ToString());
			if (b == null)
			{
				return null;
			}
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				int num = ConnectionManager.FindConnection2(b);
				if (num >= 0)
				{
					ConnectionEntry entry = ConnectionManager.GetConnectionItem(num);
					System.Diagnostics.Debug.Assert(entry.UseCount == 1, string.Format("CConnMgr::ReleaseSession(): UseCount:{0}", entry.UseCount.ToString()));
					entry.UseCount--;
					System.Diagnostics.Debug.Assert(entry.Connection == b, "CConnMgr::ReleaseSession()");
					if (c)
					{
						ConnectionManager.EndConnection3(entry.Connection);
					}
				}
				else
				{
					TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Warning, "CConnMgr::ReleaseSession(): Connection to {0} not found", b.DestinationArchive.Name);
				}
				ConnectionManager.RefreshConnections(false);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}
			return null;
		}

		
		public static void Start()
		{
			ConnectionManager.RefreshConnections(true);
		}

		
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool HasActiveRemoteSession()
		{
			bool result = false;
			try
			{
				Monitor.Enter(ConnectionManager.SyncRoot);
				// Stops at the first entry that is in use, has a non-local destination and has an
				// activity running; entries with UseCount 0 are never checked.
				for (int i = 0; i < ConnectionManager.Connections.Count; i++)
				{
					ConnectionEntry entry = ConnectionManager.GetConnectionItem(i);
					if (entry.UseCount > 0)
					{
						ClientCommands clientCommands = entry.Connection;
						if (!clientCommands.DestinationArchive.IsLocal && clientCommands.IsActivityRunning())
						{
							result = true;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				Monitor.Exit(ConnectionManager.SyncRoot);
			}
			return result;
		}

		
		/// <summary>
		/// Does not take SyncRoot itself. When no Connection is supplied, a new one is built for b,
		/// and debug builds expect b to be local in that case. The entry starts at UseCount 1,
		/// already counted as in use, and is appended even when another entry has the same
		/// destination.
		/// </summary>
		protected static ClientCommands AddConnection2(ConnectionIdentifier b, Connection c)
		{
			bool isLocal = true;
			ConnectionManager.RefreshConnections(false);
			if (c == null)
			{
				System.Diagnostics.Debug.Assert(b.IsLocal == isLocal, "CConnMgr::AddConnection()");
				c = new Connection(b, null);
			}
			ClientCommands clientCommands = new ClientCommands(b, c);
			ConnectionEntry item = new ConnectionEntry(1, clientCommands);
			ConnectionManager.Connections.Add(item);
			int count = ConnectionManager.Connections.Count;
			TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Verbose, "CConnMgr::AddConnection(): # connections:{0}", count);
			return clientCommands;
		}

		
		/// <summary>
		/// Shuts the session down before removing its entry. Because FindConnection2 also matches
		/// by destination, the removed entry is the first match, which may be a different
		/// ClientCommands for the same archive.
		/// </summary>
		protected static void EndConnection3(ClientCommands b)
		{
			TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Info, "CConnMgr::EndConnection(): {0}.", b.ConnectionName);
			if (b == null)
			{
				System.Diagnostics.Debug.Assert(false, "CConnMgr::EndConnection(): null ClientCmds.");
				return;
			}
			b.Shutdown5();
			int num = ConnectionManager.FindConnection2(b);
			if (num >= 0)
			{
				ConnectionManager.Connections.RemoveAt(num);
				return;
			}
			System.Diagnostics.Debug.Assert(false, "CConnMgr::EndConnection(): connection not found.");
		}

		
		/// <summary>
		/// A linear search that returns the index of the first entry whose connection is b or whose
		/// destination IsSameAs b's, else -1. Example: with 3 entries and no match, num runs to 3,
		/// which is not below Count, so -1 is returned. An empty list yields -1 without touching b.
		/// </summary>
		protected static int FindConnection2(ClientCommands b)
		{
			int num = 0;
			if (num < ConnectionManager.Connections.Count)
			{
				do
				{
					ConnectionEntry entry = ConnectionManager.GetConnectionItem(num);
					if (b == entry.Connection || b.DestinationArchive.IsSameAs(entry.Connection.DestinationArchive))
					{
						break;
					}
					num++;
				}
				while (num < ConnectionManager.Connections.Count);
			}
			if (num >= ConnectionManager.Connections.Count)
			{
				num = -1;
			}
			else
			{
				TraceLog.WriteSwitch(TraceLog.ConnMgrSwitch, QTraceLevel.Verbose, "CConnMgr::FindConnection(): Client:{0} Found at {1}:{2}.", b.ConnectionName, num.ToString(), ConnectionManager.GetConnectionItem(num).DescribeConnection());
			}
			return num;
		}

		
		public static int ListenerPort
		{
			get
			{
				return ConnectionManager.ListenerPortNumber;
			}
		}

		
		public static bool ListenerOn
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return ConnectionManager.Instance != null;
			}
		}

		
		public static int RemoteConnectionCount
		{
			get
			{
				int num = 0;
				try
				{
					Monitor.Enter(ConnectionManager.SyncRoot);
					// Counts every non-local entry left after the refresh, whether or not it is in
					// use.
					ConnectionManager.RefreshConnections(false);
					for (int i = 0; i < ConnectionManager.Connections.Count; i++)
					{
						ClientCommands clientCommands = ConnectionManager.GetConnectionItem(i).Connection;
						System.Diagnostics.Debug.Assert(clientCommands != null, "CConnMgr::get_RemoteConnectionCount()");
						if (!clientCommands.DestinationArchive.IsLocal)
						{
							num++;
						}
					}
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					Monitor.Exit(ConnectionManager.SyncRoot);
				}
				return num;
			}
		}

		
		protected static ConnectionEntry GetConnectionItem(int b)
		{
			// Any index that CMath.InRange rejects against Count becomes MyAppException 5200
			// instead of an ArrayList exception.
			if (!CMath.InRange(b, 0, ConnectionManager.Connections.Count))
			{
				int count = ConnectionManager.Connections.Count;
				throw new MyAppException(5200, string.Format("CConnMgr::get_ConnectionItem(): {0} is out of range. Count:{1}", b.ToString(), count.ToString()));
			}
			return (ConnectionEntry)ConnectionManager.Connections[b];
		}

		
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		
		/// <summary>
		/// Sets the initial shared state: no instance, an unsignalled ListenerSignal, an empty list
		/// with room for 5 entries and port 0.
		/// </summary>
		static ConnectionManager()
		{
			ConnectionManager.Instance = null;
			ConnectionManager.SyncRoot = new object();
			ConnectionManager.RunState = QThreading.ThreadRunStates.Startup;
			ConnectionManager.Ready = true;
			ConnectionManager.ListenerSignal = new ManualResetEvent(false);
			ConnectionManager.Connections = new ArrayList(5);
			ConnectionManager.ListenerSocket = null;
			ConnectionManager.ListenerPortNumber = 0;
			ConnectionManager.DefaultClientCommands = null;
		}
	}
}
