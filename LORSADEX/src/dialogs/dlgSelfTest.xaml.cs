/*
 * Runs a self test on one device and shows its event stream as text lines. Init makes the window
 * its own binding source, starts the test with SelfTestEventHandler and hooks Closed, which stops
 * the test with that same handler. Each device event is queued onto the window's dispatcher before
 * it touches tbResults. Fail events are counted until the end event, which enables btnVIKI,
 * appends a summary and shows it in a message box. Both send buttons mail the text of tbResults
 * through CSMTP.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using drabetia.share.email;
using lorsadex.scope;
using System.Net.Mail;
using static lorsadex.scope.CMedDevice;
using drabetia.share.utils;
using System.Net;
using System.Windows.Input;


namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgSelfTest.xaml
    /// </summary>
    public partial class dlgSelfTest : Window
    {
        private IMedDevice medDeviceActive;
        private int countFail;

        public dlgSelfTest()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Call this after construction and before the window is shown. With a null device no test
        /// is started, and DeviceModel gives an empty string.
        /// </summary>
        public void Init(Window Owner, IMedDevice medDeviceActive)
        {
           this.DataContext = this;
            this.Owner = Owner;

            this.medDeviceActive = medDeviceActive;

            this.IsFinished = false;
            // Resetting here means a window that is initialised again counts only the fails of the
            // current run.
            countFail = 0;
            if (this.medDeviceActive != null)
            {
                this.medDeviceActive.SelfTestStart(SelfTestEventHandler);
            }
            // Stop receives the same handler that was passed to SelfTestStart, so the pair
            // matches.
            this.Closed += dlgSelfTest_Closed;
        }

        private void dlgSelfTest_Closed(object? sender, EventArgs e)
        {
            if (medDeviceActive != null)
            {
                medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
        }

        #region Properties
        public string DeviceModel
        {
            get
            {
                if (medDeviceActive != null)
                {
                    return medDeviceActive.Model;
                }
                return  String.Empty;
            }
        }

        public string DeviceModelLabel
        {
            get
            {   
                // For example, model "X" gives "Model: X", and a null device gives "Model: ".
                return String.Format("Model: {0}", DeviceModel);
           }
        }
        private bool IsFinished { get; set; }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void SelfTestEventHandler(object? sender, CSelfTestEventArgs args)
        {
            // BeginInvoke queues the work on the window's UI thread and returns at once, so a
            // handler raised on another thread never touches controls directly. Calls queued at
            // the same priority run in the order they arrive.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new SelfTestHandlerCompleteDelegate(SelfTestEventHandlerComplete),
                                args);
        }

        private delegate void SelfTestHandlerCompleteDelegate(CSelfTestEventArgs args);
        private void SelfTestEventHandlerComplete(CSelfTestEventArgs args)
        {
            // Each event becomes one line: the code text, a tab, then the message.
            string str = String.Format("{0}\t{1}\r\n", args.codeToString(true), args.msg);
            tbResults.AppendText(str);
            switch (args.code)
            {
                case (int)EnumSelfTest.APP_SELFTESTEND:   
                    IsFinished = true;
                    btnVIKI.IsEnabled = true;
                    // For example, two fail events before the end give "Concerns (2) were found."
                    // With none, the text says no issues were found.
                    if (countFail > 0)
                    {
                        str = String.Format("Concerns ({0}) were found.", countFail);
                    }
                    else
                    {
                        str = "No issues were found.";
                    }
                    tbResults.AppendText(String.Format("\r\n"));
                    tbResults.AppendText(String.Format(str));
                    MessageBox.Show(str, "Self Test Complete");
                        break;
                // Fail events are only counted here. Their text was already appended above, like
                // every other code.
                case (int)EnumSelfTest.APP_SELFTESTFAIL:
                    countFail++;
                    break;
                default:
                    break;
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (this.medDeviceActive != null)
            {
                this.medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
        }
        private void MsgBoxSendOK()
        {
            MessageBox.Show("Email Sent OK");
        }
        private void SendEmail()
        {
            Cursor cur = this.Cursor;
            // The earlier cursor is put back on both the success path and the error path, in each
            // case before a message box appears.
            this.Cursor = Cursors.Wait;
            CSMTP SMTP;
            string smtpServer, Body, Subject;
            int port;
            NetworkCredential Credentials;
            bool enableSSL = true;
            MailAddress From;
            string pw = "<SMTP_PASSWORD>";
            SMTP = new CSMTP();
            try
            {
                smtpServer = "smtp.gmail.com";
                port = 587;
                Credentials = new NetworkCredential("selftest@vendor.example", pw, "");
                From = new MailAddress("selftest@vendor.example", "LORSADEX", System.Text.Encoding.UTF8);
                Subject = "SelfTest";
                Body = this.tbResults.Text;
                SMTP.To.Add(new MailAddress("selftest@vendor.example", "SelfTest"));
                SMTP.InitClient(smtpServer, port, Credentials, enableSSL);
                SMTP.InitMessage(From, Subject, Body);
                SMTP.Send(false);
                this.Cursor = cur;
                MsgBoxSendOK();
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and its message shown, and then the send is
                // cancelled.
                CLogger.LogEcho.Error(ex);
                this.Cursor = cur;
                MessageBox.Show(ex.Message, "Email Send Error");
                SMTP.Cancel();
            }
        }


        private void btnVIKI_Click(object sender, RoutedEventArgs e)
        {
            SendEmail();
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            SendEmail();
        }
    }
}
