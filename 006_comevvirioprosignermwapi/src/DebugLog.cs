/*
 * Console logger that LoggerAccess returns while no other logger is set; it prints every message
 * and ignores the log level.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public class DebugLog : LoggerAPI
    {
        public void log(Enums.STATE _state)
        {
            // A state is logged through the single-argument overload, so it is printed like any
            // other message.
            log("STATE: " + Util.getStateString(_state));
        }
        public void log(string msg, LOG_LEVEL logLevel)
        {
            System.Console.WriteLine(msg);
        }

        public void log(string msg)
        {
            log(msg, LOG_LEVEL.LOG_ERROR);
        }



    }
}
