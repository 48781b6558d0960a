/*
 * Two identical hash enums; SLGRSASignature takes HashAlgorithm and HSMRSASignature takes
 * HashAlgorithm2.
 */
namespace com.evvirio.prosigner.mw.api
{
    public enum HashAlgorithm : int
    {
        SHA1 = 0,
        SHA256 = 1,
        SHA384 = 2,
        SHA512 = 3

    }

    public enum HashAlgorithm2 : int
    {
        SHA1 = 0,
        SHA256 = 1,
        SHA384 = 2,
        SHA512 = 3

    }
}
