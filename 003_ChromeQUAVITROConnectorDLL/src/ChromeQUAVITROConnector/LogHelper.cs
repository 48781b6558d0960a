/*
 * Appends timestamped lines to a daily text file in a 'log' folder beside the entry assembly,
 * through four level wrappers that all call AddLog. Each wrapper adds a fixed-width level tag.
 * AddLog drops messages below LogLevel, creates the folder when needed, appends one line and
 * swallows any error, so logging never throws to its callers. The GetLogFolder overloads instead
 * build a 'log' path from the current working directory, which need not be the same place.
 */
using System;
using System.IO;
using System.Reflection;

namespace ChromeQUAVITROConnector
{
    public static class LogHelper
    {
        private static int DEBUG = 0;
        private static int INFO = 1;
        private static int WARN = 2;
        private static int ERROR = 3;

        /// <summary>
        /// With LogLevel at DEBUG (0), no level is below it, so every message is written. Setting
        /// it to WARN (2) would drop Debug and Info.
        /// </summary>
        private static int LogLevel = DEBUG;

        public static void Debug(string Content)
        {
            // ' INFO  ' and ' WARN  ' carry an extra space so that all four tags are seven
            // characters wide and the messages line up.
            AddLog(" DEBUG " + Content, DEBUG);
        }

        public static void Info(string Content)
        {
            AddLog(" INFO  " + Content, INFO);
        }

        public static void Warn(string Content)
        {
            AddLog(" WARN  " + Content, WARN);
        }

        public static void Error(string Content)
        {
            AddLog(" ERROR " + Content, ERROR);
        }

        public static string GetLogFolder()
        {
            try
            {
                string dir_courant = System.IO.Directory.GetCurrentDirectory();
                return dir_courant + Path.DirectorySeparatorChar + "log";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the same path as GetLogFolder() but also reports the exception message through
        /// err.
        /// </summary>
        public static string GetLogFolder(ref string err)
        {
            try
            {
                string dir_courant = System.IO.Directory.GetCurrentDirectory();
                return dir_courant + Path.DirectorySeparatorChar + "log";
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }


        [System.Reflection.Obfuscation(Exclude = true)]
        public static string GetFolderInstallation()
        {
            // Exceptions here reach the caller, and GetLogNameToday catches them.
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public static string GetFolderLog()
        {
            string strInstall = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            return strInstall + Path.DirectorySeparatorChar + "log";
        }

        public static string GetLogNameToday()
        {
            try
            {
                string dir_exe = GetFolderInstallation();
                // DateTime.Today gives a new file name each day, in the form
                // logConnector_dd_MM_yyyy.txt. The method returns an empty string on failure.
                return dir_exe + Path.DirectorySeparatorChar + "log" + Path.DirectorySeparatorChar + "logConnector_" + DateTime.Today.ToString("dd_MM_yyyy") + ".txt";
            }
            catch
            {
                return "";
            }
        }

        private static void AddLog(string Content, int LogLevelPP)
        {
            try
            {
                String logDir = GetFolderLog();

                // The level test runs after GetFolderLog, so a failure resolving the folder is
                // swallowed even for a message that would have been dropped.
                if(LogLevel > LogLevelPP)
                {
                    return;
                }

                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                // The file is opened in append mode and disposed after each line, so it is not
                // held open between calls. An empty name from GetLogNameToday makes the
                // StreamWriter constructor throw, and the catch below swallows that.
                using (StreamWriter w = new StreamWriter(GetLogNameToday(), true))
                {
                    w.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " => " + Content);
                }
            }
            catch
            {
                //Ne rien faire en cas d'erreur d'écriture
            }
        }

    }
}
