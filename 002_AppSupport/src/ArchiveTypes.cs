/// <summary>
/// Archive kinds; Undefined is 0, the default for unset values.
/// </summary>
public enum ArchiveTypes
{
    Undefined, 
    Native,
    Zip,        // ZIP
    Packed
}
