/*
 * Signs data for iText on a PKCS#11 token: the digest is computed in managed code and only the raw
 * RSA operation runs on the token. init must be called first. It stores the session, takes the
 * first certificate found under three fixed labels tried in order, and finds the RSA private key
 * whose modulus and public exponent equal that certificate's. Sign then hashes the message, wraps
 * the hash in a DER DigestInfo and has the token sign it with CKM_RSA_PKCS. The certificate
 * readers return the raw bytes of each certificate object's CKA_VALUE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.PDF;

namespace com.evvirio.prosigner.mw.api
{
    public class HSMRSASignature : IExternalSignature, IDisposable
    {
        /// <summary>
        /// Returns the certificate chosen by getRawDataSigningCert as a BouncyCastle object, or
        /// null when no label holds one.
        /// </summary>
        public  X509Certificate getSigningCert(){
             byte[] rawCert = getRawDataSigningCert();
            
            if (rawCert != null)
            {
                return CertUtils.ToBouncyCastleObject(rawCert);

            }
            else
            {
                return null;
            }
        }

        public byte[] getRawDataSigningCert()
        {
            // Labels are tried in this order and the search stops at the first label holding any
            // certificate; if 00000CRT is absent and 00001CRT exists, 00001CRT's certificate is
            // used.
            String[] names = { "00000CRT", "00001CRT", "00002CRT" };

            System.Console.WriteLine("Searching for certificates in the HSM");
            bool found = false;
            List<byte[]> result = null;
            byte[] firstCert = null;

            // found ends the loop early, and firstCert is reset on every miss, so after the loop
            // it holds the first hit or null.
            for (int i = 0; i < 3 && !found; i++)
            {
                String label = names[i];
                System.Console.WriteLine("Looking: " + label);
                result = new List<byte[]>();
                List<ObjectAttribute> objectAttributes = new List<ObjectAttribute>();
                objectAttributes.Add(new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
                objectAttributes.Add(new ObjectAttribute(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509));
                objectAttributes.Add(new ObjectAttribute(CKA.CKA_LABEL, label));

                List<CKA> extractableAttributes = new List<CKA>();
                extractableAttributes.Add(CKA.CKA_VALUE);

                // Reads the session field, so init must have set it; with a null session this line
                // throws.
                List<ObjectHandle> certificateHandles = session.FindAllObjects(objectAttributes);

                foreach (ObjectHandle certificateHandle in certificateHandles)
                {
                    List<ObjectAttribute> attributes = session.GetAttributeValue(certificateHandle, extractableAttributes);
                    // Only CKA_VALUE was requested, so index 0 is that attribute.
                    result.Add(attributes[0].GetValueAsByteArray());
                }

                if (result != null && result.Count > 0)
                {
                    found = true;
                    // When several certificates share one label, the first handle the token
                    // returned is used.
                    firstCert = result[0];
                    System.Console.WriteLine("Found certificate for use: " + label);
                }
                else
                {
                    firstCert = null;
                }
            }

            if (firstCert == null)
            {
                System.Console.WriteLine("No certificate found");


            }

            return firstCert;
        }

        /// <summary>
        /// Returns every X.509 certificate object the session can see, whatever its label, in the
        /// token's order; the list is empty when there are none.
        /// </summary>
        public List<byte[]> getRawDataAllCertificates()
        {
            List<byte[]> result = new List<byte[]>();

            List<ObjectAttribute> objectAttributes = new List<ObjectAttribute>();
            objectAttributes.Add(new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
            objectAttributes.Add(new ObjectAttribute(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509));

            List<CKA> extractableAttributes = new List<CKA>();
            extractableAttributes.Add(CKA.CKA_VALUE);

            List<ObjectHandle> certificateHandles = session.FindAllObjects(objectAttributes);

            foreach (ObjectHandle certificateHandle in certificateHandles)
            {
                List<ObjectAttribute> attributes = session.GetAttributeValue(certificateHandle, extractableAttributes);
                result.Add(attributes[0].GetValueAsByteArray());
            }

            return result;
        }

        /// <summary>
        /// Defaults until init runs; Sign picks digest and OID from hashAlgorithm and signs with
        /// privateKeyHandle.
        /// </summary>
        private HashAlgorithm2 hashAlgorithm = HashAlgorithm2.SHA256;
        private Net.Pkcs11Interop.HighLevelAPI.Session session = null;
        private Net.Pkcs11Interop.HighLevelAPI.ObjectHandle privateKeyHandle = null;

        public void init(HashAlgorithm2 _hashAlgorithm, Net.Pkcs11Interop.HighLevelAPI.Session _session, String tokenLabel)
        {
             hashAlgorithm = _hashAlgorithm;
             session = _session;
             // Cleared first so that an init which throws leaves no key handle from an earlier
             // call.
             privateKeyHandle = null;


        // Get signing cert
        X509Certificate cert =  getSigningCert();
        // Thrown when none of the three labels yields a certificate.
        if (cert == null)
        {
            throw new CertificateNotFoundException();
        }

        // Build object attributes
        List<ObjectAttribute> objectAttributes = new List<ObjectAttribute>();
            // The cast requires an RSA certificate; any other key type throws InvalidCastException
            // here.
            RsaKeyParameters pubKey = (RsaKeyParameters)cert.GetPublicKey();


        objectAttributes.Add(new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
        objectAttributes.Add(new ObjectAttribute(CKA.CKA_KEY_TYPE, CKK.CKK_RSA));
        // The key is matched by modulus and exponent as unsigned big-endian bytes, so it does not
        // need the certificate's label.
        objectAttributes.Add(new ObjectAttribute(CKA.CKA_MODULUS, pubKey.Modulus.ToByteArrayUnsigned()));
        objectAttributes.Add(new ObjectAttribute(CKA.CKA_PUBLIC_EXPONENT, pubKey.Exponent.ToByteArrayUnsigned()));

            // Specify attributes to be returned
            List<CKA> objAttributes = new List<CKA>();
            objAttributes.Add(CKA.CKA_LABEL);

            // Find object with specified attributes
        List<ObjectHandle> foundObjects = session.FindAllObjects(objectAttributes);
        
        // A missing key is reported with the certificate's serial number; when several keys match,
        // the first one is used.
        if (foundObjects == null || foundObjects.Count < 1)
        {
            throw new Exception("No private Key found for certificate: " + cert.SerialNumber);
        }

        // Get value of specified attributes of found object
        privateKeyHandle = foundObjects[0];

        }

        public void login()
        {
           
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds the DER DigestInfo (algorithm OID plus hash) that PKCS#1 v1.5 signing expects, with
        /// NULL parameters in the algorithm identifier.
        /// </summary>
        private byte[] CreateDigestInfo(byte[] hash, string hashOid)
        {
            DerObjectIdentifier doi = new DerObjectIdentifier(hashOid);
            AlgorithmIdentifier ai = new AlgorithmIdentifier(doi, DerNull.Instance);
            DigestInfo di = new DigestInfo(ai, hash);
            return di.GetDerEncoded();
        }

        /// <summary>
        /// Resets the digest, hashes the whole buffer in one update and returns a buffer sized to
        /// the output, such as 32 bytes for SHA-256.
        /// </summary>
        private byte[] ComputeDigest(IDigest digest, byte[] data)
        {
            if (digest == null)
                throw new ArgumentNullException("digest");

            if (data == null)
                throw new ArgumentNullException("data");

            byte[] result = new byte[digest.GetDigestSize()];
            digest.Reset();
            digest.BlockUpdate(data, 0, data.Length);
            digest.DoFinal(result, 0);
            return result;
        }
        /// <summary>
        /// Reported to iText as the key algorithm; the key search in init only accepts RSA keys,
        /// which agrees with this.
        /// </summary>
        public string GetEncryptionAlgorithm()
        {
     
         return "RSA";
        }

        /// <summary>
        /// Only the DigestInfo goes to the token, because CKM_RSA_PKCS pads and signs its input as
        /// given and does not hash it. With SHA256, a 32-byte hash becomes a 51-byte DigestInfo.
        /// </summary>
        public byte[] Sign(byte[] message)
        {
            byte[] hash = null;
            byte[] hashDigestInfo = null;
            // A value outside the four cases leaves hashDigestInfo null, and that null is what
            // reaches the token.
            switch (hashAlgorithm)
            {
                case HashAlgorithm2.SHA1:
                    hash = ComputeDigest(new Sha1Digest(), message);
                    // Each OID must name the digest computed on the line above, because a verifier
                    // checks both.
                    hashDigestInfo = CreateDigestInfo(hash, "1.3.14.3.2.26");
                    break;
                case HashAlgorithm2.SHA256:
                    hash = ComputeDigest(new Sha256Digest(), message);
                    hashDigestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.1");
                    break;
                case HashAlgorithm2.SHA384:
                    hash = ComputeDigest(new Sha384Digest(), message);
                    hashDigestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.2");
                    break;
                case HashAlgorithm2.SHA512:
                    hash = ComputeDigest(new Sha512Digest(), message);
                    hashDigestInfo = CreateDigestInfo(hash, "2.16.840.1.101.3.4.2.3");
                    break;
            }

            // The mechanism is disposed only after the token has returned the signature bytes.
            using (Net.Pkcs11Interop.HighLevelAPI.Mechanism mechanism = new Net.Pkcs11Interop.HighLevelAPI.Mechanism(CKM.CKM_RSA_PKCS))
            {
                // Sign data using session.Sign().
                return session.Sign(mechanism, privateKeyHandle, hashDigestInfo);
            }
        }

        /// <summary>
        /// Returns the enum name, such as SHA256, which iText reads as the digest name.
        /// </summary>
        public string GetHashAlgorithm()
        {
            return hashAlgorithm.ToString();
        }
    }
}
