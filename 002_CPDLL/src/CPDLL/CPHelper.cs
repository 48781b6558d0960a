/*
 * Holds embedded RSA key material and per-environment configuration values as encrypted byte
 * arrays, and decrypts them on demand. Every embedded string in this class comes from
 * StringDecryptor.DecryptString with the same salt and password arrays, Module.Blob02Of8 and
 * Module.Blob01Of8. Signer and the two Csc methods each build a fresh RSA provider per call. Each
 * loads a key that has been decrypted, wrapped in a SecureString and unwrapped again just before
 * FromXmlString. GetValue is a two-level lookup from infrastructure and value kind to one
 * encrypted array. No state is kept between calls, so the methods can be called in any order.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace CPDLL
{
    /// <summary>
    /// Contains only static methods and nested enums, with no fields, so it never needs to be
    /// instantiated.
    /// </summary>
    public class CPHelper
    {
        /// <summary>
        /// Signs the UTF-8 bytes of ContentToSign with the key from GetCP and returns the signature
        /// as Base64. Failures never throw: err receives the exception message and the result is an
        /// empty string. On success err is left as the caller passed it, so callers should clear it
        /// before the call and test it afterwards.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static string Signer(string ContentToSign, ref string err)
        {
            // Starting empty is what makes an empty string the result whenever any step below
            // throws.
            string SignedContent = string.Empty;

            try
            {

                // The provider is created and disposed within each call, so no key stays loaded
                // between signatures.
                using (RSACryptoServiceProvider RSACSP = new RSACryptoServiceProvider())
                {
                    // The XML must include the private parameters, because SignData needs the
                    // private key; a public-only key makes SignData throw, and that lands in the
                    // catch below.
                    RSACSP.FromXmlString(ToUnsecureString(GetCP()));

                    // The decrypted string passed as SignData's second argument is taken as the
                    // hash-algorithm name, so it must be a name the provider can map to a hash.
                    SignedContent = Convert.ToBase64String(RSACSP.SignData(Encoding.UTF8.GetBytes(ContentToSign), StringDecryptor.DecryptString(Module.Blob03Of16.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes)));
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; the stack trace is dropped and the empty SignedContent
                // is returned.
                err = ex.Message;
            }
            return SignedContent;
        }

        /// <summary>
        /// Decrypts the signing key XML on every call and wraps it in a new SecureString, which the
        /// caller then owns.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static SecureString GetCP()
        {
            return CPHelper.ToSecureString(StringDecryptor.DecryptString(Module.Blob04Of928.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes));
        }


        /// <summary>
        /// Decrypts Base64 RSA ciphertext with OAEP padding and returns the plaintext read as
        /// UTF-8. Errors propagate to the caller. Round trip with CscChiffrer: if "YWJj" (the
        /// Base64 of the UTF-8 bytes of "abc") is encrypted there, this method returns "abc".
        /// </summary>
        public static string CscDechiffrer(string ContentChiffre)
        {
            // Stays empty only until the decryption succeeds; on failure the method throws instead
            // of returning it.
            string ContentClear = string.Empty;
            try
            {

                using (RSACryptoServiceProvider RSACSP = new RSACryptoServiceProvider())
                {

                    // This key takes one more step than GetCP's: the decrypted text is Base64, and
                    // decoding it and reading the bytes as UTF-8 yields the XML.
                    string Key = Encoding.UTF8.GetString(Convert.FromBase64String(ToUnsecureString(GetCscSecurityKey())));
                    RSACSP.FromXmlString(Key);

                    // The true argument selects OAEP padding, so the ciphertext must have been
                    // made with OAEP under the same key pair, and the XML must contain the private
                    // key.
                    byte[] DecryptedByte = RSACSP.Decrypt(Convert.FromBase64String(ContentChiffre), true);

                    // Assumes the decrypted bytes are UTF-8 text; other bytes come back with
                    // replacement characters rather than an error.
                    ContentClear = Encoding.UTF8.GetString(DecryptedByte);
                }

            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }

            return ContentClear;
        }
        /// <summary>
        /// Encrypts with the public part of the same key, using OAEP padding, and returns Base64.
        /// The input must itself be Base64 of the bytes to encrypt, not plain text. With OAEP over
        /// SHA-1 the input can be at most the modulus size minus 42 bytes; for a 2048-bit key that
        /// would be 256 − 42 = 214 bytes. Longer input makes Encrypt throw.
        /// </summary>
        public static string CscChiffrer(string ContentClear, ref string err)
        {
            // Returned only after a successful encryption, because every failure path rethrows.
            string ContentChiffre = string.Empty;
            try
            {

                using (RSACryptoServiceProvider RSACSP = new RSACryptoServiceProvider())
                {

                    // The key is decoded exactly as in CscDechiffrer, so both methods always use
                    // the same key pair.
                    string Key = Encoding.UTF8.GetString(Convert.FromBase64String(ToUnsecureString(GetCscSecurityKey())));
                    RSACSP.FromXmlString(Key);
                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // Base64, such as plain words, before any encryption happens.
                    ContentChiffre = Convert.ToBase64String(RSACSP.Encrypt(Convert.FromBase64String(ContentClear), true));
                }

            }
            catch (Exception ex)
            {
                // Unlike Signer, this both fills err (message, a decrypted separator string, then
                // the stack trace) and rethrows, so the caller sees the exception as well as the
                // text.
                err = ex.Message + StringDecryptor.DecryptString(Module.Blob05Of16.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes) + ex.StackTrace;
                throw;
            }

            return ContentChiffre;

        }
        /// <summary>
        /// Returns the Base64-encoded key XML used by both Csc methods, wrapped in a new
        /// SecureString owned by the caller.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static SecureString GetCscSecurityKey()
        {
            return CPHelper.ToSecureString(StringDecryptor.DecryptString(Module.Blob06Of1232.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes));
        }
        /// <summary>
        /// Values are implicit from zero, so Default is 0, and NONE is an alias of Default with
        /// that same value; any switch on this type treats the two as one case.
        /// </summary>
        public enum EnumInfra { Default, PROD_BP, INTE_BP, PROD_CE, INTE_CE, PROD_BRED, INTE_BRED, PROD_BS, INTE_BS, PROD_CC, INTE_CC, PROD_IXBETRO, INTE_IXBETRO, PROD_PALATINE, INTE_PALATINE, PROD_TURBO, INTE_TURBO, PROD_MELVOMEX, INTE_MELVOMEX, DMZ_CE, DMZ_TURBO,
            TORRETO_PP, TORRETO_UAT, BQSAV_PP, BTP_PP, CE_PP, IXBETRO_PP, PALATINE_PP, JALMERA_PP, TORRETO_RECETTE, TORRETO_INTEGRATION,
            BQSAV_RECETTE, BTP_RECETTE, CE_RECETTE, IXBETRO_RECETTE, PALATINE_INTEGRATION, JALMERA_INTEGRATION, UAT_RAISIN, PROD_RAISIN,
            NONE = Default };
        /// <summary>
        /// None is 0 and has no value behind it; GetValue returns an empty string for it under
        /// every infrastructure.
        /// </summary>
        public enum EnumTypeValue { None, FQDN_ID, FQDN_API, FQDN_CLIENTID, FQDN_CS };
        /// <summary>
        /// Picks an infrastructure with the outer switch and a value kind with the inner switch,
        /// then decrypts that pair's own byte array on every call, with no caching. Each
        /// infrastructure case has its own set of four arrays. A key of None, or any integer cast
        /// to EnumTypeValue outside the four named kinds, returns string.Empty. When Infra is
        /// omitted it is Default, which uses the shared values in the final default case.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static string GetValue(EnumTypeValue key, EnumInfra Infra = EnumInfra.Default)
        {
            // The members up to DMZ_TURBO have their own case. The final default case serves Default
            // (NONE), the members after DMZ_TURBO and any integer cast to EnumInfra that is out of range.
            switch (Infra)
            {
                // Every inner branch returns, the inner default included, so control never reaches
                // the end of an outer case and none of the outer cases needs a break.
                case EnumInfra.PROD_BP:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob07Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob08Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob09Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob10Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_BP:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob11Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob12Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob13Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob14Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_BRED:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob15Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob16Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob17Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob18Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);


                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_BRED:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob19Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob20Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob21Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob22Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_CE:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob23Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob24Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob25Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob26Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_CE:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob27Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob28Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob29Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob30Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_BS:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob31Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob32Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob33Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob34Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_BS:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob35Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob36Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob37Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob38Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_CC:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob39Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob40Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob41Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob42Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_CC:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob43Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob44Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob45Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob46Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_IXBETRO:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob47Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob48Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob49Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob50Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_IXBETRO:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob51Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob52Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob53Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob54Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_PALATINE:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob55Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob56Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob57Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob58Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_PALATINE:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob59Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob60Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob61Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob62Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_TURBO:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob63Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob64Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob65Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob66Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_TURBO:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob67Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob68Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob69Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob70Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.PROD_MELVOMEX:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob71Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob72Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob73Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob74Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.INTE_MELVOMEX:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob75Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob76Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob77Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob78Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                // Case labels match by value, so this case appearing before DMZ_CE here, unlike in
                // the enum declaration, changes nothing.
                case EnumInfra.DMZ_TURBO:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob79Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob80Of48.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob81Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob82Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };
                case EnumInfra.DMZ_CE:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob83Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob84Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob85Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob86Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };

                // A new case added above for any of the later enum members would take that member
                // off these shared values.
                default:
                    switch (key)
                    {
                        case EnumTypeValue.FQDN_ID:
                            return StringDecryptor.DecryptString(Module.Blob87Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_API:
                            return StringDecryptor.DecryptString(Module.Blob88Of64.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CLIENTID:
                            return StringDecryptor.DecryptString(Module.Blob89Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);
                        case EnumTypeValue.FQDN_CS:
                            return StringDecryptor.DecryptString(Module.Blob90Of32.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes);

                        default:
                            return string.Empty;

                    };

            }


        }


        /// <summary>
        /// Copies a SecureString's characters into a managed string by way of an unmanaged Unicode
        /// buffer, which is zeroed and freed before the method returns. The returned string is an
        /// ordinary managed string.
        /// </summary>
        public static string ToUnsecureString(SecureString secureString)
        {
            // A null argument is rejected with a parameter name that is itself decrypted at run
            // time.
            if (secureString == null)
            {
                throw new ArgumentNullException(StringDecryptor.DecryptString(Module.Blob91Of16.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes));
            }

            // Declared outside the try so the finally block can reach the buffer.
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                // PtrToStringUni reads up to the first null character, so a SecureString holding
                // "a\0b" comes back as "a".
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Runs after the return value has been built, so the unmanaged copy is wiped
                // whether the conversion succeeds or throws.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Builds a SecureString one character at a time; an empty input gives an empty
        /// SecureString. It is not made read-only, so a caller can still append to it, and the
        /// caller must dispose it.
        /// </summary>
        public static SecureString ToSecureString(string unsecureString)
        {
            if (unsecureString == null)
            {
                throw new ArgumentNullException(StringDecryptor.DecryptString(Module.Blob92Of16.Bytes, Module.Blob02Of8.Bytes, Module.Blob01Of8.Bytes));
            }

            var securePassword = new SecureString();

            foreach (char c in unsecureString)
            {
                securePassword.AppendChar(c);
            }

            return securePassword;
        }
    }
}
