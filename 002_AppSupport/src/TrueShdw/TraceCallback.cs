/*
 * Delegate type taking one trace text string and returning nothing.
 */
namespace TrueShdw
{
    public delegate void TraceCallback(string traceText);
}
