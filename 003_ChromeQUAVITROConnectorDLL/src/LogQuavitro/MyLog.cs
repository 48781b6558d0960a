/*
 * Wraps a single log4net logger behind static methods, one per level, plus a helper that logs an
 * exception and then each inner exception in turn. Configure loads a log4net XML file and keeps
 * watching it, so edits to the file take effect without a restart. Two string helpers sit beside
 * the logging: a compact duration format for TimeSpan and a null-tolerant conversion of common
 * values to text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace LogQuavitro
{
    public static class MyLog
    {
        /// <summary>
        /// Named after MyLog itself, so every message carries this one logger name whoever the
        /// caller is.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void Configure(string log4netConfigFile)
        {
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(log4netConfigFile));
        }

        public static void LogException(Exception e)
        {
            // Example: an exception wrapping one that wraps another gives BASE_EX, INNER_EX 1 and
            // INNER_EX 2; Skip(1) drops the outer one, which is already logged as BASE_EX.
            int i = 0;
            if (e == null) {
                return;
            }
            Error("BASE_EX : " + e.Message + " " + e.StackTrace);
            i++;
            foreach (Exception inner in GetInnerExceptions(e).Skip(1))
            {
                Error(string.Format("INNER_EX {0} : {1} {2}", i++, inner.Message, inner.StackTrace));
                }
        }

        /// <summary>
        /// Yields ex first, then each InnerException down the chain; because this is an iterator,
        /// the null check runs only when enumeration starts.
        /// </summary>
        private static IEnumerable<Exception> GetInnerExceptions(Exception ex)
        {
            if (ex == null)
                throw new ArgumentNullException("ex");
            var innerException = ex;
            do
            {
                yield return innerException;
                innerException = innerException.InnerException;
            }
            while (innerException != null);
        }


    public static void Error(string s)
        {
            logger.Error( s);
        }

        /// <summary>
        /// Logged at Info with a prefix, so business errors stay out of the Error level.
        /// </summary>
        public static void ErreurFonctionnelle(string s)
        {
            logger.Info("ERREUR_FONCTIONNELLE " + s);
        }

        public static void Fatal(string s)
        {
            logger.Fatal(s);
        }

        public static void Debug(string s)
        {
            logger.Debug( s);
        }

        public static void Info(string s)
        {
            logger.Info(s);
        }

        public static void Warning(string s)
        {
            logger.Warn(s);
        }

        /// <summary>
        /// Extension method that lists only the positive parts, from days down to milliseconds. For
        /// example, 1 h 5 s 20 ms gives "1h 5s 20ms", and 5 s alone gives "5s " with a trailing
        /// space. A negative span, whose parts are all negative, falls back to "0 s".
        /// </summary>
        public static string ToPrettyFormat(this TimeSpan span)
        {
            if (span == TimeSpan.Zero)
                return "0 s";
            StringBuilder sb = new StringBuilder();
            if (span.Days > 0)
                sb.AppendFormat("{0}j ", span.Days);
            if (span.Hours > 0)
                sb.AppendFormat("{0}h ", span.Hours);
            if (span.Minutes > 0)
                sb.AppendFormat("{0}min ", span.Minutes);
            if (span.Seconds > 0)
                sb.AppendFormat("{0}s ", span.Seconds);
            if (span.Milliseconds > 0)
                sb.AppendFormat("{0}ms", span.Milliseconds);
            string formatted = sb.ToString();
            if(string.IsNullOrEmpty(formatted))
                formatted = "0 s";
            return formatted;
        }

        /// <summary>
        /// Converts to text: null gives "", and DBNull gives null when blnUseNothing is set and ""
        /// otherwise. The listed types give ToString(), trimmed unless blnTrim is false. Any other
        /// type, such as long, gives "".
        /// </summary>
        public static string TransformeCStr(object objObject, bool blnUseNothing = false, bool blnTrim = true)
        {
            if ((objObject == null))
            {
                return "";
            }

            if ((objObject == DBNull.Value))
            {
                if (blnUseNothing)
                {
                    return null;
                }
                else
                {
                    return "";
                }
            }

            // Matched on the exact runtime type name; DateTime and numbers are formatted with the
            // current culture.
            string strType = objObject.GetType().ToString();

            if (strType == typeof(string).ToString())
            {
                if (blnTrim)
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();

                }
            }

            if ((strType == typeof(DateTime).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();
                }
            }

            if ((strType == typeof(int).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();
                }
            }

            if ((strType == typeof(double).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();
                }
            }

            if ((strType == typeof(decimal).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();
                }
            }

            if ((strType == typeof(Int16).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString();
                }

            }
            // A bool is trimmed whatever blnTrim says.
            if ((strType == typeof(bool).ToString()))
            {
                if ((blnTrim))
                {
                    return objObject.ToString().Trim();
                }
                else
                {
                    return objObject.ToString().Trim();
                }
            }
            return "";
        }



}
}
