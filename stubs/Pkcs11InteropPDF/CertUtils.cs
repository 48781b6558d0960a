// Stand-in for CertUtils of Net.Pkcs11Interop.PDF (a library NuGet does not serve): the two members
// 004 and 006 call, turning DER certificates into BouncyCastle objects and ordering a signing
// certificate's chain for iTextSharp's PDF signing.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.X509;

namespace Net.Pkcs11Interop.PDF
{
    public static class CertUtils
    {
        public static X509Certificate ToBouncyCastleObject(byte[] certificate)
        {
            return new X509CertificateParser().ReadCertificate(certificate);
        }

        /// <summary>
        /// Returns the signing certificate first, then its issuer found among otherCertificates,
        /// and so on up to a self-signed root whose signature verifies. Throws when an issuer is
        /// missing.
        /// </summary>
        public static List<X509Certificate> BuildCertPath(byte[] signingCertificate, List<byte[]> otherCertificates)
        {
            X509Certificate cert = ToBouncyCastleObject(signingCertificate);
            List<X509Certificate> pool = otherCertificates.ConvertAll(ToBouncyCastleObject);
            List<X509Certificate> path = new List<X509Certificate> { cert };

            while (!IsSignedBy(cert, cert))
            {
                X509Certificate issuer = pool.Find(c => IsSignedBy(cert, c));
                if (issuer == null || path.Contains(issuer))
                    throw new ArgumentException("Unable to build the certification path: no issuer found for " + cert.SubjectDN);
                path.Add(issuer);
                cert = issuer;
            }
            return path;
        }

        private static bool IsSignedBy(X509Certificate cert, X509Certificate issuer)
        {
            if (!cert.IssuerDN.Equivalent(issuer.SubjectDN))
                return false;
            try
            {
                cert.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
