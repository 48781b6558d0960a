using System;
using System.ServiceProcess;

namespace ReadCertificate.Classes
{
    /// <summary>
    /// This Class implements some common Windows Windows Services handling
    /// </summary>
    public class Services
    {      
                /// <summary>
        /// Start a service	
        /// </summary>
        public static void StartService(string serviceName, int timeoutMilliseconds)
        {
            // create a new service controller
            ServiceController service = new ServiceController(serviceName);
            // Failures are swallowed: an unknown service, a service already running or a timeout
            // all return silently.
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
                return;
            }
            finally
            {
                service.Dispose();
            }
        }       
        //
        // Get a Windows service's status / state
        //
        public static ServiceControllerStatus GetServicesStatus(string serviceName)
        {
            // Any failure, including a missing service, is reported as Stopped.
            try
            {
                // create a new service controller
                using (ServiceController service = new ServiceController(serviceName))
                    // access service status
                    return service.Status;
            }
            catch
            {
                // Probably service is not installed - just say it is stopped
                return ServiceControllerStatus.Stopped;
            }
        }        
        /// <summary>
        /// Restart a service	
        /// </summary>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            // create a new service controller
            ServiceController service = new ServiceController(serviceName);
            try
            {
                // One timeout budget covers both the stop and the start.
                int TickCount = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // Stopping a service that is not running throws, so a stopped one is only started.
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                // count the rest of the timeout
                int nextTick = Environment.TickCount;
                // The start gets what is left of the budget. For example, with 10000 ms and a stop
                // that takes 3000 ms, the start waits up to 7000 ms. If the stop used the whole
                // budget, the value goes negative, WaitForStatus throws and the method returns.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (nextTick - TickCount));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
                return;
            }
            finally
            {
                service.Dispose();
            }
        }       
        /// <summary>
        /// Stop a service	
        /// </summary>
        public static void StopService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            // A stop or timeout failure returns silently, so callers must check the status
            // themselves.
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {
                return;
            }
            finally
            {
                service.Dispose();
            }
        }
    }
}
