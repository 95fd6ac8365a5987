/*
 * Defines an exception whose two constructors hand an error code, message and optional inner
 * exception unchanged to the MyAppException constructors.
 */
using System;

namespace App.Messaging
{
    internal class CodedAppException2 : MyAppException
    {
        public CodedAppException2(int ErrCode, string ErrString, Exception pException) : base(ErrCode, ErrString, pException)

        {
        }

        public CodedAppException2(int ErrCode, string ErrString) : base(ErrCode, ErrString)
        {
        }
    }
}
