/*
 * Describes a messaging connection as either local, shown by its archive, or remote, shown by its
 * host and key. It builds a debug description and compares two connections. In the comparison any
 * two local identifiers match, while remote ones match only on the key; host and archive are
 * ignored there.
 */
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	/// <summary>
	/// Summary description for ConnectionIdentifier.
	/// </summary>
	internal class ConnectionIdentifier
	{
		#region Member Variables
		public bool   IsLocal;
        public string Archive;
        public string Host;
        public string Key;
		#endregion

		#region Constructors
        /// <summary>
        /// Copies all four fields from pTheConnId, which must not be null.
        /// </summary>
        public ConnectionIdentifier(ConnectionIdentifier pTheConnId)
		{
			// copy
			IsLocal					= pTheConnId.IsLocal;
            Archive                 = pTheConnId.Archive;
            Host                    = pTheConnId.Host;
            Key                     = pTheConnId.Key;
        }

        public ConnectionIdentifier([MarshalAs(UnmanagedType.I1)] bool Local, string pHost, string pArchive, string pGuid)
		{
			// copy
			this.IsLocal			= Local;
            this.Host               = pHost;
            this.Archive            = pArchive;
            this.Key		        = pGuid;
		}
		#endregion
		#region Useful public members
		/// <summary>
		/// Appends only the archive for a local connection and only the host for a remote one, each
		/// only when it passes SizeFormatter.Valid. For example, remote host "srv1" gives
		/// "ConnectionIdentifier  Local:False Host:srv1", with a double space from the two
		/// literals.
		/// </summary>
		public string Describe()
		{
			//	CONNECTION STATE ADVERTISEMENT
			StringBuilder   connstrb = new StringBuilder(128);
			connstrb.Append("ConnectionIdentifier ");
			connstrb.AppendFormat(" Local:{0}", IsLocal.ToString());
			if(IsLocal)
            {
                if (SizeFormatter.Valid(Archive))
                {
                    connstrb.AppendFormat(" Archive:{0}", Archive);
                }
            }
			else
            {
                if (SizeFormatter.Valid(Host))
                {
                    connstrb.AppendFormat(" Host:{0}", Host);
                }
            }
			return connstrb.ToString();
		}

		/// <summary>
		/// Ensures best possible to equallity for server vs client connections by using
		/// GUID only.
		/// </summary>
		/// <param name="pOther"></param>
		[return: MarshalAs(UnmanagedType.I1)] 
		public bool IsSameAs(ConnectionIdentifier pOther)
		{
			bool rc					= false;
			// A mismatch in IsLocal returns false. Two local identifiers return true without
			// checking any other field.
			if(IsLocal == pOther.IsLocal)
			{
				// local
				if(IsLocal == false)
				{
					// ref server
					// handles client connect to server connection okay with this too, compare host guid.
                    if (!SizeFormatter.Valid(Key))
					{
                        Debug.Assert(false, string.Format("ConnectionIdentifier::Equals(): no HostGuid {0}", Describe()));
						return rc;
					}
                    if (!SizeFormatter.Valid(pOther.Key))
					{
						Debug.Assert(false, string.Format("ConnectionIdentifier::Equals(): no HostGuid2 {0}", pOther.Describe()));
						return rc;
					}
                    if (Key != pOther.Key)
						return rc;
				}
				rc					= true;
			}
			return rc;
		}
		#endregion
		#region XML Access Fixups
        public string Name
        {
            // A remote identifier returns Host as it is, so the name can be null.
            get { return IsLocal ? "Local" : Host; }
        }
		#endregion
	}
}
