/*
 * Runs the connector executable as a child mono process and exchanges one length-prefixed JSON
 * message per call. It checks each reply's RSA signature against the public key taken from the
 * blob file before returning the reply's Content element. Each test gets its own temporary folder,
 * used as both working directory and HOME, with a config.ini naming the SoftHSM2 module, so
 * install files and manifests land there and are deleted afterwards. The public key is loaded once
 * for the whole run, and the constructor forces that load so the blob file sits beside the
 * executable before any process starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Security.Tests.Common;
using Security.Tests.CPDLL;
using Xunit;

namespace Security.Tests.Connector
{
    /// <summary>
    /// ChromeQUAVITROConnector.exe run as the browser runs it: a child process under mono with the
    /// extension's origin as argument, one framed JSON message on stdin, one framed reply on stdout
    /// whose signature must verify with the stand-in key of CPDLL.blobs. config.ini, in the working
    /// folder, names the shared SoftHSM2 token.
    /// </summary>
    [Collection(SoftHsm.Collection)]
    public class ConnectorExeTests : IDisposable
    {
        /// <summary>
        /// The executable is taken from the test assembly's base directory, which is also where the
        /// blob file is written.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChromeQUAVITROConnector.exe");
        private readonly SoftHsm hsm = SoftHsm.Shared;
        /// <summary>
        /// Lazy runs the initializer once for all test instances. Its value is the RSA public key
        /// in XML form that Call checks every reply against.
        /// </summary>
        private static readonly Lazy<string> publicKey = new Lazy<string>(() =>
        {
            // The stand-in blobs of the CPDLL tests, also beside the exe (the test assemblies may run from a shadow copy).
            var blobs = StandInBlobFile.Ensure();
            blobs.Write(Path.Combine(Path.GetDirectoryName(Exe), "CPDLL.blobs"));
            return blobs.PublicKeyXml;
        });
        /// <summary>
        /// A fresh folder per test instance (Guid "N" format gives 32 hex digits without hyphens),
        /// so one test's config or installed files never reach another.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "connector-" + Guid.NewGuid().ToString("N"));

        public ConnectorExeTests()
        {
            // Reading Value runs the lazy initializer here; otherwise the first child could start
            // before the blob file exists beside the executable.
            Assert.NotNull(publicKey.Value); // writes CPDLL.blobs before the first run
            Directory.CreateDirectory(work);
            // Only CHEMIN_DLL is written, so a GetDLL message without cheminDll answers with this
            // module path, as the theory expects.
            File.WriteAllText(Path.Combine(work, "config.ini"), "CHEMIN_DLL=" + SoftHsm.ModulePath + "\n");
        }

        public void Dispose()
        {
            // Any failure to delete is ignored, so cleanup never fails a test.
            try { Directory.Delete(work, true); } catch { }
        }

        [Theory]
        [InlineData("{'action':'TesterConnexion'}", "OK_01_CONNEXION_EXE_REUSSIE")]
        [InlineData("{'action':'GetVersionExecutable'}", "1.0.0.70")]
        [InlineData("{'action':'GetVersion'}", "1.0.0.70")]
        [InlineData("{'action':'GetVersion','versionInExtension':'1.0.0.70'}", "VERSION_EXE_OK")]
        [InlineData("{'action':'GetVersion','versionInExtension':'1.0.0.71'}", "EXE_NEEDS_UPDATE")]
        [InlineData("{'action':'GetDLL'}", SoftHsm.ModulePath)]
        [InlineData("{'action':'GetDLL','cheminDll':'/opt/autre/libpkcs11.so'}", "/opt/autre/libpkcs11.so")]
        [InlineData("{'action':'GetCodePin'}", "INF_01_NO_CODE_PIN")]
        [InlineData("{'action':'GetCodePin','codePin':'4321'}", "4321")]
        [InlineData("{'action':'GetCertificat'}", "ERR_03_NO_CERTIFICATE_SELECTED")]
        [InlineData("{'action':'Inconnue'}", "ERR_02_ACTION_UNKOWN")]
        [InlineData("{'action':'SignWithoutPopup','dataToSign':'x','codePin':'1234'}", "ERR_10_HTML_ABSENT")]
        public void Action_AnswersFromItsFieldOrConfig(string message, string expected)
        {
            Assert.Equal(expected, Call(message));
        }

        [Fact]
        public void Config_IsReadPastABlankLine()
        {
            // The blank line sits between two keys, so finding CHEMIN_DLL on the third line shows
            // that reading goes on past it.
            File.WriteAllText(Path.Combine(work, "config.ini"), "FORCE_PKCS11=1\n\nCHEMIN_DLL=" + SoftHsm.ModulePath + "\n");
            Assert.Equal(SoftHsm.ModulePath, Call("{'action':'GetDLL'}"));
        }

        [Fact]
        public void TokenActions_ListTheCertificate_AndItsRemainingTries()
        {
            string leaf = Convert.ToBase64String(hsm.LeafCertDer);

            // The exact match holds only while the leaf is the one certificate the exe lists; the
            // token reports 3 remaining tries.
            Assert.Equal(leaf, Call("{'action':'GetJsonListeCertificats'}"));
            Assert.Equal("3", Call("{'action':'GetNbTentativesRestantes','x509Cert':'" + leaf + "'}"));
        }

        [Fact]
        public void ListerCertificatsCAPI_ListsTheStoreCertificate()
        {
            // The reply is a semicolon-separated list, so the store certificate's base64 must be
            // one of its items.
            using (MonoStore store = MonoStore.Create("Test-Connector-Exe")) // the child inherits the store's XDG_CONFIG_HOME
                Assert.Contains(store.Base64, Call("{'action':'ListerCertificatsCAPI'}").Split(';'));
        }

        [Fact]
        public void UnansweredDialog_EndsWithErr13_AfterDureeTimeout()
        {
            // Nothing answers the dialog, so the reply comes only once the message's dureeTimeout
            // has run out; Call's 30-second wait bounds the test.
            Assert.Equal("ERR_13_TIMEOUT_EXPIRED", Call("{'action':'ShowAPropos','dureeTimeout':'1000'}"));
        }

        [Fact]
        public void Install_WritesTheManifestsAndFiles_ThenShowsFormExeAJourOnce()
        {
            // Started without an origin argument, the executable runs its install path instead of
            // reading a message.
            using (Process first = Start(null))
            {
                // The form is shown once alreadyinstalled.txt is written: close it by ending the process.
                string installed = Path.Combine(work, "alreadyinstalled.txt");
                // Polls for the marker file up to 300 times at 100 ms each, about 30 s in all.
                for (int i = 0; i < 300 && !File.Exists(installed); i++) System.Threading.Thread.Sleep(100);
                Assert.True(File.Exists(installed));
                // The one-second pause gives the form time to open; a process still running
                // afterwards is the sign that it waits on that form.
                System.Threading.Thread.Sleep(1000);
                Assert.False(first.HasExited); // FormExeAJour is open
                first.Kill();
            }
            // version.txt must hold exactly the version text, with nothing after it.
            Assert.Equal("1.0.0.70", File.ReadAllText(Path.Combine(work, "version.txt")));
            // Both manifests are looked for under the per-test folder, because Start sets HOME to
            // it.
            var chrome = JObject.Parse(File.ReadAllText(Path.Combine(work, ".config/google-chrome/NativeMessagingHosts/fr.jalmera.quavitro.host.json")));
            var firefox = JObject.Parse(File.ReadAllText(Path.Combine(work, ".mozilla/native-messaging-hosts/fr.jalmera.quavitro.host.json")));
            foreach (JObject manifest in new[] { chrome, firefox })
            {
                Assert.Equal("fr.jalmera.quavitro.host", (string)manifest["name"]);
                Assert.Equal("stdio", (string)manifest["type"]);
                // The manifest path names the executable inside the working folder, not the one
                // the test started.
                Assert.Equal(Path.Combine(work, "ChromeQUAVITROConnector.exe"), (string)manifest["path"]);
            }
            Assert.Equal(4, chrome["allowed_origins"].Count());
            Assert.Equal(2, firefox["allowed_extensions"].Count());

            // Installed already: no form, the program quits by itself.
            using (Process second = Start(null))
                Assert.True(second.WaitForExit(30000));
        }

        /// <summary>
        /// Sends one framed message and returns the Content of the framed reply, once its signature
        /// has been checked over the response without its Signature element.
        /// </summary>
        private string Call(string message)
        {
            string xml;
            using (Process p = Start("chrome-extension://test-extension-id/"))
            {
                // Parsing and re-serializing with Formatting.None turns the single-quoted test
                // JSON into compact standard JSON.
                byte[] json = Encoding.UTF8.GetBytes(JObject.Parse(message).ToString(Newtonsoft.Json.Formatting.None));
                Stream stdin = p.StandardInput.BaseStream;
                // The 4-byte length prefix comes from BitConverter, so it is written in the
                // machine's byte order, followed by the UTF-8 body.
                stdin.Write(BitConverter.GetBytes(json.Length), 0, 4);
                stdin.Write(json, 0, json.Length);
                stdin.Flush();
                Stream stdout = p.StandardOutput.BaseStream;
                int length = BitConverter.ToInt32(Read(stdout, 4), 0);
                Assert.InRange(length, 1, 1 << 20); // an unframed reply reads as a wild length
                byte[] reply = Read(stdout, length);
                // The process must exit by itself after its single reply.
                Assert.True(p.WaitForExit(30000));
                // The reply JSON's text field holds base64 of the UTF-8 response XML.
                xml = Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(Encoding.UTF8.GetString(reply))["text"]));
            }
            // Without Singleline the pattern cannot cross a newline, so the Signature element must
            // sit on one line.
            string signature = Regex.Match(xml, "<Signature>(.*)</Signature>").Groups[1].Value;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey.Value);
                // The checked bytes are the XML with the whole Signature element removed, so the
                // signature must cover exactly that remaining text.
                byte[] signed = Encoding.UTF8.GetBytes(xml.Replace("<Signature>" + signature + "</Signature>", ""));
                // The XML is passed as the failure message, so a failed check shows the reply.
                Assert.True(rsa.VerifyData(signed, "SHA256", Convert.FromBase64String(signature)), xml);
            }
            // Singleline lets Content span lines; if there is no Content element, the failed match
            // yields an empty string.
            return Regex.Match(xml, "<Content>(.*)</Content>", RegexOptions.Singleline).Groups[1].Value;
        }

        private Process Start(string origin)
        {
            // The executable path is quoted, and the origin is appended as a further argument only
            // when one is given.
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\"" + (origin == null ? "" : " " + origin))
            {
                WorkingDirectory = work,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // SOFTHSM2_CONF points the child at the shared token's configuration.
            psi.EnvironmentVariables["SOFTHSM2_CONF"] = hsm.ConfPath;
            psi.EnvironmentVariables["HOME"] = work;
            Process p = Process.Start(psi);
            // Draining stderr in the background stops the child from blocking on a full error
            // pipe; the task is never awaited.
            p.StandardError.ReadToEndAsync();
            return p;
        }

        private static byte[] Read(Stream stream, int count)
        {
            // Stream.Read may return fewer bytes than asked, so reading loops until count bytes
            // have arrived; a zero return means the stream ended and fails the assertion instead
            // of looping forever.
            byte[] bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
                Assert.True((n = stream.Read(bytes, read, count - read)) > 0, "the reply ended early");
            return bytes;
        }
    }
}
