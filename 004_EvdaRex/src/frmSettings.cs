using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using EvdaRex.Classes;

namespace EvdaRex
{
    /// <summary>
    /// Shows the settings of the program's config file (the keys Settings.LoadSettings reads) and saves
    /// the changed values there.
    /// </summary>
    public class frmSettings : Form
    {
        private DataGridView gridSettings;

        public frmSettings()
        {
            gridSettings = new DataGridView();
            gridSettings.Dock = DockStyle.Fill;
            // Rows cannot be added or deleted, and the key column is read-only. Saving looks up
            // each row's key in the file, and a key that is not there gives null.
            gridSettings.AllowUserToAddRows = false;
            gridSettings.AllowUserToDeleteRows = false;
            gridSettings.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            gridSettings.Columns.Add("Key", "הגדרה");
            gridSettings.Columns.Add("Value", "ערך");
            gridSettings.Columns[0].ReadOnly = true;

            // This reads the exe's config file itself, in file order, not the cached
            // ConfigurationManager.AppSettings.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (KeyValueConfigurationElement setting in config.AppSettings.Settings)
                gridSettings.Rows.Add(setting.Key, setting.Value);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            buttons.Controls.Add(NewButton("שמור", btnSave_Click));
            buttons.Controls.Add(NewButton("בדיקת שליחת דואר", btnTestMail_Click));
            buttons.Controls.Add(NewButton("בדיקת שרת חתימות", btnTestSignServer_Click));
            buttons.Controls.Add(NewButton("סגור", (s, e) => Close()));

            this.Controls.Add(gridSettings);
            this.Controls.Add(buttons);
            this.ClientSize = new System.Drawing.Size(700, 500);
            this.RightToLeft = RightToLeft.Yes;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "הגדרות מערכת";
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            return button;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // This commits the cell still being edited; without it, the value typed last would not
            // be saved.
            gridSettings.EndEdit();
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (DataGridViewRow row in gridSettings.Rows)
                config.AppSettings.Settings[(string)row.Cells[0].Value].Value = (string)row.Cells[1].Value ?? string.Empty;
            // Modified writes only the values that changed.
            config.Save(ConfigurationSaveMode.Modified);
            // This drops the cached section, so the next ConfigurationManager.AppSettings read, as
            // in LoadSettings, sees the saved values.
            ConfigurationManager.RefreshSection("appSettings");
            FormUtils.ShowMessageBox("ההגדרות נשמרו", "", MessageBoxIcon.Information, true);
        }

        private void btnTestMail_Click(object sender, EventArgs e)
        {
            // The test reads the saved file, so grid changes not yet saved are not used.
            Settings settings = Settings.LoadSettings();
            bool sent = SMTPMail.Test(settings.MailFrom, settings.MailFromName, settings.MailFrom, settings.MailUser, settings.MailPassword, settings.MailServer, settings.MailPort);
            FormUtils.ShowMessageBox(sent ? "דואר בדיקה נשלח בהצלחה" : "שליחת דואר הבדיקה נכשלה", "", MessageBoxIcon.Information, true);
        }

        private void btnTestSignServer_Click(object sender, EventArgs e)
        {
            // Like the mail test, this uses only saved values.
            Settings settings = Settings.LoadSettings();
            bool connected = SignPDF.TestConnectSignedServer(settings.User, settings.Password);
            FormUtils.ShowMessageBox(connected ? "ההתחברות לשרת החתימות הצליחה" : "לא הצלחנו להתחבר לשרת החתימות", "", MessageBoxIcon.Information, true);
        }
    }
}
