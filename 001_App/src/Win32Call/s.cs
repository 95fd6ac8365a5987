using System;

namespace Win32Call
{
    /// <summary>
    /// Needs unsafe compilation; takes a raw pointer and two unsigned 32-bit values.
    /// </summary>
    internal unsafe delegate void CallBack ( void* pointer, UInt32 lowValue, UInt32 highValue );
}
