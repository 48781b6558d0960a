using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Process, file and printing helpers.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Opens a file, folder or program the way the shell does; waits for it to end when asked.
        /// Failures are dropped.
        /// </summary>
        public static void OpenProcess(string path, bool waitForExit)
        {
            try
            {
                Process process = Process.Start(path);
                if (waitForExit && process != null)
                    process.WaitForExit();
            }
            catch
            {
            }
        }

        public static void OpenProcess(string path, string arguments)
        {
            try
            {
                Process.Start(path, arguments);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the program with the arguments; true when it ran and, if waited for, ended with exit
        /// code 0.
        /// </summary>
        public static bool OpenProcess(string path, string arguments, bool waitForExit)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path, arguments);
                info.UseShellExecute = false;
                using (Process process = Process.Start(info))
                {
                    if (!waitForExit)
                        return true;
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        public static void OpenURL(string url)
        {
            OpenProcess(url, false);
        }

        /// <summary>
        /// True on a Windows Server edition (InstallationType "Server" in the registry); false
        /// elsewhere, Mono included.
        /// </summary>
        public static bool IsRunningOnWindowsServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion"))
                return key != null && "Server".Equals(key.GetValue("InstallationType") as string, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Time since the program's file was installed.
        /// </summary>
        public static TimeSpan GetApplicationAge()
        {
            return DateTime.Now - File.GetCreationTime(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// True when another process holds the file open, so it cannot be opened alone.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Prints the file on the named printer: through the shell's printto verb on Windows, through
        /// the CUPS lp command elsewhere. True when the print job was handed on.
        /// </summary>
        public static bool PrintPDF(string file, string printerName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return OpenProcess("lp", string.Format("-d \"{0}\" \"{1}\"", printerName, file), true);
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(file, "\"" + printerName + "\"");
                info.Verb = "printto";
                info.CreateNoWindow = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                Process.Start(info);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool PrintPDFUsing2Printer(string file, string printerName)
        {
            return PrintPDF(file, printerName);
        }

        /// <summary>
        /// Deletes every folder below baseDir with its content. The root folder and the files directly in
        /// it stay when isRootDir is true.
        /// </summary>
        public static void RecursiveDelete(DirectoryInfo baseDir, bool isRootDir)
        {
            if (!baseDir.Exists)
                return;
            foreach (DirectoryInfo dir in baseDir.GetDirectories())
                RecursiveDelete(dir, false);
            if (!isRootDir)
                baseDir.Delete(true);
        }
    }
}
