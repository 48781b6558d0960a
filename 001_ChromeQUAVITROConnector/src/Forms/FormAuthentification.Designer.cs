namespace ChromeQUAVITROConnector.Forms
{
	partial class FormAuthentification
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAuthentification));
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.ImgCertificat = new System.Windows.Forms.DataGridViewImageColumn();
			this.CertificateName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.DelivrePar = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ValidTo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.x509Certificat = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ModeCAPIPKCS11 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataSet1 = new System.Data.DataSet();
			this.dtCertificats = new System.Data.DataTable();
			this.X509Cert = new System.Data.DataColumn();
			this.IconeCert = new System.Data.DataColumn();
			this.DateValidite = new System.Data.DataColumn();
			this.NomCertificat = new System.Data.DataColumn();
			this.IssuerName = new System.Data.DataColumn();
			this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
			this.bgwSign = new System.ComponentModel.BackgroundWorker();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lblCodePin = new System.Windows.Forms.Label();
			this.txtCodePin = new System.Windows.Forms.TextBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageDGV = new System.Windows.Forms.TabPage();
			this.tabPageSaisieCodePin = new System.Windows.Forms.TabPage();
			this.sbCodePin = new System.Windows.Forms.Button();
			this.lblProgression = new System.Windows.Forms.Label();
			this.tabPageInProgress = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar2 = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dtCertificats)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPageDGV.SuspendLayout();
			this.tabPageSaisieCodePin.SuspendLayout();
			this.tabPageInProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(0, 114, 198);
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.White;
			this.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridView1.BackgroundColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.dataGridView1.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.dataGridView1.ColumnHeadersHeight = 40;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ImgCertificat,
			this.CertificateName,
			this.DelivrePar,
			this.ValidTo,
			this.x509Certificat,
			this.ModeCAPIPKCS11});
			this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView1.Location = new System.Drawing.Point(0, 0);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowHeadersVisible = false;
			dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			dataGridViewCellStyle3.ForeColor = System.Drawing.Color.Black;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(0, 114, 198);
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.White;
			this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.dataGridView1.RowTemplate.Height = 50;
			this.dataGridView1.RowTemplate.ReadOnly = true;
			this.dataGridView1.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new System.Drawing.Size(456, 192);
			this.dataGridView1.TabIndex = 0;
			this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
			this.dataGridView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseMove);
			// 
			// ImgCertificat
			// 
			this.ImgCertificat.FillWeight = 78.71883F;
			this.ImgCertificat.HeaderText = "";
			this.ImgCertificat.Image = global::ChromeQUAVITROConnector.Properties.Resources.ic_certif_24;
			this.ImgCertificat.Name = "ImgCertificat";
			this.ImgCertificat.Width = 20;
			// 
			// CertificateName
			// 
			dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CertificateName.DefaultCellStyle = dataGridViewCellStyle4;
			this.CertificateName.FillWeight = 102.9905F;
			this.CertificateName.HeaderText = "Nom du certificat";
			this.CertificateName.Name = "CertificateName";
			this.CertificateName.ReadOnly = true;
			this.CertificateName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.CertificateName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.CertificateName.Width = 300;
			// 
			// DelivrePar
			// 
			dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle5.Font = new System.Drawing.Font("Segoe UI", 9.75F);
			this.DelivrePar.DefaultCellStyle = dataGridViewCellStyle5;
			this.DelivrePar.FillWeight = 102.9905F;
			this.DelivrePar.HeaderText = "Délivré par";
			this.DelivrePar.Name = "DelivrePar";
			this.DelivrePar.ReadOnly = true;
			this.DelivrePar.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.DelivrePar.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.DelivrePar.Width = 150;
			// 
			// ValidTo
			// 
			dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle6.Font = new System.Drawing.Font("Segoe UI", 9.75F);
			this.ValidTo.DefaultCellStyle = dataGridViewCellStyle6;
			this.ValidTo.FillWeight = 102.9905F;
			this.ValidTo.HeaderText = "Expire le";
			this.ValidTo.Name = "ValidTo";
			this.ValidTo.ReadOnly = true;
			this.ValidTo.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.ValidTo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// x509Certificat
			// 
			this.x509Certificat.FillWeight = 112.3096F;
			this.x509Certificat.HeaderText = "x509Certificat";
			this.x509Certificat.Name = "x509Certificat";
			this.x509Certificat.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.x509Certificat.Visible = false;
			// 
			// ModeCAPIPKCS11
			// 
			this.ModeCAPIPKCS11.HeaderText = "ModeCAPIPKCS11";
			this.ModeCAPIPKCS11.Name = "ModeCAPIPKCS11";
			this.ModeCAPIPKCS11.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.ModeCAPIPKCS11.Visible = false;
			// 
			// dataSet1
			// 
			this.dataSet1.DataSetName = "NewDataSet";
			this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
			this.dtCertificats});
			// 
			// dtCertificats
			// 
			this.dtCertificats.Columns.AddRange(new System.Data.DataColumn[] {
			this.X509Cert,
			this.IconeCert,
			this.DateValidite,
			this.NomCertificat,
			this.IssuerName});
			this.dtCertificats.TableName = "dtCertificats";
			// 
			// X509Cert
			// 
			this.X509Cert.ColumnName = "X509Cert";
			// 
			// IconeCert
			// 
			this.IconeCert.ColumnName = "IconeCert";
			// 
			// DateValidite
			// 
			this.DateValidite.ColumnName = "DateValidite";
			// 
			// NomCertificat
			// 
			this.NomCertificat.ColumnName = "NomCertificat";
			// 
			// IssuerName
			// 
			this.IssuerName.ColumnName = "IssuerName";
			// 
			// dataGridViewImageColumn1
			// 
			this.dataGridViewImageColumn1.FillWeight = 50.76142F;
			this.dataGridViewImageColumn1.HeaderText = "";
			this.dataGridViewImageColumn1.Image = global::ChromeQUAVITROConnector.Properties.Resources.ic_certif_24;
			this.dataGridViewImageColumn1.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
			this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
			this.dataGridViewImageColumn1.Width = 54;
			// 
			// bgwSign
			// 
			this.bgwSign.WorkerReportsProgress = true;
			this.bgwSign.WorkerSupportsCancellation = true;
			this.bgwSign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSign_DoWork);
			this.bgwSign.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwSign_ProgressChanged);
			this.bgwSign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSign_RunWorkerCompleted);
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(95, 163);
			this.progressBar1.MarqueeAnimationSpeed = 50;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(367, 11);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 1;
			this.progressBar1.Visible = false;
			// 
			// lblCodePin
			// 
			this.lblCodePin.AutoSize = true;
			this.lblCodePin.Location = new System.Drawing.Point(67, 89);
			this.lblCodePin.Name = "lblCodePin";
			this.lblCodePin.Size = new System.Drawing.Size(160, 13);
			this.lblCodePin.TabIndex = 2;
			this.lblCodePin.Text = "Veuillez renseigner le code PIN :";
			// 
			// txtCodePin
			// 
			this.txtCodePin.BackColor = System.Drawing.Color.White;
			this.txtCodePin.Location = new System.Drawing.Point(259, 86);
			this.txtCodePin.Name = "txtCodePin";
			this.txtCodePin.PasswordChar = '*';
			this.txtCodePin.Size = new System.Drawing.Size(83, 20);
			this.txtCodePin.TabIndex = 3;
			this.txtCodePin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtCodePin_KeyDown);
			// 
			// tabControl1
			// 
			this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl1.Controls.Add(this.tabPageDGV);
			this.tabControl1.Controls.Add(this.tabPageSaisieCodePin);
			this.tabControl1.Controls.Add(this.tabPageInProgress);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.ItemSize = new System.Drawing.Size(0, 1);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Padding = new System.Drawing.Point(0, 0);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(464, 201);
			this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.tabControl1.TabIndex = 5;
			// 
			// tabPageDGV
			// 
			this.tabPageDGV.Controls.Add(this.dataGridView1);
			this.tabPageDGV.Location = new System.Drawing.Point(4, 5);
			this.tabPageDGV.Margin = new System.Windows.Forms.Padding(0);
			this.tabPageDGV.Name = "tabPageDGV";
			this.tabPageDGV.Size = new System.Drawing.Size(456, 192);
			this.tabPageDGV.TabIndex = 1;
			this.tabPageDGV.Text = "tabPage2";
			this.tabPageDGV.UseVisualStyleBackColor = true;
			// 
			// tabPageSaisieCodePin
			// 
			this.tabPageSaisieCodePin.Controls.Add(this.sbCodePin);
			this.tabPageSaisieCodePin.Controls.Add(this.lblProgression);
			this.tabPageSaisieCodePin.Controls.Add(this.progressBar1);
			this.tabPageSaisieCodePin.Controls.Add(this.lblCodePin);
			this.tabPageSaisieCodePin.Controls.Add(this.txtCodePin);
			this.tabPageSaisieCodePin.Location = new System.Drawing.Point(4, 5);
			this.tabPageSaisieCodePin.Margin = new System.Windows.Forms.Padding(0);
			this.tabPageSaisieCodePin.Name = "tabPageSaisieCodePin";
			this.tabPageSaisieCodePin.Size = new System.Drawing.Size(576, 252);
			this.tabPageSaisieCodePin.TabIndex = 0;
			this.tabPageSaisieCodePin.Text = "tabPageSaisieCodePin";
			this.tabPageSaisieCodePin.UseVisualStyleBackColor = true;
			// 
			// sbCodePin
			// 
			this.sbCodePin.BackColor = System.Drawing.SystemColors.HotTrack;
			this.sbCodePin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.sbCodePin.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sbCodePin.ForeColor = System.Drawing.Color.White;
			this.sbCodePin.Location = new System.Drawing.Point(387, 79);
			this.sbCodePin.Name = "sbCodePin";
			this.sbCodePin.Size = new System.Drawing.Size(97, 31);
			this.sbCodePin.TabIndex = 6;
			this.sbCodePin.Text = "OK";
			this.sbCodePin.UseVisualStyleBackColor = false;
			this.sbCodePin.Click += new System.EventHandler(this.btnCodePin_Click);
			// 
			// lblProgression
			// 
			this.lblProgression.Location = new System.Drawing.Point(92, 138);
			this.lblProgression.Name = "lblProgression";
			this.lblProgression.Size = new System.Drawing.Size(370, 22);
			this.lblProgression.TabIndex = 5;
			this.lblProgression.Text = "Authentification en cours ...";
			this.lblProgression.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblProgression.Visible = false;
			// 
			// tabPageInProgress
			// 
			this.tabPageInProgress.Controls.Add(this.progressBar2);
			this.tabPageInProgress.Controls.Add(this.label1);
			this.tabPageInProgress.Location = new System.Drawing.Point(4, 5);
			this.tabPageInProgress.Name = "tabPageInProgress";
			this.tabPageInProgress.Size = new System.Drawing.Size(456, 192);
			this.tabPageInProgress.TabIndex = 2;
			this.tabPageInProgress.Text = "tabPageInProgress";
			this.tabPageInProgress.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(22, 23);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(193, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Signature en cours, veuillez patienter ...";
			// 
			// progressBar2
			// 
			this.progressBar2.Location = new System.Drawing.Point(25, 51);
			this.progressBar2.Name = "progressBar2";
			this.progressBar2.Size = new System.Drawing.Size(190, 15);
			this.progressBar2.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar2.TabIndex = 1;
			// 
			// FormAuthentification
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(580, 251);
			this.Controls.Add(this.tabControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(600, 300);
			this.MinimizeBox = false;
			this.Name = "FormAuthentification";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Veuillez selectionner le certificat afin de vous authentifier";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAuthentification_FormClosing);
			this.Load += new System.EventHandler(this.FormAuthentification_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormAuthentification_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dtCertificats)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabPageDGV.ResumeLayout(false);
			this.tabPageSaisieCodePin.ResumeLayout(false);
			this.tabPageSaisieCodePin.PerformLayout();
			this.tabPageInProgress.ResumeLayout(false);
			this.tabPageInProgress.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Data.DataSet dataSet1;
		private System.Data.DataTable dtCertificats;
		private System.Data.DataColumn X509Cert;
		private System.Data.DataColumn IconeCert;
		private System.Data.DataColumn DateValidite;
		private System.Data.DataColumn NomCertificat;
		private System.Data.DataColumn IssuerName;
		private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
		private System.Windows.Forms.DataGridViewImageColumn ImgCertificat;
		private System.Windows.Forms.DataGridViewTextBoxColumn CertificateName;
		private System.Windows.Forms.DataGridViewTextBoxColumn DelivrePar;
		private System.Windows.Forms.DataGridViewTextBoxColumn ValidTo;
		private System.Windows.Forms.DataGridViewTextBoxColumn x509Certificat;
		private System.Windows.Forms.DataGridViewTextBoxColumn ModeCAPIPKCS11;
		private System.ComponentModel.BackgroundWorker bgwSign;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label lblCodePin;
		private System.Windows.Forms.TextBox txtCodePin;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageSaisieCodePin;
		private System.Windows.Forms.TabPage tabPageDGV;
		private System.Windows.Forms.Label lblProgression;
		private System.Windows.Forms.Button sbCodePin;
		private System.Windows.Forms.TabPage tabPageInProgress;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar2;
	}
}
