/*
 * Exception for HSM connection failures, carrying an optional message and inner exception through
 * the three standard Exception constructors.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public class HSMConnectionError : Exception
    {
        public HSMConnectionError()
        {
        }

        public HSMConnectionError(string message)
            : base(message)
        {
        }

        public HSMConnectionError(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
