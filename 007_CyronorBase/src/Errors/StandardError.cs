/*
 * Concrete DuException that passes its code, message and inner exception straight to the base
 * constructor.
 */
using System;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Errors
{
    public class StandardError: DuException
    {
        public StandardError(int errc, string errMsg, Exception inner):base(errc,errMsg,inner) { }
    }
}
