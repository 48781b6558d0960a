/*
 * Calls the connector library in-process: certificate listing from the SoftHSM2 token and the Mono
 * user store, building and signing a DaldeRexResponse, PIN retry counts, PKCS#11 hash signing, and
 * the Crypter/Decrypter pair. The constructor resets the static QUAVITROHelper fields and the
 * certificate cache before each test, and Dispose resets the platform and cache afterwards, since
 * each test reads that shared state. Signing tests build a response with NewResponse, which fills
 * it from a certificate and computes its XAdES hash. They then sign it with SignerSignedInfo and
 * SignerDataUtil, and AssertSigned checks both signatures with the certificate's public key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using ChromeQUAVITROConnector;
using Security.Tests.Common;
using Xunit;
using EnumMode = ChromeQUAVITROConnector.DaldeRexResponse.EnumMode;

namespace Security.Tests.ConnectorLibrary
{
    /// <summary>
    /// 003's certificate and signing calls as 001 joins them, on the shared SoftHSM2 token and a
    /// store certificate of the test's own. QUAVITROHelper is static: the collection runs alone.
    /// </summary>
    [Collection(SoftHsm.Collection)]
    public class ConnectorLibraryTests : IDisposable
    {
        private readonly SoftHsm hsm = SoftHsm.Shared;
        private readonly string leaf;

        public ConnectorLibraryTests()
        {
            // The base64 DER form is how certificates are compared throughout, both as
            // Cert.RawData and as X509Cert.
            leaf = Convert.ToBase64String(hsm.LeafCertDer);
            // As 001's Program sets it, with the message fields a signing message carries.
            QUAVITROHelper.TypeExecutable = QUAVITROHelper.EnumTypeExecutable.SIGNATURE_AVEC_CONTRAINTE_SERVICE;
            QUAVITROHelper.ListeDLL = SoftHsm.ModulePath;
            QUAVITROHelper.X509Cert = leaf;
            // The right PIN is preset so signing needs no prompt; the wrong-PIN test overrides it.
            QUAVITROHelper.CodePin = SoftHsm.UserPin;
            QUAVITROHelper.HashAlgorithm = "";
            QUAVITROHelper.QuameRelOuIxbetro = false;
            QUAVITROHelper.SignHash = false;
            QUAVITROHelper.DataToSign = "Donnee utile";
            QUAVITROHelper.FilterCertificateAuthority = null;
            PlatformHelper.SetRunningPlatform(Platform.Linux);
            // Empties the cache that GetAllCertificates fills, so each test lists certificates
            // afresh.
            CertHelper.CleanListeCertificates();
        }

        public void Dispose()
        {
            PlatformHelper.SetRunningPlatform(Platform.None);
            CertHelper.CleanListeCertificates();
        }

        [Fact]
        public void GetAllCertificates_ListsTheTokensSigningCertificate_NotItsCa()
        {
            string err = "";
            // err is passed by reference and starts empty; listing writes a message into it only
            // when something goes wrong.
            List<Cert> certs = CertHelper.GetAllCertificates(ref err);

            Cert cert = certs.Find(c => c.RawData == leaf);
            Assert.NotNull(cert);
            Assert.Equal(EnumMode.PKCS11, cert.Mode);
            Assert.Equal(SoftHsm.ModulePath, cert.PKCS11_CheminDLL);
            // 3 is the token's remaining-tries count when no wrong PIN is pending.
            Assert.Equal(3, cert.PKCS11_NbTentativesRestantes);
            // The root CA has no NonRepudiation usage.
            Assert.DoesNotContain(certs, c => c.RawData == Convert.ToBase64String(hsm.RootCertDer));
            // Found by value in a hash set too.
            Assert.True(new HashSet<Cert>(certs).Contains(new Cert { RawData = leaf }));
        }

        [Fact]
        public void GetAllCertificates_CoopWithACaFilterNotInBase64_KeepsNoCertificate()
        {
            QUAVITROHelper.TypeExecutable = QUAVITROHelper.EnumTypeExecutable.Coop;
            // The filter is a distinguished-name string, not base64. The first call must keep
            // nothing and set err, and the second call gives the same empty result.
            QUAVITROHelper.FilterCertificateAuthority = "CN=Test-Root-CA,";
            string err = "";

            Assert.Empty(CertHelper.GetAllCertificates(ref err));
            Assert.NotEqual("", err);
            Assert.Empty(CertHelper.GetAllCertificates(ref err)); // from the cache
        }

        [Fact]
        public void ListerCertificatsCAPI_FindsTheStoreCertificate()
        {
            using (MonoStore store = MonoStore.Create("Test-CAPI-List"))
                Assert.Contains(store.Base64, CAPIHelper.ListerCertificatsCAPI());
        }

        [Fact]
        public void ListerCertificatsCAPI_PassesOverAnEcCertificateListedBeforeTheStoreCertificate()
        {
            using (MonoStore store = MonoStore.Create("Test-CAPI-After-EC"))
            {
                // Opens the same CurrentUser My store that the listing reads, so certificates
                // added here are seen by ListerCertificatsCAPI.
                var my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                my.Open(OpenFlags.ReadWrite);
                // The store lists its files in directory order: a new EC certificate until it comes first.
                X509Certificate2 ec;
                // Each pass adds a newly generated EC certificate (new key, new thumbprint) and
                // keeps it only if the store enumerates it before the store certificate; otherwise
                // it is removed and the loop tries again.
                while (true)
                {
                    my.Add(ec = new X509Certificate2(EcCertificateDer()));
                    // StoreIndex gives -1 for a certificate it does not find, and -1 also ends the
                    // loop.
                    if (StoreIndex(ec) < StoreIndex(store.Certificate)) break;
                    my.Remove(ec);
                }
                // The finally removes the EC certificate and closes the store even when an
                // assertion fails, so later tests see the store as it was.
                try
                {
                    Assert.Contains(store.Base64, CAPIHelper.ListerCertificatsCAPI());
                    // The X509 variant returns certificate objects, so Contains compares them with
                    // X509Certificate equality rather than by base64 text.
                    Assert.Contains(store.Certificate, CAPIHelper.ListerCertificatsCAPI_X509());
                }
                finally { my.Remove(ec); my.Close(); }
            }
        }

        [Fact]
        public void DaldeRexResponse_SignedWithTheTokenKey_Verifies()
        {
            // Materiel mode signs with the token key, using the preset leaf and PIN.
            string xml = Sign(EnumMode.Materiel, leaf);

            AssertSigned(xml, new X509Certificate2(hsm.LeafCertDer));
        }

        [Fact]
        public void DaldeRexResponse_SignedWithAStoreKey_Verifies()
        {
            using (MonoStore store = MonoStore.Create("Test-CAPI-Sign"))
            {
                PlatformHelper.SetRunningPlatform(Platform.Windows); // the store is listed on Windows only
                QUAVITROHelper.X509Cert = store.Base64;

                // Logiciel mode signs with the store certificate's key, matched here by the same
                // base64.
                string xml = Sign(EnumMode.Logiciel, store.Base64);

                AssertSigned(xml, store.Certificate);
            }
        }

        [Fact]
        public void DaldeRexResponse_StoreKey_WhenNoStoreCertificateHasTheSerial_GivesErr05()
        {
            // The token's certificate is not in the store, which holds one whose serial ends with its serial.
            using (MonoStore.Create("Test-CAPI-Serial", "01" + new X509Certificate2(hsm.LeafCertDer).SerialNumber))
            {
                string err = "";
                // Only SignerSignedInfo runs, because the lookup fails there. The store's one near
                // match has an extra leading 01 on the leaf's serial, so the lookup must not
                // accept it.
                NewResponse(leaf).SignerSignedInfo(EnumMode.Logiciel, ref err);

                Assert.Equal(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND, err);
            }
        }

        [Fact]
        public void WrongPin_GivesErr07_AndLowersTheRemainingTries_UntilARightLogin()
        {
            string err = "";
            // The listed Cert carries the module path and token details that PKCS11Helper needs.
            Cert cert = CertHelper.GetAllCertificates(ref err).Find(c => c.RawData == leaf);
            QUAVITROHelper.CodePin = "0000";

            var response = NewResponse(leaf);
            // The signing call itself reports the wrong PIN as ERR_07.
            response.SignerSignedInfo(EnumMode.PKCS11, ref err);
            Assert.Equal(MessagesRetour.ERR_07_CODE_PIN_INCORRECT, err);

            // err is reset so the next assertion sees only what isCodePinCorrect writes.
            err = "";
            bool isPinLocked = false;
            Assert.False(PKCS11Helper.isCodePinCorrect("0000", cert, ref isPinLocked, ref err));
            Assert.Equal("", err);
            // After these wrong attempts the token reports 2 tries left. The right login below
            // brings it back to 3, leaving the shared token usable by later tests.
            Assert.Equal(2, PKCS11Helper.GetNbTentativesRestantesPKCS11(cert));

            Assert.True(PKCS11Helper.isCodePinCorrect(SoftHsm.UserPin, cert, ref isPinLocked, ref err));
            Assert.Equal(3, PKCS11Helper.GetNbTentativesRestantesPKCS11(cert));
        }

        [Fact]
        public void SignerPKCS11_WithAColdCertificateCache_GivesASignature()
        {
            // A SHA-256 digest of "contenu", 32 bytes.
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes("contenu"));

            // The certificate cache is still empty from the constructor when the base64 hash is
            // handed over; the result is a base64 signature.
            string signature = PKCS11Helper.SignerPKCS11(Convert.ToBase64String(hash), true);

            var rsa = (RSA)new X509Certificate2(hsm.LeafCertDer).PublicKey.Key;
            // VerifyHash with SHA-256 and PKCS#1 v1.5 succeeds only if the signed block wraps the
            // hash in a SHA-256 DigestInfo.
            Assert.True(rsa.VerifyHash(hash, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), signature);

            // The root CA's certificate (CKA_ID 02) has no key on the token: the leaf's key does not sign for it.
            QUAVITROHelper.X509Cert = Convert.ToBase64String(hsm.RootCertDer);
            Assert.Equal(MessagesRetour.ERR_08_SIGN_FAILED, PKCS11Helper.SignerPKCS11(Convert.ToBase64String(hash), true));

            // With SHA1 set, the hash is still signed as it is, not hashed again.
            QUAVITROHelper.X509Cert = leaf;
            QUAVITROHelper.HashAlgorithm = "SHA1";
            signature = PKCS11Helper.SignerPKCS11(Convert.ToBase64String(hash), true);
            // The same check as before passes, so the SHA1 setting changes neither the hash nor
            // its SHA-256 DigestInfo.
            Assert.True(rsa.VerifyHash(hash, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), signature);
        }

        [Fact]
        public void Crypter_ThenDecrypter_RoundTrips()
        {
            string err = "";
            // Crypter and Decrypter report problems through err, which must still be empty after
            // the round trip.
            string cipher = ToolsNS.Tools.Crypter("0612345678", ref err);

            Assert.NotEqual("0612345678", cipher);
            Assert.Equal("0612345678", ToolsNS.Tools.Decrypter(cipher, ref err));
            Assert.Equal("", err);
        }

        // An EC certificate without its key, made by openssl.
        private static byte[] EcCertificateDer()
        {
            // The private key goes to /dev/null and the DER certificate to stdout, on the
            // prime256v1 curve.
            var psi = new ProcessStartInfo("openssl", "req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -keyout /dev/null -outform DER -days 3650 -subj /CN=Test-CAPI-EC")
                { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            using (var der = new MemoryStream())
            {
                // stdout is read to its end before WaitForExit, so a full pipe cannot keep openssl
                // from exiting.
                p.StandardOutput.BaseStream.CopyTo(der);
                p.WaitForExit();
                return der.ToArray();
            }
        }

        private static int StoreIndex(X509Certificate2 cert)
        {
            // Opens a read-only handle of its own and returns the certificate's position in
            // enumeration order, matched by thumbprint, or -1 if it is absent.
            var my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadOnly);
            int index = my.Certificates.Cast<X509Certificate2>().ToList().FindIndex(c => c.Thumbprint == cert.Thumbprint);
            my.Close();
            return index;
        }

        // FormSignature's worker: the response, SignedInfo signed, then the useful data.
        private static string Sign(EnumMode mode, string certB64)
        {
            DaldeRexResponse response = NewResponse(certB64);
            string err = "";
            response.SignerSignedInfo(mode, ref err);
            // Each step's err is checked right after that step, so a failure points at the step
            // that caused it.
            Assert.Equal("", err);
            response.SignerDataUtil(mode, ref err);
            Assert.Equal("", err);
            // ToString gives the response XML that AssertSigned parses.
            return response.ToString();
        }

        private static DaldeRexResponse NewResponse(string certB64)
        {
            // X509Certificate2.SerialNumber is hexadecimal; HexToDec turns it into the decimal
            // form the response stores.
            string serial = new X509Certificate2(Convert.FromBase64String(certB64)).SerialNumber;
            string html = Convert.ToBase64String(Encoding.UTF8.GetBytes("<p>Contrat</p>"));
            var response = new DaldeRexResponse
            {
                dataHtml = html,
                date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                serialNumber_Certificate = ToolsNS.Tools.HexToDec(serial),
                x509Certificate = DaldeRexResponse.SpliceText(certB64, 76),
                SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.Attestation,
                DataUtilToSign = QUAVITROHelper.DataToSign
            };
            // The XAdES hash is computed but nothing is signed yet; each caller picks the mode for
            // SignerSignedInfo.
            response.CalculerHashXades();
            return response;
        }

        // The response is well-formed, its SignatureValue verifies over the canonical SignedInfo,
        // and the signature of the useful data verifies too.
        private static void AssertSigned(string xml, X509Certificate2 cert)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            var signedInfo = (XmlElement)doc.SelectSingleNode("//ds:SignedInfo", ns);
            // Only the rsa-sha256 signature method is accepted.
            Assert.Equal("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", signedInfo.SelectSingleNode("ds:SignatureMethod/@Algorithm", ns).Value);

            // The transform follows the SignedInfo's own CanonicalizationMethod: exclusive C14N
            // when it names that algorithm, inclusive C14N otherwise.
            Transform c14n = signedInfo.SelectSingleNode("ds:CanonicalizationMethod/@Algorithm", ns).Value == SignedXml.XmlDsigExcC14NTransformUrl
                ? new XmlDsigExcC14NTransform() : (Transform)new XmlDsigC14NTransform();
            var alone = new XmlDocument { PreserveWhitespace = true };
            // SignedInfo is copied into a document of its own, so canonicalization covers only its
            // text, which is what SignatureValue signs.
            alone.LoadXml(signedInfo.OuterXml);
            c14n.LoadInput(alone);
            byte[] canonical = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();

            var rsa = (RSA)cert.PublicKey.Key;
            byte[] signature = Convert.FromBase64String(doc.SelectSingleNode("//ds:SignatureValue", ns).InnerText);
            Assert.True(rsa.VerifyData(canonical, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            // The Object with Id D1_SV holds the base64 signature over the raw UTF-8 DataToSign,
            // checked with SHA-256 and PKCS#1 v1.5.
            byte[] signatureUtil = Convert.FromBase64String(doc.SelectSingleNode("//ds:Object[@Id='D1_SV']", ns).InnerText);
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(QUAVITROHelper.DataToSign), signatureUtil, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
    }
}
