/*
 * Starts the application. When RosaPos.ini sits next to the executable on Windows Server, the
 * program stops unless the CDisplay app setting is "971". It then requires SignPDF.ValidateInstall
 * and loads the settings. With command-line arguments it signs files without a main window and
 * exits with code 0 or 1. Otherwise it opens frmMain. Any exception is shown in a right-to-left
 * message box.
 */
using System;
using System.Windows.Forms;
using EvdaRex.Classes;
using EvdaRex.Properties;
using EvdaRex;
using System.IO;
using System.Reflection;

namespace EvdaRex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {

                bool IsValidLicence = false;
                // Looks in the executable's folder, not the current working directory.
                String OtherPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.GetFiles(OtherPath, "RosaPos.ini").Length > 0)
                {
                    if (Utils.IsRunningOnWindowsServer())
                    {
                        // When CDisplay is missing, the program shows a message, opens the web
                        // page and stops.
                        if (System.Configuration.ConfigurationManager.AppSettings["CDisplay"] == null)
                        {
                            FormUtils.ShowMessageBox("פרמטר CDisplay אינו מוגדר", "evdaRex", MessageBoxIcon.Asterisk, true);
                            Utils.OpenURL("http://www.vendor.example/index.php?option=com_rsform&view=rsform&Itemid=106");
                            // Run has not started yet, so the return that follows is what ends
                            // Main.
                            Application.Exit();
                            return;
                        }
                        else
                        {
                            if (System.Configuration.ConfigurationManager.AppSettings["CDisplay"].ToString() != "971")
                            {
                                FormUtils.ShowMessageBox("גרסה זאת אינה ניתנת להרצה על שרת,לרכישת רישיון אנא פנה לחברת אקזמפלסופט , מחלקת מכירות 03-5550100 או דרך אתר החברה", "evdaRex", MessageBoxIcon.Asterisk, true);
                                Utils.OpenURL("http://www.vendor.example/index.php?option=com_rsform&view=rsform&Itemid=106");
                                Application.Exit();
                                return;

                            }
                        }
                    }

                }

                
                if (IsValidLicence)
                {
                    // Days is the whole-day part of the TimeSpan, so an age of 30 days and 23
                    // hours still passes.
                    if (Utils.GetApplicationAge().Days > 30)
                    {

                        FormUtils.ShowMessageBox("התכנה המותקנת הינה ללא רישוי, לרכישת רישיון אנא פנה לחברת אקזמפלסופט , מחלקת מכירות 03-5550100 או דרך אתר החברה", "evdaRex", MessageBoxIcon.Asterisk, true);
                        Utils.OpenURL("http://www.vendor.example/index.php?option=com_rsform&view=rsform&Itemid=106");
                        Application.Exit();
                        return;
                    }
                }

                string FullFileName = string.Empty;
                string outfile = String.Empty;
                string return_message = String.Empty;
                string up_file_path = String.Empty;
                // Without the signing component installed, the program opens the install page and
                // returns before any settings are loaded.
                if (SignPDF.ValidateInstall() == false)
                {
                    FormUtils.ShowMessageBox("תוסף EvdaRex מחייב התקנה של תכנת IxraLin .. הנך מופנה לדף האתר להתקנה התכנה ושלאחרי יש להתקין את התכנה ", "EvdaRex", MessageBoxIcon.Asterisk, true);
                    Utils.OpenURL("http://www.vendor.example/index.php?option=com_rsform&view=rsform&Itemid=38");
                    return;
                }

                Settings settings = Settings.LoadSettings();

               
                    // Any argument switches to batch mode, and the object returned by
                    // OverrideSettingsWithCommandArguments replaces the loaded settings.
                    if (args.Length > 0)
                    {

                        // override with parameters in the command line if any
                        if (args.Length > 0)
                            settings = Settings.OverrideSettingsWithCommandArguments(args);

                        // handle GUI + CMD line mixing
                        return_message = SignPDF.SignFilesUsingStore(settings);
                        // An empty message means success. A message is shown only when ShowGUI is
                        // set, so silent runs depend on the exit code.
                        if (return_message != string.Empty)
                            if (settings.ShowGUI)
                                FormUtils.ShowMessageBox(return_message, "ZENVIREN Printer B", MessageBoxIcon.Asterisk, true);

                        // A message gives exit code 1, and no message gives 0. Environment.Exit
                        // ends the process, so the GUI code below never runs in batch mode.
                        int exitCode = return_message != "" ? 1 : 0;
                        Environment.Exit(exitCode);
                    }
                    // EnableVisualStyles and SetCompatibleTextRenderingDefault must run before the
                    // first form is created.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new frmMain(!IsValidLicence));
                
            }
            catch (Exception ex)
            {
                // ex.Message is appended directly after the fixed text with no separator.
                FormUtils.ShowMessageBox("אירעה שגיאה בביצוע הפעולה" + ex.Message, "EvdaRex", MessageBoxIcon.Asterisk, true);

            }

        }
    }

}
