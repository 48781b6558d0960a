/*
 * Logging contract that DebugLog implements and LoggerAccess.setLogger accepts.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public interface LoggerAPI
    {
         void log(String msg, LOG_LEVEL logLevel);
         void log(String msg);
    }
}
