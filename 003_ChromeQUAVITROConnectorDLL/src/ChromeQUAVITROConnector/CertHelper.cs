/*
 * Builds and caches one list of signing certificates from three sources and turns each into a
 * Cert: the Windows user store through CAPIHelper, hardware tokens through PKCS11Helper, and the
 * Base64 certificates in QUAVITROHelper.CloudSignatureData. GetAllCertificates fills the static
 * _lstAllCerts. It keeps store and token certificates only when they carry a key usage allowed for
 * the running edition, and it drops duplicates through Cert.Equals, which compares the Base64 raw
 * data. For Coop and BTP it then narrows the result to allowed issuers.
 * GetCertificateFromSerialNumber searches that same cached list, and CleanListeCertificates clears
 * it together with the helpers' caches so the next call reads the stores again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using ToolsNS;
using System.Security.Cryptography;
using System.Net.Sockets;
using CPDLL;

namespace ChromeQUAVITROConnector
{
    public static class CertHelper
    {
        /// <summary>
        /// Cache shared by GetAllCertificates and GetCertificateFromSerialNumber, where null means
        /// not loaded. An empty list counts as loaded, so a load that found nothing keeps being
        /// returned until CleanListeCertificates sets this back to null.
        /// </summary>
        private static List<Cert> _lstAllCerts = null;

        /// <summary>
        /// Nettoyage de la liste des certificats
        /// </summary>
        public static void CleanListeCertificates()
        {
            // Clearing only _lstAllCerts would not be enough, because
            // CAPIHelper.ListerCertificatsCAPI_X509 returns its own cached list whenever that list
            // is non-null, so the next load would see the old store contents.
            CAPIHelper.CleanListeCertificats();
            PKCS11Helper.CleanListeCertificats();
            _lstAllCerts = null;
        }

        /// <summary>
        /// The order is CAPI first, unless PKCS11 is forced or the platform is not Windows. PKCS11
        /// follows, then the cloud certificates, then the CA filter. The result is cached before
        /// filtering, and the filtered list then replaces the cache, so the filter runs only once per load.
        /// </summary>
        public static List<Cert> GetAllCertificates(ref string err)
        {
            // Starts true, and only the edition switch further down turns it off, and only after
            // CAPI has found at least one certificate.
            bool listerPKCS11 = true;

            //Si liste déjà chargée on retourne en mémoire
            if(_lstAllCerts != null)
            {
                return _lstAllCerts;
            }

            LogHelper.Info("Récupération de tous les certificats");

            // The list is cached here, before any source is read, so an exception part way through
            // leaves a partial list that later calls still return.
            _lstAllCerts = new List<Cert>();
            List<X509KeyUsageFlags> lstAutorizedKeyUsage = new List<X509KeyUsageFlags>();
            // A certificate is kept when it has at least one of these usages. Ixbetro and any
            // unlisted edition accept only NonRepudiation.
            switch (QUAVITROHelper.TypeExecutable) 
            {
                case QUAVITROHelper.EnumTypeExecutable.Cyber:
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.DataEncipherment);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.DigitalSignature);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyAgreement);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyCertSign);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyEncipherment);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.NonRepudiation);
                    break;
                case QUAVITROHelper.EnumTypeExecutable.Coop:
                case QUAVITROHelper.EnumTypeExecutable.BTP:
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.DataEncipherment);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.DigitalSignature);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyAgreement);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyCertSign);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.KeyEncipherment);
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.NonRepudiation);
                    break;
                case QUAVITROHelper.EnumTypeExecutable.Ixbetro:
                default:
                    lstAutorizedKeyUsage.Add(X509KeyUsageFlags.NonRepudiation);
                    break;
            }
            
            try
            {
                LogHelper.Info("Vérification du forcage PKCS11");
                LogHelper.Info("QUAVITROHelper.ForcePKCS11 = '" + QUAVITROHelper.ForcePKCS11 + "'");
                bool isForcedPKCS11 = false;
                string strForcePKCS11 = QUAVITROHelper.ForcePKCS11;
                if (string.IsNullOrEmpty(strForcePKCS11) == false)
                {
                    // Only '1' or 'true' in any letter case forces PKCS11. Any other value, for
                    // example 'yes' or '0', leaves CAPI listing enabled.
                    if ((strForcePKCS11.Equals("1")) || (strForcePKCS11.ToUpper().Equals("TRUE")))
                    {
                        LogHelper.Info("Le forcage PKCS11 est activé");
                        isForcedPKCS11 = true;
                    }
                    else
                    {
                        LogHelper.Info("Le forcage PKCS11 est désactivé");
                    }
                }
                else
                {
                    LogHelper.Info("Le forcage PKCS11 est désactivé");
                }

                // When PKCS11 is forced, the CAPI block is skipped, so the list is still empty at
                // the edition switch and PKCS11 listing always runs.
                if (isForcedPKCS11 == false)
                {
                    //Est-ce que la plateforme supporte le CAPI?
                    Platform plateforme = PlatformHelper.RunningPlatform();
                    if (plateforme.Equals(Platform.Windows))
                    {

                        // A failure here is logged and swallowed, so PKCS11 and cloud listing
                        // still run, keeping whatever CAPI certificates were added before the
                        // failure.
                        try
                        {
                            //L'OS supporte la récupération des certificats en mode CAPI
                            List<X509Certificate2> lstCertsCAPI = CAPIHelper.ListerCertificatsCAPI_X509();
                            foreach (X509Certificate2 certCAPI in lstCertsCAPI)
                            {
                                Cert c = new Cert();
                                c.CommonName = Tools.GetCommonName(certCAPI.SubjectName.Name);
                                // RawData is the Base64 of the DER encoding, which is the same
                                // form CAPIHelper.SignatureSimple compares against
                                // QUAVITROHelper.X509Cert, so passing this value back as X509Cert
                                // matches the certificate in the store.
                                c.RawData = System.Convert.ToBase64String(certCAPI.RawData);
                                c.ExpirationDate = certCAPI.NotAfter;
                                c.IssuerName = Tools.GetCommonName(certCAPI.IssuerName.Name);
                                c.Mode = EnumMode.CAPI;
                                c.NumeroSerie = certCAPI.SerialNumber;

                                //récupération du keyUsage
                                List<X509KeyUsageFlags> tmpKeyUsages = new List<X509KeyUsageFlags>();
                                // Only flags from the edition's allowed list are collected, so
                                // KeyUsages is an intersection. For Ixbetro, a certificate with
                                // DigitalSignature and NonRepudiation gets [NonRepudiation], and
                                // one with only DigitalSignature is skipped.
                                foreach (X509KeyUsageFlags flag in lstAutorizedKeyUsage)
                                {
                                    if (Tools.IsKeyUsagePresentDansCertificat(certCAPI, flag))
                                    {
                                        tmpKeyUsages.Add(flag);
                                    }
                                }


                                if ((tmpKeyUsages == null || tmpKeyUsages.Count == 0))
                                {
                                    //Pas de keyUsage parmi la liste autorisée => on zappe
                                    LogHelper.Info("Le certificat " + c.ToString() + " ne contient pas de KeyUsage autorisé par l'exécutable => pas d'ajout");
                                    continue;
                                }
                                c.KeyUsages = tmpKeyUsages;

                            
                                // Cert.Equals compares RawData, so a certificate already in the
                                // list is not added a second time.
                                if (_lstAllCerts.Contains(c) == false)
                                {
                                    _lstAllCerts.Add(c);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error("Erreur lors du listage en mode CAPI : " + ex.Message + ex.StackTrace);
                        }
                    }
                }

                // For QUAVITRO, Coop and BTP, finding any CAPI certificate skips the token listing.
                // Every other edition always lists PKCS11 as well.
                switch (QUAVITROHelper.TypeExecutable)
                {
                    case QUAVITROHelper.EnumTypeExecutable.QUAVITRO:
                        if((_lstAllCerts != null) && (_lstAllCerts.Count > 0))
                        {
                            //CAPI OK, on ne fait pas le listage en mode PKCS11
                            LogHelper.Info("Au moins un certificat trouvé en mode CAPI, on retourne la liste");
                            listerPKCS11 = false;
                        }
                        else
                        {
                            LogHelper.Info("Aucun certificat trouvé en mode CAPI, tentative en PKCS11");
                        }
                        break;
                    case QUAVITROHelper.EnumTypeExecutable.Coop:
                    case QUAVITROHelper.EnumTypeExecutable.BTP:
                        if ((_lstAllCerts != null) && (_lstAllCerts.Count > 0))
                        {
                            //CAPI OK, on ne fait pas le listage en mode PKCS11
                            LogHelper.Info("Au moins un certificat trouvé en mode CAPI, on retourne la liste");
                            listerPKCS11 = false;
                        }
                        else
                        {
                            LogHelper.Info("Aucun certificat trouvé en mode CAPI, tentative en PKCS11");
                        }
                        break;
                }


                if (listerPKCS11 == true)
                {
                    LogHelper.Info("Listage en mode PKCS11");
                    try
                    {
                        LogHelper.Info("Listage des certificats PKCS11");
                        // Each Cert from PKCS11 already has its RawData and descriptive fields
                        // filled. Only KeyUsages is computed here, with the same allowed-flag
                        // intersection used for CAPI.
                        List<Cert> lstCertPKCS11_ByKeyStore=PKCS11Helper.ListerCertificatsPKCS11_X509();
                        LogHelper.Info("Balayage de chaque certificat trouvé et récupération du keyUsage pour filtrage");

                        //On boucle sur les certificats listés PKCS11
                        //On récupère à nouveau seulement le keyUsage pour ces certificats
                        foreach (Cert certPKCS11 in lstCertPKCS11_ByKeyStore)
                        {
                            List<X509KeyUsageFlags> tmpKeyUsages = new List<X509KeyUsageFlags>();


                            X509Certificate2 x509CertForKeyUsage = null;
                            try
                            {
                                // This X509Certificate2 exists only to read the key usage, and the
                                // finally Resets it whether or not the checks throw. If RawData
                                // fails to decode, the exception leaves this loop for the catch
                                // below, and the remaining PKCS11 certificates are not examined.
                                x509CertForKeyUsage = new X509Certificate2(System.Convert.FromBase64String(certPKCS11.RawData));

                                foreach (X509KeyUsageFlags flag in lstAutorizedKeyUsage)
                                {
                                    if (Tools.IsKeyUsagePresentDansCertificat(x509CertForKeyUsage, flag))
                                    {
                                        tmpKeyUsages.Add(flag);
                                    }
                                }

                            }
                            finally
                            {
                                if (x509CertForKeyUsage != null)
                                {
                                    x509CertForKeyUsage.Reset();
                                }
                            }

                            if ((tmpKeyUsages == null || tmpKeyUsages.Count == 0))
                            {
                                //Pas de keyUsage parmi la liste autorisée => on zappe
                                LogHelper.Info("Ce certificat n'a aucun KeyUsage parmi la liste autorisée");
                                continue;
                            }
                            certPKCS11.KeyUsages = tmpKeyUsages;

                            // A token certificate that is also in the Windows store was already
                            // added with Mode CAPI, and that entry is the one kept, since Contains
                            // matches on RawData.
                            if (_lstAllCerts.Contains(certPKCS11) == false)
                            {
                                _lstAllCerts.Add(certPKCS11);
                            }
                        }

                        LogHelper.Info("Fin du listage pour filtrage par KeyUsage");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Erreur lors du listage en mode PKCS11 : " + ex.Message + ex.StackTrace);
                    }
                    finally
                    {
                        LogHelper.Info("Fin du listage PKCS11 (méthode GetAllCertificates)");
                    }
                }

                // The certificates of the signing service, as the sign-in (FormWebView2) or the
                // session (ApiHelper.GetListeCertificats) gave them.
                foreach (string rawData in QUAVITROHelper.CloudSignatureData.ListeCerts ?? new string[0])
                {
                    // Cloud certificates get no key usage check, so their KeyUsages stays null. A
                    // string that is not Base64 throws to the outer catch, which sets err and
                    // stops adding the remaining cloud entries, while the entries already added
                    // stay in the list.
                    X509Certificate2 certCloud = new X509Certificate2(System.Convert.FromBase64String(rawData));
                    Cert c = new Cert { RawData = rawData, Mode = EnumMode.CLOUD, NumeroSerie = certCloud.SerialNumber, ExpirationDate = certCloud.NotAfter,
                        CommonName = Tools.GetCommonName(certCloud.SubjectName.Name), IssuerName = Tools.GetCommonName(certCloud.IssuerName.Name) };
                    if (_lstAllCerts.Contains(c) == false)
                        _lstAllCerts.Add(c);
                }

            }
            catch (Exception ex)
            {
                // err is set only here and in the authority filter. The method never throws and
                // always returns the current list.
                LogHelper.Error("GetAllCertificates > Erreur > " + ex.Message + ex.StackTrace);
                err = ex.Message;
            }


            // Only Coop and BTP filter by authority. When FilterCertificateAuthority is null or
            // empty, the list is kept unchanged.
            switch (QUAVITROHelper.TypeExecutable)
            {
                case QUAVITROHelper.EnumTypeExecutable.Coop:
                case QUAVITROHelper.EnumTypeExecutable.BTP:
                    List<Cert> retourCertsFinaux = new List<Cert>();
                    if (string.IsNullOrEmpty(QUAVITROHelper.FilterCertificateAuthority) == false)
                    {
                        // A filter that is not Base64 allows no authority: every certificate is removed.
                        byte[] arrFilterAC = new byte[0];
                        try
                        {
                            arrFilterAC = System.Convert.FromBase64String(QUAVITROHelper.FilterCertificateAuthority);
                        }
                        catch (FormatException ex)
                        {
                            err = ex.Message;
                        }
                        string strFilterAC = System.Text.Encoding.UTF8.GetString(arrFilterAC);
                        strFilterAC = strFilterAC.ToLower();
                        List<String> lstFilterAC = new List<string>(strFilterAC.Split('|'));
                        foreach (Cert certEncours in _lstAllCerts)
                        {
                            string issuerNameEncours = certEncours.IssuerName.ToLower();
                            // The test is a substring search of the whole lowered filter text for
                            // 'cn=<issuer>,'. For example, a filter decoding to 'CN=Root
                            // CA,O=Org|CN=Sub CA,O=Org' keeps a certificate issued by 'Root CA'
                            // and removes one issued by 'Other CA'.
                            if (strFilterAC.Contains("cn=" + issuerNameEncours + ","))
                            {
                                retourCertsFinaux.Add(certEncours);
                            }
                            else
                            {
                                LogHelper.Info("Le certificat " + certEncours.CommonName + " a été retiré car son AC (" + certEncours.IssuerName + ") ne fait pas partie de la liste autorisée (" + strFilterAC + ")");
                            }
                        }
                        _lstAllCerts = retourCertsFinaux;
                    }
                    break;
            }
            

            return _lstAllCerts;
        }




        /// <summary>
        /// Renvoi des certificats dont le numéro de série correspond à strSerialNumber
        /// </summary>
        /// <param name="strSerialNumber"></param>
        /// <returns></returns>
        public static List<Cert> GetCertificateFromSerialNumber(string strSerialNumber, ref string err)
        {
            LogHelper.Info("Récupération des certificats depuis le numéro de série '" + strSerialNumber + "'");

            List<Cert> lstCertificates = new List<Cert>();

            // strSerialNumber must not be null, because its Length is read first. An odd-length
            // serial gets a leading '0', so 'ABC' becomes '0ABC'.
            if(Tools.IsOdd(strSerialNumber.Length))
            {
                strSerialNumber = "0" + strSerialNumber;
            }

            // Loads the full list or reuses the cache, and err is reported in the same way as by
            // GetAllCertificates.
            List<Cert> lstCerts = CertHelper.GetAllCertificates(ref err);

            foreach(Cert c in lstCerts)
            {
                LogHelper.Info("Test avec le certificat " + c.ToString());
                // Both sides are lowered and stripped of leading zeros before the comparison, so
                // '000A1B', '0a1b' and 'A1B' all reduce to 'a1b' and match.
                string strSerialCert = c.NumeroSerie.ToLower().TrimStart(new char[] { '0' });
                string strSerialFilter = strSerialNumber.ToLower().TrimStart(new char[] { '0' });
                if (strSerialCert.Equals(strSerialFilter))
                {
                    LogHelper.Info("Le numéro de série du certificat " + c + " est bien " + strSerialFilter + " => retour du certificat");

                    X509Certificate2 x509Retour = new X509Certificate2(System.Convert.FromBase64String(c.RawData));

                    lstCertificates.Add(c);
                    // Stops at the first match, so the returned list holds at most one
                    // certificate, and it is empty when no serial matches.
                    break;
                }
                else
                {
                    LogHelper.Info("Le numéro de série du certificat en cours (" + strSerialCert + ") ne correspond pas au numéro de série à trouver (" + strSerialFilter + ") => ce n'est pas le bon certificat");
                }
            }
            return lstCertificates;
        }

    }
}
