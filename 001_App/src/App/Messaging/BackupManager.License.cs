using System;
using Win32Call;

namespace App.Messaging
{
    partial class BackupManager
    {
        /// <summary>
        /// This computer's id, from its network node (see MiscWin32.GetComputerGuid); licenses
        /// are bound to its CRC.
        /// </summary>
        public static string GetMachineUUID()
        {
            return MiscWin32.GetComputerGuid();
        }
    }
}
