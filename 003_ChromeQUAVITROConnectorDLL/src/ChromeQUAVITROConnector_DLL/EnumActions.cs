/*
 * Defines 25 action codes with explicit consecutive values, from None = 0 to SignWithoutPopup =
 * 24. Because every value is written out, reordering the members changes no number, but
 * renumbering one changes what that integer means wherever it is stored or exchanged.
 */
namespace ChromeQUAVITROConnector_DLL
{
    public enum EnumActions
    {
        None = 0,
        GetVersion = 1,
        GetJsonListeCertificats = 2,
        GetNbTentativesRestantes = 3,
        GetMode = 4,
        SetMode = 5,
        SetDLL = 6,
        GetDLL = 7,
        TesterConnexion = 8,
        ListerCertificatsCAPI = 9,
        SetCodePin = 10,
        SetCertificat = 11,
        GetCertificat = 12,
        GetCodePin = 13,
        Signer = 14,
        SignerPKCS11 = 15,
        SignerFichier = 16,
        SignerFichiers = 17,
        AuthentifierUtilisateur = 18,
        ValidationCyber = 19,
        ValidationIxbetro = 20,
        UpdateApp = 21,
        SignerHash = 22,
        ShowAPropos = 23,
        SignWithoutPopup = 24,
    }
}
