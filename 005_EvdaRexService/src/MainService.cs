/*
 * Runs as a Windows service that repeatedly launches a configured executable in silent mode.
 * OnStart waits startInterval, reads and checks the settings from the app configuration, then
 * starts a background thread running RunInBackground. That thread launches the program through
 * OpenProcess, waits for it to exit, sleeps sleepInterval and repeats until OnStop aborts it.
 * OnStart fills the setting properties and the thread reads them, and the thread field links
 * OnStart to OnStop.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;

namespace EvdaRex_Service
{
    public class MainService : ServiceBase
    {
        /// <summary>
        /// OnStart creates and starts this thread. It stays null if OnStart fails before that step,
        /// and then OnStop's Abort call throws and the catch there logs it.
        /// </summary>
        protected Thread thread = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Both intervals hold milliseconds once OnStart has run, while the configuration gives
        /// seconds.
        /// </summary>
        public int startInterval { get; set; }
        public int sleepInterval { get; set; }
        public string evdaRex { get; set; }
        public int serviceInterval { get; set; }

        public MainService()
        {
            InitializeComponent();

        }

        protected override void OnStart(string[] args)
        {
            try
            {
                Logger.Log(Logger.LOG_LEVEL.Info, "Starting Service EvdaRex", Logger.LOGGER_NAME.Service);
                Logger.Log(Logger.LOG_LEVEL.Info, "Loading Configurations Started", Logger.LOGGER_NAME.Service);

                // A setting of "30" becomes 30000 ms. A missing or non-numeric value makes
                // int.Parse throw, which the catch below logs and rethrows.
                startInterval = int.Parse(ConfigurationManager.AppSettings["startInterval"]) * 1000;
                // OnStart blocks for startInterval here before reading the other settings, so the
                // service stays in start pending for that time.
                Thread.Sleep(startInterval);
                sleepInterval = int.Parse(ConfigurationManager.AppSettings["sleepInterval"]) * 1000;
                evdaRex = ConfigurationManager.AppSettings["evdaRex"];
                if (string.IsNullOrEmpty(evdaRex)) throw new Exception("Unable to start service, missing configuration for evdaRex path");
                // The path must name an existing file, because it is passed straight to
                // Process.Start as the program to run.
                if (!System.IO.File.Exists(evdaRex)) throw new Exception("Unable to start service, missing evdaRex installation in folder: " + evdaRex);

                Logger.Log(Logger.LOG_LEVEL.Info, "Loading Configurations Ended", Logger.LOGGER_NAME.Service);
                Logger.Log(Logger.LOG_LEVEL.Info, "Creating Background Thread Started", Logger.LOGGER_NAME.Service);

                this.thread = new Thread(new ThreadStart(this.RunInBackground));

                Logger.Log(Logger.LOG_LEVEL.Info, "Creating Background Thread Ended", Logger.LOGGER_NAME.Service);
                Logger.Log(Logger.LOG_LEVEL.Info, "Starting service thread Started", Logger.LOGGER_NAME.Service);

                this.thread.Start();

                Logger.Log(Logger.LOG_LEVEL.Info, "Starting service thread Ended", Logger.LOGGER_NAME.Service);
              
            }
            catch (Exception ex) {
                // A startup failure is logged and thrown on, so the service host reports that the
                // service failed to start.
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Starting Service EvdaRex,  See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
                throw;
            }
        }

        protected void RunInBackground()
        {
            try
            {
                // Each pass runs the program to completion before sleeping, so runs never overlap
                // and the gap is measured from one run's exit to the next start.
                while (true)
                {
                    try
                    {
                        Logger.Log(Logger.LOG_LEVEL.Info, "Running Background Thread Started", Logger.LOGGER_NAME.Service);

                        OpenProcess(evdaRex, "/silent:1", true);

                        Logger.Log(Logger.LOG_LEVEL.Info, "Running Background Thread Ended", Logger.LOGGER_NAME.Service);

                    }
                    catch (Exception ex) {
                        Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Running Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
                    }
                    // The sleep follows the inner catch, so a failing launch is retried after
                    // sleepInterval instead of looping without pause.
                    Thread.Sleep(sleepInterval);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Running Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
            }
        }

        protected override void OnStop()
        {
            try
            {
                Logger.Log(Logger.LOG_LEVEL.Info, "Stopping Service and Background Thread of EvdaRex Started", Logger.LOGGER_NAME.Service);

                // Abort ends the loop in RunInBackground. It does not stop a launched program that
                // is still running.
                this.thread.Abort();

                Logger.Log(Logger.LOG_LEVEL.Info, "Stopping Service and Background Thread of EvdaRex Ended", Logger.LOGGER_NAME.Service);

            }
            catch (Exception ex) {
                Logger.Log(Logger.LOG_LEVEL.Warn, "Failed Stopping Background Thread, See Exception:" + ex.Message, Logger.LOGGER_NAME.Service);
            
            }
            
        }

        /// <summary>
        /// Starts the program with its output redirected, which requires UseShellExecute to be
        /// false, and optionally waits for it to exit. It returns true on every path that gets past
        /// Start, so failures show up only as exceptions.
        /// </summary>
        public static bool OpenProcess(string path, string Arguments, bool waitForExit)
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.WindowStyle = ProcessWindowStyle.Maximized;
            startInfo.Arguments = Arguments;
            startInfo.FileName = path;
            process.StartInfo = startInfo;
            process.EnableRaisingEvents = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;

            process.Start();
            // The redirected output is read (and dropped) so the program never blocks writing it.
            process.BeginOutputReadLine();
            if (waitForExit)
            {
                process.WaitForExit();
                process.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Releases the designer container created in InitializeComponent before the base service
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "EvdaRex_Service";
        }

        #endregion
    }
}
