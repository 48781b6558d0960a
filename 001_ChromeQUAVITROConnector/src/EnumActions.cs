/*
 * Names the actions the connector can be asked to carry out: version queries, certificate listing,
 * PIN, mode and DLL settings, several kinds of signing, validation and update. None is the default
 * zero value.
 */
namespace ChromeQUAVITROConnector
{
	public enum EnumActions
	{
		None,
		GetVersion,
		GetJsonListeCertificats,
		GetNbTentativesRestantes,
		GetMode,
		SetMode,
		SetDLL,
		GetDLL,
		TesterConnexion,
		ListerCertificatsCAPI,
		SetCodePin,
		SetCertificat,
		GetCertificat,
		GetCodePin,
		Signer,
		SignerPKCS11,
		SignerFichier,
		SignerFichiers,
		AuthentifierUtilisateur,
		ValidationCyber,
		ValidationIxbetro,
		UpdateApp,
		SignerHash,
		ShowAPropos,
		SignWithoutPopup,
		GetVersionExecutable
	}
}
