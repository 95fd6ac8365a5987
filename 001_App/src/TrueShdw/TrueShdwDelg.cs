using System;

namespace TrueShdw
{
    /// <summary>
    /// Callback that receives one trace string per call, with no return value.
    /// </summary>
    public delegate void TraceCallback ( String pTraceStr );
}
