namespace App.Messaging
{
    /// <summary>
    /// Empty and None share the value 0; the others are single bits meant to be combined.
    /// </summary>
    enum ChangeFlags
    {
        Empty = 0,
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8
    }
}
