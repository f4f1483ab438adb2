/*
 * Exception that carries a numeric ErrorCode and a LegacyErrorCode beside the message.
 * Constructors given only an error code and a message pass 7 as the legacy code. Every constructor
 * ends in one of the two three-value tuple forms, one with an inner exception and one without.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class DuException : Exception
    {
        public DuException((int errorCode, string errorMessage) param) : this((param.errorCode, 7, param.errorMessage))
        {
        }


        /// <summary>
        /// Takes its values as separate arguments rather than a tuple; the legacy code is again 7.
        /// </summary>
        public DuException(int errc, string errMsg, Exception e) : this((errc, 7, errMsg), e)
        {
        }

        public DuException((int errorCode,int legacyErrorCode, string errorMessage) param):base(param.errorMessage)
        {
            ErrorCode = param.errorCode;
            LegacyErrorCode = param.legacyErrorCode;
        }

        public DuException((int errorCode, string errorMessage) param, Exception inner) : this((param.errorCode, 7, param.errorMessage),inner)
        {
        }

        public DuException((int errorCode, int legacyErrorCode, string errorMessage) param, Exception inner) : base(param.errorMessage,inner)
        {
            ErrorCode = param.errorCode;
            LegacyErrorCode = param.legacyErrorCode;
        }

        public int ErrorCode { get; }

        public int LegacyErrorCode { get; }

    }
}
