using ChromeQUAVITROConnector_DLL.Api;

namespace ChromeQUAVITROConnector_DLL
{
    /// <summary>
    /// What the signing service gave for the current cloud signature: the provider asked for, the
    /// session token, the user's certificates (Base64 DER), the SAD and whether a PIN is required.
    /// </summary>
    public class CloudSignatureResponse
    {
        public ApiHelper.EnumCSCConstructeur Csc { get; set; } = ApiHelper.EnumCSCConstructeur.None;
        public string IdJeton { get; set; }
        public string[] ListeCerts { get; set; }
        public string SAD { get; set; } = string.Empty;
        public bool IsCodePinRequis { get; set; }

        /// <summary>
        /// Provider names that 001 compares Csc with.
        /// </summary>
        public static class EnumCSC
        {
            /// <summary>The one-time-certificate provider, Certinomis.</summary>
            public const ApiHelper.EnumCSCConstructeur UnCoupV1 = ApiHelper.EnumCSCConstructeur.Certinomis;
        }
    }

    /// <summary>
    /// The no-cloud value of CloudSignatureResponse.Csc, as 001 names it.
    /// </summary>
    public static class CSC
    {
        public const ApiHelper.EnumCSCConstructeur NotCloud = ApiHelper.EnumCSCConstructeur.None;
    }
}
