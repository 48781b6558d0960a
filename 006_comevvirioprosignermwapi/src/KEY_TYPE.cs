/*
 * Distinguishes public from private keys for Key, which prints them as PUB and PRV.
 */
namespace com.evvirio.prosigner.mw.api
{
    public enum KEY_TYPE : int
    {
        PUBLIC_KEY = 0,
        PRIVATE_KEY = 1

    }
}
