using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using drabetia.share.email;
using Xunit;

namespace LORSADEX.Tests
{
    public class MailTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lorsadex-mail-" + Guid.NewGuid().ToString("N"));
        private Process server;

        public MailTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit(5000);
            }
            server?.Dispose();
            Directory.Delete(dir, true);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Sends the way the program's CEmail does: To, InitClient, InitMessage, Attachments, Send(false).
        private void Send(CSMTP csmtp, int port)
        {
            string attachment = Path.Combine(dir, "data.txt");
            File.WriteAllText(attachment, "attached payload");
            csmtp.To.Add(new MailAddress("to@127.0.0.1"));
            csmtp.InitClient("127.0.0.1", port, new NetworkCredential("user", "pass", ""), false);
            csmtp.InitMessage(new MailAddress("from@127.0.0.1"), "Report 42", "Body text ←↑→↓");
            csmtp.Attachments.Add(new Attachment(attachment));
            csmtp.Send(false);
        }

        private static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }

        [Fact]
        public void SendDeliversSubjectBodyAndAttachment()
        {
            int port = FreePort();
            string mailbox = Path.Combine(dir, "mailbox");
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {mailbox}")
            { UseShellExecute = false });
            var until = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (DateTime.UtcNow < until) { Thread.Sleep(100); }
            }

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
        public void SendToClosedPortReportsError()
        {
            var csmtp = new CSMTP();
            Assert.Throws<SmtpException>(() => Send(csmtp, FreePort()));
            Assert.Equal(CSMTP.eMailStatus.SentError, csmtp.MailStatus);
            Assert.Contains("SmtpException", csmtp.MailStatusMsg);
            csmtp.DisposeTodo();
        }
    }
}
