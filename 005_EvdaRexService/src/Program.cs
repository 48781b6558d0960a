using System.ServiceProcess;

namespace EvdaRex_Service
{
    static class Program
    {
        /// <summary>
        /// The service host (the Windows service control manager, or mono-service) runs MainService.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new MainService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
