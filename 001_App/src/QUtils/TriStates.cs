namespace QUtils
{
    /// <summary>
    /// This will become the equivalent data type as an enumeration for a nullable Boolean.
    /// 
    /// </summary>
    public enum TriStates
    {
        /// <summary>
        /// nStates counts the other members and is not a state itself.
        /// </summary>
        nStates = 3,
        True = 1,
        False = 0,
        Undefined = -1,
    }
}
