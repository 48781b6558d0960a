/*
 * Shows a fixed-size dialog that stays on top and is built in code. The constructor lays out the
 * controls, then picks the message and its colour from the installation result and appends the
 * executable's version. Enter or OK closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChromeQUAVITROConnector.Forms
{
    /// <summary>
    /// Tells that the connector is installed and up to date, or that its installation failed.
    /// It is also the about box (ShowAPropos, the help button of the signing form).
    /// </summary>
    public class FormExeAJour : Form
    {
        private Label lblMessage;
        private Label lblVersion;
        private Button btnOK;

        public FormExeAJour(bool installationReussie)
        {
            // This must come first, because lblMessage and lblVersion are null until
            // InitializeComponent creates them, and setting their text earlier would throw.
            InitializeComponent();
            if (installationReussie)
            {
                this.lblMessage.Text = "Le connecteur de sécurité est installé et à jour.";
            }
            else
            {
                this.lblMessage.Text = "L'installation du connecteur de sécurité a échoué." + Environment.NewLine + "Le détail figure dans le journal (dossier log).";
                this.lblMessage.ForeColor = Color.Red;
            }
            this.lblVersion.Text = "Version " + Program.VersionExecutable;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// AcceptButton set below makes Enter click btnOK, so the keyboard closes the dialog
        /// through btnOK_Click as well.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.lblVersion = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lblMessage.Font = new Font("Segoe UI", 9.75F);
            this.lblMessage.Location = new Point(12, 15);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(360, 40);
            this.lblVersion.Font = new Font("Segoe UI", 8.25F);
            this.lblVersion.Location = new Point(12, 62);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(200, 20);
            this.btnOK.BackColor = SystemColors.HotTrack;
            this.btnOK.FlatStyle = FlatStyle.Flat;
            this.btnOK.ForeColor = Color.White;
            this.btnOK.Location = new Point(275, 58);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(97, 28);
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.AcceptButton = this.btnOK;
            this.BackColor = Color.White;
            this.ClientSize = new Size(384, 98);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormExeAJour";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Connecteur de sécurité";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
