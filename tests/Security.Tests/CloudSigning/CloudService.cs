using System;
using System.Diagnostics;
using System.IO;
using ChromeQUAVITROConnector;
using ChromeQUAVITROConnector_DLL.Api;
using Security.Tests.Common;
using Security.Tests.CPDLL;
using SigningService;
using Xunit;

namespace Security.Tests.CloudSigning
{
    /// <summary>
    /// The stand-in signing service of stubs/SigningService, in this process, at the ports of the
    /// tests' blob file; its CA is trusted in the temporary Mono store of MonoStore (cert-sync --user
    /// with the XDG_CONFIG_HOME that MonoStore set).
    /// </summary>
    public sealed class CloudService : IDisposable
    {
        public const string Pin = "246810";
        public StandInSigningService Service { get; }

        public CloudService()
        {
            // The tests' blob file, also beside the connector exe (the test assemblies may run from a shadow copy).
            StandInBlobFile.Ensure().Write(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPDLL.blobs"));
            Service = new StandInSigningService(Path.Combine(MonoStore.Dir, "csc-ca"), Pin);
            using (var p = Process.Start(new ProcessStartInfo("cert-sync", "--user " + Service.CaFile) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            Service.Start();
        }

        /// <summary>A fresh cloud job for provider csc: no session file, no session or SAD in memory.</summary>
        public static void NewJob(ApiHelper.EnumCSCConstructeur csc)
        {
            File.Delete(ApiHelper.PATH_JETON_SESSION);
            QUAVITROHelper.CloudSignatureData = new ChromeQUAVITROConnector_DLL.CloudSignatureResponse { Csc = csc };
            QUAVITROHelper.CodePin = "";
            CertHelper.CleanListeCertificates();
        }

        public void Dispose() => Service.Dispose();
    }

    [CollectionDefinition("CloudSigning", DisableParallelization = true)]
    public class CloudSigningCollection : ICollectionFixture<CloudService> { }
}
