/*
 * Connects to an HSM through a PKCS#11 library and hands out an RSA signer for iText. init loads
 * the library from the configured path and moves to HSM_READY, or to HSM_ERROR on failure. login
 * picks the slot whose token label matches the user name, opens a session, logs in with a
 * slot-based login string and moves to HSM_USER_LOGGEDIN. getRSASignature builds one
 * SLGRSASignature per login on that session. getCertificateChain reads that signer's certificates,
 * so it must come after getRSASignature.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.Common;
using Org.BouncyCastle.X509;
using Net.Pkcs11Interop.PDF;

namespace com.evvirio.prosigner.mw.api
{
    public class UTIMACOSignServerConnector : SignServerConnector
    {
        /// <summary>
        /// Passed to Login, cast to CKU, as the user type for every login.
        /// </summary>
        private const ulong CryptoUserType = 0x83;

        /// <summary>
        /// Cached signer for the current login; login clears it and getRSASignature rebuilds it.
        /// </summary>
        private SLGRSASignature RSASig = null;

        public UTIMACOSignServerConnector(){
            LoggerAccess.getLogger().log("@UTIMACOSignServerConnector");
            showState();
        }
        
        public override void init(){
            LoggerAccess.getLogger().log("@init");
            showState();
            try
            {

                // From HSM_INIT, success moves to HSM_READY; any exception, such as a library that
                // fails to load, is logged and moves the state to HSM_ERROR instead.
                pkcs11Instance = new Pkcs11(ConfigManager.getConfigValue(ConfigManager.PKCS11_LIB_PATH), false);
                toState(Enums.STATE.HSM_READY);
               }
            catch (Exception ex)
            {
                LoggerAccess.getLogger().log(ex.Message);
                toState(Enums.STATE.HSM_ERROR);
            }

        }
        public override void login(String userName, String PIN){
            LoggerAccess.getLogger().log("@login");
            showState();
            
            // Requires HSM_READY: init must have succeeded, and any earlier login must have been
            // logged out.
            if (state != Enums.STATE.HSM_READY)
            {
                throw new InvalidStateException("Invalid State - Try to login on !HSM_READY");
            }

            // A signer made in an earlier login holds that login's session and key.
            RSASig = null;
            // userName selects the slot; it must equal a token label, ignoring case.
            if (openSlot(userName) == 0)
            {
                try
                {            
                    ulong SlotId;
                    // The slot ID, not the user name, goes into the login string, so slot 1 with
                    // PIN p gives USR_0001,p.
                    SlotId=slot.GetSlotInfo().SlotId;

                    String hsmLoginString = HSMUtil.getLoginString(PIN, SlotId);
                    
                    // Login to token using crypto user type
                    session.Login((CKU)CryptoUserType, hsmLoginString);

                    // State changes only after Login succeeds; a failure keeps HSM_READY and is
                    // rethrown as UnableToLoginException carrying only the message text.
                    toState(Enums.STATE.HSM_USER_LOGGEDIN);
                    LoggerAccess.getLogger().log("@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@");
                    LoggerAccess.getLogger().log("@@@@@@@@@@@@@@@@@    USER LOGGED IN    @@@@@@@@@@@@@@");
                    LoggerAccess.getLogger().log("@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@");
                }
                catch (Exception ex)
                {
                    LoggerAccess.getLogger().log("Login Failure" + ex.Message);
                    throw new UnableToLoginException("Login Failure" + ex.Message);
                }


            }else{
            
            // Reached for every openSlot failure: no slots, no matching label, or a session that
            // could not be opened.
            String errorMsg =  "HSM slot is not availble please, check HSM connectivity";
                LoggerAccess.getLogger().log(errorMsg);
            throw new UnableToLoginException(errorMsg);
            }
        }
        
        
        /// <summary>
        /// Returns 0 after storing slot, tokenLabel and a newly opened session for the token whose
        /// label matches userName, and 1 otherwise.
        /// </summary>
        private int openSlot(String userName)
        {
            LoggerAccess.getLogger().log("@openSlot");
            // A session left by an earlier login is closed before a new one replaces it. One that
            // dispose has already closed cannot be closed again, and is only dropped.
            try
            {
                if (session != null) session.CloseSession();
            }
            catch { }
            // Passing true lists only slots that have a token present.
            List<Slot> slots = pkcs11Instance.GetSlotList(true);
            List<Slot>.Enumerator slotsEnumerator = slots.GetEnumerator();

            if (slots == null || slots.Count == 0)
            {
                //No slots found!
                return 1;
            }
            else
            {
                Slot candidateSlot = null;
                bool done = false;
                bool end = false;
                String candidateLabel = null;

                // Scans slots in library order and stops at the first label match; a slot whose
                // token info cannot be read ends the whole scan, not just that slot.
                while (slotsEnumerator.MoveNext() && !done && !end)
                {
                    candidateSlot = slotsEnumerator.Current;
                    try
                    {
                        candidateLabel = candidateSlot.GetTokenInfo().Label;
                    }
                    catch
                    {
                        candidateLabel = null;
                        end = true;
                    }

                    // Both sides are lowercased, so user name Signer1 matches label SIGNER1.
                    if (candidateLabel != null && userName.ToLower().Equals(candidateLabel.ToLower()))
                    {
                        done = true;
                    }
                }


                if (done == true)
                {
                    // slot and tokenLabel are set before the session opens; if opening fails, slot
                    // is reset but tokenLabel keeps the new label.
                    slot = candidateSlot;
                    tokenLabel = candidateLabel;
                    LoggerAccess.getLogger().log("Slot was found for user: " + userName);
                    try
                    {
                        session = slot.OpenSession(false);
                        LoggerAccess.getLogger().log("Session was open succusfully");

                    }
                    catch
                    {
                        LoggerAccess.getLogger().log("Unable to open session for: " + tokenLabel);
                        slot = null; // RESET SLOT
                        return 1;
                    }
                }
                else
                {
                    LoggerAccess.getLogger().log("User does not exists on HSM");
                    slot = null;
                    return 1;
                }
                return 0;  // No error return processing is ok

            }
        
        }

        public override IExternalSignature getRSASignature()
        {
            // Created once per login and then reused. It needs a logged-in session, because
            // the constructor searches for the private key.
            if (RSASig == null)
            {
                RSASig = new SLGRSASignature(HashAlgorithm.SHA256, session, tokenLabel);
            }
            return RSASig;
        }


        /// <summary>
        /// Relies on the signer from getRSASignature; before that call RSASig is null and this line
        /// throws. The signing certificate is the one chosen by label, and the candidates are all
        /// certificates on the token.
        /// </summary>
        public override ICollection<X509Certificate> getCertificateChain()
        {
            return CertUtils.BuildCertPath(RSASig.getRawDataSigningCert(), RSASig.getRawDataAllCertificates());
            
        }

        // Temp methods
        public Session getSession(){
            return session;
        }

        /// <summary>
        /// Sets up an HSMRSASignature with SHA256 on this connector's session; like
        /// getRSASignature, it needs a logged-in session for the private key search.
        /// </summary>
        public void initHSMSig(HSMRSASignature hsmSig){
            hsmSig.init(HashAlgorithm2.SHA256, session, tokenLabel);
        }
    }
}
