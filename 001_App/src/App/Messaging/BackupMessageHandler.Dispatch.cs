namespace App.Messaging
{
    internal partial class BackupMessageHandler
    {
        protected override void CheckMessages() { }
    }
}
