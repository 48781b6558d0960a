using CPDLL;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ChromeQUAVITROConnector
{
    /// <summary>
    /// Mode CAPI = Crypto API de Windows
    /// </summary>
    public static class CAPIHelper
    {
        #region Attributs privés
        /// <summary>
        /// Cache of the store certificates that passed the filters. It is filled on the first call
        /// to ListerCertificatsCAPI_X509 and kept until CleanListeCertificats sets it back to null.
        /// </summary>
        private static List<X509Certificate2> lstCertificatesCAPI;
        #endregion

        /// <summary>
        /// Signs each ';'-separated item of QUAVITROHelper.DataToSign and returns one result per item,
        /// in the same order. A failing item yields an error-code string in its slot rather than an
        /// exception. Only the up-front checks set err, and then the list is returned empty.
        /// </summary>
        public static List<String> SignerPlusieursFichiers(ref string err)
        {
            List<string> lst = new List<string>();
            try
            {
                if(string.IsNullOrEmpty(QUAVITROHelper.X509Cert) == true)
                {
                    throw new Exception(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);
                }
                if(string.IsNullOrEmpty(QUAVITROHelper.DataToSign) == true)
                {
                    throw new Exception(MessagesRetour.ERR_04_NOTHING_TO_SIGN);
                }

                // For example, "a;b" gives two entries, while "a;;b" gives three, the middle one
                // being ERR_04 because SignatureSimple rejects the empty item.
                string[] arraydataToSign = QUAVITROHelper.DataToSign.Split(';');
                for(int i = 0; i<arraydataToSign.Length; i++)
                {
                    bool isHash = QUAVITROHelper.SignHash;
                    lst.Add(CAPIHelper.SignatureSimple(arraydataToSign[i], isHash));
                }

            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return lst;
        }


        /// <summary>
        /// Signe une donnée avec le certificat spécifié dans QUAVITROHelper.X509Cert, en mode CAPI
        /// </summary>
        /// <param name="DataToSign"></param>
        /// <param name="isHash"></param>
        /// <returns></returns>
        private static string SignatureSimple(string DataToSign, bool isHash)
        {
            string SignedData = "";
            try
            {
                if (string.IsNullOrEmpty(QUAVITROHelper.X509Cert) == true)
                {
                    throw new Exception(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);
                }
                if (string.IsNullOrEmpty(DataToSign) == true)
                {
                    throw new Exception(MessagesRetour.ERR_04_NOTHING_TO_SIGN);
                }

                byte[] dataToSignBytes = null;
                string err_hash = "";
                if (isHash == true)// Les données envoyées sont déjà sous forme de Hash
                {
                    // The caller must send the hash Base64-encoded; invalid Base64 throws and ends
                    // up as ERR_01.
                    dataToSignBytes = Convert.FromBase64String(DataToSign);
                }
                else // Les données envoyées sont à Hasher ici
                {
                    dataToSignBytes = Convert.FromBase64String(ToolsNS.Tools.Hash(Encoding.UTF8.GetBytes(DataToSign), ref err_hash));
                }
                // The hashing helper reports failure through err_hash rather than by throwing, so
                // the error has to be raised here.
                if(string.IsNullOrEmpty(err_hash) == false)
                {
                    throw new Exception(err_hash);
                }

                // Récupération du certificat à utiliser pour la signature
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // OpenExistingOnly means a missing personal store throws instead of being created.
                store.Open(OpenFlags.OpenExistingOnly);

                // A copy: closing the store empties the store's own collection under Mono.
                X509Certificate2Collection cers = new X509Certificate2Collection(store.Certificates);
                store.Close();
                bool bCertFind = false;
                foreach (X509Certificate2 x509 in cers)
                {
                    string b64 = Convert.ToBase64String(x509.RawData);
                    // The match is on the exact Base64 of the DER encoding, so QUAVITROHelper.X509Cert
                    // must be encoded the same way as Convert.ToBase64String(RawData).
                    if (b64.Equals(QUAVITROHelper.X509Cert))
                    {
                        bCertFind = true;
                        try
                        {
                            // Pass the hash to be signed by SignHash
                            using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider())
                            {
                                // Copying the key through XML needs the private key to be exportable.
                                // Non-exportable keys, such as those on tokens, throw here and fall
                                // through to the direct call below.
                                csp.FromXmlString(x509.PrivateKey.ToXmlString(true));
                                byte[] signBuffer = csp.SignHash(dataToSignBytes, CryptoConfig.MapNameToOID(ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Signature)));

                                //Base64SignatureValue ext
                                return Convert.ToBase64String(signBuffer);
                            }
                        }
                        catch(Exception ex)
                        {
                            LogHelper.Warn("Erreur lors de la signature du hash : " + ex.Message + ",  tentative avec accès direct à la clé privée de la Crypto API");
                            //Cet appel permet parfois de contourner un bug rencontré dans Client Applet mono
                            RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
                            // This path signs with the provider behind the certificate's own key,
                            // so the key never needs to leave the store.
                            byte[] signBuffer = ((RSACryptoServiceProvider)x509.PrivateKey).SignHash(dataToSignBytes, CryptoConfig.MapNameToOID(ToolsNS.Tools.GetHashAlgorithm(ToolsNS.Tools.ModeUtilisationAlgo.Signature)));
                            return Convert.ToBase64String(signBuffer);
                        }
                    }    
                }
                if (bCertFind == false)
                {
                    throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la signature en mode CAPI : " + ex.Message + ex.StackTrace);
                // Messages built from MessagesRetour codes start with "ERR" and are passed through
                // unchanged.
                if (ex.Message.StartsWith("ERR"))
                {
                    return ex.Message;
                }
                else if (ex.Message.Contains("Le jeu de clés n’existe pas."))
                {
                    return MessagesRetour.ERR_09_TOKEN_NON_INSERE;
                }
                else
                {
                    return MessagesRetour.ERR_01_INTERNE;
                }  
            }
            return SignedData;
        }

        /// <summary>
        /// Returns the cached list when there is one. Otherwise it keeps only certificates that
        /// have a private key, an RSA key of at least 2048 bits and, for the editions listed in the
        /// switch, a NotAfter that has not passed.
        /// </summary>
        public static List<X509Certificate2> ListerCertificatsCAPI_X509()
        {
            if(lstCertificatesCAPI != null)
            {
                return lstCertificatesCAPI;
            }

            LogHelper.Info("Listage des certificats en mode CAPI");

            lstCertificatesCAPI = new List<X509Certificate2>();

            X509Store store = null;
            try
            {

                store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection cers = store.Certificates;
                X509Certificate2Collection filtered = cers.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection toAddCers = new X509Certificate2Collection();
                foreach (X509Certificate2 collectionCer in cers)
                {
                    //On ne liste que ceux qui ont une clé privée associée. Sans elle, comment obtenir une signature?
                    bool isOk = true;
                    if (collectionCer.HasPrivateKey == false)
                    {
                        LogHelper.Info("Le certificat " + collectionCer.SubjectName.Name + " (" + collectionCer.IssuerName.Name + ") n'a pas de clé privée, pas d'ajout");
                        isOk = false;
                    }

                    //On prend une clé RSA de 2048 minimum (la clé d'un autre algorithme ne se lit pas)
                    if (collectionCer.PublicKey.Oid.Value != "1.2.840.113549.1.1.1")
                        isOk = false;
                    else if (collectionCer.PublicKey.Key.KeySize < 2048)
                    {
                        LogHelper.Info("La clé publique du certificat " + collectionCer.SubjectName.Name + " (" + collectionCer.IssuerName.Name + ") n'est pas de taille 2048 : taille trouvée = " + collectionCer.PublicKey.Key.KeySize + " => pas d'ajout");
                        isOk = false;
                    }

                    //On prend ceux qui ne sont pas expirés
                    switch (QUAVITROHelper.TypeExecutable)
                    {
                        case QUAVITROHelper.EnumTypeExecutable.Coop:
                        case QUAVITROHelper.EnumTypeExecutable.BTP:
                            if (collectionCer.NotAfter < DateTime.Now)
                            {
                                isOk = false;
                            }
                            break;
                        case QUAVITROHelper.EnumTypeExecutable.Cyber:
                            if (collectionCer.NotAfter < DateTime.Now)
                            {
                                LogHelper.Info("Le certificat " + collectionCer.SubjectName.Name + " (" + collectionCer.IssuerName.Name + ") est périmé (" + collectionCer.NotAfter.ToString("dd/MM/yyyy") + ") => pas d'ajout");
                                isOk = false;
                            }
                            break;
                        case QUAVITROHelper.EnumTypeExecutable.Ixbetro:
                            if (collectionCer.NotAfter < DateTime.Now)
                            {
                                isOk = false;
                            }
                            break;
                    }

                    if (isOk == true)
                    {
                        // Contains relies on X509Certificate equality, so the same certificate
                        // seen twice in the store is added once.
                        if(lstCertificatesCAPI.Contains(collectionCer) == false)
                        {
                            LogHelper.Info("Ajout du certificat " + collectionCer.SubjectName.Name + " (" + collectionCer.IssuerName.Name + ") Numéro de série = " + collectionCer.SerialNumber.ToString());
                            lstCertificatesCAPI.Add(collectionCer);
                        }
                        else
                        {
                            LogHelper.Info("Le certificat " + collectionCer.SubjectName.Name + " (" + collectionCer.IssuerName.Name + ") Numéro de série = " + collectionCer.SerialNumber.ToString() + " a déjà été ajouté à la liste");
                        }
                        
                    }
                }

                return lstCertificatesCAPI;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du listage des certificats CAPI : " + ex.Message + ex.StackTrace);
                // On error, the partially filled list is returned and stays cached.
                return lstCertificatesCAPI;
            }
            finally
            {
                if(store != null)
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Not cached. It returns the Base64 DER of each certificate that passes the same
        /// private-key, key-size and expiry filters, with the expiry check applied to every
        /// edition.
        /// </summary>
        public static List<string> ListerCertificatsCAPI()
        {
            List<string> retour = new List<string>();

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection cers = store.Certificates;
                X509Certificate2Collection filtered = cers.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection toAddCers = new X509Certificate2Collection();
                foreach (X509Certificate2 collectionCer in cers)
                {
                    //On ne liste que ceux qui ont une clé privée associée. Sans elle, comment obtenir une signature?
                    bool isOk = true;
                    if (collectionCer.HasPrivateKey == false)
                    {
                        isOk = false;
                    }

                    //On prend une clé RSA de 2048 minimum (la clé d'un autre algorithme ne se lit pas)
                    if (collectionCer.PublicKey.Oid.Value != "1.2.840.113549.1.1.1")
                        isOk = false;
                    else if (collectionCer.PublicKey.Key.KeySize < 2048)
                    {
                        isOk = false;
                    }

                    //On prend ceux qui ne sont pas expirés
                    if (collectionCer.NotAfter < DateTime.Now)
                    {
                        isOk = false;
                    }

                    if (isOk == true)
                    {
                        retour.Add(Convert.ToBase64String(collectionCer.GetRawCertData()));
                        toAddCers.Add(collectionCer);
                    }
                }
                return retour;
            }
            catch (Exception ex)
            {
                LogHelper.Error("ListerCertificatsCAPI > Erreur > " + ex.Message + ex.StackTrace);
                return retour;
            }
            finally
            {
                store.Close();
            }
        }



        /// <summary>
        /// Nettoyage des certificats 
        /// </summary>
        internal static void CleanListeCertificats()
        {
            lstCertificatesCAPI = null;
        }

    }
}
