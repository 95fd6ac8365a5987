/*
 * Path-specific exception that passes each constructor's arguments unchanged to MyAppException, so
 * path errors can be caught by type.
 */
using System;
using System.Runtime.InteropServices;


namespace App.Messaging
{
    class PathException : MyAppException
    {
        public PathException(int ErrCode, String ErrString, [MarshalAs(UnmanagedType.U1)]bool LogIt) : base(ErrCode,ErrString,LogIt)
        {
        }

        public PathException(int ErrCode, String ErrString, Exception pException) : base(ErrCode, ErrString,pException)
        {
        }

        public PathException(int ErrCode, String ErrString) : base(ErrCode, ErrString)
        {
        }
    }
}
