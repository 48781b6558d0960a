using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaRex_Service;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Security.Tests.EvdaRexService
{
    /// <summary>
    /// Drives MainService as mono-service does (OnStart, then OnStop) in an AppDomain of its own,
    /// whose configuration file holds the appSettings of the test, and collects what it logs
    /// under the logger Service. OnStart waits startInterval (1 s here) before it reads the rest.
    /// </summary>
    public class ServiceDriver : MarshalByRefObject
    {
        private class Service : MainService
        {
            public void RunOnStart() => OnStart(new string[0]);
            public void RunOnStop() => OnStop();
            public bool HasThread => thread != null;
            public void WaitForThread() => thread?.Join(5000);
        }

        public static string[] Run(string evdaRex, int sleepInterval, int runMs, out bool threadStarted)
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings><add key=\"startInterval\" value=\"1\" />"
                + "<add key=\"sleepInterval\" value=\"" + sleepInterval + "\" /><add key=\"evdaRex\" value=\"" + evdaRex + "\" />"
                + "</appSettings></configuration>");
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            // The domain is not unloaded: under Mono, unloading it can bring the test host down.
            AppDomain domain = AppDomain.CreateDomain("EvdaRex_Service", null, setup);
            var driver = (ServiceDriver)domain.CreateInstanceAndUnwrap(typeof(ServiceDriver).Assembly.FullName, typeof(ServiceDriver).FullName);
            return driver.StartAndStop(runMs, out threadStarted);
        }

        public string[] StartAndStop(int runMs, out bool threadStarted)
        {
            var memory = new MemoryTarget { Layout = "${level} ${message}" };
            var logging = new LoggingConfiguration();
            logging.AddRule(LogLevel.Debug, LogLevel.Fatal, memory, "Service");
            LogManager.Configuration = logging;

            var service = new Service();
            try { service.RunOnStart(); }
            catch (Exception) { } // a failed start is thrown on to the service host; the tests read its log
            Thread.Sleep(runMs);
            threadStarted = service.HasThread;
            service.RunOnStop();
            service.WaitForThread(); // the aborted thread still logs: let it end before the logs are read
            return memory.Logs.ToArray();
        }
    }

    public class MainServiceRunsTests
    {
        [Fact]
        public void OnStart_RunsTheProgramWithSilentAgainAfterSleepInterval_UntilOnStop()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evdarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, "EvdaRex.sh"), runs = Path.Combine(dir, "runs.txt");
            // Each run also writes more output than a pipe holds.
            File.WriteAllText(program, "#!/bin/sh\necho \"$*\" >> '" + runs + "'\nseq 1 20000\n");
            Process.Start("chmod", "+x " + program).WaitForExit();

            string[] logs = ServiceDriver.Run(program, 1, 2500, out bool threadStarted);
            int runsAtStop = File.ReadAllLines(runs).Length;
            Thread.Sleep(1500);

            Assert.True(threadStarted);
            Assert.InRange(runsAtStop, 2, 3);
            Assert.All(File.ReadAllLines(runs), line => Assert.Equal("/silent:1", line));
            Assert.Equal(runsAtStop, File.ReadAllLines(runs).Length);
            Assert.Contains("Info Running Background Thread Ended", logs);
            Assert.Contains("Info Stopping Service and Background Thread of EvdaRex Ended", logs);
        }
    }

    public class MainServiceMissingProgramTests
    {
        [Fact]
        public void OnStart_WithAMissingProgram_LogsItAndStartsNoThread()
        {
            string program = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "EvdaRex.exe");

            string[] logs = ServiceDriver.Run(program, 1, 0, out bool threadStarted);

            Assert.False(threadStarted);
            Assert.Contains("Warn Failed Starting Service EvdaRex,  See Exception:Unable to start service, missing evdaRex installation in folder: " + program, logs);
        }
    }
}
