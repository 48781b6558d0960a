/// <summary>
/// Tools throws ERR_17 as an exception message, so callers receive the code string itself in
/// Message.
/// </summary>
public static class MessagesRetour
{
    #region Messages d’erreur
    /// <summary>
    /// Erreur interne
    /// </summary>
    public static string ERR_01_INTERNE           { get { return "ERR_01_INTERNE"; } }

    /// <summary>
    /// Action inconnue
    /// </summary>
    public static string ERR_02_ACTION_UNKOWN = "ERR_02_ACTION_UNKOWN";

    /// <summary>
    /// Certificat non sélectionné
    /// </summary>
    public static string ERR_03_NO_CERTIFICATE_SELECTED = "ERR_03_NO_CERTIFICATE_SELECTED";

    /// <summary>
    /// Rien à signer
    /// </summary>
    public static string ERR_04_NOTHING_TO_SIGN = "ERR_04_NOTHING_TO_SIGN";

    /// <summary>
    /// Aucun/pas de certificat (a destination de ChromeHook)
    /// </summary>
    public static string ERR_05_CERTIFICATE_NOT_FOUND { get { return "ERR_05_CERTIFICATE_NOT_FOUND"; } }

    /// <summary>
    /// Pas de fichier de configuration (ini) trouvé ni de dossier 'General'
    /// </summary>
    public static string ERR_06_NO_DLL_CONFIGURED = "ERR_06_NO_DLL_CONFIGURED";

    /// <summary>
    /// Code pin incorrect
    /// </summary>
    public static string ERR_07_CODE_PIN_INCORRECT = "ERR_07_CODE_PIN_INCORRECT";

    /// <summary>
    /// Échec de la signature
    /// </summary>
    public static string ERR_08_SIGN_FAILED = "ERR_08_SIGN_FAILED";

    /// <summary>
    /// Le token n’est pas inséré ?
    /// </summary>
    public static string ERR_09_TOKEN_NON_INSERE = "ERR_09_TOKEN_NON_INSERE";
    
    /// <summary>
    /// Contenu 'HTML' absent (à destination de ChromeHook)
    /// </summary>
    public static string ERR_10_HTML_ABSENT = "ERR_10_HTML_ABSENT";

    /// <summary>
    /// L’action a été annulée par l’utilisateur (à destination de ChromeHook)
    /// </summary>
    public static string ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR = "ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR";

    /// <summary>
    /// Protocole inconnu
    /// </summary>
    public static string ERR_12_UNKNOWN_PROTOCOL = "ERR_12_UNKNOWN_PROTOCOL";

    public static string ERR_13_TIMEOUT_EXPIRED = "ERR_13_TIMEOUT_EXPIRED";

    public static string ERR_14_OS_NOT_SUPPORTED = "ERR_14_OS_NOT_SUPPORTED";

    public static string ERR_15_STORE_NOT_ACCESSIBLE = "ERR_15_STORE_NOT_ACCESSIBLE";

    public static string ERR_16_PROBLEM_GETTING_CERTIFICATES_FROM_STORE = "ERR_16_PROBLEM_GETTING_CERTIFICATES_FROM_STORE";

    public static string ERR_17_UNKNOWN_HASH_ALGORITHM = "ERR_17_UNKNOWN_HASH_ALGORITHM";

    public static string ERR_18_CLE_BLOQUEE = "ERR_18_CLE_BLOQUEE";

    public static string ERR_19_UPDATE_EXE_NECESSAIRE = "ERR_19_UPDATE_EXE_NECESSAIRE";

    public static string ERR_20_PIN_LOCKED = "ERR_20_PIN_LOCKED";

    public static string ERR_21_MISSING_PIN_CODE = "ERR_21_MISSING_PIN_CODE";

    #endregion

    /// <summary>
    /// Message d’infos : aucun code pin renseigné (à destination de ChromeHook)
    /// </summary>
    public static string INF_01_NO_CODE_PIN = "INF_01_NO_CODE_PIN";

    /// <summary>
    /// Informational code, kept apart from the error codes.
    /// </summary>
    public static string INF_02_NO_DLL_LISTED = "INF_02_NO_DLL_LISTED";

    #region Messages succès

    /// <summary>
    /// Success codes. Receivers tell them apart from errors by the OK prefix only.
    /// </summary>
    public static string OK_01_CONNEXION_EXE_REUSSIE = "OK_01_CONNEXION_EXE_REUSSIE";

    public static string OK_02_UPDATE_EN_COURS = "OK_02_UPDATE_EN_COURS";

    #endregion


}
