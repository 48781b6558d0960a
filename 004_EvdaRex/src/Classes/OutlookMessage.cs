/*
 * Builds and sends one email with an attachment through Outlook. The constructor takes the
 * recipient and attachment path and copies the CC address from the settings object. Subject, body,
 * body type, signature flag and an optional second attachment are read from that settings object
 * when sending. Send uses the COM route, which starts Outlook if no process is running, then fills
 * a MailItem and sends it. SendUsingShell instead launches Outlook.exe from the folder listed in
 * the registry, with command-line switches. Both send paths return false on any exception rather
 * than throwing.
 */
namespace EvdaRex.Classes
{
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using Microsoft.Office.Interop.Outlook;

    public class OutlookMessage
    {
        private Settings _settings;
        private string _mailTo;
        private string _mailCC;
        private string _mailAttachment;

        public Settings settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public string MailTo
        {
            get { return _mailTo; }
            set { _mailTo = value; }
        }

        public string MailCC
        {
            get { return _mailCC; }
            set { _mailCC = value; }
        }

        public string MailAttachment
        {
            get { return _mailAttachment; }
            set { _mailAttachment = value; }
        }

        public OutlookMessage(Settings settings, string MailTo, string MailAttachment)
        {
            this.settings = settings;
            this.MailTo = MailTo;
            this.MailAttachment = MailAttachment;
            // The CC address is read from settings once, here; changing settings.MailSendCopyTo
            // afterwards does not reach this instance unless MailCC is set again.
            this.MailCC = settings.MailSendCopyTo;
        }

        public void StartOutlook()
        {
            // Matches by process name without the .exe suffix. If any Outlook process exists
            // nothing is started, and the launch does not wait for Outlook to finish starting.
            Process[] pname = Process.GetProcessesByName("Outlook");
            if (pname.Length == 0)
                Process.Start("OUTLOOK.EXE");
        }


        private string GetOutlookPath()
        {
            try
            {
                // If the key is absent, OpenSubKey returns null and GetValue throws; the catch
                // then returns empty, which SendUsingShell treats as failure.
                RegistryKey root = Registry.LocalMachine.OpenSubKey("Software\\microsoft\\windows\\currentversion\\app paths\\OUTLOOK.EXE");
                return (string)root.GetValue("Path");
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string StripQuotes(string value)
        {
            // Removes every double quote so a value can't end a quoted /m or /a argument early,
            // e.g. a"b becomes ab; null becomes empty.
            return (value == null) ? string.Empty : value.Replace("\"", string.Empty);
        }

        public bool SendUsingShell()
        {
            try
            {
                string OutlookPath = GetOutlookPath();
                if (string.IsNullOrEmpty(OutlookPath))
                    return false;

                string OutlookProcess = Path.Combine(OutlookPath, "Outlook.exe");
                // Recipient, subject and body go into one quoted string joined by &subject= and
                // &body=, and the attachment goes into its own quoted /a argument.
                string args = string.Format("/c ipm.note /m \"{0}&subject={1}&body={2}\" /a \"{3}\"", StripQuotes(MailTo), StripQuotes(settings.MailSubject), StripQuotes(settings.MailBody), StripQuotes(MailAttachment));
                Utils.OpenProcess(OutlookProcess, args, true);
                return true;
            }
            catch
            {
                return false;
            }

        }

        public bool SendUsingOutlook()
        {
            try
            {
                StartOutlook();
                // Creates a COM object from the fixed class ID and casts it to Outlook's
                // Application interface; any failure here lands in the catch and returns false.
                Microsoft.Office.Interop.Outlook.Application Outlook =
                    (Microsoft.Office.Interop.Outlook.Application)
                    Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                MailItem mailItem = (MailItem)Outlook.CreateItem(OlItemType.olMailItem);
                mailItem.Subject = settings.MailSubject;

                // "0" takes the body from settings.MailBody, "1" loads it from an HTML file, and
                // any other value leaves the body empty; all three cases set HTML format.
                switch (settings.MailBodyType)
                {
                    case "0":    //Text
                        mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                        // Replaces the literal two-character pairs backslash-r and backslash-n
                        // (verbatim strings, not real line breaks) with <br/>, e.g. Hi\r\nBye
                        // becomes Hi<br/>Bye. The result is written back into settings.MailBody,
                        // so the settings object itself is changed.
                        settings.MailBody = settings.MailBody.Replace(@"\r\n", @"<br/>");
                        mailItem.HTMLBody = string.Format("<p dir='rtl'> {0} </p>", settings.MailBody);
                        if (settings.MailSignature == "1")
                        {
                            // GetDefaultSignature returns empty when no signature is found, so
                            // nothing is appended then.
                            mailItem.HTMLBody += GetDefaultSignature();
                        }
                        break;
                    case "1":            //HTML
                        mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                        // If the HTML file is missing, the body stays empty and the mail is still
                        // sent.
                        if (System.IO.File.Exists(settings.MailBodyHtmlPath))
                            mailItem.HTMLBody = string.Format("<p dir='rtl'> {0} </p>", System.IO.File.ReadAllText(settings.MailBodyHtmlPath));
                        if (settings.MailSignature == "1")
                        {
                            mailItem.HTMLBody += GetDefaultSignature();
                        }
                        break;
                    default:
                        mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                        break;
                }

                // The settings-level attachment is skipped when its path is empty or the file
                // doesn't exist.
                if (!string.IsNullOrEmpty(settings.Attachment))
                {
                    if (File.Exists(settings.Attachment))
                    {
                        mailItem.Attachments.Add(settings.Attachment, Type.Missing, Type.Missing, Type.Missing);
                    }
                }
                // Unlike the settings attachment above, the per-message attachment is added
                // without an existence check.
                Attachment attachment = mailItem.Attachments.Add(MailAttachment, Type.Missing, Type.Missing, Type.Missing);
                mailItem.Recipients.Add(MailTo);
                if (!string.IsNullOrEmpty(MailCC))
                    mailItem.CC = MailCC;
                mailItem.Send();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the HTML of the first .htm file in the roaming Microsoft\Signatures folder, or
        /// empty if the folder or any .htm file is missing. With several signatures, the one used
        /// is whichever GetFiles lists first.
        /// </summary>
        private string GetDefaultSignature()
        {
            string MicrosoftSignatureFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                + @"\Microsoft\Signatures";
            string DefaultSignature = string.Empty;
            DirectoryInfo diSignatureDir = new DirectoryInfo(MicrosoftSignatureFolder);
            if (diSignatureDir.Exists)
            {
                FileInfo[] signatureFiles = diSignatureDir.GetFiles("*.htm");
                if (signatureFiles.Length > 0)
                {
                    using (StreamReader SignatureReader = new StreamReader(signatureFiles[0].FullName, Encoding.Default))
                        DefaultSignature = SignatureReader.ReadToEnd();
                    if (!string.IsNullOrEmpty(DefaultSignature))
                    {
                        string SignatureName = signatureFiles[0].Name.Replace(signatureFiles[0].Extension, string.Empty);
                        // Makes references to the signature's companion folder absolute so its
                        // images resolve, e.g. for Work.htm, Work_files/logo.png becomes the
                        // Signatures folder path + /Work_files/logo.png.
                        DefaultSignature = DefaultSignature.Replace(SignatureName + "_files/", MicrosoftSignatureFolder + "/" + SignatureName + "_files/");
                    }
                }
            }
            return DefaultSignature;
        }

        public bool Send()
        {
            // Only the COM route is used here; SendUsingShell is not called.
            return SendUsingOutlook();
        }
    }
}
