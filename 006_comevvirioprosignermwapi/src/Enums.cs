/*
 * Holds the connection state enum whose legal transitions SignServerConnector.toState checks.
 */
namespace com.evvirio.prosigner.mw.api
{
    public class Enums
    {
        public enum STATE : ulong { 
            HSM_INIT = 0, 
            HSM_ERROR = 1, 
            HSM_READY = 2, 
            HSM_USER_LOGGEDIN = 3 
        }
    }
}
