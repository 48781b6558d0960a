using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvdaRex
{
    /// <summary>
    /// Name and version of the program.
    /// </summary>
    public class frmAbout : Form
    {
        public frmAbout()
        {
            Label lblAbout = new Label();
            lblAbout.Dock = DockStyle.Fill;
            lblAbout.TextAlign = ContentAlignment.MiddleCenter;
            lblAbout.Font = new Font("Arial", 11F);
            lblAbout.Text = string.Format("{0} v{1}\r\n\r\nחתימה אלקטרונית מאושרת עבור ריבוי מסמכי PDF", Application.ProductName, Application.ProductVersion);

            Button btnClose = new Button();
            btnClose.Text = "סגור";
            btnClose.Dock = DockStyle.Bottom;
            btnClose.DialogResult = DialogResult.OK;

            // The Fill label is added before the Bottom button, so the button is docked first and
            // the label takes the space left above it.
            this.Controls.Add(lblAbout);
            this.Controls.Add(btnClose);
            this.AcceptButton = btnClose;
            this.ClientSize = new Size(400, 160);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.RightToLeft = RightToLeft.Yes;
            // This mirrors the layout for the Hebrew text. It has effect only while RightToLeft is
            // Yes.
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "אודות " + Application.ProductName;
        }
    }
}
