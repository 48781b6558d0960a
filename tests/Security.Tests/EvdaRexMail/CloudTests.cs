/*
 * Runs EvdaRex's cloud signing jobs against a local S3 server and, for the file-list variant, a
 * local invoice service, then checks which objects were signed, left in place or reported.
 * CloudJob.Run installs the IxraLin files once per process, creates an AppDomain whose
 * configuration file is a generated App.config, calls Sign inside it through a MarshalByRefObject
 * proxy, and unloads it, so each job reads its own settings. Each CloudTests instance owns a
 * RunFolder and an S3Server over its s3 folder, and Config builds the App.config from defaults
 * plus the pairs a test gives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using EvdaRex.Classes;
using Xunit;

namespace Security.Tests.EvdaRexMail
{
    /// <summary>
    /// Runs a cloud job as frmMain's Sign button does (Settings.LoadSettings, then SignPDF), in an
    /// AppDomain whose configuration file is the given App.config: Shimara loads the settings again
    /// itself. The IxraLin stand-in is installed in this process's working folder, where SignPDF
    /// runs C:\IxraLin\IxraLinAction.exe.
    /// </summary>
    public class CloudJob : MarshalByRefObject
    {
        /// <summary>
        /// Lock and flag make the install happen once per process: parallel tests wait for the
        /// first install instead of running the script again.
        /// </summary>
        private static readonly object install = new object();
        private static bool installed;

        /// <summary>
        /// config is the path of an App.config; fromWebService picks the web-service file-list job
        /// over the bucket-folder job, and the job's result string is returned.
        /// </summary>
        public static string Run(string config, bool fromWebService)
        {
            lock (install)
                if (!installed)
                {
                    // A temporary RunFolder only supplies Run; the install targets this process's
                    // working folder.
                    using (var run = new RunFolder(false))
                        Assert.Equal(0, run.Run("sh", RunFolder.RepoFile("stubs/IxraLin/install.sh"), Environment.CurrentDirectory));
                    installed = true;
                }
            // The same ApplicationBase lets the new domain load the same assemblies, and
            // ConfigurationFile makes ConfigurationManager inside it read the given file instead
            // of settings this domain may already have cached.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("EvdaRex cloud job", null, setup);
            try
            {
                // CloudJob derives from MarshalByRefObject, so this is a proxy and Sign runs in
                // the new domain; only the string result crosses back.
                var job = (CloudJob)domain.CreateInstanceAndUnwrap(typeof(CloudJob).Assembly.FullName, typeof(CloudJob).FullName);
                return job.Sign(fromWebService);
            }
            finally
            {
                // Unloading in finally drops the domain and its settings even when the job throws,
                // so the next job starts from its own file.
                AppDomain.Unload(domain);
            }
        }

        public string Sign(bool fromWebService)
        {
            // Read inside the job's domain, so these are the values from the file Run was given.
            Settings settings = Settings.LoadSettings();
            // A failed job shows its message box even without GUI: closed after a minute, the job's result is checked.
            using (var timer = new System.Windows.Forms.Timer { Interval = 60000 })
            {
                // A Windows Forms timer ticks only while a message loop runs, such as the one a
                // message box pumps; OpenForms is copied to a list first because closing a form
                // removes it from that collection.
                timer.Tick += (s, e) => { foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) form.Close(); };
                timer.Start();
                // The timer lives for the whole job and is disposed when the job returns.
                return fromWebService ? SignPDF.SignFilesUsingAmazonWithWebServiceFileList(settings) : SignPDF.SignFilesUsingAmazon(settings);
            }
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder, bucket and
    /// server port.
    /// </summary>
    public class CloudTests : IDisposable
    {
        private readonly RunFolder run = new RunFolder(false);
        private readonly S3Server.S3Server s3;
        private readonly string bucket;

        public CloudTests()
        {
            // The folder name matches the AmazonBucketName default in Config, so files under it
            // are the bucket's objects.
            bucket = run.In("s3", "evdarex");
            Directory.CreateDirectory(bucket);
            s3 = new S3Server.S3Server(run.In("s3"), RunFolder.FreePort());
        }

        public void Dispose()
        {
            // The server stops before its folder is deleted.
            s3.Dispose();
            run.Dispose();
        }

        /// <summary>
        /// pairs alternate key and value and override the defaults, so their count must be even;
        /// the returned path is what CloudJob.Run takes as config.
        /// </summary>
        private string Config(params string[] pairs)
        {
            // Defaults keep the job silent, with no GUI, statistics form or log, and point Amazon
            // storage at the local server with test keys.
            var values = new Dictionary<string, string>
            {
                ["ShowGUI"] = "false", ["StatisticsShowForm"] = "false", ["SaveLog"] = "false", ["UseAmazon"] = "true",
                ["AmazonServiceUrl"] = s3.Url, ["AmazonBucketName"] = "evdarex", ["AmazonAccessKey"] = "test", ["AmazonSecretKey"] = "test-secret"
            };
            for (int i = 0; i < pairs.Length; i += 2)
                values[pairs[i]] = pairs[i + 1];
            return run.Config(values);
        }

        [Fact]
        public void SignFilesUsingAmazon_SignsTheInFolderIntoTheOutFolder_MergedWithMergePDF1_AndHandsTheMailToOutlook()
        {
            // The address in a.pdf's text is where the mail is expected to go.
            RunFolder.WritePdf(Path.Combine(bucket, "incoming", "a.pdf"), "A for erin@example.com");
            RunFolder.WritePdf(Path.Combine(bucket, "incoming", "b.pdf"), "B");
            // Editing is locked by an owner password: the signer fails on it.
            Security.Tests.EvdaRex.RunFolder.MakePdf(Path.Combine(bucket, "incoming", "c.pdf"), "C", "");
            // merge.pdf lies outside the bucket and is read from disk through MergePDF1.
            string merge = run.In("merge.pdf");
            RunFolder.WritePdf(merge, "Terms");
            // Outlook in this process: the stand-in's outbox, and OUTLOOK.EXE on the PATH (libole32.so: SoftHsm.runsettings).
            foreach (string name in new[] { "OUTLOOK_OUTBOX", "PATH" })
                Environment.SetEnvironmentVariable(name, run.Environment[name]);

            // The job signs incoming into OUT, merges merge.pdf and sends through the mail client;
            // an empty result means success.
            Assert.Equal(string.Empty, CloudJob.Run(Config("MergePDF1", merge, "AmazonInFolder", "incoming",
                "SendSignedDocuments", "true", "SendToAllEmails", "true", "UseOutlook", "true"), false));

            // c.pdf is left in incoming with no OUT copy, while a.pdf and b.pdf have been taken
            // out.
            Assert.Equal(new[] { "c.pdf" }, Directory.GetFiles(Path.Combine(bucket, "incoming")).Select(Path.GetFileName));
            Assert.False(File.Exists(Path.Combine(bucket, "OUT", "c.pdf")));
            foreach (string name in new[] { "a.pdf", "b.pdf" })
            {
                string signed = Path.Combine(bucket, "OUT", name);
                Assert.True(RunFolder.IsSigned(signed));
                // Two pages: the file's own and the merged terms.
                Assert.Equal(2, RunFolder.PageCount(signed));
            }
            // Exactly one mail reaches the outbox, addressed from a.pdf's text.
            StoredMail mail = new StoredMail(Assert.Single(Directory.GetFiles(run.In("outbox"))));
            Assert.Equal(new[] { "erin@example.com" }, mail.Header("To"));
        }

        /// <summary>
        /// The first list signs one picture and fails on a missing one; the second list adds a
        /// second signature to the first run's output and fails on a picture.
        /// </summary>
        [Fact]
        public void WebServiceFileList_SignsAndUploadsEachInvoice_AndReportsItsStatus()
        {
            // A fresh id keeps object names and update lines unique to this test.
            string id = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(bucket, "images"));
            using (var bitmap = new Bitmap(60, 40))
                bitmap.Save(Path.Combine(bucket, "images", id + ".jpg"), ImageFormat.Jpeg);
            string lists = run.In("service");
            Directory.CreateDirectory(lists);
            // Builds one invoice entry with status 1 whose picture and return links point into the
            // local bucket.
            string Invoice(string invoiceId, string image, string returnTo) =>
                "{\"invoiceId\":\"" + invoiceId + "\",\"imageLink\":\"" + s3.Url + "evdarex/" + image + "\",\"returnPdfToLink\":\"" + s3.Url + "evdarex/" + returnTo + "\",\"status\":\"1\"}";
            File.WriteAllText(Path.Combine(lists, "first.json"), "{\"invoiceArrayCount\":2,\"invoiceArray\":["
                + Invoice(id, "images/" + id + ".jpg", "signed/") + "," + Invoice("broken-" + id, "images/missing.jpg", "signed/") + "]}");
            // The second list also holds the picture, which the signer fails on.
            File.WriteAllText(Path.Combine(lists, "second.json"), "{\"invoiceArrayCount\":2,\"invoiceArray\":[" + Invoice(id, "signed/" + id + ".pdf", "second/") + ","
                + Invoice("plain-" + id, "images/" + id + ".jpg", "second/plain-") + "]}");

            // The service reads the JSON lists in this folder, and the test later reads
            // updates.log from the same folder.
            using (var service = new InvoiceService.InvoiceService(lists, RunFolder.FreePort()))
            {
                // Both configs carry all four URLs; only SecondSignature differs, and the update
                // log shows it picks which list and update URL the job uses.
                string urls(bool second) => Config("SecondSignature", second ? "true" : "false",
                    "AmazonFileListWebServiceUrl", service.Url + "list/first", "AmazonUpdateWebServiceUrl", service.Url + "update?list=first",
                    "AmazonFileListWebServiceUrl2ndSignature", service.Url + "list/second", "AmazonUpdateWebServiceUrl2ndSignature", service.Url + "update?list=second");
                Assert.Equal(string.Empty, CloudJob.Run(urls(false), true));
                Assert.True(RunFolder.IsSigned(Path.Combine(bucket, "signed", id + ".pdf")));
                // The second run signs signed/<id>.pdf, which the first run produced.
                Assert.Equal(string.Empty, CloudJob.Run(urls(true), true));
            }

            // Two signature names: the first run's and the second run's.
            Assert.Equal(2, new iTextSharp.text.pdf.PdfReader(Path.Combine(bucket, "second", id + ".pdf")).AcroFields.GetSignatureNames().Count);
            // Update lines are URL-decoded before they are matched.
            string[] updates = File.ReadAllLines(Path.Combine(lists, "updates.log")).Select(Uri.UnescapeDataString).ToArray();
            // One update per invoice over both runs: status 3 after a first signature, 5 after a
            // second and 6 with an error text for each failure, while a success has an empty
            // error.
            Assert.Equal(4, updates.Length);
            Assert.Equal("list=first&invoiceId=" + id + "&status=3&error=", updates[0]);
            Assert.StartsWith("list=first&invoiceId=broken-" + id + "&status=6&error=", updates[1]);
            Assert.Contains("does not exist", updates[1]);
            Assert.Equal("list=second&invoiceId=" + id + "&status=5&error=", updates[2]);
            Assert.StartsWith("list=second&invoiceId=plain-" + id + "&status=6&error=", updates[3]);
            // A failed invoice leaves nothing at its return location.
            Assert.False(File.Exists(Path.Combine(bucket, "second", "plain-" + id + ".pdf")));
        }
    }
}
