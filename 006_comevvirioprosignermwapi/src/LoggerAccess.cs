/*
 * Holds the process-wide logger. setLogger installs one; getLogger returns it, or the shared
 * console DebugLog while none is set or after null was set.
 */
namespace com.evvirio.prosigner.mw.api
{
    public class LoggerAccess
    {
        private static DebugLog debugLogger = new DebugLog();
        private static LoggerAPI logger = null;

        public static void setLogger(LoggerAPI _logger)
        {
            logger = _logger;
        }
        public static LoggerAPI getLogger() {
            if (logger == null)
            {
                return debugLogger;
            }
            return logger;
        }
    }
}
