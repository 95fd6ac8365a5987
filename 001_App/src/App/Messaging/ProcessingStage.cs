namespace App.Messaging
{
    /// <summary>
    /// Stages are implicitly numbered 0 to 8 in declaration order. The tray icon animates the
    /// connecting arc at 1 and draws an X from 3 on; the status-bar icon names the same values
    /// stsNoCmd, stsPending and stsOk.
    /// </summary>
    enum ProcessingStage
    {
        stsNoCmd,
        Connecting,
        SignedIn,
        Offline,
        NoSignIn,
        ConnectionFailed,
        SignInError,
        Stage7,
        Stage8,
        stsPending = Connecting,
        stsOk = SignedIn
    }
}
