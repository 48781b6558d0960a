using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using ToolsNS;

namespace ChromeQUAVITROConnector
{
    /// <summary>
    /// Holds no state of its own apart from the certificate cache below; all other shared state
    /// lives in QUAVITROHelper, so calls from different places see and change the same selection,
    /// PIN and library list.
    /// </summary>
    public static class PKCS11Helper
    {
        /// <summary>
        /// Null means the list has not been built yet. Once it is built, even if it is empty
        /// because no library file existed or no token was inserted, ListerCertificatsPKCS11_X509
        /// returns this same list without touching the tokens, until CleanListeCertificats sets it
        /// back to null.
        /// </summary>
        private static List<Cert> lstCertificatesPKCS11 = null;

        /// <summary>
        /// Récupère le nombre de tentatives restantes
        /// </summary>
        /// <param name="NbTentativesRestantes"></param>
        public static void GetNbTentativesRestantes(ref int NbTentativesRestantes, ref string err)
        {
            // The result goes out through the ref parameters: a match writes only
            // NbTentativesRestantes, and a failure writes only err. Callers therefore have to test
            // err rather than the count, which otherwise keeps the value passed in. The count is
            // read from the cached list, so it reflects the token flags at the moment the list was
            // built.
            try
            {
                // X509Cert holds the Base64 DER text of the chosen certificate, the same form
                // stored in Cert.RawData, which lets the loop below compare plain strings.
                if (string.IsNullOrEmpty(QUAVITROHelper.X509Cert))
                    throw new Exception(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);

                // Builds the cache on first use; the return value is not needed because the static
                // field is read directly.
                ListerCertificatsPKCS11_X509();

                // The first cached certificate whose Base64 text equals X509Cert exactly decides
                // the count; the string comparison is ordinal and case-sensitive.
                foreach (Cert cert in lstCertificatesPKCS11)
                    if (cert.RawData.Equals(QUAVITROHelper.X509Cert))
                    {
                        // Copied from the cached Cert: 3, 2, 1 or 0 depending on the token flags
                        // seen during the listing.
                        NbTentativesRestantes = cert.PKCS11_NbTentativesRestantes;
                        return;
                    }

                // Reached when nothing matched, including when the cache is empty because no
                // listed library exists or no token is inserted.
                throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
            }
            catch (Exception ex)
            {
                // The stack trace goes only to the log; err receives the bare message, for example
                // the ERR_05 text when the certificate is absent.
                LogHelper.Error("GetNbTentativesRestantes > Erreur > " + ex.Message + ex.StackTrace);
                err = ex.Message;
            }
        }

        /// <summary>
        /// Lister les certificats PKCS11
        /// </summary>
        /// <returns></returns>
        public static List<Cert> ListerCertificatsPKCS11_X509()
        {
            // Because an empty list also counts as built, a token inserted after the first call is
            // not seen until CleanListeCertificats resets the cache.
            if (lstCertificatesPKCS11 != null)
                return lstCertificatesPKCS11;

            // The cache is assigned before scanning, so certificates added before an error stay
            // cached and a later call does not rescan.
            lstCertificatesPKCS11 = new List<Cert>();

            try
            {
                // Defaults are filled in only when ListeDLL is null. An empty string is kept,
                // splits into one empty path and is skipped by File.Exists. On a platform that is
                // neither Windows nor Mac, ListeDLL stays null, the Split below throws, the outer
                // catch logs it and the empty list is returned.
                if (QUAVITROHelper.ListeDLL == null)
                    // Définition des DLLs en fonction du système d'expoitation
                    switch (PlatformHelper.RunningPlatform())
                    {
                        case Platform.Windows:
                            // Every file in this list that exists is scanned, so the order only
                            // decides which certificates are added first. Each added Cert records
                            // the path it came from in PKCS11_CheminDLL, which isCodePinCorrect
                            // and GetNbTentativesRestantesPKCS11 later load again.
                            QUAVITROHelper.ListeDLL = @"C:\Windows\System32\etoken.dll" +
                                ";" + @"C:\Program Files\Gemalto\Classic Client\BIN\GCLIB.DLL" +
                                ";" + @"C:\Program Files (x86)\Gemalto\Classic Client\BIN\GCLIB.DLL" +
                                ";" + @"C:\WINDOWS\system32\CnfPkcs11v220.dll" +
                                ";" + @"C:\WINDOWS\system32\CnfPkcs11v220.x64.dll" +
                                ";" + @"C:\Program Files\3SkeyInstall\PDITokenInstall\lib\eToken.dll" +
                                ";" + @"C:\Program Files\3skey\Safenet\pdi\eToken.dll";
                            // Added for Swift
                            QUAVITROHelper.ListeDLL += ";" + @"C:\Program Files\Swift\Swift Token Client 2.0\PDITokenInstall\lib\eToken.dll";
                            // Added for Morpho
                            QUAVITROHelper.ListeDLL += ";" + @"C:\Program Files (x86)\Sagem Securite\MorphoSmart Drivers\UsbSagMso_x64.sys";

                            break;
                        case Platform.Mac:
                            // The Mac candidates follow the same rule: each existing file is
                            // loaded in turn.
                            QUAVITROHelper.ListeDLL = @"/usr/local/lib/libCnfPkcs11.dylib" +
                                ";" + @"/usr/local/lib/ClassicClient/libgclib.dylib" +
                                ";" + @"/Library/Frameworks/GemaltoIDGo800PKCS11.framework/GemaltoIDGo800PKCS11" +
                                ";" + @"/usr/lib/ClassicClient/libgclib.dylib";
                            break;
                    }

                // Each path gets its own try block, so a library that fails to load or errors
                // while reading a token is logged, and the scan moves on to the next path.
                foreach (string path in QUAVITROHelper.ListeDLL.Split(';'))
                {
                    LogHelper.Info("Passage à la DLL '" + path + "' ...");
                    // On teste si le fichier existe
                    if (!File.Exists(path))
                    {
                        LogHelper.Info("La DLL '" + path + "' n'existe pas, passage à la suivante");
                        // Skipping is only logged at Info level; a list in which no file exists
                        // leaves the cache empty without any error.
                        continue;
                    }

                    // Declared per path so that the finally block below releases only the objects
                    // of this library.
                    Pkcs11 pkcs11 = null;
                    Session session = null;
                    List<Slot> slotList = null;

                    try
                    {
                        LogHelper.Info("Instanciation de la DLL (useOsLocking à False)");
                        // Pkcs11Interop loads and initializes the native library here; false is
                        // the useOsLocking argument, so the library is not asked to use
                        // operating-system locking.
                        pkcs11 = new Pkcs11(path, false);

                        LogHelper.Info("Récupération des slots disponibles (tokenPresent à True)");
                        // true restricts the result to slots that currently hold a token.
                        slotList = pkcs11.GetSlotList(true);

                        // An empty list is only logged; the slot loop below then does nothing, and
                        // the finally block still releases the library.
                        if (slotList == null || slotList.Count == 0)
                            LogHelper.Info("Aucun slot n'a été trouvé");

                        // The library information is used for logging only.
                        LibraryInfo libraryInfo = pkcs11.GetInfo();

                        LogHelper.Info("CryptoKiVersion = " + libraryInfo.CryptokiVersion.ToString());
                        LogHelper.Info("Flags = " + libraryInfo.Flags.ToString());
                        LogHelper.Info("LibraryDescription = " + libraryInfo.LibraryDescription.ToString());
                        LogHelper.Info("LibraryVersion = " + libraryInfo.LibraryVersion.ToString());
                        LogHelper.Info("ManufacturerId = " + libraryInfo.ManufacturerId.ToString());

                        foreach (Slot slot in slotList)
                        {
                            TokenInfo tokenInfo = null;
                            List<ObjectAttribute> objectAttributes;
                            List<ObjectHandle> objectHandles;

                            try
                            {
                                // A slot can report a token and still fail here.
                                // CKR_TOKEN_NOT_PRESENT and CKR_TOKEN_NOT_RECOGNIZED leave
                                // tokenInfo null, so the slot is skipped; any other return value
                                // aborts the remaining slots of this library through the per-path
                                // catch.
                                tokenInfo = slot.GetTokenInfo();
                            }
                            catch (Pkcs11Exception ex)
                            {
                                LogHelper.Error("Pkcs11Exception > " + ex.Message + ex.StackTrace);

                                if (ex.RV != CKR.CKR_TOKEN_NOT_PRESENT && ex.RV != CKR.CKR_TOKEN_NOT_RECOGNIZED)
                                    throw;
                            }

                            if (tokenInfo != null)
                            {
                                LogHelper.Info("Ouverture d'une session sur le slot (readOnly = True)");
                                // The session is read-only and has no login, so the certificate
                                // search runs on what the token exposes before a PIN is given.
                                session = slot.OpenSession(true);

                                LogHelper.Info("Récupération des objets de type CKO_CERTIFICATE ...");
                                // The template filters on CKA_CLASS alone, so every certificate
                                // object on the token is returned, whatever its certificate type
                                // or label.
                                objectAttributes = new List<ObjectAttribute>
                                {
                                    new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE)
                                };
                                objectHandles = session.FindAllObjects(objectAttributes);

                                // A token without certificates is only logged; the loop below then
                                // adds nothing for it.
                                if (objectHandles == null || objectHandles.Count == 0)
                                    LogHelper.Info("Aucun certObjectHandle de type CKO_CERTIFICATE trouvé");

                                foreach (ObjectHandle certObjectHandle in objectHandles)
                                {
                                    List<CKA> attributesToLoad = new List<CKA>();
                                    attributesToLoad.Add(CKA.CKA_VALUE);
                                    // Only CKA_VALUE is requested, so attributes[0] holds the DER
                                    // encoding of the certificate.
                                    List<ObjectAttribute> attributes = session.GetAttributeValue(certObjectHandle, attributesToLoad);

                                    // The flags belong to the token, so every certificate on the
                                    // same token gets the same count.
                                    TokenFlags tokenFlags = tokenInfo.TokenFlags;

                                    // The attempt count comes from token flags, not from a
                                    // counter: user-count-low gives 2, user final try gives 1, user
                                    // locked gives 0, otherwise 3. Swift-labelled or SafeNet
                                    // tokens with the user-locked flag are still reported as 3.
                                    int nbTentativesRestantes = 3;
                                    // Only the first true flag counts: a token with both
                                    // UserPinCountLow and UserPinFinalTry set is reported as 2,
                                    // not 1.
                                    if (tokenFlags.UserPinCountLow)
                                        nbTentativesRestantes = 2;
                                    else if (tokenFlags.UserPinFinalTry)
                                        nbTentativesRestantes = 1;
                                    else if (tokenFlags.UserPinLocked)
                                    {
                                        // Both strings are lower-cased before the substring test,
                                        // so the match ignores case.
                                        if (tokenInfo.Label.ToLower().Contains("swift") || tokenInfo.ManufacturerId.ToLower().Contains("safenet"))
                                            nbTentativesRestantes = 3;
                                        else
                                            nbTentativesRestantes = 0;
                                    }
                                    else
                                        nbTentativesRestantes = 3;

                                    X509Certificate2 certRecupere;

                                    // A value that is not a parsable certificate throws here and
                                    // ends the scan of this library through the per-path catch,
                                    // dropping its remaining certificates.
                                    certRecupere = new X509Certificate2(attributes[0].GetValueAsByteArray());

                                    // On sait qu'un certificat en dessous de 2048 n'est pas autorisé
                                    bool isCertValide = true;
                                    // KeySize is in bits: a 1024-bit key is left out of the list,
                                    // while 2048-bit and 4096-bit keys are kept.
                                    if (certRecupere.PublicKey.Key.KeySize < 2048)
                                    {
                                        LogHelper.Info("La clé publique du certificat ne fait pas 2048 bits, pas d'ajout");
                                        isCertValide = false;
                                    }

                                    if (isCertValide)
                                    {
                                        // RawData is the Base64 of the DER bytes, the form used by
                                        // every X509Cert comparison in this class, and
                                        // PKCS11_CheminDLL ties the certificate to the library
                                        // that produced it.
                                        Cert certToAdd = new Cert
                                        {
                                            CommonName = Tools.GetCommonName(certRecupere.SubjectName.Name),
                                            RawData = Convert.ToBase64String(certRecupere.RawData),
                                            ExpirationDate = certRecupere.NotAfter,
                                            IssuerName = Tools.GetCommonName(certRecupere.IssuerName.Name),
                                            Mode = EnumMode.PKCS11,
                                            NumeroSerie = certRecupere.SerialNumber,
                                            PKCS11_NbTentativesRestantes = nbTentativesRestantes,
                                            PKCS11_CheminDLL = path
                                        };

                                        // Contains calls Cert's Equals, so whether the same
                                        // certificate reached through two libraries is added twice
                                        // depends on how Cert defines equality.
                                        if (!lstCertificatesPKCS11.Contains(certToAdd))
                                        {
                                            LogHelper.Info("Ajout du certificat dans la liste");
                                            lstCertificatesPKCS11.Add(certToAdd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and swallowed so the remaining paths are still
                        // scanned.
                        LogHelper.Error("ListerCertificatsPKCS11 > Erreur > " + ex.Message + ex.StackTrace);
                    }
                    finally
                    {
                        // Toujours ceinturer ses sessions avec un finally
                        if (slotList != null)
                            foreach (Slot slot in slotList)
                            {
                                // Closing every slot's sessions covers the sessions opened on
                                // earlier slots, because the session variable only keeps the last
                                // one.
                                try { slot.CloseAllSessions(); }
                                catch { }
                            }

                        // The last session may already have been closed by CloseAllSessions, which
                        // is why each call is wrapped and its failure ignored.
                        if (session != null)
                        {
                            try { session.CloseSession(); } catch { }
                            try { session.Dispose(); } catch { }
                        }

                        if (pkcs11 != null)
                        {
                            // Disposed last, after its sessions, because the sessions and slots
                            // belong to the loaded library.
                            try { pkcs11.Dispose(); } catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-path blocks, such as a null ListeDLL.
                LogHelper.Error("ListerCertificatsPKCS11 > Erreur > " + ex.Message + ex.StackTrace);
            }
            finally
            {
                LogHelper.Info("Fin du listage des certificats PKCS11");
            }

            // Callers receive the cache object itself, so adding to or removing from the returned
            // list changes what later calls see.
            return lstCertificatesPKCS11;
        }

        /// <summary>
        /// Tester la validité d'un code Pin
        /// </summary>
        /// <param name="CodePin"></param>
        /// <param name="cert"></param>
        /// <param name="isPinLocked">PIN"back" : retour de l'information de lock précedemment $true par défaut</param>
        /// <returns></returns>
        public static bool isCodePinCorrect(string CodePin, Cert cert, ref bool isPinLocked, ref string err)
        {
            // Declared before the try so that the finally block can release whatever was created
            // before a failure.
            List<Slot> slotList = null;
            Pkcs11 pkcs11 = null;
            Session session = null;

            try
            {
                // The library comes from the path recorded on cert when it was listed, but the
                // certificate searched for and logged into is the one equal to
                // QUAVITROHelper.X509Cert.
                string cheminDLL = cert.PKCS11_CheminDLL;

                // A missing library file is reported as a missing certificate.
                if (!File.Exists(cheminDLL))
                    throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);

                // Instanciation de la bibliothèque du Token
                pkcs11 = new Pkcs11(cheminDLL, false);

                // Only slots with a token present are returned.
                slotList = pkcs11.GetSlotList(true);
                LibraryInfo libraryInfo = pkcs11.GetInfo();

                if (slotList != null)
                    LogHelper.Debug("Slots trouvés : " + slotList.Count);

                foreach (Slot slot in slotList)
                {
                    TokenInfo tokenInfo = null;
                    List<ObjectAttribute> objectAttributes;
                    List<ObjectHandle> objectHandles;

                    try
                    {
                        LogHelper.Debug("Get Token info ...");
                        tokenInfo = slot.GetTokenInfo();
                        LogHelper.Debug("Get Token info reçue");
                    }
                    catch (Pkcs11Exception ex)
                    {
                        // Same tolerance as in the listing: a removed or unrecognized token skips
                        // the slot, and any other error goes to the outer catch and sets err.
                        if (ex.RV != CKR.CKR_TOKEN_NOT_PRESENT && ex.RV != CKR.CKR_TOKEN_NOT_RECOGNIZED)
                            throw;
                    }

                    if (tokenInfo != null)
                    {
                        LogHelper.Debug("Token info not null");
                        LogHelper.Debug("Ouverture de session ...");
                        // false opens a read-write session, and the login below happens inside it.
                        session = slot.OpenSession(false);

                        tokenInfo = slot.GetTokenInfo();

                        LogHelper.Debug("Session ouverte, récupération des certificats ...");
                        objectAttributes = new List<ObjectAttribute>
                        {
                            new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE)
                        };

                        LogHelper.Debug("FindAllObjects ...");
                        objectHandles = session.FindAllObjects(objectAttributes);
                        LogHelper.Debug("FindAllObjects terminé");

                        if (objectHandles != null)
                            LogHelper.Debug("Handles trouvés : " + objectHandles.Count);

                        foreach (ObjectHandle certObjectHandle in objectHandles)
                        {
                            List<CKA> attributesToLoad = new List<CKA>();
                            attributesToLoad.Add(CKA.CKA_VALUE);
                            // Only CKA_VALUE is loaded, so attributes[0] is the certificate's DER
                            // encoding.
                            List<ObjectAttribute> attributes = session.GetAttributeValue(certObjectHandle, attributesToLoad);

                            // Récupération du certificat en base 64
                            string hashValueHandle = Convert.ToBase64String(attributes[0].GetValueAsByteArray());

                            // Si le certificat récupéré du device est identique au cert sélectionné par l'utilisateur
                            if (hashValueHandle.Equals(QUAVITROHelper.X509Cert))
                            {
                                LogHelper.Debug("Certificat trouvé, tentative de Login ...");
                                try
                                {
                                    // Login
                                    session.Login(CKU.CKU_USER, CodePin);
                                    // Logging out right away tests the PIN without leaving the
                                    // session authenticated; the finally block then closes the
                                    // sessions and disposes the library.
                                    session.Logout();
                                    return true;
                                }
                                catch (Pkcs11Exception exl)
                                {
                                    // On test les cas possibles
                                    if (exl.RV.Equals(CKR.CKR_PIN_INCORRECT))
                                        return false;
                                    else if (exl.RV.Equals(CKR.CKR_PIN_LOCKED))
                                    {
                                        // The caller reads the outcome from the outputs. false
                                        // with err and isPinLocked untouched means a wrong PIN,
                                        // and false with isPinLocked set means CKR_PIN_LOCKED.
                                        // false with err set means any other failure, since other
                                        // return values are rethrown as a plain Exception and
                                        // caught below.
                                        isPinLocked = true;
                                        return false;
                                    }
                                    else
                                        throw new Exception(exl.Message);
                                }
                            }
                        }
                    }
                }

                // Si ça n'a pas marché on renvoi false
                throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
            }
            catch (Exception ex)
            {
                // Also reached when no slot holds the certificate, with err set to the ERR_05
                // text.
                LogHelper.Error("Erreur lors du test du code PIN : " + ex.Message + ex.StackTrace);
                err = ex.Message;
                return false;
            }
            finally
            {
                // On libère tout pour ne pas avoir de crash
                if (slotList != null)
                    foreach (Slot slot in slotList)
                    {
                        // Same cleanup order as in the listing: every slot's sessions first, then
                        // the last session, then the library.
                        try { slot.CloseAllSessions(); }
                        catch { }
                    }

                if (session != null)
                {
                    try { session.CloseSession(); } catch { }
                    try { session.Dispose(); } catch { }
                }

                if (pkcs11 != null)
                {
                    try { pkcs11.Dispose(); } catch { }
                }
            }
        }

        /// <summary>
        /// Signe plusieurs fichiers à la suite pour avoir leurs hashs en retour. Utilisé dans le module PADES seulement, la seule où on signe avec une liste de fichier
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static List<string> SignerPlusieursFichiers(ref string err)
        {
            // Signatures are added in the same order as the items in DataToSign.
            List<string> resultat = new List<string>();

            try
            {
                // All three inputs are checked before any token is touched; a failed check leaves
                // resultat empty and sets err.
                if (string.IsNullOrEmpty(QUAVITROHelper.ListeDLL))
                    throw new Exception(MessagesRetour.ERR_06_NO_DLL_CONFIGURED);

                if (string.IsNullOrEmpty(QUAVITROHelper.X509Cert))
                    throw new Exception(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);

                if (string.IsNullOrEmpty(QUAVITROHelper.DataToSign))
                    throw new Exception(MessagesRetour.ERR_04_NOTHING_TO_SIGN);

                // Items are split on ';' with empty entries kept. For example, "A;" gives the
                // items "A" and "". The empty item makes SignerPKCS11 return the ERR_04 text,
                // which is then added to the results.
                foreach (string dataToSign in QUAVITROHelper.DataToSign.Split(';'))
                {
                    // isHash is passed along, but SignerPKCS11 recomputes QUAVITROHelper.SignHash from
                    // each item, so items may mix hashes and plain data.
                    bool isHash = QUAVITROHelper.SignHash;

                    // Overwritten for each item, so after the loop it holds the bytes of the last
                    // one.
                    QUAVITROHelper.btHashToSign = Encoding.UTF8.GetBytes(dataToSign);

                    string sig = SignerPKCS11(dataToSign, isHash);

                    // Only the PIN error stops the loop. Any other error string returned by
                    // SignerPKCS11, such as the ERR_08 or ERR_05 text, is added to resultat in the
                    // same way as a signature.
                    if (sig.Equals(MessagesRetour.ERR_07_CODE_PIN_INCORRECT))
                        throw new Exception(sig);
                    else
                        resultat.Add(sig);
                }
            }
            catch (Exception ex)
            {
                // Signatures collected before the failure stay in the returned list, so a
                // non-empty err does not mean the list is empty.
                err = ex.Message;
            }

            return resultat;
        }

        /// <summary>
        /// Returns either a Base64 RSA signature or one of the MessagesRetour texts, so callers
        /// must compare the result against those texts. DLL_PP, when given, replaces
        /// QUAVITROHelper.ListeDLL for this call and all later ones. OID, when given, replaces the
        /// hash algorithm name chosen by Tools.GetHashAlgorithm.
        /// </summary>
        public static string SignerPKCS11(string dataToSign, bool isHash, string DLL_PP = "", string OID = "")
        {
            // Returned when a certificate matched but no library produced a signature and no ERR
            // message was returned along the way.
            string resultat = MessagesRetour.ERR_08_SIGN_FAILED;

            // Separates "certificate never seen" (ERR_05) from "seen but signing failed" (ERR_08)
            // at the end of the method.
            bool isCertDetected = false;

            List<Slot> slotList = null;
            Pkcs11 pkcs11 = null;
            Session session = null;

            // Runs before the try block. The global SignHash keeps the value from the last call,
            // so code that reads it later sees the mode of the last item signed.
            if (Tools.IsHashValue(dataToSign))
                QUAVITROHelper.SignHash = true;
            else
                QUAVITROHelper.SignHash = false;

            // The assignment persists in QUAVITROHelper, so a later ListerCertificatsPKCS11_X509
            // run after CleanListeCertificats also scans only DLL_PP.
            if (!string.IsNullOrEmpty(DLL_PP))
                QUAVITROHelper.ListeDLL = DLL_PP;


            try
            {
                // These checks return a message string directly and do not reach the outer catch.
                if (string.IsNullOrEmpty(QUAVITROHelper.ListeDLL))
                    return MessagesRetour.ERR_06_NO_DLL_CONFIGURED;

                if (string.IsNullOrEmpty(QUAVITROHelper.X509Cert))
                    return MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED;

                if (string.IsNullOrEmpty(dataToSign))
                    return MessagesRetour.ERR_04_NOTHING_TO_SIGN;

                // ---- Si pas de code Pin dispo ici (car vient d'une DLL ou autre). on affiche le formulaire de saisie du code pin

                if (string.IsNullOrEmpty(QUAVITROHelper.CodePin))
                {
                    // The form is modal and TopMost so that it appears above other windows; the
                    // check below decides what happens if CodePin is still empty once it closes.
                    using (Forms.FormSaisieCodePin f = new Forms.FormSaisieCodePin())
                    {
                        f.TopMost = true;
                        f.ShowDialog();
                    }
                }

                // This exception is caught by the outer catch, so the caller receives
                // ERR_01_INTERNE rather than the INF_01 text.
                if (string.IsNullOrEmpty(QUAVITROHelper.CodePin))
                    throw new Exception(MessagesRetour.INF_01_NO_CODE_PIN);

                // The cache is filled before any library is loaded here: with a cold cache, the
                // GetNbTentativesRestantes call below would load and finalize the library while
                // this call's session is open.
                ListerCertificatsPKCS11_X509();

                // On itère sur la liste des DLLs pour trouver la bonne
                foreach (string path in QUAVITROHelper.ListeDLL.Split(';'))
                {
                    try
                    {
                        // Missing files are skipped here without a log entry, unlike in the
                        // listing.
                        if (!File.Exists(path))
                            continue;

                        LogHelper.Debug("Tentative avec la DLL " + path + " ...");


                        // pkcs11, slotList and session are declared outside the loop. The finally
                        // block of each iteration releases the objects created in that iteration,
                        // and the next iteration overwrites them.
                        pkcs11 = new Pkcs11(path, false);
                        // Only slots with a token present are returned.
                        slotList = pkcs11.GetSlotList(true);

                        LibraryInfo libraryInfo = pkcs11.GetInfo();

                        if (slotList != null)
                            LogHelper.Debug("Slots trouvés : " + slotList.Count);

                        // On itère sur les slots (généralement un seul)
                        foreach (Slot slot in slotList)
                        {
                            TokenInfo tokenInfo = null;
                            List<ObjectAttribute> objectAttributes;
                            List<ObjectHandle> objectHandles;

                            try
                            {
                                LogHelper.Debug("Get Token info ...");
                                tokenInfo = slot.GetTokenInfo();
                                LogHelper.Debug("Get Token info reçue");
                            }
                            catch (Pkcs11Exception ex)
                            {
                                // Same tolerance as elsewhere: removed or unrecognized tokens skip
                                // the slot. Other errors end this library through the per-path
                                // catch, which returns them only if their message starts with ERR.
                                if (ex.RV != CKR.CKR_TOKEN_NOT_PRESENT && ex.RV != CKR.CKR_TOKEN_NOT_RECOGNIZED)
                                    throw;
                            }

                            if (tokenInfo != null)
                            {
                                LogHelper.Debug("Token info not null");
                                LogHelper.Debug("Ouverture de session ...");
                                // false opens a read-write session, which the login and signing
                                // below use.
                                session = slot.OpenSession(false);

                                tokenInfo = slot.GetTokenInfo();

                                LogHelper.Debug("Session ouverte, récupération des certificats ...");
                                objectAttributes = new List<ObjectAttribute>
                                {
                                    new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE)
                                };

                                LogHelper.Debug("FindAllObjects ...");
                                objectHandles = session.FindAllObjects(objectAttributes);
                                LogHelper.Debug("FindAllObjects terminé");

                                if (objectHandles != null)
                                    LogHelper.Debug("Handles trouvés : " + objectHandles.Count);

                                // On itère les handles des certificats trouvés
                                foreach (ObjectHandle certObjectHandle in objectHandles)
                                {
                                    // The order of the request fixes the order of the result:
                                    // attributes[0] is the DER certificate and attributes[1] is
                                    // its CKA_ID.
                                    List<CKA> attributesToLoad = new List<CKA>();
                                    attributesToLoad.Add(CKA.CKA_VALUE);
                                    // CKA_ID du certificat, qui nous permettra de récupérer ensuite la clé privée associée
                                    attributesToLoad.Add(CKA.CKA_ID);
                                    List<ObjectAttribute> attributes = session.GetAttributeValue(certObjectHandle, attributesToLoad);

                                    // Récupération du certificat au basé 64
                                    string b64cert = Convert.ToBase64String(attributes[0].GetValueAsByteArray());

                                    // S'il match les certificats
                                    if (b64cert.Equals(QUAVITROHelper.X509Cert))
                                    {
                                        LogHelper.Debug("Certificat trouvé, fermeture de session en ReadOnly");
                                        // Set before the login, so any later failure that is not
                                        // an ERR message ends the method with ERR_08 instead of
                                        // ERR_05.
                                        isCertDetected = true;

                                        // Login sur le token, avec avertissement si c'est le dernier essai
                                        try
                                        {
                                            // Starts at 0, but if GetNbTentativesRestantes fails,
                                            // the err check below throws before the count is used.
                                            int nbTentativesRestantes = 0;
                                            string errTentatives = "";
                                            // This reloads the cached certificate list and looks
                                            // up QUAVITROHelper.X509Cert in it, so the warning uses the
                                            // count computed when the list was first built, not
                                            // the live token flags.
                                            GetNbTentativesRestantes(ref nbTentativesRestantes, ref errTentatives);

                                            // An error here, such as the certificate missing from
                                            // the cache, is thrown into the catch below. Unless
                                            // its text matches one of that catch's checks, it is
                                            // wrapped in a message that does not start with ERR,
                                            // so the per-path catch only logs it and moves on to
                                            // the next library.
                                            if (!string.IsNullOrEmpty(errTentatives))
                                                throw new Exception(errTentatives);

                                            // With one try left, the user must confirm. Yes
                                            // performs a single login, and No throws ERR_11, so
                                            // the PIN is not sent to the token.
                                            if (nbTentativesRestantes == 1)
                                            {
                                                DialogResult reponse = MessageBox.Show("Ceci est votre dernier essai de code PIN, êtes-vous sûr de vouloir continuer ?", "Dernière tentative de Code PIN avant possible blocage", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                                                if (reponse == DialogResult.Yes)
                                                    session.Login(CKU.CKU_USER, QUAVITROHelper.CodePin);
                                                else if (reponse == DialogResult.No)
                                                    throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                                            }
                                            else
                                            {
                                                bool isLogged = false;
                                                // A Pkcs11Exception is rethrown at once and any
                                                // other exception propagates, so the loop body runs
                                                // a single time: one login attempt per call.
                                                while (!isLogged)
                                                {
                                                    try
                                                    {
                                                        LogHelper.Debug("Ouverture de session avec code PIN");
                                                        session.Login(CKU.CKU_USER, QUAVITROHelper.CodePin);
                                                        isLogged = true;
                                                    }
                                                    catch (Pkcs11Exception exl)
                                                    {
                                                        // Rethrowing as a plain Exception keeps the message
                                                        // text, in which the catch below looks for
                                                        // return-value names such as CKR_PIN_INCORRECT.
                                                        throw new Exception(exl.Message);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exLogin)
                                        {
                                            // Classification is by message text: a wrong PIN, an
                                            // existing ERR_07 and the user's refusal each become
                                            // the matching MessagesRetour text, which the per-path
                                            // catch returns when that text starts with ERR.
                                            if (exLogin.Message.Contains("CKR_PIN_INCORRECT"))
                                                throw new Exception(MessagesRetour.ERR_07_CODE_PIN_INCORRECT);
                                            if (exLogin.Message.Equals(MessagesRetour.ERR_07_CODE_PIN_INCORRECT))
                                                throw new Exception(MessagesRetour.ERR_07_CODE_PIN_INCORRECT);
                                            if (exLogin.Message.Equals(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR))
                                                throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                                            // Every branch of this catch throws. Other errors get
                                            // the "Impossible de s'identifier" text, which does
                                            // not start with ERR, so that library is only logged
                                            // and skipped. The already-logged-in case gets the
                                            // "Erreur lors du login" text, which upper-cases to
                                            // "ERREUR…", starts with ERR and is returned to the
                                            // caller with the stack trace appended.
                                            if (!exLogin.Message.Contains("CKR_USER_ALREADY_LOGGED_IN"))
                                                throw new Exception("Impossible de s'identifier au certificat matériel : " + exLogin.Message);

                                            throw new Exception("Erreur lors du login en mode CKU_USER : " + exLogin.Message + exLogin.StackTrace);
                                        }

                                        byte[] btToSign = null;
                                        Mechanism mechanism = null;

                                        // Recherche du OID correspondant à l'algo d'empreinte du certificat
                                        string hashOID = Tools.GetHashAlgorithm(Tools.ModeUtilisationAlgo.Signature, "");

                                        if (!string.IsNullOrEmpty(OID))
                                            hashOID = OID;

                                        // Seul SHA256 et SHA1 utilisés en France
                                        switch (hashOID)
                                        {
                                            case "SHA1":
                                                // Un hash (32 octets pour IsHashValue) est signé tel quel dans son DigestInfo SHA256 : CKM_RSA_PKCS, comme pour SHA256
                                                if (QUAVITROHelper.SignHash)
                                                    goto case "SHA256";
                                                // Outside hash mode, the token hashes the bytes with
                                                // SHA-1 itself before signing.
                                                LogHelper.Debug("Mécanisme de signature utilisé = CKM_SHA1_RSA_PKCS");
                                                mechanism = new Mechanism(CKM.CKM_SHA1_RSA_PKCS);
                                                break;
                                            case "SHA256":
                                                // On utilise CKM_RSA_PKCS si on cherche à signer un hash. 
                                                if (QUAVITROHelper.SignHash)
                                                {
                                                    LogHelper.Debug("Mécanisme de signature utilisé = CKM_RSA_PKCS");
                                                    // CKM_RSA_PKCS signs the given bytes with PKCS#1
                                                    // v1.5 padding and no hashing, which is why the hash
                                                    // is wrapped in a DigestInfo before signing.
                                                    mechanism = new Mechanism(CKM.CKM_RSA_PKCS);
                                                }
                                                else
                                                {
                                                    // CKM_SHA256_RSA_PKCS makes the token compute the
                                                    // SHA-256 digest and build the DigestInfo itself, so
                                                    // the raw bytes are passed unchanged.
                                                    LogHelper.Debug("Mécanisme de signature utilisé = CKM_SHA256_RSA_PKCS");
                                                    // Le mécanisme de signature doit correspondre à l'algo de la clé
                                                    mechanism = new Mechanism(CKM.CKM_SHA256_RSA_PKCS);
                                                }

                                                break;
                                        }

                                        // When QuameRelOuIxbetro is set, the bytes come from
                                        // btHashToSign, which SignerPlusieursFichiers fills with
                                        // the UTF-8 bytes of dataToSign, and not from the Base64
                                        // decoding below. If SignHash is also true, those bytes
                                        // are still wrapped in a DigestInfo.
                                        if (QUAVITROHelper.QuameRelOuIxbetro)
                                            btToSign = QUAVITROHelper.btHashToSign;
                                        else if (QUAVITROHelper.SignHash)
                                        {
                                            LogHelper.Debug("QUAVITROHelper.SignHash vaut true, donc la donnée à signer est le hash suivant : '" + dataToSign + "'");
                                            // In hash mode, dataToSign is the Base64 text of the
                                            // digest: a 32-byte SHA-256 digest is 44 characters
                                            // long and ends with one '='.
                                            btToSign = Convert.FromBase64String(dataToSign);
                                        }
                                        else
                                        {
                                            LogHelper.Debug("QUAVITROHelper.SignHash vaut false, donc la donnée à signer est la donnée suivante : '" + dataToSign + "'");
                                            // These are the UTF-8 bytes of the text itself; the
                                            // token hashes them according to the mechanism.
                                            btToSign = Encoding.UTF8.GetBytes(dataToSign);
                                        }

                                        // On charge la clé privée
                                        LogHelper.Debug("Récupération du handle de la clé privée ...");
                                        // Pairing is by CKA_ID: the private key is the one whose
                                        // identifier equals the certificate's. Under PKCS#11,
                                        // private objects are only found because the session is
                                        // now logged in.
                                        objectAttributes = new List<ObjectAttribute>
                                        {
                                            new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY),
                                            new ObjectAttribute(CKA.CKA_ID, attributes[1].GetValueAsByteArray())
                                        };

                                        LogHelper.Debug("Récupération du handle de la clé privée terminé, récupération des objets rattachés ...");

                                        List<ObjectHandle> objectList = session.FindAllObjects(objectAttributes);
                                        LogHelper.Debug("Récupération des objets rattachés ...");

                                        if (objectList != null)
                                            LogHelper.Debug("Objets trouvés : " + objectList.Count);

                                        ObjectHandle privateKeyHandle = null;

                                        // On prend la clé privée qui porte le CKA_ID du certificat
                                        LogHelper.Debug("Récupération du handle de la clé privée n°0");
                                        // The first key returned is used; if several private keys
                                        // share the ID, the token's order decides.
                                        privateKeyHandle = objectList[0];

                                        // On fait la signature
                                        LogHelper.Debug("Signature ...");

                                        byte[] signature = null;

                                        // On signe un hash
                                        if (QUAVITROHelper.SignHash)
                                        {
                                            try
                                            {
                                                LogHelper.Debug("Création du DigestInfo SHA256 ...");
                                                // Création du DigestInfo
                                                btToSign = CreateDigestInfo(btToSign, "2.16.840.1.101.3.4.2.1");
                                                LogHelper.Debug("Signature du hash ...");

                                                // Signature du DigestInfo
                                                signature = session.Sign(mechanism, privateKeyHandle, btToSign);
                                                LogHelper.Debug("Signature du hash terminée");
                                            }
                                            catch (Exception exsig)
                                            {
                                                LogHelper.Error("Erreur lors de la signature du Hash : " + exsig.Message + exsig.StackTrace);
                                                // Rethrown to the per-path catch, which returns it
                                                // only if its message starts with ERR and otherwise
                                                // logs a warning and tries the next library.
                                                throw;
                                            }
                                        }
                                        else // On signe les données
                                        {
                                            try
                                            {
                                                LogHelper.Debug("Signature de la donnée ...");
                                                signature = session.Sign(mechanism, privateKeyHandle, btToSign);
                                                LogHelper.Debug("Signature de la donnée effectuée");
                                            }
                                            catch (Exception exsig)
                                            {
                                                LogHelper.Error("Erreur lors de la signature de la donnée : " + exsig.Message + exsig.StackTrace);
                                                throw;
                                            }
                                        }

                                        // On encode le résultat en b64
                                        LogHelper.Debug("Signature effectuée, conversion en B64 ...");
                                        // For a 2048-bit RSA key the signature is 256 bytes, which
                                        // gives 344 Base64 characters.
                                        string encodedSignature = Convert.ToBase64String(signature);

                                        // Log fourre-tout pour le dépannage

                                        LogHelper.Debug("------------------------ RECAP SIGNATURE");

                                        LogHelper.Debug("Certificat utilisé = " + b64cert);

                                        string cn = "";
                                        string issuerName = "";
                                        string expirationDate = "";

                                        try
                                        {
                                            // The certificate is parsed again only for the log
                                            // summary; a parse failure is logged and leaves the
                                            // three fields empty without affecting the result.
                                            X509Certificate2 cert2 = new X509Certificate2(Convert.FromBase64String(b64cert));

                                            cn = Tools.GetCommonName(cert2.SubjectName.Name);
                                            issuerName = Tools.GetCommonName(cert2.IssuerName.Name);
                                            expirationDate = cert2.NotAfter.ToString("dd/MM/yyyy");
                                        }
                                        catch (Exception exc)
                                        {
                                            LogHelper.Error("Erreur lors de l'instanciation du certificat : " + exc.Message + exc.StackTrace);
                                        }

                                        LogHelper.Debug("Certificat " + cn + " délivré par " + issuerName + " expirant le " + expirationDate);

                                        LogHelper.Debug("Data à signer = " + dataToSign);
                                        LogHelper.Debug("Signature = " + encodedSignature);
                                        // This is the length of the Base64 string, so a 256-byte
                                        // signature is logged as 344.
                                        LogHelper.Debug("Taille = " + encodedSignature.Length + " octet(s)");
                                        LogHelper.Debug("------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");

                                        LogHelper.Debug("Conversion en B64 terminée, vérification avec la clé publique ...");

                                        // On vérifie la signature avec la clé publique pour des raisons de déogage

                                        LogHelper.Debug("Récupération de la clé publique ...");

                                        try
                                        {
                                            // Verification is diagnostic only: its outcome is
                                            // logged, and any error in this block, including a
                                            // missing public key, is logged without changing the
                                            // returned signature.
                                            objectAttributes = new List<ObjectAttribute>();
                                            objectAttributes.Add(new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY));
                                            List<ObjectHandle> publicKeyList = session.FindAllObjects(objectAttributes);

                                            if (publicKeyList == null || publicKeyList.Count == 0)
                                                throw new Exception("Clé publique introuvable sur le Token, pas de vérification possible");

                                            // The first public key object returned by the token is
                                            // used.
                                            ObjectHandle pub = publicKeyList[0];

                                            LogHelper.Debug("Vérification de la signature ...");
                                            bool verified = false;
                                            // Verify gets the same mechanism and the same input as
                                            // Sign: in hash mode the DigestInfo, otherwise the raw
                                            // data, which the token hashes again.
                                            session.Verify(mechanism, pub, btToSign, signature, out verified);

                                            if (verified)
                                                LogHelper.Debug("Signature effectuée et vérifiée");
                                            else
                                                LogHelper.Debug("Signature effectuée mais non vérifiée");

                                            // Logout sits inside this try, so a failure earlier in
                                            // the block skips it; the finally block below still
                                            // closes every session.
                                            session.Logout();
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.Error("Erreur lors de la validation de la signature : " + ex.Message);
                                        }

                                        // The finally block runs before the value leaves the
                                        // method, closing the sessions and disposing the library.
                                        return encodedSignature;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A message starting with ERR ends the whole search and becomes the
                        // result, for example the ERR_07 text after a wrong PIN; anything else is
                        // logged and the next library path is tried.
                        if (ex.Message.ToUpper().StartsWith("ERR"))
                            return ex.Message;
                        else
                            LogHelper.Warn(ex.Message);
                    }
                    finally
                    {
                        // Toujours ceinturer ses sessions avec un finally
                        if (slotList != null)
                            foreach (Slot slot in slotList)
                            {
                                // Same release order as in the listing; errors are ignored because
                                // the session may already be closed.
                                try { slot.CloseAllSessions(); }
                                catch { }
                            }

                        if (session != null)
                        {
                            try { session.CloseSession(); } catch { }
                            try { session.Dispose(); } catch { }
                        }

                        if (pkcs11 != null)
                        {
                            try { pkcs11.Dispose(); } catch { }
                        }
                    }
                }

                // Reached only when no DLL returned a signature. If the certificate was matched
                // but a non-ERR error occurred, the method falls through and returns resultat,
                // ERR_08_SIGN_FAILED.
                if (!isCertDetected)
                    return MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND;
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-path blocks, such as the missing PIN, and
                // always turns into ERR_01_INTERNE.
                LogHelper.Error("SignerPKCS11 > Erreur > " + ex.Message + ex.StackTrace);
                return MessagesRetour.ERR_01_INTERNE;
            }

            // Still ERR_08, set at the start and not changed since.
            return resultat;
        }

        /// <summary>
        /// Création d'un DigestInfo à partir d'une empreinte et du OID associé
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="hashOid"></param>
        private static byte[] CreateDigestInfo(byte[] hash, string hashOid)
        {
            // Builds the ASN.1 structure SEQUENCE { AlgorithmIdentifier { OID, NULL }, OCTET
            // STRING hash } with BouncyCastle and returns its DER encoding; the hash bytes are
            // used as given.
            DigestInfo di = new DigestInfo(
                                            new AlgorithmIdentifier(
                                                                new DerObjectIdentifier(hashOid), DerNull.Instance),
                                                hash);
            return di.GetDerEncoded();
        }

        /// <summary>
        /// Reads the PIN try count from the live token flags through the certificate's recorded
        /// library, unlike GetNbTentativesRestantes, which uses the count stored when the list was
        /// built. It has none of the label or manufacturer checks of the listing, so a token with
        /// the user-locked flag gives 0 here. It returns -1 when the library cannot be loaded or no
        /// inserted token holds a certificate.
        /// </summary>
        public static int GetNbTentativesRestantesPKCS11(Cert c)
        {
            string cheminDLL = c.PKCS11_CheminDLL;

            // -1 is the value meaning "not determined".
            int nbTentativesRestantes = -1;

            Pkcs11 pkcs11 = null;
            Session session = null;
            List<Slot> slotList = null;

            try
            {
                // There is no File.Exists check here, so a missing path fails at this point, the
                // catch logs it and -1 is returned.
                pkcs11 = new Pkcs11(cheminDLL, false);
                slotList = pkcs11.GetSlotList(true);

                LibraryInfo libraryInfo = pkcs11.GetInfo();

                foreach (Slot slot in slotList)
                {
                    TokenInfo tokenInfo = null;
                    List<ObjectAttribute> objectAttributes;
                    List<ObjectHandle> objectHandles;

                    try
                    {
                        tokenInfo = slot.GetTokenInfo();
                    }
                    catch (Pkcs11Exception ex)
                    {
                        LogHelper.Error("Pkcs11Exception > " + ex.Message + ex.StackTrace);

                        // Same tolerance as in the other methods: a removed or unrecognized token
                        // skips the slot, and other errors end the method with the count reached
                        // so far.
                        if (ex.RV != CKR.CKR_TOKEN_NOT_PRESENT && ex.RV != CKR.CKR_TOKEN_NOT_RECOGNIZED)
                            throw;
                    }

                    if (tokenInfo != null)
                    {
                        // A read-only session is used; nothing here needs a login.
                        session = slot.OpenSession(true);
                        objectAttributes = new List<ObjectAttribute>
                        {
                            new ObjectAttribute(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE)
                        };

                        objectHandles = session.FindAllObjects(objectAttributes);

                        foreach (ObjectHandle certObjectHandle in objectHandles)
                        {
                            List<CKA> attributesToLoad = new List<CKA>
                            {
                                CKA.CKA_VALUE
                            };
                            session.GetAttributeValue(certObjectHandle, attributesToLoad);

                            // The count is recomputed for each certificate from token-wide flags,
                            // so the method returns the value of the last token that holds at
                            // least one certificate, whichever certificate c is.
                            TokenFlags tokenFlags = tokenInfo.TokenFlags;

                            nbTentativesRestantes = 3;
                            if (tokenFlags.UserPinCountLow)
                                nbTentativesRestantes = 2;
                            else if (tokenFlags.UserPinFinalTry)
                                nbTentativesRestantes = 1;
                            else if (tokenFlags.UserPinLocked)
                                nbTentativesRestantes = 0;
                            else
                                nbTentativesRestantes = 3;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure keeps whatever count was computed before it, which may still be -1.
                LogHelper.Error("Erreur lors de la récupération du nombre de tentatives restantes : " + ex.Message + ex.StackTrace);
            }
            finally
            {
                // Toujours ceinturer ses sessions avec un finally
                if (slotList != null)
                    foreach (Slot slot in slotList)
                        try
                        {
                            // The release order matches the other methods: every slot's sessions,
                            // then the last session, then the library.
                            slot.CloseAllSessions();
                        }
                        catch { }

                if (session != null)
                {
                    try { session.CloseSession(); } catch { }
                    try { session.Dispose(); } catch { }
                }

                if (pkcs11 != null)
                {
                    try { pkcs11.Dispose(); } catch { }
                }
            }

            return nbTentativesRestantes;
        }

        /// <summary>
        /// Drops the cache, so the next ListerCertificatsPKCS11_X509 call scans every library again
        /// and recomputes the PIN try counts.
        /// </summary>
        internal static void CleanListeCertificats()
        {
            PKCS11Helper.lstCertificatesPKCS11 = null;
        }
    }
}
