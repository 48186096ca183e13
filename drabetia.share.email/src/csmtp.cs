using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using static drabetia.share.email.CSMTP;

namespace drabetia.share.email
{
    /// <summary>
    /// Provides mail client functionality.
    /// </summary>
    /// 
    public class CSMTP
    {
        /// <summary>
        /// Status of mail
        /// </summary>
        /// 
        public enum eMailStatus
        {
            /// <summary>
            /// None is the state before any send; a finished send keeps its final state until the
            /// next Send.
            /// </summary>
            None,
            Pending,
            SentOK,
            SentError,
            SentCancelled
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public CSMTP()
        {
            this.Client = new SmtpClient();
            this.Client.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);

            this.message = new MailMessage();

            this.MailStatus = eMailStatus.None;
            this.MailStatusMsg = "";
        }

        /// <summary>
        /// Get/Set - Mail status
        /// </summary>
        /// 
        public eMailStatus MailStatus { get; set; }

        /// <summary>
        /// Get/Set - Mail status message
        /// </summary>
        /// 
        public string MailStatusMsg { get; set; }

        /// <summary>
        /// Get - attachements collection
        /// </summary>
        /// 
        public System.Net.Mail.AttachmentCollection Attachments
        {
            // After DisposeTodo the message is null, so this returns null instead of throwing;
            // callers must check for it.
            get
            {
                if (message != null)
                    return message.Attachments;

                return null;
            }
        }

        /// <summary>
        /// Get - To mailing collection
        /// </summary>
        /// 
        public System.Net.Mail.MailAddressCollection To
        {
            // Returns null after DisposeTodo, same as Attachments.
            get
            {
                if (message != null)
                    return message.To;

                return null;
            }
        }

        /// <summary>
        /// Client to send mail message
        /// </summary>
        ///
        public SmtpClient Client { get; private set; }

        /// <summary>
        /// Mail message to send
        /// </summary>
        /// 
        public MailMessage message { get; private set; }


        /// <summary>
        /// sendCompleteCallback() called when Asynchronous Send completed
        /// </summary>
        /// <param name="sender">object that is sender</param>
        /// <param name="eventArgs">arguments from sender</param>
        /// 
        private static void SendCompletedCallback(
            object sender, 
            AsyncCompletedEventArgs eventArgs)
        {
            // UserState carries the CSMTP instance passed to SmtpClient.SendAsync, which lets this
            // static handler update the right object. Any other state is ignored and leaves the
            // status at Pending.
            CSMTP csmtp = (eventArgs.UserState as CSMTP);
            if( csmtp == null)
                return;

            if (eventArgs.Cancelled)
            {
                // MailStatusMsg is left unchanged on cancel, so it may still hold text from an
                // earlier failed send.
                csmtp.MailStatus = eMailStatus.SentCancelled;
            }
            else if (eventArgs.Error != null)
            {
                // Message is written before status, so a reader that sees SentError can rely on
                // the message already being set.
                csmtp.MailStatusMsg = eventArgs.Error.ToString();
                csmtp.MailStatus = eMailStatus.SentError;
            }
            else
            {
                csmtp.MailStatus = eMailStatus.SentOK;
            }
        }

        /// <summary>
        /// Accepts only certificates without policy errors
        /// </summary>
        /// 
        private static bool OurCertificateValidation(
            object s, 
            X509Certificate certificate, 
            X509Chain chain, 
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Initialize SMTP client
        /// </summary>
        /// <param name="host">smtp host</param>
        /// <param name="port">smtp port</param>
        /// <param name="credential">Credentials to authenitcate</param>
        /// <param name="useSSL">Use SSL when sending message</param>
        ///
        public void InitClient(
            string host,
            int port,
            NetworkCredential credential,
            bool useSSL)
        {
            // exit if pending
            //
            if (this.MailStatus == eMailStatus.Pending)
                return;

            // Port 0 means "not given" and falls back to 25; any other value, including
            // out-of-range ones, is passed straight to SmtpClient.
            if (port == 0)
                port = 25;

            this.Client.Host = host;
            this.Client.Port = port;
            // A null credential switches to default credentials; a non-null one disables them.
            // Credentials is assigned after this so the explicit value is kept.
            this.Client.UseDefaultCredentials = credential == null;
            this.Client.Credentials = credential ?? CredentialCache.DefaultNetworkCredentials;
            this.Client.EnableSsl = useSSL;
            this.Client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // Timeout is in milliseconds, so 10000 means 10 seconds, and it applies only to
            // blocking Send.
            this.Client.Timeout = 10000;
        }

        /// <summary>
        /// Initialize mail message
        /// </summary>
        /// <param name="from">Mail message from</param>
        /// <param name="subject">Mail message subject</param>
        /// <param name="body">Mail message body</param>
        /// 
        public void InitMessage(
            MailAddress from,
            string subject,
            string body)
        {
            // exit if pending
            //
            if (this.MailStatus == eMailStatus.Pending)
                return;

            message.From = from;
            message.Subject = subject;
            // UTF-8 for subject and body lets non-ASCII text such as the arrows in TestSend
            // survive encoding.
            message.SubjectEncoding = Encoding.UTF8;
            message.Body = body;
            message.BodyEncoding = Encoding.UTF8;
        }

        //// <summary>
        //// Send a message (blocking)
        //// </summary>
        //// 
        public void Send()
        {
            Send( false );
        }

        //// <summary>
        //// Send a message async (non-blocking, doesn't wait)
        //// </summary>
        //// 
        public void SendAsync()
        {
            Send(true);
        }

        //// <summary>
        //// Send a mail message.
        //// </summary>
        //// <param name="useAsync">use asynchronous client send</param>
        //// 
        public void Send(bool useAsync)
        {
            // Guards against use after DisposeTodo, which sets both to null.
            if (this.Client == null || this.message == null)
                return;

            // Sets a process-wide callback: every HTTPS/TLS connection made through
            // ServicePointManager in the process gets it, not only this client. It is set before
            // the Pending check, so even a rejected second Send replaces any existing callback.
            ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)OurCertificateValidation;

            // Only one send may be in flight per instance; SmtpClient throws if SendAsync is
            // called while another send is running. A call made while Pending returns silently,
            // with no error.
            if (this.MailStatus == eMailStatus.Pending)
                return;

            // Status becomes Pending before the call. For async sends it stays Pending until
            // SendCompletedCallback runs, unless SendAsync throws; for blocking sends it is
            // replaced before return or rethrow.
            this.MailStatus = eMailStatus.Pending;

            // async non-blocking call returns immediately
            //
            if (useAsync)
            {
                // Passing this as the user token is what lets the static completion handler find
                // this instance.
                try
                {
                    this.Client.SendAsync( this.message, this );
                }
                catch (Exception ex)
                {
                    this.MailStatusMsg = ex.ToString();
                    this.MailStatus = eMailStatus.SentError;
                    throw;
                }
            }
            else
            {
                // waits for completion
                //
                try
                {
                    this.Client.Send(this.message);
                }
                catch (Exception ex)
                {
                    // The status is recorded before rethrowing, so callers that catch the
                    // exception still see SentError and the details.
                    this.MailStatusMsg = ex.ToString();
                    this.MailStatus = eMailStatus.SentError;
                    throw;
                }
                // Reached only when Client.Send returns without throwing.
                this.MailStatus = eMailStatus.SentOK;
            }
        }

        /// <summary>
        /// Cancel asynchronous send message
        /// </summary>
        /// 
        public void Cancel()
        {
            // if client and message is pending
            // then cancel.
            //
            if ((this.Client != null) && (this.MailStatus == eMailStatus.Pending) )
            {
                // Only the async path can be cancelled. The outcome arrives later in the callback
                // as SentCancelled.
                this.Client.SendAsyncCancel();
            }
        }

        /// <summary>
        /// Cleanup ready for disposal
        /// </summary>
        /// 
        public void DisposeTodo()
        {
            // cancel client
            //
            if (this.Client != null)
            {
                // A pending async send is cancelled before Dispose.
                if (this.MailStatus == eMailStatus.Pending)
                {
                    this.Client.SendAsyncCancel();
                }

                this.Client.Dispose();
                this.Client = null;
            }

            // cleanup message
            //
            if (this.message != null)
            {
                this.message.Dispose();
                // Clearing the references makes later Send, Cancel and collection getters no-ops
                // or null instead of touching disposed objects.
                this.message = null;
            }
        }


        /// <summary>
        /// Entry point for testing.
        /// </summary>
        /// <param name="password">password to authenticate</param>
        /// 
        public static void TestSend( string password )
        {
            CSMTP csmtp = new CSMTP();

            // mail infornation
            string MailHostName = "mail.sender.example";
            // 587 is the standard mail submission port, used with EnableSsl for STARTTLS.
            int MailPort = 587;
            NetworkCredential MailAuth = new NetworkCredential("tester@sender.example", password, "");
            bool MailUseSSL = true;
            MailAddress MailMessageFrom = new MailAddress("tester@sender.example", "tester", System.Text.Encoding.UTF8);
            string MailMessageSubject;
            string MailMessageBody = "This is a test e-mail message sent by an application. " + System.Environment.NewLine + "←↑→↓";

            // The arrows test that non-ASCII characters get through the UTF-8 subject encoding.
            MailMessageSubject = "test message" + "←↑→↓";

            // init client
            //
            csmtp.InitClient(MailHostName, MailPort, MailAuth, MailUseSSL);
            csmtp.InitMessage(MailMessageFrom, MailMessageSubject, MailMessageBody);

            // add some to addresses
            //
            csmtp.To.Add(new MailAddress("junk@recipient.example", "junk" ));

            // send
            //
            csmtp.Send();
        }
    }
}
