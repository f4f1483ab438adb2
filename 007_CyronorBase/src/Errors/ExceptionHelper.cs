/*
 * Normalises exceptions to DuException and formats them for display.
 */
using System;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Errors
{
    public static class ExceptionHelper
    {
        public static DuException Wrap(this Exception e)
        {
            // Anything that does not reduce to a DuException is wrapped as an internal error that
            // keeps the original exception as its inner exception.
            return e.ReduceException() as DuException ?? ErrorCodes.InternalError("Unexpected exception", e);
        }

        public static Exception ReduceException(this Exception e) {
            // Walks the InnerException chain and stops at the first DuException or at the
            // innermost exception. For example, an AggregateException wrapping a DuException
            // reduces to that DuException.
            return e is DuException || e.InnerException == null ? e : e.InnerException.ReduceException();   
        }

        public static string Format(this DuException duExn)
        {
            return $"Error {duExn.ErrorCode}: {duExn.Message}";
        }

    }
}
