/*
 * Runs the EvdaRex command line end to end against a local SMTP server and checks which messages
 * arrive. MailFixture makes a certificate with make-cert.sh and starts one server and one run
 * folder for the whole class. Each test's constructor then clears the output folders, so files
 * left by an earlier test can't pass for its own. SignAndMail writes a PDF holding Text, runs the
 * program with the mailing settings plus the test's own, and reads back the stored .eml files. The
 * tests then check recipients, the signed attachment and the folder the input file ended up in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests.EvdaRexMail
{
    /// <summary>
    /// One run folder for the mail tests, with the SMTP stand-in (STARTTLS with a certificate of a
    /// test CA that the run's Mono trusts, and AUTH) listening for it.
    /// </summary>
    public sealed class MailFixture : IDisposable
    {
        internal readonly RunFolder Run = new RunFolder();
        internal readonly SmtpServer.SmtpServer Server;

        public MailFixture()
        {
            string cert = Run.In("cert");
            // The script must exit with 0 before the server is built, because the server loads
            // server.pfx from the folder the script fills.
            Assert.Equal(0, Run.Run("sh", Path.Combine(RunFolder.Bin, "make-cert.sh"), cert));
            // Port 0 lets the server pick a port, which the tests read back through Server.Port;
            // the user and password here match the /MailUser and /MailPassword that SignAndMail
            // passes.
            Server = new SmtpServer.SmtpServer(Run.In("mail"), 0, Path.Combine(cert, "server.pfx"), "mailer", "secret");
        }

        public void Dispose()
        {
            // The server stores messages under the run folder, so it is stopped before the folder
            // is deleted.
            Server.Dispose();
            Run.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture gives every test in this class the same MailFixture, so they share one server
    /// and one folder.
    /// </summary>
    public class MailTests : IClassFixture<MailFixture>
    {
        // dave's address ends a line: the next line's first word must not run into it.
        private const string Text = "Invoice for alice@example.com bob@example.org carol@ignored.example dave@example.net\nsigned";
        private readonly RunFolder run;
        private readonly int port;

        public MailTests(MailFixture fixture)
        {
            run = fixture.Run;
            port = fixture.Server.Port;
            // xUnit builds a new instance for each test, so this runs before every test and
            // removes what the previous test produced in the shared folder.
            foreach (string folder in new[] { "in", "out", "notsigned", "sent", "notsent", "mail", "outbox" })
                if (Directory.Exists(run.In(folder)))
                    Directory.Delete(run.In(folder), true);
            // The mail folder is made again empty so that GetFiles in the Outlook test finds it
            // and can assert that it holds nothing.
            Directory.CreateDirectory(run.In("mail"));
        }

        /// <summary>
        /// Signs in/invoice.pdf (which holds Text) from the command line with mailing on; returns the
        /// messages stored in the given folder, oldest first.
        /// </summary>
        private List<StoredMail> SignAndMail(string storedIn, params string[] settings)
        {
            RunFolder.WritePdf(run.In("in", "invoice.pdf"), Text);
            // The test's own settings come after the base ones, for example the
            // /MailPassword:wrong of the rejection test.
            int exitCode = run.EvdaRex(new[]
            {
                "/Directory.Source:" + run.In("in"), "/Directory.Target:" + run.In("out"), "/Directory.NotSigned:" + run.In("notsigned"),
                "/Directory.Sent:" + run.In("sent"), "/Directory.NotSent:" + run.In("notsent"), "/SaveLog:false",
                "/SendSignedDocuments:true", "/MailServer:127.0.0.1", "/MailPort:" + port, "/MailUser:mailer", "/MailPassword:secret",
                "/MailSendCopyTo:copy@example.com"
            }.Concat(settings).ToArray());
            // The exit code is expected to be 0 even in the failure tests, so those tests judge
            // the outcome only by the folders.
            Assert.Equal(0, exitCode);
            string folder = run.In(storedIn);
            // Files are ordered by write time, with ties broken by name, so that recipients come
            // back in sending order; a missing folder gives an empty list, which the tests that
            // expect no mail assert on.
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.eml").OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f, StringComparer.Ordinal).Select(f => new StoredMail(f)).ToList()
                : new List<StoredMail>();
        }

        private void AssertSignedAttachment(StoredMail mail)
        {
            string sent = run.In("sent", "invoice.pdf");
            Assert.True(RunFolder.IsSigned(sent));
            // The mailed attachment must match the file moved to sent byte for byte, not just be
            // some signed PDF.
            Assert.Equal(File.ReadAllBytes(sent), mail.Attachment("invoice.pdf"));
        }

        [Fact]
        public void SignedFile_IsMailedOverSmtpToEachAddressInIt_LessTheIgnoredOnes()
        {
            List<StoredMail> mails = SignAndMail("mail", "/SendToAllEmails:true", "/MailIgnoreEmails:bob@example.org", "/MailIgnoreDomains:ignored.example");

            // Of the four addresses in Text, bob is dropped by the address rule and carol by the
            // domain rule, which leaves one message each for alice and dave.
            Assert.Equal(new[] { "alice@example.com", "dave@example.net" }, mails.Select(m => m.DeliveredTo[0]));
            Assert.All(mails, m => Assert.Equal("copy@example.com", m.DeliveredTo[1]));
            Assert.All(mails, AssertSignedAttachment);
            // The source file is consumed by the run.
            Assert.False(File.Exists(run.In("in", "invoice.pdf")));
        }

        [Fact]
        public void FailedSigning_MailsNothing()
        {
            string signer = run.In("C:", "IxraLin", "IxraLinAction.exe");
            string launcher = File.ReadAllText(signer);
            // The signer is replaced with a script that fails, and it is restored in finally so
            // that later tests in the shared folder sign normally.
            File.WriteAllText(signer, "#!/bin/sh\nexit 1\n");
            try
            {
                Assert.Empty(SignAndMail("mail", "/SendToAllEmails:true"));
            }
            finally
            {
                File.WriteAllText(signer, launcher);
            }
            // A failed signing moves the input to notsigned and never into sent.
            Assert.True(File.Exists(run.In("notsigned", "invoice.pdf")));
            Assert.False(File.Exists(run.In("sent", "invoice.pdf")));
        }

        [Fact]
        public void RejectedMail_LeavesTheFileInNotSent()
        {
            // The server only accepts mailer/secret, so AUTH fails, nothing is stored and the
            // signed file goes to notsent.
            Assert.Empty(SignAndMail("mail", "/SendToAllEmails:true", "/MailPassword:wrong"));
            Assert.True(File.Exists(run.In("notsent", "invoice.pdf")));
            Assert.False(File.Exists(run.In("sent", "invoice.pdf")));
        }

        [Theory]
        [InlineData("/SendToFirstEmailOnly:true", "alice@example.com")]
        [InlineData("/SendToFirstNumberOfEmails:true", "alice@example.com,bob@example.org")]
        public void FirstOnlyAndFirstNumber_SendToTheFirstAddressesOnly(string rule, string expected)
        {
            // With FirstNumberOfEmails set to 2, the first two addresses in document order are
            // alice and bob; bob counts here because no ignore rule is given.
            List<StoredMail> mails = SignAndMail("mail", "/SendToAllEmails:false", rule, "/FirstNumberOfEmails:2");

            Assert.Equal(expected.Split(','), mails.Select(m => m.DeliveredTo[0]));
        }

        [Fact]
        public void UseOutlook_HandsTheMessageWithTheSignedAttachmentToOutlook()
        {
            // Messages are read from outbox, the folder that RunFolder exports as OUTLOOK_OUTBOX.
            List<StoredMail> mails = SignAndMail("outbox", "/UseOutlook:true", "/SendToAllEmails:false", "/SendToFirstEmailOnly:true");

            StoredMail mail = Assert.Single(mails);
            Assert.Equal(new[] { "alice@example.com" }, mail.Header("To"));
            Assert.Equal(new[] { "copy@example.com" }, mail.Header("Cc"));
            AssertSignedAttachment(mail);
            // An empty mail folder shows that nothing also went out over SMTP.
            Assert.Empty(Directory.GetFiles(run.In("mail")));
        }
    }
}
