namespace App.Messaging
{
    /// <summary>
    /// Stages are implicitly numbered 0 to 8 in declaration order.
    /// </summary>
    enum ProcessingStage
    {
        Stage0,
        Stage1,
        Stage2,
        Stage3,
        Stage4,
        Stage5,
        Stage6,
        Stage7,
        Stage8
    }
}
