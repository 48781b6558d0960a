using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace EvdaRex.Classes
{
    /// <summary>
    /// PDF reading and editing on iTextSharp.LGPLv2.Core; text extraction on PdfPig.
    /// </summary>
    public class PDFUtils
    {
        /// <summary>
        /// True when the file has an encryption dictionary (an owner or a user password).
        /// </summary>
        public static bool IsEncrypted(string file)
        {
            try
            {
                PdfReader reader = new PdfReader(file);
                bool encrypted = reader.IsEncrypted();
                reader.Close();
                return encrypted;
            }
            catch (iTextSharp.text.pdf.BadPasswordException)
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file cannot be opened without a user password.
        /// </summary>
        public static bool IsPasswordProtected(string file)
        {
            try
            {
                new PdfReader(file).Close();
                return false;
            }
            catch (iTextSharp.text.pdf.BadPasswordException)
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The words of every page separated by spaces, pages separated by a line break.
        /// </summary>
        public static string ReadPdfFile(string file)
        {
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(file))
                return string.Join("\r\n", document.GetPages().Select(page => string.Join(" ", page.GetWords().Select(word => word.Text))));
        }

        /// <summary>
        /// Writes the pages of first, then those of second, into target. Target is written only once
        /// the merge has succeeded, so it may be one of the inputs.
        /// </summary>
        public static void MergeTwoPdfsToSingle(string first, string second, string target)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Document document = new Document();
                PdfCopy copy = new PdfCopy(document, stream);
                document.Open();
                foreach (string file in new[] { first, second })
                {
                    PdfReader reader = new PdfReader(file);
                    for (int page = 1; page <= reader.NumberOfPages; page++)
                        copy.AddPage(copy.GetImportedPage(reader, page));
                    copy.FreeReader(reader);
                    reader.Close();
                }
                document.Close();
                File.WriteAllBytes(target, stream.ToArray());
            }
        }

        /// <summary>
        /// Stamps each logo on the source's pages (the first page alone unless RepeatOnEveryPage) and
        /// writes the result to TargetFile. A logo larger than the page is scaled down to fit. A file
        /// that cannot be stamped, such as an encrypted one, is written to TargetFile unchanged.
        /// </summary>
        public static void InsertImageToPdf(LogoInsertSettings settings)
        {
            try
            {
                StampLogos(settings);
            }
            catch
            {
                File.Copy(settings.SourceFile, settings.TargetFile, true);
            }
        }

        private static void StampLogos(LogoInsertSettings settings)
        {
            PdfReader reader = new PdfReader(settings.SourceFile);
            using (FileStream stream = new FileStream(settings.TargetFile, FileMode.Create))
            {
                PdfStamper stamper = new PdfStamper(reader, stream);
                int pages = settings.RepeatOnEveryPage && !settings.FirstPageOnly ? reader.NumberOfPages : 1;
                for (int page = 1; page <= pages; page++)
                {
                    Rectangle size = reader.GetPageSizeWithRotation(page);
                    foreach (Logo logo in settings.Logos)
                    {
                        Image image = Image.GetInstance(logo.ImageFile);
                        if (image.Width > size.Width || image.Height > size.Height)
                            image.ScaleToFit(size.Width, size.Height);
                        float x = (size.Width - image.ScaledWidth) / 2;
                        float y = (size.Height - image.ScaledHeight) / 2;
                        switch (logo.LogoPosition)
                        {
                            case Logo.Position.Top: y = size.Height - image.ScaledHeight; break;
                            case Logo.Position.Bottom: y = 0; break;
                            case Logo.Position.Left: x = 0; break;
                            case Logo.Position.Right: x = size.Width - image.ScaledWidth; break;
                        }
                        image.SetAbsolutePosition(size.Left + x, size.Bottom + y);
                        stamper.GetOverContent(page).AddImage(image);
                    }
                }
                stamper.Close();
            }
            reader.Close();
        }

        /// <summary>
        /// Writes a one-page PDF holding the picture at its own size.
        /// </summary>
        public static void ConvertImageToPDF(string imageFile, string pdfFile)
        {
            Image image = Image.GetInstance(imageFile);
            using (FileStream stream = new FileStream(pdfFile, FileMode.Create))
            {
                Document document = new Document(new Rectangle(image.Width, image.Height), 0, 0, 0, 0);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                image.SetAbsolutePosition(0, 0);
                document.Add(image);
                document.Close();
            }
        }
    }
}
