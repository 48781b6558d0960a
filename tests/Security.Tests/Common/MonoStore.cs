// Shared test helper: Mono's current-user certificate store (the stand-in for the Windows store,
// X509Store(StoreName.My, StoreLocation.CurrentUser)) in a temporary folder, and certificates put
// into it with their private keys.
//
// Use:
//   using (MonoStore cert = MonoStore.Create("Test-Store"))   // a new self-signed RSA-2048 certificate
//   { ... cert.Base64 ... cert.Certificate ... }              // (digitalSignature, nonRepudiation)
//   MonoStore.Create("Test-Store", "01AB")                    // the same with serial 01AB
//   using (MonoStore cert = MonoStore.Add(der, "/path/key.pem"))  // a given certificate and its PEM key
//   Dispose removes the certificate and its key pair from the store.
//
// What it holds:
//   Dir          the temp folder given to Mono as XDG_CONFIG_HOME on first use of this class (the
//                store is Dir/.mono/certs/My, the keys Dir/.mono/keypairs); removed at exit.
//                Mono fixes these paths at the first use of a store or key pair in the process, so the
//                test assembly's module initializer sets the variable before any test runs. It is
//                inherited by child processes (for example the connector exe): they see the same store.
//   Certificate  the certificate as the store gives it back (HasPrivateKey is true)
//   Base64       Base64 of its DER, as the connector's x509Cert field carries it
// Needs openssl (Create only).
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Security.Tests.Common
{
    public sealed class MonoStore : IDisposable
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "monostore-" + Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MonoStore).TypeHandle);

        static MonoStore()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Dir, true); } catch { } };
        }

        public X509Certificate2 Certificate { get; }
        public string Base64 => Convert.ToBase64String(Certificate.RawData);

        private MonoStore(X509Certificate2 certificate) { Certificate = certificate; }

        public static MonoStore Create(string commonName, string serialHex = null)
        {
            string dir = Path.Combine(Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var psi = new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -outform DER -out cert.der -days 3650 -subj /CN=" + commonName
                + " -addext keyUsage=critical,digitalSignature,nonRepudiation" + (serialHex == null ? "" : " -set_serial 0x" + serialHex)) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            // Mono gives a store certificate back without its key when a private key part, at its
            // full length, starts with a zero byte (about 1 key in 50): such a key is made again.
            do
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                        throw new InvalidOperationException("openssl req failed: " + output);
                }
            while (!FullLengthParts(Path.Combine(dir, "key.pem")));
            return Add(File.ReadAllBytes(Path.Combine(dir, "cert.der")), Path.Combine(dir, "key.pem"));
        }

        private static bool FullLengthParts(string pemKeyPath)
        {
            using (var reader = new StreamReader(pemKeyPath))
            {
                var k = (RsaPrivateCrtKeyParameters)new PemReader(reader).ReadObject();
                return k.Exponent.BitLength > 2040 && k.P.BitLength > 1016 && k.Q.BitLength > 1016
                    && k.DP.BitLength > 1016 && k.DQ.BitLength > 1016 && k.QInv.BitLength > 1016;
            }
        }

        public static MonoStore Add(byte[] certDer, string pemKeyPath)
        {
            var cert = new X509Certificate2(certDer);
            RSAParameters key;
            using (var reader = new StreamReader(pemKeyPath))
                key = DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)new PemReader(reader).ReadObject());

            using (var csp = new RSACryptoServiceProvider(KeyContainer(cert)))
            {
                csp.ImportParameters(key);
                csp.PersistKeyInCsp = true; // saves the key imported (set before, it saves a new one)
            }
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            // Read back through a new store object: the certificate then comes with its key.
            store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 c in new X509Certificate2Collection(store.Certificates))
                if (c.Thumbprint == cert.Thumbprint && c.HasPrivateKey)
                {
                    store.Close();
                    return new MonoStore(c);
                }
            store.Close();
            throw new InvalidOperationException("the certificate is not in the store with its key after Add");
        }

        // Mono looks a store certificate's key up in the key pair container named by the hex hash
        // of its to-be-signed part, with the hash of its signature algorithm.
        private static CspParameters KeyContainer(X509Certificate2 cert)
        {
            byte[] tbs = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(cert.RawData).GetTbsCertificate();
            using (var hash = HashAlgorithm.Create(cert.SignatureAlgorithm.FriendlyName.Replace("RSA", "")))
                return new CspParameters { KeyContainerName = BitConverter.ToString(hash.ComputeHash(tbs)).Replace("-", "") };
        }

        public void Dispose()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Certificate);
            store.Close();
            using (var csp = new RSACryptoServiceProvider(KeyContainer(Certificate)))
                csp.PersistKeyInCsp = false;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // Declared here for net48; the C# compiler calls methods bearing it when the assembly loads.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
