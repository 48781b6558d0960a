using System;

namespace com.evvirio.prosigner.mw.api
{
    /// <summary>
    /// Thrown by the SLGRSASignature constructor and HSMRSASignature.init when none of the three
    /// certificate labels yields a certificate.
    /// </summary>
    public class CertificateNotFoundException : Exception
    {
        public CertificateNotFoundException()
        {
        }

        public CertificateNotFoundException(string message)
            : base(message)
        {
        }

        public CertificateNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
