/*
 * Pairs a ClientCommands connection with a count of the sessions using it.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace App.Messaging
{
	internal class ConnectionEntry
	{

		public int UseCount;

		public ClientCommands Connection;

		
		public ConnectionEntry(int c, ClientCommands pCC)
		{
			this.UseCount = c;
			this.Connection = pCC;
		}

		
		/// <summary>
		/// Returns the destination archive's description with a leading space, for use in trace
		/// messages.
		/// </summary>
		public string DescribeConnection()
		{
			StringBuilder stringBuilder = new StringBuilder(128);
			stringBuilder.AppendFormat(" {0}", this.Connection.DestinationArchive.Describe());
			return stringBuilder.ToString();
		}

		
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
