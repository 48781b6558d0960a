/*
 * Sends log text to NLog loggers named after a LOGGER_NAME value, at one of three levels. Callers
 * use the static Log method, which picks the Web logger unless Service is passed, as MainService
 * does.
 */
using NLog;

namespace EvdaRex_Service
{
    public class Logger
    {
        public enum LOGGER_NAME
        {
            Web, Service
        }

        public enum LOG_LEVEL
        {
            Debug, Info, Warn
        }

        private static NLog.Logger GetLogger(LOGGER_NAME name)
        {
            // The enum value's name, such as "Service", becomes the NLog logger name, so the NLog
            // configuration has to use these exact names.
            string enumName = System.Enum.GetName(typeof(LOGGER_NAME), name);
            return LogManager.GetLogger(enumName);
        }

        public static void Log(LOG_LEVEL level, string text, LOGGER_NAME name = LOGGER_NAME.Web)
        {
            switch (level)
            {
                case LOG_LEVEL.Debug:
                    GetLogger(name).Debug(text);
                    break;
                case LOG_LEVEL.Info:
                    GetLogger(name).Info(text);
                    break;
                case LOG_LEVEL.Warn:
                    GetLogger(name).Warn(text);
                    break;
            }
        }
    }
}
