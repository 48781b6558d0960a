/*
 * Holds an OAuth client-credentials token answer and tells whether it has expired against the
 * local clock.
 */
using System;
using quavitro = ChromeQUAVITROConnector;


namespace ChromeQUAVITROConnector_DLL.Api
{
    public class TurboClientCredentials
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
        public DateTime DateExpiration { get; set; }

        /// <summary>
        /// DateExpiration defaults to DateTime.MinValue, so this returns true until it is set.
        /// </summary>
        internal bool IsExpire()
        {
            return DateExpiration < DateTime.Now;
        }

    }
}
