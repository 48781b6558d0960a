/*
 * Builds a small modal PIN prompt in code: a masked text box with OK and Annuler buttons. Each
 * button's DialogResult closes the form when it is shown with ShowDialog. Only OK's click handler
 * writes the typed text into the shared QUAVITROHelper.CodePin. Enter and Escape map to OK and
 * Annuler through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;

namespace ChromeQUAVITROConnector.Forms
{
    /// <summary>
    /// Modal PIN dialog opened by PKCS11Helper when no PIN came with the message. OK stores the
    /// typed PIN in QUAVITROHelper.CodePin; Annuler leaves it empty.
    /// </summary>
    public class FormSaisieCodePin : Form
    {
        /// <summary>
        /// UseSystemPasswordChar hides the typed characters behind the system's password character.
        /// </summary>
        private readonly TextBox txtCodePin = new TextBox { Name = "txtCodePin", UseSystemPasswordChar = true, Left = 12, Top = 32, Width = 260 };

        public FormSaisieCodePin()
        {
            // Once the Click handlers have run, the DialogResult closes the modal form, so
            // btnOK_Click stores the PIN before ShowDialog returns OK.
            Button btnOK = new Button { Name = "btnOK", Text = "OK", Left = 116, Top = 64, DialogResult = DialogResult.OK };
            Button btnAnnuler = new Button { Name = "btnAnnuler", Text = "Annuler", Left = 197, Top = 64, DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;

            Text = "Code PIN";
            ClientSize = new System.Drawing.Size(284, 99);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btnOK;
            CancelButton = btnAnnuler;
            Controls.Add(new Label { Text = "Veuillez saisir votre code PIN :", Left = 12, Top = 9, Width = 260 });
            Controls.Add(txtCodePin);
            Controls.Add(btnOK);
            Controls.Add(btnAnnuler);
        }

        /// <summary>
        /// This also runs when Enter is pressed, since AcceptButton clicks btnOK. An empty box
        /// stores an empty string, not null.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            QUAVITROHelper.CodePin = txtCodePin.Text;
        }
    }
}
