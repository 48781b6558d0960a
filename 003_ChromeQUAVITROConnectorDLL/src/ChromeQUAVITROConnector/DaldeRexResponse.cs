/*
 * Builds the XML signature block returned for a DaldeRex request and computes the digests and
 * signatures that fill it. Setting DataUtilToSign, dataHtml or x509Certificate recomputes the
 * matching digest at once. Setting serialNumber_Certificate also looks up the certificate and
 * fills issuerName_Certificate and x509Certificate. ToString picks a template by
 * ModeDaldeRexResponse and replaces its $$...$$ placeholders with the current field values.
 * CalculerHashXades hashes the canonical SignedProperties element of that output into
 * digestValue_Xades, and SignerSignedInfo hashes the canonical SignedInfo and signs it through
 * CAPI, PKCS#11 or CSCHelper, so both depend on what the fields hold when they run. Much of the
 * behaviour also depends on static QUAVITROHelper settings such as TypeExecutable, DataType,
 * SignaturePolicy and DigestD0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using ChromeQUAVITROConnector_DLL.DaldeRex;
using System.Xml;
using HtmlAgilityPack;

namespace ChromeQUAVITROConnector
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DaldeRexResponse
    {
        #region ENUM
        /// <summary>
        /// Type Interface utilisé pour la signature
        /// </summary>
        public enum EnumMode
        {
            /// <summary>
            /// Selects the signing back end in SignerDataUtil and SignerSignedInfo; only CAPI,
            /// PKCS11 and CLOUD have a case there, and every other value yields an empty signature
            /// with no error.
            /// </summary>
            None = 0, // Pas défini
            CAPI = 1, // Utilisation de la Capi via le CPDLL
            // Materiel is declared before PKCS11 so that ToString() gives PKCS11 (FormAuthentification reads the name back)
            Materiel = 2, // Nom de PKCS11 dans FormSignature : certificat sur carte ou token
            PKCS11 = 2, // Utilisation du PKCS#11 via le PKCS11Helper
            /// <summary>
            /// Logiciel, Materiel and HSMLogiciel share their values with CAPI, PKCS11 and CLOUD,
            /// so a switch case on either name also catches the other.
            /// </summary>
            Logiciel = CAPI, // Nom de CAPI dans FormSignature : certificat du magasin
            CLOUD = 3, // Certificat du service de signature (FormAuthentification)
            HSMLogiciel = CLOUD, // Nom de CLOUD dans FormSignature
            Standard = 4, // FormSignatureOld
            Advanced = 5, // FormSignatureOld
            Admin = 6 // FormSignatureOld
        }

        /// <summary>
        /// Chooses the XML template in ToString: Cyber, QUAVITRO (also Attestation), Ixbetro, Coop
        /// and BTP have templates, while None, ITCE and UNIQUEMENT_DataUtil_sign match no case and
        /// produce an empty string.
        /// </summary>
        public enum EnumModeDaldeRexResponse
        {
            None = 0, // Pas défini
            Cyber = 1, // Affichage de la définition de signature pour Cyber
            QUAVITRO = 2, // Affichage de la définition de signature pour QUAVITRO
            Ixbetro = 3, // Affichage de la définition de signature pour Ixbetro
            Coop = 4, // Affichage de la définition de signature pour les client Coop
            BTP = 5,
            Attestation = QUAVITRO, // Nom de QUAVITRO dans FormSignature
            ITCE = 6, // Facture ITCE : le HTML en base64 tient lieu de hash
            FactureEnHash = ITCE, // Nom de ITCE dans FormSignature
            UNIQUEMENT_DataUtil_sign = 7, // FormSignatureOld
        }
        #endregion

        /// <summary>
        /// Backing field for DataUtilToSign; it is inserted as-is into the QUAVITRO template and is
        /// also the input to the digestValue_DataUtile hash.
        /// </summary>
        private string _DataUtilToSign;
        /// <summary>
        /// Read only by ToString to choose the template, so it must be set before ToString,
        /// CalculerHashXades or SignerSignedInfo is called.
        /// </summary>
        public EnumModeDaldeRexResponse ModeDaldeRexResponse { get; set; }

        public string DataUtilToSign
        {
            get
            {
                return _DataUtilToSign;
            }
            set
            {
                _DataUtilToSign = value;
                // Each assignment recomputes digestValue_DataUtile immediately; if hashing fails,
                // the digest becomes null and no exception reaches the caller.
                GetHashDataUtile();
            }
        }

        private bool _isAuthent;
        /// <summary>
        /// For Coop and BTP, true selects the SigValue_Coop_Authent template instead of
        /// SigValue_Coop; other modes ignore it.
        /// </summary>
        public bool IsAuthent
        {
            get
            {
                return _isAuthent;
            }
            set
            {
                _isAuthent = value;
            }
        }

        /// <summary>
        /// Identifier (mandatory) : URI 
        /// </summary>
        public string sigpolicy_identifier { get; set; }

        /// <summary>
        /// DigestMethod (mandatory) : algorithme utilisé pour le calcul du hash du fichier PDF
        /// </summary>
        public string sigpolicy_digestmethod { get; set; }

        /// <summary>
        /// DigestValue (mandatory) : hash du fichier PDF associé à la politique de signature
        /// </summary>
        public string sigpolicy_digestvalue { get; set; }

        /// <summary>
        /// For Coop and BTP, ToString overwrites this value and sigpolicy_identifier and
        /// sigpolicy_digestvalue with fields decoded from QUAVITROHelper.SignaturePolicy.
        /// </summary>
        public string sigpolicy_description { get; set; }

        public string sigpolicy { get; set; }

        /// <summary>
        /// Filled by SignerDataUtil as one signature per item joined with ';', and inserted only
        /// into the QUAVITRO template.
        /// </summary>
        public string signature_Util { get; set; }

        public string digestValue_DataHtml { get; set; }

        public string digestValue_DataUtile { get; set; }

        /// <summary>
        /// Besides filling $$date_heure$$, this value forms the Id "Sig_&lt;date_heure&gt;_SP" that
        /// CanonizeEx looks for, so it must match the Id written into the template.
        /// </summary>
        public string date_heure { get; set; }

        /// <summary>
        /// Set by CalculerHashXades; if ToString runs before it, the $$digestValue_Xades$$
        /// placeholder is replaced by null, which String.Replace treats as removing the text.
        /// </summary>
        public string digestValue_Xades { get; set; }

        public string signature_SignedInfo { get; set; }

        /// <summary>
        /// Holds the certificate as base64 text; after a serial-number lookup it holds DER bytes
        /// split into 76-character lines joined by '\n'.
        /// </summary>
        private string _x509Certificate;
        public string x509Certificate
        {
            get
            {
                return _x509Certificate;
            }
            set
            {
                _x509Certificate = value;
                // Convert.FromBase64String in GetHashCertificat ignores the '\n' breaks, so the
                // split text hashes to the same digest as the unbroken base64.
                GetHashCertificat(); // Pour obtenir digestValue_Certificate
            }
        }

        public string SigningTime { get; set; }

        public string digestValue_Certificate { get; set; }

        public string issuerName_Certificate { get; set; }

        /// <summary>
        /// Keeps the serial exactly as given; ToString writes this raw value into
        /// $$serialNumber_Certificate$$, not its hex form.
        /// </summary>
        private string _SerialNumber;
        public string serialNumber_Certificate 
        {
            get
            {
                return _SerialNumber;
            }

            set
            {
                _SerialNumber = value;

                // FIDO and CYBER (FormSignature) sign with no certificate: their serial is a marker, not looked up.
                if (value == "SIGN_FIDO" || value == "SIGN_CYBER")
                {
                    return;
                }

                #region CONVERSION SERIALNUMBER
                int i;
                string serialHexa;
                // A serial made only of digits that fits in an int is read as decimal and turned
                // into hex, so "255" becomes "FF"; any other text, including "1A2B", is passed on
                // unchanged.
                if (int.TryParse(_SerialNumber, out i))
                {
                    serialHexa = i.ToString("X");
                }
                else
                {
                    serialHexa = _SerialNumber.ToString();
                }
                #endregion

                string Erreur = "";
                // En fonction du SerialNumber du certificat, on va aller le chercher dans la liste des certificats (doit normalement y être)
                // Sinon c'est une erreur qui sera géré à l'appel de SignerDataUtil ou SignerSignedInfo
                List<Cert> certList = CertHelper.GetCertificateFromSerialNumber(serialHexa, ref Erreur);

                // Every path where no certificate comes back throws, so the assignment fails and
                // the rest of the setter does not run.
                if (certList == null || certList.Count == 0)
                {
                    if (!string.IsNullOrEmpty(Erreur))
                    {
                        // A message containing "cancelled" or "annul" in any case is mapped to the
                        // user-cancelled error; other messages are rethrown as they are.
                        if (Erreur.ToLower().Contains("cancelled") || Erreur.ToLower().Contains("annul"))
                        {
                            throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                        }
                        else
                        {
                            throw new Exception(Erreur);
                        }
                    }
                    else
                    {
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    }
                }

                X509Certificate2 cert2 = null;
                try
                {
                    // Only the first certificate returned is used, even when several share the
                    // serial.
                    cert2 = new X509Certificate2(Convert.FromBase64String(certList[0].RawData));
                    this.issuerName_Certificate = cert2.IssuerName.Name;
                    /* 
                    FT 7964 pas de souci, le format attendu peur etre OID en latin -Coop
                        Coop attend le format EMAILADDRESS dans le snippet signedinfo, pas le E= 
                        Coop attend le format ST= dans le snippet signedinfo, et non S=
                    */
                    switch (QUAVITROHelper.TypeExecutable)
                    {
                        case QUAVITROHelper.EnumTypeExecutable.Coop:
                        case QUAVITROHelper.EnumTypeExecutable.BTP:
                            // For Coop and BTP the issuer DN is rewritten, for example "E=a@b,
                            // S=Region" becomes "EMAILADDRESS=a@b, ST=Region"; only ", S="
                            // preceded by a comma and space is changed, so an S= at the start of
                            // the name stays.
                            string name = cert2.IssuerName.Name;
                            name = name.Replace("E=", "EMAILADDRESS=");
                            name = name.Replace(", S=", ", ST=");
                            this.issuerName_Certificate = name;
                            break;
                        default:
                            this.issuerName_Certificate = cert2.IssuerName.Name;
                            break;
                    }
                    // Assigning through the property, not the field, runs GetHashCertificat, so
                    // digestValue_Certificate is recomputed from the DER bytes of the certificate
                    // that was found.
                    x509Certificate = DaldeRexResponse.SpliceText(System.Convert.ToBase64String(cert2.GetRawCertData()), 76); // On doit scinder la clé toutes les 76 car.
                }
                finally
                {
                    if (cert2 != null)
                    {
                        // Reset frees the resources held by cert2; the issuer string and base64
                        // text copied out before this stay valid.
                        cert2.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the base64 HTML as received; ToString inserts this raw value, while the digest is
        /// computed over a re-encoded form.
        /// </summary>
        [NonSerialized]
        private string _dataHtml;

        public string dataHtml
        {
            get
            {
                return _dataHtml;
            }
            set
            {
                _dataHtml = value;
                // Each assignment recomputes digestValue_DataHtml and, unlike DataUtilToSign,
                // rethrows any hashing error to the caller.
                GetHashDataHtml(); // Pour obtenir digestValue_DataHtml
            }
        }

        /// <summary>
        /// Pour obtenir digestValue_DataHtml
        /// </summary>
        private void GetHashDataHtml()
        {
            // DT 15325 On set le Hash dans le cas Coop
            if (!string.IsNullOrEmpty(QUAVITROHelper.DigestD0))
            {
                // A preset DigestD0 takes priority, so the HTML content is then neither decoded
                // nor hashed.
                this.digestValue_DataHtml = QUAVITROHelper.DigestD0;
                return;
            }

            string digestValue_DataHtml_Str = null;
            try
            {
                // Removes the literal two-character sequence backslash-n before decoding; real
                // newlines are ignored by FromBase64String anyway.
                string htmlClean = Encoding.UTF8.GetString(System.Convert.FromBase64String(_dataHtml.Replace("\\n", "")));


                // Re-encoding with InsertLineBreaks yields 76-character lines separated by CRLF;
                // the trailing break is trimmed so the closing tag follows the last character
                // directly.
                string dataContent = System.Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(htmlClean),
                    Base64FormattingOptions.InsertLineBreaks).TrimEnd('\r', '\n');


                byte[] htmlAvecBalises = null;
                // The ds:Object wrapper is rebuilt byte for byte as the template emits it, because
                // the digest must match the D0 object that will be verified; a BOM or a different
                // attribute order would change the hash.
                using (var ms = new MemoryStream())
                using (var writer = new StreamWriter(ms, new UTF8Encoding(false))) // <-- FALSE = NO BOM
                {
                    switch (QUAVITROHelper.TypeExecutable)
                    {
                        case QUAVITROHelper.EnumTypeExecutable.Coop:
                        case QUAVITROHelper.EnumTypeExecutable.BTP:
                            // Only Coop and BTP can declare text/plain, and only when DataType is
                            // not "HTML" in any case; every other executable type always declares
                            // text/html.
                            if (QUAVITROHelper.DataType.Equals("HTML", StringComparison.InvariantCultureIgnoreCase))
                            {
                                writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/html\">");
                            }
                            else
                            {
                                writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/plain\">");
                            }
                            break;
                        default:
                            writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/html\">");
                            break;
                    }

                    // CRLF becomes LF to match what an XML parser normalizes the element content
                    // to, so the digest matches the parsed document.
                    writer.Write(dataContent.Replace("\r\n", "\n"));
                    writer.Write("</ds:Object>");
                    writer.Close();

                    // ToArray is read after Close because Close flushes the writer;
                    // MemoryStream.ToArray still works once the stream is closed.
                    htmlAvecBalises = ms.ToArray();
                }

                // Calculer le digest sur les octets exacts seulement
                string erreur = "";
                digestValue_DataHtml_Str = ToolsNS.Tools.Hash(htmlAvecBalises, ref erreur);

                // Tools.Hash reports failure through its ref message, which is turned into an
                // exception so the catch below logs it and rethrows.
                if (!string.IsNullOrEmpty(erreur))
                {
                    throw new Exception(erreur);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du calcul du hash : " + ex.Message + ex.StackTrace);
                throw;
            }

            this.digestValue_DataHtml = digestValue_DataHtml_Str;
        }

        /// <summary>
        /// Pour obtenir digestValue_DataUtile
        /// </summary>
        /// 
        private void GetHashDataUtile()
        {
            string digestValue_DataUtile_Str = null;
            try
            {
                // Unlike dataHtml, this value is plain text and is base64-encoded here; a null
                // value makes GetBytes throw, which the catch below turns into a null digest.
                string htmlClean = _DataUtilToSign;

                string dataContent = System.Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(htmlClean),
                    Base64FormattingOptions.InsertLineBreaks).TrimEnd('\r', '\n');


                byte[] htmlAvecBalises = null;
                using (var ms = new MemoryStream())
                using (var writer = new StreamWriter(ms, new UTF8Encoding(false))) // <-- FALSE = NO BOM
                {
                    // Same wrapper and MimeType rules as GetHashDataHtml, so both digests refer to
                    // an object with Id D0.
                    switch (QUAVITROHelper.TypeExecutable)
                    {
                        case QUAVITROHelper.EnumTypeExecutable.Coop:
                        case QUAVITROHelper.EnumTypeExecutable.BTP:
                            if (QUAVITROHelper.DataType.Equals("HTML", StringComparison.InvariantCultureIgnoreCase))
                            {
                                writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/html\">");
                            }
                            else
                            {
                                writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/plain\">");
                            }
                            break;
                        default:
                            writer.Write("<ds:Object xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"D0\" MimeType=\"text/html\">");
                            break;
                    }

                    writer.Write(dataContent.Replace("\r\n", "\n"));
                    writer.Write("</ds:Object>");
                    writer.Close();

                    htmlAvecBalises = ms.ToArray();
                }

                // Calculer le digest sur les octets exacts seulement
                string erreur = "";
                digestValue_DataUtile_Str = ToolsNS.Tools.Hash(htmlAvecBalises, ref erreur);

                if (!string.IsNullOrEmpty(erreur))
                {
                    throw new Exception(erreur);
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; execution continues and digestValue_DataUtile is set
                // to null.
                LogHelper.Error("Erreur lors du calcul du hash de la data utile : " + ex.Message + ex.StackTrace);
            }


            this.digestValue_DataUtile = digestValue_DataUtile_Str;

        }



        /// <summary>
        /// Permet d'obtenir le bloc XML de la réponse DaldeRex constitué de dataUtile + signedInfo + XadesObject
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Modes without a case leave this empty, so the later Replace calls have nothing to
            // change and an empty string is returned.
            string strResult = string.Empty;

            // QUAVITRO
            // dataUtile + Certificate + SigneInfo + XadesObject
            // 
            switch (ModeDaldeRexResponse)
            {
                case EnumModeDaldeRexResponse.QUAVITRO:
                    // QUAVITRO alone also receives the data signature, the data itself and its
                    // digest, so SignerDataUtil and DataUtilToSign must be set before this call.
                    strResult = XmlStrings.SigValue_QUAVITRO;
                    strResult = strResult.Replace("$$signature_util$$", signature_Util);
                    strResult = strResult.Replace("$$dataUtile$$", DataUtilToSign);
                    strResult = strResult.Replace("$$digestValue_DataUtile$$", digestValue_DataUtile);
                    break;
                // CYBER
                // Certificate + SigneInfo + XadesObject
                // 
                case EnumModeDaldeRexResponse.Cyber:
                    strResult = XmlStrings.SigValue_Cyber;
                    break;
                // IXBETRO
                // Comme QUAVITRO : dataUtile + Certificate + SigneInfo + XadesObject
                // 
                case EnumModeDaldeRexResponse.Ixbetro:
                    // Unlike the Coop branch, this test is case-sensitive, so "html" selects the
                    // DataType template and is written into $$datatype$$.
                    if (QUAVITROHelper.DataType.Equals("HTML"))
                    {
                        strResult = XmlStrings.SigValue_Ixbetro;
                    }
                    else
                    {
                        strResult = XmlStrings.SigValue_Ixbetro_DataType;
                        strResult = strResult.Replace("$$datatype$$", QUAVITROHelper.DataType);
                    }
                    strResult = strResult.Replace("$$sigpolicy_description$$", sigpolicy_description);
                    strResult = strResult.Replace("$$sigpolicy_digestmethod$$", this.sigpolicy_digestmethod);
                    strResult = strResult.Replace("$$sigpolicy_digestvalue$$", sigpolicy_digestvalue);
                    strResult = strResult.Replace("$$sigpolicy_identifier$$", sigpolicy_identifier);
                    break;
                // COOP / BTP
                case EnumModeDaldeRexResponse.Coop:
                case EnumModeDaldeRexResponse.BTP:
                    if (IsAuthent)
                    {
                        strResult = XmlStrings.SigValue_Coop_Authent;
                    }
                    else
                    {
                        strResult = XmlStrings.SigValue_Coop;
                    }

                    // dataType (en minautcule) - mandatory
                    string dataType = QUAVITROHelper.DataType.Equals("HTML", StringComparison.InvariantCultureIgnoreCase) ? "html" : "plain";

                    strResult = strResult.Replace("$$dataType$$", dataType);

                    // Decode string Base64 + splits
                    string sigpolicy = Encoding.UTF8.GetString(Convert.FromBase64String(""));
                    string[] tempSignaturePolicy = new string[0];
                    try
                    {
                        // SignaturePolicy is expected as base64 of fields separated by '|'; a
                        // decoding failure is only logged and leaves the field array empty, so
                        // every default below is used.
                        if (!string.IsNullOrEmpty(QUAVITROHelper.SignaturePolicy))
                        {
                            sigpolicy = Encoding.UTF8.GetString(Convert.FromBase64String(QUAVITROHelper.SignaturePolicy));
                        }
                        tempSignaturePolicy = sigpolicy.Split('|');
                    }

                    catch (Exception ex)
                    {
                        LogHelper.Error("Erreur lors de l'analyse de la valeur de SignaturePolicy " + QUAVITROHelper.SignaturePolicy + " : " + ex.Message + ex.StackTrace);
                    }



                    // sigpol (obligatoire)
                    // Alimenter automatiquement grâce ça à la requete JSON
                    this.sigpolicy_identifier = (tempSignaturePolicy != null && tempSignaturePolicy.Length > 0) ? tempSignaturePolicy[0] : "1.2.250.1.252.1.1";
                    // Fields by position: 0 identifier, 1 digest method, 2 digest value, 3
                    // description, 4 PDF URL; with "A|B" only identifier and method come from the
                    // policy and the other three take the defaults.
                    string sigpolicy_digestmethod = (tempSignaturePolicy != null && tempSignaturePolicy.Length > 1) ? tempSignaturePolicy[1] : "http://www.w3.org/2000/09/xmldsig#sha1";

                    this.sigpolicy_digestvalue = (tempSignaturePolicy != null && tempSignaturePolicy.Length > 2) ? tempSignaturePolicy[2] : "VALEURDUHASHENBASE64";
                    this.sigpolicy_description = (tempSignaturePolicy != null && tempSignaturePolicy.Length > 3) ? tempSignaturePolicy[3] : "Ceci est une description un peu longue de la politique de signature proposée par le service";
                    string strSigpolicy_urlpdf = (tempSignaturePolicy != null && tempSignaturePolicy.Length > 4) ? tempSignaturePolicy[4] : "https://www.signature-policy.example/co_statique/docs/Politique_de_signature.pdf";

                    // Alimenter automatiquement grâce ça à la requete JSON
                    strResult = strResult.Replace("$$sigpol_01_identifier$$", this.sigpolicy_identifier);
                    strResult = strResult.Replace("$$sigpol_02_hash_algorithm$$", sigpolicy_digestmethod);
                    strResult = strResult.Replace("$$sigpol_03_digestvalue$$", this.sigpolicy_digestvalue);
                    strResult = strResult.Replace("$$sigpol_04_description$$", this.sigpolicy_description);
                    strResult = strResult.Replace("$$sigpol_05_urlpdf$$", strSigpolicy_urlpdf);
                    break;
            }


            // Swaps the SHA-1 method URIs in the template; the search strings must match the
            // template text exactly, including "/>" with no space, or nothing is replaced.
            string hashAlgo = ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Digest, "");
            switch (hashAlgo)
            {
                case "SHA256":
                    strResult = strResult.Replace("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>", "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256\" />");
                    strResult = strResult.Replace("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>", "<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\" />");
                    break;
                case "SHA512":
                    // For SHA512 the digest URI becomes sha512 while the signature method URI
                    // written is rsa-sha256.
                    strResult = strResult.Replace("<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>", "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256\" />");
                    strResult = strResult.Replace("<ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>", "<ds:DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha512\" />");
                    break;
            }

            // On applique les valeurs calculées précédemment
            strResult = strResult.Replace("$$digestValue_DataHtml$$", digestValue_DataHtml);
            strResult = strResult.Replace("$$date_heure$$", date_heure);
            strResult = strResult.Replace("$$digestValue_Xades$$", digestValue_Xades);
            // Uses the field, which holds the QUAVITROHelper.X509Cert fallback once
            // GetHashCertificat has applied it.
            strResult = strResult.Replace("$$x509Certificate$$", this._x509Certificate);
            strResult = strResult.Replace("$$SigningTime$$", SigningTime);
            strResult = strResult.Replace("$$digestValue_Certificate$$", digestValue_Certificate);
            strResult = strResult.Replace("$$issuerName_Certificate$$", this.issuerName_Certificate);
            strResult = strResult.Replace("$$serialNumber_Certificate$$", this.serialNumber_Certificate);
            strResult = strResult.Replace("$$signature_SignedInfo$$", signature_SignedInfo);
            strResult = strResult.Replace("$$dataHtml$$", dataHtml);

            return strResult;
        }

        #region CALCULS DES HASHS

        /// <summary>
        /// Pour obtenir digestValue_Certificate
        /// </summary>
        private void GetHashCertificat()
        {
            // An empty value, including null, is replaced by the shared QUAVITROHelper.X509Cert
            // before hashing, and the field keeps that replacement.
            if (string.IsNullOrEmpty(_x509Certificate))
            {
                // DT 15796
                _x509Certificate = QUAVITROHelper.X509Cert;
            }

            if (string.IsNullOrEmpty(_x509Certificate)) // Hors QUAVITRO, on est pas passé par InitPolicyQUAVITRO (FIDO et CYBER donnent le leur)
            {
                throw new Exception(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);
            }

            string err = "";

            // The digest covers the decoded DER bytes, not the base64 text, so line breaks in the
            // text do not affect it.
            digestValue_Certificate = ToolsNS.Tools.Hash(Convert.FromBase64String(_x509Certificate), ref err);

            if (!string.IsNullOrEmpty(err))
            {
                throw new Exception(err);
            }

        }

        /// <summary>
        /// Pour obtenir digestValue_Xades
        /// </summary>
        public void CalculerHashXades()
        {
            string digestValue_Xades_Str = "";

            try
            {
                // Canonicalizes the full ToString output, so ModeDaldeRexResponse, date_heure and
                // every field used by the SignedProperties element must be set before this call.
                string canonizedXadesObject = CanonizeEx(ToString(), this.date_heure, ref digestValue_Xades_Str);
            }
            catch (Exception ex)
            {
                // Coop and BTP skip logging, but every executable type rethrows, and
                // digestValue_Xades keeps its previous value.
                switch (QUAVITROHelper.TypeExecutable)
                {
                    case QUAVITROHelper.EnumTypeExecutable.Coop:
                    case QUAVITROHelper.EnumTypeExecutable.BTP:
                        // NOP
                        break;
                    default:
                        LogHelper.Error("Erreur lors du calcul du Hash Xades : " + ex.Message + ex.StackTrace);
                        break;
                }
                throw;
            }

            digestValue_Xades = digestValue_Xades_Str;
        }

        public void SignerDataUtil(EnumMode mode, ref string err)
        {
            // Cleared first, so a failure or an unsupported mode leaves an empty string rather
            // than an earlier signature.
            signature_Util = string.Empty;
            List<string> ListStrSignature_Util = new List<string>();

            try
            {
                switch (mode)
                {
                    case EnumMode.CAPI:
                        ListStrSignature_Util = CAPIHelper.SignerPlusieursFichiers(ref err);
                        break;
                    case EnumMode.PKCS11:
                        ListStrSignature_Util = PKCS11Helper.SignerPlusieursFichiers(ref err);
                        break;
                    // DataToSign is split on ';', for example "a;b" gives two items; an item that
                    // Tools.IsHashValue accepts is sent unchanged, any other is hashed from its
                    // UTF-8 bytes.
                    case EnumMode.CLOUD:
                        // Each item as SignatureSimple takes it: already a hash, or hashed here.
                        List<string> hashes = new List<string>();
                        foreach (string data in QUAVITROHelper.DataToSign.Split(';'))
                            hashes.Add(ToolsNS.Tools.IsHashValue(data) ? data : ToolsNS.Tools.Hash(Encoding.UTF8.GetBytes(data), ref err));
                        ListStrSignature_Util = ChromeQUAVITROConnector_DLL.CSCHelper.SignerHashes(hashes.ToArray(), ref err);
                        break;
                }

            }
            catch (Exception ex) 
            {
                // Errors are returned through err with the stack trace appended, and
                // signature_Util is still built from whatever list is held.
                err = ex.Message + ex.StackTrace;
            }

            // Signatures are joined with ';' in the order the helper returns them, matching the
            // ';' used to split DataToSign.
            signature_Util = string.Join(";", ListStrSignature_Util.ToArray());
        }

        /// <summary>
        /// Pour obtenir signature_SignedInfo
        /// </summary>
        public void SignerSignedInfo(EnumMode mode, ref string err, string OID = "")
        {
            string strSigned = "";

            try
            {
                // On calcul le hash de la de la canonisation du bloc SignedInfo
                string canonizedSignedInfo = Canonize_SignedInfo(ToString());
                // Adds the ds namespace declaration to the opening tag only when the tag appears
                // exactly as "<ds:SignedInfo>"; if it already carries attributes, the text is left
                // unchanged.
                canonizedSignedInfo = canonizedSignedInfo.Replace("<ds:SignedInfo>", "<ds:SignedInfo xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">");
                LogHelper.Info("Chaine SignedInfo canonisée après correction :");
                LogHelper.Info(canonizedSignedInfo);
                // OID is forwarded both to Tools.Hash here and to GetHashAlgorithm when signing,
                // so the hash and the signature use the same algorithm choice.
                string hashSignedInfo = ToolsNS.Tools.Hash(Encoding.UTF8.GetBytes(canonizedSignedInfo), ref err, OID);
                LogHelper.Info("Hash de la canonisation du SignedInfo : " + hashSignedInfo);

                // Decoding happens before the err check, so a failed hash can surface as a
                // FormatException, which the catch below handles in the same way.
                byte[] btSignedInfo = Convert.FromBase64String(hashSignedInfo);

                if (!string.IsNullOrEmpty(err))
                {
                    throw new Exception(err);
                }

                switch (mode)
                {
                    case EnumMode.CAPI:
                        // Only the current user's personal store is searched; the certificates are
                        // copied into a collection so they can still be read after the store is
                        // closed.
                        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser); // "MY" by default, another folder than "My" in Mono's store
                        store.Open(OpenFlags.ReadOnly);
                        X509Certificate2Collection certificates = new X509Certificate2Collection(store.Certificates);
                        store.Close();

                        #region CONVERSION SERIALNUMBER
                        int i;
                        string serialHexa;
                        // Same decimal-to-hex conversion as the serialNumber_Certificate setter,
                        // so both look up the same certificate.
                        if (int.TryParse(_SerialNumber, out i))
                        {
                            serialHexa = i.ToString("X");
                        }
                        else
                        {
                            serialHexa = _SerialNumber.ToString();
                        }
                        #endregion

                        foreach (X509Certificate2 cert in certificates)
                        {
                            // The comparison ignores case and leading zeros, so "00FF" on the
                            // certificate matches a stored "255", which becomes "FF".
                            if (cert.SerialNumber.ToLower().TrimStart('0').Equals(serialHexa.ToLower().TrimStart('0')))
                            {
                                byte[] btReturn = null;
                                try
                                {
                                    using (System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider())
                                    {
                                        // ToXmlString(true) needs an exportable private key; when
                                        // it throws, the catch signs with cert.PrivateKey directly
                                        // instead.
                                        RSA.FromXmlString(cert.PrivateKey.ToXmlString(true));
                                        btReturn = RSA.SignHash(btSignedInfo, System.Security.Cryptography.CryptoConfig.MapNameToOID(ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Signature, OID)));
                                    }
                                }
                                catch
                                {
                                    // DT 15867
                                    LogHelper.Warn("Impossible de signer le Hash de SignedInfo directement, passage par la clé privée de la couche CAPI");
                                    // This fallback assumes the key is an
                                    // RSACryptoServiceProvider; any other key type makes the cast
                                    // throw, and the outer catch reports it through err.
                                    using (RSACryptoServiceProvider RSA = (RSACryptoServiceProvider)cert.PrivateKey)
                                    {
                                        btReturn = RSA.SignHash(btSignedInfo, CryptoConfig.MapNameToOID(ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Signature, OID)));
                                    }
                                }
                               

                                if (btReturn == null)
                                {
                                    LogHelper.Error("Impossible de signer le paquet SignedInfo");
                                    throw new Exception(MessagesRetour.ERR_01_INTERNE);
                                }

                                strSigned = Convert.ToBase64String(btReturn);

                                LogHelper.Info("Signature CAPI = " + strSigned);
                                // Stops at the first matching certificate, so only one signature
                                // is produced.
                                break;
                            }
                        }

                        // An empty strSigned after the loop means no certificate matched the
                        // serial.
                        if (string.IsNullOrEmpty(strSigned))
                        {
                            throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        }

                        break;
                    case EnumMode.PKCS11:

                        // DT 16429 : test tentatives restantes AVANT de lancer la tentative de signature
                        int NbTentativesRestantes = 3;
                        err = "";
                        PKCS11Helper.GetNbTentativesRestantes(ref NbTentativesRestantes, ref err);
                        if (!string.IsNullOrEmpty(err))
                        {
                            throw new Exception(err);
                        }
                        if (NbTentativesRestantes == 0)
                        {
                            throw new Exception("Certificat bloqué");
                        }

                        // The shared field receives the canonical SignedInfo bytes, not their
                        // hash, while the hash itself is passed to SignerPKCS11 below.
                        QUAVITROHelper.btHashToSign = Encoding.UTF8.GetBytes(canonizedSignedInfo);

                        // DT 14783 Pinmode = 0 : On utilise la carte à puce pour entrer le code pin
                        bool pinMode = false;

                        // Only the QUAVITRO executable type sets pinMode to true; every other
                        // type, including any not listed, keeps false.
                        switch (QUAVITROHelper.TypeExecutable)
                        {
                            case QUAVITROHelper.EnumTypeExecutable.QUAVITRO:
                                pinMode = true;
                                break;
                            case QUAVITROHelper.EnumTypeExecutable.Coop:
                            case QUAVITROHelper.EnumTypeExecutable.BTP:
                                pinMode = false;
                                break;
                            case QUAVITROHelper.EnumTypeExecutable.Cyber:
                                pinMode = false;
                                break;
                            case QUAVITROHelper.EnumTypeExecutable.Ixbetro:
                                pinMode = false;
                                break;
                        }

                        strSigned = PKCS11Helper.SignerPKCS11(Convert.ToBase64String(btSignedInfo), pinMode, "", OID);

                        // The helper reports failure through a return value starting with "ERR" in
                        // any case, which is turned into an exception.
                        if (strSigned.ToUpper().StartsWith("ERR"))
                        {
                            throw new Exception(strSigned);
                        }

                        LogHelper.Info("Signature PKCS11 = " + strSigned);

                        if (!string.IsNullOrEmpty(err))
                        {
                            throw new Exception(err);
                        }

                        break;
                    case EnumMode.CLOUD:
                        // One hash goes in, so joining the returned list with no separator yields
                        // the single signature; an err set by the helper is thrown.
                        strSigned = string.Join("", ChromeQUAVITROConnector_DLL.CSCHelper.SignerHashes(new[] { hashSignedInfo }, ref err));
                        if (!string.IsNullOrEmpty(err))
                            throw new Exception(err);
                        break;
                }

            }
            catch (Exception ex) 
            {
                // Only the message is kept in err, without the stack trace, and the code below
                // still runs with strSigned as it stood.
                err = ex.Message;
                LogHelper.Error("Erreur lors de la signature du SignedInfo : " + ex.Message + ex.StackTrace);
            }


            // Runs even after a failure, so signature_SignedInfo becomes empty rather than keeping
            // an earlier signature.
            signature_SignedInfo = DaldeRexResponse.SpliceText(strSigned, 76);// On doit scinder le hash signé toutes les 76 car.
        }

        public static string SpliceText(string text, int lineLength)
        {
            // Adds '\n' after each full run of lineLength characters: 160 characters with 76 give
            // 76, 76 and 8, and an exact multiple of 76 ends with a trailing '\n'; '.' does not
            // match '\n', so existing breaks restart the count.
            return Regex.Replace(text, "(.{" + lineLength + "})", "$1\n");
        }

        /// <summary>
        /// Canonicalisation du bloc XML SignedInfo
        /// Les caractères de type tabulation CRLF doivent êtres enlevés avant d'appliquer l'algo SHA1
        /// </summary>
        /// <param name="strChaineXML">Le XML de la signature</param>
        /// <returns></returns>
        private static string Canonize_SignedInfo(string strChaineXML)
        {
            // Whitespace is preserved so the canonical bytes match the SignedInfo text exactly as
            // emitted by the template.
            XmlDocument objXML = new XmlDocument() { PreserveWhitespace = true }; //Trés important
            objXML.LoadXml(strChaineXML);

            string canonizeForHash = string.Empty;

            string prefix = "ds";

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(objXML.NameTable);
            nsmgr.AddNamespace(prefix, "http://www.w3.org/2000/09/xmldsig#");

            // Inclusive C14N without comments, applied to a node set rather than to the whole
            // document.
            XmlDsigC14NTransform canonicalizationMethodObject = new XmlDsigC14NTransform(false);

            // descendant-or-self::node() does not return attribute nodes, so the second union term
            // adds every attribute under SignedInfo; without it the attributes would be missing
            // from the canonical output.
            canonicalizationMethodObject.LoadInput(objXML.SelectNodes("//" + prefix + ":SignedInfo/descendant-or-self::node()|//" + prefix + ":SignedInfo//@*", nsmgr));

            using (StreamReader stream = new StreamReader(canonicalizationMethodObject.GetOutput(typeof(Stream)) as Stream))
            {
                canonizeForHash = stream.ReadToEnd();
                // C14N writes a carriage return in text as the entity &#xD;, and removing it keeps
                // the hashed text free of CR characters.
                canonizeForHash = canonizeForHash.Replace("&#xD;", "");
            }

            return canonizeForHash;
        }

        /// <summary>
        /// Permet de retirer tous les TAB, CR et LF
        /// </summary>
        /// <param name="XML"></param>
        /// <returns></returns>
        public static string LinarizeXml(string XML)
        {
            string strRetour = "";

            // Formatting.None writes elements with no added indentation, and XmlDocument drops
            // whitespace-only text nodes by default, so line breaks and tabs between tags
            // disappear.
            System.IO.MemoryStream objMS = new System.IO.MemoryStream();
            System.Xml.XmlTextWriter objXmlTextWriter = new XmlTextWriter(objMS, Encoding.UTF8);
            XmlDocument objXMLReceived = new XmlDocument();

            try
            {
                objXMLReceived.LoadXml(XML);
                objXmlTextWriter.Formatting = Formatting.None;
                objXMLReceived.WriteContentTo(objXmlTextWriter);
                objXmlTextWriter.Flush();
                objMS.Flush();
                objMS.Position = 0;
                strRetour = (new System.IO.StreamReader(objMS)).ReadToEnd();
            }
            catch (XmlException) { }

            objMS.Close();
            objXmlTextWriter.Close();

            return strRetour;
        }

        /// <summary>
        /// Pour le Hash Xades
        /// </summary>
        /// <param name="strChaineXML"></param>
        /// <param name="Hash"></param>
        /// <returns></returns>
        private static string CanonizeEx(string strChaineXML, string strSigningTime, ref string Hash)
        {
            string canonizeForHash = string.Empty;
            string prefixe = "CanonizeEx > ";

            try
            {
                // Whitespace is not preserved here, unlike Canonize_SignedInfo, because the XAdES
                // digest is taken over the linearized form.
                XmlDocument objXML = new XmlDocument() { PreserveWhitespace = false };

                strChaineXML = LinarizeXml(strChaineXML); // On retire tous les CR,LF,TAB

                objXML.LoadXml(strChaineXML);

                if (string.IsNullOrEmpty(strSigningTime))
                {
                    strSigningTime = "20170323_094451";
                }

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(objXML.NameTable);
                XmlDsigExcC14NTransform excC14NTransform = new XmlDsigExcC14NTransform(false);
                nsMgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
                // The namespace prefixes registered here follow XAdES 1.3.2 for Coop and BTP and
                // 1.4.1 otherwise; the XPath below matches only on the Id attribute.
                switch (QUAVITROHelper.TypeExecutable)
                {
                    case QUAVITROHelper.EnumTypeExecutable.Coop:
                    case QUAVITROHelper.EnumTypeExecutable.BTP:
                        nsMgr.AddNamespace("xades132", "http://uri.etsi.org/01903/v1.3.2#");
                        nsMgr.AddNamespace("xad", "http://uri.etsi.org/01903/v1.3.2#");
                        break;
                    default:
                        nsMgr.AddNamespace("xades141", "http://uri.etsi.org/01903/v1.4.1#");
                        nsMgr.AddNamespace("xad", "http://uri.etsi.org/01903/v1.4.1#");
                        break;
                }

                // For date_heure "X" this selects the element with Id "Sig_X_SP", its descendants
                // and, through the second term, their attributes.
                XmlNodeList xnlLeaf = objXML.SelectNodes("//*[@Id=\"Sig_" + strSigningTime + "_SP\"]/descendant-or-self::node()|//*[@Id=\"Sig_" + strSigningTime + "_SP\"]//@*", nsMgr);

                excC14NTransform.LoadInput(xnlLeaf);

                string hashAlgo = ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Digest, "");

                // Exclusive C14N digest using the algorithm named by GetHashAlgorithm; the value
                // is replaced below by Tools.Hash over btCanonisation.
                Hash = Convert.ToBase64String(excC14NTransform.GetDigestedOutput(System.Security.Cryptography.HashAlgorithm.Create(hashAlgo)));

                byte[] btCanonisation = null;
                using (System.IO.MemoryStream ms = (MemoryStream)excC14NTransform.GetOutput(typeof(Stream)))
                {
                    btCanonisation = ms.ToArray();
                    canonizeForHash = Encoding.UTF8.GetString(btCanonisation);
                    // Only the returned string loses the &#xD; entities; btCanonisation keeps them
                    // unless the Mac branch below rebuilds it from this string.
                    canonizeForHash = canonizeForHash.Replace("&#xD;", "");
                }

                // Rustines pour apple ? Non, mais rustines tout court ! :D
                if (PlatformHelper.RunningPlatform().Equals(Platform.Mac))
                {
                    if (!canonizeForHash.Contains("xmlns:xad=\"http://uri.etsi.org/01903/v1.3.2#\""))
                    {
                        LogHelper.Info("Ajout du xmlns xad nécessaire");
                        canonizeForHash = canonizeForHash.Replace("<xad:SignedProperties", "<xad:SignedProperties xmlns:xad=\"http://uri.etsi.org/01903/v1.3.2#\"");
                    }
                    else
                    {
                        LogHelper.Info("Ajout du xmlns XAD non nécessaire");
                    }

                    if (!canonizeForHash.Contains("<ds:DigestMethod xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\""))
                    {
                        canonizeForHash = canonizeForHash.Replace("<ds:DigestMethod", "<ds:DigestMethod xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"");
                    }

                    if (!canonizeForHash.Contains("<ds:DigestValue xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\""))
                    {
                        canonizeForHash = canonizeForHash.Replace("<ds:DigestValue", "<ds:DigestValue xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"");
                    }

                    if (!canonizeForHash.Contains("<ds:X509IssuerName xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\""))
                    {
                        canonizeForHash = canonizeForHash.Replace("<ds:X509IssuerName", "<ds:X509IssuerName xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"");
                    }

                    if (!canonizeForHash.Contains("<ds:X509SerialNumber xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\""))
                    {
                        canonizeForHash = canonizeForHash.Replace("<ds:X509SerialNumber", "<ds:X509SerialNumber xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"");
                    }

                    LogHelper.Info(prefixe + "Canonisation après correction = " + canonizeForHash);

                    // The bytes are rebuilt from the patched string so that the hash below covers
                    // the patched form.
                    btCanonisation = Encoding.UTF8.GetBytes(canonizeForHash);
                }


                // On calcul le hash
                string err = "";
                // This hash sets the final Hash value, overwriting the digest from
                // GetDigestedOutput; a failure reported through err is thrown.
                Hash = ToolsNS.Tools.Hash(btCanonisation, ref err);
                if (!string.IsNullOrEmpty(err))
                {
                    throw new Exception(err);
                }
            }
            catch (Exception ex)
            {
                // As in CalculerHashXades, only Coop and BTP skip logging; the exception is always
                // rethrown.
                switch (QUAVITROHelper.TypeExecutable)
                {
                    case QUAVITROHelper.EnumTypeExecutable.Coop:
                    case QUAVITROHelper.EnumTypeExecutable.BTP:
                        // NOP
                        break;
                    default:
                        LogHelper.Error("Erreur lors de la canonisation via CanonizeEx : " + ex.Message + ex.StackTrace);
                        break;
                }
                throw;
            }

            return canonizeForHash;
        }
        #endregion
    }
}
