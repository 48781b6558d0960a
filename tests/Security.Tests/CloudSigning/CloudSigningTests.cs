/*
 * Runs the connector's cloud-signing paths against the shared CloudService fixture. Each test
 * starts from a fresh Certinomis job with the fields of a Signer message set and the platform
 * forced to Linux, and Dispose puts provider None and platform None back. One test drives the
 * connector exe through length-prefixed messages on its standard input and output; others drive
 * the signature, authentication and sign-in forms through ConnectorDialogTests steps, and two
 * check error paths. The CloudSigning collection runs them one at a time, as they share
 * QUAVITROHelper's static fields and the session file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ChromeQUAVITROConnector;
using ChromeQUAVITROConnector.Forms;
using ChromeQUAVITROConnector_DLL;
using ChromeQUAVITROConnector_DLL.Api;
using Security.Tests.Connector;
using Xunit;

namespace Security.Tests.CloudSigning
{
    /// <summary>
    /// The cloud jobs (the csc field) against the stand-in signing service: sign-in through
    /// FormWebView2 and the WebView2 stand-in, the cloud certificate listed, the PIN sent encrypted
    /// for a SAD, the hashes signed by the service.
    /// </summary>
    [Collection("CloudSigning")]
    public class CloudSigningTests : IDisposable
    {
        private readonly CloudService cloud;
        /// <summary>
        /// The certificate the service issues to the user, used to check every signature the tests
        /// obtain.
        /// </summary>
        private readonly X509Certificate2 cert;

        public CloudSigningTests(CloudService cloud)
        {
            this.cloud = cloud;
            cert = new X509Certificate2(Convert.FromBase64String(cloud.Service.UserCertificate));
            // Removes the session file and clears the SAD and PIN, so a session left by an earlier
            // test cannot skip the sign-in.
            CloudService.NewJob(ApiHelper.EnumCSCConstructeur.Certinomis);
            // Program's Main and the fields of a Signer message with csc.
            QUAVITROHelper.TypeExecutable = QUAVITROHelper.EnumTypeExecutable.SIGNATURE_AVEC_CONTRAINTE_SERVICE;
            QUAVITROHelper.ListeDLL = "";
            QUAVITROHelper.X509Cert = cloud.Service.UserCertificate;
            QUAVITROHelper.DataToSign = "Donnee utile";
            QUAVITROHelper.SignHash = true; // as Program sets it for every Signer message
            QUAVITROHelper.DataHtmlB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("<p>Virement de 2,00 EUR</p>"));
            QUAVITROHelper.HashAlgorithm = "";
            QUAVITROHelper.ModeAuth = "";
            QUAVITROHelper.ForcerAffichageMac = "";
            QUAVITROHelper.LabelBoutons = "Signer;Annuler";
            QUAVITROHelper.SigValue = null;
            PlatformHelper.SetRunningPlatform(Platform.Linux);
        }

        public void Dispose()
        {
            QUAVITROHelper.SigValue = null;
            PlatformHelper.SetRunningPlatform(Platform.None);
            // Leaves the static job data with provider None and no session file for whatever test
            // runs next.
            CloudService.NewJob(ApiHelper.EnumCSCConstructeur.None);
        }

        [Fact]
        public void GetJsonListeCertificats_WithCsc_SignsInAndListsTheCloudCertificate()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChromeQUAVITROConnector.exe");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "csc-" + Guid.NewGuid().ToString("N"))).FullName;
            // The exe runs under Mono with a new temp folder as its working directory, and the
            // session file is looked for under that folder afterwards.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" chrome-extension://test/")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                byte[] message = Encoding.UTF8.GetBytes("{\"action\":\"GetJsonListeCertificats\",\"csc\":\"certinomis\"}");
                // Each message is a 4-byte length from BitConverter, in the machine's byte order,
                // followed by the UTF-8 JSON; the reply is read back with the same framing.
                p.StandardInput.BaseStream.Write(BitConverter.GetBytes(message.Length), 0, 4);
                p.StandardInput.BaseStream.Write(message, 0, message.Length);
                p.StandardInput.BaseStream.Flush();
                var reader = new BinaryReader(p.StandardOutput.BaseStream);
                string reply = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                p.WaitForExit(30000);
                // The reply's text field carries Base64 of an XML document whose Content node
                // holds the listed certificate.
                string text = (string)Newtonsoft.Json.Linq.JObject.Parse(reply)["text"];
                var response = new XmlDocument();
                response.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                Assert.Equal(cloud.Service.UserCertificate, response.SelectSingleNode("//Content").InnerText);
            }
            // The session is kept for the next job.
            Assert.Contains("\"EnumCsc\":2", File.ReadAllText(Path.Combine(dir, ApiHelper.PATH_JETON_SESSION)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FormSignature_CloudCertificate_WrongPinGivesNoSad_RightPinSignsWithTheServiceKey()
        {
            using (var form = new FormSignature())
            {
                // Steps passed to Show: click Signer, enter 000000, a check that the form reports
                // the wrong PIN with the field still enabled and the SAD empty, then the right
                // PIN.
                ConnectorDialogTests.Show(form,
                    () => ConnectorDialogTests.Click(form, "btnSigner"),
                    () => ConnectorDialogTests.Pin(form, "PKCS11_txtCodePin", "PKCS11_btnOK", "000000"),
                    () => ConnectorDialogTests.Ctl(form, "PKCS11_lblProgression").Text == "Code PIN incorrect"
                        && ConnectorDialogTests.Ctl(form, "PKCS11_txtCodePin").Enabled && QUAVITROHelper.CloudSignatureData.SAD == "",
                    () => ConnectorDialogTests.Pin(form, "PKCS11_txtCodePin", "PKCS11_btnOK", CloudService.Pin));

                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // A SAD is kept only after the right PIN; AssertSigned then checks SigValue against
            // the service certificate.
            Assert.NotEqual("", QUAVITROHelper.CloudSignatureData.SAD);
            ConnectorDialogTests.AssertSigned(QUAVITROHelper.SigValue, cert);
        }

        [Fact]
        public void AuthentifierUtilisateur_WithCsc_AsksAgainAfterAWrongPin_ThenGivesTheResponseSignedByTheService()
        {
            // Program's AuthentifierUtilisateur: the sign-in first, then the challenge base64-encoded.
            using (var signIn = new FormWebView2())
                signIn.ShowDialog();
            QUAVITROHelper.DataToSign = Convert.ToBase64String(Encoding.UTF8.GetBytes("challenge"));
            // With X509Cert empty, the certificate is chosen in the grid instead, by PickRow
            // matching the service certificate.
            QUAVITROHelper.X509Cert = "";
            using (var form = new FormAuthentification { IsCloud = true })
            {
                var grid = (DataGridView)ConnectorDialogTests.Ctl(form, "dataGridView1");
                ConnectorDialogTests.Show(form,
                    () => ConnectorDialogTests.PickRow(grid, cloud.Service.UserCertificate),
                    () => ConnectorDialogTests.Pin(form, "txtCodePin", "sbCodePin", "000000"),
                    () => ConnectorDialogTests.Ctl(form, "lblProgression").Text == "Code PIN erroné, merci de le saisir à nouveau",
                    () => ConnectorDialogTests.Pin(form, "txtCodePin", "sbCodePin", CloudService.Pin));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                // form.Tag holds Base64 of the response, whose UTF-8 text AssertSigned checks
                // against the certificate.
                ConnectorDialogTests.AssertSigned(Encoding.UTF8.GetString(Convert.FromBase64String((string)form.Tag)), cert);
            }
        }

        [Fact]
        public void ProcessSignature_WhenTheApiCannotBeReached_SetsTheError()
        {
            // Nothing is expected to listen on loopback port 1, so the call cannot reach the API;
            // the test reads err rather than expecting an exception.
            var api = new ApiHelper(ApiHelper.EnumTypeUsage.CloudSignature, ApiHelper.EnumCSCConstructeur.Certinomis) { FQDN_API = "127.0.0.1:1" };
            string err = "";
            // The single hash is Base64 of 32 zero bytes, the length of a SHA-256 digest.
            api.ProcessSignature(new[] { Convert.ToBase64String(new byte[32]) }, "", "", cloud.Service.UserCertificate, ref err);
            Assert.NotEqual("", err);
        }

        [Fact]
        public void SignIn_WhenTheLoginUrlCallFails_EndsWithTheServiceError()
        {
            // The service knows no provider None: the form must not open and wait for a URL.
            QUAVITROHelper.CloudSignatureData.Csc = ApiHelper.EnumCSCConstructeur.None;
            // The failure comes out of the constructor itself, so Dispose runs only if
            // construction had succeeded.
            var ex = Assert.ThrowsAny<Exception>(() => new FormWebView2().Dispose());
            Assert.Contains("ERR_CONSTRUCTEUR_INCONNU", ex.Message);
        }

        [Fact]
        public void SignIn_WhenTheProviderRefusesTheCode_SavesNoSession()
        {
            using (var form = new FormWebView2())
            {
                // Not the verifier of this sign-in's challenge: the service refuses the code.
                QUAVITROHelper.CodeVerifier = "autre";
                ConnectorDialogTests.Show(form,
                    () => ConnectorDialogTests.Ctl(form, "lblP").Text == "Récupération des certificats...",
                    () => { form.Close(); return true; });
            }
            // A session file would exist only if the code exchange had succeeded.
            Assert.False(File.Exists(ApiHelper.PATH_JETON_SESSION));
        }
    }
}
