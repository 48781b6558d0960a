/*
 * Turns a connection state into a log label; StateToString only forwards to getStateString.
 */
namespace com.evvirio.prosigner.mw.api
{
    public class Util
    {
       public static string StateToString(Enums.STATE _state){
           return getStateString(_state);
        }

       public static string getStateString(Enums.STATE _state)
       {
           // Default for any value outside the four named states, which a ulong enum can still
           // hold.
           string retVal = "UNKNOWN STATE";

           if (_state == Enums.STATE.HSM_ERROR)
           {
               retVal = "HSM_ERROR";
           }
           else if (_state == Enums.STATE.HSM_INIT)
           {
               retVal = "HSM_INIT";
           }
           else if (_state == Enums.STATE.HSM_READY)
           {
               retVal = "HSM_READY";
           }
           else if (_state == Enums.STATE.HSM_USER_LOGGEDIN)
           {
               // Unlike the other three labels, this one drops the HSM_ prefix, so it differs from
               // the enum member name.
               retVal = "USER_LOGGEDIN";
           }

           return retVal;
       }
    }
}
