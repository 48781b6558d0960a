using ChromeQUAVITROConnector_DLL.Api;
using LogQuavitro;
using System;
using uc = CPDLL;
using quavitro = ChromeQUAVITROConnector;
using ToolsNS;

namespace ChromeQUAVITROConnector_DLL
{
    public class CSCHelper
    {

        /// <summary>
        /// Returns false on any failure, with err set to the message plus stack trace. Needs the
        /// IdJeton stored by the login form and a fresh client credential.
        /// </summary>
        public static bool IsCodePinCorrect(string CodePin, quavitro.Cert cert, string[] HashesToSign, ref string err)
        {
            bool ret = false;
            try
            {
                ApiHelper Helper = new ApiHelper(ApiHelper.EnumTypeUsage.CloudSignature, quavitro.QUAVITROHelper.CloudSignatureData.Csc);
                
                err = string.Empty;
                Helper.GetClientCredentials(ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);
                
                // The PIN leaves this method only in encrypted form. CscChiffrer encrypts the bytes
                // its base64 input holds: the PIN's UTF-8 bytes, as CscDechiffrer gives them back.
                var eCodePin = uc.CPHelper.CscChiffrer(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(CodePin)), ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);
                
                // The request date and a 10-character random value go along with the encrypted
                // PIN.
                var cscInput = new CSCInFromTurboSign()
                {
                    CodePinChiffre = eCodePin,
                    DateDemande = DateTime.Now,
                    RandomValue = ToolsNS.Tools.RandomString(10)
                };



                var result = Helper.GetSignatureActivationData(quavitro.QUAVITROHelper.CloudSignatureData.IdJeton, cert.RawData, cscInput, HashesToSign, ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);

                // The SAD is stored in the shared signing data only when the PIN is accepted, so a
                // wrong PIN leaves any earlier SAD in place.
                ret = result.IsCodePinOK;
                if (ret)
                    quavitro.QUAVITROHelper.CloudSignatureData.SAD = result.SAD;
            }
            catch (Exception ex)
            {
                err = ex.Message + ex.StackTrace;
                MyLog.Error("IsCodePinCorrect > Erreur > " + ex.Message + " " + ex.StackTrace);

            }
            return ret;
        }

        /// <summary>
        /// Signs hashes (base64) with the chosen cloud certificate: they are queued, then sent by
        /// ProcessSignature with the session and the SAD of the PIN check. Returns the signatures
        /// (base64) in the same order; err is set when the service gives none.
        /// </summary>
        public static System.Collections.Generic.List<string> SignerHashes(string[] Hashes, ref string err)
        {
            var data = quavitro.QUAVITROHelper.CloudSignatureData;
            ApiHelper Helper = new ApiHelper(ApiHelper.EnumTypeUsage.CloudSignature, data.Csc);
            Helper.AddSignatureToProcess(Hashes);
            ProcessSignatureOutput ps = Helper.ProcessSignature(new string[0], data.SAD, data.IdJeton, quavitro.QUAVITROHelper.X509Cert, ref err);
            if (ps.HashAndSignatures == null)
                err = ps.ErreurFonctionnelle ?? ps.ErreurTechnique ?? "ERR_00_NO_SIGNATURE_FROM_API";
            return ps.HashAndSignatures?.ConvertAll(h => h.Signature) ?? new System.Collections.Generic.List<string>();
        }
    }
}
