/*
 * Checks the HSM signing connector against a software token that the whole collection shares. The
 * main test logs in, fills an HSMRSASignature through initHSMSig, and rebuilds the chain with
 * CertUtils to compare it with the token's. It then signs a generated PDF detached as CAdES
 * through iTextSharp and has pdfsig verify the output. The other tests cover the connector's
 * failures: login before init, a wrong PIN, and a signature request on a token with no
 * certificate.
 */
using System.Diagnostics;
using System.IO;
using com.evvirio.prosigner.mw.api;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Net.Pkcs11Interop.PDF;
using Security.Tests.Common;
using Xunit;

namespace Security.Tests.HsmSigning
{
    /// <summary>
    /// 006 against a SoftHSM2 token, called the way 004's SignPDF calls it (signed-server path).
    /// </summary>
    [Collection(SoftHsm.Collection)]
    public class HsmSigningTests
    {
        /// <summary>
        /// The collection makes all tests share this instance and keeps them from running in
        /// parallel on the same token.
        /// </summary>
        private readonly SoftHsm hsm = SoftHsm.Shared;

        [Fact]
        public void SignPdf_ThroughHsm_GivesValidSignature()
        {
            var connector = new UTIMACOSignServerConnector();
            // init must come before login, as Login_BeforeInit_Throws shows.
            connector.init();
            connector.login(SoftHsm.TokenLabel, SoftHsm.UserPin);
            try
            {
                var signature = new HSMRSASignature();
                connector.initHSMSig(signature);
                var chain = CertUtils.BuildCertPath(signature.getRawDataSigningCert(), signature.getRawDataAllCertificates());
                // The built chain must equal the token's certificates as encoded bytes, in the
                // same order.
                Assert.Equal(hsm.Chain, chain.ConvertAll(c => c.GetEncoded()));

                string signedPdf = Path.Combine(hsm.Dir, "signed.pdf");
                using (var reader = new PdfReader(MakePdf()))
                using (var fout = new FileStream(signedPdf, FileMode.Create))
                using (var stp = PdfStamper.CreateSignature(reader, fout, '\0', null, true))
                {
                    stp.SignatureAppearance.Reason = "test";
                    // Size 0 lets iTextSharp reserve its default space; the null CRL, OCSP and
                    // timestamp arguments leave those out of the signature.
                    MakeSignature.SignDetached(stp.SignatureAppearance, signature, chain, null, null, null, 0, CryptoStandard.Cades);
                }

                // pdfsig (NSS) is strict about the PKCS#1 DigestInfo encoding.
                var psi = new ProcessStartInfo("pdfsig", "-nocert \"" + signedPdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                using (Process p = Process.Start(psi))
                {
                    // stdout is read to the end before WaitForExit so the process can't block on a
                    // full pipe.
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    Assert.Contains("Signature is Valid", output);
                    // The output must also name the signer from the token's certificate.
                    Assert.Contains("Test-Signer", output);
                }
            }
            finally
            {
                // logout comes before dispose, in both the success and failure paths.
                connector.logout();
                connector.dispose();
            }
        }

        [Fact]
        public void Login_BeforeInit_Throws()
        {
            Assert.Throws<InvalidStateException>(() => new UTIMACOSignServerConnector().login(SoftHsm.TokenLabel, SoftHsm.UserPin));
        }

        [Fact]
        public void Login_WrongPin_Throws()
        {
            var connector = new UTIMACOSignServerConnector();
            connector.init();
            try
            {
                // "0000" is not the token's user PIN, so login must fail after a successful init.
                Assert.Throws<UnableToLoginException>(() => connector.login(SoftHsm.TokenLabel, "0000"));
            }
            finally
            {
                connector.dispose();
            }
        }

        [Fact]
        public void Signature_TokenWithoutCertificate_Throws()
        {
            var connector = new UTIMACOSignServerConnector();
            connector.init();
            // A signer made in an earlier login, on a token that has a certificate, is not reused.
            connector.login(SoftHsm.TokenLabel, SoftHsm.UserPin);
            // A signer is obtained from the token with a certificate; the same connector then logs
            // out and logs in to the empty token.
            Assert.NotNull(connector.getRSASignature());
            connector.logout();
            connector.login(SoftHsm.EmptyTokenLabel, SoftHsm.UserPin);
            try
            {
                // The empty token must throw rather than hand back the signer from the earlier
                // login.
                Assert.Throws<CertificateNotFoundException>(() => connector.getRSASignature());
            }
            finally
            {
                connector.logout();
                connector.dispose();
            }
        }

        private static byte[] MakePdf()
        {
            using (var ms = new MemoryStream())
            {
                var doc = new Document();
                PdfWriter.GetInstance(doc, ms);
                doc.Open();
                doc.Add(new Paragraph("HSM signing test"));
                doc.Close();
                // ToArray still works after Close has closed the MemoryStream, so the finished PDF
                // bytes are returned.
                return ms.ToArray();
            }
        }
    }
}
