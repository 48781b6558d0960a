/*
 * Appends one CSV row per call to a daily log file in the directory named by the "Directory.Logs"
 * app setting, creating the directory and the file when they are missing. A new file gets a header
 * row before its first data row, while an existing file is opened in append mode and gets only the
 * data row. Any exception is swallowed: the first failure shows an error box and clears a static
 * flag, so later failures stay silent.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using EvdaRex.Forms;

namespace EvdaRex.Classes
{
    public class LogUtils
    {
        /// <summary>
        /// Shared by every call in the process; once a failed write sets it to false, this method
        /// shows no further error boxes while it stays false.
        /// </summary>
        public static bool firstError = true;
        public const string errMessage = "משתמש יקר, קיימת בעיה בכתיבה של הודעות יומן מערכת (LOG) של התכנה, עם זאת התכנה תמשיך לרוץ כרגיל ולבצע את החתימות, אם ברצונך שהתכנה תכתוב ליומן אנא בדוק את הרשאות הכתיבה לתיקייה LOGS בספרייה של ההתקנה. אנא לחץ OK להמשך התהליך. (הודעה זאת לא תחזור שוב בריצה הבאה)";

        public static void AppendLog(string source, string target, string status, string email)
        {
            try
            {
                string logPath = ConfigurationManager.AppSettings["Directory.Logs"];

                if (!Directory.Exists(logPath))
                    Directory.CreateDirectory(logPath);

                // One file per calendar day, named year.month.day with dots, so rows written after
                // midnight start a new file with its own header.
                string fileName = string.Format("{0}\\{1}.csv", logPath, DateTime.Now.ToString("yyyy.MM.dd"));

                // The header is written only when the file is created here; appending to an
                // existing file must not repeat it.
                if (!File.Exists(fileName))
                {
                    // Passing false for append creates the file, and Encoding.UTF8 writes a
                    // byte-order mark at its start before the Hebrew header.
                    using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
                    {
                        writer.WriteLine("תאריך/שעה,קובץ מקור,קובץ יעד,סטאטוס,כתובת דואר אלקטרוני");
                        // "HH" is the 24-hour clock, so 21:00 logs as "21:00". The text fields are
                        // quoted, so a comma in a path stays in its column.
                        writer.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm") + ",\"" + source + "\",\"" + target + "\",\"" + status + "\",\"" + email + "\"");
                    }
                }
                else
                {
                    using (StreamWriter writer = new StreamWriter(fileName, true, Encoding.UTF8))
                    {
                        // The text fields are quoted, so a path or status holding a comma stays in
                        // its column.
                        writer.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm") + ",\"" + source + "\",\"" + target + "\",\"" + status + "\",\"" + email + "\"");
                    }
                }
            }
            catch (Exception)
            {
                // Checked before showing the box, so a run of failing writes produces one message
                // rather than one per row.
                if (firstError == true)
                {
                    FormUtils.ShowErrorBox(errMessage, "שגיאה בכתיבה ליומן מערכת (LOG)", true);
                    firstError = false;
                }
            }
        }
    }
}
