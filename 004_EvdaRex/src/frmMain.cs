/*
 * Main window. The constructor records whether the app runs as a trial, creates the input and
 * output folders, sets tooltips, and titles the window with the product name and version. The sign
 * button fetches settings on each click, flags them for GUI use and trial mode, and picks one of
 * four SignPDF routines by the UseAmazon, AmazonGetFileListFromWebService and UseStore flags. It
 * then shows the returned message, where empty means success. Other buttons open the configured
 * source and target folders, the settings and batch-demo dialogs, or web pages, or download and
 * run a remote-support tool after the user confirms.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using EvdaRex.Classes;

namespace EvdaRex
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set at construction and copied into the Settings object before signing; nothing else in
        /// this form reads it.
        /// </summary>
        private bool _isTrialVersion;
        public bool isTrialVersion
        {
            get { return _isTrialVersion; }
            set { _isTrialVersion = value; }
        }
        public frmMain(bool isTrialVersion)
        {
            InitializeComponent();
            this.isTrialVersion = isTrialVersion;
            Settings.CreateInOutDirectories();
            SetFormButtonsToolTip();
            string AppTitle = string.Format("{0} v{1}", Application.ProductName, Application.ProductVersion);
            lblTitle.Text = AppTitle;
            this.Text = AppTitle;
        }

        private void SetFormButtonsToolTip()
        {
            // One ToolTip instance serves all seven buttons; it is not kept in a field.
            ToolTip ToolTip1 = new ToolTip();
            ToolTip1.SetToolTip(this.btnRemoteSupport, "השתלטות מרחוק (Any Desk)");
            ToolTip1.SetToolTip(this.btnOpenFolderIn, "פתח תיקית קבצים נכנסים");
            ToolTip1.SetToolTip(this.btnOpenFolderOUT, "פתח תיקית קבצים יוצאים");
            ToolTip1.SetToolTip(this.btnSettings, "פתח מסך הגדרות מערכת");
            ToolTip1.SetToolTip(this.btnSignDirectory, "חתום מסמכים מתיקיה נכנסת");
            ToolTip1.SetToolTip(this.btnContactUS, "צור קשר דרך אתר האינטרנט");
            ToolTip1.SetToolTip(this.btnShowBatch, "הצג כיצד אפשר להריץ את התכנית בפקודה חיצונית");
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            
        }

        private void btnTechSupport_Click(object sender, EventArgs e)
        {
            Utils.OpenURL("http://www.vendor-site.example/index.php?option=com_rsform&view=rsform&Itemid=38");
        }

        private void btnWhatsNew_Click(object sender, EventArgs e)
        {
            frmAbout frmabout = new frmAbout();
            frmabout.ShowDialog();
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            // The help file is cached in the temp folder and downloaded only when absent, so an
            // existing copy keeps being used until it is deleted.
            string HelpFilePath = string.Format(@"{0}\{1}", System.IO.Path.GetTempPath(), "Zenviren_SignIt_V2_Help.doc");
            string HelpUrl = "http://download.vendor-site.example/files/Forms/Zenviren_SignIt_V2_Help.doc";
            if (!System.IO.File.Exists(HelpFilePath))
            {
                System.Net.WebClient Client = new WebClient();
                Client.DownloadFile(HelpUrl, HelpFilePath);
            }
            Utils.OpenProcess(HelpFilePath, false);
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            frmSettings frmsettings = new frmSettings();
            frmsettings.ShowDialog();
        }

        private void btnNetHamishaptURL_Click(object sender, EventArgs e)
        {
            Utils.OpenURL("https://www.court.gov.il/NGCS.Web.Site/HomePage.aspx");
        }

        private void btnNetHamishaptPDF_Click(object sender, EventArgs e)
        {
            Utils.OpenProcess("http://elyon1.court.gov.il/heb/netminfo/doc/information.pdf", false);
        }

        private void btnRemoteSupport_Click(object sender, EventArgs e)
        {
            GetRemoteSupport();
        }

        private void btnSignDirectory_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the synchronous signing call and is restored after the result
            // message box closes.
            Cursor.Current = Cursors.WaitCursor;
            // Settings are fetched on each click and flagged for GUI use and trial mode before
            // being handed to SignPDF.
            Settings CurrentSetting = Settings.LoadSettings();
            CurrentSetting.ShowGUI = true;
            CurrentSetting.isTrialVersion = isTrialVersion;
            string ResultMessage = string.Empty;

            // UseAmazon takes precedence over UseStore. For example, UseAmazon=false and
            // UseStore=true calls SignFilesUsingStore, while both false calls
            // SignFilesUsingSignedServer.
            if (CurrentSetting.UseAmazon)
            {
                ResultMessage = (CurrentSetting.AmazonGetFileListFromWebService)
                ? SignPDF.SignFilesUsingAmazonWithWebServiceFileList(CurrentSetting)
                : SignPDF.SignFilesUsingAmazon(CurrentSetting);
            }
            else
            {
                ResultMessage = (CurrentSetting.UseStore)
               ? SignPDF.SignFilesUsingStore(CurrentSetting)
               : SignPDF.SignFilesUsingSignedServer(CurrentSetting);
            }

            // An empty result means success; any other text is shown as the outcome.
            if (ResultMessage != string.Empty)
                FormUtils.ShowMessageBox(ResultMessage, "ZENVIREN Printer B", MessageBoxIcon.Asterisk, true);
            else
                FormUtils.ShowMessageBox("תהליך חתימת קבצים הסתיים בהצלחה", "", MessageBoxIcon.Asterisk, true);

            Cursor.Current = Cursors.Default;
        }

        private void btnShowBatch_Click(object sender, EventArgs e)
        {
            string InputFolderPath = ConfigurationManager.AppSettings["Directory.Source"];
            string OutputFolderPath = ConfigurationManager.AppSettings["Directory.Target"];
            frmBatchDemo frmbatch = new frmBatchDemo();
            frmbatch.ShowDialog();
        }

        private void Logo_Click(object sender, EventArgs e)
        {
            Utils.OpenURL("http://www.vendor-site.example");
        }

        private void btnOpenFolderOUT_Click(object sender, EventArgs e)
        {
            // If the Directory.Target key is missing from the config, the lookup returns null and
            // ToString throws.
            String OutputDirectory = ConfigurationManager.AppSettings["Directory.Target"].ToString();
            Utils.OpenProcess(OutputDirectory, false);
        }

        private void btnOpenFolderIn_Click(object sender, EventArgs e)
        {
            // Same pattern as the output folder, using the Directory.Source key.
            string InputDirectory = ConfigurationManager.AppSettings["Directory.Source"].ToString();
            Utils.OpenProcess(InputDirectory, false);
        }

        private void GetRemoteSupport()
        {
            // Nothing is downloaded or run unless the user answers yes.
            if (!FormUtils.ShowQuestionBox("האם להפעיל תוכנת השתלטות מרחוק", "עזרה מרחוק", MessageBoxIcon.Question, true))
                return;

            // A name of its own for each download, fetched over HTTPS: a file already in the temp
            // folder is never the one run.
            string tempFilePath = string.Format(@"{0}\{1}_{2}", System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName(), "AA_v3.5.exe");
            string currUrl = "https://download.vendor-site.example/files/ZenvirenInstallerV3/AD.exe";
            if (!System.IO.File.Exists(tempFilePath))
            {
                System.Net.WebClient wc = new WebClient();
                // The download is synchronous, so the window does not respond until it finishes.
                wc.DownloadFile(currUrl, tempFilePath);
            }
            Utils.OpenProcess(tempFilePath, "");
        }
    }
}
