/*
 * Builds the HSM login string: USR_, then the slot ID as at least four uppercase hex digits, a
 * comma and the PIN; slot 10 with PIN 1234 gives USR_000A,1234.
 */
using System;
using Net.Pkcs11Interop.HighLevelAPI;

namespace com.evvirio.prosigner.mw.api
{
    public class HSMUtil
    {
        public static string missingValue = "Missing Value";

        public static string getLoginString(string userPIN, ulong slotID)
        {
            String hexID = "" + string.Format("{0:X4}", slotID);
            String retVal = "USR_" + hexID;        
            retVal += "," + userPIN;
            return retVal;
        }

    }
}
