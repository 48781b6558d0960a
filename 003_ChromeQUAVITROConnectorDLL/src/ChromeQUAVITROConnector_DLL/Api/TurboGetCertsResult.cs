/*
 * Holds the session id and certificate strings deserialized from the certificate-listing
 * responses.
 */
namespace ChromeQUAVITROConnector_DLL.Api
{
    public class TurboGetCertsResult
    {
        public string IdJeton { get; set; }

        public string[] Certs { get; set; }
    }
}
