// EnumMode (Cert, CertHelper, PKCS11Helper) is DaldeRexResponse.EnumMode under its short name: one type.
global using EnumMode = ChromeQUAVITROConnector.DaldeRexResponse.EnumMode;
using System;
using System.Collections.Generic;

namespace ChromeQUAVITROConnector
{
    /// <summary>
    /// Common description of a certificate, whether it came from CAPI or PKCS11.
    /// </summary>
    public class Cert
    {
        public string RawData { get; set; }
        public EnumMode Mode{ get; set; }

        /// <summary>
        /// Valeur située entre la première paire d'accolade de serialNumber
        /// </summary>
        public string NumeroSerie { get; set; }

        /// <summary>
        /// Valeur située entre la première paire d'accolade de label
        /// </summary>
        public string CommonName { get; set; }
        public string IssuerName { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Two Cert objects are equal when their RawData matches. This is what lets List.Contains
        /// drop a certificate found both through CAPI and through a token.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            Cert c = obj as Cert;
            if (this.RawData.Equals(c.RawData))
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return this.CommonName + " : " + this.IssuerName + ", numéro de série : " + this.NumeroSerie + " expire le " + this.ExpirationDate.ToString("dd/MM/yyyy");
        }

        public override int GetHashCode()
        {
            return this.RawData == null ? 0 : this.RawData.GetHashCode();
        }

        /// <summary>
        /// Only the usages that are both present in the certificate and authorised for the running
        /// edition.
        /// </summary>
        public List<System.Security.Cryptography.X509Certificates.X509KeyUsageFlags> KeyUsages { get; set; }

        /// <summary>
        /// Nombre de tentatives restantes pour faire les opérations sur le support (GET_TOKEN_INFO)
        /// => on considère que c'est un certificat SafeNet slot
        /// </summary>
        public int PKCS11_NbTentativesRestantes { get; set; }

        /// <summary>
        /// Lorsqu'il s'agit d'un certificat PKCS11, on stocke le chemin de la DLL associé au certificat.
        /// </summary>
        public string PKCS11_CheminDLL { get; set; }

    }
}
