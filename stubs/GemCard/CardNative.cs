// Stand-in for GemCard's CardNative (the PC/SC card reader wrapper over winscard.dll): a device is not
// rebuilt here. The run says what is plugged in: GEMCARD_READER names the one reader (unset or empty:
// no reader), and GEMCARD_CARD=1 puts a card in it. Only the members EvdaRex calls.
using System;

namespace GemCard
{
    public enum SHARE
    {
        Exclusive = 1,
        Shared = 2,
        Direct = 3
    }

    public enum PROTOCOL
    {
        Undefined = 0,
        T0 = 1,
        T1 = 2,
        Raw = 4,
        T0orT1 = T0 | T1
    }

    public class CardNative
    {
        /// <summary>
        /// The names of the readers present; none gives an empty array.
        /// </summary>
        public string[] ListReaders()
        {
            string reader = Environment.GetEnvironmentVariable("GEMCARD_READER");
            return string.IsNullOrEmpty(reader) ? new string[0] : new[] { reader };
        }

        /// <summary>
        /// Connects to the card in the named reader; throws as SCardConnect fails when the reader is
        /// unknown or holds no card.
        /// </summary>
        public void Connect(string Reader, SHARE ShareMode, PROTOCOL PreferredProtocols)
        {
            if (Array.IndexOf(ListReaders(), Reader) < 0)
                throw new Exception("SCardConnect error: SCARD_E_UNKNOWN_READER");
            if (Environment.GetEnvironmentVariable("GEMCARD_CARD") != "1")
                throw new Exception("SCardConnect error: SCARD_W_REMOVED_CARD");
        }
    }
}
