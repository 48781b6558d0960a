namespace ChromeQUAVITROConnector_DLL.Api
{
    /// <summary>
    /// Contient les url Turbo
    /// </summary>
    public class TurboGetCscUrlResult
    {
        /// <summary>
        /// Login URL opened in the browser window; may be extended with a phone hint and a PKCE
        /// challenge.
        /// </summary>
        public string urlOAuth { get; set; }

        public bool IsCodePinrequis { get; set; }
    }
}
