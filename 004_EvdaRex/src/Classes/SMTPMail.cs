/*
 * Builds and sends an HTML email over an SMTP server with SSL, a 30-second timeout and explicit
 * credentials. The sender, subject, body, CC, server, port and login come from a shared Settings
 * object, while the constructor supplies the recipient and the path of one file attachment. Send
 * and the static Test both report any failure as false instead of throwing. Test takes every value
 * as a parameter and sends a fixed message with no attachment, so it can check a mail
 * configuration before a real Send.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace EvdaRex.Classes
{
    public class SMTPMail
    {
        private Settings _settings;
        private String _MailTo;
        private String _MailAttachment;


        // Mail send parameters
        // ------------------------------------------------------------
        public Settings settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public String MailTo
        {
            get { return _MailTo; }
            set { _MailTo = value; }
        }

        public String MailAttachment
        {
            get { return _MailAttachment; }
            set { _MailAttachment = value; }
        }


        //
        // Construct an SMTP Mail component
        // ------------------------------------------------------------
        public SMTPMail(Settings settings, string MailTo, string MailAttachment)
        {
            // Set up parameters
            this.settings = settings;
            this.MailTo = MailTo;
            this.MailAttachment = MailAttachment;
        }


        //
        // Execute the sending procedure
        // ------------------------------------------------------------
        public bool Send()
        {
            try
            {
                // Get ready to send the message
                MailMessage msg = new MailMessage();
                // From and Sender both use the configured address and display name.
                msg.From = new MailAddress(settings.MailFrom, settings.MailFromName);
                msg.Sender = new MailAddress(settings.MailFrom, settings.MailFromName);
                // MailAddressCollection.Add(string) accepts a comma-separated list, so MailTo may
                // name several recipients.
                msg.To.Add(MailTo);
                msg.IsBodyHtml = true;
                msg.Subject = settings.MailSubject;
                // Replaces the literal two-character sequences backslash-r and backslash-n, not
                // real line breaks, with HTML breaks. The result is written back into the shared
                // settings, so a later Send finds nothing left to replace.
                settings.MailBody = settings.MailBody.Replace("\\r\\n", "<br/>");
                
                // The CC address doubles as its own display name.
                if (!String.IsNullOrEmpty(settings.MailSendCopyTo))
                    msg.CC.Add(new MailAddress(settings.MailSendCopyTo, settings.MailSendCopyTo));

                msg.Body = settings.MailBody;
                // The attachment opens the file by path, so a missing file throws and the outer
                // catch returns false.
                msg.Attachments.Add(new Attachment(MailAttachment));

                // Configure the SMTP client
                SmtpClient client = new SmtpClient(settings.MailServer, Int32.Parse(settings.MailPort));
                // A MailPort that is not a whole number makes the Int32.Parse above throw, which
                // also ends in the outer catch and returns false.
                client.UseDefaultCredentials = false;

                // Set user credentials
                client.Credentials = new NetworkCredential(settings.MailUser, settings.MailPassword);
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.EnableSsl = true;
                // The timeout is in milliseconds, so 30000 gives the synchronous Send 30 seconds.
                client.Timeout = 30000;
                // A failure inside client.Send is caught here, so the attachment is still released
                // below, and Send returns false.
                bool sent = true;
                try
                {
                    client.Send(msg);
                }
                catch
                {
                    sent = false;
                }
                // Disposing each attachment closes its file stream, whether or not sending worked,
                // so the file is not kept open after Send.
                foreach (Attachment attachment in msg.Attachments)
                {
                    attachment.Dispose();
                }

                return sent;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a fixed subject and body with no attachment and no CC. As in Send, a failed
        /// client.Send returns false here.
        /// </summary>
        public static bool Test(String from_email, String from_name, string to,
            string username, string password, string server, string port)
        {
            // Invalid addresses, an empty recipient or a non-numeric port throw while the message
            // is built, and this catch turns that into false.
            try
            {
                // Get ready to send the message
                MailMessage msg = new MailMessage();
                msg.From = new MailAddress(from_email, from_name);
                msg.Sender = new MailAddress(from_email, from_name);
                msg.To.Add(to);
                msg.IsBodyHtml = true;
                msg.Subject = " Examplesoft ZENVIREN Printer B Test";
                SmtpClient client = new SmtpClient(server, Int32.Parse(port));
                msg.Body = "this is a test sending from Examplesoft ZENVIREN Printer B";                
                // Configure the SMTP client
                client.UseDefaultCredentials = false;

                // Set user credentials
                client.Credentials = new NetworkCredential(username, password);
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.EnableSsl = true;
                client.Timeout = 30000;
                try
                {
                    // Any SMTP failure, such as bad credentials, refused SSL or a timeout, makes
                    // Test return false.
                    client.Send(msg);
                }
                catch
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
