/*
 * A modal signing dialog that shows base64-encoded HTML taken from QUAVITROHelper, requires the
 * conditions box to be ticked, and then signs on a BackgroundWorker. The certificate either comes
 * from QUAVITROHelper.X509Cert, or, when QuameRelOuIxbetro is set, from a combo filled with the
 * certificates matching FilterSerial. Choosing an entry writes it back to X509Cert, which the
 * worker reads. The worker builds a DaldeRexResponse, computes its hash, signs SignedInfo and then
 * the data, and returns a base64 result. On completion the form puts either that result or an
 * error message in Tag and sets DialogResult OK or Abort. Failures also set QUAVITROHelper.Statut
 * to "KO". FormClosing refuses to close while the worker is busy and makes sure Tag is never left
 * null.
 */
namespace ChromeQUAVITROConnector.Forms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Windows.Forms;
	using ToolsNS;

    public class FormSignatureOld : System.Windows.Forms.Form
    {
        /// <summary>
        /// A combo entry: ToString returns Text, so the combo displays Text, while Value holds the
        /// certificate's raw data as base64.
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

        private System.ComponentModel.IContainer components;

        private WebBrowser webBrowser1;

        private System.Windows.Forms.CheckBox chkConditionsGenerales;

        private System.Windows.Forms.Button btnSigner;

        private System.Windows.Forms.Button btnQuitter;

        private System.Windows.Forms.ProgressBar progressBar1;

        private System.Windows.Forms.Label lblCertificat;

        private System.Windows.Forms.PictureBox pictureBox1;

        private System.Windows.Forms.Label lblAutoriteCertification;

        private System.Windows.Forms.Label lblDateExpiration;

        private System.Windows.Forms.ComboBox comboBox1;

        private System.Windows.Forms.Label lblVeuillezSelectionner;

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

        private System.ComponentModel.BackgroundWorker bgwSign;

        private System.Windows.Forms.Label lblProgression;

        private System.Drawing.Point _start_point = new System.Drawing.Point(0, 0);
        /// <summary>
        /// Visual styles are enabled after the controls are built. A minimized window is restored
        /// and activated so the dialog does not start hidden.
        /// </summary>
        public FormSignatureOld()
        {
            this.InitializeComponent();
            System.Windows.Forms.Application.EnableVisualStyles();
            if (base.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                base.WindowState = System.Windows.Forms.FormWindowState.Normal;
            }
            base.Activate();
        }
        /// <summary>
        /// Two modes: with QuameRelOuIxbetro, the user picks among hardware certificates filtered
        /// by FilterSerial; otherwise the single certificate in X509Cert is shown. Any failure sets
        /// Tag, Statut "KO" and DialogResult Cancel, which closes the dialog.
        /// </summary>
        private void FormSignature_Load(object sender, System.EventArgs e)
        {
             try
            {
                // In this mode the single-certificate labels are hidden and the combo is shown.
                // The conditions box is unchecked, although the designer default is checked, so
                // the user must tick it explicitly.
                if (QUAVITROHelper.QuameRelOuIxbetro)
                {
                    this.pictureBox1.Visible = false;
                    this.lblAutoriteCertification.Visible = false;
                    this.lblCertificat.Visible = false;
                    this.lblDateExpiration.Visible = false;
                    this.lblVeuillezSelectionner.Visible = true;
                    this.comboBox1.Visible = true;
                    this.Text = "Veuillez lire attentivement le texte suivant avant de le signer :";
                    this.btnSigner.Text = "Signer";
                    this.btnQuitter.Text = "Annuler";
                    this.chkConditionsGenerales.Checked = false;
                    // A false return is turned into an exception so that the outer catch sets Tag,
                    // Statut and Cancel in one place.
                    if (!this.RemplirComboBoxSignature())
                    {
                        LogHelper.Error("Impossible de trouver le certificat matériel de numéro de série " + QUAVITROHelper.FilterSerial);
                        throw new System.Exception(global::MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    }
                }
                else
                {
                    this.comboBox1.Visible = false;
                    this.lblVeuillezSelectionner.Visible = false;
                    // With the combo and its label hidden, the browser grows from its designer
                    // height of 335 to 380 to use the freed space.
                    this.webBrowser1.Height = 380;
                }
                // Convert.ToInt32 throws on non-numeric text such as "800px". The outer catch then
                // cancels the dialog instead of using a default size.
                if (QUAVITROHelper.LargeurFenetre != null && !string.IsNullOrEmpty(QUAVITROHelper.LargeurFenetre))
                {
                    base.Width = System.Convert.ToInt32(QUAVITROHelper.LargeurFenetre);
                }
                if (QUAVITROHelper.HauteurFenetre != null && !string.IsNullOrEmpty(QUAVITROHelper.HauteurFenetre))
                {
                    base.Height = System.Convert.ToInt32(QUAVITROHelper.HauteurFenetre);
                }
                if (QUAVITROHelper.TitreFenetre != null && !string.IsNullOrEmpty(QUAVITROHelper.TitreFenetre))
                {
                    this.Text = QUAVITROHelper.TitreFenetre;
                }

                if (QUAVITROHelper.LabelBoutons != null && !string.IsNullOrEmpty(QUAVITROHelper.LabelBoutons))
                {
                    // Expects at least two labels separated by ';', for example "Valider;Fermer"
                    // gives the sign button "Valider" and the quit button "Fermer". A value
                    // without ';' makes boutons[1] throw, which ends in the outer catch.
                    string[] boutons = QUAVITROHelper.LabelBoutons.Split(';');
                    this.btnSigner.Text = boutons[0];
                    this.btnQuitter.Text = boutons[1];
                }
                // Both branches first strip the two-character text "\n" (a backslash and n, not a
                // newline) before base64 decoding, because FromBase64String rejects it. Only this
                // mode also wraps the decoded HTML in a styled page.
                if (QUAVITROHelper.QuameRelOuIxbetro)
                {
                    string strDataHtmlCyber = this.ConvertHtmlCyber();
                    this.webBrowser1.DocumentText = Tools.SanitizeHtml(strDataHtmlCyber);
                }
                else
                {
                    this.webBrowser1.DocumentText = Tools.SanitizeHtml(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(QUAVITROHelper.DataHtmlB64.Replace("\\n", ""))));
                }
                global::System.Security.Cryptography.X509Certificates.X509Certificate2 x509Certificate2 = null;
                // In combo mode no certificate is parsed here, because X509Cert is filled from the
                // selected combo entry instead.
                if (!QUAVITROHelper.QuameRelOuIxbetro)
                {
                    try
                    {
                        x509Certificate2 = new global::System.Security.Cryptography.X509Certificates.X509Certificate2(System.Convert.FromBase64String(QUAVITROHelper.X509Cert));
                    }
                    catch (System.Exception ex)
                    {
                        // The raw certificate text is logged. The rethrown internal error then
                        // reaches the outer catch, which records its message in Tag.
                        LogHelper.Error("Erreur lors de l'analyse du certificat " + QUAVITROHelper.X509Cert + " : " + ex.Message);
                        QUAVITROHelper.Statut = "KO";
                        throw new System.Exception(global::MessagesRetour.ERR_01_INTERNE);
                    }
                    this.lblCertificat.Text = "Porteur : " + Tools.GetCommonName(x509Certificate2.SubjectName.Name);
                    this.lblAutoriteCertification.Text = Tools.GetCommonName(x509Certificate2.IssuerName.Name);
                    // Shown as day/month/year, for example "Expiration : 31/12/2025".
                    this.lblDateExpiration.Text = "Expiration : " + x509Certificate2.NotAfter.ToString("dd/MM/yyyy");
                }
                this.webBrowser1.ScrollBarsEnabled = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du chargement de la fenêtre de signature : " + ex.Message);
                Tag = ex.Message;
                QUAVITROHelper.Statut = "KO";
                DialogResult = DialogResult.Cancel;
            }
        }
        /// <summary>
        /// Wraps the decoded HTML between a fixed head, whose styles set Arial 12px for b and font
        /// elements, and closing body and html tags.
        /// </summary>
        private string ConvertHtmlCyber()
        {
            string xhtml_debut = "<html>\n<head>\n<style>\ntable {\n\tborder-collapse:collapse\n}\nb\n{\n\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\n\tfont-size: 12px;\n\t\n}\nfont\n{\n\tfont-family: Arial, 'Helvetica Neue', Helvetica, sans-serif;\n\tfont-size: 12px;\n}\n</style>\n</head>\n<body>";
            string xhtml_fin = "</body></html>";
            string datahtml = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(QUAVITROHelper.DataHtmlB64.Replace("\\n", "")));
            return xhtml_debut + datahtml + xhtml_fin;
        }
        /// <summary>
        /// Lists the certificates whose serial matches FilterSerial and adds one entry each,
        /// displayed as "&lt;subject CN&gt; émis le &lt;long date&gt; à &lt;time&gt; par &lt;issuer
        /// CN&gt;". Returns true once filled. It returns false, with Statut "KO", when none are
        /// found or any step throws.
        /// </summary>
        private bool RemplirComboBoxSignature()
        {
            try
            {
                string errorMsg = "";
                List<Cert> certificateFromSerialNumber = CertHelper.GetCertificateFromSerialNumber(QUAVITROHelper.FilterSerial, ref errorMsg);
                if (certificateFromSerialNumber == null || certificateFromSerialNumber.Count == 0)
                {
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        LogHelper.Error("Erreur lors du listage de certificats avec le numéro de série " + QUAVITROHelper.FilterSerial + " : " + errorMsg);
                    }
                    throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                }
                foreach (Cert cert in certificateFromSerialNumber)
                {
                    X509Certificate2 x509Certificate = new X509Certificate2(Convert.FromBase64String(cert.RawData));
                    FormSignatureOld.ComboboxItem comboboxItem = new FormSignatureOld.ComboboxItem();
                    comboboxItem.Text = ToolsNS.Tools.GetCommonName(x509Certificate.Subject) + " émis le " + x509Certificate.NotBefore.ToLongDateString() + " à " + x509Certificate.NotBefore.ToLongTimeString() + " par " + ToolsNS.Tools.GetCommonName(x509Certificate.IssuerName.Name);
                    comboboxItem.Value = Convert.ToBase64String(x509Certificate.GetRawCertData());
                    // The entry keeps its own base64 copy of the raw data, so the X509Certificate2
                    // object can be reset right after.
                    this.comboBox1.Items.Add(comboboxItem);
                    if (x509Certificate != null)
                    {
                        x509Certificate.Reset();
                    }
                }
                if (this.comboBox1.Items.Count > 0)
                {
                    // Selecting the first entry raises SelectedIndexChanged, which stores it in
                    // X509Cert when the combo is visible, without waiting for the user.
                    this.comboBox1.SelectedIndex = 0;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du listage des certificats pour remplir la Combo de certificats Cyber : " + ex.Message + ex.StackTrace);
                QUAVITROHelper.Statut = "KO";
                return false;
            }
        }
        /// <summary>
        /// Runs on every activation, restoring a minimized dialog and giving it focus again.
        /// </summary>
        private void FormSignature_Activated(object sender, System.EventArgs e)
        {
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.Focus();
        }
        private void btnSigner_Click(object sender, System.EventArgs e)
        {
            try
            {
                // TopMost stays false while this handler runs and is set back to true in finally,
                // whatever the outcome.
                this.TopMost = false;
                if (!this.chkConditionsGenerales.Checked)
                {
                    System.Windows.Forms.MessageBox.Show("Vous devez accepter les conditions générales");
                }
                else
                {
                    this.lblProgression.Text = "Signature en cours ...";
                    this.progressBar1.Visible = true;
                    // Every control that could change the inputs or close the form is locked while
                    // signing runs, and FormClosing separately cancels any close while the worker
                    // is busy.
                    this.btnQuitter.Enabled = false;
                    this.btnSigner.Enabled = false;
                    this.TopMost = false;
                    this.chkConditionsGenerales.Enabled = false;
                    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                    this.MaximizeBox = false;
                    this.MinimizeBox = false;
                    // RunWorkerAsync throws InvalidOperationException if the worker is already
                    // running, so a second start is skipped.
                    if (!this.bgwSign.IsBusy)
                    {
                        this.bgwSign.RunWorkerAsync();
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Error("Erreur lors de la signature : " + ex.Message);
                base.Tag = ex.Message;
                QUAVITROHelper.Statut = "KO";
                base.DialogResult = System.Windows.Forms.DialogResult.Abort;
            }
            finally
            {
                this.TopMost = true;
            }
        }
        private void FormSignature_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        private void FormSignature_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        private void FormSignature_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        private void btnQuitter_Click(object sender, System.EventArgs e)
        {
            // Only Tag is set here. The button's designer DialogResult of Cancel is what closes
            // the dialog.
            base.Tag = global::MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;
        }
        private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.comboBox1.Visible && QUAVITROHelper.QuameRelOuIxbetro)
            {
                // X509Cert now holds the chosen certificate as base64. bgwSign_DoWork later parses
                // it and searches the certificate store for it.
                QUAVITROHelper.X509Cert = ((FormSignatureOld.ComboboxItem)this.comboBox1.SelectedItem).Value.ToString();
            }
        }
        private void comboBox1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Every key press is marked handled, so no text can be typed into the combo.
            e.Handled = true;
        }
        /// <summary>
        /// Closing is refused while signing runs. Otherwise Tag always ends up non-null: a missing
        /// Tag, or in combo mode an empty Tag with no SigValue, becomes the user-cancel message.
        /// </summary>
        private void FormSignature_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.bgwSign.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            if (base.Tag == null)
            {
                base.Tag = global::MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;
            }
            if (QUAVITROHelper.QuameRelOuIxbetro && string.IsNullOrEmpty(QUAVITROHelper.SigValue) && string.IsNullOrEmpty(base.Tag.ToString()))
            {
                base.Tag = global::MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR;
            }
        }
        private void comboBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Every key down is marked handled as well, together with the KeyPress handler above.
            e.Handled = true;
        }
        /// <summary>
        /// Cancelling the event stops the standard help-cursor mode. The help button instead opens
        /// FormExeAJour(true) modally, but not during signing.
        /// </summary>
        private void FormSignature_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            if (!this.bgwSign.IsBusy)
            {
                using (ChromeQUAVITROConnector.Forms.FormExeAJour formExeAJour = new ChromeQUAVITROConnector.Forms.FormExeAJour(true))
                {
                    formExeAJour.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Runs off the UI thread. It touches no controls, only QUAVITROHelper, progress reports
        /// and e.Result, and it never throws out, so e.Result is always set.
        /// </summary>
        private void bgwSign_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.bgwSign.ReportProgress(0, "Génération de la signature ...");
                string errorMsg = "";
                List<Cert> allCertificates = CertHelper.GetAllCertificates(ref errorMsg);
                X509Certificate2 x509Certificate = new X509Certificate2(Convert.FromBase64String(QUAVITROHelper.X509Cert));
                // FilterSerial is overwritten with the serial of the certificate being used, which
                // HexToDec then converts for the response.
                QUAVITROHelper.FilterSerial = x509Certificate.SerialNumber;
                DaldeRexResponse daldeRexResponse = new DaldeRexResponse
                {
                    dataHtml = QUAVITROHelper.DataHtmlB64,
                    date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                    serialNumber_Certificate = Tools.HexToDec(QUAVITROHelper.FilterSerial),
                    x509Certificate = DaldeRexResponse.SpliceText(QUAVITROHelper.X509Cert, 76),
                    SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                    ModeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.UNIQUEMENT_DataUtil_sign,
                    DataUtilToSign = QUAVITROHelper.DataToSign
                };
                // The hash is computed before either signing step runs.
                daldeRexResponse.CalculerHashXades();
                errorMsg = "";
                // Stays Standard unless the matching store entry is Advanced or Admin, and when no
                // entry matches.
                DaldeRexResponse.EnumMode enumMode = DaldeRexResponse.EnumMode.Standard;
                Cert cert = null;
                foreach (Cert c in allCertificates)
                {
                    // Matching is exact string equality on base64 text. The same certificate
                    // encoded with different line breaks would not match and would leave the mode
                    // at Standard.
                    if (c.RawData.Equals(QUAVITROHelper.X509Cert))
                    {
                        cert = c;
                        break;
                    }
                }
                switch (cert?.Mode)
                {
                    case EnumMode.Advanced:
                        enumMode = DaldeRexResponse.EnumMode.Advanced;
                        break;
                    case EnumMode.Admin:
                        enumMode = DaldeRexResponse.EnumMode.Admin;
                        break;
                }
                this.bgwSign.ReportProgress(0, "Signature en cours ...");
                daldeRexResponse.SignerSignedInfo(enumMode, ref errorMsg, "");
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    LogHelper.Error("Erreur lors de la signature de la partie SignedInfo Xades : " + errorMsg);
                    // The checks are case-insensitive. For example "Opération annulée" becomes the
                    // user-cancel error, a missing key set becomes certificate-not-found, and
                    // anything else becomes an internal error.
                    if (errorMsg.ToLower().Contains("annulée") || errorMsg.ToLower().Contains("cancelled"))
                    {
                        throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                    }
                    if (errorMsg.ToLower().Contains("le jeu de clés n'existe pas"))
                    {
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    }
                    throw new Exception(MessagesRetour.ERR_01_INTERNE);
                }
                // errorMsg is still empty when this line is reached, so any text after the call
                // comes from SignerDataUtil. Unlike SignedInfo, it has no cancel mapping.
                daldeRexResponse.SignerDataUtil(enumMode, ref errorMsg);
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    LogHelper.Error("Erreur lors de la signature de la donnée utile : " + errorMsg);
                    if (errorMsg.ToLower().Contains("le jeu de clés n'existe pas"))
                    {
                        throw new Exception(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                    }
                    throw new Exception(MessagesRetour.ERR_01_INTERNE);
                }
                
                this.bgwSign.ReportProgress(0, "Donnée correctement signée");
                // The result is the response's ToString text, UTF-8 encoded and then base64
                // encoded.
                e.Result = Convert.ToBase64String(Encoding.UTF8.GetBytes(daldeRexResponse.ToString()));
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la signature : " + ex.Message + ex.StackTrace);
                // Errors travel as a string starting with "ERR:" rather than as an exception, so
                // RunWorkerCompleted reads them from e.Result.
                e.Result = "ERR:" + ex.Message;
            }
        }
        /// <summary>
        /// Runs on the UI thread. The percentage is always 0 and is ignored, because the bar is a
        /// marquee and only the message text is shown.
        /// </summary>
        private void bgwSign_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.lblProgression.Visible = true;
            this.lblProgression.Text = e.UserState.ToString();
            this.progressBar1.Visible = true;
        }
        /// <summary>
        /// IsBusy is already false here, so setting DialogResult closes the dialog without
        /// FormClosing cancelling it. For example "ERR:xyz" puts "xyz" in Tag with Abort, while any
        /// other result goes into Tag with OK.
        /// </summary>
        private void bgwSign_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.lblProgression.Text = "";
            this.progressBar1.Visible = false;
            string result = e.Result.ToString();
            if (e.Result.ToString().StartsWith("ERR:"))
            {
                string errorMessage = result.Substring(4);
                LogHelper.Error("Erreur lors de la signature : " + errorMessage);
                base.Tag = errorMessage;
                QUAVITROHelper.Statut = "KO";
                base.DialogResult = System.Windows.Forms.DialogResult.Abort;
                return;
            }
            base.Tag = result;
            base.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        /// <summary>
        /// Disposes the designer container, which holds the context menu, before the base form's
        /// own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds and lays out the controls and wires every event handler used above. The
        /// conditions box starts checked, the quit button closes with Cancel, and the worker
        /// reports progress.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormSignatureOld));
            this.webBrowser1 = new WebBrowser();
            this.chkConditionsGenerales = new System.Windows.Forms.CheckBox();
            this.btnSigner = new System.Windows.Forms.Button();
            this.btnQuitter = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblAutoriteCertification = new System.Windows.Forms.Label();
            this.lblDateExpiration = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblVeuillezSelectionner = new System.Windows.Forms.Label();
            this.bgwSign = new System.ComponentModel.BackgroundWorker();
            this.lblProgression = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            this.webBrowser1.AllowNavigation = false;
            this.webBrowser1.AllowWebBrowserDrop = false;
            this.webBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(870, 335);
            this.webBrowser1.TabIndex = 0;
            this.chkConditionsGenerales.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkConditionsGenerales.AutoSize = true;
            this.chkConditionsGenerales.Checked = true;
            this.chkConditionsGenerales.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkConditionsGenerales.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkConditionsGenerales.Location = new System.Drawing.Point(632, 403);
            this.chkConditionsGenerales.Name = "chkConditionsGenerales";
            this.chkConditionsGenerales.Size = new System.Drawing.Size(200, 17);
            this.chkConditionsGenerales.TabIndex = 1;
            this.chkConditionsGenerales.Text = "J\'accepte les conditions générales";
            this.chkConditionsGenerales.UseVisualStyleBackColor = true;
            this.btnSigner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSigner.BackColor = System.Drawing.SystemColors.HotTrack;
            this.btnSigner.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSigner.Font = new System.Drawing.Font("Segoe UI", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSigner.ForeColor = System.Drawing.Color.White;
            this.btnSigner.Location = new System.Drawing.Point(632, 426);
            this.btnSigner.Name = "btnSigner";
            this.btnSigner.Size = new System.Drawing.Size(97, 28);
            this.btnSigner.TabIndex = 3;
            this.btnSigner.Text = "Signer";
            this.btnSigner.UseVisualStyleBackColor = false;
            this.btnSigner.Click += new System.EventHandler(this.btnSigner_Click);
            this.btnQuitter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnQuitter.BackColor = System.Drawing.SystemColors.HotTrack;
            this.btnQuitter.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnQuitter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnQuitter.Font = new System.Drawing.Font("Segoe UI", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnQuitter.ForeColor = System.Drawing.Color.White;
            this.btnQuitter.Location = new System.Drawing.Point(761, 426);
            this.btnQuitter.Name = "btnQuitter";
            this.btnQuitter.Size = new System.Drawing.Size(97, 28);
            this.btnQuitter.TabIndex = 4;
            this.btnQuitter.Text = "Quitter";
            this.btnQuitter.UseVisualStyleBackColor = false;
            this.btnQuitter.Click += new System.EventHandler(this.btnQuitter_Click);
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.progressBar1.Location = new System.Drawing.Point(596, 432);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(30, 19);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 7;
            this.progressBar1.Visible = false;
            this.lblCertificat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCertificat.AutoSize = true;
            this.lblCertificat.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCertificat.Location = new System.Drawing.Point(36, 415);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(197, 13);
            this.lblCertificat.TabIndex = 8;
            this.lblCertificat.Text = "Certificat utilisé : TEST NOM PRENOM";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBox1.Image = global::ChromeQUAVITROConnector.Properties.Resources.ic_certif_24;
            this.pictureBox1.Location = new System.Drawing.Point(7, 396);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(27, 36);
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            this.lblAutoriteCertification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAutoriteCertification.AutoSize = true;
            this.lblAutoriteCertification.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAutoriteCertification.Location = new System.Drawing.Point(36, 396);
            this.lblAutoriteCertification.Name = "lblAutoriteCertification";
            this.lblAutoriteCertification.Size = new System.Drawing.Size(286, 13);
            this.lblAutoriteCertification.TabIndex = 10;
            this.lblAutoriteCertification.Text = "Autorité de certification : CERTEUROPE ADVANCED V4";
            this.lblAutoriteCertification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblDateExpiration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDateExpiration.AutoSize = true;
            this.lblDateExpiration.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateExpiration.Location = new System.Drawing.Point(36, 434);
            this.lblDateExpiration.Name = "lblDateExpiration";
            this.lblDateExpiration.Size = new System.Drawing.Size(161, 13);
            this.lblDateExpiration.TabIndex = 11;
            this.lblDateExpiration.Text = "Date d\'expiration : 10/06/2016";
            this.lblDateExpiration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.comboBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(12, 368);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(846, 21);
            this.comboBox1.TabIndex = 12;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox1_KeyDown);
            this.comboBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.comboBox1_KeyPress);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            this.lblVeuillezSelectionner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.lblVeuillezSelectionner.AutoSize = true;
            this.lblVeuillezSelectionner.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVeuillezSelectionner.Location = new System.Drawing.Point(14, 346);
            this.lblVeuillezSelectionner.Name = "lblVeuillezSelectionner";
            this.lblVeuillezSelectionner.Size = new System.Drawing.Size(256, 13);
            this.lblVeuillezSelectionner.TabIndex = 13;
            this.lblVeuillezSelectionner.Text = "Veuillez sélectionner votre certificat de signature";
            this.lblVeuillezSelectionner.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bgwSign.WorkerReportsProgress = true;
            this.bgwSign.WorkerSupportsCancellation = true;
            this.bgwSign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSign_DoWork);
            this.bgwSign.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwSign_ProgressChanged);
            this.bgwSign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSign_RunWorkerCompleted);
            this.lblProgression.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgression.Location = new System.Drawing.Point(370, 430);
            this.lblProgression.Name = "lblProgression";
            this.lblProgression.Size = new System.Drawing.Size(216, 23);
            this.lblProgression.TabIndex = 14;
            this.lblProgression.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(870, 466);
            this.Controls.Add(this.lblProgression);
            this.Controls.Add(this.lblVeuillezSelectionner);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.lblDateExpiration);
            this.Controls.Add(this.lblAutoriteCertification);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblCertificat);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnQuitter);
            this.Controls.Add(this.btnSigner);
            this.Controls.Add(this.chkConditionsGenerales);
            this.Controls.Add(this.webBrowser1);
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSignature";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Veuillez vérifier les éléments avant de lancer l\'opération de signature";
            this.TopMost = true;
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FormSignature_HelpButtonClicked);
            this.Activated += new System.EventHandler(this.FormSignature_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSignature_FormClosing);
            this.Load += new System.EventHandler(this.FormSignature_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
