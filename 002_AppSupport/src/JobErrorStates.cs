/// <summary>
/// None is -1, so default(JobErrorStates) is Ok, not None.
/// </summary>
public enum JobErrorStates
{
    None = -1,
    Ok = 0,
    Warning = 1,
    Error = 2,
}
