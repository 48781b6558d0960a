// Stand-in for the remote signing service and its sign-in page: runs StandInSigningService until it is
// stopped (Ctrl+C or kill).
//
//   mono SigningService.exe [--dir <folder>] [--pin <PIN>]
//
// The ports, client credentials and CSC key come from CPDLL.blobs beside CPDLL.dll (write it with
// stubs/CPDLLBlobs, the same file as the connector's). --dir keeps the test CA (default: ./csc-ca);
// Mono must trust its ca.crt once: cert-sync --user <folder>/ca.crt. --pin "" asks no PIN.
using System;

namespace SigningService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = "csc-ca", pin = "123456";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--dir") dir = args[i + 1];
                else if (args[i] == "--pin") pin = args[i + 1];
                else { Console.Error.WriteLine("usage: SigningService [--dir <folder>] [--pin <PIN>]"); return 2; }
            }
            using (var service = new StandInSigningService(dir, pin))
            {
                service.Start();
                Console.WriteLine("Signing service on 127.0.0.1 ports " + string.Join(", ", service.Ports) + "; CA " + service.CaFile);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            return 0;
        }
    }
}
