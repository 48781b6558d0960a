/*
 * Signs batches of PDF files and routes each result: files come from a local source folder, from a
 * cloud folder through AmazonUtils, or from an invoice list that Shimara loads, and are signed
 * either by running IxraLinAction.exe with "-s" and the file path or through a UTIMACO sign-server
 * session with iTextSharp. The local runs copy a file into the signed, not-signed, sent or
 * not-sent folder, may print it or mail it to addresses found in its text, and then delete the
 * source unless DirectorySaveInSource is set. The only shared state is the instance field that
 * holds the sign-server connector. InitSignedServer must run before SignPDFUsingSignedServer and
 * DisconnectSignedServer, and SignFilesUsingSignedServer ensures this by creating one SignPDF for
 * the whole run. The batch entry points return an empty string at the end of a run and a Hebrew
 * message for the user at the early stops they test for.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ReadCertificate.Classes;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using iTextSharp.text.exceptions;
using System.Diagnostics;
using Net.Pkcs11Interop.PDF;
using com.evvirio.prosigner.mw.api;
using EvdaRex.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

using Microsoft.Win32;
using IxraLin.Utils;
using GemCard;
using Microsoft.Win32.TaskScheduler;

using Newtonsoft.Json;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Most members are static. An instance exists only to carry one sign-server connector through
    /// a run, so that each file is signed on the session that InitSignedServer opened once.
    /// </summary>
    public class SignPDF
    {
        /// <summary>
        /// Null until InitSignedServer runs, and replaced by a new connector each time it runs,
        /// including the reconnect inside SignPDFUsingSignedServer. DisconnectSignedServer on a
        /// null field throws inside its try and so reports false.
        /// </summary>
        private UTIMACOSignServerConnector utimacoServerConnector = null;

        private static string CheckEmailWithIgnoreList(Settings settings, List<string> emails)
        {
            string[] ignoreDomains = settings.MailIgnoreDomains.Split(';');
            string result = string.Empty;
            bool ignored;
            foreach (string email in emails)
            {
                ignored = false;
                foreach (string ignoreDomain in ignoreDomains)
                {
                    if (ignoreDomain.Length > 3)
                    {
                        if (email.Contains(ignoreDomain))
                        {
                            ignored = true;
                            break;
                        }
                    }
                }
                if (!ignored)
                {
                    result = email;
                    break;
                }
            }

            return result;
        }

        private static bool IsEmailInIgnoreList(Settings settings, string email)
        {
            try
            {
                string emailPattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
                if (!Regex.IsMatch(email, emailPattern))
                    return true;
                string domain = email.Split('@')[1];
                string[] domains = settings.MailIgnoreDomains.ToLower().Split(',');
                string[] emails = settings.MailIgnoreEmails.ToLower().Split(',');

                if (domains.Contains<string>(domain.ToLower()))
                    return true;

                if (emails.Contains<string>(email.ToLower()))
                    return true;

                return false;
            }
            catch
            {
                // Any exception, such as ToLower on a null MailIgnoreDomains or MailIgnoreEmails,
                // or Regex.IsMatch on a null address, makes the address count as not ignored, so
                // it is mailed.
                return false;
            }
        }

        /// <summary>
        /// Both checks must pass: the registry lookup for the IxraLin install, and the presence of
        /// IxraLin.exe under C:\IxraLin, the folder whose IxraLinAction.exe the signing calls run.
        /// </summary>
        public static bool ValidateInstall()
        {
            if (!RegistryUtil.CheckIsApplicaitonIsInstalled("IxraLin"))
                return false;
            if (!File.Exists(@"C:\IxraLin\IxraLin.exe"))
                return false;

            return true;
        }

        /// <summary>
        /// Reports whether a smart card is usable before signing. When the product name lacks '10'
        /// it connects to the first reader. Otherwise it restarts the CertPropSvc service and
        /// counts the certificates the store sees afterwards. Exceptions inside either branch
        /// return false.
        /// </summary>
        public static bool ValidateSmartCardReady()
        {
            // ProductName is read under HKLM, and registry value names are case-insensitive, so
            // 'productName' finds it. A name such as 'Windows 10 Pro' contains '10' and takes the
            // second branch, and so does any other name containing those digits.
            RegistryKey currentVersionKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
            string productName = (string)currentVersionKey.GetValue("productName");
            if (!productName.Contains("10"))
            {
                try
                {
                    CardNative card = new CardNative();
                    string[] readers = card.ListReaders();

                    // With no reader listed, either readers[0] throws or ListReaders itself fails,
                    // and the catch returns false in both cases. A successful shared connect with
                    // the T0 or T1 protocol is taken as a card being present.
                    card.Connect(readers[0], SHARE.Shared, PROTOCOL.T0orT1);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                //Windows 10
                try
                {
                    // Clearing the store comes before the restart of CertPropSvc, the Windows
                    // certificate propagation service, so the count below is taken only after the
                    // service has run again.
                    Store store = new Store();
                    store.ClearAllCertificates();
                    Services.StopService("CertPropSvc", 0);
                    Services.StartService("CertPropSvc", 0);

                    // Each pass waits 4 s and asks for a start again. A service still not Running
                    // after 5 passes (20 s) means the card is not ready.
                    int passes = 0;
                    while (Services.GetServicesStatus("CertPropSvc") != ServiceControllerStatus.Running)
                    {
                        if (++passes > 5)
                            return false;
                        Thread.Sleep(4000);
                        Services.StartService("CertPropSvc", 0);
                    }

                    // Once the service reports Running, a fixed 5 s pause comes before the count.
                    // This branch therefore blocks at least 5 s, and about 25 s when all five
                    // extra passes are used.
                    Thread.Sleep(5000);
                    int certs = store.GetCertificatesCount();

                    // Any certificate at all counts. Which certificate it is, and whether it came
                    // from the card, is not checked here.
                    if (certs > 0)
                        return true;
                    return false;


                }
                catch
                {
                    return false;
                }
            }

        }
        /// <summary>
        /// Opens the file with iTextSharp and reports true when its AcroForm lists at least one
        /// signature name. Any exception, for instance a file that is not a PDF or needs a password
        /// to open, returns false, so the callers treat such files as unsigned.
        /// </summary>
        public static bool ValidatePdfSigned(string file)
        {
            try
            {
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(file);
                iTextSharp.text.pdf.AcroFields fields = reader.AcroFields;
                IList<string> signatures = fields.GetSignatureNames();
                if (signatures.Count == 0)
                {
                    reader.Close();
                    return false;
                }
                reader.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns an empty string on success. Otherwise it returns a Hebrew message for the user,
        /// or the message of the exception that stopped the run.
        /// </summary>
        public static string SignFilesUsingStore(Settings settings)
        {
            string result;
            try
            {
                result = SignFilesInDirectory(settings);
            }
            catch (Exception ex)
            {
                // An exception from the directory run becomes the returned text, so the caller
                // sees it the same way as the Hebrew messages. Files already copied, moved or
                // deleted before the exception stay that way.
                result = ex.Message;

            }

            return result;
        }


        /// <summary>
        /// Processes every file found in DirectorySource, in the order GetFiles returns them.
        /// Locked files are skipped and zero-length files are counted and left alone. Files outside
        /// the size range (when MoveFileNoInRange is set) or not ending in .pdf go to
        /// DirectoryNotSigned. Each remaining PDF may be printed, merged and stamped with logos,
        /// then is signed by IxraLinAction.exe, copied to the matching output folder and mailed
        /// when mailing is on. Returns an empty string at the end of the loop, and exceptions
        /// propagate to SignFilesUsingStore.
        /// </summary>
        private static string SignFilesInDirectory(Settings settings)
        {
            bool cardReady = false; ;
            bool isEncrypted = false;
            bool isPasswordProtected = false;
            bool isFileSigned = false;
            bool signResult = false;

            FileInfo fileInfo = null;
            string target = string.Empty;
            string fileContent = string.Empty;
            string process = string.Empty;
            string arguments = string.Empty;
            int numberOfFiles = 0;
            // Delay and After throttle the signing: with Delay 10 and After 5, once five files
            // have been signed the next signing waits 10 s and the count restarts. int.Parse
            // throws on empty or non-numeric text, before any file is touched.
            int delaySeconds = int.Parse(settings.Delay);
            int delayAfter = int.Parse(settings.After);
            int signedSinceDelay = 0;
            bool sendResult = false;
            // bool.Parse accepts only 'true' or 'false', in any letter case and with surrounding
            // spaces. Any other SendSignedDocuments text throws here.
            bool sendSignedDocuments = bool.Parse(settings.SendSignedDocuments);
            List<string> emails;

            string[] fileNames;
            // With SignSubDirs the whole tree under DirectorySource is scanned, and each output
            // path keeps the file's relative subfolders. Otherwise only the top folder is read and
            // the outputs are flat.
            if (settings.SignSubDirs)
                fileNames = Directory.GetFiles(settings.DirectorySource, "*.*", SearchOption.AllDirectories);
            else
                fileNames = Directory.GetFiles(settings.DirectorySource, "*.*", SearchOption.TopDirectoryOnly);
            // The trial limit counts every file found, PDF or not, and refuses the whole run when
            // there are more than 3. With 3 or fewer the run goes on, and a notice is shown after
            // each PDF handled in the loop.
            if (settings.isTrialVersion)
                if (fileNames.Count() > 3)
                    return "לא ניתן לבצע חתימה של יותר מ 3 מסמכים בגרסת התנסות";


            // The before-run program is started ahead of the empty-folder test, so it is launched
            // even when the folder turns out to be empty. An empty setting skips it, and a null
            // one throws.
            if (settings.RunAppBeforeFile.Length > 0)
                Utils.OpenProcess(settings.RunAppBeforeFile, false);
            if (fileNames == null)
            {
                return "לא נמצאו קבצים בתיקיית היעד להמרה";
            }
            else if (fileNames.Length == 0)
            {
                return "לא נמצאו קבצים בתיקיית היעד להמרה";
            }
            else
            {
                // The card is tested once, before any file is read or moved, and a failed test
                // ends the run with a Hebrew message. With the test off, cardReady is simply set
                // so that the signing branch below runs.
                if (settings.CheckCardReaderBefore)
                {
                    cardReady = ValidateSmartCardReady();
                    if (!cardReady)
                        return "כרטיס לא בתוך המכשיר";

                }
                else
                    cardReady = true;

                // The statistics form exists only when both ShowGUI and StatisticsShowForm are
                // set. Every later write to it sits behind the same two tests, since it is null
                // otherwise.
                frmStatistics frmStatistics = null;
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (frmStatistics == null)
                            frmStatistics = new frmStatistics(fileNames.Length);
                        frmStatistics.StartRunTime = DateTime.Now;
                        frmStatistics.Show();
                    }

                foreach (string fileName in fileNames)
                {

                    fileInfo = new FileInfo(fileName);
                    // A file that another process holds open is skipped before numberOfFiles is
                    // incremented. It stays in the source folder for a later run, and the progress
                    // numbers given to SetCurrentFile skip it.
                    bool locked = Utils.IsFileLocked(fileInfo);
                    if (locked)
                    {
                        continue;
                    }
                    isFileSigned = false;
                    numberOfFiles++;
                    // A zero-length file matches none of the branches below: it is counted but not
                    // moved, signed or deleted.
                    if (fileInfo.Length > 0)
                    {
                        // FileMinSize and FileMaxSize are parsed as numbers and compared with the
                        // length in bytes: with 1000 and 5000000, a 500-byte or a 6000000-byte
                        // file is out of range. Out-of-range files are moved only when
                        // MoveFileNoInRange is set, and otherwise stay in place untouched.
                        if (fileInfo.Length > float.Parse(settings.FileMaxSize) || fileInfo.Length < float.Parse(settings.FileMinSize))
                        {
                            if (settings.MoveFileNoInRange)
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "קובץ: " + fileInfo.Name + " לא עומד בטווח המוגדר לקבצים לחתימה והועבר לתיקיית לא נחתם/תקלה\r\n";

                                // Replacing the source prefix keeps the subfolders: with
                                // DirectorySource C:\In and DirectoryNotSigned C:\NotSigned,
                                // C:\In\sub\a.txt becomes C:\NotSigned\sub\a.txt.
                                if (settings.SignSubDirs)
                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSigned);
                                else
                                    target = settings.DirectoryNotSigned + "\\" + fileInfo.Name;
                                // The destination folder is created first, because File.Copy does
                                // not create missing folders.
                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                // A copy with overwrite followed by a delete acts as a move that
                                // replaces any file of the same name already in the destination,
                                // which the two-argument File.Move refuses to do.
                                File.Copy(fileName, target, true);
                                File.Delete(fileName);
                                LogUtils.AppendLog(fileName, target, "קובץ לא הועבר לתיקיית לא נחתמו", string.Empty);
                            }
                        }
                        else
                        {
                            // The extension test lowercases first, so .PDF and .Pdf count as PDF.
                            // Every other extension, and a file with none, is moved to
                            // DirectoryNotSigned.
                            if (fileInfo.Extension.ToLower() != ".pdf")
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "קובץ זה אינו PDF מעביר לתיקיה לא נחתמו " + fileInfo.Name + "\r\n";
                                if (settings.SignSubDirs)
                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSigned);
                                else
                                    target = Path.Combine(settings.DirectoryNotSigned, fileInfo.Name);

                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                File.Copy(fileName, target, true);
                                File.Delete(fileName);
                                LogUtils.AppendLog(fileName, target, "קובץ לא הועבר לתיקיית לא נחתמו", string.Empty);
                            }
                            else
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "פותח קובץ " + fileInfo.Name + "\r\n";

                                // PrinterDocumentsType picks when a file is printed. Type 1 prints
                                // the source here before any change, and again through
                                // PrintPDFUsing2Printer when no address is found for mailing. Type
                                // 2 prints the copy placed in DirectoryTarget after a successful
                                // signing when mailing is off. Type 4 prints the copy placed in
                                // DirectoryNotSigned after a failed signing.
                                if (settings.PrinterDocumentsType == 1)
                                    Utils.PrintPDF(fileName, settings.PrinterName);
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.SetCurrentFile(numberOfFiles);

                                // Signature, encryption and password state are read from the file
                                // as it arrived, before merging or logos change it. The signature
                                // result decides whether logos are added, so AddLogos does not
                                // rewrite an already signed file.
                                isFileSigned = ValidatePdfSigned(fileName);
                                isEncrypted = PDFUtils.IsEncrypted(fileName);
                                isPasswordProtected = PDFUtils.IsPasswordProtected(fileName);

                                // A non-empty MergePDF1 is passed with the file to MergePDFFiles1,
                                // which rewrites the file in place and ignores its own failures,
                                // so the file goes on either way.
                                if (settings.MergePDF1.Length > 0)
                                    MergePDFFiles1(settings, fileName);
                                if (settings.AddLogos)
                                    if (!isFileSigned)
                                        AddLogos(settings, fileName);

                                if (cardReady)
                                {
                                    // signedSinceDelay counts successful signings since the last
                                    // pause. When it reaches delayAfter, the thread sleeps
                                    // delaySeconds before this file and the count restarts at 0.
                                    // With Delay 0 no pause ever happens, and with After 0 the
                                    // pause comes before every file.
                                    if (delaySeconds > 0)
                                        if (signedSinceDelay >= delayAfter)
                                        {
                                            signedSinceDelay = 0;
                                            Thread.Sleep(delaySeconds * 1000);
                                        }

                                    if (settings.ShowGUI)
                                        if (settings.StatisticsShowForm)
                                            frmStatistics.txtStatus.Text += "בודק האם קובץ חתום כבר " + fileInfo.Name + "\r\n";
                                    // The signature test is repeated after the merge and logos, so
                                    // the decision below reflects the file as it will be handed to
                                    // the signer.
                                    isFileSigned = ValidatePdfSigned(fileName);
                                    // An encrypted or password-protected file is moved unsigned to
                                    // DirectoryNotSigned, and the mail test below excludes it. The
                                    // later File.Delete finds nothing left and does not throw,
                                    // because File.Delete ignores a missing file.
                                    if (isEncrypted || isPasswordProtected)
                                    {
                                        //יש סיסמת משתמש - לא להחתים ולהעביר לתיקיה
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                            {
                                                frmStatistics.txtStatus.Text += "קובץ זה מוגן בסיסמה או אינו מאפשר עריכה לשינוי " + fileInfo.Name + "\r\n";
                                                frmStatistics.txtStatus.Text += "קובץ לא נחתם - מעובר לתיקית קבצים שלא נחתמו " + fileInfo.Name + "\r\n";
                                            }
                                        if (settings.SignSubDirs)
                                            target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSigned);
                                        else
                                            target = Path.Combine(settings.DirectoryNotSigned, fileInfo.Name);

                                        if (!Directory.Exists(Path.GetDirectoryName(target)))
                                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                                        File.Copy(fileName, target, true);
                                        File.Delete(fileName);
                                        if (settings.SaveLog)
                                            LogUtils.AppendLog(fileName, target, "קובץ לא נחתם (מוגן בסיסמה או אינו מאפשר עריכה לשינוי) - מעובר לתיקית קבצים שלא נחתמו", string.Empty);
                                    }
                                    else if (!isFileSigned || (isFileSigned && settings.SignAgainSignedDocs))
                                    {
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                                frmStatistics.txtStatus.Text += "חותם קובץ " + fileInfo.Name + "\r\n";

                                        // process and arguments come back filled for this call,
                                        // and the success flag is whatever Utils.OpenProcess
                                        // reports. Afterwards, the file at the source path is what
                                        // gets copied onward as the signed document.
                                        signResult = SignPDFUsingIxraLinAction(ref process, ref arguments, fileName);
                                        if (!signResult)
                                        {
                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                    frmStatistics.txtStatus.Text += "קובץ לא נחתם - מעובר לתיקית קבצים שלא נחתמו " + fileInfo.Name + "\r\n";
                                            if (settings.SignSubDirs)
                                                target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSigned);
                                            else
                                                target = Path.Combine(settings.DirectoryNotSigned, fileInfo.Name);


                                            if (!Directory.Exists(Path.GetDirectoryName(target)))
                                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                            // After a failed signing the file is copied, not
                                            // moved. The delete at the end of the file's handling
                                            // removes the source unless DirectorySaveInSource is
                                            // set.
                                            File.Copy(fileName, target, true);

                                            if (settings.PrinterDocumentsType == 4)
                                                Utils.PrintPDF(target, settings.PrinterName);

                                            if (settings.SaveLog)
                                                LogUtils.AppendLog(fileName, target, "קובץ לא נחתם בהצלחה", string.Empty);

                                        }
                                        else
                                        {
                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                    frmStatistics.txtStatus.Text += "קובץ נחתם בהצלחה " + fileInfo.Name + "\r\n";

                                            // When mailing is on, the signed copy skips
                                            // DirectoryTarget and goes instead to DirectorySent or
                                            // DirectoryNotSent in the mail step below.
                                            if (!bool.Parse(settings.SendSignedDocuments))
                                            {
                                                if (settings.SignSubDirs)
                                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryTarget);
                                                else
                                                    target = Path.Combine(settings.DirectoryTarget, fileInfo.Name);
                                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                                    Directory.CreateDirectory(Path.GetDirectoryName(target));

                                                if (settings.ShowGUI)
                                                    if (settings.StatisticsShowForm)
                                                        frmStatistics.txtStatus.Text += "מעתיק קובץ לתיקיית קבצים שנחתמו " + fileInfo.Name + "\r\n";

                                                File.Copy(fileName, target, true);
                                                if (settings.PrinterDocumentsType == 2)
                                                {
                                                    if (settings.ShowGUI)
                                                        if (settings.StatisticsShowForm)
                                                            frmStatistics.txtStatus.Text += " מעתיק קובץ לתיקיית קבצים שנחתמו " + fileInfo.Name + "\r\n";
                                                    Utils.PrintPDF(target, settings.PrinterName);
                                                }
                                            }
                                            if (settings.SaveLog)
                                                LogUtils.AppendLog(fileName, target, "קובץ נחתם בהצלחה", string.Empty);
                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                    frmStatistics.AddSigned();
                                            // Only successful signings advance the throttle count.
                                            // Failures and skipped files do not.
                                            signedSinceDelay++;
                                        }
                                    }

                                    // Mail is attempted for a file signed now or skipped as already
                                    // signed, as long as it is not encrypted or protected. A file
                                    // whose signing failed is not mailed.
                                    if (bool.Parse(settings.SendSignedDocuments) && !isEncrypted && !isPasswordProtected && (isFileSigned || signResult))
                                    {
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                                frmStatistics.txtStatus.Text += "בודק כתובות דואר בקובץ לפני שליחה " + fileInfo.Name + "\r\n";
                                        // Addresses are pulled from the text extracted from the
                                        // signed PDF, in the order TextUtils.ExtractEmails returns
                                        // them.
                                        fileContent = PDFUtils.ReadPdfFile(fileName);
                                        emails = TextUtils.ExtractEmails(fileContent);
                                        // When no address is found, the file may be printed and is
                                        // copied to DirectoryNotSent.
                                        if (emails.Count == 0)
                                        {
                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                    frmStatistics.txtStatus.Text += "לא נמצאו כתובות דואר  \r\n";
                                            if (settings.PrinterDocumentsType == 1)
                                            {
                                                if (settings.ShowGUI)
                                                    if (settings.StatisticsShowForm)
                                                        frmStatistics.txtStatus.Text += "מדפיס את המסמך \r\n";
                                                Utils.PrintPDFUsing2Printer(fileName, settings.PrinterName);
                                            }

                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                    frmStatistics.txtStatus.Text += "מעביר את הקובץ לתיקיית קבצים שלא נשלחו \r\n";
                                            if (settings.SignSubDirs)
                                                target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSent);
                                            else
                                                target = Path.Combine(settings.DirectoryNotSent, fileInfo.Name);

                                            if (!Directory.Exists(Path.GetDirectoryName(target)))
                                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                            File.Copy(fileName, target, true);
                                            if (settings.SaveLog)
                                                LogUtils.AppendLog(fileName, target, "לא נשלח מייל - אין מייל במסמך", string.Empty);
                                        }
                                        else
                                        {
                                            // Set when at least one SendMail call in the chosen
                                            // mode succeeds. It alone decides between
                                            // DirectorySent and DirectoryNotSent.
                                            bool methodMailSentSuccessfuly = false;
                                            bool mailSendSuccess = false;


                                            if (settings.ShowGUI)
                                                if (settings.StatisticsShowForm)
                                                {
                                                    frmStatistics.txtStatus.Text += " נמצאו " + emails.Count + " כתובות ";
                                                    foreach (string email in emails)
                                                    {
                                                        frmStatistics.txtStatus.Text += email + ",";
                                                    }
                                                    frmStatistics.txtStatus.Text += "\r\n";
                                                }
                                            // The modes are tried in this order and only the first
                                            // one set applies. With none set, nothing is sent and
                                            // the file goes to DirectoryNotSent.
                                            if (settings.SendToAllEmails)
                                            {
                                                foreach (string email in emails)
                                                {
                                                    if (settings.ShowGUI)
                                                        if (settings.StatisticsShowForm)
                                                            frmStatistics.txtStatus.Text += "בודק האם לשלוח מסמך לכתובת ... " + email;

                                                    // SendMail writes its result both into sendResult by
                                                    // reference and as its return value, so this
                                                    // assignment stores the same value.
                                                    sendResult = SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, email);
                                                    if (sendResult)
                                                        methodMailSentSuccessfuly = true;
                                                    if (settings.ShowGUI)
                                                        if (settings.StatisticsShowForm)
                                                            if (sendResult)
                                                                frmStatistics.txtStatus.Text += " מייל נשלח בהצלחה לכתובת. " + email + "\r\n";
                                                            else
                                                                frmStatistics.txtStatus.Text += " מייל לא נשלח - ברשימת התעלמות  " + email + "\r\n";
                                                }
                                            }
                                            else if (settings.SendToFirstEmailOnly)
                                            {
                                                if (settings.ShowGUI)
                                                    if (settings.StatisticsShowForm)
                                                        frmStatistics.txtStatus.Text += "בודק האם לשלוח מסמך לכתובת ראשונה בלבד " + emails[0];

                                                // emails has at least one entry here, since an empty
                                                // list took the branch above.
                                                sendResult = SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, emails[0]);
                                                if (sendResult)
                                                    methodMailSentSuccessfuly = true;
                                                if (settings.ShowGUI)
                                                    if (settings.StatisticsShowForm)
                                                        if (sendResult)
                                                            frmStatistics.txtStatus.Text += " מייל נשלח בהצלחה לכתובת. " + emails[0] + "\r\n";
                                                        else
                                                            frmStatistics.txtStatus.Text += " מייל לא נשלח - ברשימת התעלמות  " + emails[0] + "\r\n";

                                            }
                                            else if (settings.SendToFirstNumberOfEmails)
                                            {
                                                if (settings.ShowGUI)
                                                    if (settings.StatisticsShowForm)
                                                        frmStatistics.txtStatus.Text += "בודק שליחת מסמך לרשימת המיילים הראשונים שנמצאו " + settings.FirstNumberOfEmails + "\r\n";
                                                // The count is capped by the addresses found: with
                                                // five found and FirstNumberOfEmails 3, the first
                                                // three get mail, and with FirstNumberOfEmails 10
                                                // all five do. A non-numeric setting throws
                                                // FormatException.
                                                int number = Math.Min(emails.Count, int.Parse(settings.FirstNumberOfEmails));
                                                for (int i = 0; i < number; i++)
                                                {
                                                    if (settings.ShowGUI)
                                                        if (settings.StatisticsShowForm)
                                                            frmStatistics.txtStatus.Text += "בודק שליחת מסמך לכתובת " + emails[i];

                                                    sendResult = SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, emails[i]);
                                                    if (sendResult)
                                                        methodMailSentSuccessfuly = true;

                                                    if (settings.ShowGUI)
                                                        if (settings.StatisticsShowForm)
                                                            if (sendResult)
                                                                frmStatistics.txtStatus.Text += " מייל נשלח בהצלחה לכתובת. " + emails[i] + "\r\n";
                                                            else
                                                                frmStatistics.txtStatus.Text += " מייל לא נשלח - ברשימת התעלמות  " + emails[i] + "\r\n";
                                                }
                                            }
                                            // One successful send in any mode is enough for
                                            // DirectorySent. The target computed here replaces any
                                            // path that SendMail put into target.
                                            if (methodMailSentSuccessfuly)
                                            {
                                                if (settings.SignSubDirs)
                                                    target = fileName.Replace(settings.DirectorySource, settings.DirectorySent);
                                                else
                                                    target = Path.Combine(settings.DirectorySent, fileInfo.Name);
                                            }
                                            else
                                            {
                                                if (settings.SignSubDirs)
                                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSent);
                                                else
                                                    target = Path.Combine(settings.DirectoryNotSent, fileInfo.Name);
                                            }
                                            if (!Directory.Exists(Path.GetDirectoryName(target)))
                                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                            File.Copy(fileName, target, true);
                                        }
                                    }



                                    // Every output above was a copy, so this delete is what
                                    // removes the file from DirectorySource. With
                                    // DirectorySaveInSource set, the source stays in the folder
                                    // that the next run scans again.
                                    if (!settings.DirectorySaveInSource)
                                        File.Delete(fileName);
                                    // In trial mode this notice appears after each PDF handled
                                    // inside the card-ready branch, on top of the 3-file limit
                                    // tested before the loop.
                                    if (settings.isTrialVersion)
                                        FormUtils.ShowMessageBox("התכנה המותקנת הינה ללא רישוי, לרכישת רישיון אנא פנה לחברת דוגמה תוכנה , מחלקת מכירות 03-5550100 או דרך אתר החברה", "", MessageBoxIcon.Information, true);
                                    // The loop runs on the calling thread, so DoEvents lets the
                                    // statistics form repaint and respond between files.
                                    Application.DoEvents();

                                }
                            }
                        }
                    }

                }
                // RunAppAfterFile runs after the loop ends, even when every file was skipped. The
                // wait cursor set when the form opened is reset only when ShowGUI is set.
                if (settings.RunAppAfterFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppAfterFile, false);
                if (settings.ShowGUI)
                    Cursor.Current = Cursors.Default;

                // Unless PreserveSubDirs is set, Utils.RecursiveDelete is given DirectorySource
                // with true. The status text shown for this step says that the subfolders of the
                // source folder are deleted.
                if (!settings.PreserveSubDirs)
                {
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.txtStatus.Text += "מוחק תיקיות משנה בתיקיית המקור\r\n";
                    Utils.RecursiveDelete(new DirectoryInfo(settings.DirectorySource), true);
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// Signs the PDFs in DirectorySource through one UTIMACO sign-server session. It connects
        /// once with settings.User and settings.Password, signs each file in place through
        /// SignPDFUsingSignedServer, routes copies and mails much as the store-based run does, then
        /// logs out. Unlike that run, it lists only PDF files and does no lock, size, encryption or
        /// card test. It has no catch, so exceptions reach the caller.
        /// </summary>
        public static string SignFilesUsingSignedServer(Settings settings)
        {
            bool connectToSignServerResult = false; ;
            bool isFileSigned = false;
            bool signResult = false;

            FileInfo fileInfo = null;
            string target = string.Empty;
            string fileContent = string.Empty;
            int numberOfFiles = 0;
            int delaySeconds = int.Parse(settings.Delay);
            int delayAfter = int.Parse(settings.After);
            int signedSinceDelay = 0;
            bool sendResult = false;
            bool sendSignedDocuments = bool.Parse(settings.SendSignedDocuments);
            List<string> emails;

            string[] fileNames;
            // The '*.pdf' pattern matches the extension in any letter case. For a three-letter
            // pattern, Directory.GetFiles also matches longer extensions that start with .pdf,
            // such as .pdfx.
            if (settings.SignSubDirs)
                fileNames = Directory.GetFiles(settings.DirectorySource, "*.pdf", SearchOption.AllDirectories);
            else
                fileNames = Directory.GetFiles(settings.DirectorySource, "*.pdf", SearchOption.TopDirectoryOnly);
            if (settings.isTrialVersion)
                if (fileNames.Count() > 3)
                    return "לא ניתן לבצע חתימה של יותר מ 3 מסמכים בגרסת התנסות";


            if (settings.RunAppBeforeFile.Length > 0)
                Utils.OpenProcess(settings.RunAppBeforeFile, false);

            if (fileNames == null)
            {
                return "לא נמצאו קבצים בתיקיית היעד להמרה";
            }
            else if (fileNames.Length == 0)
            {
                return "לא נמצאו קבצים בתיקיית היעד להמרה";
            }
            else
            {
                frmStatistics frmStatistics = null;
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (frmStatistics == null)
                            frmStatistics = new frmStatistics(fileNames.Length);
                        frmStatistics.StartRunTime = DateTime.Now;
                        frmStatistics.Show();
                    }
                // The instance holds the connector that InitSignedServer sets and that
                // SignPDFUsingSignedServer and DisconnectSignedServer use for the whole run.
                SignPDF signer = new SignPDF();

                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                        frmStatistics.txtStatus.Text += "מתחבר לשרת חתימות\r\n";

                // A failed login ends the run with a Hebrew message before any file is read.
                connectToSignServerResult = signer.InitSignedServer(settings.User, settings.Password);
                if (!connectToSignServerResult)
                {
                    return "לא הצלחנו להתחבר לשרת החתימות";
                }
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                        frmStatistics.txtStatus.Text += "התחברות לשרת חתימות בוצע בהצלחה\r\n";
                foreach (string fileName in fileNames)
                {
                    fileInfo = new FileInfo(fileName);
                    isFileSigned = false;
                    numberOfFiles++;

                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.txtStatus.Text += "פותח קובץ " + fileInfo.Name + "\r\n";

                    if (settings.PrinterDocumentsType == 1)
                        Utils.PrintPDF(fileName, settings.PrinterName);
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.SetCurrentFile(numberOfFiles);
                    // As in the store-based run, this first test decides the logos, and the second
                    // test, after the merge and logos, decides the signing.
                    isFileSigned = ValidatePdfSigned(fileName);

                    if (settings.MergePDF1.Length > 0)
                        MergePDFFiles1(settings, fileName);
                    if (settings.AddLogos)
                        if (!isFileSigned)
                        AddLogos(settings, fileName);

                    if (connectToSignServerResult)
                    {
                        if (delaySeconds > 0)
                            if (signedSinceDelay >= delayAfter)
                            {
                                signedSinceDelay = 0;
                                Thread.Sleep(delaySeconds * 1000);
                            }

                        if (settings.ShowGUI)
                            if (settings.StatisticsShowForm)
                                frmStatistics.txtStatus.Text += "בודק האם קובץ חתום כבר " + fileInfo.Name + "\r\n";
                        isFileSigned = ValidatePdfSigned(fileName);
                        if (!isFileSigned || (isFileSigned && settings.SignAgainSignedDocs))
                        {
                            if (settings.ShowGUI)
                                if (settings.StatisticsShowForm)
                                    frmStatistics.txtStatus.Text += "חותם קובץ " + fileInfo.Name + "\r\n";

                            // Every file gets the same visible signature image from the fixed
                            // vendorlogo.jpg path, with an empty reason, contact and location.
                            // When SignPDFUsingSignedServer returns false, the file is copied to
                            // DirectoryNotSigned.
                            signResult = signer.SignPDFUsingSignedServer(settings.User, settings.Password, fileName, @"C:\IxraLin\vendorlogo.jpg", "", "", "");
                            if (!signResult)
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "קובץ לא נחתם - מעובר לתיקית קבצים שלא נחתמו " + fileInfo.Name + "\r\n";
                                if (settings.SignSubDirs)
                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSigned);
                                else
                                    target = Path.Combine(settings.DirectoryNotSigned, fileInfo.Name);


                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                File.Copy(fileName, target, true);

                                if (settings.PrinterDocumentsType == 4)
                                    Utils.PrintPDF(target, settings.PrinterName);

                                if (settings.SaveLog)
                                    LogUtils.AppendLog(fileName, target, "קובץ לא נחתם בהצלחה", string.Empty);

                            }
                            else
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "קובץ נחתם בהצלחה " + fileInfo.Name + "\r\n";

                                if (!bool.Parse(settings.SendSignedDocuments))
                                {
                                    if (settings.SignSubDirs)
                                        target = fileName.Replace(settings.DirectorySource, settings.DirectoryTarget);
                                    else
                                        target = Path.Combine(settings.DirectoryTarget, fileInfo.Name);
                                    if (!Directory.Exists(Path.GetDirectoryName(target)))
                                        Directory.CreateDirectory(Path.GetDirectoryName(target));

                                    if (settings.ShowGUI)
                                        if (settings.StatisticsShowForm)
                                            frmStatistics.txtStatus.Text += "מעתיק קובץ לתיקיית קבצים שנחתמו " + fileInfo.Name + "\r\n";

                                    File.Copy(fileName, target, true);
                                    if (settings.PrinterDocumentsType == 2)
                                    {
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                                frmStatistics.txtStatus.Text += " מעתיק קובץ לתיקיית קבצים שנחתמו " + fileInfo.Name + "\r\n";
                                        Utils.PrintPDF(target, settings.PrinterName);
                                    }
                                }
                                if (settings.SaveLog)
                                    LogUtils.AppendLog(fileName, target, "קובץ נחתם בהצלחה", string.Empty);
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.AddSigned();
                                signedSinceDelay++;
                            }
                        }
                        // No encryption test guards mailing here. A file that was already signed
                        // or was signed now is mailed when SendSignedDocuments is true.
                        if (bool.Parse(settings.SendSignedDocuments) && (isFileSigned || signResult))
                        {
                            if (settings.ShowGUI)
                                if (settings.StatisticsShowForm)
                                    frmStatistics.txtStatus.Text += "בודק כתובות דואר בקובץ לפני שליחה " + fileInfo.Name + "\r\n";
                            fileContent = PDFUtils.ReadPdfFile(fileName);
                            emails = TextUtils.ExtractEmails(fileContent);
                            if (emails.Count == 0)
                            {
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "לא נמצאו כתובות דואר  \r\n";
                                if (settings.PrinterDocumentsType == 1)
                                {
                                    if (settings.ShowGUI)
                                        if (settings.StatisticsShowForm)
                                            frmStatistics.txtStatus.Text += "מדפיס את המסמך \r\n";
                                    Utils.PrintPDFUsing2Printer(fileName, settings.PrinterName);
                                }
                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                        frmStatistics.txtStatus.Text += "מעביר את הקובץ לתיקיית קבצים שלא נשלחו \r\n";
                                if (settings.SignSubDirs)
                                    target = fileName.Replace(settings.DirectorySource, settings.DirectoryNotSent);
                                else
                                    target = Path.Combine(settings.DirectoryNotSent, fileInfo.Name);

                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                File.Copy(fileName, target, true);
                                if (settings.SaveLog)
                                    LogUtils.AppendLog(fileName, target, "לא נשלח מייל - אין מייל במסמך", string.Empty);
                            }
                            else
                            {

                                if (settings.ShowGUI)
                                    if (settings.StatisticsShowForm)
                                    {
                                        frmStatistics.txtStatus.Text += " נמצאו " + emails.Count + " כתובות \r\n";
                                    }
                                if (settings.SendToAllEmails)
                                {
                                    foreach (string email in emails)
                                    {
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                                frmStatistics.txtStatus.Text += "שולח מסמך לכתובת " + email + "\r\n";
                                        // The results of the individual sends are not used for
                                        // routing in this run.
                                        sendResult = SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, email);
                                    }
                                }
                                else if (settings.SendToFirstEmailOnly)
                                {
                                    if (settings.ShowGUI)
                                        if (settings.StatisticsShowForm)
                                            frmStatistics.txtStatus.Text += "שולח מסמך לכתובת ראשונה בלבד " + emails[0] + "\r\n";
                                   sendResult= SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, emails[0]);
                                }
                                else if (settings.SendToFirstNumberOfEmails)
                                {
                                    if (settings.ShowGUI)
                                        if (settings.StatisticsShowForm)
                                            frmStatistics.txtStatus.Text += "שולח מסמך לרשימת המיילים הראשונים שנמצאו " + settings.FirstNumberOfEmails + "\r\n";
                                    int number = Math.Min(emails.Count, int.Parse(settings.FirstNumberOfEmails));
                                    for (int i = 0; i < number; i++)
                                    {
                                        if (settings.ShowGUI)
                                            if (settings.StatisticsShowForm)
                                                frmStatistics.txtStatus.Text += "שולח מסמך לכתובת " + emails[i] + "\r\n";
                                        sendResult = SendMail(settings, ref sendResult, fileInfo, ref target, frmStatistics, fileName, emails[i]);
                                    }
                                }
                                // After mailing, the copy goes to DirectorySent whatever the send
                                // results were, and also when no mail mode is set.
                                if (settings.SignSubDirs)
                                    target = fileName.Replace(settings.DirectorySource, settings.DirectorySent);
                                else
                                    target = Path.Combine(settings.DirectorySent, fileInfo.Name);

                                if (!Directory.Exists(Path.GetDirectoryName(target)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                                File.Copy(fileName, target, true);
                            }
                        }



                        if (!settings.DirectorySaveInSource)
                            File.Delete(fileName);
                        if (settings.isTrialVersion)
                            FormUtils.ShowMessageBox("התכנה המותקנת הינה ללא רישוי, לרכישת רישיון אנא פנה לחברת דוגמה תוכנה , מחלקת מכירות 03-5550100 או דרך אתר החברה", "", MessageBoxIcon.Information, true);
                        Application.DoEvents();

                    }
                }
                if (settings.RunAppAfterFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppAfterFile, false);
                if (settings.ShowGUI)
                    Cursor.Current = Cursors.Default;

                if (!settings.PreserveSubDirs)
                {
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.txtStatus.Text += "מוחק תיקיות משנה בתיקיית המקור\r\n";
                    Utils.RecursiveDelete(new DirectoryInfo(settings.DirectorySource), true);
                }

                // Logout happens only when the loop and the cleanup finish without an exception.
                // The status line about it is added after the call.
                signer.DisconnectSignedServer();
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                        frmStatistics.txtStatus.Text += "מתנתק לשרת חתימות\r\n";

                return string.Empty;
            }
        }

        /// <summary>
        /// Merges MergePDF1 into the source file in place. The source is copied to source plus
        /// '.temp', MergeTwoPdfsToSingle reads that copy together with the MergePDF1 file and
        /// writes its output over the source, and the temp copy is then removed. For C:\In\a.pdf
        /// the temp file is C:\In\a.pdf.temp. Any exception is swallowed, so the caller continues
        /// with whatever the source holds at that moment.
        /// </summary>
        private static void MergePDFFiles1(Settings settings, string source)
        {
            try
            {
                string target = source + ".temp";

                // A stale temp file from an earlier run is removed first, because File.Copy
                // without the overwrite flag throws when the target exists.
                File.Delete(target);
                File.Copy(source, target);
                PDFUtils.MergeTwoPdfsToSingle(target, settings.MergePDF1, source);
                File.Delete(target);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Signs the invoices that Shimara.LoadInvoices returns. Each invoice is downloaded to the
        /// temp folder, converted from image to PDF unless SecondSignature is set, signed by
        /// IxraLinAction.exe, uploaded back, and reported to the update web service: status 3 or 5
        /// on success, status 6 with the exception text on failure. A failure inside one invoice is
        /// reported and the loop moves on. A failed card test ends the whole run, and the remaining
        /// invoices are not reported. Outer exceptions are shown in a message box, and the method
        /// still returns an empty string.
        /// </summary>
        public static string SignFilesUsingAmazonWithWebServiceFileList(Settings settings)
        {
            try
            {
                bool cardReady = false;
                AmazonUtils amazonUtils = new AmazonUtils(settings);
                Shimara shimara = new Shimara();
                FileInfo fi = null;
                string fileName = string.Empty;
                string fileContent = string.Empty;
                string toAdd = string.Empty;
                int numberOfFiles = 0;
                // SecondSignature is passed to LoadInvoices. Below, it also picks whether the
                // downloaded file is an image to convert or a PDF to sign as it is, and which
                // update URL receives the status.
                Shimara.Invoices invoices = shimara.LoadInvoices(settings.SecondSignature);
                if (invoices.invoiceArrayCount == 0)
                    return "לא נמצאו קבצים בתיקיית היעד להמרה בשרת הענן";
                if (settings.isTrialVersion)
                    if (invoices.invoiceArrayCount > 3)
                        return "לא ניתן לבצע חתימה של יותר מ 3 מסמכים בגרסת התנסות";

                frmStatistics frmStatistics = null;
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (frmStatistics == null)
                            frmStatistics = new frmStatistics(invoices.invoiceArrayCount);
                        frmStatistics.StartRunTime = DateTime.Now;
                        frmStatistics.Show();
                    }

                foreach (Shimara.Invoice invoice in invoices.invoiceArray)
                {
                    try
                    {
                        numberOfFiles++;
                        if (settings.ShowGUI)
                            if (settings.StatisticsShowForm)
                                frmStatistics.SetCurrentFile(numberOfFiles);

                        // The card is tested before each invoice. A return from inside the try
                        // leaves the method at once, so the invoices after this one get no status
                        // update.
                        if (settings.CheckCardReaderBefore)
                        {
                            cardReady = ValidateSmartCardReady();
                            if (!cardReady)
                                return "כרטיס לא בתוך המכשיר";
                        }
                        else
                            cardReady = true;

                        if (!settings.SecondSignature)
                        {
                            // The temp file name is the invoice id plus '.jpg'.
                            // CombineInsideFolder throws when the id would place the file outside
                            // the temp folder, and that exception is reported for this invoice
                            // with status 6.
                            fileName = CombineInsideFolder(Path.GetTempPath(), invoice.invoiceId + ".jpg");
                            fi = new FileInfo(fileName);
                            amazonUtils.DownloadFile(invoice.imageLink, fileName);
                            // The PDF is written beside the image by swapping the extension:
                            // C:\Temp\123.jpg gives C:\Temp\123.pdf, and that PDF is what gets
                            // signed and uploaded.
                            PDFUtils.ConvertImageToPDF(fileName, fileName.Replace(fi.Extension, ".pdf"));
                            // A failed signer run throws, so the file is not uploaded and the
                            // invoice is reported with status 6 below.
                            if (!SignPDFUsingIxraLinAction(fileName.Replace(fi.Extension, ".pdf")))
                                throw new Exception("קובץ לא נחתם בהצלחה");
                            // The uploaded name is the file name from the image link with '.jpg'
                            // turned into '.pdf', appended to returnPdfToLink, so an image named
                            // 123.jpg is uploaded as 123.pdf.
                            toAdd = HttpWebUtils.GetFileNameFromUrl(invoice.imageLink);
                            toAdd = toAdd.Replace(".jpg", ".pdf");
                            amazonUtils.UploadFile(invoice.returnPdfToLink + toAdd, fileName.Replace(fi.Extension, ".pdf"));
                            File.Delete(fileName);
                        }
                        else
                        {
                            fileName = CombineInsideFolder(Path.GetTempPath(), invoice.invoiceId + ".pdf");
                            fi = new FileInfo(fileName);
                            amazonUtils.DownloadFile(invoice.imageLink, fileName);
                            if (!SignPDFUsingIxraLinAction(fileName))
                                throw new Exception("קובץ לא נחתם בהצלחה");
                            toAdd = HttpWebUtils.GetFileNameFromUrl(invoice.imageLink);
                            toAdd = toAdd.Replace(".jpg", ".pdf");
                            amazonUtils.UploadFile(invoice.returnPdfToLink + toAdd, fileName);
                            File.Delete(fileName);
                        }

                        // The status code sent depends only on the mode: 5 for a second signature
                        // and 3 for a first.
                        if (settings.SecondSignature)
                            shimara.UpdateInvoice(settings.AmazonUpdateWebServiceUrl2ndSignature, invoice.invoiceId, 5, string.Empty);
                        else
                            shimara.UpdateInvoice(settings.AmazonUpdateWebServiceUrl, invoice.invoiceId, 3, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        // The exception text goes to the service together with status 6, which
                        // covers download, conversion, signing and upload failures alike.
                        if (settings.SecondSignature)
                            shimara.UpdateInvoice(settings.AmazonUpdateWebServiceUrl2ndSignature, invoice.invoiceId, 6, ex.Message);
                        else
                            shimara.UpdateInvoice(settings.AmazonUpdateWebServiceUrl, invoice.invoiceId, 6, ex.Message);
                    }

                }

                if (settings.RunAppAfterFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppAfterFile, false);
                if (settings.ShowGUI)
                    Cursor.Current = Cursors.Default;

            }

            catch (Exception ex)
            {
                FormUtils.ShowMessageBox(ex.Message, "", MessageBoxIcon.Information, true);
            }

            return string.Empty;
        }
        /// <summary>
        /// Dispatches on SecondSignature. The second-signature run only signs and moves PDFs, while
        /// the first-signature run may also merge, add logos and mail.
        /// </summary>
        public static string SignFilesUsingAmazon(Settings settings)
        {
            if (settings.SecondSignature)
                return SignWithSecondSignature(settings);
            else
                return SignWithFirstSignature(settings);
        }
        /// <summary>
        /// Signs every file in AmazonInFolder through a local temp copy and moves it to
        /// AmazonOutFolder. The steps are: download, optional merge and logos, IxraLinAction.exe,
        /// optional mail to the addresses in the text, upload to OUT, and delete from IN.
        /// Exceptions end the run with a message box, and the return value is then empty.
        /// </summary>
        private static string SignWithFirstSignature(Settings settings)
        {
            try
            {
                bool cardReady = false;
                bool isFileSigned = false;
                bool sendSignedDocuments = bool.Parse(settings.SendSignedDocuments);
                int numberOfFiles = 0;
                AmazonUtils amazonUtils;

                amazonUtils = new AmazonUtils(settings);
                // ListFiles fills amazonUtils.files, which every later test and the loop read.
                amazonUtils.ListFiles(settings.AmazonInFolder);

                if (amazonUtils.files == null)
                    return "לא נמצאו קבצים בתיקיית היעד להמרה בשרת הענן";
                if (amazonUtils.files.Count == 0)
                    return "לא נמצאו קבצים בתיקיית היעד להמרה בשרת הענן";
                if (settings.isTrialVersion)
                    if (amazonUtils.files.Count > 3)
                        return "לא ניתן לבצע חתימה של יותר מ 3 מסמכים בגרסת התנסות";

                // IN is checked for existence only after the listing. OUT is created when missing,
                // so the uploads below have a destination.
                if (!amazonUtils.FolderExists(settings.AmazonInFolder))
                    return "תיקיית IN לא מוגדרת בשירות הענן";


                if (!amazonUtils.FolderExists(settings.AmazonOutFolder))
                    amazonUtils.CreateFolder(settings.AmazonOutFolder);

                if (settings.RunAppBeforeFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppBeforeFile, false);

                frmStatistics frmStatistics = null;
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (frmStatistics == null)
                            frmStatistics = new frmStatistics(amazonUtils.files.Count);
                        frmStatistics.StartRunTime = DateTime.Now;
                        frmStatistics.Show();
                    }
                string tempFile;
                FileInfo fi;
                string fileContent;
                List<string> emails = null;
                foreach (string file in amazonUtils.files)
                {
                    numberOfFiles++;
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.SetCurrentFile(numberOfFiles);
                    // The card is tested before each file. A failed test returns at once, leaving
                    // the files already handled in OUT and the rest in IN.
                    if (settings.CheckCardReaderBefore)
                    {
                        cardReady = ValidateSmartCardReady();
                        if (!cardReady)
                            return "כרטיס לא בתוך המכשיר";
                    }
                    else
                        cardReady = true;

                    // The file name from the cloud listing is joined to the temp folder through
                    // CombineInsideFolder. That throws IOException for names such as ..\x.pdf that
                    // resolve outside the folder, and the outer catch then ends the whole run.
                    tempFile = CombineInsideFolder(Path.GetTempPath(), file);

                    amazonUtils.DownloadFile(settings.AmazonInFolder, file, tempFile);
                    fi = new FileInfo(tempFile);

                    // The signature state is read from the downloaded copy before merging, and it
                    // only decides whether logos are added.
                    isFileSigned = ValidatePdfSigned(tempFile);
                    if (settings.MergePDF1.Length > 0)
                        MergePDFFiles(settings, file, tempFile);
                    if (settings.AddLogos)
                        if (!isFileSigned)
                            AddLogos(settings, tempFile);

                    // A file the signer fails on is neither logged, mailed nor uploaded, and stays
                    // in IN for the next run.
                    if (!SignPDFUsingIxraLinAction(tempFile))
                        continue;
                    // The log entry joins each folder name with the full temp path, not with the
                    // cloud file name.
                    if (settings.SaveLog)
                        LogUtils.AppendLog(settings.AmazonInFolder + "\\" + tempFile, settings.AmazonOutFolder + "\\" + tempFile, "קובץ נחתם בהצלחה", string.Empty);
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSigned();
                    // Mail results are only counted on the statistics form. The file is uploaded
                    // whether or not any mail was sent.
                    if (bool.Parse(settings.SendSignedDocuments))
                    {
                        fileContent = PDFUtils.ReadPdfFile(tempFile);
                        emails = TextUtils.ExtractEmails(fileContent);
                        if (emails.Count > 0)
                        {
                            if (settings.SendToAllEmails)
                            {
                                foreach (string email in emails)
                                {
                                    SendMail(settings, frmStatistics, tempFile, email);
                                }
                            }
                            else if (settings.SendToFirstEmailOnly)
                            {
                                SendMail(settings, frmStatistics, tempFile, emails[0]);
                            }

                            else if (settings.SendToFirstNumberOfEmails)
                            {
                                int number = Math.Min(emails.Count, int.Parse(settings.FirstNumberOfEmails));
                                for (int i = 0; i < number; i++)
                                {
                                    SendMail(settings, frmStatistics, tempFile, emails[i]);
                                }
                            }

                        }
                    }

                    // The upload comes before the delete, so an upload exception ends the run with
                    // the file still in IN.
                    amazonUtils.UploadFile(settings.AmazonOutFolder, file, tempFile);
                    amazonUtils.DeleteFile(settings.AmazonInFolder, file);


                }
                if (settings.RunAppAfterFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppAfterFile, false);
                if (settings.ShowGUI)
                    Cursor.Current = Cursors.Default;

            }

            catch (Exception ex)
            {
                FormUtils.ShowMessageBox(ex.Message, "", MessageBoxIcon.Information, true);
            }

            return string.Empty;
        }
        /// <summary>
        /// Runs the same listing, folder and card checks as the first-signature run, but each file
        /// is only signed and moved from IN to OUT, with no merge, logos or mail.
        /// </summary>
        private static string SignWithSecondSignature(Settings settings)
        {
            try
            {
                bool cardReady = false;
                bool sendSignedDocuments = bool.Parse(settings.SendSignedDocuments);
                int numberOfFiles = 0;
                AmazonUtils amazonUtils;
                amazonUtils = new AmazonUtils(settings);
                amazonUtils.ListFiles(settings.AmazonInFolder);
                if (amazonUtils.files == null)
                    return "לא נמצאו קבצים בתיקיית היעד להמרה בשרת הענן";
                if (amazonUtils.files.Count == 0)
                    return "לא נמצאו קבצים בתיקיית היעד להמרה בשרת הענן";
                if (settings.isTrialVersion)
                    if (amazonUtils.files.Count > 3)
                        return "לא ניתן לבצע חתימה של יותר מ 3 מסמכים בגרסת התנסות";

                if (!amazonUtils.FolderExists(settings.AmazonInFolder))
                    return "תיקיית IN לא מוגדרת בשירות הענן";


                if (!amazonUtils.FolderExists(settings.AmazonOutFolder))
                    amazonUtils.CreateFolder(settings.AmazonOutFolder);

                if (settings.RunAppBeforeFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppBeforeFile, false);

                frmStatistics frmStatistics = null;
                if (settings.ShowGUI)
                    if (settings.StatisticsShowForm)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        if (frmStatistics == null)
                            frmStatistics = new frmStatistics(amazonUtils.files.Count);
                        frmStatistics.StartRunTime = DateTime.Now;
                        frmStatistics.Show();
                    }
                string tempFile;
                FileInfo fi;



                foreach (string file in amazonUtils.files)
                {
                    numberOfFiles++;
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.SetCurrentFile(numberOfFiles);

                    if (settings.CheckCardReaderBefore)
                    {
                        cardReady = ValidateSmartCardReady();
                        if (!cardReady)
                            return "כרטיס לא בתוך המכשיר";
                    }
                    else
                        cardReady = true;

                    tempFile = CombineInsideFolder(Path.GetTempPath(), file);
                    amazonUtils.DownloadFile(settings.AmazonInFolder, file, tempFile);
                    fi = new FileInfo(tempFile);
                    // The extension test is case-sensitive, so a.PDF fails. A file that fails ends
                    // the whole run with a Hebrew message, leaving it and every later file in IN.
                    if (fi.Extension != ".pdf")
                        return "קובץ לא חוקי לחתימה";
                    // A file the signer fails on stays in IN for the next run.
                    if (!SignPDFUsingIxraLinAction(tempFile))
                        continue;
                    if (settings.SaveLog)
                        LogUtils.AppendLog(settings.AmazonInFolder + "\\" + tempFile, settings.AmazonOutFolder + "\\" + tempFile, "קובץ נחתם בהצלחה", string.Empty);
                    if (settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSigned();
                    // Here too the upload comes before the delete from IN.
                    amazonUtils.UploadFile(settings.AmazonOutFolder, file, tempFile);
                    amazonUtils.DeleteFile(settings.AmazonInFolder, file);
                }
                if (settings.RunAppAfterFile.Length > 0)
                    Utils.OpenProcess(settings.RunAppAfterFile, false);
                if (settings.ShowGUI)
                    Cursor.Current = Cursors.Default;

            }

            catch (Exception ex)
            {
                FormUtils.ShowMessageBox(ex.Message, "", MessageBoxIcon.Information, true);
            }

            return string.Empty;
        }

        /// <summary>
        /// Takes both the cloud name and the local path, and works only on the local copy at
        /// filePath.
        /// </summary>
        private static void MergePDFFiles(Settings settings, string fileName, string filePath)
        {
            try
            {
                // The downloaded file at filePath is copied aside so the merge can read the old
                // content from the copy while writing its result back to filePath. Errors are
                // swallowed just as in MergePDFFiles1.
                string target = filePath + ".temp";

                File.Delete(target);
                File.Copy(filePath, target);
                PDFUtils.MergeTwoPdfsToSingle(target, settings.MergePDF1, filePath);
                File.Delete(target);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the full path of name inside baseFolder, or throws IOException when the combined
        /// path resolves elsewhere. The base gets a trailing separator so that C:\Temp2\x does not
        /// pass as inside C:\Temp, and the prefix test ignores case as Windows paths do. An
        /// absolute name such as D:\x.pdf replaces the base in Path.Combine and is rejected the
        /// same way.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string name)
        {
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException("File name points outside of the folder: " + name);
            return fullPath;
        }
        /// <summary>
        /// Adds the configured logo images to the PDF in place. A LogoInsertSettings that reads
        /// filePath and writes filePath plus '.temp' gets one Logo for each non-empty image
        /// setting, in top, bottom, left, right order, and NumberOfLogos is kept equal to the
        /// number added. PDFUtils.InsertImageToPdf writes the temp file, which then replaces the
        /// original. Exceptions are not caught here and reach the batch run.
        /// </summary>
        private static void AddLogos(Settings settings, string filePath)
        {
            string tempFile = filePath + ".temp";
            LogoInsertSettings logoInsertSettings = new LogoInsertSettings(filePath, tempFile, 0, true, false);
            if (settings.TopLogo.Length > 0)
            {
                logoInsertSettings.Logos.Add(new Logo(filePath, settings.TopLogo, Logo.Position.Top));
                logoInsertSettings.NumberOfLogos++;
            }
            if (settings.BottomLogo.Length > 0)
            {
                logoInsertSettings.Logos.Add(new Logo(filePath, settings.BottomLogo, Logo.Position.Bottom));
                logoInsertSettings.NumberOfLogos++;
            }
            if (settings.LeftLogo.Length > 0)
            {
                logoInsertSettings.Logos.Add(new Logo(filePath, settings.LeftLogo, Logo.Position.Left));
                logoInsertSettings.NumberOfLogos++;
            }
            if (settings.RightLogo.Length > 0)
            {
                logoInsertSettings.Logos.Add(new Logo(filePath, settings.RightLogo, Logo.Position.Right));
                logoInsertSettings.NumberOfLogos++;
            }

            PDFUtils.InsertImageToPdf(logoInsertSettings);
            // Delete comes before move because the two-argument File.Move refuses an existing
            // target. If InsertImageToPdf throws, these two steps are not reached and the original
            // is not deleted.
            File.Delete(filePath);
            File.Move(tempFile, filePath);
        }
        /// <summary>
        /// Returns what Send reported, and false for an ignored address. The send result also goes
        /// out through sendMailResult. In the Outlook branch, target is overwritten with the
        /// sent-folder path.
        /// </summary>
        private static bool SendMail(Settings settings, ref bool sendMailResult, FileInfo fi, ref string target, frmStatistics frmStatistics, string source, string email)
        {
            // An address in the ignore list, or one the pattern rejects, is not mailed and yields
            // false. The log entry for that case is written only when SaveLog is set.
            if (!IsEmailInIgnoreList(settings, email))
            {
                if (bool.Parse(settings.UseOutlook))
                {
                    OutlookMessage om = new OutlookMessage(settings, email, source);
                    sendMailResult = om.Send();
                    // In this branch target names DirectorySent plus the file name whether or not
                    // the send succeeded, and the log line uses that path.
                    target = Path.Combine(settings.DirectorySent, fi.Name);
                    if (sendMailResult && settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSent();
                    if (settings.SaveLog)
                        LogUtils.AppendLog(source, target, "נשלח מייל דרך אאוטלוק", email);
                    return sendMailResult;
                }
                else
                {
                    SMTPMail sm = new SMTPMail(settings, email, source);
                    sendMailResult = sm.Send();
                    if (sendMailResult && settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSent();
                    // The SMTP branch leaves target as the caller passed it, and logs with that
                    // value.
                    if (settings.SaveLog)
                        LogUtils.AppendLog(source, target, "נשלח מייל דרך SMTP", email);

                    return sendMailResult;
                }
            }
            else
            {
                if (settings.SaveLog)
                    LogUtils.AppendLog(source, target, "לא נשלח מייל ברשימת התעלמות", string.Empty);
                return false;
            }

        }

        /// <summary>
        /// Sends one file to one address for the cloud runs without returning the result. A success
        /// only increments the sent count on the statistics form, and only an ignored address is
        /// logged.
        /// </summary>
        private static void SendMail(Settings settings, frmStatistics frmStatistics, string source, string email)
        {
            if (!IsEmailInIgnoreList(settings, email))
            {
                if (bool.Parse(settings.UseOutlook))
                {
                    OutlookMessage om = new OutlookMessage(settings, email, source);
                    bool sent = om.Send();
                    if (sent && settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSent();
                }
                else
                {
                    SMTPMail sm = new SMTPMail(settings, email, source);
                    bool sent = sm.Send();
                    if (sent && settings.ShowGUI)
                        if (settings.StatisticsShowForm)
                            frmStatistics.AddSent();
                }
            }
            else
            {
                if (settings.SaveLog)
                    LogUtils.AppendLog(source, source, "לא נשלח מייל ברשימת התעלמות", string.Empty);
            }

        }
        /// <summary>
        /// With NumberOfSignatures above 1, each pass selects the certificate from its own ini file
        /// and runs that install's action exe. Pass 0 uses C:\IxraLin and pass i uses
        /// "C:\IxraLin" + i, for example C:\IxraLin2 for i=2. The process results are not
        /// checked, and the method returns true.
        /// </summary>
        private static bool SignPDFUsingIxraLinActionWithManyCards(ref string process, ref string arguments, string source)
        {
            Settings settings = Settings.LoadSettings();
            if (settings.NumberOfSignatures <= 0)
                return false;
            else if (settings.NumberOfSignatures == 1)
            {
                process = @"C:\IxraLin\IxraLinAction.exe";
                arguments = string.Format("-s \"{0}\" ", source);
                return Utils.OpenProcess(process, arguments, true);
            }
            else
            {
                if (settings.NumberOfSignatures > 1)
                    for (int i = 0; i < settings.NumberOfSignatures; i++)
                    {
                        IniFile ini = null;
                        string certificate = string.Empty;
                        ReadCertificate.Classes.Store store = new ReadCertificate.Classes.Store();
                        switch (i)
                        {
                            case 0:
                                {
                                    ini = new IniFile(@"C:\IxraLin\IxraLin.ini");
                                    certificate = ini.IniReadValue("Sign", "Certificate");
                                    store.SelectCertificate(certificate);
                                    process = @"C:\IxraLin\IxraLinAction.exe";
                                    arguments = string.Format("-s \"{0}\" ", source);
                                    Utils.OpenProcess(process, arguments, true);
                                    // Only the first running process named "ixralin" is killed
                                    // after each signing run.
                                    Process[] proc1 = Process.GetProcessesByName("ixralin");
                                    if (proc1 != null && proc1.Length > 0)
                                        proc1[0].Kill();
                                    break;
                                }
                            default:
                                {
                                    ini = new IniFile(@"C:\IxraLin" + i + @"\IxraLin.ini");
                                    certificate = ini.IniReadValue("Sign", "Certificate");
                                    store.SelectCertificate(certificate);
                                    process = @"C:\IxraLin" + i + @"\IxraLinAction.exe";
                                    arguments = string.Format("-s \"{0}\" ", source);
                                    Utils.OpenProcess(process, arguments, true);
                                    Process[] proc = Process.GetProcessesByName("ixralin");
                                    if (proc != null && proc.Length > 0)
                                        proc[0].Kill();

                                    break;
                                }
                        }
                    }
                return true;
            }
        }
        /// <summary>
        /// Runs IxraLinAction.exe from C:\IxraLin with -s and the quoted source path, and hands the
        /// exe path and arguments back through the ref parameters. For C:\In\my file.pdf the
        /// arguments are -s "C:\In\my file.pdf" followed by a space, and the quotes keep a path
        /// containing spaces as one argument. The result is what Utils.OpenProcess reports.
        /// </summary>
        private static bool SignPDFUsingIxraLinAction(ref string process, ref string arguments, string source)
        {
            process = @"C:\IxraLin\IxraLinAction.exe";
            arguments = string.Format("-s \"{0}\" ", source);
            return Utils.OpenProcess(process, arguments, true);
        }


        /// <summary>
        /// Creates a new connector, initializes it and logs in, storing it in the field for later
        /// signing and logout. Any exception returns false, and the field then holds the new
        /// connector whose init or login failed.
        /// </summary>
        public bool InitSignedServer(string User, string Password)
        {
            try
            {
                utimacoServerConnector = new UTIMACOSignServerConnector();
                utimacoServerConnector.init();
                utimacoServerConnector.login(User, Password);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the same init and login on a local connector that is not stored, so the credentials
        /// are tested without touching any instance's session.
        /// </summary>
        public static bool TestConnectSignedServer(string User, string Password)
        {
            try
            {
                UTIMACOSignServerConnector utimacoServerConnector1 = new UTIMACOSignServerConnector();
                utimacoServerConnector1.init();
                utimacoServerConnector1.login(User, Password);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Logs out the stored connector. A null field and a failing logout both return false.
        /// </summary>
        private bool DisconnectSignedServer()
        {
            try
            {
                utimacoServerConnector.logout();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Signs source in place through the stored connector. initHSMSig prepares the external
        /// signature object, the signing certificate and its chain are built from the raw
        /// certificates it returns, and iTextSharp writes a signed copy that then replaces the
        /// source. If initHSMSig fails once, the session is reopened with the given credentials and
        /// tried again. A second failure, or any later one, returns false.
        /// </summary>
        private bool SignPDFUsingSignedServer(string user, string password, string source, string Logo, string Reason, string Contact, string Location)
        {
            try
            {
                ICollection<Org.BouncyCastle.X509.X509Certificate> chain = null;
                HSMRSASignature signature = new HSMRSASignature();

                try
                {
                    utimacoServerConnector.initHSMSig(signature);
                }
                catch
                {
                    // A failing initHSMSig is taken as a lost session, so the connector is
                    // replaced by a fresh login before the single retry.
                    InitSignedServer(user, password);
                    utimacoServerConnector.initHSMSig(signature);
                }


                byte[] signingCert = signature.getRawDataSigningCert();
                // CertUtils.BuildCertPath turns the raw signing certificate and the raw set of all
                // certificates into the chain embedded in the signature.
                chain = CertUtils.BuildCertPath(signingCert, signature.getRawDataAllCertificates());

                // The signed copy is written beside the source, "x.pdf" to "x.pdf-signed", so the
                // target never equals the file being read, whatever the case of its extension.
                string target = source + "-signed";


                using (iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(source))
                {

                    // Output goes to a separate file because the reader is still reading source
                    // while the stamper writes.
                    using (FileStream fout = new FileStream(target, FileMode.Create))
                    {

                        // The '\0' version and the true append flag make an incremental update, so
                        // signatures already in the file stay valid.
                        using (iTextSharp.text.pdf.PdfStamper stp = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, fout, '\0', null, true))
                        {

                            iTextSharp.text.pdf.PdfSignatureAppearance sap = stp.SignatureAppearance;
                            sap.Reason = Reason;
                            sap.Contact = Contact;
                            sap.Location = Location;
                            // The visible signature sits on page 1 from (100,100) to (250,150) in
                            // PDF points, a 150 by 50 box measured from the lower-left corner. A
                            // null field name lets iTextSharp name the field itself.
                            sap.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 250, 150), 1, null);

                            sap.SignatureGraphic = iTextSharp.text.Image.GetInstance(Logo);
                            // GraphicAndDescription draws the logo image together with the text
                            // description.
                            sap.Render = iTextSharp.text.pdf.PdfSignatureAppearance.SignatureRender.GraphicAndDescription;

                            sap.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 250, 150), 1, null);
                            // SignDetached computes the digest and has the HSM signature sign it,
                            // embedding a CAdES detached signature with the chain and no CRL, OCSP
                            // or timestamp. The 0 leaves the reserved size to iTextSharp's own
                            // estimate.
                            iTextSharp.text.pdf.security.MakeSignature.SignDetached(sap, signature, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cades);


                        }

                    }
                }
                // The original is replaced only after every stream is closed: it is deleted, and
                // then the -signed file is moved into its name, since the two-argument File.Move
                // refuses an existing target.
                File.Delete(source);
                File.Move(target, source);

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Signs source into a separate target file through its own connector session, placing a
        /// scaled image box at a named corner of page 1.
        /// </summary>
        protected void SignPdfUtimacoOLD(string source, string target, string Logo)
        {

            UTIMACOSignServerConnector utimacoServerConnector = new UTIMACOSignServerConnector();
            utimacoServerConnector.init();
            utimacoServerConnector.login("TEST", "YOUR_PASSWORD");

            ICollection<Org.BouncyCastle.X509.X509Certificate> chain = null;
            iTextSharp.text.pdf.security.IExternalSignature HSMSignature = new HSMRSASignature();

            utimacoServerConnector.initHSMSig((HSMRSASignature)HSMSignature);

            byte[] signingCert = ((HSMRSASignature)HSMSignature).getRawDataSigningCert();
            chain = CertUtils.BuildCertPath(signingCert, ((HSMRSASignature)HSMSignature).getRawDataAllCertificates());
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(source);
            FileStream fout = new FileStream(target, FileMode.Create);
            string imageFileLocation = Logo;

            #region other


            string width = "248";
            string height = "98";
            string Location = "TOP_LEFT";
            string offSetFromSide = "10";
            string Reason = "Some Reason";
            string Contact = "ISRAEL";

            float startPointX = 0, startPointY = 0, endPointX = 0, endPointY = 0;

            iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imageFileLocation);
            float formWidth = float.Parse(width);
            float formHeight = float.Parse(height);
            float offSet = float.Parse(offSetFromSide);

            image.ScaleAbsolute(formWidth, formHeight);
            iTextSharp.text.Rectangle pagerectangle = reader.GetPageSize(1);
            // The box is placed from the size of page 1, the fixed 248 by 98 size and an offset of
            // 10. With TOP_LEFT on a 595 by 842 page, it runs from (10, 734) to (258, 832). A
            // location matching no case leaves the start at (0, 0).
            switch (Location.ToUpper())
            {
                case "BOTTOM_LEFT":
                    {
                        startPointX = offSet;
                        startPointY = offSet;
                        break;
                    }
                case "BOTTOM_CENTER":
                    {
                        startPointX = (pagerectangle.Width) / 2 - formWidth / 2;
                        startPointY = (offSet);
                        break;
                    }
                case "BOTTOM_RIGHT":
                    {
                        startPointX = pagerectangle.Width - (formWidth + offSet);
                        startPointY = offSet;
                        break;
                    }
                case "TOP_LEFT":
                    {
                        startPointX = offSet;
                        startPointY = pagerectangle.Height - (formHeight + offSet);
                        break;
                    }
                case "TOP_CENTER":
                    {
                        startPointX = pagerectangle.Width / 2 - (formWidth / 2 + offSet);
                        startPointY = pagerectangle.Height - (formHeight + offSet);
                        break;
                    }
                case "TOP_RIGHT":
                    {
                        startPointX = pagerectangle.Width - (formWidth + offSet); ;
                        startPointY = pagerectangle.Height - (formHeight + offSet);
                        break;
                    }
            }
            endPointX = startPointX + formWidth;
            endPointY = startPointY + formHeight;

            iTextSharp.text.Rectangle rectangle = new iTextSharp.text.Rectangle(startPointX, startPointY, endPointX, endPointY);
            iTextSharp.text.pdf.PdfStamper stp = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, fout, '\0', null, true);
            stp.SignatureAppearance.Image = image;
            stp.SignatureAppearance.Reason = Reason;
            stp.SignatureAppearance.Location = Contact;
            stp.SignatureAppearance.SetVisibleSignature(rectangle, 1, "Signature");
            #endregion other
            try
            {
                iTextSharp.text.pdf.security.MakeSignature.SignDetached(stp.SignatureAppearance, HSMSignature, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cades);
            }
            catch (Exception ee)
            {
                throw ee;
            }

        }

        /// <summary>
        /// Runs the same command as the ref overload, for callers that need only the result. The
        /// cloud runs use this one.
        /// </summary>
        public static bool SignPDFUsingIxraLinAction(string source)
        {
            string process = @"C:\IxraLin\IxraLinAction.exe";
            string arguments = string.Format("-s \"{0}\" ", source);
            return Utils.OpenProcess(process, arguments, true);
        }

        /// <summary>
        /// Sends a print job whose document name is the file path to the printer named "ixraLin".
        /// Nothing from the file's content is added to the job, and any print error returns false.
        /// </summary>
        public static bool SendFileToIxraLin(string source)
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = "ixraLin";
                pd.DocumentName = source;
                pd.Print();
                return true;
            }
            catch
            {
                return false;
            }

        }
    }
}
