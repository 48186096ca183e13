using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using drabetia.share.email;
using Xunit;

namespace LORSADEX.Tests
{
    public class MailTests : IDisposable
    {
        /// <summary>
        /// A unique directory per test instance, so tests running in parallel never share the
        /// attachment or the mailbox.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lorsadex-mail-" + Guid.NewGuid().ToString("N"));
        private readonly Peers peers = new Peers();

        public MailTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            peers.Dispose();
            Directory.Delete(dir, true);
        }

        // Sends the way the program's CEmail does: To, InitClient, InitMessage, Attachments, Send(false).
        private void Send(CSMTP csmtp, int port)
        {
            string attachment = Path.Combine(dir, "data.txt");
            File.WriteAllText(attachment, "attached payload");
            csmtp.To.Add(new MailAddress("to@127.0.0.1"));
            csmtp.InitClient("127.0.0.1", port, new NetworkCredential("user", "pass", ""), false);
            // The arrows are not ASCII, so the body goes out base64-encoded as UTF-8, and the test
            // checks for it that way.
            csmtp.InitMessage(new MailAddress("from@127.0.0.1"), "Report 42", "Body text ←↑→↓");
            csmtp.Attachments.Add(new Attachment(attachment));
            csmtp.Send(false);
        }

        /// <summary>
        /// This matches only when the text is encoded from the start of its part, since the base64
        /// of a substring depends on its offset.
        /// </summary>
        private static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        [Fact]
        public void SendDeliversSubjectBodyAndAttachment()
        {
            string mailbox = Path.Combine(dir, "mailbox");
            // The aiosmtpd Mailbox handler stores each message as a file under mailbox/new.
            int port = peers.Start("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{{port}} -c aiosmtpd.handlers.Mailbox {mailbox}");

            var csmtp = new CSMTP();
            Send(csmtp, port);
            csmtp.DisposeTodo();

            Assert.Equal(CSMTP.eMailStatus.SentOK, csmtp.MailStatus);
            string raw = File.ReadAllText(Directory.GetFiles(Path.Combine(mailbox, "new")).Single());
            Assert.Contains("Subject: Report 42", raw);
            Assert.Contains(B64("Body text ←↑→↓"), raw);
            Assert.Contains("name=data.txt", raw);
            Assert.Contains(B64("attached payload"), raw);
        }

        [Fact]
        public void SendAsyncWithoutRecipientReportsError()
        {
            var csmtp = new CSMTP();
            csmtp.InitClient("127.0.0.1", Peers.FreePort(), new NetworkCredential("user", "pass", ""), false);
            csmtp.InitMessage(new MailAddress("from@127.0.0.1"), "Report 42", "Body");
            // With no recipient, the caller gets an SmtpException, while the status message names
            // the InvalidOperationException behind it.
            Assert.Throws<SmtpException>(() => csmtp.SendAsync());
            Assert.Equal(CSMTP.eMailStatus.SentError, csmtp.MailStatus);
            Assert.Contains("InvalidOperationException", csmtp.MailStatusMsg);
            csmtp.DisposeTodo();
        }

        [Fact]
        public void SendToClosedPortReportsError()
        {
            var csmtp = new CSMTP();
            // Nothing listens on the free port, so the synchronous send throws and records
            // SentError.
            Assert.Throws<SmtpException>(() => Send(csmtp, Peers.FreePort()));
            Assert.Equal(CSMTP.eMailStatus.SentError, csmtp.MailStatus);
            Assert.Contains("SmtpException", csmtp.MailStatusMsg);
            csmtp.DisposeTodo();
        }
    }
}
