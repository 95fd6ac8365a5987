namespace App.Messaging
{
    delegate bool ConditionCheck();
    /// <summary>
    /// The string argument is marshalled as LPTStr, so native callers pass a platform-width
    /// character pointer rather than a managed string.
    /// </summary>
    delegate void ItemCallback([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string text, ulong value, ItemInfo info, ItemContext context);

    /// <summary>
    /// The item record and the caller's context that the archive library hands to ItemCallback;
    /// both are native pointers that the code passes on untouched.
    /// </summary>
    struct ItemInfo { public System.IntPtr Pointer; }
    struct ItemContext { public System.IntPtr Pointer; }
}
