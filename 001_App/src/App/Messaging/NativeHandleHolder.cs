using System;

namespace App.Messaging
{
    /// <summary>
    /// Holds a native handle.
    /// </summary>
    internal class NativeHandleHolder
    {
        /// <summary>
        /// Starts as IntPtr.Zero until a caller assigns it.
        /// </summary>
        public IntPtr Handle;

        public NativeHandleHolder()
        {
        }
    }
}
