/*
 * Shows an embedded browser where the user signs in at the signing provider, and turns the result
 * into a session token id and a certificate list. The constructor uses the static ApiHelper to get
 * client credentials and then the provider's OAuth URL, while the WebView2 engine starts in the
 * background. When the engine is ready, a request filter is set up and the browser goes to that
 * URL. Each navigation is checked for a redirect to a fixed host that carries an authorization
 * code. That code and the PKCE verifier are exchanged for the token id and certificates, which are
 * stored in the shared CloudSignatureData before the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

using LogQuavitro;

using Microsoft.Web.WebView2.Core;
using ChromeQUAVITROConnector_DLL.Api;

using quavitro = ChromeQUAVITROConnector;
using ToolsNS;

namespace ChromeQUAVITROConnector_DLL
{
    public class FormWebView2 : Form
    {
        /// <summary>
        /// Static because the static request handler reads its CSCConstructeur; each new form
        /// replaces the instance.
        /// </summary>
        private static ApiHelper Helper { get; set; }

        private string Step { get; set; } = string.Empty;

        private string UrlOAuth { get; set; } = string.Empty;
        private string AuthCode { get; set; } = string.Empty;

        private IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView21;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblP;

        /// <summary>
        /// Both server calls run synchronously before the form is shown; any failure is logged and
        /// rethrown, so no form reaches the caller.
        /// </summary>
        public FormWebView2()
        {

            

            try
            {
                InitializeComponent();
                Application.EnableVisualStyles();
                // Not awaited: the engine starts while the calls below run, and
                // webView21_CoreWebView2InitializationCompleted does the navigation once it is
                // ready.
                webView21.EnsureCoreWebView2Async(null);
                
                MajStep("Appel serveur Identité");
                Helper = new ApiHelper(ApiHelper.EnumTypeUsage.CloudSignature, quavitro.QUAVITROHelper.CloudSignatureData.Csc);


                string err = string.Empty;
                Helper.GetClientCredentials(ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);
                                

                MajStep("Récupération des informations liées au constructeur...");
                
                err = string.Empty;
                TurboGetCscUrlResult turboGetCscUrlResult = new TurboGetCscUrlResult();
                Helper.GetCloudSignatureUrlLoginOAuth(ref turboGetCscUrlResult, ref err);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception(err);

                // Copied to the shared data so it is still available after this form closes.
                quavitro.QUAVITROHelper.CloudSignatureData.IsCodePinRequis = turboGetCscUrlResult.IsCodePinrequis;

                UrlOAuth = turboGetCscUrlResult.urlOAuth;
                // The browser handler waits for this URL, so an answer without one ends here.
                if (string.IsNullOrEmpty(UrlOAuth))
                    throw new Exception("ERR_00_NULL_URL_OAUTH");



            }
            catch (Exception ex)
            {
                MyLog.Error("FormWebView2 > Erreur > " + ex.Message + " " + ex.StackTrace);
                throw;
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Only the constructor tested here has its sign-in post inspected; requests for other
            // providers pass through untouched.
            if (Helper.CSCConstructeur == ApiHelper.EnumCSCConstructeur.Certinomis)
                Certinomis_BackupNumTel(e);
        }

        private static void Certinomis_BackupNumTel(CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                if (Helper.CSCConstructeur != ApiHelper.EnumCSCConstructeur.Certinomis)
                    return;

                if (e == null)
                    return;

                string body = null;

                // A request with no body stops here.
                Stream s = e.Request.Content;
                if (s == null)
                    return;

                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    ms.Position = 0;
                    body = Encoding.UTF8.GetString(ms.ToArray());
                }


                // Only a posted form that mentions username is parsed.
                if (string.IsNullOrEmpty(body) || !body.Contains("username"))
                    return;

                string numtel = string.Empty;
                // Parses the url-encoded form: for a body "username=abc&password=x", the first
                // token splits into "username" and "abc", so numtel is "abc"; the value is kept as
                // sent, without URL decoding.
                string[] tokens = body.Split('&');

                foreach (string token in tokens)
                {
                    string[] keyValue = token.Split('=');
                    if (keyValue[0].Equals("username") && !string.IsNullOrEmpty(keyValue[1]))
                    {
                        numtel = keyValue[1];
                        break;
                    }
                }

                if (string.IsNullOrEmpty(numtel))
                    return;

                string err = string.Empty;

                // The value is encrypted with Tools.Crypter and overwrites the configured file; an
                // error here is only logged, so the sign-in goes on.
                File.WriteAllText(ApiHelper.ConfigCertinomis.CheminCompletFichierNumeroTel, ToolsNS.Tools.Crypter(numtel, ref err));
                if (!string.IsNullOrEmpty(err))
                    throw new Exception("ERR_BACKUP " + err);

            }

            catch (Exception ex)
            {
                MyLog.Error("BackupNumTel > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void MajStep(string step)
        {
            Step = step;
            lblP.Text = Step + "...";
        }

        private void webView21_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Without a browser engine (e.g. the WebView2 runtime missing) there is no page to show:
            // the error is logged and the form closes.
            if (!e.IsSuccess)
            {
                MyLog.Error("webView21_CoreWebView2InitializationCompleted > Erreur > " + e.InitializationException?.Message);
                Close();
                return;
            }

            // Polls every 500 ms until the constructor has stored the OAuth URL.
            while (string.IsNullOrEmpty(UrlOAuth))
                Thread.Sleep(500);

            // Matches the provider's authentication step on any scheme and host, so the request
            // handler sees the sign-in post.
            string pattern = "*://*login-actions/authenticate*";
            webView21.CoreWebView2.AddWebResourceRequestedFilter(pattern, CoreWebView2WebResourceContext.All);
            webView21.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

            lblP.Text = "Veuillez suivre les instructions de la page de votre fournisseur";
            webView21.CoreWebView2.Navigate(UrlOAuth);
        }


        private void webView21_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                Microsoft.Web.WebView2.WinForms.WebView2 webView = (Microsoft.Web.WebView2.WinForms.WebView2)sender;
                var cookieManager = webView.CoreWebView2.CookieManager;

                // Every navigation passes through here, but only one to the fixed redirect host
                // with a code query value ends the sign-in; all others are ignored.
                var uri = new Uri(e.Uri);
                var query = HttpUtility.ParseQueryString(uri.Query);

                var code = query.Get("code");

                if (!string.IsNullOrEmpty(code) && uri.Host.Equals("extensions.torreto.example"))
                {

                    MajStep("Récupération des certificats");

                    AuthCode = code;
                    
                    string err = string.Empty;
                    // The verifier must be the one whose challenge PKCEHelper.Init made, or the
                    // PKCE check on the code fails.
                    var retturboGetCertsResult = Helper.GetListeCertificatsFromAuthCode(AuthCode, quavitro.QUAVITROHelper.CodeVerifier, ref err);
                    if (!string.IsNullOrEmpty(err))
                        throw new Exception(err);

                    quavitro.QUAVITROHelper.CloudSignatureData.IdJeton = retturboGetCertsResult.IdJeton;
                    quavitro.QUAVITROHelper.CloudSignatureData.ListeCerts = retturboGetCertsResult.Certs;

                    // Records the token id together with its constructor in the session file.
                    ApiHelper.UpdateFileJetonSession(Helper.CSCConstructeur, retturboGetCertsResult.IdJeton);
                    

                    // Closing here is the normal end; on error the form stays open and the error
                    // is only logged.
                    Close();
                }
            }
            catch (Exception ex)
            {
                MyLog.Error("webView21_NavigationStarting > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
        }

        async private static Task GetCookiesFromCookieManager(CoreWebView2CookieManager cookieManager)
        {
            try
            {
                List<CoreWebView2Cookie> cookieList = await cookieManager.GetCookiesAsync(null);

                foreach (var cookie in cookieList)
                {
                    string name = cookie.Name;
                    string value = cookie.Value;
                    string domain = cookie.Domain;
                    string path = cookie.Path;
                }
            }
            catch (Exception ex)
            {
                MyLog.Error("GetCookiesFromCookieManager > Erreur > " + ex.Message + " " + ex.StackTrace);

            }
        }

        private void lblP_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a marquee bar and a status label sit above a browser that fills the
        /// rest, and the two WebView2 event hookups here drive the whole flow.
        /// </summary>
        private void InitializeComponent()
        {
            this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblP = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
            this.SuspendLayout();
            // 
            // webView21
            // 
            this.webView21.AllowExternalDrop = true;
            this.webView21.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webView21.CreationProperties = null;
            this.webView21.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView21.Location = new System.Drawing.Point(0, 29);
            this.webView21.Name = "webView21";
            this.webView21.Size = new System.Drawing.Size(984, 720);
            this.webView21.TabIndex = 0;
            this.webView21.ZoomFactor = 1D;
            this.webView21.CoreWebView2InitializationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(this.webView21_CoreWebView2InitializationCompleted);
            this.webView21.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webView21_NavigationStarting);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 9);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(32, 14);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // lblP
            // 
            this.lblP.Location = new System.Drawing.Point(50, 9);
            this.lblP.Name = "lblP";
            this.lblP.Size = new System.Drawing.Size(907, 17);
            this.lblP.TabIndex = 2;
            this.lblP.Text = "lblP";
            this.lblP.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblP.Click += new System.EventHandler(this.lblP_Click);
            // 
            // FormWebView2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 761);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.webView21);
            this.Controls.Add(this.lblP);
            this.Name = "FormWebView2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Authentification sur votre portail";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
