/*
 * Runs EvdaRex.exe end to end under Mono against real files and checks what it leaves behind.
 * RunFolder builds a temp folder with an IN folder, its own registry path and, by default, the
 * output of install.sh. It starts processes there with the environment in Env and gathers their
 * console output for failure messages. The command-line tests drive the program with /Key:Value
 * switches and inspect OUT, NotSigned, NotSent and Logs. One test calls the signing code in this
 * process through the shared SoftHsm token, and the window tests start the GUI on an X display and
 * click it with xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaRex.Classes;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Security.Tests.Common;
using Xunit;

namespace Security.Tests.EvdaRex
{
    /// <summary>
    /// A folder laid out as a run of EvdaRex.exe needs it: the IxraLin stand-in installed by
    /// stubs/IxraLin/install.sh, a registry of its own, and the App.config folders (IN, OUT, ...)
    /// under it, EvdaRex's working folder.
    /// </summary>
    public sealed class RunFolder : IDisposable
    {
        /// <summary>
        /// Looked for next to the test assembly; every RunEvdaRex call and window test starts this
        /// path under mono.
        /// </summary>
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvdaRex.exe");
        /// <summary>
        /// A new GUID per instance keeps parallel tests out of each other's folders; every process
        /// started here uses it as its working folder, so EvdaRex's relative folders land inside
        /// it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "evdarex-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Start copies these into each process at launch, so a key set mid-test (as the card and
        /// print tests do) applies to every later run of this folder but not to a process already
        /// started.
        /// </summary>
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        /// <summary>
        /// Gathers stdout and stderr of every process started from this folder, in arrival order
        /// and never cleared between runs; it is only read to build failure messages.
        /// </summary>
        public readonly System.Text.StringBuilder Output = new System.Text.StringBuilder();

        /// <summary>
        /// Passing false skips install.sh: the signed-server test signs in this process without it,
        /// and the failed-install window test depends on its absence.
        /// </summary>
        public RunFolder(bool installIxraLin = true)
        {
            // Only IN is created here; OUT, NotSigned and Logs are left for EvdaRex, which is why
            // the failed-install test can assert that OUT never appears.
            Directory.CreateDirectory(Path.Combine(Dir, "IN"));
            // Makes Mono resolve Windows-style paths, with backslashes and any letter case,
            // against the real files.
            Env["MONO_IOMAP"] = "all";
            // Gives the folder a registry of its own, so a value one process writes (like the
            // product name the card test sets) is read by later runs of this folder and by no
            // other test.
            Env["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            if (installIxraLin)
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test output folder to the directory holding Security.sln,
                // where the stubs folder is.
                while (!File.Exists(Path.Combine(root, "Security.sln")))
                    root = Path.GetDirectoryName(root);
                // Run uses Dir as the working folder, so the script's '.' argument is this run
                // folder; the install gets two minutes instead of the default one.
                Assert.Equal(0, Run("sh", "\"" + Path.Combine(root, "stubs", "IxraLin", "install.sh") + "\" .", 120000));
            }
        }

        /// <summary>
        /// Path of a file in IN, the folder EvdaRex reads; the file need not exist yet.
        /// </summary>
        public string In(string name) => Path.Combine(Dir, "IN", name);

        /// <summary>
        /// Callers pass forward-slash paths such as OUT/invoice.pdf, joined under Dir.
        /// </summary>
        public string At(string relative) => Path.Combine(Dir, relative);

        /// <summary>
        /// Returns without waiting; the caller owns the Process and must wait for it or kill it, as
        /// the window tests do in their finally blocks.
        /// </summary>
        public Process Start(string file, string args)
        {
            // Shell execute has to be off for the streams to be redirected and for
            // EnvironmentVariables to reach the child.
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var pair in Env)
                psi.EnvironmentVariables[pair.Key] = pair.Value;
            Process p = Process.Start(psi);
            // Both handlers write under a lock on Output because they run on separate threads; the
            // end of each stream arrives as null Data and adds an empty line.
            p.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
            // Reading both pipes asynchronously keeps a child that writes a lot from blocking on a
            // full pipe; the handlers are attached before these calls start the reads.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>
        /// Fails the test, with everything in Output, if the process outlives timeoutMs (one minute
        /// by default); otherwise hands back the exit code for the caller to assert.
        /// </summary>
        public int Run(string file, string args, int timeoutMs = 60000)
        {
            using (Process p = Start(file, args))
            {
                Assert.True(p.WaitForExit(timeoutMs), file + " " + args + " did not end: " + Output);
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Only the exe path is quoted; args pass through verbatim, so a /Key:Value switch holding
        /// a space has to be quoted by the caller.
        /// </summary>
        public int RunEvdaRex(string args) => Run("mono", "\"" + Exe + "\" " + args);

        /// <summary>
        /// Writes a one-paragraph PDF; with userPassword set it is encrypted with that user
        /// password, the owner password 'owner' and permission flags 0, granting none of the
        /// permissions, and the tests expect EvdaRex not to sign such files.
        /// </summary>
        public static void MakePdf(string path, string text, string userPassword = null)
        {
            var document = new Document();
            using (var stream = new FileStream(path, FileMode.Create))
            {
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                if (userPassword != null)
                    writer.SetEncryption(true, userPassword, "owner", 0);
                document.Open();
                document.Add(new Paragraph(text));
                document.Close();
            }
        }

        /// <summary>The names of the file's signatures that verify.</summary>
        public static string[] ValidSignatures(string path)
        {
            var reader = new PdfReader(path);
            // Only signatures whose check passes are kept, so a broken signature makes the array
            // shorter than the file's signature fields, and an unsigned file gives an empty array.
            string[] names = reader.AcroFields.GetSignatureNames().Where(n => reader.AcroFields.VerifySignature(n).Verify()).ToArray();
            reader.Close();
            return names;
        }

        public void Dispose()
        {
            // Errors are swallowed so a file still held by a killed process never fails a test;
            // the folder may then stay in the temp folder.
            try { Directory.Delete(Dir, true); } catch { }
        }
    }

    public class CommandLineTests
    {
        [Fact]
        public void Silent_SignsThePdfsAndMovesTheOthersToNotSigned()
        {
            using (var run = new RunFolder())
            {
                RunFolder.MakePdf(run.In("invoice.pdf"), "Invoice 17");
                RunFolder.MakePdf(run.In("locked.pdf"), "Secret", "user");
                RunFolder.MakePdf(run.At("terms.pdf"), "Terms");
                // A blank 20 by 10 bitmap is enough for TopLogo, since the test only looks for an
                // image resource on page 1.
                System.Drawing.Image logo = new System.Drawing.Bitmap(20, 10);
                logo.Save(run.At("logo.png"), System.Drawing.Imaging.ImageFormat.Png);
                // 500 bytes is above FileMinSize:100, so size alone does not explain the NotSigned
                // placement the test expects for notes.txt.
                File.WriteAllText(run.In("notes.txt"), new string('x', 500));
                // These eight bytes are under FileMinSize:100, so small.pdf is expected in
                // NotSigned even though it starts with a PDF header.
                File.WriteAllText(run.In("small.pdf"), "%PDF-1.4");
                // Kept to prove the encrypted file is moved to NotSigned byte for byte rather than
                // rewritten.
                byte[] locked = File.ReadAllBytes(run.In("locked.pdf"));

                // /silent:1 runs without a window and returns an exit code; the test expects
                // unsignable or undersized files to go to NotSigned (/MoveFileNoInRange:1),
                // terms.pdf merged into each signed file (/MergePDF1) and the PNG stamped as top
                // logo.
                Assert.Equal(0, run.RunEvdaRex("/silent:1 /FileMinSize:100 /MoveFileNoInRange:1 /MergePDF1:" + run.At("terms.pdf") + " /AddLogos:1 /TopLogo:" + run.At("logo.png")));

                Assert.Single(RunFolder.ValidSignatures(run.At("OUT/invoice.pdf")));
                var reader = new PdfReader(run.At("OUT/invoice.pdf"));
                // One page from invoice.pdf plus one merged from terms.pdf.
                Assert.Equal(2, reader.NumberOfPages);
                // An XObject dictionary on page 1 shows that an image, the logo, was placed there.
                Assert.NotNull(reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject));
                reader.Close();
                Assert.Equal(locked, File.ReadAllBytes(run.At("NotSigned/locked.pdf")));
                Assert.True(File.Exists(run.At("NotSigned/notes.txt")));
                Assert.True(File.Exists(run.At("NotSigned/small.pdf")));
                // Every input, signed or not, has left IN.
                Assert.Empty(Directory.GetFiles(run.At("IN")));
                // Single() also asserts that the run wrote exactly one log file; the test expects
                // five lines, one of them naming the signed output path.
                string[] log = File.ReadAllLines(Directory.GetFiles(run.At("Logs")).Single());
                Assert.Equal(5, log.Length);
                Assert.Contains(log, line => line.Contains("OUT/invoice.pdf"));

                // A setting that does not parse stops the run before any file is touched.
                RunFolder.MakePdf(run.In("later.pdf"), "Later");
                Assert.Equal(1, run.RunEvdaRex("/silent:1 /Delay:x"));
                Assert.True(File.Exists(run.In("later.pdf")));
                Console.WriteLine(string.Join("|", Directory.GetFileSystemEntries(run.Dir, "*", SearchOption.AllDirectories)));
            }
        }

        [Fact]
        public void CardCheck_WithoutCardEndsWithExitCode1_WithCardSigns()
        {
            using (var run = new RunFolder())
            {
                RunFolder.MakePdf(run.In("a.pdf"), "A");
                // The reader name reaches EvdaRex through Env; with a reader but no GEMCARD_CARD
                // the card check fails, the run ends with exit code 1 and a.pdf stays in IN.
                run.Env["GEMCARD_READER"] = "Gemalto USB Smart Card Reader 0";

                Assert.Equal(1, run.RunEvdaRex("/silent:1 /CheckCardReaderBefore:true"));
                Assert.True(File.Exists(run.In("a.pdf")));

                // Once a card is reported, the same command signs.
                run.Env["GEMCARD_CARD"] = "1";
                Assert.Equal(0, run.RunEvdaRex("/silent:1 /CheckCardReaderBefore:true"));
                Assert.Single(RunFolder.ValidSignatures(run.At("OUT/a.pdf")));

                // On Windows 10 the check restarts CertPropSvc (clearing the user's store: a store of the run's own), which never runs here.
                RunFolder.MakePdf(run.In("b.pdf"), "B");
                run.Env["XDG_CONFIG_HOME"] = run.At("config");
                // csharp runs with the same Env, so this product name lands in the run's own
                // registry, where the next EvdaRex run reads it and takes the Windows 10 branch
                // that ends with exit code 1.
                Assert.Equal(0, run.Run("csharp", @"-e 'Microsoft.Win32.Registry.SetValue(@""HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion"", ""productName"", ""Windows 10 Pro"");'"));
                Assert.Equal(1, run.RunEvdaRex("/silent:1 /CheckCardReaderBefore:true"));
                Assert.True(File.Exists(run.In("b.pdf")));
            }
        }

        [Fact]
        public void PrintTypeOne_WithMailingOn_PrintsAFileWithNoAddressAgainOnceSigned()
        {
            using (var run = new RunFolder())
            {
                RunFolder.MakePdf(run.In("a.pdf"), "A");
                // lp, the print command here, records what it is given.
                File.WriteAllText(run.At("lp"), "#!/bin/sh\necho \"$@\" >> printed\n");
                // lp has to be executable to be run from PATH.
                Assert.Equal(0, run.Run("chmod", "+x lp"));
                // Dir comes first on PATH, so this script runs instead of any system lp.
                run.Env["PATH"] = run.Dir + ":" + Environment.GetEnvironmentVariable("PATH");

                // The test expects a.pdf printed once before signing and again after, both times
                // by its IN path, with the signed copy moved to NotSent because its text holds no
                // mail address.
                Assert.Equal(0, run.RunEvdaRex("/silent:1 /PrinterDocumentsType:1 /PrinterName:office /SendSignedDocuments:true"));

                // The script appends to 'printed' in its working folder, which is Dir because
                // EvdaRex inherits it from Start.
                Assert.Equal(new[] { "-d office ./IN/a.pdf", "-d office ./IN/a.pdf" }, File.ReadAllLines(run.At("printed")));
                Assert.Single(RunFolder.ValidSignatures(run.At("NotSent/a.pdf")));
            }
        }

        [Fact]
        public void OverrideSettings_ReadsKeyValueArguments()
        {
            // Parsed in this process: a value keeps everything after the first colon, so C:\in:x
            // survives whole, the lower-case after key still sets After, and 'plain', with no
            // slash, passes without an error.
            Settings settings = Settings.OverrideSettingsWithCommandArguments(new[]
            {
                "/silent:1", @"/Directory.Source:C:\in:x", "/after:5", "/SignSubDirs:true", "/NumberOfSignatures:2", "/isTrialVersion:1", "plain"
            });

            Assert.False(settings.ShowGUI);
            Assert.Equal(@"C:\in:x", settings.DirectorySource);
            Assert.Equal("5", settings.After);
            Assert.True(settings.SignSubDirs);
            Assert.Equal(2, settings.NumberOfSignatures);
            Assert.False(settings.isTrialVersion);
            // silent is the inverse of ShowGUI: /silent:0 brings the window back.
            Assert.True(Settings.OverrideSettingsWithCommandArguments(new[] { "/silent:0" }).ShowGUI);
        }
    }

    /// <summary>
    /// The SoftHsm collection shares one token, and xUnit runs the tests of a collection one after
    /// another.
    /// </summary>
    [Collection(SoftHsm.Collection)]
    public class SignedServerTests
    {
        [Fact]
        public void SignedServer_SignsThroughTheHsmWithALogo()
        {
            SoftHsm hsm = SoftHsm.Shared;
            // SignPDF stamps C:\IxraLin\vendorlogo.jpg: under Mono a file of that name in the working folder.
            string vendorLogo = Path.Combine(Environment.CurrentDirectory, @"C:\IxraLin\vendorlogo.jpg");
            // Only a logo this test created is deleted afterwards; one already there is used and
            // left in place.
            bool ownLogo = !File.Exists(vendorLogo);
            string logo = Path.Combine(hsm.Dir, "logo.png");
            using (var bitmap = new System.Drawing.Bitmap(40, 20))
            {
                if (ownLogo)
                    bitmap.Save(vendorLogo, System.Drawing.Imaging.ImageFormat.Jpeg);
                bitmap.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            }
            // No install is needed because SignFilesUsingSignedServer runs in this process; the
            // finally removes the vendor logo before run is disposed.
            using (var run = new RunFolder(false))
            try
            {
                RunFolder.MakePdf(run.In("a.pdf"), "A");
                var settings = new Settings
                {
                    ShowGUI = false, DirectorySource = run.At("IN"), DirectoryTarget = run.At("OUT"), DirectoryNotSigned = run.At("NotSigned"),
                    User = SoftHsm.TokenLabel, Password = SoftHsm.UserPin, AddLogos = true, TopLogo = logo
                };

                // An empty return is the success result the test expects.
                Assert.Equal(string.Empty, SignPDF.SignFilesUsingSignedServer(settings));

                string signed = run.At("OUT/a.pdf");
                // pdfsig checks the signature apart from iTextSharp; -nocert skips certificate
                // validation, so the test token's certificate need not chain to a trusted root.
                var psi = new ProcessStartInfo("pdfsig", "-nocert \"" + signed + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                using (Process p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    Assert.Contains("Signature is Valid", output);
                    // Test-Signer is the signer name the test expects from the SoftHsm token's
                    // certificate.
                    Assert.Contains("Test-Signer", output);
                }
                var reader = new PdfReader(signed);
                // The logo stamp gives page 1 an XObject dictionary.
                Assert.NotNull(reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject));
                reader.Close();
            }
            finally
            {
                if (ownLogo)
                    File.Delete(vendorLogo);
            }
        }
    }

    /// <summary>
    /// This name has to match the Collection attribute on WindowTests for the tests to share it.
    /// </summary>
    [CollectionDefinition("EvdaRex windows", DisableParallelization = true)]
    public class WindowCollection { }

    /// <summary>
    /// The window under Xvfb, driven with xdotool: Mono gives each control an X window named after its
    /// text. Run alone, so that no other test's window is on the display.
    /// </summary>
    [Collection("EvdaRex windows")]
    public class WindowTests
    {
        /// <summary>
        /// Maps each named X window to its id; every output line reads 'id name', so a name shown
        /// twice keeps the last id, and lines with no space are skipped.
        /// </summary>
        private static Dictionary<string, string> Windows()
        {
            // --name takes a regular expression, and '.' matches any name with at least one
            // character.
            var psi = new ProcessStartInfo("sh", "-c \"for w in $(xdotool search --name .); do printf '%s ' $w; xdotool getwindowname $w; done\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                var windows = new Dictionary<string, string>();
                foreach (string line in output.Split('\n').Where(l => l.Contains(' ')))
                    windows[line.Substring(line.IndexOf(' ') + 1)] = line.Substring(0, line.IndexOf(' '));
                return windows;
            }
        }

        /// <summary>
        /// Polls every half second, up to 120 times (one minute), and stops early once the program
        /// exits, so a crash reports its exit code and output instead of waiting out the minute.
        /// </summary>
        private static string WaitWindow(string name, Process program, RunFolder run)
        {
            for (int i = 0; i < 120 && !program.HasExited; i++)
            {
                if (Windows().TryGetValue(name, out string id))
                    return id;
                Thread.Sleep(500);
            }
            // After a timeout with the program still running, the message carries only the window
            // name.
            throw new Exception("no window " + name + (program.HasExited ? ", the program ended with " + program.ExitCode + ": " + run.Output : ""));
        }

        /// <summary>
        /// Clicks button 1 at 10,10 inside the given window, which lands on the control that owns
        /// it, and waits for xdotool to finish.
        /// </summary>
        private static void Click(string window) => Process.Start("xdotool", "mousemove --window " + window + " 10 10 click 1").WaitForExit();

        /// <summary>
        /// The test expects four files to be refused within the trial and nothing signed, then
        /// three files to be signed with the statistics form shown.
        /// </summary>
        [Fact]
        public void SignButton_WithinTheTrial_RefusesMoreThanThreeFiles_ThenSignsWithTheStatisticsForm()
        {
            using (var run = new RunFolder())
            {
                foreach (string name in new[] { "a", "b", "c", "d" })
                    RunFolder.MakePdf(run.In(name + ".pdf"), name);
                // Started without switches, so the main window opens; Start returns at once.
                Process program = run.Start("mono", "\"" + RunFolder.Exe + "\"");
                try
                {
                    // Window titles are control texts; this one is the button clicked to sign.
                    string sign = WaitWindow("חתימה מרובת מסמכי PDF", program, run);
                    Click(sign);
                    // The refusal message, whose OK is clicked next.
                    WaitWindow("ZENVIREN Printer B", program, run);
                    Click(WaitWindow("OK", program, run));
                    // Gives the message up to 30 seconds (60 polls of half a second) to close
                    // before OUT is checked.
                    for (int i = 0; i < 60 && Windows().ContainsKey("ZENVIREN Printer B"); i++) Thread.Sleep(500);
                    Assert.Empty(Directory.GetFiles(run.At("OUT")));

                    // With three files the trial limit is no longer exceeded.
                    File.Delete(run.In("d.pdf"));
                    Click(sign);
                    WaitWindow("מעקב אחר חתימת קבצים ושליחתם במייל", program, run);
                    WaitWindow("EvdaRex", program, run); // the licence message, after the first file

                    // When the licence message shows, exactly one file has reached OUT, and its
                    // single signature verifies.
                    Assert.Single(RunFolder.ValidSignatures(Directory.GetFiles(run.At("OUT")).Single()));
                }
                finally
                {
                    // A window left open would hold the run folder and stay on the display for the
                    // next test.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }

        [Fact]
        public void FailedInstallCheck_EndsTheProgramWithItsMessage()
        {
            // Without install.sh the program's install check fails at start-up.
            using (var run = new RunFolder(false))
            using (Process program = run.Start("mono", "\"" + RunFolder.Exe + "\""))
            {
                try
                {
                    // The check's message comes in a window titled EvdaRex; its OK ends the
                    // program.
                    WaitWindow("EvdaRex", program, run);
                    Click(WaitWindow("OK", program, run));

                    // The program ends with exit code 0 after OK, and it never creates OUT.
                    Assert.True(program.WaitForExit(30000));
                    Assert.Equal(0, program.ExitCode);
                    Assert.False(Directory.Exists(run.At("OUT")));
                }
                finally
                {
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }
    }
}
