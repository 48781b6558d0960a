/*
 * Severity passed to LoggerAPI.log; DebugLog's one-argument log sends LOG_ERROR.
 */
namespace com.evvirio.prosigner.mw.api
{
    public enum LOG_LEVEL : ulong { 
        LOG_DEBUG = 0, 
        LOG_ERROR = 1, 
        LOG_INFO = 2 
    }
}
