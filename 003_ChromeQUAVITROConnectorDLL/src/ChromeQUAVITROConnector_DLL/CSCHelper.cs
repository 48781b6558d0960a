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
                
                // The PIN leaves this method only in encrypted form.
                var eCodePin = uc.CPHelper.CscChiffrer(CodePin, ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);
                
                // The request date and a 10-character random value go along with the encrypted
                // PIN.
                var p = new CSCInFromTurboSign()
                {
                    CodePinChiffre = eCodePin,
                    DateDemande = DateTime.Now,
                    RandomValue = ToolsNS.Tools.RandomString(10)
                };



                var result = Helper.GetSignatureActivationData(quavitro.QUAVITROHelper.CloudSignatureData.IdJeton, cert.RawData, p, HashesToSign, ref err);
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
    }
}
