using System;
using System.Drawing;
using System.Windows.Forms;
using EvdaRex.Classes;

namespace EvdaRex
{
    /// <summary>
    /// Shows how to run the program from an outside command (a script or a scheduled task).
    /// </summary>
    public class frmBatchDemo : Form
    {
        public frmBatchDemo()
        {
            // The example folders are the config file's values, not those of this run's command
            // arguments.
            Settings settings = Settings.LoadSettings();
            // The path is quoted so that a program path with spaces stays one argument.
            string exe = "\"" + Application.ExecutablePath + "\"";

            TextBox txtCommands = new TextBox();
            txtCommands.Multiline = true;
            txtCommands.ReadOnly = true;
            txtCommands.ScrollBars = ScrollBars.Both;
            txtCommands.WordWrap = false;
            txtCommands.Dock = DockStyle.Fill;
            txtCommands.Font = new Font("Courier New", 9.75F);
            // Directory.Source works as a command key because SetValue drops the dot before it
            // matches a member.
            txtCommands.Text = string.Join("\r\n", new[]
            {
                "חתימת כל הקבצים בתיקיה הנכנסת, ללא חלון:",
                exe + " /silent:1",
                "",
                "כל הגדרה אפשר להחליף בפרמטר /מפתח:ערך, למשל תיקיות אחרות:",
                exe + " /silent:1 /Directory.Source:\"" + settings.DirectorySource + "\" /Directory.Target:\"" + settings.DirectoryTarget + "\"",
                "",
                "קוד היציאה: 0 - הסתיים בהצלחה, 1 - הסתיים עם הודעה."
            });

            Button btnClose = new Button();
            btnClose.Text = "סגור";
            btnClose.Dock = DockStyle.Bottom;
            btnClose.DialogResult = DialogResult.OK;

            this.Controls.Add(txtCommands);
            this.Controls.Add(btnClose);
            this.AcceptButton = btnClose;
            // Focus starts on the button, so Enter closes the window.
            this.ActiveControl = btnClose;
            this.ClientSize = new System.Drawing.Size(760, 200);
            this.RightToLeft = RightToLeft.Yes;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "הרצה בפקודה חיצונית";
        }
    }
}
