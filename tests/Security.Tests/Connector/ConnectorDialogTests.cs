using System;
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
using Security.Tests.Common;
using Xunit;

namespace Security.Tests.Connector
{
    /// <summary>
    /// 001's dialog jobs through their forms as Program opens them (Load makes them visible, then
    /// ShowDialog), driven by a timer in the dialog's own message loop: pick the certificate, give
    /// the PIN, press the button. The Tag (or SigValue) is what Program then writes back.
    /// Runs under Xvfb, on the shared SoftHSM2 token; QUAVITROHelper is static, so the collection runs alone.
    /// </summary>
    [Collection(SoftHsm.Collection)]
    public class ConnectorDialogTests : IDisposable
    {
        private readonly SoftHsm hsm = SoftHsm.Shared;
        private readonly string leaf;

        static ConnectorDialogTests()
        {
            // IniFile (read by FormSignature) finds Config.ini beside the entry assembly, which the
            // xunit AppDomain lacks. Mono sets a domain's entry assembly at its first ExecuteAssembly:
            // the blob writer's Main, without arguments, only prints its usage.
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(CPDLLBlobs.StandInBlobs).Assembly.Location);
        }

        public ConnectorDialogTests()
        {
            leaf = Convert.ToBase64String(hsm.LeafCertDer);
            // Program's Main and the fields of a Signer message.
            QUAVITROHelper.TypeExecutable = QUAVITROHelper.EnumTypeExecutable.SIGNATURE_AVEC_CONTRAINTE_SERVICE;
            QUAVITROHelper.ListeDLL = SoftHsm.ModulePath;
            QUAVITROHelper.X509Cert = leaf;
            QUAVITROHelper.CodePin = null;
            QUAVITROHelper.DataToSign = "Donnee utile";
            QUAVITROHelper.SignHash = true;
            QUAVITROHelper.DataHtmlB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("<p>Virement de 2,00 EUR</p>"));
            QUAVITROHelper.HashAlgorithm = "";
            QUAVITROHelper.ModeAuth = "";
            QUAVITROHelper.ForcerAffichageMac = "";
            QUAVITROHelper.LabelBoutons = "Signer;Annuler";
            QUAVITROHelper.SigValue = null;
            QUAVITROHelper.QuameRelOuIxbetro = false;
            PlatformHelper.SetRunningPlatform(Platform.Linux);
            CertHelper.CleanListeCertificates();
        }

        public void Dispose()
        {
            QUAVITROHelper.SigValue = null;
            QUAVITROHelper.isItce = false;
            PlatformHelper.SetRunningPlatform(Platform.None);
            CertHelper.CleanListeCertificates();
        }

        [Theory]
        [InlineData(Platform.Linux)]
        [InlineData(Platform.Mac)] // no PIN check first: the signing call itself finds the wrong PIN
        public void FormSignature_TokenCertificate_WrongPinThenRightPin_SignsWithTheTokenKey(Platform platform)
        {
            PlatformHelper.SetRunningPlatform(platform);
            string html = QUAVITROHelper.DataHtmlB64;
            using (var form = new FormSignature())
            {
                Show(form,
                    () => Click(form, "btnSigner"),
                    () => Pin(form, "PKCS11_txtCodePin", "PKCS11_btnOK", "0000"),
                    () => Ctl(form, "PKCS11_lblProgression").Text == "Code PIN incorrect" && Ctl(form, "PKCS11_txtCodePin").Enabled,
                    () => Pin(form, "PKCS11_txtCodePin", "PKCS11_btnOK", SoftHsm.UserPin));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("", form.Tag);
            }
            AssertSigned(QUAVITROHelper.SigValue, new X509Certificate2(hsm.LeafCertDer));
            // The HTML's hash, not a hash of the hash the first try left behind.
            Assert.Contains(">" + Convert.ToBase64String(SHA256.Create().ComputeHash(Convert.FromBase64String(html))) + "</ds:Object>", QUAVITROHelper.SigValue);
        }

        [Fact]
        public void FormSignature_UnknownHashAlgorithm_AbortsWithErr17()
        {
            QUAVITROHelper.HashAlgorithm = "MD5";
            using (var form = new FormSignature())
            {
                Show(form, () => Click(form, "btnSigner"), () => Pin(form, "PKCS11_txtCodePin", "PKCS11_btnOK", SoftHsm.UserPin));

                Assert.Equal(DialogResult.Abort, form.DialogResult);
                Assert.Contains(MessagesRetour.ERR_17_UNKNOWN_HASH_ALGORITHM, (string)form.Tag);
            }
        }

        [Fact]
        public void FormSignature_StoreCertificate_SignsWithItsKey()
        {
            using (MonoStore store = MonoStore.Create("Test-Connector-Store"))
            using (var form = new FormSignature())
            {
                PlatformHelper.SetRunningPlatform(Platform.Windows); // the store is listed on Windows only
                QUAVITROHelper.ForcerAffichageMac = "True";          // the HTML panel instead of Internet Explorer
                QUAVITROHelper.X509Cert = store.Base64;

                Show(form, () => Click(form, "btnSigner"));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                AssertSigned(QUAVITROHelper.SigValue, store.Certificate);
            }
        }

        [Fact]
        public void FormSignature_ItceWithoutCertificate_SaysNotFound_ThenAnnuler()
        {
            QUAVITROHelper.isItce = true;
            QUAVITROHelper.FilterSerial = "0BADC0DE"; // no such certificate: the combo stays empty
            QUAVITROHelper.X509Cert = null;
            using (var form = new FormSignature())
            {
                // The click is posted, as the message box it opens holds the timer's tick.
                Show(form,
                    () => { form.BeginInvoke((Action)(() => Click(form, "btnSigner"))); return true; },
                    () => { Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Certificat non trouvé" && f.Visible); box?.Close(); return box != null; },
                    () => Click(form, "btnQuitter"));

                Assert.Equal(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR, form.Tag);
            }
        }

        [Fact]
        public void FormSignature_Annuler_GivesErr11()
        {
            using (var form = new FormSignature())
            {
                Show(form, () => Click(form, "btnQuitter"));

                Assert.Equal(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR, form.Tag);
                Assert.Null(QUAVITROHelper.SigValue);
            }
        }

        [Fact]
        public void FormSignatureOld_CertificateInOtherBase64Layout_TakesStandardModeAsTheListedOne()
        {
            Func<string, object> sign = cert =>
            {
                QUAVITROHelper.X509Cert = cert;
                using (var form = new FormSignatureOld())
                {
                    Show(form, () => Click(form, "btnSigner"));
                    return form.Tag;
                }
            };
            // Unlisted in that layout (as in a PEM body), it takes Standard mode as the listed one does.
            Assert.Equal(sign(leaf), sign(System.Text.RegularExpressions.Regex.Replace(leaf, "(.{64})", "$1\n")));
        }

        [Theory]
        [InlineData("FIDO")]
        [InlineData("CYBER")]
        public void FormSignature_FidoAndCyber_GiveTheirAttestation(string modeAuth)
        {
            QUAVITROHelper.ModeAuth = modeAuth;
            QUAVITROHelper.X509Cert = null;
            using (var form = new FormSignature())
            {
                Show(form, () => Click(form, "btnSigner"));

                Assert.Contains("SIGN_" + modeAuth, QUAVITROHelper.SigValue);
            }
        }

        [Fact]
        public void FormAuthentification_PickTheTokenCertificate_GivesTheSignedResponse_AfterAWrongPin()
        {
            // Program base64-encodes the challenge before opening the form.
            QUAVITROHelper.DataToSign = Convert.ToBase64String(Encoding.UTF8.GetBytes("challenge"));
            QUAVITROHelper.X509Cert = "";
            using (var form = new FormAuthentification())
            {
                var grid = (DataGridView)Ctl(form, "dataGridView1");
                Show(form,
                    () => PickRow(grid, leaf),
                    () => Pin(form, "txtCodePin", "sbCodePin", "0000"),
                    () => Ctl(form, "lblProgression").Text.StartsWith("Code PIN erroné") && Ctl(form, "txtCodePin").Enabled,
                    () => Pin(form, "txtCodePin", "sbCodePin", SoftHsm.UserPin));

                Assert.Equal(DialogResult.OK, form.DialogResult);
                AssertSigned(Encoding.UTF8.GetString(Convert.FromBase64String((string)form.Tag)), new X509Certificate2(hsm.LeafCertDer));
            }
        }

        [Fact]
        public void FormAuthentification_UnknownHashAlgorithm_AbortsWithErr17()
        {
            QUAVITROHelper.DataToSign = Convert.ToBase64String(Encoding.UTF8.GetBytes("challenge"));
            QUAVITROHelper.HashAlgorithm = "MD5";
            using (var form = new FormAuthentification())
            {
                var grid = (DataGridView)Ctl(form, "dataGridView1");
                Show(form, () => PickRow(grid, leaf), () => Pin(form, "txtCodePin", "sbCodePin", SoftHsm.UserPin));

                Assert.Equal(DialogResult.Abort, form.DialogResult);
                Assert.Contains(MessagesRetour.ERR_17_UNKNOWN_HASH_ALGORITHM, (string)form.Tag);
            }
        }

        [Fact]
        public void FormAuthentification_EmptyChallenge_AbortsWithErr01()
        {
            QUAVITROHelper.DataToSign = ""; // nothing for the useful-data signature
            using (var form = new FormAuthentification())
            {
                var grid = (DataGridView)Ctl(form, "dataGridView1");
                Show(form, () => PickRow(grid, leaf), () => Pin(form, "txtCodePin", "sbCodePin", SoftHsm.UserPin));

                Assert.Equal(DialogResult.Abort, form.DialogResult);
                Assert.Equal(MessagesRetour.ERR_01_INTERNE, form.Tag);
            }
        }

        [Fact]
        public void FormAuthentification_Escape_GivesNoSignature()
        {
            using (var form = new FormAuthentification { IsCloud = false })
            {
                Show(form, () =>
                {
                    typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
                    return true;
                });

                // Program answers ERR_11 to a cancelled dialog whose Tag is empty.
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                Assert.Equal("", form.Tag);
            }
        }

        /// <summary>
        /// Shows the form as Program does and runs each step on a timer tick until it returns true.
        /// The form closes itself; after 30 s it and any form it opened are closed and the test fails.
        /// </summary>
        internal static void Show(Form form, params Func<bool>[] steps)
        {
            int step = 0;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    if (step < steps.Length && steps[step]()) step++;
                    else if (DateTime.Now > deadline)
                    {
                        // A message box left open by a step would keep the dialog's loop running.
                        timer.Stop(); form.Tag = "TIMEOUT at step " + step;
                        foreach (Form open in Application.OpenForms.Cast<Form>().Reverse().ToList()) open.Close();
                    }
                };
                form.Load += delegate (object sender, EventArgs e) { (sender as Form).Visible = true; timer.Start(); };
                form.ShowDialog();
            }
            Assert.NotEqual("TIMEOUT at step " + step, form.Tag);
        }

        internal static Control Ctl(Form form, string name) => form.Controls.Find(name, true).Single();

        internal static bool Click(Form form, string button)
        {
            var b = (Button)Ctl(form, button);
            if (!b.Visible || !b.Enabled) return false;
            b.PerformClick();
            return true;
        }

        internal static bool Pin(Form form, string textBox, string button, string pin)
        {
            Control box = Ctl(form, textBox);
            if (!box.Visible || !box.Enabled) return false;
            box.Text = pin;
            return Click(form, button);
        }

        internal static bool PickRow(DataGridView grid, string certB64)
        {
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["x509Certificat"].Value == certB64);
            if (row == null) return false;
            typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, row.Index) });
            return true;
        }

        // The SignatureValue of the response verifies over its canonical SignedInfo with the certificate's key.
        internal static void AssertSigned(string xml, X509Certificate2 cert)
        {
            Assert.False(string.IsNullOrEmpty(xml));
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            signedInfo.LoadXml(doc.SelectSingleNode("//ds:SignedInfo", ns).OuterXml);
            var c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(signedInfo);
            byte[] canonical = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
            byte[] signature = Convert.FromBase64String(doc.SelectSingleNode("//ds:SignatureValue", ns).InnerText);
            Assert.True(((RSA)cert.PublicKey.Key).VerifyData(canonical, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
    }
}
