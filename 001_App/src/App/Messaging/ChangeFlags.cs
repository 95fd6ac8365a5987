namespace App.Messaging
{
    /// <summary>
    /// Empty and None share the value 0; the others are single bits meant to be combined. The
    /// tray icon draws 2 as a red slash and animates 4 upwards and 8 downwards.
    /// </summary>
    enum ChangeFlags
    {
        Empty = 0,
        None = 0,
        Flag1 = 1,
        Disabled = 2,
        Running = 4,
        HostMode = 8
    }
}
