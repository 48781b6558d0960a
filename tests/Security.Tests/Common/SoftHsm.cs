// Shared test helper: a SoftHSM2 token standing in for the smart cards and the Utimaco HSM that the
// parts reach over PKCS#11. Made once per test process, in a temp folder removed at exit.
//
// Use:
//   [Collection(SoftHsm.Collection)]   // every test that loads the PKCS#11 module: they run one at a
//   public class MyTests { ... }        // time, and each must Dispose the Pkcs11 it opens.
//   var hsm = SoftHsm.Shared;           // makes the tokens on first use
//
// What it holds:
//   ModulePath        /usr/lib/softhsm/libsofthsm2.so
//   UtimacoLibName    the Windows path that 006's ConfigManager names; on first use a link of that
//                     exact file name to ModulePath is made in LibDir (<test output>/hsmlib), and
//                     Common/SoftHsm.runsettings puts "hsmlib" on LD_LIBRARY_PATH, so dlopen finds it
//   ConfPath          the SOFTHSM2_CONF file; it is also set in this process's environment, which
//                     SoftHSM reads at C_Initialize (each new Pkcs11)
//   TokenLabel "TEST", UserPin "1234", SoPin "5678": the token with an RSA-2048 key pair (label
//                     KeyLabel "00000PRV", CKA_ID KeyId 0x01), the leaf certificate (CertLabel
//                     "00000CRT", id 01) and the root CA certificate (label "ROOTCA", id 02)
//   EmptyTokenLabel "EMPTY": a second token, same PINs, with no objects
//   LeafCertDer, RootCertDer, Chain (leaf then root; the root is self-signed and signed the leaf)
//   Dir               the temp folder (also holds leaf.key, the leaf's PKCS#8 PEM private key)
// Needs softhsm2, opensc (pkcs11-tool) and openssl.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.Common
{
    [CollectionDefinition(SoftHsm.Collection, DisableParallelization = true)]
    public class SoftHsmCollection { }

    public sealed class SoftHsm
    {
        public const string Collection = "SoftHsm";
        public const string ModulePath = "/usr/lib/softhsm/libsofthsm2.so";
        public const string UtimacoLibName = @"C:\Program Files\Utimaco\CryptoServer\Lib\cs_pkcs11_R2.dll";
        public const string TokenLabel = "TEST", EmptyTokenLabel = "EMPTY", UserPin = "1234", SoPin = "5678";
        public const string KeyLabel = "00000PRV", CertLabel = "00000CRT";
        public static readonly byte[] KeyId = { 0x01 };
        public static readonly string LibDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hsmlib");

        private static readonly Lazy<SoftHsm> shared = new Lazy<SoftHsm>(() => new SoftHsm());
        public static SoftHsm Shared => shared.Value;

        public string Dir { get; }
        public string ConfPath { get; }
        public byte[] LeafCertDer { get; }
        public byte[] RootCertDer { get; }
        public List<byte[]> Chain => new List<byte[]> { LeafCertDer, RootCertDer };

        private SoftHsm()
        {
            Dir = Path.Combine(Path.GetTempPath(), "softhsm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "tokens"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Dir, true); } catch { } };
            ConfPath = Path.Combine(Dir, "softhsm2.conf");
            File.WriteAllText(ConfPath, "directories.tokendir = " + Path.Combine(Dir, "tokens") + "\nobjectstore.backend = file\nlog.level = ERROR\n");
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", ConfPath);

            Directory.CreateDirectory(LibDir);
            Run("ln", "-sf " + ModulePath + " \"" + Path.Combine(LibDir, UtimacoLibName) + "\"");

            // root CA -> leaf, both RSA-2048
            File.WriteAllText(Path.Combine(Dir, "leaf.ext"), "basicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,nonRepudiation\n");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -days 3650 -subj /CN=Test-Root-CA"
                + " -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign");
            Run("openssl", "req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /CN=Test-Signer/O=Security-Tests");
            Run("openssl", "x509 -req -in leaf.csr -CA root.pem -CAkey root.key -CAcreateserial -days 3650 -extfile leaf.ext -out leaf.pem");
            Run("openssl", "x509 -in leaf.pem -outform DER -out leaf.der");
            Run("openssl", "x509 -in root.pem -outform DER -out root.der");
            LeafCertDer = File.ReadAllBytes(Path.Combine(Dir, "leaf.der"));
            RootCertDer = File.ReadAllBytes(Path.Combine(Dir, "root.der"));

            foreach (string label in new[] { TokenLabel, EmptyTokenLabel })
                Run("softhsm2-util", "--init-token --free --label " + label + " --pin " + UserPin + " --so-pin " + SoPin);
            Run("softhsm2-util", "--import leaf.key --token " + TokenLabel + " --label " + KeyLabel + " --id 01 --pin " + UserPin);
            string tool = "--module " + ModulePath + " --token-label " + TokenLabel + " --login --pin " + UserPin + " --write-object ";
            Run("pkcs11-tool", tool + "leaf.der --type cert --label " + CertLabel + " --id 01");
            Run("pkcs11-tool", tool + "root.der --type cert --label ROOTCA --id 02");
        }

        private void Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + " failed: " + output);
            }
        }
    }
}
