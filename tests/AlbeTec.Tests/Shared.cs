using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AlbeTec.Tests
{
    /// <summary>
    /// What several test classes set up the same way.
    /// </summary>
    static class Shared
    {
        /// <summary>
        /// The program loads its settings before anything else (MainWdw.Initialize); these are the
        /// defaults, from a file that does not exist.
        /// </summary>
        public static void LoadDefaultSettings()
        {
            Settings.Load(Path.Combine(Path.GetTempPath(), "albetec-settings-" + Guid.NewGuid().ToString("N") + ".xml"));
        }

        public static string NewDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "albetec-" + name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
