/*
 * Data shapes exchanged with the cloud signing service. GetSignatureActivationDataInput and
 * ProcessSignatureInput both carry the constructor, session token id, certificate and hashes to
 * sign. The SAD returned in CscActivationDataResult after a correct PIN is what
 * ProcessSignatureInput sends back. ApiJetonSession records a session token with its constructor
 * and insertion time.
 */
using System;
using System.Collections.Generic;

namespace ChromeQUAVITROConnector_DLL.Api
{
    public class ApiJetonSession
    {
        public DateTime DateInsertion { get; set; } = DateTime.MinValue;
        
        public string IdJeton { get; set; } = string.Empty;

        public ApiHelper.EnumCSCConstructeur EnumCsc { get; set; }

    }

    public class GetSignatureActivationDataInput
    {
        public string Constructeur { get; set; }
        public string IdJeton { get; set; }
        public string fromTurboSign { get; set; }
        public string X509Cert { get; set; }
        public string[] HashesToSign { get; set; }
    }

    public class CscActivationDataResult
    {
        public bool IsCodePinOK { get; set; }
        public string SAD {get;set;} = string.Empty;

    }

    
    /// <summary>
    /// Built for each PIN check with the encrypted PIN, the current time and a fresh 10-character
    /// random string.
    /// </summary>
    public class CSCInFromTurboSign
    {
        public string CodePinChiffre { get; set; } = string.Empty;
        public DateTime DateDemande { get; set; }
        public string RandomValue { get; set; }

    }



    public class ProcessSignatureInput
    {
        public string Constructeur { get; set; }
        public string IdJeton { get; set; }
        public string SAD { get; set; }
        public string X509Cert { get; set; }
        public string[] HashesToSign { get; set; }
    }


    public class ProcessSignatureOutput
    {
        public List<CSCHashAndSignature> HashAndSignatures { get; set; }
        public string ErreurFonctionnelle { get; set; }
        public string ErreurTechnique { get; set; }
    }

    public class CSCHashAndSignature
    {
        public string Hash { get; set; } = string.Empty;
        public string Signature { get; set; } = string.Empty;
    }

}
