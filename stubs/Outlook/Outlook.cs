// Stand-in for Outlook and its interop assembly (Microsoft.Office.Interop.Outlook): the types and
// members that EvdaRex's OutlookMessage calls. Outlook itself is not rebuilt: a mail item's Send
// hands the message to System.Net.Mail, which drops it as an .eml file in the pickup folder named
// by OUTLOOK_OUTBOX (default: <local application data>/Outlook/Outbox), where it can be read.
using System;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateItem(OlItemType ItemType);
    }

    [ComImport, Guid("00063034-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface MailItem
    {
        string Subject { set; }
        OlBodyFormat BodyFormat { set; }
        string HTMLBody { get; set; }
        string CC { set; }
        Attachments Attachments { get; }
        Recipients Recipients { get; }
        void Send();
    }

    [ComImport, Guid("0006303C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachments
    {
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    [ComImport, Guid("00063007-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Attachment
    {
    }

    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Recipients
    {
        Recipient Add(string Name);
    }

    [ComImport, Guid("00063045-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Recipient
    {
    }

    public class ApplicationClass : Application
    {
        /// <summary>
        /// Called by the ole32 stand-in (ole32.c) when the code creates Outlook's COM class: the
        /// new Application as a COM interface pointer.
        /// </summary>
        public static IntPtr Activate()
        {
            return Marshal.GetIUnknownForObject(new ApplicationClass());
        }

        public object CreateItem(OlItemType ItemType)
        {
            // ItemType is ignored and a mail item always comes back, unlike Outlook, which creates
            // an item of the requested type.
            return new MailItemClass();
        }
    }

    public class MailItemClass : MailItem, Attachments, Recipients
    {
        private readonly MailMessage message = new MailMessage();

        public string Subject { set { message.Subject = value; } }

        /// <summary>
        /// Only olFormatHTML makes the body HTML here, so rich text goes out as plain text, where
        /// Outlook keeps it as RTF.
        /// </summary>
        public OlBodyFormat BodyFormat { set { message.IsBodyHtml = value == OlBodyFormat.olFormatHTML; } }

        public string HTMLBody { get { return message.Body; } set { message.Body = value; } }

        public string CC { set { message.CC.Clear(); message.CC.Add(value.Replace(';', ',')); } }

        public Attachments Attachments { get { return this; } }

        public Recipients Recipients { get { return this; } }

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Source must be a file path string, since the cast fails on an Outlook item, which
            // Outlook accepts; Type, Position and DisplayName are ignored.
            message.Attachments.Add(new System.Net.Mail.Attachment((string)Source));
            return new Item();
        }

        public Recipient Add(string Name)
        {
            message.To.Add(Name);
            return new Item();
        }

        public void Send()
        {
            string outbox = Environment.GetEnvironmentVariable("OUTLOOK_OUTBOX");
            if (string.IsNullOrEmpty(outbox))
                outbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Outlook", "Outbox");
            Directory.CreateDirectory(outbox);
            // The sender is always the user name at localhost, where Outlook sends from the
            // profile's account.
            message.From = new MailAddress(Environment.UserName + "@localhost");
            using (SmtpClient client = new SmtpClient())
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = outbox;
                client.Send(message);
            }
            message.Dispose();
        }

        private class Item : Attachment, Recipient
        {
        }
    }
}
