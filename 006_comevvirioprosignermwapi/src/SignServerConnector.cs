/*
 * Base for HSM connectors. It holds the PKCS#11 library, the slot and the session, with a
 * connection state that can move only along the transitions toState allows. Subclasses load the
 * library in init and open a session in login; logout and dispose here undo those steps. State and
 * resources are shared fields, and toState throws on any transition it does not list, so calls
 * must follow the order init, login, logout, dispose.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.Common;

namespace com.evvirio.prosigner.mw.api
{
    public abstract class SignServerConnector : SignServerConnectorAPI
    {
        /// <summary>
        /// Starts at HSM_INIT; every change in this code goes through toState.
        /// </summary>
        protected Enums.STATE state = Enums.STATE.HSM_INIT;
        protected String tokenLabel = null;
        protected String slotLabel = null;
        protected Session session = null;
        protected Pkcs11 pkcs11Instance = null;
        protected Slot slot = null;

        /// <summary>
        /// Logs entry and the starting state, which is always HSM_INIT at this point.
        /// </summary>
        public SignServerConnector()
        {
             LoggerAccess.getLogger().log("@SignServerConnector");
             LoggerAccess.getLogger().log(Util.getStateString(state));
        }

        protected void showState() {
            LoggerAccess.getLogger().log(Util.getStateString(state));
        }

        /// <summary>
        /// Asking for the current state is accepted and changes nothing. The only legal moves are
        /// INIT and READY in both directions, INIT to ERROR and back, and READY and USER_LOGGEDIN
        /// in both directions. For example, USER_LOGGEDIN to INIT throws, so a logged-in connector
        /// must go through READY first.
        /// </summary>
        protected void toState(Enums.STATE toState) {
            if (state == toState)
                return;
            

            Boolean valid = false;
            valid = (state == Enums.STATE.HSM_INIT && toState == Enums.STATE.HSM_READY) ||
                    (state == Enums.STATE.HSM_READY && toState == Enums.STATE.HSM_INIT) ||
                    ((state == Enums.STATE.HSM_INIT && toState == Enums.STATE.HSM_ERROR)) ||
                    (state == Enums.STATE.HSM_ERROR &&  toState == Enums.STATE.HSM_INIT) ||
                    (state == Enums.STATE.HSM_READY &&  toState == Enums.STATE.HSM_USER_LOGGEDIN) ||
                    (state == Enums.STATE.HSM_USER_LOGGEDIN &&  toState == Enums.STATE.HSM_READY) ;
            if (valid){
                LoggerAccess.getLogger().log("STATE CHANGED: " + Util.getStateString(state) + "=>" + Util.getStateString(toState));
                state = toState;
            }
            else {
                throw new Exception("Unable to change state");
            }

        }

        /// <summary>
        /// The state check runs before any cleanup, so from HSM_USER_LOGGEDIN this throws and
        /// nothing is released. Each later step has its own catch, so one failure does not skip the
        /// next: session logout, then all sessions on the slot, then the library.
        /// </summary>
        public void dispose()
        {
            LoggerAccess.getLogger().log("@dispose");
            LoggerAccess.getLogger().log(Util.getStateString(state));
            
            toState(Enums.STATE.HSM_INIT);

            try
            {
                if (session != null)
                {
                    session.Logout();
                }
            }
            catch (Exception ex)
            {
                LoggerAccess.getLogger().log("Error on closing session, continue to execute...");
            }

            try
            {
                if (slot != null)
                {
                    slot.CloseAllSessions();
                }
            }
            catch (Exception ex)
            {
                LoggerAccess.getLogger().log("Error on closing slots, continue to execute...");
            }
            try
            {
                if (pkcs11Instance != null)
                {
                    pkcs11Instance.Dispose();
                }
            }
            catch (Exception ex)
            {
                LoggerAccess.getLogger().log("Error on closing PKCS11 instance, continue to execute...");
            }
        }


        /// <summary>
        /// State moves to HSM_READY before the token is told, so a token logout that fails is only
        /// logged and the state still reads READY. From HSM_ERROR the transition throws before the
        /// session is touched.
        /// </summary>
        public void logout()
        {
            LoggerAccess.getLogger().log("@logout");
            LoggerAccess.getLogger().log(Util.getStateString(state));

            toState(Enums.STATE.HSM_READY);

          
            try
            {
                if (session != null)
                {
                    session.Logout();
                }
                else
                {
                    toState(Enums.STATE.HSM_READY);
                }
            }
            catch (Exception ex)
            {
                LoggerAccess.getLogger().log("Error in session logout, continue normal execution");
            }
        }


        /// <summary>
        /// Subclasses supply login, library loading, the signer and the chain;
        /// UTIMACOSignServerConnector shows the call order they rely on.
        /// </summary>
        public abstract void login(String userName, String PIN);
        public abstract void init();
        public abstract IExternalSignature getRSASignature();
        public abstract ICollection<X509Certificate> getCertificateChain();
    }
}
