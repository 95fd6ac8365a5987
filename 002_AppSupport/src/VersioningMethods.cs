/// <summary>
/// Versioning choices; None is 0, the default for unset values.
/// </summary>
public enum VersioningMethods : int
{
    None = 0,
    OnChanged,
    OnChangedInterval
}
