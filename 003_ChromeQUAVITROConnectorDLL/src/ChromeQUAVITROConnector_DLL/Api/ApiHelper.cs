/*
 * Wraps a cloud signature REST API. It first gets an OAuth client-credentials token from the
 * identity host, then makes bearer-authenticated calls to list certificates, build a login URL,
 * get signature activation data and process a signature. The constructor picks the infrastructure,
 * from QUAVITROHelper or from an INFRA line in config.ini, and loads the hosts and credentials for
 * it from CPHelper. Each API method calls GetClientCredentials first, which caches the token in
 * ClientCredentials until just before it expires. Each call turns a null response, a transport
 * error, a body starting with ERR_ or a non-2xx status into an exception, logs it, puts its
 * message in the ref err string and returns a default result. GetListeCertificats uses a session
 * file to choose between reusing a stored session id and opening a WebView2 form; ProcessSignature
 * sends the hashes queued in the static HashesToSign list together with its own.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;
using RestSharp;
using CPDLL;
using Newtonsoft.Json;
using ChromeQUAVITROConnector;

namespace ChromeQUAVITROConnector_DLL.Api
{
    public class ApiHelper
    {
        /// <summary>
        /// Cached token, null until the first successful GetClientCredentials; it is reused while
        /// IsExpire() returns false, and its DateExpiration is set ten seconds before the server's
        /// expires_in.
        /// </summary>
        private TurboClientCredentials ClientCredentials;

        /// <summary>
        /// A relative file name, so every read, write and delete of the session file resolves
        /// against the process's current directory.
        /// </summary>
        public static string PATH_JETON_SESSION
        { 
            get
            {
                return "jsapi.txt";
            }
        }

        public EnumTypeUsage TypeUsage { get; set; }

        public EnumCSCConstructeur CSCConstructeur { get; set; }

        /// <summary>
        /// Static, so all ApiHelper instances share it: AddSignatureToProcess appends to it, and
        /// ProcessSignature appends its own hashes, sends the whole list and then empties it.
        /// </summary>
        public static List<string> HashesToSign { get; set; } = new List<string>();

        public string FQDN_API { get; set; }

        public string FQDN_ID { get; set; }

        /// <summary>
        /// Sent as client_id in the token request; like FQDN_CS it is set only by the constructor
        /// from CPHelper for the chosen infrastructure.
        /// </summary>
        private string FQDN_CLIENTID { get; set; }

        /// <summary>
        /// Sent as client_secret in the token request.
        /// </summary>
        private string FQDN_CS { get; set; }

        /// <summary>
        /// Returns "key=value" lines describing the resolved hosts and whether config.ini forced
        /// the infrastructure; if an exception occurs it is logged and the lines built so far are
        /// returned.
        /// </summary>
        public List<string> GetLogsInit()
        {
            List<string> list = new List<string>();
            try
            {
                list.Add("FQDN_ID=" + this.FQDN_ID);
                list.Add("FQDN_API=" + this.FQDN_API);
                list.Add(string.Format("IS_FORCAGE_INFRA_DEPUIS_CONFIG_INI={0}", this.IsForcageInfraInConfig));
            }
            catch (Exception exc)
            {
                LogQuavitro.MyLog.Error("GetLogsInit > Erreur > " + exc.Message + " " + exc.StackTrace);
            }
            return list;
        }

        /// <summary>
        /// True only when config.ini holds an INFRA line that parses to a value other than NONE.
        /// </summary>
        public bool IsForcageInfraInConfig { get; set; }

        /// <summary>
        /// Filled by GetListeCertificats from the session file, whether or not that file is later
        /// judged usable, and then passed to GetListeCertificatsFromIdJeton.
        /// </summary>
        public string IdJeton { get; set; } = string.Empty;

        /// <summary>
        /// Appel de l'API GetSignatureActivationData
        /// </summary>
        /// <param name="IdJeton">Jeton de session</param>
        /// <param name="strX509Cert">Certificat X509 au format base64</param>
        /// <param name="HashesToSign">Tableau d'empreintes au format hexa de la signature</param>
        /// <param name="err">Message d'erreur</param>
        /// <returns>Résultat de l'API</returns>
        public CscActivationDataResult GetSignatureActivationData(string IdJeton, string strX509Cert, CSCInFromTurboSign cscInputAChiffrer, string[] HashesToSign, ref string err)
        {
            // This empty object is returned when any step fails, so callers must look at err
            // rather than test for null.
            CscActivationDataResult cscResultat = new CscActivationDataResult();

            try
            {
                err = string.Empty;
                
                // Its boolean result is not checked here; the request below uses whatever token
                // ClientCredentials holds at that point.
                GetClientCredentials(ref err);

                RestClient client = new RestClient(string.Format("https://{0}/CSC/GetSignatureActivationData", this.FQDN_API));
                client.Timeout = 60000;

                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");

                // cscInputAChiffrer is serialized on its own and nested as a JSON string inside
                // the outer body, so the server receives fromTurboSign as text that holds escaped
                // JSON, not as an object.
                string jsonAsString = JsonConvert.SerializeObject(new GetSignatureActivationDataInput
                {
                    Constructeur = CSCConstructeur.ToString(),
                    fromTurboSign = JsonConvert.SerializeObject(cscInputAChiffrer),
                    HashesToSign = HashesToSign,
                    IdJeton = IdJeton,
                    X509Cert = strX509Cert
                });
                request.AddParameter("application/json", jsonAsString, ParameterType.RequestBody);
                request.AddHeader("Authorization", "Bearer " + ClientCredentials.access_token);
                IRestResponse response = client.Execute(request);

                // The status is read before the null test, and a null response maps to 0, so the
                // conversion itself cannot throw.
                int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                if (response == null)
                {
                    throw new Exception("ERR_00_NULL_RESPONSE_FROM_API");
                }

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                // A body starting with ERR_ counts as a failure even with a 2xx status, and the
                // whole body becomes the exception message.
                if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                {
                    throw new Exception(response.Content);
                }

                // Success means the decimal status code starts with "2": 200 and 204 pass, 404 and
                // 500 fail.
                if (!intcode.ToString().StartsWith("2"))
                {
                    string strError = response.Content;
                    // Builds messages such as "NotFound (404) Not Found [Content:...]", or ends
                    // with " NULL_CONTENT" when the body is empty.
                    throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                }

                cscResultat = JsonConvert.DeserializeObject<CscActivationDataResult>(response.Content);
                return cscResultat;
            }
            catch (Exception exc)
            {
                LogQuavitro.MyLog.Error("GetSignatureActivationData > Erreur > " + exc.Message + " " + exc.StackTrace);
                err = exc.Message;
            }

            return cscResultat;
        }

        /// <summary>
        /// Appel de l'API GetClientCredentials
        /// </summary>
        /// <param name="err">Message d'erreur</param>
        /// <returns>true=ok ; false=NOK></returns>
        public bool GetClientCredentials(ref string err)
        {
            // Stays false unless every step succeeds; on failure err holds the exception message.
            bool bContinue = false;

            try
            {
                // A cached token that has not expired short-circuits the whole request, so
                // repeated API calls cost at most one token request per token lifetime.
                if(ClientCredentials != null && !ClientCredentials.IsExpire())
                {
                    return true;
                }

                RestClient client = new RestClient(string.Format("https://{0}/connect/token", this.FQDN_ID));
                client.Timeout = 60000;

                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                // Uses the standard OAuth 2.0 client_credentials grant, with the fields sent
                // form-encoded as the Content-Type header declares.
                request.AddParameter("grant_type", "client_credentials");
                request.AddParameter("client_id", this.FQDN_CLIENTID);
                request.AddParameter("client_secret", this.FQDN_CS);

                IRestResponse response = client.Execute(request);

                int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                if (response == null)
                {
                    throw new Exception("ERR_00_NULL_RESPONSE_FROM_IDENTITY_SERVER");
                }

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                {
                    throw new Exception(response.Content);
                }

                if (!intcode.ToString().StartsWith("2"))
                {
                    string strError = response.Content;
                    throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                }

                string strResult = response.Content;
                // An empty body is rejected here before deserialization, in addition to the status
                // checks above.
                if (string.IsNullOrEmpty(strResult))
                    throw new Exception("ERR_00_NULL_RESPONSE");

                ClientCredentials = JsonConvert.DeserializeObject<TurboClientCredentials>(strResult);

                if (ClientCredentials == null)
                    throw new Exception(string.Format("ERR_01_DESERIALIZE_CLIENT_CREDENTIALS {0} > NULL_DESERIALIZE", ClientCredentials));

                if (string.IsNullOrEmpty(ClientCredentials.access_token))
                    throw new Exception(string.Format("ERR_02_EMPTY_ACCESS_TOKEN {0}", ClientCredentials));

                // Uses local time: a token issued at 10:00:00 with expires_in 3600 gets
                // DateExpiration 10:59:49, because one hour is added and then ten seconds
                // subtracted, so it is renewed shortly before the server rejects it.
                ClientCredentials.DateExpiration = DateTime.Now.AddSeconds(ClientCredentials.expires_in).AddSeconds(-10);
                bContinue = true;
            }
            catch (Exception exc)
            {
                err = exc.Message;
                LogQuavitro.MyLog.Error("GetClientCredentials > Erreur > " + exc.Message + " " + exc.StackTrace);
            }

            return bContinue;
        }

        /// <summary>
        /// Récupérer l'URL de connexion OAuth
        /// </summary>
        /// <param name="res">Objet de retour contenant les URLs à charger</param>
        /// <param name="err">Objet de retour en erreur</param>
        /// <returns></returns>
        public bool GetCloudSignatureUrlLoginOAuth(ref TurboGetCscUrlResult res, ref string err)
        {
            bool bContinue = false;
            try
            {
                err = string.Empty;

                GetClientCredentials(ref err);

                // The query always sends CodeChallenge=a and IsPromptLogin=true; the manufacturer
                // goes in as the enum member's name.
                RestClient client = new RestClient(string.Format("https://{0}/CSC/GetUrlLoginCSC?Constructeur={1}&CodeChallenge=a&IsPromptLogin=true", this.FQDN_API, this.CSCConstructeur));
                client.Timeout = 60000;

                RestRequest request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + ClientCredentials.access_token);

                IRestResponse response = client.Execute(request);

                int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                if (response == null)
                    throw new Exception("ERR_00_NULL_RESPONSE_FROM_API");

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                {
                    throw new Exception(response.Content);
                }

                if (!intcode.ToString().StartsWith("2"))
                {
                    string strError = response.Content;
                    throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                }

                string strResult = response.Content;                
                res = JsonConvert.DeserializeObject<TurboGetCscUrlResult>(strResult);

                // Only for Certinomis is the returned urlOAuth extended, first with an optional
                // login_hint and then with the PKCE challenge parameters.
                if (this.CSCConstructeur == EnumCSCConstructeur.Certinomis)
                {
                    //Récupérer le num téléphone si existant
                    string strNumeroTel = string.Empty;
                    string strCheminCompletFichierNumeroTel = ConfigCertinomis.CheminCompletFichierNumeroTel;
                    // NT.nkx is relative to the current directory; if it is absent, no login_hint
                    // is added.
                    if (File.Exists(strCheminCompletFichierNumeroTel))
                    {
                        // If decryption fails, the message is logged and stays in err, but the
                        // method still goes on and returns true.
                        strNumeroTel = ToolsNS.Tools.Decrypter(File.ReadAllText(strCheminCompletFichierNumeroTel), ref err);
                        if (!string.IsNullOrEmpty(err))
                        {
                            LogQuavitro.MyLog.Error("ERR_DECRYPT_NUMTEL > " + err);
                        }

                        if (!string.IsNullOrEmpty(strNumeroTel))
                        {
                            res.urlOAuth = res.urlOAuth + "&login_hint=" + strNumeroTel;
                        }
                    }

                    // Init runs before QUAVITROHelper.CodeChallenge is read into the URL;
                    // code_challenge_method=S256 tells the server that the challenge is SHA-256
                    // based.
                    PKCEHelper.Init();
                    res.urlOAuth = res.urlOAuth + "&code_challenge=" + QUAVITROHelper.CodeChallenge + "&code_challenge_method=S256";
                }
                
                bContinue = true;
            }
            catch (Exception exc)
            {
                err = exc.Message;
                LogQuavitro.MyLog.Error("GetListeCertificats > Erreur > " + exc.Message + " " + exc.StackTrace);
            }
            return bContinue;
        }

        /// <summary>
        /// Récupérer les certificats à partir du code d'authentification OAuth
        /// </summary>
        /// <param name="AuthCode">Code d'authentification OAuth</param>
        /// <param name="codeVerifier">CodeVerifier applicatif</param>
        /// <param name="err">Sortie en erreur</param>
        /// <returns></returns>
        public TurboGetCertsResult GetListeCertificatsFromAuthCode(string AuthCode, string codeVerifier, ref string err)
        {
            // This empty result is what callers receive on failure, with err set; on success it is
            // replaced by the deserialized response.
            TurboGetCertsResult cscResultat = new TurboGetCertsResult();

            try
            {
                err = string.Empty;

                GetClientCredentials(ref err);

                // AuthCode and codeVerifier are URL-encoded into the query string.
                RestClient client = new RestClient(string.Format("https://{0}/CSC/GetCertificatsFromAuthCode?Constructeur={1}&AuthCode={2}&CodeVerifier={3}",
                    this.FQDN_API, this.CSCConstructeur, System.Web.HttpUtility.UrlEncode(AuthCode), System.Web.HttpUtility.UrlEncode(codeVerifier)));
                client.Timeout = 60000;

                RestRequest request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + ClientCredentials.access_token);

                IRestResponse response = client.Execute(request);

                int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                if (response == null)
                {
                    throw new Exception("ERR_00_NULL_RESPONSE_FROM_API");
                }

                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                {
                    throw new Exception(response.Content);
                }

                if (!intcode.ToString().StartsWith("2"))
                {
                    string strError = response.Content;
                    throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                }

                cscResultat = JsonConvert.DeserializeObject<TurboGetCertsResult>(response.Content);                
            }
            catch (Exception exc)
            {
                err = exc.Message;
                LogQuavitro.MyLog.Error("GetListeCertificats > Erreur > " + exc.Message + " " + exc.StackTrace);
            }

            return cscResultat;
        }

        /// <summary>
        /// Liste les certificats disponibles
        /// </summary>
        /// <param name="IdJeton">Jeton de session</param>
        /// <param name="err">Message d'erreur en sortie</param>
        public TurboGetCertsResult GetListeCertificatsFromIdJeton(string IdJeton, ref string err)
        {
            // Called by GetListeCertificats to reuse a stored session id; that caller treats a
            // non-empty err, a null result or an empty IdJeton in the result as failure.
            TurboGetCertsResult cscResultat = new TurboGetCertsResult();

            try
            {
                err = string.Empty;
                
                GetClientCredentials(ref err);
                                
                    // The session id is placed into the query string as it is given.
                    RestClient client = new RestClient(string.Format("https://{0}/CSC/GetCertificatsFromIdJeton?Constructeur={1}&IdJeton={2}",
                        this.FQDN_API, this.CSCConstructeur, IdJeton));
                    client.Timeout = 60000;

                    RestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", "Bearer " + ClientCredentials.access_token);

                    IRestResponse response = client.Execute(request);

                    int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                    if (response == null)
                    {
                        throw new Exception("ERR_00_NULL_RESPONSE_FROM_API");
                    }

                    if (response.ErrorException != null)
                    {
                        throw response.ErrorException;
                    }

                    if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                    {
                        throw new Exception(response.Content);
                    }

                    if (!intcode.ToString().StartsWith("2"))
                    {
                        string strError = response.Content;
                        throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                    }

                    cscResultat = JsonConvert.DeserializeObject<TurboGetCertsResult>(response.Content);
                
            }
            catch (Exception exc)
            {
                err = exc.Message;
                LogQuavitro.MyLog.Error("GetListeCertificats > Erreur > " + exc.Message + " " + exc.StackTrace);
            }

            return cscResultat;
        }

        /// <summary>
        /// Appel de l'API ProcessSignature
        /// </summary>
        /// <param name="HashesToSign">Tableau de hahs au format hexa base64</param>
        /// <param name="SAD">Token SAD GetSignatureActivationData</param>
        /// <param name="IdJeton">Jeton de session</param>
        /// <param name="strX509Cert">Certificat X509 au format base64</param>
        /// <param name="err">Erreur</param>
        /// <returns></returns>
        public ProcessSignatureOutput ProcessSignature(string[] HashesToSign, string SAD, string IdJeton, string strX509Cert, ref string err)
        {
            // Returned unchanged, as an empty object, when any step fails.
            ProcessSignatureOutput ps = new ProcessSignatureOutput();

            try
            {
                // This pause runs before every signature call, whatever the manufacturer.
                System.Threading.Thread.Sleep(QUAVITROHelper.CERTINOMIS_TEMPO_MS);

                // Queued hashes come first: two queued through AddSignatureToProcess plus one
                // passed here sends three, in that order.
                ApiHelper.HashesToSign.AddRange(HashesToSign);

                err = string.Empty;
                
                GetClientCredentials(ref err);
                                
                    RestClient client = new RestClient(string.Format("https://{0}/CSC/ProcessSignature", this.FQDN_API));
                    client.Timeout = 60000;

                    RestRequest request = new RestRequest(Method.POST);
                    request.AddHeader("Content-Type", "application/json");

                    string jsonAsString = JsonConvert.SerializeObject(new ProcessSignatureInput
                    {
                        Constructeur = this.CSCConstructeur.ToString(),
                        SAD = SAD,
                        HashesToSign = ApiHelper.HashesToSign.ToArray(),
                        IdJeton = IdJeton,
                        X509Cert = strX509Cert
                    });

                    request.AddParameter("application/json", jsonAsString, ParameterType.RequestBody);
                    request.AddHeader("Authorization", "Bearer " + ClientCredentials.access_token);

                    IRestResponse response = client.Execute(request);

                    int intcode = Convert.ToInt32(response == null ? 0 : response.StatusCode);

                    if (response == null)
                    {
                        throw new Exception("ERR_00_NULL_RESPONSE_FROM_API");
                    }

                    if (response.ErrorException != null)
                    {
                        throw response.ErrorException;
                    }

                    if (!string.IsNullOrEmpty(response.Content) && response.Content.StartsWith("ERR_"))
                    {
                        throw new Exception(response.Content);
                    }

                    if (!intcode.ToString().StartsWith("2"))
                    {
                        string strError = response.Content;
                        throw new Exception(string.Format("{0} ({1}) {2}", response.StatusCode, intcode, response.StatusDescription) + (string.IsNullOrEmpty(strError) ? " NULL_CONTENT" : " [Content:" + response.Content + "]"));
                    }

                    ps = JsonConvert.DeserializeObject<ProcessSignatureOutput>(response.Content);
                
            }
            catch (Exception exc)
            {
                err = exc.Message;
                LogQuavitro.MyLog.Error("GetListeCertificats > Erreur > " + exc.Message + " " + exc.StackTrace);
            }
            finally
            {
                // The shared list is emptied whether the call succeeds or fails, so queued hashes
                // never carry over into the next call.
                ApiHelper.HashesToSign.Clear();
            }

            return ps;
        }

        /// <summary>
        /// Queues hashes in the static list for the next ProcessSignature call, on any instance.
        /// </summary>
        public void AddSignatureToProcess(string[] hashesToSign)
        {
            HashesToSign.AddRange(hashesToSign);
        }

        public void GetListeCertificats(bool forceAffichageWebView2)
        {
            // Log lines are collected here and written once in the finally block, as Error if an
            // exception escaped and as Info otherwise.
            List<string> logs = new List<string>();
            bool iserr = false;
            try
            {
                logs.Add("=======[API_ListerCertificats_Start]=======");

                ApiJetonSession apiJetonSession = new ApiJetonSession();

                // The checks below add up: a missing or unreadable file, a null session id, an
                // entry older than 180 seconds, a different manufacturer or the force flag each
                // set this flag, and none of them clears it.
                bool needOpenWebView = false;
                if (System.IO.File.Exists(PATH_JETON_SESSION))
                {
                    // Invalid JSON, like a file that deserializes to null, is handled below as no
                    // session.
                    try
                    {
                        apiJetonSession = JsonConvert.DeserializeObject<ApiJetonSession>(System.IO.File.ReadAllText(PATH_JETON_SESSION));
                    }
                    catch (JsonException)
                    {
                        apiJetonSession = null;
                    }
                }
                else
                {
                    logs.Add("PATH_JETON_SESSION_FILE_NOT_FOUND => NEEDS_TO_OPEN_WEBVIEW_00");
                    needOpenWebView = true;
                }

                if (apiJetonSession == null)
                {
                    logs.Add("API_JETON_SESSION_NULL => NEEDS_TO_OPEN_WEBVIEW_01");
                    needOpenWebView = true;
                }
                else
                {
                    // Both times are local: a file written at 10:00:00 and read at 10:03:00 gives
                    // 180 seconds, which is still accepted; at 10:03:01 the entry is rejected.
                    double deltaSecondes = (DateTime.Now - apiJetonSession.DateInsertion).TotalSeconds;
                    if (deltaSecondes > 180)
                    {
                        logs.Add(string.Format("API_JETON_SESSION_TO_OLD [DateInsertion:{0:dd/MM/yyyy HH:mm:ss}] [Now:{1:dd/MM/yyyy HH:mm:ss}] [deltaSecondes:{2}] => NEEDS_TO_OPEN_WEBVIEW_02",
                            apiJetonSession.DateInsertion, DateTime.Now, deltaSecondes));
                        needOpenWebView = true;
                    }
                }

                // The null-conditional covers both a null session object and a null id inside it.
                if (apiJetonSession?.IdJeton == null)
                {
                    logs.Add(string.Format("API_JETON_SESSION_NULL_ID_JETON [apiJetonSession.EnumCsc:{0}] [CSCConstructeur:{1}] => NEEDS_TO_OPEN_WEBVIEW_03",
                                            apiJetonSession == null ? null : (EnumCSCConstructeur?)apiJetonSession.EnumCsc,
                                            this.CSCConstructeur));
                    needOpenWebView = true;
                }

                if (apiJetonSession != null)
                {
                    this.IdJeton = apiJetonSession.IdJeton;
                }

                // A lifted comparison: when the session is null the left side is null, which never
                // equals a manufacturer value, so this branch is taken.
                if (apiJetonSession?.EnumCsc != this.CSCConstructeur)
                {
                    logs.Add(string.Format("API_JETON_SESSION_WRONG_CONSTRUCTEUR [apiJetonSession.EnumCsc:{0}] [CSCConstructeur:{1}] => NEEDS_TO_OPEN_WEBVIEW_04",
                                            apiJetonSession == null ? null : (EnumCSCConstructeur?)apiJetonSession.EnumCsc,
                                            this.CSCConstructeur));
                    needOpenWebView = true;
                }

                if (forceAffichageWebView2)
                {
                    logs.Add("FORCAGE_AFFICHAGE_WEBVIEW => NEEDS_TO_OPEN_WEBVIEW_05");
                    needOpenWebView = true;
                }

                if (needOpenWebView)
                {
                    // The file is removed before the form opens, so a rejected session cannot be
                    // picked up again; a later call finds no file unless UpdateFileJetonSession
                    // writes a new one.
                    DeleteJetonSession();
                    logs.Add("APPEL_WEBVIEW2_LISTAGE_CERTIFICATS_05");
                    using (FormWebView2 frm = new FormWebView2())
                    {
                        // Makes the form visible as it loads; ShowDialog then blocks this method
                        // until the form closes.
                        frm.Load += delegate (object sender, EventArgs e)
                        {
                            (sender as FormWebView2).Visible = true;
                        };
                        frm.ShowDialog();
                    }
                }
                else
                {
                    logs.Add("API_JETON_SESSION_FOUND Tentative récupération certificat depuis jeton session existant");
                    string error = string.Empty;
                    TurboGetCertsResult res = GetListeCertificatsFromIdJeton(this.IdJeton, ref error);
                    // Any failure of the reuse attempt falls back to the same delete-and-show-form
                    // path as the checks above.
                    if(!string.IsNullOrEmpty(error) || res== null || string.IsNullOrEmpty(res.IdJeton))
                    {
                        DeleteJetonSession();
                        logs.Add("GetListeCertificatsFromIdJeton > Erreur > " + error);
                        logs.Add("=> APPEL_WEBVIEW2_LISTAGE_CERTIFICATS_06");
                        using (FormWebView2 frm = new FormWebView2())
                        {
                            frm.Load += delegate (object sender, EventArgs e)
                            {
                                (sender as FormWebView2).Visible = true;
                            };
                            frm.ShowDialog();
                        }
                    }
                    else
                    {
                        // On success the results go to the shared
                        // QUAVITROHelper.CloudSignatureData, and the file is rewritten with the
                        // current time, which restarts the 180-second window.
                        QUAVITROHelper.CloudSignatureData.IdJeton = res.IdJeton;
                        QUAVITROHelper.CloudSignatureData.ListeCerts = res.Certs;
                        ApiHelper.UpdateFileJetonSession(this.CSCConstructeur, res.IdJeton);
                    }
                    LogQuavitro.MyLog.Info("GetListeCertificatsFromIdJeton [Result:" + JsonConvert.SerializeObject(res) + "] [err:" + error + "]");
                }   
            }
            catch (Exception exc)
            {
                iserr = true;
                logs.Add("Erreur > " + exc.Message + " " + exc.StackTrace);
            }
            finally
            {
                logs.Add("=======[API_ListerCertificats_End]=======");
                logs.Add("");
                string strLog = string.Join(Environment.NewLine, logs);
                if (iserr)
                    LogQuavitro.MyLog.Error(strLog);
                else
                    LogQuavitro.MyLog.Info(strLog);
            }
        }

        /// <summary>
        /// Supprimer le fichier jeton de session api
        /// </summary>
        private static void DeleteJetonSession()
        {
            // Failures are only logged; callers go on whether or not the file was removed.
            try
            {
                if (string.IsNullOrEmpty(PATH_JETON_SESSION))
                    return;

                if (!File.Exists(PATH_JETON_SESSION))
                    return;

                File.Delete(PATH_JETON_SESSION);
            }
            catch (Exception exc)
            {
                LogQuavitro.MyLog.Error("DeleteJetonSession [PATH_JETON_SESSION:" + PATH_JETON_SESSION + "] > " + exc.Message + " " + exc.StackTrace);
            }
        }

        /// <summary>
        /// Overwrites the session file with the manufacturer, the session id and the current local
        /// time that GetListeCertificats later checks for age.
        /// </summary>
        public static void UpdateFileJetonSession(EnumCSCConstructeur enumCSC, string IdJeton)
        {
            try
            {
                //Update du jeton en fichier
                ApiJetonSession apiJetonSession = new ApiJetonSession
                {
                    DateInsertion = DateTime.Now,
                    EnumCsc = enumCSC,
                    IdJeton = IdJeton
                };

                System.IO.File.WriteAllText(PATH_JETON_SESSION, JsonConvert.SerializeObject(apiJetonSession));
            }
            catch (Exception exc)
            {
                LogQuavitro.MyLog.Error(string.Format("UpdateFileJetonSession [enumCSC:{0}] [IdJeton:{1}] > {2} {3}", enumCSC, IdJeton, exc.Message, exc.StackTrace));
                // Unlike the other methods, this one rethrows after logging; in
                // GetListeCertificats that exception reaches its outer catch and the run is logged
                // as an error.
                throw;
            }
        }

        /// <summary>
        /// Méthode d'initialisation de la classe
        /// </summary>
        /// <param name="typeUsagePP">Enum EnumTypeUsage d'usage du composant</param>
        /// <param name="CSCConstructeurPP">Enum EnumCSCConstructeur Constructeur</param>
        public ApiHelper(EnumTypeUsage typeUsagePP, EnumCSCConstructeur CSCConstructeurPP)
        {
            //Forcage SSL
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            this.TypeUsage = typeUsagePP;
            this.CSCConstructeur = CSCConstructeurPP;


            // This is the default infrastructure, used unless config.ini overrides it.
            CPHelper.EnumInfra infra = QUAVITROHelper.InfraAPI;
            if (File.Exists("config.ini"))
            {
                // Every line starting with "INFRA=" is parsed, so the last valid one wins; the
                // prefix test is case-sensitive, so "infra=" is ignored.
                foreach (string line in File.ReadLines("config.ini"))
                {
                    if (line.StartsWith("INFRA="))
                    {
                        // For example "INFRA= prod " becomes "PROD" before parsing; Enum.TryParse
                        // also accepts a numeric string.
                        string infraStr = line.Replace("INFRA=", "").Trim().ToUpper();
                        // Read as Program reads it: NONE, like an unparsable value, keeps the infra
                        // Program chose and leaves IsForcageInfraInConfig false.
                        CPHelper.EnumInfra infraTemp = 0;
                        if (Enum.TryParse<CPHelper.EnumInfra>(infraStr, out infraTemp) && infraTemp != CPHelper.EnumInfra.NONE)
                        {
                            this.IsForcageInfraInConfig = true;
                            infra = infraTemp;
                        }
                    }
                }
            }

            // All four connection values come from the same infrastructure, so the hosts and the
            // credentials always match each other.
            this.FQDN_ID = CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_ID, infra);
            this.FQDN_API = CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_API, infra);
            this.FQDN_CLIENTID = CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CLIENTID, infra);
            this.FQDN_CS = CPHelper.GetValue(CPHelper.EnumTypeValue.FQDN_CS, infra);
        }

        /// <summary>
        /// CSC is an alias with the same value as CloudSignature, so the two compare equal.
        /// </summary>
        public enum EnumTypeUsage
        {
            None,
            CloudSignature,
            CSC = CloudSignature
        }

        /// <summary>
        /// NONE has the same value as None (0); for aliased values, Enum.ToString may return either
        /// name, and that name is what the API calls send as Constructeur.
        /// </summary>
        public enum EnumCSCConstructeur
        {
            None,
            CertEurope=1,
            Certinomis=2,
            NONE = None
        }

        /// <summary>
        /// Holds the relative file name of the encrypted phone number that
        /// GetCloudSignatureUrlLoginOAuth uses as a login hint for Certinomis.
        /// </summary>
        public class ConfigCertinomis
        {
            public static string CheminCompletFichierNumeroTel { get; } = "NT.nkx";
        }
    }
}
