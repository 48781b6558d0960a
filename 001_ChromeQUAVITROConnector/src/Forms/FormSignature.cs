/*
 * Shows Base64 HTML from QUAVITROHelper for review and produces a signature response left in
 * QUAVITROHelper.SigValue, reporting the outcome through Tag, DialogResult and
 * QUAVITROHelper.Statut. The constructor puts one renderer in panel1. Load fills it and sets the
 * window text, the button styling and the certificate labels chosen by ModeAuth; in ITCE mode it
 * also fills the certificate combo, whose selection writes QUAVITROHelper.X509Cert. Signer either
 * builds a FIDO or CYBER attestation at once, or finds the selected certificate and starts
 * bgwSign, possibly after the PIN page. DoWork returns a coded string that RunWorkerCompleted
 * routes by prefix; while it runs, FormClosing cancels and most handlers return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using ToolsNS;
using TheArtOfDev.HtmlRenderer.WinForms;
using System.Diagnostics;
using ChromeQUAVITROConnector_DLL;

namespace ChromeQUAVITROConnector.Forms
{
    public partial class FormSignature : Form
    {
        #region "Méthodes"

        /// <summary>
        /// Static, so every FormSignature in the process shares it. It starts true and only the
        /// finally block of Load sets it, to false. While it is true,
        /// chkDisplayDetails_CheckedChanged switches the visible page but does not write
        /// SHOW_DETAILS, so the checkbox changes Load makes are not saved back to the ini file.
        /// </summary>
        private static bool isLoading = true;
        private Point _start_point = new Point(0, 0);

        /// <summary>
        /// Builds the designer controls, then places exactly one HTML renderer in panel1: an
        /// HtmlPanel when ForcerAffichageMac is "True" or the platform is not Windows, otherwise a
        /// WebBrowser. Load writes the HTML into whichever field is created here, using the same
        /// two tests, so both places must stay in step. Any exception is only logged and the form
        /// is still constructed.
        /// </summary>
        public FormSignature()
        {
            try
            {
                InitializeComponent();

                Application.EnableVisualStyles();
                // The designer leaves this checkbox checked, so unchecking it here raises
                // CheckedChanged, which selects tabControl2 page 0, the plain view. Only Load
                // decides later whether the checkbox is shown and checked.
                this.chkDisplayDetails.Visible = false;
                this.chkDisplayDetails.Checked = false;
                // on rend la fenêtre visible
                if (this.WindowState == FormWindowState.Minimized)
                    this.WindowState = FormWindowState.Normal;
                this.Activate();

                // The comparison ignores case, so "true" or "TRUE" also force the HtmlPanel; any
                // other value falls through to the platform test.
                if (QUAVITROHelper.ForcerAffichageMac.Equals("True", StringComparison.InvariantCultureIgnoreCase))
                {
                    LogHelper.Info("FORCAGE AFFICHAGE MAC");
                    this.htmlPanelWinform = new HtmlPanel()
                    {
                        Text = "",
                        Dock = DockStyle.Fill,
                        VerticalScroll = { Visible = true }
                    };
                    this.panel1.Controls.Add(htmlPanelWinform);
                }
                else
                {
                    LogHelper.Info("PAS DE FORCAGE AFFICHAGE MAC : QUAVITROHelper.ForcerAffichageMac = " + QUAVITROHelper.ForcerAffichageMac);
                    if (PlatformHelper.RunningPlatform() == Platform.Windows)
                    {
                        // Drop, the browser context menu and its keyboard shortcuts are disabled,
                        // so the page cannot be replaced by dragging a file onto it or driven
                        // through browser shortcuts.
                        webBrowser1 = new WebBrowser()
                        {
                            AllowWebBrowserDrop = false,
                            Dock = DockStyle.Fill,
                            IsWebBrowserContextMenuEnabled = false,
                            WebBrowserShortcutsEnabled = false
                        };

                        // Each completed load of DocumentText runs the handler below, which hides
                        // the body scrollbars.
                        webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser1_DocumentCompleted);

                        this.panel1.Controls.Add(this.webBrowser1);
                    }
                    else
                    {
                        this.htmlPanelWinform = new HtmlPanel()
                        {
                            Text = "",
                            Dock = DockStyle.Fill,
                            VerticalScroll = { Visible = true }
                        };
                        this.panel1.Controls.Add(htmlPanelWinform);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("FormSignature > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs after each load of webBrowser1, including the one started by setting DocumentText
        /// in Load. Assigning Style replaces the body's whole inline style, so any style attribute
        /// the HTML put on body is dropped in favour of overflow:hidden.
        /// </summary>
        void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser1.Document.Body.Style = "overflow:hidden";
        }

        /// <summary>
        /// The order of steps matters. The ITCE combo must be filled before the labels are built,
        /// the renderer created by the constructor must exist before the HTML is assigned, and the
        /// details panel comes last. Any exception lands in the catch, which stores its message in
        /// Tag, sets Statut to KO and sets DialogResult to Cancel, ending a dialog opened with
        /// ShowDialog. FormClosing then keeps that Tag because it is not null.
        /// </summary>
        private void FormSignature_Load(object sender, EventArgs e)
        {
            try
            {
                // This must stay ahead of the ModeAuth switch below. In ITCE mode, filling the
                // combo is what sets QUAVITROHelper.X509Cert, and the certificate labels are built from
                // it. RemplirComboBoxSignature reports failure only through its return value and
                // Statut, so Load carries on with an empty combo.
                if (QUAVITROHelper.isItce == true)
                {
                    this.cboListeCertificats.Visible = true;
                    this.lblVeuillezSelectionner.Visible = true;
                    RemplirComboBoxSignature();
                }

                // The details checkbox appears only when a detailed HTML exists and differs, as a
                // string, from the plain one. The same test decides below whether AddPanelDetails
                // runs, so both follow one condition.
                if (!string.IsNullOrEmpty(QUAVITROHelper.DataHtmlB64WithDetails) && !QUAVITROHelper.DataHtmlB64WithDetails.Equals(QUAVITROHelper.DataHtmlB64))
                {
                    this.chkDisplayDetails.Visible = true;
                }

                // SHOW_DETAILS defaults to "False" when it is missing. Checking the box raises
                // CheckedChanged, which selects the details page; isLoading is still true for the
                // first form, so the stored value is not rewritten.
                if (Tools.TransformeCBool(IniFile.LireIni("SHOW_DETAILS", "False")) == true && chkDisplayDetails.Visible == true)
                {
                    this.chkDisplayDetails.Checked = true;
                }

                // Hides the tab headers of tabControl1 (flat buttons one pixel high with fixed
                // sizing), so its pages change only through SelectedIndex in code: 0 is the review
                // page and 1 is the PIN page.
                this.tabControl1.Appearance = TabAppearance.FlatButtons;
                this.tabControl1.ItemSize = new Size(0, 1);
                this.tabControl1.SizeMode = TabSizeMode.Fixed;

                // Default texts. The title is assigned again by the HTML branch further down, and
                // the button labels may be replaced by LabelBoutons.
                this.Text = "Veuillez lire attentivement le texte suivant avant de le signer :";
                this.btnSigner.Text = "Signer";
                this.btnQuitter.Text = "Annuler";
                // This checkbox stays hidden, because the designer sets Visible to false; Load
                // only clears its checked state.
                chkConditionsGenerales.Checked = false;

                // Width and height arrive as strings. Convert.ToInt32 throws on a non-numeric
                // value, which sends Load to its catch and cancels the dialog. An empty or null
                // setting keeps the designer size.
                if (!string.IsNullOrEmpty(QUAVITROHelper.LargeurFenetre))
                {
                    this.Width = Convert.ToInt32(QUAVITROHelper.LargeurFenetre);
                }

                if (!string.IsNullOrEmpty(QUAVITROHelper.HauteurFenetre))
                {
                    this.Height = Convert.ToInt32(QUAVITROHelper.HauteurFenetre);
                }

                if (!string.IsNullOrEmpty(QUAVITROHelper.TitreFenetre))
                {
                    this.Text = QUAVITROHelper.TitreFenetre;
                }
                

                // LabelBoutons holds the sign label and the cancel label separated by ';'. For
                // example, "Valider;Fermer" puts Valider on btnSigner and Fermer on btnQuitter.
                // Without a ';' the array has one element, split[1] throws and Load ends in its
                // catch; any parts after the second are ignored.
                if (!string.IsNullOrEmpty(QUAVITROHelper.LabelBoutons))
                {
                    string[] split = QUAVITROHelper.LabelBoutons.Split(';');
                    this.btnSigner.Text = split[0];
                    this.btnQuitter.Text = split[1];
                }

                if (!string.IsNullOrEmpty(QUAVITROHelper.CouleurBoutons))
                {
                    // ColorConverter reads "#RRGGBB", so a bare "1A2B3C" becomes "#1A2B3C". The
                    // prefixed value is written back to QUAVITROHelper.
                    if (!QUAVITROHelper.CouleurBoutons.StartsWith("#"))
                        QUAVITROHelper.CouleurBoutons = "#" + QUAVITROHelper.CouleurBoutons;
                    
                    // An unparseable colour throws here and ends Load in its catch. The colour
                    // goes to both main buttons and to the OK button of the PIN page.
                    Color color = (Color)(new ColorConverter().ConvertFromString(QUAVITROHelper.CouleurBoutons));
                    this.btnSigner.BackColor = color;
                    this.btnQuitter.BackColor = color;
                    this.PKCS11_btnOK.BackColor = color;
                }

                // Handled like CouleurBoutons: a missing '#' is prefixed and written back to
                // QUAVITROHelper, and the result sets the text colour of the same three buttons.
                if (!string.IsNullOrEmpty(QUAVITROHelper.CouleurTexteBoutons))
                {
                    if (!QUAVITROHelper.CouleurTexteBoutons.StartsWith("#")) {
                        QUAVITROHelper.CouleurTexteBoutons = "#" + QUAVITROHelper.CouleurTexteBoutons;
                    }

                        Color couleurTexte = (Color)(new ColorConverter().ConvertFromString(QUAVITROHelper.CouleurTexteBoutons));
                    this.btnSigner.ForeColor = couleurTexte;
                    this.btnQuitter.ForeColor = couleurTexte;
                    this.PKCS11_btnOK.ForeColor = couleurTexte;
                }
                // The two-character sequence backslash-n is removed from the Base64 text, the rest
                // is decoded to bytes, read as UTF-8 and passed through Tools.SanitizeHtml.
                // Invalid Base64 throws FormatException and a null DataHtmlB64 fails at Replace;
                // either way Load ends in its catch.
                string data = Tools.SanitizeHtml(Encoding.UTF8.GetString(Convert.FromBase64String(QUAVITROHelper.DataHtmlB64.Replace("\\n", ""))));
                

                // HtmlPanel branch. The two Replace calls are plain text substitutions over the
                // whole HTML, markup and visible text alike: "min-width:200px" becomes
                // "width:200px" and "background:red" becomes "background-color:red".
                if (QUAVITROHelper.ForcerAffichageMac.Equals("True", StringComparison.InvariantCultureIgnoreCase))//FORCAGE OSX
                {
                    data = data.Replace("background:", "background-color:");
                    data = data.Replace("min-width:", "width:");
                    this.htmlPanelWinform.Text = data;
                    this.Text = "Veuillez examiner le contenu de cette page avant de lancer la signature (Forçage Mac)";
                }
                else//FORCAGE NORMAL AFFICHAGE WINDOWS OU MAC
                {
                    // Windows gives webBrowser1 the sanitized HTML unchanged; other platforms get
                    // the same substitutions as the forced branch. The field used here must be the
                    // one the constructor created on this platform.
                    if (PlatformHelper.RunningPlatform() == Platform.Windows)
                    {
                        this.webBrowser1.DocumentText = data;
                    }
                    else
                    {
                        data = data.Replace("background:", "background-color:");
                        data = data.Replace("min-width:", "width:");
                        this.htmlPanelWinform.Text = data;
                    }
                        
                    if (PlatformHelper.RunningPlatform() == Platform.Windows)
                        this.Text = "Veuillez vérifier les éléments avant de lancer l'opération de signature";
                    else
                        this.Text = "Veuillez examiner le contenu de cette page avant de lancer la signature";
                }

                
                // The switch compares exact, case-sensitive strings. Any other ModeAuth, null
                // included, shows the certificate labels. GestionAffichageCertificat can throw,
                // which ends Load in its catch.
                switch (QUAVITROHelper.ModeAuth)
                {
                    case "FIDO":
                        GestionAffichageFIDO();
                        break;
                    case "CYBER":
                        GestionAffichageCYBER();
                        break;
                    default:
                        GestionAffichageCertificat();
                        break;
                }

                // panel2 receives the detailed HTML only after the main HTML is set.
                // AddPanelDetails logs its own errors, so a failure there leaves the details page
                // empty without cancelling the dialog.
                if (!string.IsNullOrEmpty(QUAVITROHelper.DataHtmlB64WithDetails) && !QUAVITROHelper.DataHtmlB64WithDetails.Equals(QUAVITROHelper.DataHtmlB64))
                {
                    AddPanelDetails();
                }

                // Recentres the window after its size may have been changed from LargeurFenetre
                // and HauteurFenetre.
                this.CenterToScreen();
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du chargement de la fenêtre de signature : " + ex.Message);
                this.Tag = ex.Message;
                QUAVITROHelper.Statut = "KO";
                DialogResult = DialogResult.Cancel;
            }
            finally
            {
                // Runs even after a failure, so from here on every change of the details checkbox
                // is written to the ini file.
                isLoading = false;
            }

            // FIDO: no certificate details are shown. The authority label says the PIN will be
            // requested once this window closes, and the other two labels are emptied.
            void GestionAffichageFIDO()
            {
                this.lblAutoriteCertification.Text = "Clé FIDO : Le Code PIN sera réclamé à la fermeture de cette fenêtre";
                this.lblCertificat.Text = "";
                this.lblDateExpiration.Text = "";
            }

            // CYBER: no certificate is involved. The labels tell the user that the operation is
            // confirmed on their bank's site.
            void GestionAffichageCYBER()
            {
                this.lblAutoriteCertification.Text = "Cette opération devra être confirmée sur le site de votre banque";
                this.lblCertificat.Text = "Vous serez redirigé sur votre site bancaire afin de confirmer l'opération";
                this.lblDateExpiration.Text = "";
            }

            // Handles three cases. With no certificate outside ITCE it throws ERR_05, which the
            // catch below turns into ERR_01_INTERNE, so Load's catch puts that code in Tag. With
            // no certificate in ITCE, for example an empty combo, the three label prefixes are
            // shown with no value. Otherwise the Base64 DER is parsed and the issuer and subject
            // common names and the NotAfter date, formatted dd/MM/yyyy, are shown. A parse failure
            // also becomes ERR_01_INTERNE with Statut KO.
            void GestionAffichageCertificat()
            {
                X509Certificate2 cert = null;
                try
                {
                    if (QUAVITROHelper.X509Cert == null && !QUAVITROHelper.isItce)
                    {
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    }
                    else if (QUAVITROHelper.X509Cert == null)
                    {
                        this.lblAutoriteCertification.Text = "Autorité de certification : ";
                        this.lblCertificat.Text = "Certificat utilisé : ";
                        this.lblDateExpiration.Text = "Date d'expiration : ";
                    }
                    else
                    {
                        cert = new X509Certificate2(Convert.FromBase64String(QUAVITROHelper.X509Cert));
                        this.lblAutoriteCertification.Text = "Autorité de certification : " + Tools.GetCommonName(cert.IssuerName.Name);
                        this.lblCertificat.Text = "Certificat utilisé : " + Tools.GetCommonName(cert.SubjectName.Name);
                        this.lblDateExpiration.Text = "Date d'expiration : " + cert.NotAfter.ToString("dd/MM/yyyy");
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.Error("Erreur lors de l'analyse du certificat " + QUAVITROHelper.X509Cert + " : " + exception.Message);
                    QUAVITROHelper.Statut = "KO";
                    throw new Exception(MessagesRetour.ERR_01_INTERNE);
                }
                finally
                {
                    // Reset releases the certificate's handle. cert stays null when the value was
                    // never parsed, hence the null-conditional call.
                    cert?.Reset();
                }
            }
        }

        /// <summary>
        /// Decodes DataHtmlB64WithDetails the same way Load decodes the plain HTML and puts it into
        /// panel2, the page shown when the details checkbox is checked. On Mac, or when
        /// ForcerAffichageMac is "True", a fresh HtmlPanel replaces the previous one. Otherwise the
        /// first WebBrowser already in panel2 is reused, or one is created. Errors are logged and
        /// swallowed, so Load goes on.
        /// </summary>
        private void AddPanelDetails()
        {
            try
            {
                string data = Tools.SanitizeHtml(Encoding.UTF8.GetString(Convert.FromBase64String(QUAVITROHelper.DataHtmlB64WithDetails.Replace("\\n", ""))));

                Platform platform = PlatformHelper.RunningPlatform();

                if (platform.Equals(Platform.Mac) || QUAVITROHelper.ForcerAffichageMac.Equals("True", StringComparison.InvariantCultureIgnoreCase))
                {
                    htmlPanelWinformWithDetails = new HtmlPanel()
                    {
                        Text = "",
                        Dock = DockStyle.Fill,
                        VerticalScroll = { Visible = true },
                        HorizontalScroll ={Visible = true }
                    };
                    // Only the first HtmlPanel found is removed. The removal waits until the loop
                    // has ended rather than changing panel2.Controls while it is being enumerated.
                    HtmlPanel removeHtmlPanel = null;
                    foreach (var control in panel2.Controls)
                    {
                        if (control.GetType() == typeof(HtmlPanel))
                        {
                            removeHtmlPanel = (HtmlPanel)control;
                            break;
                        }
                    }
                    if (removeHtmlPanel != null)
                    {
                        panel2.Controls.Remove(removeHtmlPanel);
                    }
                    panel2.Controls.Add(htmlPanelWinformWithDetails);
                    // Same text substitutions as Load applies for the HtmlPanel.
                    data = data.Replace("background:", "background-color:");
                    data = data.Replace("min-width:", "width:");
                    // The new panel is already in panel2. ResetText and Refresh clear and repaint
                    // it, then the converted HTML is assigned and painted again.
                    htmlPanelWinformWithDetails.ResetText();
                    htmlPanelWinformWithDetails.Refresh();
                    htmlPanelWinformWithDetails.Text = data;
                    htmlPanelWinformWithDetails.Refresh();
                }
                else
                {
                    // Reuse path: the first WebBrowser found is sent to about:blank and its
                    // document emptied. It is then given the new HTML, and the method returns
                    // without creating another control.
                    foreach (var control in panel2.Controls)
                    {
                        if (control.GetType() == typeof(WebBrowser))
                        {
                            WebBrowser wb =(WebBrowser) control;
                            wb.Navigate("about:blank");
                            wb.Document.Write(string.Empty);
                            wb.DocumentText = data;
                            return;
                            
                        }
                    }

                    // Created with default settings only. Unlike webBrowser1, its context menu,
                    // shortcuts and drop stay enabled, and no DocumentCompleted handler hides its
                    // scrollbars.
                    webBrowserWithDetails = new WebBrowser()
                    {
                        Dock = DockStyle.Fill
                    };
                    panel2.Controls.Add(webBrowserWithDetails);

                    webBrowserWithDetails.DocumentText = data;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("AddPanelDetails > " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wraps the decoded DataHtmlB64 between a fixed HTML header with inline CSS and a closing
        /// footer. The Windows header sets overflow, table border collapsing and 12px Arial for b
        /// and font. The other header adds fixed table layout, a .titre class with 18px white text
        /// on a blue background, and centred rows with 2px vertical cell padding.
        /// </summary>
        private string ConvertHtmlCyber()
        {
            string header = String.Empty;

            if ((PlatformHelper.RunningPlatform() == Platform.Windows))
            {
                header = "<html>\r\n" +
                            "<head>\r\n" +
                                "<style>\r\n" +
                                    "html, body\r\n" +
                                    "{\r\n" +
                                    "    overflow: auto;\r\n" +
                                    "}\r\n" +
                                    "table {\r\n" +
                                        "\tborder-collapse:collapse\r\n" +
                                    "}\r\n" +
                                    "b\r\n" +
                                    "{\r\n" +
                                        "\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\r\n" +
                                        "\tfont-size: 12px;\r\n" +
                                    "\t\r\n" +
                                    "}\r\n" +
                                    "font\r\n" +
                                    "{\r\n" +
                                        "\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\r\n" +
                                        "\tfont-size: 12px;\r\n" +
                                    "}\r\n" +
                                "</style>\r\n" +
                            "</head>\r\n" +
                            "<body>";
            }
            else
            {
                header = "<html>\r\n" +
                            "<head>\r\n" +
                                "<style>\r\n" +
                                    "html, body\r\n" +
                                    "{\r\n" +
                                        "    overflow: auto;\r\n" +
                                    "}\r\n" +
                                    "table {\r\n" +
                                        "\tborder-collapse:collapse;table-layout:fixed;\r\n" +
                                    "}\r\n" +
                                    "b\r\n" +
                                    "{\r\n" +
                                        "\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\r\n" +
                                        "\tfont-size: 12px;\r\n" +
                                    "}\r\n" +
                                    "\r\n" +
                                    "\r\n" +
                                    "font\r\n" +
                                    "{\r\n" +
                                        "\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\r\n" +
                                        "\tfont-size: 12px;\r\n" +
                                        "\t\t\r\n" +
                                    "}\r\n" +
                                    "\r\n" +
                                    ".titre\r\n" +
                                    "{\r\n" +
                                        "\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\r\n" +
                                        "\tfont-size: 18px;\r\n" +
                                        "\tbackground-color:#0E4096;\r\n" +
                                        "\tcolor:white;\r\n" +
                                    "}\r\n" +
                                    "\r\n" +
                                    "table {\r\n" +
                                    "border:1px;\r\n" +
                                    "\r\n" +
                                    "}\r\n" +
                                    "tr {\r\n" +
                                    "text-align:center;\r\n" +
                                    "\r\n" +
                                    "}\r\n" +
                                    "td {\r\n" +
                                    "padding-top:2px;\r\n" +
                                    "padding-bottom:2px;\r\n" +
                                    "}\r\n" +
                                "</style>\r\n" +
                            "</head>\r\n" +
                            "<body>\r\n";
            }

            string footer = "</body></html>";
            // Decoded like Load does: backslash-n sequences are stripped before Base64 decoding
            // and the bytes are read as UTF-8.
            string datahtml = Encoding.UTF8.GetString(Convert.FromBase64String(QUAVITROHelper.DataHtmlB64.Replace("\\n", "")));
            string html = header + datahtml + footer;
            return html;
        }

        /// <summary>
        /// Fills cboListeCertificats with all certificates when FilterSerial is empty, otherwise
        /// with those CertHelper returns for that serial. An empty or null list logs any error text
        /// and throws ERR_05, which the catch turns into a logged error, Statut KO and a false
        /// result. Each item reads "&lt;subject CN&gt; émis le &lt;NotBefore date&gt; à
        /// &lt;time&gt; par &lt;issuer CN&gt;", using the current culture's long date and time
        /// formats.
        /// </summary>
        private bool RemplirComboBoxSignature()
        {
            try
            {
                string errorMsg = "";
                List<Cert> certificats = null;
                if (string.IsNullOrEmpty(QUAVITROHelper.FilterSerial))
                    certificats = CertHelper.GetAllCertificates(ref errorMsg);
                else
                    certificats = CertHelper.GetCertificateFromSerialNumber(QUAVITROHelper.FilterSerial, ref errorMsg);

                if (certificats == null || certificats.Count == 0)
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                        LogHelper.Error("Erreur lors du listage de certificats avec le numéro de série " + QUAVITROHelper.FilterSerial + " : " + errorMsg);
                    throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                }

                // A certificate whose RawData is not valid Base64 or DER throws out of the loop.
                // Items already added stay, later ones are skipped, and the method returns false.
                foreach (Cert cert in certificats)
                {
                    X509Certificate2 x509 = null;
                    try
                    {
                        x509 = new X509Certificate2(Convert.FromBase64String(cert.RawData));
                        ComboboxItem item = new ComboboxItem();
                        if (PlatformHelper.RunningPlatform() == Platform.Windows)
                            item.Text = Tools.GetCommonName(x509.Subject) + " émis le " + x509.NotBefore.ToLongDateString() + " à " + x509.NotBefore.ToLongTimeString() + " par " + Tools.GetCommonName(x509.IssuerName.Name);
                        else
                            item.Text = Tools.GetCommonName(x509.Subject) + " émis le " + x509.NotBefore.ToLongDateString() + " à " + x509.NotBefore.ToLongTimeString() + " par " + Tools.GetCommonName(x509.IssuerName.Name);
                        // Value keeps the Base64 DER, the same form used by QUAVITROHelper.X509Cert and
                        // Cert.RawData.
                        item.Value = Convert.ToBase64String(x509.GetRawCertData());
                        this.cboListeCertificats.Items.Add(item);
                    }
                    finally
                    {
                        x509?.Reset();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du listage des certificats pour remplir la Combo de certificats : " + ex.Message + ex.StackTrace);
                QUAVITROHelper.Statut = "KO";
                return false;
            }
            finally
            {
                // This runs even when listing failed. Setting index 0 raises SelectedIndexChanged,
                // which in ITCE mode copies that item's certificate into QUAVITROHelper.X509Cert. Load
                // relies on this happening before GestionAffichageCertificat reads the value.
                if (cboListeCertificats.Items.Count > 0)
                    cboListeCertificats.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Each activation restores the normal window state and gives the form focus, so the window
        /// does not stay minimised while it is active.
        /// </summary>
        private void FormSignature_Activated(object sender, EventArgs e)
        {
            try
            {
                this.WindowState = FormWindowState.Normal;
                this.Focus();
            }
            catch (Exception ex)
            {
                LogHelper.Error("FormSignature_Activated > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// A second click while the worker runs is ignored. FIDO and CYBER, matched exactly and
        /// case-sensitively, are handled at once without a certificate. Otherwise the certificate
        /// in QUAVITROHelper.X509Cert must be among those CertHelper lists now. Its Mode decides
        /// the next step: the PIN page for Materiel, and for HSMLogiciel when the cloud data
        /// requires a PIN; in the other listed cases bgwSign starts at once.
        /// </summary>
        private void btnSigner_Click(object sender, EventArgs e)
        {
            if (bgwSign.IsBusy)
                return;

            if (QUAVITROHelper.ModeAuth.Equals("FIDO"))
            {
                SignatureFido();
                return;
            }
            else if (QUAVITROHelper.ModeAuth.Equals("CYBER"))
            {
                SignatureCyber();
                return;
            }

            CertHelper.CleanListeCertificates();

            // For any Csc other than NotCloud, a modal FormWebView2 is shown and disposed before
            // the certificates are listed. Its dialog result is not read, so the lookup follows
            // however it closed.
            if (QUAVITROHelper.CloudSignatureData.Csc != CSC.NotCloud)
            {
                using (FormWebView2 formWebView2 = new FormWebView2())
                {
                    formWebView2.ShowDialog();
                }
                
            }

            string errorMsg = "";
            List<Cert> certificats = CertHelper.GetAllCertificates(ref errorMsg);

            // A copy of X509Cert is taken here and passed to the worker as its argument, so DoWork
            // signs with the certificate that was current at the click. Its serial number serves
            // only the error message below.
            string CertificatEnCours = QUAVITROHelper.X509Cert;
            // In ITCE an empty combo leaves no certificate: none is then found below.
            X509Certificate2 certEnCours = string.IsNullOrEmpty(CertificatEnCours) ? null : new X509Certificate2(Convert.FromBase64String(CertificatEnCours));
            string numeroSerieEnCours = certEnCours?.SerialNumber;
            Cert cert = null;
            foreach (Cert c in certificats)
            {
                // This is an exact string match on the Base64 DER, so QUAVITROHelper.X509Cert must be
                // in the same form as Cert.RawData. No match on serial number is attempted.
                if (c.RawData.Equals(CertificatEnCours))
                {
                    cert = c;
                    break;
                }
            }

            // Example: if one listed certificate does not match, the message gives the wanted
            // serial, one line with that certificate's name, issuer and serial, and a request to
            // insert the right one. The form stays open for another try.
            if (cert == null)
            {
                string txt = "Le certificat de numéro de série '" + numeroSerieEnCours + "' n'a pas été trouvé." + Environment.NewLine;
                if (certificats.Count == 0)
                {
                    txt += "Aucun certificat matériel ne semble inséré.";
                }
                else
                {
                    txt += "Les certificat trouvés sont les suivants :";
                    foreach (Cert c in certificats)
                    {
                        txt += Environment.NewLine + "Nom : " + c.CommonName + ", Porteur : " + c.IssuerName + ", numéro de série : '" + c.NumeroSerie + "'";
                    }
                }

                txt += Environment.NewLine + "Merci d'insérer le certificat de numéro de série " + numeroSerieEnCours + " série puis de tenter l'opération à nouveau.";

                MessageBox.Show(txt, "Certificat non trouvé", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            switch (cert.Mode)
            {
                case EnumMode.HSMLogiciel:
                    if (QUAVITROHelper.CloudSignatureData.IsCodePinRequis)
                    {
                        // Every control of the review page is hidden, then tabControl1 moves to
                        // the PIN page and the window shrinks to 500 by 180 pixels. Signing starts
                        // only once ClicSurCodePin receives a PIN.
                        for (int i = 0; i < this.tabPage1.Controls.Count; i++)
                        {
                            this.tabPage1.Controls[i].Visible = false;
                        }
                        this.tabControl1.SelectedIndex = 1;
                        this.Text = "Veuillez saisir le code PIN";

                        this.Size = new Size(500, 180);
                        this.CenterToScreen();
                    }
                    else
                    {
                        // With no PIN required, any earlier SAD is cleared before the worker runs.
                        // The window drops TopMost, the signing controls are disabled and the
                        // marquee bar is shown; RunWorkerCompleted hides the bar again.
                        QUAVITROHelper.CloudSignatureData.SAD = String.Empty;
                        this.TopMost = false;
                        this.FormBorderStyle = FormBorderStyle.FixedSingle;
                        this.btnSigner.Enabled = false;
                        this.btnQuitter.Enabled = false;
                        chkConditionsGenerales.Enabled = false;
                        this.progressBar1.Visible = true;

                        // The Base64 certificate becomes e.Argument of DoWork.
                        this.bgwSign.RunWorkerAsync(CertificatEnCours);
                    }
                    break;

                case EnumMode.Logiciel:
                    // Logiciel needs no PIN page: the same controls are locked as in the branch
                    // above, then the worker starts.
                    this.TopMost = false;
                    this.FormBorderStyle = FormBorderStyle.FixedSingle;
                    this.btnSigner.Enabled = false;
                    this.btnQuitter.Enabled = false;
                    chkConditionsGenerales.Enabled = false;
                    this.progressBar1.Visible = true;

                    this.bgwSign.RunWorkerAsync(CertificatEnCours);

                    break;

                case EnumMode.Materiel:
                    // Materiel always goes through the PIN page. The worker then checks the PIN
                    // with PKCS11Helper, except on Mac.
                    for (int i = 0; i < this.tabPage1.Controls.Count; i++)
                    {
                        this.tabPage1.Controls[i].Visible = false;
                    }
                    this.tabControl1.SelectedIndex = 1;
                    this.Text = "Veuillez saisir le code PIN";

                    this.Size = new Size(500, 180);
                    this.CenterToScreen();
                    break;
                // Any other mode does nothing and leaves the form as it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// FIDO builds an attestation response with "SIGN_FIDO" in place of the serial number,
        /// certificate and SignedInfo signature; no key or PIN is used. Close leaves Tag null, so
        /// FormClosing fills in the cancel code, and the response travels only in
        /// QUAVITROHelper.SigValue. On failure Statut is KO and the dialog stays open.
        /// </summary>
        private void SignatureFido()
        {
            try
            {
                List<string> listHashXades = new List<string>();
                List<string> listXades = new List<string>();
                DaldeRexResponse daldeRexResponse = new DaldeRexResponse()
                {
                    dataHtml = QUAVITROHelper.DataHtmlB64,
                    date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    serialNumber_Certificate = "SIGN_FIDO",
                    x509Certificate = Convert.ToBase64String(Encoding.UTF8.GetBytes("SIGN_FIDO")),
                    SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.Attestation,
                    DataUtilToSign = QUAVITROHelper.DataToSign
                };
                // CalculerHashXades runs once every field above is set; signature_SignedInfo
                // receives the "SIGN_FIDO" placeholder only afterwards.
                daldeRexResponse.CalculerHashXades();
                daldeRexResponse.signature_SignedInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes("SIGN_FIDO"));

                QUAVITROHelper.SigValue = daldeRexResponse.ToString();
                this.Close();
            }
            catch (Exception ex)
            {
                QUAVITROHelper.Statut = "KO";
                LogHelper.Error("Signature Fido > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like SignatureFido, with "SIGN_CYBER" as the serial, certificate and SignedInfo
        /// placeholder. No key or PIN is used and the response goes only to SigValue. Close lets
        /// FormClosing put the cancel code in Tag, and a failure sets Statut to KO and keeps the
        /// dialog open.
        /// </summary>
        private void SignatureCyber()
        {
            try
            {
                List<string> listHashXades = new List<string>();
                List<string> listXades = new List<string>();
                DaldeRexResponse daldeRexResponse = new DaldeRexResponse()
                {
                    dataHtml = QUAVITROHelper.DataHtmlB64,
                    date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    serialNumber_Certificate = "SIGN_CYBER",
                    x509Certificate = Convert.ToBase64String(Encoding.UTF8.GetBytes("SIGN_CYBER")),
                    SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.Attestation,
                    DataUtilToSign = QUAVITROHelper.DataToSign
                };
                daldeRexResponse.CalculerHashXades();
                daldeRexResponse.signature_SignedInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes("SIGN_CYBER"));

                QUAVITROHelper.SigValue = daldeRexResponse.ToString();
                this.Close();
            }
            catch (Exception ex)
            {
                QUAVITROHelper.Statut = "KO";
                LogHelper.Error("Signature Cyber > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
        }



        private void FormSignature_MouseUp(object sender, MouseEventArgs e) { }
        private void FormSignature_MouseDown(object sender, MouseEventArgs e) { }
        private void FormSignature_MouseMove(object sender, MouseEventArgs e) { }

        /// <summary>
        /// Ignored while signing. Tag gets the cancel code before Close, and FormClosing keeps it
        /// because it is no longer null.
        /// </summary>
        private void btnQuitter_Click(object sender, EventArgs e)
        {
            if (bgwSign.IsBusy)
                return;
            this.Tag = MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;// Mettre une valeur par défaut à la propriété pour signifier que l'utilisateur annule la procédure
            this.Close();
        }

        /// <summary>
        /// Every close request is refused while bgwSign runs, whatever its source. Otherwise a null
        /// Tag becomes the cancel code: this covers the window's close box and the FIDO and CYBER
        /// paths. After a success Tag holds the worker's result, and after a failed Load or worker
        /// error it holds the message.
        /// </summary>
        private void FormSignature_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bgwSign.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                if (this.Tag == null)
                    this.Tag = MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;// Mettre une valeur par défaut à la propriété pour signifier que l'utilisateur annule la procédure

                // This also maps an empty-string Tag to the cancel code when
                // QUAVITROHelper.CyberPlusOuIxbetro is set and no signature was produced.
                if (QUAVITROHelper.CyberPlusOuIxbetro && string.IsNullOrEmpty(QUAVITROHelper.SigValue) && string.IsNullOrEmpty(this.Tag.ToString()))
                {
                    this.Tag = MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("FormSignature_FormClosing > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        private void comboBox1_KeyDown(object sender, KeyEventArgs e) { }

        private void FormSignature_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            if (bgwSign.IsBusy)
                return;
        }

        /// <summary>
        /// Setting e.Cancel keeps the form from entering its help-cursor mode, in every case.
        /// FormExeAJour is shown modally with TopMost moved to it, so it is not hidden behind this
        /// form, and TopMost is given back afterwards. Errors are only logged.
        /// </summary>
        private void FormSignature_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bgwSign.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                e.Cancel = true;
                using (FormExeAJour formExeAJour = new FormExeAJour(true))
                {
                    formExeAJour.TopMost = true;
                    TopMost = false;
                    formExeAJour.ShowDialog();
                    TopMost = true;
                    formExeAJour.TopMost = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("FormSignature_HelpButtonClicked > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// QUAVITROHelper.URLConditionGenerales is used only when it is an absolute http or https URI;
        /// anything else opens the default page.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (bgwSign.IsBusy)
                return;

            // Default page, used unless EstLienWeb accepts the configured URL.
            string link = @"http://www.bank-portal.example/portailinternet/Pages/default.aspx";

            Uri uri;
            if (EstLienWeb(QUAVITROHelper.URLConditionGenerales, out uri))
            {
                link = uri.AbsoluteUri;
            }
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// Accepts only absolute URIs with an http or https scheme; a relative path, an ftp URI or
        /// a file URI all fail. uri is cleared first because an empty url short-circuits past
        /// TryCreate, and an out parameter must still be assigned.
        /// </summary>
        private static bool EstLienWeb(string url, out Uri uri)
        {
            uri = null;
            return !String.IsNullOrEmpty(url)
                && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// This runs on a worker thread. It touches no controls and communicates only through
        /// QUAVITROHelper and e.Result, which Completed routes by prefix.
        /// </summary>
        private void bgwSign_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string CertificatEnCours = (string)e.Argument;
                List<string> listHashXades = new List<string>();
                string error = "";
                List<string> listeErreurs = new List<string>();

                // The certificates are listed again on the worker thread. The error text of this
                // call is not checked; only the lookup below uses the result.
                List<Cert> certificats = CertHelper.GetAllCertificates(ref error);

                // An empty or invalid argument throws here and ends as an "ERR:" result.
                X509Certificate2 certEnCours = new X509Certificate2(Convert.FromBase64String(CertificatEnCours));
                // This writes back the serial (in hex, as X509Certificate2.SerialNumber gives it)
                // and the certificate, so QUAVITROHelper reflects the certificate actually used.
                QUAVITROHelper.FilterSerial = certEnCours.SerialNumber;
                QUAVITROHelper.X509Cert = CertificatEnCours;

                Cert cert = null;
                // Uses the same exact Base64 match as btnSigner_Click, so the certificate found
                // there is found here as long as CertHelper still lists it.
                foreach (Cert c in certificats)
                {
                    if (c.RawData.Equals(CertificatEnCours))
                    {
                        cert = c;
                        break;
                    }
                }
                // PKCS11_CheminDLL of the found certificate is copied into QUAVITROHelper.ListeDLL
                // before any PIN check or signing.
                QUAVITROHelper.ListeDLL = cert.PKCS11_CheminDLL;

                // Both flags start false. A Mode not listed below keeps codePinOk false and leads
                // to the wrong-PIN result.
                bool codePinOk = false;
                bool isPinLocked = false;

                switch (cert.Mode)
                {
                    // When no PIN is required the CSC check is skipped and counts as passed.
                    // Otherwise CSCHelper validates QUAVITROHelper.CodePin against DataToSign, and
                    // any error text aborts.
                    case EnumMode.HSMLogiciel:
                        // The PIN of the PIN page buys the SAD that the cloud signature needs.
                        codePinOk = !QUAVITROHelper.CloudSignatureData.IsCodePinRequis || CSCHelper.IsCodePinCorrect(QUAVITROHelper.CodePin, cert, new[] { QUAVITROHelper.DataToSign }, ref error);
                        if (!string.IsNullOrEmpty(error))
                            throw new Exception(error);
                        isPinLocked = false;
                        break;
                    // Logiciel involves no PIN, so the check passes.
                    case EnumMode.Logiciel:
                        codePinOk = true;
                        isPinLocked = false;
                        break;
                    case EnumMode.Materiel:
                        // On Mac no PIN check is made here, so a wrong PIN can only surface from
                        // SignerSignedInfo as PIN_INCORRECT or PIN_LOCKED.
                        if (PlatformHelper.RunningPlatform().Equals(Platform.Mac))
                            codePinOk = true;
                        else
                        {
                            // PKCS11Helper may set isPinLocked. Any error text aborts, and that
                            // text becomes the result after "ERR:".
                            codePinOk = PKCS11Helper.isCodePinCorrect(QUAVITROHelper.CodePin, cert, ref isPinLocked, ref error);
                            if (!string.IsNullOrEmpty(error))
                                throw new Exception(error);
                        }

                        break;
                }

                // On a wrong PIN, a locked PIN returns ERR_20 alone. Otherwise ERR_07 is followed
                // by the remaining attempts, for example the code followed by "2" when
                // PKCS11Helper reports two. Completed matches both codes with StartsWith, so the
                // count does not change the routing.
                if (!codePinOk)
                {
                    if (isPinLocked == true)
                    {
                        e.Result = MessagesRetour.ERR_20_PIN_LOCKED;

                        return;
                    }

                    // On Mac the count is not queried and stays at 3; this path also applies to
                    // HSMLogiciel, whose count comes from PKCS11Helper elsewhere.
                    int nbTentativesRestantes = 3;
                    if (!PlatformHelper.RunningPlatform().Equals(Platform.Mac))
                        nbTentativesRestantes = PKCS11Helper.GetNbTentativesRestantesPKCS11(cert);

                    e.Result = MessagesRetour.ERR_07_CODE_PIN_INCORRECT + nbTentativesRestantes.ToString();
                    return;
                }



                // QUAVITROHelper.DataHtmlB64 is left untouched: its hash (or its ITCE splice) goes
                // into dataHtml only, so a wrong PIN, caught above or by the signing call below,
                // leaves the HTML as it was for the next attempt.
                DaldeRexResponse.EnumModeDaldeRexResponse ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.Attestation;
                string dataHtml;

                // ITCE keeps the whole Base64 document, passed through Tools.SpliceText with 76,
                // and marks the response FactureEnHash. Otherwise dataHtml is the Base64 SHA-256
                // of the decoded HTML bytes, always 44 characters for the 32-byte hash.
                if (QUAVITROHelper.isItce)
                {
                    LogHelper.Info("ModeDaldeRexResponse = ITCE");
                    ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.FactureEnHash;
                    dataHtml = Tools.SpliceText(QUAVITROHelper.DataHtmlB64, 76, true);
                }
                else
                {
                    LogHelper.Info("ModeDaldeRexResponse = QUAVITRO");

                    using (SHA256Managed sha256Block = new SHA256Managed())
                    {
                        dataHtml = Convert.ToBase64String(sha256Block.ComputeHash(Convert.FromBase64String(QUAVITROHelper.DataHtmlB64)));
                    }
                }

                // serialNumber_Certificate is the hex serial written to FilterSerial above,
                // converted by Tools.HexToDec. The certificate goes through
                // DaldeRexResponse.SpliceText with 76. DateTime.Now is read twice, once per
                // format, both times in local time with no offset.
                DaldeRexResponse daldeRexResponse = new DaldeRexResponse()
                {
                    dataHtml = dataHtml,
                    date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    serialNumber_Certificate = Tools.HexToDec(QUAVITROHelper.FilterSerial),
                    x509Certificate = DaldeRexResponse.SpliceText(QUAVITROHelper.X509Cert, 76),
                    SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    ModeDaldeRexResponse = ModeDaldeRexResponse,
                    DataUtilToSign = QUAVITROHelper.DataToSign
                };
                // CalculerHashXades runs after every field above is set and before
                // SignerSignedInfo, in the same order as the FIDO and CYBER paths.
                daldeRexResponse.CalculerHashXades();

                error = "";
                // Each certificate mode maps to the matching DaldeRexResponse mode. error is reset
                // first, so only this call's text is tested below.
                switch (cert.Mode)
                {
                    case EnumMode.Logiciel:
                        daldeRexResponse.SignerSignedInfo(DaldeRexResponse.EnumMode.Logiciel, ref error);
                        break;
                    case EnumMode.Materiel:
                        daldeRexResponse.SignerSignedInfo(DaldeRexResponse.EnumMode.Materiel, ref error);
                        break;
                    case EnumMode.HSMLogiciel:
                        daldeRexResponse.SignerSignedInfo(DaldeRexResponse.EnumMode.HSMLogiciel, ref error);
                        break;
                }
                if (!string.IsNullOrEmpty(error))
                {
                    LogHelper.Error("Erreur lors de la signature QUAVITRO : " + error);
                    // Matching is on message text, in French and English, and the order counts: a
                    // cancel message is recognised before any other case. Unrecognised errors are
                    // rethrown and their text becomes the result after "ERR:".
                    if (error.ToLower().Contains("annulé") || error.ToLower().Contains("cancelled"))// Sur Mac l'icône VirtualKey est remplacé par un Cancelled !!!
                        throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                    else if (error.ToLower().Contains("le jeu de clés n'existe pas"))
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    else if (error.Contains("PIN_INCORRECT"))
                    {
                        // This ERR_07 carries no attempts count, unlike the one produced after the
                        // PIN check; Completed handles both alike.
                        e.Result = MessagesRetour.ERR_07_CODE_PIN_INCORRECT;
                        return;
                    }
                    else if (error.Contains("PIN_LOCKED"))
                    {
                        e.Result = MessagesRetour.ERR_20_PIN_LOCKED;
                        return;
                    }
                    else
                        throw new Exception(error);
                }


                error = "";
                // A second signature, over the data to sign, follows the SignedInfo one. Here only
                // a missing key set gets its own code; every other error becomes ERR_01_INTERNE,
                // PIN failures included.
                DaldeRexResponse.EnumMode mode = cert.Mode;
                daldeRexResponse.SignerDataUtil(mode, ref error);
                if (!string.IsNullOrEmpty(error))
                {
                    LogHelper.Error("Erreur lors de la signature de la donnée utile : " + error);
                    if (error.ToLower().Contains("le jeu de clés n'existe pas"))
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    else
                        throw new Exception(MessagesRetour.ERR_01_INTERNE);
                }

                //Sauvegarde de l'élement du bgw pour mise à jour de la signature avec le multi-docs
                QUAVITROHelper.SigValue = daldeRexResponse.ToString();
                // error is empty on this line, since every non-empty value threw above.
                // listHashXades is never filled, so the result is an empty string; Completed sends
                // it to the success branch and it ends up in Tag.
                if (!string.IsNullOrEmpty(error))
                    e.Result = "ERR:" + error;
                else
                    e.Result = string.Join(";", listHashXades.ToArray());
            }
            catch (Exception ex)
            {
                // The exception message becomes e.Result after "ERR:", which is how the
                // MessagesRetour codes thrown above reach Completed.
                e.Result = "ERR:" + ex.Message;
                // Any failure, including the coded ones thrown above, also sets Statut to KO
                // before Completed runs.
                QUAVITROHelper.Statut = "KO";
            }
        }

        private void bgwSign_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends and routes the result by prefix, in this order.
        /// ERR_20 shows a red locked message and does not re-enable the PIN box or OK button.
        /// ERR_07 shows the wrong-PIN message and re-enables them for another try. "ERR:" puts the
        /// text after the four-character prefix in Tag, sets Statut KO and closes with Abort.
        /// Anything else, an empty string included, is a success: Tag gets the result, Statut OK
        /// and DialogResult OK.
        /// </summary>
        private void bgwSign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.progressBar1.Visible = false;
            this.PKCS11_Progressbar.Visible = false;
            string ret = e.Result.ToString();
            if (ret.StartsWith(MessagesRetour.ERR_20_PIN_LOCKED))
            {
                MajTexteProgressionPKCS11("Code PIN incorrect (certificat potentiellement bloqué", System.Drawing.Color.Red);
            }
            else if (ret.StartsWith(MessagesRetour.ERR_07_CODE_PIN_INCORRECT))
            {
                MajTexteProgressionPKCS11("Code PIN incorrect");
                this.PKCS11_btnOK.Enabled = true;
                this.PKCS11_txtCodePin.Enabled = true;
            }
            else if (ret.StartsWith("ERR:"))
            {
                string errorMessage = ret.Substring(4);
                LogHelper.Error("Erreur lors de la signature : " + errorMessage);
                this.Tag = errorMessage;
                QUAVITROHelper.Statut = "KO";
                this.DialogResult = DialogResult.Abort;
            }
            else
            {
                this.Tag = e.Result.ToString();
                QUAVITROHelper.Statut = "OK";

                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Called from both the OK button and the Enter key. An empty PIN shows a red prompt and
        /// re-enables the box. Otherwise the PIN is stored, OK is disabled, the marquee is shown
        /// and the worker starts with the current X509Cert. Both controls stay disabled until
        /// RunWorkerCompleted reports a wrong PIN or the dialog closes.
        /// </summary>
        private void ClicSurCodePin()
        {
            if (bgwSign.IsBusy)
                return;

            this.PKCS11_txtCodePin.Enabled = false;
            if (PKCS11_txtCodePin.Text.Equals(string.Empty))
            {
                MajTexteProgressionPKCS11("Veuillez renseigner votre code PIN", System.Drawing.Color.Red);
                this.PKCS11_txtCodePin.Enabled = true;
                return;
            }

            MajTexteProgressionPKCS11("Signature en cours, veuillez patienter ...");

            // The PIN goes through QUAVITROHelper.CodePin because DoWork reads it from there on the
            // worker thread.
            QUAVITROHelper.CodePin = PKCS11_txtCodePin.Text;

            this.PKCS11_btnOK.Enabled = false;
            string CertificatEnCours = QUAVITROHelper.X509Cert;

            this.PKCS11_Progressbar.Visible = true;

            this.bgwSign.RunWorkerAsync(CertificatEnCours);
        }

        private void btnPKCS11OKCodePin_Click(object sender, EventArgs e)
        {
            ClicSurCodePin();
        }

        /// <summary>
        /// Keys.Return is the Enter key, so pressing Enter in the PIN box acts like OK.
        /// </summary>
        private void PKCS11_txtCodePin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Return))
            {
                ClicSurCodePin();
            }
        }

        /// <summary>
        /// Uses the same link rule as linkLabel1_LinkClicked: the configured URL only when
        /// EstLienWeb accepts it, otherwise the default page.
        /// </summary>
        private void linkLabel_Windows_Click(object sender, EventArgs e)
        {
            if (bgwSign.IsBusy)
                return;

            string link = @"http://www.bank-portal.example/portailinternet/Pages/default.aspx";

            Uri uri;
            if (EstLienWeb(QUAVITROHelper.URLConditionGenerales, out uri))
            {
                link = uri.AbsoluteUri;
            }
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// linkLabel_OSX is a plain Label with a hand cursor, so it reacts to Click; the URL rule
        /// is the same as for the other link handlers.
        /// </summary>
        private void linkLabel_OSX_Click(object sender, EventArgs e)
        {
            if (bgwSign.IsBusy)
                return;

            string link = @"http://www.bank-portal.example/portailinternet/Pages/default.aspx";

            Uri uri;
            if (EstLienWeb(QUAVITROHelper.URLConditionGenerales, out uri))
            {
                link = uri.AbsoluteUri;
            }
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// Page 1 of tabControl2 holds the detailed HTML in panel2, and page 0 holds the plain HTML
        /// in panel1. The page switches in every case, but the choice is saved to SHOW_DETAILS only
        /// after Load has finished, so Load's own changes are not written back.
        /// </summary>
        private void chkDisplayDetails_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.chkDisplayDetails.Checked)
                {
                    this.tabControl2.SelectedIndex = 1;
                }
                else
                {
                    this.tabControl2.SelectedIndex = 0;
                }

                if (isLoading == true)
                    return;

                IniFile.EcrireIni("SHOW_DETAILS", this.chkDisplayDetails.Checked.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.Error("chkDisplayDetails_CheckedChanged > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void sbRefresh_Click(object sender, EventArgs e)
        {
        }

        private void FormSignature_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Black by default; the two-argument overload sets the text and colour of the PIN page's
        /// label together.
        /// </summary>
        private void MajTexteProgressionPKCS11(string text)
        {
            MajTexteProgressionPKCS11(text, System.Drawing.Color.Black);
        }

        private void MajTexteProgressionPKCS11(string text, Color color)
        {
            this.PKCS11_lblProgression.Text = text;
            this.PKCS11_lblProgression.ForeColor = color;
        }


        /// <summary>
        /// Combo entry: ToString returns Text, which the ComboBox displays because no DisplayMember
        /// is set. Value carries the certificate as Base64 DER.
        /// </summary>
        public class ComboboxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Only in ITCE mode: each selection, whether made by the user or by
        /// RemplirComboBoxSignature setting SelectedIndex to 0, overwrites X509Cert with the item's
        /// Base64 certificate. A null selection leaves it unchanged.
        /// </summary>
        private void cboListeCertificats_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (QUAVITROHelper.isItce == true)
            {
                if (this.cboListeCertificats.SelectedItem != null)
                {
                    QUAVITROHelper.X509Cert = ((ComboboxItem)this.cboListeCertificats.SelectedItem).Value.ToString();
                }
            }
        }

    }
}
