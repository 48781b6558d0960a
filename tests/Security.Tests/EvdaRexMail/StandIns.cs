/*
 * Helpers the mail tests build on. RunFolder makes a fresh temporary folder and fills an
 * environment table that points the registry, config, outbox and library search at it, and by
 * default it runs install.sh into the folder. Run starts every child process with that table and
 * the folder as working directory, and EvdaRex is built on Run. WritePdf, PageCount and IsSigned
 * make and inspect PDFs with iTextSharp. StoredMail reads a saved message as text and pulls
 * headers and base64 attachments out of it by plain string search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Security.Tests.EvdaRexMail
{
    /// <summary>
    /// What the mail and cloud tests share: a temporary folder laid out as the folder EvdaRex runs
    /// in (the IxraLin stand-in installed there, with its registry entries in a registry of its
    /// own), free loopback ports, and PDF files made for a test.
    /// </summary>
    internal sealed class RunFolder : IDisposable
    {
        /// <summary>
        /// This is the test output folder, from which EvdaRex.exe, its config and the helper
        /// scripts are taken.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The GUID gives each instance a folder of its own, so fixtures never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "evdarex-mail-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

        public RunFolder(bool installIxraLin = true)
        {
            Directory.CreateDirectory(Dir);
            // Mono's registry emulation keeps its entries under this path, so entries written
            // during the run stay inside the folder.
            Environment["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            Environment["XDG_CONFIG_HOME"] = Path.Combine(Dir, "config");
            Environment["OUTLOOK_OUTBOX"] = Path.Combine(Dir, "outbox");
            Environment["LD_LIBRARY_PATH"] = Bin;
            // Bin comes first, with the Unix ':' separator, so programs placed there are found
            // before system ones of the same name.
            Environment["PATH"] = Bin + ":" + System.Environment.GetEnvironmentVariable("PATH");
            // install.sh gets the folder as its argument; its exit code is not checked.
            if (installIxraLin)
                Run("sh", RepoFile("stubs/IxraLin/install.sh"), Dir);
        }

        /// <summary>
        /// For example, In("in", "invoice.pdf") gives Dir/in/invoice.pdf.
        /// </summary>
        public string In(params string[] names) => Path.Combine(new[] { Dir }.Concat(names).ToArray());

        public static string RepoFile(string relative)
        {
            // Walks up from Bin one parent at a time; GetDirectoryName returns null above the
            // root, which ends the loop and throws.
            for (string dir = Bin; dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, relative)))
                    return Path.Combine(dir, relative);
            throw new FileNotFoundException(relative);
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free loopback port, and stopping the listener
            // leaves that port for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs a program in the folder with its environment; returns its exit code.</summary>
        public int Run(string program, params string[] args)
        {
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument.
            var start = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // These values override inherited variables of the same name.
            foreach (var pair in Environment)
                start.EnvironmentVariables[pair.Key] = pair.Value;
            using (Process process = Process.Start(start))
            {
                // stderr is drained asynchronously while stdout is read to the end, so a child
                // that fills either pipe is not blocked waiting for the other to be read.
                process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                // The child gets 120000 ms, two minutes, before it is killed.
                if (!process.WaitForExit(120000))
                    process.Kill();
                return process.ExitCode;
            }
        }

        /// <summary>EvdaRex's command line, run in the folder.</summary>
        public int EvdaRex(params string[] args) => Run("mono", new[] { Path.Combine(Bin, "EvdaRex.exe"), "/silent:1" }.Concat(args).ToArray());

        /// <summary>A copy of EvdaRex's App.config with the given values, for an AppDomain of the test.</summary>
        public string Config(Dictionary<string, string> values)
        {
            XDocument config = XDocument.Load(Path.Combine(Bin, "EvdaRex.exe.config"));
            XElement appSettings = config.Root.Element("appSettings");
            foreach (var pair in values)
            {
                // Any existing add with the same key is removed first, so each key ends up once
                // with the new value.
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == pair.Key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value)));
            }
            // The file name is fixed, so a second call overwrites the first copy.
            string file = In("EvdaRex.config");
            config.Save(file);
            return file;
        }

        public static void WritePdf(string path, params string[] pages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                PdfWriter.GetInstance(document, stream);
                document.Open();
                foreach (string page in pages)
                {
                    // NewPage on a still empty page does nothing in iTextSharp, so each string
                    // ends up on a page of its own.
                    document.NewPage();
                    document.Add(new Paragraph(page));
                }
                document.Close();
            }
        }

        public static int PageCount(string path)
        {
            var reader = new PdfReader(path);
            // The reader is closed even if reading the count throws.
            try { return reader.NumberOfPages; } finally { reader.Close(); }
        }

        public static bool IsSigned(string path)
        {
            var reader = new PdfReader(path);
            // Any signature field counts; the signature itself is not validated here.
            try { return reader.AcroFields.GetSignatureNames().Count > 0; } finally { reader.Close(); }
        }

        public void Dispose()
        {
            // An IOException, for example from a file still open, is ignored so that Dispose never
            // fails; the folder may then remain.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>A message as the SMTP stand-in or the Outlook pickup folder stored it.</summary>
    internal sealed class StoredMail
    {
        public readonly string Text;

        public StoredMail(string file)
        {
            // ISO-8859-1 maps each byte to one character, so headers and base64 text read back
            // unchanged whatever bytes the file holds.
            Text = File.ReadAllText(file, Encoding.GetEncoding("ISO-8859-1"));
        }

        public string[] DeliveredTo => Header("Delivered-To");

        /// <summary>
        /// Headers end at the first empty line; names match without regard to case, and every
        /// matching line is returned in order, so DeliveredTo lists all Delivered-To headers.
        /// </summary>
        public string[] Header(string name) => Text.Split(new[] { "\r\n" }, StringSplitOptions.None)
            .TakeWhile(line => line.Length > 0)
            .Where(line => line.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase))
            .Select(line => line.Substring(name.Length + 2)).ToArray();

        /// <summary>The bytes of the base64 part whose file name is given.</summary>
        public byte[] Attachment(string fileName)
        {
            // Only the first occurrence of the file name is used.
            int part = Text.IndexOf("filename=" + fileName, StringComparison.Ordinal);
            if (part < 0)
                return null;
            // The part's body starts after the blank line that follows the file name and ends
            // before the next boundary line; FromBase64String skips the CRLF breaks inside it.
            int start = Text.IndexOf("\r\n\r\n", part, StringComparison.Ordinal) + 4;
            int end = Text.IndexOf("\r\n--", start, StringComparison.Ordinal);
            return Convert.FromBase64String(Text.Substring(start, end - start));
        }
    }
}
