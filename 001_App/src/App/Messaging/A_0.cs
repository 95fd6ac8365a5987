namespace App.Messaging
{
    delegate bool ConditionCheck();
    /// <summary>
    /// The string argument is marshalled as LPTStr, so native callers pass a platform-width
    /// character pointer rather than a managed string.
    /// </summary>
    delegate void ItemCallback([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string text, ulong value, ItemInfo info, ItemContext context);
}
