/*
 * Static helpers shared by the connector: digests whose algorithm comes from the shared
 * QUAVITROHelper settings, number and string conversions, XML serialization, registry probes,
 * per-user data protection, HTML sanitizing, certificate key-usage checks and RSA signing with a
 * key from CPHelper. Hash resolves its algorithm through GetHashAlgorithm, which validates the
 * configured name and writes it back to QUAVITROHelper.HashAlgorithm, so the two share that
 * setting. Signer relies on ToUnsecureString to open the SecureString key. Most helpers report
 * failure by logging through LogHelper or by filling a ref err string and returning null or an
 * empty string, rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

using System.Xml.Serialization;

using System.Reflection;
using CPDLL;

using System.Resources;
using System.Xml.Schema;
using ChromeQUAVITROConnector;
using HtmlAgilityPack;
using System.Diagnostics;


namespace ToolsNS
{
    /// <summary>
    /// Holds no state of its own; the only shared value it reads and rewrites is
    /// QUAVITROHelper.HashAlgorithm.
    /// </summary>
    public static class Tools
    {
        #region Digest

        /// <summary>
        /// Tells GetHashAlgorithm what the name will be used for: Signature turns SHA512 into
        /// SHA256, while Digest and None keep whatever is configured.
        /// </summary>
        public enum ModeUtilisationAlgo
        {
            None,
            Digest,
            Signature
        }

        /// <summary>
        /// Fonction permettant de récupérer l'algorithme à utiliser de manière standard pour la suite du traitement
        /// </summary>
        /// <param name="OID"></param>
        /// <returns></returns>
        public static string GetHashAlgorithm(ModeUtilisationAlgo modeUtilisationAlgo, string OID = "")
        {
            // A non-empty OID is returned as given, unchecked, and leaves
            // QUAVITROHelper.HashAlgorithm untouched.
            if (!string.IsNullOrEmpty(OID))
                return OID;

            // "SHA256", "SHA-256" vaut "SHA256";
            // "SHA512", "SHA-512" vaut "SHA512";
            // "SHA1", "SHA-1" vaut "SHA1";
            string Algorithme = TransformeCStr(ChromeQUAVITROConnector.QUAVITROHelper.HashAlgorithm).ToUpper().Replace("-", "");

            // The configured name has already been upper-cased with hyphens removed, so "sha-256"
            // arrives here as "SHA256". If it is empty, the default is SHA1 for QuameRelOuIxbetro
            // and SHA256 otherwise.
            if (string.IsNullOrEmpty(Algorithme))
                if (ChromeQUAVITROConnector.QUAVITROHelper.QuameRelOuIxbetro)
                    Algorithme = "SHA1";
                else
                    Algorithme = "SHA256";


            // Only these three names pass; anything else, such as "MD5" or "SHA384", is logged and
            // raised as ERR_17 before the shared setting is touched.
            if (!Algorithme.Equals("SHA1") && !Algorithme.Equals("SHA256") && !Algorithme.Equals("SHA512"))
            {
                LogHelper.Error("Algorithme de hachage demandé inconnu : " + Algorithme);
                throw new Exception(MessagesRetour.ERR_17_UNKNOWN_HASH_ALGORITHM);
            }

            if (modeUtilisationAlgo.Equals(ModeUtilisationAlgo.Signature))
            {
                // Si SHA512, on utilise SHA256, sans toucher au réglage partagé
                if (Algorithme.Equals("SHA512"))
                    return "SHA256";
            }

            // The normalised name is written back to shared state. A Signature call leaves a
            // configured SHA512 as it is there, so later digests still use SHA512.
            ChromeQUAVITROConnector.QUAVITROHelper.HashAlgorithm = Algorithme;
            return Algorithme;
        }
        /// <summary>
        /// Fonction générique de Hachage
        /// </summary>
        /// <param name="btInput"></param>
        /// <param name="err"></param>
        /// <param name="OID"></param>
        /// <returns></returns>
        public static string Hash(byte[] btInput, ref string err, string OID = "")
        {
            try
            {
                // The configured algorithm is resolved even when an OID is passed, so an invalid
                // setting still throws here and ends in the catch below, and a valid one is
                // written back to the shared setting.
                string Algorithme = GetHashAlgorithm(ModeUtilisationAlgo.Digest);
                // The OID replaces the resolved name but must match "SHA1", "SHA256" or "SHA512"
                // exactly, upper case and without a hyphen, or the default branch throws.
                if (!string.IsNullOrEmpty(OID))
                    Algorithme = OID;

                switch (Algorithme)
                {
                    case "SHA1":
                        {
                            using (var SHA1 = new System.Security.Cryptography.SHA1Managed())
                            {
                                // The result is the Base64 of the raw digest: 20 bytes for SHA1
                                // give 28 characters, 32 bytes for SHA256 give 44, and 64 bytes
                                // for SHA512 give 88.
                                return Convert.ToBase64String(SHA1.ComputeHash(btInput));
                            }
                        }
                    case "SHA256":
                        {
                            using (var SHA256 = new System.Security.Cryptography.SHA256Managed())
                            {
                                return Convert.ToBase64String(SHA256.ComputeHash(btInput));
                            }
                        }
                    case "SHA512":
                        {
                            using (var SHA512 = new System.Security.Cryptography.SHA512Managed())
                            {
                                return Convert.ToBase64String(SHA512.ComputeHash(btInput));
                            }
                        }
                    default:
                        throw new Exception(MessagesRetour.ERR_17_UNKNOWN_HASH_ALGORITHM);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including an unknown algorithm, becomes a message in err and a
                // null return, so callers must test for null rather than catch.
                err = "Erreur lors du calcul du Hash : " + ex.Message + ex.StackTrace;
                LogHelper.Error(err);
                return null;
            }
        }

        public static bool IsAuMoinsUnCertificatPresent()
        {
            string err = "";
            // Builds the full certificate list only to count it; any error text CertHelper puts in
            // err is dropped here.
            return CertHelper.GetAllCertificates(ref err).Count > 0;
        }
        #endregion
        #region Outils de Conversion

        public static bool IsOdd(int value)
        {
            // Tests with != 0 rather than == 1 because % keeps the sign, so -3 % 2 is -1 and still
            // counts as odd.
            return value % 2 != 0;
        }
        /// <summary>
        /// Fonction de conversion de décimal en hexadécimal
        /// </summary>
        /// <param name="strDec"></param>
        /// <returns></returns>
        public static string DecToHex(string strDec)
        {
            // Starts from the input so that a failed conversion returns it unchanged.
            string strHex = strDec;
            try
            {
                // "255" becomes "FF", and "-1" becomes "FFFFFFFF" because negative values print in
                // two's complement; text that is not numeric or is out of the int range is logged
                // and returned as given.
                strHex = System.Convert.ToInt32(strDec).ToString("X");
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la conversion de la chaine '" + strDec + "' en hexa : " + ex.Message);
            }
            return strHex;
        }
        /// <summary>
        /// Fonction de conversion d'hexadécimal en décimal
        /// </summary>
        /// <param name="strHex"></param>
        /// <returns></returns>
        public static string HexToDec(string strHex)
        {
            string strDec = strHex;
            try
            {
                // HexNumber accepts no sign and no "0x" prefix. "FF" gives "255", "FFFFFFFF" gives
                // "-1" because it fills all 32 bits, and nine or more digits overflow, so the
                // input comes back unchanged.
                strDec = int.Parse(strHex, System.Globalization.NumberStyles.HexNumber).ToString();
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la conversion de la chaine '" + strHex + "' en décimal : " + ex.Message);
            }
            return strDec;
        }

        /// <summary>
        /// Fonction de découpage d'une chaine de caractère par longueur
        /// </summary>
        /// <param name="text"></param>
        /// <param name="lineLength"></param>
        /// <param name="removeLastEmptyLine"></param>
        /// <returns></returns>
        public static string SpliceText(string text, int lineLength, bool removeLastEmptyLine = false)
        {
            // Inserts "\n" after each full run of lineLength characters, and since "." does not
            // match a newline, existing lines are cut separately. With "ABCDEFG" and 3 the result
            // is "ABC\nDEF\nG"; with "ABCDEF" it is "ABC\nDEF\n", ending in an empty line.
            var output = Regex.Replace(text, "(.{" + lineLength + "})", "$1\n");
            if (removeLastEmptyLine)
            {
                // Drops blank lines and every carriage return, then trims trailing whitespace, so
                // the final "\n" left by an exact multiple of lineLength goes away.
                return Regex.Replace(output, @"^\s*$\n|\r", string.Empty, RegexOptions.Multiline).TrimEnd();
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Fonction de récupération du Common Name, en cas d'erreur, la fonction
        /// renvoi l'intégralité de la chaine
        /// </summary>
        /// <param name="FullName"></param>
        /// <returns></returns>
        public static string GetCommonName(string FullName)
        {
            string CN = "";

            try
            {
                // Takes the first comma-separated component that starts with "CN=" once trimmed,
                // so "CN=Shop, O=Acme, C=FR" gives "Shop".
                foreach (string composant in FullName.Split(','))
                {
                    if (composant.Trim().StartsWith("CN="))
                    {
                        // Keeps only the text between the first and second "=", so a value that
                        // itself contains "=" is cut there.
                        CN = composant.Split('=')[1].Trim();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la récupération du common Name : " + ex.Message);
            }
            // Gives "" when no CN component exists, and also for a null FullName, because the
            // resulting exception is caught and logged.
            return CN;
        }

        /// <summary>
        /// Fonction générique permettant de désérialiser une chaine XML en objet
        /// </summary>
        /// <param name="input"></param>
        /// <param name="type"></param>
        /// <param name="strErreur"></param>
        /// <returns></returns>
        public static object DeserializeXMLToObject(string input, Type type, ref string strErreur)
        {
            object obj = null;
            // The serializer is created outside the try, so a type XmlSerializer cannot handle
            // throws to the caller instead of setting strErreur.
            XmlSerializer ser = new XmlSerializer(type);
            try
            {
                // Setting XmlResolver to null stops the reader from loading external DTDs or
                // entities that the input refers to.
                obj = ser.Deserialize(new XmlTextReader(new StringReader(input)) { XmlResolver = null });
            }
            catch (Exception ex)
            {
                strErreur = "Erreur lors de la désérialisation XML : " + ex.Message + ex.StackTrace;
                // strErreur is set only on failure; on success it keeps whatever value the caller
                // passed in.
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Fonction générique encapsulant le comportement .NET pour la sérialisation d'un objet en chaine de caractères
        /// </summary>
        /// <param name="input"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string SerializeObjectToXML(object input, Type type)
        {
            string RealData = string.Empty;
            System.IO.MemoryStream stream = new System.IO.MemoryStream();

            // Encoding.UTF8 writes a byte-order mark into the stream; the UTF8 StreamReader below
            // detects and drops it, so the returned text starts with the XML itself.
            System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8);
            xmlWriter.Formatting = Formatting.None;
            XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
            // Declares the ds and xsi prefixes on the root element so that XML-DSig and
            // schema-instance nodes are written with those prefixes rather than generated ones.
            xmlSerializerNamespaces.Add("ds", "http://www.w3.org/2000/09/xmldsig#");
            xmlSerializerNamespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");


            System.IO.StringWriter sww = new StringWriter();
            try
            {
                XmlSerializer xs = new XmlSerializer(type);
                xs.Serialize(xmlWriter, input, xmlSerializerNamespaces);
                xmlWriter.Flush();
                // Rewinding after Flush is required; without it ReadToEnd would start at the end
                // of the stream and return an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                RealData = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
            }
            catch (Exception ex)
            {
                // The failure is only logged, so the caller gets the empty RealData.
                LogHelper.Error("Erreur lors de la sérialisation XML : " + ex.Message + ex.StackTrace);
            }
            finally
            {
                sww.Close();
                stream.Close();
                xmlWriter.Close();
            }

            return RealData;
        }


        #region Gestion de chaînes sécurisées
        /// <summary>
        /// Both helpers return the same instance they were given, so the call can be chained inside
        /// an expression.
        /// </summary>
        private static SecureString MakeReadOnly(SecureString ss)
        {
            ss.MakeReadOnly();
            return ss;
        }

        private static SecureString AppendChar(SecureString ss, char c)
        {
            ss.AppendChar(c);
            return ss;
        }
        #endregion

        #region Problèmes de Registre
        /// <summary>
        /// Fonction permettant de vérifier si une clé de registre existe
        /// </summary>
        /// <param name="hive_HKLM_or_HKCU"></param>
        /// <param name="registryRoot"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static bool RegistryKeyExists(string hive_HKLM_or_HKCU, string registryRoot, string keyName)
        {
            RegistryKey masterKey;

            // "HKLM" and "HKCU" are accepted in any case; any other hive throws
            // InvalidOperationException instead of returning false.
            switch (hive_HKLM_or_HKCU.ToUpper())
            {
                case "HKLM":
                    // The key is opened read-only, and a root that does not exist yields null
                    // rather than an exception.
                    masterKey = Registry.LocalMachine.OpenSubKey(registryRoot, false);
                    break;
                case "HKCU":
                    masterKey = Registry.CurrentUser.OpenSubKey(registryRoot, false);
                    break;
                default:
                    throw new InvalidOperationException("parameter registryRoot must be either \"HKLM\" or \"HKCU\"");
            }

            if (masterKey == null)
                return false;

            string[] keyNames;
            // The key is disposed once the names are copied into the array; the scan below needs
            // only that array.
            using (masterKey)
                keyNames = masterKey.GetSubKeyNames();

            foreach (string value in keyNames)
            {
                // string.Equals compares ordinally and with case, so keyName must match the stored
                // casing exactly.
                if (value.Equals(keyName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Fonction permettant de vérifier si une valeur de registre existe
        /// </summary>
        /// <param name="hive_HKLM_or_HKCU"></param>
        /// <param name="registryRoot"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public static bool RegistryValueExists(string hive_HKLM_or_HKCU, string registryRoot, string valueName)
        {
            RegistryKey masterKey;

            switch (hive_HKLM_or_HKCU.ToUpper())
            {
                case "HKLM":
                    masterKey = Registry.LocalMachine.OpenSubKey(registryRoot, false);
                    break;
                case "HKCU":
                    masterKey = Registry.CurrentUser.OpenSubKey(registryRoot, false);
                    break;
                default:
                    throw new InvalidOperationException("parameter registryRoot must be either \"HKLM\" or \"HKCU\"");
            }

            if (masterKey == null)
                return false;

            using (masterKey)
                if (masterKey.GetValue(valueName) == null || string.IsNullOrEmpty(masterKey.GetValue(valueName).ToString()))
                    return false;

            return true;
        }
        #endregion


        /// <summary>
        /// null gives ""; DBNull gives "", or null when blnUseNothing is set; strings, dates and
        /// the listed numeric types give ToString() in the current culture, trimmed by default.
        /// Types are matched by exact name, so long, float, char or any other type gives "".
        /// </summary>
        public static string TransformeCStr(object objObject,
            bool blnUseNothing = false,
            bool blnTrim = true)
        {
            if (objObject == null)
                return "";
            else if (objObject == DBNull.Value)
            {
                if (!(blnUseNothing))
                    return "";
                else
                    return null;
            }
            else if (objObject.GetType().ToString() == typeof(string).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(DateTime).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(int).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(double).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(decimal).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(short).ToString())
            {
                if (!(blnTrim))
                    return objObject.ToString();
                else
                    return objObject.ToString().Trim();
            }
            else if (objObject.GetType().ToString() == typeof(bool).ToString())
            {
                // A bool gives "True" or "False" whether or not trimming is requested, so callers
                // such as TransformeCBool lower-case it before comparing.
                if (!(blnTrim))
                    return objObject.ToString().Trim();
                else
                    return objObject.ToString().Trim();
            }
            else
                return "";
        }

        /// <summary>
        /// Entier lu dans la chaine, ou intDefaut si elle n'en est pas un.
        /// </summary>
        public static int TransformeCInt(string strValeur, int intDefaut)
        {
            int i;
            // The input is trimmed first, so " 42 " gives 42, while null, "", "4.2" or a value
            // beyond the int range gives intDefaut.
            if (int.TryParse(TransformeCStr(strValeur), out i))
                return i;
            return intDefaut;
        }

        /// <summary>
        /// "true" (any case) and "1" give true; anything else gives false.
        /// </summary>
        public static bool TransformeCBool(string strValeur)
        {
            // The value is trimmed and lower-cased before comparing, so " TRUE " is true while
            // "yes" or "2" is false.
            string str = TransformeCStr(strValeur).ToLower();
            return str.Equals("true") || str.Equals("1");
        }

        /// <summary>
        /// Chaine aléatoire de lettres et chiffres, tirée par le générateur cryptographique.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] buffer = new byte[4];
            StringBuilder sb = new StringBuilder(length);
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(buffer);
                    // Each character uses a fresh 4-byte random value reduced modulo 62, so the
                    // index always falls inside chars. A length of 0 returns "", and a negative
                    // length throws when the StringBuilder is created.
                    sb.Append(chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Protège une donnée enregistrée sur le poste (jsapi.txt, NT.nkx) pour l'utilisateur
        /// courant; Decrypter la rend. On failure err is set and "" is returned.
        /// </summary>
        public static string Crypter(string strClair, ref string err)
        {
            try
            {
                // Uses Windows data protection with no extra entropy and CurrentUser scope, so
                // only the same user can unprotect the data. The bytes are Base64-encoded so they
                // can be stored as text. A null strClair is caught and also gives "".
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(strClair), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }

        public static string Decrypter(string strChiffre, ref string err)
        {
            try
            {
                // Text that is not valid Base64, or data protected for another user, sets err and
                // returns "". Only err tells that case apart from a protected empty string.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(strChiffre), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }

        public static string SanitizeHtml(string HtmlIn)
        {
            string stringSanitized = null;

            try
            {
                // Stays null when the sanitizer throws, so callers must treat null as failure
                // rather than as empty HTML.
                stringSanitized = ChromeQUAVITROConnector_DLL.Tools.HtmlSanitizer.Sanitize(HtmlIn);
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du nettoyage de la chaine HTML : " + ex.Message + ex.StackTrace);
            }

            return stringSanitized;
        }

        /// <summary>
        /// Fonction permettant de vérifier la bonne utilisation d’un certificat
        /// </summary>
        /// <param name="x509"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool IsKeyUsagePresentDansCertificat(X509Certificate2 x509, X509KeyUsageFlags flags)
        {
            // Passes when any key-usage extension contains every requested bit: for
            // DigitalSignature|NonRepudiation both bits must be set. A certificate with no
            // KeyUsage extension gives false.
            var extensions = x509.Extensions.GetEnumerator();
            while (extensions.MoveNext())
            {
                var ext = extensions.Current;
                if ((ext.GetType() == typeof(X509KeyUsageExtension)) && ((((X509KeyUsageExtension)ext).KeyUsages & flags) == flags))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Fonction permettant de signer une chaine avec la CP d’un commerçant
        /// </summary>
        /// <param name="ContentToSign"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static string Signer(string ContentToSign, ref string err)
        {
            string result = string.Empty;


            try
            {
                // Always SHA256 with PKCS#1 v1.5 padding, whatever QUAVITROHelper.HashAlgorithm
                // holds.
                using (var encryptor = new RSACryptoServiceProvider())
                {
                    // CPHelper supplies the RSA key as XML inside a SecureString; it is turned
                    // into a plain string only to pass it to FromXmlString.
                    var s = CPHelper.GetCP();
                    encryptor.FromXmlString(ToUnsecureString(s));
                    // SignData hashes the UTF-8 bytes itself, so ContentToSign is the raw content,
                    // not a digest. A 2048-bit key gives a 256-byte signature, which is 344 Base64
                    // characters.
                    result = Convert.ToBase64String(encryptor.SignData(Encoding.UTF8.GetBytes(ContentToSign), "SHA256"));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and the result stays string.Empty.
                err = ex.Message;
            }

            return result;
        }

        public static string ToUnsecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException("secureString");
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The secret is copied into unmanaged memory only long enough to build a managed
                // string. The finally block zeroes and frees that copy, but the returned string
                // stays in managed memory until it is collected.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public static SecureString ToSecureString(string unsecureString)
        {
            if (unsecureString == null)
            {
                throw new ArgumentNullException("unsecureString");
            }

            // The caller owns the new SecureString, which stays writable; MakeReadOnly can lock it
            // if needed.
            var secureString = new SecureString();
            foreach (var c in unsecureString)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }

        public static IEnumerable<int> AllIndexesOf(string str, string searchstring)
        { 
            // Matches never overlap, because each search resumes after the end of the previous
            // hit: "aaaa" with "aa" gives 0 and 2. This is a lazy iterator, so bad arguments throw
            // only when enumeration starts, and an empty searchstring keeps yielding 0 without
            // end.
            int minIndex = str.IndexOf(searchstring);
            while (minIndex != -1)

            {
                yield return minIndex;
                minIndex = str.IndexOf(searchstring, minIndex + searchstring.Length);
            }
        }

        internal static bool IsHashValue(string dataToSign)
        {
            // 44 characters is the Base64 length of a 32-byte value such as a SHA256 digest
            // (ceil(32/3)*4 = 44). SHA1 or SHA512 digests fail this check, and a null dataToSign
            // throws here because this line is outside the try.
            if (dataToSign.Length != 44)
                return false;

            try
            {
                // Decoding only checks the form of the text: any valid 44-character Base64 string
                // passes, including one ending in "==" that decodes to 31 bytes.
                Convert.FromBase64String(dataToSign);
                return true;
            }
            catch{
                return false;
            }
        }
    }
}
