using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace EvdaRex.Classes
{
    /// <summary>
    /// The run's settings, read from App.config's appSettings. Each member has one key: its name, with
    /// a dot after "Directory" (Directory.Source, Directory.Target, ...). Bool values are true/false or
    /// 1/0. isTrialVersion is set by the window alone and is read from no setting.
    /// </summary>
    public class Settings
    {
        // Folders
        public string DirectorySource { get; set; } = string.Empty;
        public string DirectoryTarget { get; set; } = string.Empty;
        public string DirectoryNotSigned { get; set; } = string.Empty;
        public string DirectorySent { get; set; } = string.Empty;
        public string DirectoryNotSent { get; set; } = string.Empty;
        public bool DirectorySaveInSource { get; set; }
        public bool SignSubDirs { get; set; }
        public bool PreserveSubDirs { get; set; }

        // Run
        public bool ShowGUI { get; set; } = true;
        public bool isTrialVersion { get; set; }
        public bool StatisticsShowForm { get; set; }
        public bool SaveLog { get; set; }
        public bool UseStore { get; set; }
        public int NumberOfSignatures { get; set; } = 1;
        public bool CheckCardReaderBefore { get; set; }
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Delay { get; set; } = "0";
        public string After { get; set; } = "0";
        public string FileMinSize { get; set; } = "0";
        public string FileMaxSize { get; set; } = "0";
        public bool MoveFileNoInRange { get; set; }
        public bool SignAgainSignedDocs { get; set; }
        public string RunAppBeforeFile { get; set; } = string.Empty;
        public string RunAppAfterFile { get; set; } = string.Empty;
        public int PrinterDocumentsType { get; set; }
        public string PrinterName { get; set; } = string.Empty;

        // PDF changes
        public string MergePDF1 { get; set; } = string.Empty;
        public bool AddLogos { get; set; }
        public string TopLogo { get; set; } = string.Empty;
        public string BottomLogo { get; set; } = string.Empty;
        public string LeftLogo { get; set; } = string.Empty;
        public string RightLogo { get; set; } = string.Empty;

        // Mail
        public string SendSignedDocuments { get; set; } = "false";
        public string UseOutlook { get; set; } = "false";
        public bool SendToAllEmails { get; set; }
        public bool SendToFirstEmailOnly { get; set; }
        public bool SendToFirstNumberOfEmails { get; set; }
        public string FirstNumberOfEmails { get; set; } = "1";
        public string MailIgnoreDomains { get; set; } = string.Empty;
        public string MailIgnoreEmails { get; set; } = string.Empty;
        public string MailServer { get; set; } = string.Empty;
        public string MailPort { get; set; } = "587";
        public string MailUser { get; set; } = string.Empty;
        public string MailPassword { get; set; } = string.Empty;
        public string MailFrom { get; set; } = string.Empty;
        public string MailFromName { get; set; } = string.Empty;
        public string MailSendCopyTo { get; set; } = string.Empty;
        public string MailSubject { get; set; } = string.Empty;
        public string MailBody { get; set; } = string.Empty;
        public string MailBodyType { get; set; } = "0";
        public string MailBodyHtmlPath { get; set; } = string.Empty;
        public string MailSignature { get; set; } = "0";
        public string Attachment { get; set; } = string.Empty;

        // Cloud storage
        public bool UseAmazon { get; set; }
        public bool SecondSignature { get; set; }
        public string AmazonInFolder { get; set; } = string.Empty;
        public string AmazonOutFolder { get; set; } = string.Empty;
        public string AmazonServiceUrl { get; set; } = string.Empty;
        public string AmazonAccessKey { get; set; } = string.Empty;
        public string AmazonSecretKey { get; set; } = string.Empty;
        public string AmazonBucketName { get; set; } = string.Empty;
        public bool AmazonGetFileListFromWebService { get; set; }
        public string AmazonFileListWebServiceUrl { get; set; } = string.Empty;
        public string AmazonFileListWebServiceUrl2ndSignature { get; set; } = string.Empty;
        public string AmazonUpdateWebServiceUrl { get; set; } = string.Empty;
        public string AmazonUpdateWebServiceUrl2ndSignature { get; set; } = string.Empty;

        public static Settings LoadSettings()
        {
            Settings settings = new Settings();
            // Each key in the file sets its member through SetValue. Members whose key is absent
            // keep the defaults above. A value that does not convert, such as a non-number for
            // NumberOfSignatures, throws here, and no Settings is returned.
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                settings.SetValue(key, ConfigurationManager.AppSettings[key]);
            return settings;
        }

        /// <summary>
        /// Starts from the loaded settings; each "/key:value" argument (split at the first colon) sets
        /// the member of that key, and /silent:1 turns the GUI off.
        /// </summary>
        public static Settings OverrideSettingsWithCommandArguments(string[] args)
        {
            Settings settings = LoadSettings();
            foreach (string arg in args)
            {
                int colon = arg.IndexOf(':');
                // Arguments without the leading slash or without any colon are skipped. The split
                // is at the first colon, so a drive letter stays in the value:
                // /Directory.Source:C:\in gives key Directory.Source and value C:\in.
                if (!arg.StartsWith("/") || colon < 0)
                    continue;
                string key = arg.Substring(1, colon - 1);
                string value = arg.Substring(colon + 1);
                // silent has no member of its own and is matched ignoring case. Any value but "1"
                // turns the GUI on, so /silent:0 shows it even when the config turned ShowGUI off.
                if (key.Equals("silent", StringComparison.OrdinalIgnoreCase))
                    settings.ShowGUI = value != "1";
                else
                    settings.SetValue(key, value);
            }
            return settings;
        }

        public static void CreateInOutDirectories()
        {
            // This reads App.config afresh, so folders given only as command arguments are not
            // created here.
            Settings settings = LoadSettings();
            // Empty folder names are skipped, since Directory.CreateDirectory throws on an empty
            // path. Folders that already exist are left as they are.
            foreach (string folder in new[] { settings.DirectorySource, settings.DirectoryTarget, settings.DirectoryNotSigned, settings.DirectorySent, settings.DirectoryNotSent })
                if (folder.Length > 0)
                    Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Sets the member named by an App.config key; unknown keys and isTrialVersion are left alone.
        /// </summary>
        private void SetValue(string key, string value)
        {
            // Dots are dropped and case is ignored, so Directory.Source and directorysource both
            // reach DirectorySource.
            PropertyInfo property = typeof(Settings).GetProperty(key.Replace(".", string.Empty), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // The name is compared after the case-insensitive lookup, so a key spelled
            // IsTrialVersion is refused too.
            if (property == null || property.Name == "isTrialVersion")
                return;
            // For bool members only "1" or "true" in any case give true; "yes" or an empty value
            // gives false. Other members convert with the invariant culture, so an int value like
            // "1,000" throws a FormatException.
            if (property.PropertyType == typeof(bool))
                property.SetValue(this, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
            else
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
        }
    }
}
