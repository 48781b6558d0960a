/*
 * Exception for failed HSM user logins, carrying an optional message and inner exception through
 * the standard constructors.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public class HSMUserLoginError : Exception
    {
        public HSMUserLoginError()
        {
        }

        public HSMUserLoginError(string message)
            : base(message)
        {
        }

        public HSMUserLoginError(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
