/*
 * Internal exception that UTIMACOSignServerConnector.login throws when it is called in any state
 * other than HSM_READY.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    class InvalidStateException : Exception
    {
        public InvalidStateException() { }
        public InvalidStateException(string message) : base(message) { }
        public InvalidStateException(string message, Exception inner) : base(message,inner) { }
    }
}
