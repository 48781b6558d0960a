/*
 * Describes a key by its type and priority and formats both as one label: the priority in at least
 * five uppercase hex digits, followed by PUB or PRV.
 */
using System;

namespace com.evvirio.prosigner.mw.api
{
    public class Key
    {
        public static string PUBLIC_KEY_STR = "PUB";
        public static string PRIVATE_KEY_STR = "PRV";
      
        private KEY_TYPE keyType = KEY_TYPE.PUBLIC_KEY;
        /// <summary>
        /// Public and writable, so getFormatedKeyString always reflects the current value.
        /// </summary>
        public UInt32 priority = 0;

        public Key(KEY_TYPE kt, UInt32 _priority) {
       
            keyType = kt;
            priority = _priority;
        }

        public KEY_TYPE getType()
        {
            return keyType;
        }

        public UInt32 getPriority()
        {
            return priority;
        }

        public Boolean isPublic()
        {
            return keyType == KEY_TYPE.PUBLIC_KEY;
        }

        public Boolean isPrivate()
        {
            return keyType == KEY_TYPE.PRIVATE_KEY;
        }

        public string getKeyString()
        {
            if (isPrivate())
            {
                return PRIVATE_KEY_STR;
            }
            return PUBLIC_KEY_STR;
        }

        public String getFormatedKeyString(){
            // A private key with priority 26 gives 0001APRV; a priority above 0xFFFFF makes the
            // hex part longer than five digits.
            String hexPriority = ""+string.Format("{0:X5}", priority);
            return hexPriority + getKeyString();
        
        }

    }
}
