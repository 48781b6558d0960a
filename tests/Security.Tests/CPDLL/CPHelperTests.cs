/*
 * Checks CPHelper against the blob file that StandInBlobFile writes beside CPDLL.dll: values
 * looked up per infra with a fallback to the Default set, a signature checked with the matching
 * public key, an encrypt and decrypt round trip, and the error text when no blob file sits beside
 * the loaded DLL.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using CPDLL;
using CPDLLBlobs;
using Xunit;

namespace Security.Tests.CPDLL
{
    public class CPHelperTests
    {
        /// <summary>
        /// Building each test instance writes the blob file, once per run, before any CPHelper call
        /// reads it; the returned object also supplies the expected values and the public key.
        /// </summary>
        private readonly StandInBlobs blobs = StandInBlobFile.Ensure();

        [Fact]
        public void GetValue_GivesTheInfrasOwnValue_AndOtherNamesFallToDefault()
        {
            // Expected values are read under the name that StandInBlobs.BlobName derives from an
            // infra and field pair.
            string Set(string name) => blobs.Values[StandInBlobs.BlobName(name)];

            Assert.Equal(Set("PROD_TURBO.FQDN_CLIENTID"), CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CLIENTID, CPHelper.EnumInfra.PROD_TURBO));
            Assert.Equal(Set("DMZ_CE.FQDN_CS"), CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CS, CPHelper.EnumInfra.DMZ_CE));
            // FQDN_API for INTE_BP must point at the loopback signing API port the blob file was
            // written with.
            Assert.Equal("127.0.0.1:" + StandInBlobFile.ApiPort, CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_API, CPHelper.EnumInfra.INTE_BP));
            // With no infra given, and for TORRETO_PP, the Default entries are expected;
            // EnumTypeValue.None gives an empty string.
            Assert.Equal(Set("Default.FQDN_CLIENTID"), CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CLIENTID));
            Assert.Equal(Set("Default.FQDN_CS"), CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CS, CPHelper.EnumInfra.TORRETO_PP));
            Assert.Equal(string.Empty, CPHelper.GetValue(CPHelper.EnumTypeValue.None, CPHelper.EnumInfra.PROD_BP));
        }

        [Fact]
        public void Signer_SignatureVerifiesWithTheStandInKey()
        {
            string err = null;
            string signature = CPHelper.Signer("contenu à signer", ref err);

            Assert.Null(err);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(blobs.PublicKeyXml);
                // The signature comes back as Base64 and must verify over the UTF-8 bytes with
                // SHA-256.
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes("contenu à signer"), "SHA256", Convert.FromBase64String(signature)));
            }
        }

        [Fact]
        public void CscChiffrer_RoundTrips_AndATooLongInputFillsErrAndThrows()
        {
            string err = null;
            // The input is Base64 of the plain text, while CscDechiffrer gives back the plain text
            // itself.
            string cipher = CPHelper.CscChiffrer(Convert.ToBase64String(Encoding.UTF8.GetBytes("1234")), ref err);
            Assert.Equal("1234", CPHelper.CscDechiffrer(cipher));

            // OAEP takes at most the key size in bytes less 42.
            Assert.ThrowsAny<CryptographicException>(() => CPHelper.CscChiffrer(Convert.ToBase64String(new byte[300]), ref err));
            // err is filled, with a " | " separator in its text, even though the call also throws.
            Assert.Contains(" | ", err);
        }

        [Fact]
        public void Signer_WithNoBlobFile_ReportsTheMissingFileInErr()
        {
            // A copy of CPDLL.dll in a folder of its own, with no CPDLL.blobs beside it.
            string dir = Path.Combine(Path.GetTempPath(), "cpdll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string dll = Path.Combine(dir, "CPDLL.dll");
            // LoadFile on a copy in a new folder gives a separate assembly whose location has no
            // blob file beside it, so the Ensure done for this class does not reach it.
            File.Copy(typeof(CPHelper).Assembly.Location, dll);

            MethodInfo signer = Assembly.LoadFile(dll).GetType("CPDLL.CPHelper").GetMethod("Signer");
            object[] args = { "contenu", null };

            // After Invoke, the second slot of args holds the value written to the ref err
            // parameter.
            Assert.Equal(string.Empty, signer.Invoke(null, args));
            Assert.Contains("CPDLL.blobs", (string)args[1]);
            Assert.Contains(dir, (string)args[1]);
        }
    }
}
