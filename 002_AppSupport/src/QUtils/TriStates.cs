/*
 * Three-valued state; nStates equals the count of the other members.
 */
namespace QUtils
{
    public enum TriStates
    {
        Undefined = -1,
        False = 0,
        True = 1,
        nStates = 3
    }
}
