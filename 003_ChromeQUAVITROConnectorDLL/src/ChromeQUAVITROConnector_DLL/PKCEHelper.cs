/*
 * Makes a PKCE pair: a random 128-character verifier and its S256 challenge, both stored on
 * QUAVITROHelper, where the sign-in form reads the verifier for the code exchange.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using quavitro = ChromeQUAVITROConnector;

namespace ChromeQUAVITROConnector_DLL
{
    public class PKCEHelper
    {
        public static void Init()
        {
            string codeVerifier = GenerateNonce();
            quavitro.QUAVITROHelper.CodeChallenge = GenerateCodeChallenge(codeVerifier);
            quavitro.QUAVITROHelper.CodeVerifier = codeVerifier;
        }

        static string GenerateNonce()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz123456789";
            char[] randomNonce = new char[128];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < randomNonce.Length; i++)
                {
                    rng.GetBytes(buffer);
                    // Takes four random bytes per character, reads them as an unsigned number and
                    // reduces it modulo the 35-character alphabet to pick one.
                    randomNonce[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                }
            }

            return new string(randomNonce);
        }

        static string GenerateCodeChallenge(string codeVerifier)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // Base64url of the SHA-256 hash, with '+' turned to '-', '/' to '_' and padding
                // removed; the 32-byte hash gives 44 base64 characters ending in one '=', so 43
                // remain.
                return Regex.Replace(
                  Regex.Replace(
                    Regex.Replace(
                      Convert.ToBase64String(
                        sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier))),
                      @"\+", "-"),
                    @"\/", "_"),
                  @"=+$", "");
            }
        }
    }
}
