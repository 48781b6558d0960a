using System;
using System.Security.Cryptography.X509Certificates;

namespace ReadCertificate.Classes
{
    /// <summary>
    /// The current user's personal certificate store.
    /// </summary>
    public class Store
    {
        public void ClearAllCertificates()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // This removes every certificate in the current user's personal store, not only those
            // the program put there.
            store.RemoveRange(store.Certificates);
            store.Close();
        }

        public int GetCertificatesCount()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            int count = store.Certificates.Count;
            store.Close();
            return count;
        }

        /// <summary>
        /// The certificate whose thumbprint is given, or else the first whose subject holds the text;
        /// null when none matches.
        /// </summary>
        public X509Certificate2 SelectCertificate(string certificate)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                    if (cert.Thumbprint.Equals(certificate.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
                        return cert;
                // Subject text is tried only after no thumbprint matched, and the first match in
                // store order wins.
                foreach (X509Certificate2 cert in store.Certificates)
                    if (cert.Subject.IndexOf(certificate, StringComparison.OrdinalIgnoreCase) >= 0)
                        return cert;
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
