/*
 * Wraps a backup run state, a job run state, a job event type and a job action, each in its own
 * one-field holder class.
 */
using System;

namespace App.Messaging
{
    class BackupStateHolder
    {
        public BackupRunStates BackupState;
    }

    class JobRunStateHolder
    {
        public JobRunStates RunState;
    }

    class JobEventHolder
    {
        public JobEventType EventType;
    }

    class JobActionHolder
    {
        public JobActions Action;
    }
}
