/*
 * Lists the certificates that CertHelper returns, lets the user pick one, asks for a PIN when
 * needed, and signs in a BackgroundWorker whose result closes the form. Load fills the grid
 * through LoadCertificats and, when exactly one certificate is found and Csc is not UnCoupV1, runs
 * the cell-click path on row 0 by itself. A click stores the chosen certificate in static
 * QUAVITROHelper fields, then either shows the PIN tab or starts bgwSign; the PIN button stores
 * the PIN and starts the same worker with the remembered selectedRow. DoWork checks the PIN,
 * builds and signs a DaldeRexResponse and returns a string that RunWorkerCompleted turns into a
 * PIN message on the form, an Abort with the error in Tag, or OK with the base64 result in Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using ChromeQUAVITROConnector.Properties;
using System.Net.NetworkInformation;

namespace ChromeQUAVITROConnector.Forms
{
	public partial class FormAuthentification : Form
	{
		#region PROPRIETES
		/// <summary>
		/// Row chosen by the last cell click; btnCodePin_Click passes it to the worker again once
		/// the PIN is typed, so a row click must come first.
		/// </summary>
		private DataGridViewRow selectedRow;
		/// <summary>
		/// Index of the row highlighted on hover; it starts at 0, so the first hover over another
		/// row deselects row 0.
		/// </summary>
		private int OldRow = 0;
		/// <summary>
		/// Makes LoadCertificats run only once; it is set true at the end of that method.
		/// </summary>
		public bool IsCertificatsLoaded { get; set; } = false;
		/// <summary>
		/// When true, a click shows the in-progress tab in a small centred window instead of
		/// minimizing the form, and Load leaves a minimized window as it is unless more than one
		/// certificate was loaded.
		/// </summary>
		public bool IsCloud { get; set; } = false;
		#endregion

		#region CONSTRUCTEURS
		public FormAuthentification()
		{
			InitializeComponent();

			this.TopLevel = true;
		}
		#endregion

		/// <summary>
		/// When certificates are already loaded it returns at once and leaves the caller's counter
		/// untouched. Each certificate's base64 RawData is decoded to read the subject and issuer
		/// common names and the NotAfter date; the raw base64 and the mode name go into the hidden
		/// columns that CellClick and DoWork read back by column name.
		/// </summary>
		public void LoadCertificats(ref int nbCertificatsLoaded)
		{
			if (IsCertificatsLoaded) return;

			nbCertificatsLoaded = 0;

			Image Icone = Properties.Resources.ic_certif_24;
			string returnMessage = "";
			List<Cert> certs = CertHelper.GetAllCertificates(ref returnMessage);
			// An empty list is only logged; the loop then adds no rows and the height set below
			// comes out as 39.
			if (certs == null || certs.Count == 0)
			{
				LogHelper.Info("Aucun certificat à afficher");
			}
			foreach (Cert cert in certs)
			{
				X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(cert.RawData));

				string nomCertificat = ToolsNS.Tools.GetCommonName(certificate.SubjectName.Name);
				string delivrePar = ToolsNS.Tools.GetCommonName(certificate.IssuerName.Name);
				DateTime dateValidite = certificate.NotAfter;


				// Values must follow the grid's column order: icon, name, issuer, expiry, hidden
				// base64, hidden mode.
				dataGridView1.Rows.Add(
					Icone,
					nomCertificat,
					delivrePar,
					dateValidite.ToString("dd/MM/yyyy"),
					cert.RawData,
					cert.Mode.ToString());

				nbCertificatsLoaded++;
			}

			// fixer la taille du form selon le nb de certif (max 5)
			int nbRowsMax = 5; // limite d'affichage de la datagridview
			int nbLignesCertif = dataGridView1.Rows.Count;

			// Visible rows are capped at 5, each adding 30 pixels: 3 certificates give 39 + 90 =
			// 129, and 8 certificates give 39 + 150 = 189. Load may later replace this with a
			// 600x300 size.
			int nbLignesMontrees = (nbLignesCertif > nbRowsMax) ? nbRowsMax : nbLignesCertif;
			this.Height = 39 + (nbLignesMontrees * 30);

			IsCertificatsLoaded = true;
		}

		#region EVENTS

		/// <summary>
		/// Selects the row under the pointer as it moves. It does nothing while signing runs, and
		/// nothing over the header or empty area, where RowIndex is -1.
		/// </summary>
		private void dataGridView1_MouseMove(object sender, MouseEventArgs e)
		{
			if (bgwSign.IsBusy) return;

			DataGridView.HitTestInfo h = dataGridView1.HitTest(e.X, e.Y);

			if (h.RowIndex >= 0 && h.RowIndex != OldRow)
			{
				dataGridView1.Rows[OldRow].Selected = false;
				dataGridView1.Rows[h.RowIndex].Selected = true;
				OldRow = h.RowIndex;
			}

		}
		/// <summary>
		/// Cancels with an empty Tag, meaning no signature; setting DialogResult closes a form
		/// shown with ShowDialog.
		/// </summary>
		private void pictureBox1_Click(object sender, EventArgs e)
		{
			this.Tag = string.Empty; // aucune signature ramenée
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		/// <summary>
		/// KeyPreview is set on the form, so Escape reaches this handler even while the grid or the
		/// PIN box has focus.
		/// </summary>
		private void FormAuthentification_KeyDown(object sender, KeyEventArgs e)
		{
			//Escape = cancel
			if (e.KeyCode.Equals(Keys.Escape))
			{
				this.Tag = string.Empty; // aucune signature ramenée
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			}
		}
		#endregion

		/// <summary>
		/// Load also calls this with a null sender and cell (0, 0). Clicks are ignored while the
		/// worker is busy and on the header row (-1).
		/// </summary>
		private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (bgwSign.IsBusy) return;
			try
			{
				if (e.RowIndex == -1)
				{
					// Clic sur le column header
					return;
				}

				selectedRow = dataGridView1.Rows[e.RowIndex];

				// Je récupère la chaine X509Certificat
				string certificatBase64 = Convert.ToString(selectedRow.Cells["x509Certificat"].Value);
				// DoWork sets this field again from the row it receives, so both paths hold the
				// same certificate.
				QUAVITROHelper.X509Cert = certificatBase64;

				// selection du certificat
				string returnMessage = string.Empty;
				// The list is read again to find the Cert whose RawData matches the hidden base64,
				// because the PKCS11 DLL path lives on that object.
				List<Cert> certObjects = CertHelper.GetAllCertificates(ref returnMessage);
				Cert CertObject = null;
				foreach (Cert c in certObjects)
				{
					if (c.RawData.Equals(certificatBase64))
					{
						CertObject = c;
						break;
					}
				}

				// on recupere le champ modecapipkcs11
				string LabelMode = Convert.ToString(selectedRow.Cells["ModeCAPIPKCS11"].Value);

				//On recupere le DLL associé au certificat					
				if (LabelMode.Equals("PKCS11"))
				{
					QUAVITROHelper.ListeDLL = CertObject.PKCS11_CheminDLL;
				}

				// si mode PKCS11 on demande le code PIN
				if (LabelMode.Equals("PKCS11") & string.IsNullOrEmpty(QUAVITROHelper.CodePin))
				{
					// Hides the grid page and switches to tab 1, the PIN page, then returns
					// without starting the worker; btnCodePin_Click starts it once a PIN is typed.
					// A PIN already stored in CodePin skips this step.
					for (int i = 0; i < tabPageDGV.Controls.Count; i++)
					{
						tabPageDGV.Controls[i].Visible = false;
					}

					this.tabControl1.SelectTab(1);
					this.Text = "Veuillez saisir le code PIN";
					this.txtCodePin.Focus();
					return;
				}

				if (LabelMode.Equals("CLOUD"))
				{
					// CLOUD asks for a PIN only when the cloud data requires one and no PIN is
					// stored yet.
					if (string.IsNullOrEmpty(QUAVITROHelper.CodePin) && QUAVITROHelper.CloudSignatureData.IsCodePinRequis)
					{
						for (int i = 0; i < tabPageDGV.Controls.Count; i++)
						{
							tabPageDGV.Controls[i].Visible = false;
						}

						this.tabControl1.SelectTab(1);
						this.Text = "Veuillez saisir le code PIN";
						this.txtCodePin.Focus();
						return;
					}
				}

				// Cloud signing shows the in-progress tab in a small centred window; the other
				// modes minimize the form and drop TopMost, and RunWorkerCompleted sets TopMost
				// again on success.
				if (IsCloud)
				{
					this.Text = "Authentification en cours";
					tabControl1.SelectedIndex = 2;
					this.Width = 269;
					this.Height = 146;
					CenterToScreen();
				}
				else
				{
					// ferme et "cache" la fenetre pour donner un ressenti de validation
					dataGridView1.Dock = DockStyle.Top;
					dataGridView1.Enabled = false;
					FormBorderStyle = FormBorderStyle.FixedSingle;
					WindowState = FormWindowState.Minimized;
					TopMost = false;
				}
				// The row is the worker argument; DoWork reads its cells by column name.
				bgwSign.RunWorkerAsync(selectedRow);
			}
			catch (Exception ex)
			{
				// Errors are only logged here; the form stays open and no result is set.
				LogHelper.Error("dataGridView1_CellClick > Erreur > " + ex.Message + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs on the worker thread. The result is base64 XML on success, ERR_20, ERR_07 plus a
		/// count, or "ERR:" followed by an error message.
		/// </summary>
		private void bgwSign_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataGridViewRow dgvr = (DataGridViewRow)e.Argument;
				string nomCertificat = Convert.ToString(dgvr.Cells["CertificateName"].Value);
				string certificatBase64 = Convert.ToString(dgvr.Cells["x509Certificat"].Value);
				string LabelMode = Convert.ToString(dgvr.Cells["ModeCAPIPKCS11"].Value);

				LogHelper.Info("Certificat utilisé pour l'authentification : " + nomCertificat);

				// FilterSerial holds the serial in hex, and HexToDec turns it into decimal for the
				// signed object.
				QUAVITROHelper.X509Cert = certificatBase64;
				X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(QUAVITROHelper.X509Cert));
				QUAVITROHelper.FilterSerial = cert.SerialNumber;

				// Both flags start false, so a Mode matched by no case below goes down the
				// incorrect-PIN path.
				bool checkCodePinOk = false;
				bool isCodePinLocked = false;

				// selection du certificat
				string returnMessage = string.Empty;
				List<Cert> certObjects = CertHelper.GetAllCertificates(ref returnMessage);
				Cert CertObject = null;
				foreach (Cert c in certObjects)
				{
					if (c.RawData.Equals(certificatBase64))
					{
						CertObject = c;
						break;
					}
				}

				// The Cert object's Mode chooses the PIN check, while the LabelMode string from
				// the row chooses the signing mode further down.
				switch (CertObject.Mode)
				{
					case EnumMode.CLOUD:

						if (QUAVITROHelper.CloudSignatureData.IsCodePinRequis)
						{
							// The PIN is checked together with DataToSign, sent as a single-item
							// hash array. A failure throws, so the catch returns "ERR:" plus that
							// message rather than the plain ERR_07 result built below.
							List<string> hashes = new List<string>() { QUAVITROHelper.DataToSign };
							string[] hashesArray = hashes.ToArray();
							checkCodePinOk = ChromeQUAVITROConnector_DLL.CSCHelper.IsCodePinCorrect(QUAVITROHelper.CodePin, CertObject, hashesArray, ref returnMessage);
							// check du code pin
							if (!checkCodePinOk)
							{
								throw new Exception(MessagesRetour.ERR_07_CODE_PIN_INCORRECT);
							}
						}
						else
						{
							checkCodePinOk = true;
							// With no PIN required the check counts as passed and the SAD value is
							// cleared.
							QUAVITROHelper.CloudSignatureData.SAD = string.Empty;
						}
						break;
					case EnumMode.CAPI:
						checkCodePinOk = true;
						isCodePinLocked = false;
						break;
					// Android skips the check. Elsewhere isCodePinCorrect may set isCodePinLocked,
					// and any non-empty returnMessage throws even when the PIN matched.
					case EnumMode.PKCS11:
						// pour la fonction isCodePinCorrect le CK_USER_PIN est déja chargé en attibut car dlllibrary.login a déja été fait pour lister les slots etc...
						if (PlatformHelper.RunningPlatform().Equals(Platform.Android))
						{
							checkCodePinOk = true;
						}
						else
						{
							checkCodePinOk = PKCS11Helper.isCodePinCorrect(QUAVITROHelper.CodePin, CertObject, ref isCodePinLocked, ref returnMessage);
							//on lance une exception si le chargement du PFX se passe mal
							if (!string.IsNullOrEmpty(returnMessage))
							{
								throw new Exception(returnMessage);
							}
						}
						break;
				}
				// A locked PIN gives ERR_20; otherwise ERR_07 followed by the tries left, so 2
				// tries give ERR_07 + "2", which RunWorkerCompleted reads after the prefix.
				if (!checkCodePinOk)
				{
					if (isCodePinLocked)
					{
						e.Result = MessagesRetour.ERR_20_PIN_LOCKED;
					}
					else
					{
						// Android keeps 3, which RunWorkerCompleted treats as no count to show.
						int nbTentativesRestantes = 3;

						if (!PlatformHelper.RunningPlatform().Equals(Platform.Android))
						{
							nbTentativesRestantes = PKCS11Helper.GetNbTentativesRestantesPKCS11(CertObject);
						}

						e.Result = MessagesRetour.ERR_07_CODE_PIN_INCORRECT + nbTentativesRestantes;
					}
					return;
				}

				// preparation de l'objet à signer
				DaldeRexResponse.EnumModeDaldeRexResponse modeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.QUAVITRO;
				if (QUAVITROHelper.isItce)
				{
					LogHelper.Info("ModeDaldeRexResponse = ITCE");
					modeDaldeRexResponse = DaldeRexResponse.EnumModeDaldeRexResponse.ITCE;
				}
				else
				{
					LogHelper.Info("ModeDaldeRexResponse = QUAVITRO");
				}

				// The two timestamps are read from the clock separately, in a compact and an
				// ISO-like format; the certificate base64 is split by SpliceText at 76, and
				// DataToSign fills both data fields.
				DaldeRexResponse objetASigner = new DaldeRexResponse
				{
					dataHtml = QUAVITROHelper.DataToSign,
					date_heure = DateTime.Now.ToString("yyyyMMdd_HHmmss"),
					serialNumber_Certificate = ToolsNS.Tools.HexToDec(QUAVITROHelper.FilterSerial),
					x509Certificate = DaldeRexResponse.SpliceText(QUAVITROHelper.X509Cert, 76),
					SigningTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
					ModeDaldeRexResponse = modeDaldeRexResponse,
					DataUtilToSign = QUAVITROHelper.DataToSign
				};

				// on calcule les valeurs du hash du document et hash des signed attributes			
				objetASigner.CalculerHashXades();

				DaldeRexResponse.EnumMode modeSignature = 0;
				// Maps the hidden column text to the signing mode; any other text ends with "ERR:"
				// plus ERR_12.
				switch (LabelMode)
				{
					case "CLOUD":
						modeSignature = DaldeRexResponse.EnumMode.CLOUD;
						break;
					case "CAPI":
						modeSignature = DaldeRexResponse.EnumMode.CAPI;
						break;
					case "PKCS11":
						modeSignature = DaldeRexResponse.EnumMode.PKCS11;
						break;
					default:
						{
							LogHelper.Error("Le protocole utilsé pour l'authentification n'a pas été reconnu : '" + LabelMode + "'");
							e.Result = "ERR:" + MessagesRetour.ERR_12_UNKNOWN_PROTOCOL;
							return;
						}
				}
				returnMessage = string.Empty;
				// SignedInfo is signed first. A message containing "annulée" or "cancelled", in
				// any case, becomes ERR_11; any other message is thrown as it is, and the catch
				// gives both an "ERR:" prefix.
				objetASigner.SignerSignedInfo(modeSignature, ref returnMessage);
				if (!string.IsNullOrEmpty(returnMessage))
				{
					if (returnMessage.ToLower().Contains("annulée") || returnMessage.ToLower().Contains("cancelled"))
					{
						throw new Exception(MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
					}
					else
					{
						throw new Exception(returnMessage);
					}
				}

				returnMessage = string.Empty;
				// A failure here is logged with its detail but reported only as the general
				// ERR_01.
				objetASigner.SignerDataUtil(modeSignature, ref returnMessage);
				if (!string.IsNullOrEmpty(returnMessage))
				{

					LogHelper.Error("Erreur interne lors de la signature de la donnée utile : " + returnMessage);
					e.Result = "ERR:" + MessagesRetour.ERR_01_INTERNE;
					return;
				}

				// génération d'un XML complet

				// 3) son résultat encodé en base64 est transmis au HTML
				e.Result = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(objetASigner.ToString()));
			}
			catch (Exception ex)
			{
				LogHelper.Error("bgwSign_DoWork > Erreur > " + ex.Message + ex.StackTrace);
				// Every exception, including the PIN and cancel ones thrown above, ends as "ERR:"
				// plus its message.
				e.Result = "ERR:" + ex.Message;
			}
		}

		private void bgwSign_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs on the UI thread and tests the result in this order: the PIN_INCORRECT text,
		/// ERR_20, ERR_07, the "ERR:" prefix, and otherwise success.
		/// </summary>
		private void bgwSign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// on réinitialise les objets de la progressbar
			lblProgression.Text = "";
			lblProgression.ForeColor = System.Drawing.Color.Black;
			progressBar1.Visible = false;

			lblProgression.Text = "";
			lblProgression.ForeColor = System.Drawing.Color.Black;
			progressBar1.Visible = false;

			string messageRetour = e.Result.ToString();
			LogHelper.Debug("bgwSign_RunWorkerCompleted > MessageRetour = " + messageRetour);

			// A result containing PIN_INCORRECT is replaced by the bare ERR_07, so any count is
			// dropped and the default of 3 applies.
			if (messageRetour.Contains("PIN_INCORRECT"))
			{
				//Cas particulier de retour ICS
				messageRetour = MessagesRetour.ERR_07_CODE_PIN_INCORRECT;
			}
			// code PIN incorrect					
			if (messageRetour.StartsWith(MessagesRetour.ERR_20_PIN_LOCKED))
			{
				// The form stays open with a red message; the PIN controls are not re-enabled
				// here.
				LogHelper.Error("CAS0:Code PIN locked");

				string erreur = "Code PIN incorrect (certificat potentiellement bloqué)";
				lblProgression.Text = erreur;
				lblProgression.ForeColor = System.Drawing.Color.Red;
				return;
			}
			if (messageRetour.StartsWith(MessagesRetour.ERR_07_CODE_PIN_INCORRECT))
			{
				LogHelper.Error("CAS1:Code PIN incorrect remonté");

				// Re-enabled so the user can try again; selectedRow is unchanged, so the next
				// attempt signs with the same certificate.
				sbCodePin.Enabled = true; ;
				txtCodePin.Enabled = true;

				string erreur = "Code PIN erroné, merci de le saisir à nouveau";

				// The text after the ERR_07 prefix is the count: 2 adds the tries left, 1 warns of
				// the last try, 3 or empty keeps the base text, and any other number such as 0
				// shows just "Code PIN incorrect".
				string msgNbTentativesRestantes = messageRetour.Substring(MessagesRetour.ERR_07_CODE_PIN_INCORRECT.Length);
				if (string.IsNullOrEmpty(msgNbTentativesRestantes))
				{
					// pas de nb de tentative remonté par défaut 3
					msgNbTentativesRestantes = "3";
				}

				int nbTentativesRestantes = Convert.ToInt32(msgNbTentativesRestantes);

				if (nbTentativesRestantes != 3)
				{
					if (nbTentativesRestantes == 2)
					{
						erreur = erreur + " (Nombre de tentatives restantes = " + msgNbTentativesRestantes + ")";
					}
					else if (nbTentativesRestantes == 1)
					{
						erreur = erreur + " (Dernière tentative avant blocage)";
					}
					else
					{
						erreur = "Code PIN incorrect";
					}
				}


				lblProgression.Visible = true;
				lblProgression.Text = erreur;
				lblProgression.ForeColor = System.Drawing.Color.Red;
				LogHelper.Error("erreur = " + erreur);
				return;
			}
			if (messageRetour.StartsWith("ERR:"))
			{
				LogHelper.Error("CAS2:" + messageRetour);

				//Erreur présente dans le retour du ICS
				string erreur = messageRetour.Substring(4);
				LogHelper.Error("Erreur lors de l'authentification : " + erreur);

				this.Tag = erreur;

				QUAVITROHelper.Statut = "KO";
				this.DialogResult = System.Windows.Forms.DialogResult.Abort;
			}
			else
			{
				// signature réussie				
				this.TopMost = true; // on remet la fenetre au premier plan avant de switcher sur l'autre appli

				// Tag holds the base64 of the signed XML.
				this.Tag = e.Result.ToString();

				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				return;
			}
		}

		private void FormAuthentification_Load(object sender, EventArgs e)
		{
			// Rows are 40 pixels high, replacing the 50 set in the designer.
			dataGridView1.RowTemplate.Height = 40;

			// Load Certificates
			int nbCertificatsLoaded = 0;
			LoadCertificats(ref nbCertificatsLoaded);

			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dataGridView1.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			dataGridView1.Columns[0].Width = 35;
			dataGridView1.Columns[1].Width = 300;

			System.Windows.Forms.Application.EnableVisualStyles();


			// The window is restored unless it is cloud mode, in which case a minimized window is
			// restored only when more than one certificate is listed.
			if (!IsCloud || (nbCertificatsLoaded > 1 && this.WindowState == FormWindowState.Minimized))
			{
				this.WindowState = FormWindowState.Normal;
			}
			if (PlatformHelper.RunningPlatform().Equals(Platform.Android))
			{
				this.Size = new System.Drawing.Size(600, 300);
			}
			else
			{
				this.Text = "Veuillez sélectionner le certificat afin de vous authentifier";
			}

			Activate();

			// With a single certificate the click is simulated on row 0, which shows the PIN tab
			// or starts signing at once; returning keeps the current size, while every other case
			// gets 600x300.
			if (nbCertificatsLoaded == 1 && QUAVITROHelper.CloudSignatureData.Csc != ChromeQUAVITROConnector_DLL.CloudSignatureResponse.EnumCSC.UnCoupV1)
			{
				// on contourne la saisie du code PIN si mode cloud
				dataGridView1_CellClick(null, new DataGridViewCellEventArgs(0, 0));
				return;
			}
			else
			{
				this.Size = new System.Drawing.Size(600, 300);
			}
		}

		private void FormAuthentification_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is refused while signing runs, so Escape or the close box have no effect
			// until the worker ends.
			if (bgwSign.IsBusy) e.Cancel = true;
		}

		/// <summary>
		/// An empty PIN only shows a red prompt. Otherwise the button and box are disabled until
		/// the result comes back, and the PIN is kept in static CodePin, which lets later clicks
		/// skip the PIN tab.
		/// </summary>
		private void btnCodePin_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(txtCodePin.Text))
			{
				this.lblProgression.Text = "Veuillez saisir le code PIN";
				this.lblProgression.ForeColor = System.Drawing.Color.Red;
				this.lblProgression.Visible = true;
				return;
			}
			this.lblProgression.Visible = true;
			this.lblProgression.Text = "Authentification en cours ...";
			this.lblProgression.ForeColor = System.Drawing.Color.Black;
			sbCodePin.Enabled = false;
			txtCodePin.Enabled = false;
			progressBar1.Visible = true;
			lblProgression.Visible = true;

			QUAVITROHelper.CodePin = this.txtCodePin.Text;
			// procédure copiée du dataGridView1_CellClick
			bgwSign.RunWorkerAsync(selectedRow);
		}

		private void txtCodePin_KeyDown(object sender, KeyEventArgs e)
		{
			//Return = Return
			if (e.KeyCode.Equals(Keys.Return))
			{
				// Enter runs the button handler, which reads neither argument, so null is passed
				// for both.
				btnCodePin_Click(null, null);
			}
		}
	}
}
