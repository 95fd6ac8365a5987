using System;

public enum ProfileStatus : int
{
    // Axis #1:  Profile Version
    Invalid = 0, 
    New,
    Modified,
    InitialPartial,
    InitialComplete,
    Current = 100,
    // Axis #2: Archive timeliness
    Stale = 10,
    StaleOverdue = 11
}
