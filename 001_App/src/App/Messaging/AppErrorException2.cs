/*
 * Defines an internal exception type that forwards an error code, a message and an optional inner
 * exception to MyAppException.
 */
namespace App.Messaging
{
    using System;

    internal class AppErrorException2 : MyAppException
    {
        public AppErrorException2(int ErrCode, string ErrString, Exception e) : base(ErrCode, ErrString, e)
        {
        }

        public AppErrorException2(int ErrCode, string ErrString) : base(ErrCode, ErrString)
        {
        }
    }
}
