/*
 * Defines two exception types deriving from MyAppException; each only forwards an error code,
 * message and optional inner exception to the base constructors.
 */
using System;

namespace App.Messaging;

internal class CodedAppException : MyAppException
{
    public CodedAppException(int ErrCode, string ErrString, Exception pException)
     : base(ErrCode, ErrString, pException)
    {
    }

    public CodedAppException(int ErrCode, string ErrString)
     : base(ErrCode, ErrString)
    {
    }
}

/// <summary>
/// Being its own type, a catch clause can select this apart from CodedAppException.
/// </summary>
internal class MsgQueueFailure : MyAppException
{
    public MsgQueueFailure(int ErrCode, string ErrString, Exception pException)
     : base(ErrCode, ErrString, pException)
    {
    }

    public MsgQueueFailure(int ErrCode, string ErrString)
     : base(ErrCode, ErrString)
    {
    }
}
