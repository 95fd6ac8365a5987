/*
 * Wraps single values of other types in small holder classes, each exposing one public field, and
 * declares two enums. Because the holders are classes, every reference to one instance reads and
 * writes the same field.
 */
using System;

namespace App.Messaging
{
    class ExtBufferHolder
    {
        public ClientCommands.ResumeLevel Buffer;
    }

    class EdHolder
    {
        public ClientCommands.CompareMethod Data;
    }

    class FwHolder
    {
        public ClientCommands.BackupState Writer;
    }

    /// <summary>
    /// Members are declared out of order, but each has an explicit, distinct value from 0 to 15, so
    /// the order has no effect and default(ResultCode) is Code0.
    /// </summary>
    enum ResultCode
    {
        Code15 = 15,
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code8 = 8,
        Code9 = 9,
        Code7 = 7,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14
    }

    /// <summary>
    /// Declared highest first, but comparisons use the numeric values 0 to 4: AbortReq is
    /// AbortState >= Aborting, so an abort request (SES_AbortPending) shares Aborting's value.
    /// </summary>
    enum ReportLevel
    {
        Aborted = 4,
        Aborting = 3,
        SES_AbortPending = Aborting,
        SES_Running = 2,
        SES_Idle = 1,
        /// <summary>
        /// Inactive is 0, so a new or unset ReportLevel field starts as Inactive.
        /// </summary>
        Inactive = 0
    }

    class ArchiveTypeHolder
    {
        public ArchiveTypes Archive;
    }

    class ThreadRunHolder
    {
        public QThreading.ThreadRunStates RunState;
    }

    class WebStatusHolder
    {
        public System.Net.WebExceptionStatus WebStatus;
    }

    class ThreadStateHolder
    {
        public System.Threading.ThreadState State;
    }
}
