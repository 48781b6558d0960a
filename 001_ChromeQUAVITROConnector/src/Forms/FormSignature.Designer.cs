namespace ChromeQUAVITROConnector.Forms
{
    using System;
    using System.Windows.Forms;

    partial class FormSignature
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel htmlPanelWinform;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel htmlPanelWinformWithDetails;

        private WebBrowser webBrowser1;
        private WebBrowser webBrowserWithDetails;

        private Microsoft.Web.WebView2.WinForms.WebView2 webView21;

        /// <summary>
        /// Libère les ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSignature));
            this.chkConditionsGenerales = new System.Windows.Forms.CheckBox();
            this.btnSigner = new System.Windows.Forms.Button();
            this.btnQuitter = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.linkLabel_Windows = new System.Windows.Forms.LinkLabel();
            this.bgwSign = new System.ComponentModel.BackgroundWorker();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.lblVeuillezSelectionner = new System.Windows.Forms.Label();
            this.cboListeCertificats = new System.Windows.Forms.ComboBox();
            this.sbRefresh = new System.Windows.Forms.Button();
            this.chkDisplayDetails = new System.Windows.Forms.CheckBox();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblDateExpiration = new System.Windows.Forms.Label();
            this.lblAutoriteCertification = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblCertificat = new System.Windows.Forms.Label();
            this.linkLabel_OSX = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.PKCS11_lblProgression = new System.Windows.Forms.Label();
            this.PKCS11_Progressbar = new System.Windows.Forms.ProgressBar();
            this.PKCS11_btnOK = new System.Windows.Forms.Button();
            this.PKCS11_txtCodePin = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkConditionsGenerales
            // 
            this.chkConditionsGenerales.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkConditionsGenerales.AutoSize = true;
            this.chkConditionsGenerales.Checked = true;
            this.chkConditionsGenerales.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkConditionsGenerales.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkConditionsGenerales.Location = new System.Drawing.Point(495, 444);
            this.chkConditionsGenerales.Name = "chkConditionsGenerales";
            this.chkConditionsGenerales.Size = new System.Drawing.Size(15, 14);
            this.chkConditionsGenerales.TabIndex = 1;
            this.chkConditionsGenerales.UseVisualStyleBackColor = true;
            this.chkConditionsGenerales.Visible = false;
            // 
            // btnSigner
            // 
            this.btnSigner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSigner.BackColor = System.Drawing.SystemColors.HotTrack;
            this.btnSigner.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSigner.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSigner.ForeColor = System.Drawing.Color.White;
            this.btnSigner.Location = new System.Drawing.Point(495, 471);
            this.btnSigner.Name = "btnSigner";
            this.btnSigner.Size = new System.Drawing.Size(97, 28);
            this.btnSigner.TabIndex = 3;
            this.btnSigner.Text = "Signer";
            this.btnSigner.UseVisualStyleBackColor = false;
            this.btnSigner.Click += new System.EventHandler(this.btnSigner_Click);
            // 
            // btnQuitter
            // 
            this.btnQuitter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnQuitter.BackColor = System.Drawing.SystemColors.HotTrack;
            this.btnQuitter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnQuitter.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnQuitter.ForeColor = System.Drawing.Color.White;
            this.btnQuitter.Location = new System.Drawing.Point(624, 471);
            this.btnQuitter.Name = "btnQuitter";
            this.btnQuitter.Size = new System.Drawing.Size(97, 28);
            this.btnQuitter.TabIndex = 4;
            this.btnQuitter.Text = "Quitter";
            this.btnQuitter.UseVisualStyleBackColor = false;
            this.btnQuitter.Click += new System.EventHandler(this.btnQuitter_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.progressBar1.Location = new System.Drawing.Point(472, 484);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(17, 15);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 7;
            this.progressBar1.Visible = false;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // linkLabel_Windows
            // 
            this.linkLabel_Windows.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel_Windows.AutoSize = true;
            this.linkLabel_Windows.LinkArea = new System.Windows.Forms.LinkArea(0, 34);
            this.linkLabel_Windows.Location = new System.Drawing.Point(511, 445);
            this.linkLabel_Windows.Margin = new System.Windows.Forms.Padding(0);
            this.linkLabel_Windows.Name = "linkLabel_Windows";
            this.linkLabel_Windows.Size = new System.Drawing.Size(0, 16);
            this.linkLabel_Windows.TabIndex = 14;
            this.linkLabel_Windows.UseCompatibleTextRendering = true;
            this.linkLabel_Windows.Visible = false;
            this.linkLabel_Windows.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // bgwSign
            // 
            this.bgwSign.WorkerReportsProgress = true;
            this.bgwSign.WorkerSupportsCancellation = true;
            this.bgwSign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSign_DoWork);
            this.bgwSign.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwSign_ProgressChanged);
            this.bgwSign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSign_RunWorkerCompleted);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.ItemSize = new System.Drawing.Size(0, 1);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Drawing.Point(0, 0);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(745, 524);
            this.tabControl1.TabIndex = 17;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.lblVeuillezSelectionner);
            this.tabPage1.Controls.Add(this.cboListeCertificats);
            this.tabPage1.Controls.Add(this.sbRefresh);
            this.tabPage1.Controls.Add(this.chkDisplayDetails);
            this.tabPage1.Controls.Add(this.tabControl2);
            this.tabPage1.Controls.Add(this.lblDateExpiration);
            this.tabPage1.Controls.Add(this.lblAutoriteCertification);
            this.tabPage1.Controls.Add(this.pictureBox1);
            this.tabPage1.Controls.Add(this.lblCertificat);
            this.tabPage1.Controls.Add(this.linkLabel_OSX);
            this.tabPage1.Controls.Add(this.btnQuitter);
            this.tabPage1.Controls.Add(this.chkConditionsGenerales);
            this.tabPage1.Controls.Add(this.btnSigner);
            this.tabPage1.Controls.Add(this.progressBar1);
            this.tabPage1.Controls.Add(this.linkLabel_Windows);
            this.tabPage1.Location = new System.Drawing.Point(4, 5);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(737, 515);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "TabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // lblVeuillezSelectionner
            // 
            this.lblVeuillezSelectionner.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVeuillezSelectionner.AutoSize = true;
            this.lblVeuillezSelectionner.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVeuillezSelectionner.Location = new System.Drawing.Point(10, 376);
            this.lblVeuillezSelectionner.Name = "lblVeuillezSelectionner";
            this.lblVeuillezSelectionner.Size = new System.Drawing.Size(256, 13);
            this.lblVeuillezSelectionner.TabIndex = 27;
            this.lblVeuillezSelectionner.Text = "Veuillez sélectionner votre certificat de signature";
            this.lblVeuillezSelectionner.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblVeuillezSelectionner.Visible = false;
            // 
            // cboListeCertificats
            // 
            this.cboListeCertificats.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboListeCertificats.ContextMenuStrip = this.contextMenuStrip1;
            this.cboListeCertificats.FormattingEnabled = true;
            this.cboListeCertificats.Location = new System.Drawing.Point(8, 398);
            this.cboListeCertificats.Name = "cboListeCertificats";
            this.cboListeCertificats.Size = new System.Drawing.Size(709, 21);
            this.cboListeCertificats.TabIndex = 26;
            this.cboListeCertificats.Visible = false;
            this.cboListeCertificats.SelectedIndexChanged += new System.EventHandler(this.cboListeCertificats_SelectedIndexChanged);
            // 
            // sbRefresh
            // 
            this.sbRefresh.Location = new System.Drawing.Point(527, 8);
            this.sbRefresh.Name = "sbRefresh";
            this.sbRefresh.Size = new System.Drawing.Size(75, 23);
            this.sbRefresh.TabIndex = 25;
            this.sbRefresh.Text = "Refresh";
            this.sbRefresh.UseVisualStyleBackColor = true;
            this.sbRefresh.Visible = false;
            this.sbRefresh.Click += new System.EventHandler(this.sbRefresh_Click);
            // 
            // chkDisplayDetails
            // 
            this.chkDisplayDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkDisplayDetails.AutoSize = true;
            this.chkDisplayDetails.Checked = true;
            this.chkDisplayDetails.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDisplayDetails.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkDisplayDetails.Location = new System.Drawing.Point(628, 12);
            this.chkDisplayDetails.Name = "chkDisplayDetails";
            this.chkDisplayDetails.Size = new System.Drawing.Size(93, 17);
            this.chkDisplayDetails.TabIndex = 24;
            this.chkDisplayDetails.Text = "Vue détaillée";
            this.chkDisplayDetails.UseVisualStyleBackColor = true;
            this.chkDisplayDetails.Visible = false;
            this.chkDisplayDetails.CheckedChanged += new System.EventHandler(this.chkDisplayDetails_CheckedChanged);
            // 
            // tabControl2
            // 
            this.tabControl2.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl2.Controls.Add(this.tabPage3);
            this.tabControl2.Controls.Add(this.tabPage4);
            this.tabControl2.Controls.Add(this.tabPage5);
            this.tabControl2.ItemSize = new System.Drawing.Size(0, 1);
            this.tabControl2.Location = new System.Drawing.Point(8, 32);
            this.tabControl2.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.Padding = new System.Drawing.Point(0, 0);
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(713, 337);
            this.tabControl2.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControl2.TabIndex = 23;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel1);
            this.tabPage3.Location = new System.Drawing.Point(4, 5);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(705, 328);
            this.tabPage3.TabIndex = 0;
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(699, 322);
            this.panel1.TabIndex = 17;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.panel2);
            this.tabPage4.Location = new System.Drawing.Point(4, 5);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(705, 328);
            this.tabPage4.TabIndex = 1;
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(699, 322);
            this.panel2.TabIndex = 0;
            // 
            // lblDateExpiration
            // 
            this.lblDateExpiration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblDateExpiration.AutoSize = true;
            this.lblDateExpiration.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateExpiration.Location = new System.Drawing.Point(36, 480);
            this.lblDateExpiration.Name = "lblDateExpiration";
            this.lblDateExpiration.Size = new System.Drawing.Size(161, 13);
            this.lblDateExpiration.TabIndex = 22;
            this.lblDateExpiration.Text = "Date d\'expiration : 10/06/2016";
            this.lblDateExpiration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblAutoriteCertification
            // 
            this.lblAutoriteCertification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAutoriteCertification.AutoSize = true;
            this.lblAutoriteCertification.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAutoriteCertification.Location = new System.Drawing.Point(36, 434);
            this.lblAutoriteCertification.Name = "lblAutoriteCertification";
            this.lblAutoriteCertification.Size = new System.Drawing.Size(286, 13);
            this.lblAutoriteCertification.TabIndex = 21;
            this.lblAutoriteCertification.Text = "Autorité de certification : CERTEUROPE ADVANCED V4";
            this.lblAutoriteCertification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBox1.Image = global::ChromeQUAVITROConnector.Properties.Resources.ic_certif_24;
            this.pictureBox1.Location = new System.Drawing.Point(3, 435);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(27, 36);
            this.pictureBox1.TabIndex = 20;
            this.pictureBox1.TabStop = false;
            // 
            // lblCertificat
            // 
            this.lblCertificat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCertificat.AutoSize = true;
            this.lblCertificat.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCertificat.Location = new System.Drawing.Point(36, 458);
            this.lblCertificat.Name = "lblCertificat";
            this.lblCertificat.Size = new System.Drawing.Size(199, 13);
            this.lblCertificat.TabIndex = 19;
            this.lblCertificat.Text = "Certificat utilisé : TEST NOM PRENOM";
            this.lblCertificat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // linkLabel_OSX
            // 
            this.linkLabel_OSX.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel_OSX.AutoSize = true;
            this.linkLabel_OSX.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabel_OSX.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel_OSX.ForeColor = System.Drawing.Color.Blue;
            this.linkLabel_OSX.Location = new System.Drawing.Point(514, 445);
            this.linkLabel_OSX.Name = "linkLabel_OSX";
            this.linkLabel_OSX.Size = new System.Drawing.Size(0, 13);
            this.linkLabel_OSX.TabIndex = 18;
            this.linkLabel_OSX.Visible = false;
            this.linkLabel_OSX.Click += new System.EventHandler(this.linkLabel_OSX_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.PKCS11_lblProgression);
            this.tabPage2.Controls.Add(this.PKCS11_Progressbar);
            this.tabPage2.Controls.Add(this.PKCS11_btnOK);
            this.tabPage2.Controls.Add(this.PKCS11_txtCodePin);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Location = new System.Drawing.Point(4, 5);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(737, 515);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // PKCS11_lblProgression
            // 
            this.PKCS11_lblProgression.ForeColor = System.Drawing.Color.Black;
            this.PKCS11_lblProgression.Location = new System.Drawing.Point(26, 83);
            this.PKCS11_lblProgression.Name = "PKCS11_lblProgression";
            this.PKCS11_lblProgression.Size = new System.Drawing.Size(394, 20);
            this.PKCS11_lblProgression.TabIndex = 6;
            this.PKCS11_lblProgression.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PKCS11_Progressbar
            // 
            this.PKCS11_Progressbar.Location = new System.Drawing.Point(26, 59);
            this.PKCS11_Progressbar.Name = "PKCS11_Progressbar";
            this.PKCS11_Progressbar.Size = new System.Drawing.Size(394, 12);
            this.PKCS11_Progressbar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.PKCS11_Progressbar.TabIndex = 5;
            this.PKCS11_Progressbar.Visible = false;
            // 
            // PKCS11_btnOK
            // 
            this.PKCS11_btnOK.BackColor = System.Drawing.SystemColors.HotTrack;
            this.PKCS11_btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PKCS11_btnOK.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PKCS11_btnOK.ForeColor = System.Drawing.Color.White;
            this.PKCS11_btnOK.Location = new System.Drawing.Point(323, 25);
            this.PKCS11_btnOK.Name = "PKCS11_btnOK";
            this.PKCS11_btnOK.Size = new System.Drawing.Size(97, 28);
            this.PKCS11_btnOK.TabIndex = 4;
            this.PKCS11_btnOK.Text = "OK";
            this.PKCS11_btnOK.UseVisualStyleBackColor = false;
            this.PKCS11_btnOK.Click += new System.EventHandler(this.btnPKCS11OKCodePin_Click);
            // 
            // PKCS11_txtCodePin
            // 
            this.PKCS11_txtCodePin.BackColor = System.Drawing.Color.White;
            this.PKCS11_txtCodePin.Location = new System.Drawing.Point(163, 29);
            this.PKCS11_txtCodePin.Name = "PKCS11_txtCodePin";
            this.PKCS11_txtCodePin.PasswordChar = '*';
            this.PKCS11_txtCodePin.Size = new System.Drawing.Size(154, 20);
            this.PKCS11_txtCodePin.TabIndex = 1;
            this.PKCS11_txtCodePin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PKCS11_txtCodePin_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Veuillez saisir le code PIN :";
            // 
            // tabPage5
            // 
            this.tabPage5.Location = new System.Drawing.Point(4, 5);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(705, 328);
            this.tabPage5.TabIndex = 2;
            this.tabPage5.Text = "tabPage5";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // FormSignature
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(745, 524);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSignature";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FormSignature_HelpButtonClicked);
            this.Activated += new System.EventHandler(this.FormSignature_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSignature_FormClosing);
            this.Load += new System.EventHandler(this.FormSignature_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.FormSignature_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormSignature_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormSignature_MouseUp);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion


        private CheckBox chkConditionsGenerales;
        private Button btnSigner;
        private Button btnQuitter;
        private ProgressBar progressBar1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private LinkLabel linkLabel_Windows;
        private System.ComponentModel.BackgroundWorker bgwSign;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Panel panel1;
        private Button PKCS11_btnOK;
        private TextBox PKCS11_txtCodePin;
        private Label label1;
        private ProgressBar PKCS11_Progressbar;
        private Label PKCS11_lblProgression;
        private Label linkLabel_OSX;
        private Label lblDateExpiration;
        private Label lblAutoriteCertification;
        private PictureBox pictureBox1;
        private Label lblCertificat;
        private TabControl tabControl2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private Panel panel2;
        private CheckBox chkDisplayDetails;
        private Button sbRefresh;
        private Label lblVeuillezSelectionner;
        private ComboBox cboListeCertificats;
        private TabPage tabPage5;
    }
}
