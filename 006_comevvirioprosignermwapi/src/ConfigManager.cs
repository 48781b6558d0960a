/*
 * Maps a numeric configuration ID to a setting; only PKCS11_LIB_PATH is known, and any other ID
 * yields null.
 */
namespace com.evvirio.prosigner.mw.api
{
    public class ConfigManager
    {
        public static int PKCS11_LIB_PATH = 0;

       public static string getConfigValue(int configID){
          if (configID == PKCS11_LIB_PATH)
          {
              return "C:\\Program Files\\Utimaco\\CryptoServer\\Lib\\cs_pkcs11_R2.dll";
          }
          return null;
        }
    }
}
