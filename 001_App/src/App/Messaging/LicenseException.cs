/*
 * Exception type with no members of its own that passes an error code, message and optional inner
 * exception to MyAppException's constructors.
 */
using System;

namespace App.Messaging {

internal class LicenseException : MyAppException
{
    public LicenseException(int ErrCode, String ErrString, Exception pException) : base(ErrCode, ErrString, pException)
    {
    }

    public LicenseException(int ErrCode, String ErrString) : base(ErrCode, ErrString)
    {
    }

}

}
