/*
 * Exception that UTIMACOSignServerConnector.login throws when no slot matches the user, the
 * session cannot be opened, or the token login fails.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public class UnableToLoginException : Exception
    {
        public UnableToLoginException()
        {
        }

        public UnableToLoginException(string message)
            : base(message)
        {
        }

        public UnableToLoginException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
