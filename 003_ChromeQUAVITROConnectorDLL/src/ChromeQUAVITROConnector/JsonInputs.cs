/*
 * Holds the key names of the connector's JSON input as public static strings, and each value is
 * spelled exactly like its own field name.
 */
using ToolsNS;

namespace ChromeQUAVITROConnector
{
    public static class JsonInputs
    {

        /// <summary>
        /// The fields are not readonly, so an assignment anywhere changes the key for every later
        /// reader. Renaming a field leaves the key text unchanged, because only the literal sets
        /// it.
        /// </summary>
        public static string action = "action";
        public static string dataToSign = "dataToSign";
        public static string dataHtmlB64 = "dataHtmlB64";

        public static string x509Cert = "x509Cert";

        public static string cheminDll = "cheminDll";

        public static string codePin = "codePin";

        public static string mode = "mode";

        public static string filterSerial = "filterSerial";

        public static string hashAlgorithm = "hashAlgorithm";

        public static string titreFenetre = "titreFenetre";
        public static string labelBoutons = "labelBoutons";

        public static string couleurBoutons = "couleurBoutons";
        public static string couleurTexteBoutons = "couleurTexteBoutons";

        public static string largeurFenetre = "largeurFenetre";
        public static string hauteurFenetre = "hauteurFenetre";
        public static string versionExe = "versionExe";
        public static string dureeTimeout = "dureeTimeout";

        public static string signaturePolicy = "signaturePolicy";

        public static string URLConditionGenerales = "URLConditionGenerales";

        public static string versionInExtension = "versionInExtension";

        public static string env = "env";
        public static string forcerAffichageMac = "forcerAffichageMac";
        public static string isHash = "isHash";
        public static string dataHtmlB64WithDetails = "dataHtmlB64WithDetails";
        public static string modeAuth = "modeAuth";
        public static string csc = "csc";
        public static string urlFromB64 = "urlFromB64";

    }
}
