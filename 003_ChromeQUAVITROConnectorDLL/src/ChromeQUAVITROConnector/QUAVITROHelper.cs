using ChromeQUAVITROConnector_DLL;

namespace ChromeQUAVITROConnector
{
    /// <summary>
    /// Shared state of one connector run: the fields of the received message, the settings of
    /// config.ini and the results of the dialogs. Strings that callers compare with Equals start
    /// as "" so that a message without them does not fail.
    /// </summary>
    public static class QUAVITROHelper
    {
        public enum EnumTypeExecutable
        {
            QUAVITRO,
            Cyber,
            Ixbetro,
            Coop,
            BTP,
            SIGNATURE_AVEC_CONTRAINTE_SERVICE
        }

        public static EnumTypeExecutable TypeExecutable { get; set; }

        #region Champs du message
        public static string X509Cert { get; set; }
        public static string DataToSign { get; set; }
        public static string DataHtmlB64 { get; set; }
        public static string DataHtmlB64WithDetails { get; set; } = "";
        public static string CodePin { get; set; }
        /// <summary>
        /// null until set: PKCS11Helper then takes the platform's default list.
        /// </summary>
        public static string ListeDLL { get; set; }
        public static string Mode { get; set; }
        public static string ModeAuth { get; set; } = "";
        public static string FilterSerial { get; set; }
        public static string HashAlgorithm { get; set; }
        public static string Env { get; set; }
        public static string ForcerAffichageMac { get; set; } = "";
        public static bool SignHash { get; set; }
        public static string TitreFenetre { get; set; }
        public static string LabelBoutons { get; set; }
        public static string CouleurBoutons { get; set; }
        public static string CouleurTexteBoutons { get; set; }
        public static string LargeurFenetre { get; set; }
        public static string HauteurFenetre { get; set; }
        public static string DureeTimeout { get; set; } = "";
        public static string SignaturePolicy { get; set; }
        public static string URLConditionGenerales { get; set; }
        public static string versionInExtension { get; set; }
        public static string DataType { get; set; } = "";
        public static string FilterCertificateAuthority { get; set; }
        #endregion

        #region Paramètres (config.ini)
        public static string ForcePKCS11 { get; set; }
        public static string ProxyUrl { get; set; }
        public static int ProxyPort { get; set; }
        public static int CERTINOMIS_TEMPO_MS { get; set; }
        public static CPDLL.CPHelper.EnumInfra InfraAPI { get; set; }
        #endregion

        #region Etat du traitement
        public static string Statut { get; set; }
        public static string SigValue { get; set; }
        public static string DigestD0 { get; set; }
        public static byte[] btHashToSign { get; set; }
        public static bool isItce { get; set; }

        /// <summary>
        /// Cyber or Ixbetro validation. 001 names it CyberPlusOuIxbetro: both names hold this one value.
        /// </summary>
        public static bool QuameRelOuIxbetro { get; set; }
        public static bool CyberPlusOuIxbetro { get { return QuameRelOuIxbetro; } set { QuameRelOuIxbetro = value; } }
        #endregion

        #region Signature cloud
        public static CloudSignatureResponse CloudSignatureData { get; set; } = new CloudSignatureResponse();
        public static string CodeChallenge { get; set; }
        public static string CodeVerifier { get; set; }
        #endregion
    }
}
