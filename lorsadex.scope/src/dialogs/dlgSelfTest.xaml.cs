/*
 * Runs a self-test on the active device in a modal window, lists each reported result and counts
 * failures, then lets the user email the result text. Init supplies the owner and device before
 * the window loads. LoadComplete is queued at background priority after load; it resets the state
 * and starts the test with SelfTestEventHandler as the callback. Each event is re-queued onto the
 * window's dispatcher, where its line is appended to tbResults. A fail code bumps countFail, and a
 * finish code shows a summary and enables the email button. Both Exit and closing the window stop
 * the test with the same handler.
 */
using drabetia.share.utils;
using System;
using System.Net;
using System.Text;
using drabetia.share.email;
using System.Net.Mail;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using drabetia.share.devstream;
using System.Windows.Threading;
using System.Linq.Expressions;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Interaction logic for dlgSelfTest.xaml
    /// </summary>
    /// <Summary>A modal window to allow a user to start and results on a self-test.</Summary>
    public partial class dlgSelfTest : Window
    {
        /// <Summary>Begins a selftest dialogue window. </Summary>
        public dlgSelfTest()
        {
            InitializeComponent();
        }

        IMedDevice medDeviceActive = null;

        public void Init(System.Windows.Window Owner, IMedDevice medDeviceActive)
        {
            // The window is its own data context, so bindings such as DeviceModelLabel resolve
            // against these properties.
            this.DataContext = this;
            this.Owner = Owner;
            this.medDeviceActive = medDeviceActive;
        }

        /// <Summary>The model of the active device, or empty when there is none. </Summary>
        public string DeviceModel
        {
            get
            {
                // With no device the model is empty, so the label reads "Model: " with nothing
                // after it.
                if (medDeviceActive != null)
                {
                    return medDeviceActive.Model;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <Summary>Obtains device model and appends to string </Summary>
        public string DeviceModelLabel
        {
            get { return string.Format("Model: {0}", DeviceModel); }
        }

        /// <summary>
        /// Set true when the finish event arrives, and reset to false each time LoadComplete starts
        /// a test.
        /// </summary>
        private bool IsFinished { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Queuing at Background priority lets the window finish loading and rendering before
            // the test is started.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }

        delegate void LoadDelegate();
        // load complete sets IsFinished = false; countFail = 0;
        private void LoadComplete()
        {
            IsFinished = false;
            // Reset before starting, so the summary counts only the failures from this run.
            countFail = 0;
            if (medDeviceActive != null)
            {
                medDeviceActive.SelfTestStart(SelfTestEventHandler);
            }
        }

        private void SelfTestEventHandler(object sender, CMedDevice.CSelfTestEventArgs args)
        {
            // BeginInvoke queues the work with args on this window's dispatcher and returns at
            // once, so tbResults and the button are only touched from the dispatcher's thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SelfTestHandlerCompleteDelegate(SelfTestEventHandlerComplete), args);
        }

        delegate void SelfTestHandlerCompleteDelegate(CMedDevice.CSelfTestEventArgs args);
        // store result text in tbResults, also tracks count fails. 
        // shows a summary message box when the self test is done
        private void SelfTestEventHandlerComplete(CMedDevice.CSelfTestEventArgs args)
        {
            // Every event, including fail and finish, first adds a line made of the code text, a
            // tab and the message.
            string text = string.Format("{0}\t{1}\r\n", args.codeToString(true), args.msg);
            tbResults.AppendText(text);
            switch (args.code)
            {
                case (int)CMedDevice.CSelfTestEventArgs.eCodes.finish:
                    IsFinished = true;
                    btnVIKI.IsEnabled = true;
                    // For example, three fail events before finish produce "Concerns (3) were
                    // found." Zero fail events produce the no-issues text.
                    if (countFail > 0)
                    {
                        text = string.Format("Concerns ({0}) were found.", countFail);
                    }
                    else
                    {
                        text = "No issues were found.";
                    }

                    tbResults.AppendText("\r\n");
                    tbResults.AppendText(text);

                    System.Windows.MessageBox.Show(text, "Self Test Complete");
                    break;

                // Codes other than finish and fail only get their result line.
                case (int)CMedDevice.CSelfTestEventArgs.eCodes.fail:
                    countFail++;
                    break;
            }
        }

        // stops the self test on the active device
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (medDeviceActive != null)
            {
                // The same handler passed to SelfTestStart is given here. Exit does not close the
                // window by itself.
                medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (medDeviceActive != null)
            {
                // Stopping again on close covers a window that is closed without pressing Exit.
                medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
            base.OnClosed(e);
        }

        int countFail;

        private void MsgBoxSendOK()
        {
            MessageBox.Show("Email Sent OK");
        }

        // create new csmtp client and send the self test results by email
        private void SendEmail()
        {
            // The previous cursor is restored on both the success and the error path, each before
            // its message box appears.
            Cursor _cursor = Cursor;
            Cursor = Cursors.Wait;

            CSMTP mySMTP = new CSMTP();
            try
            {
                string host = "smtp.gmail.com";
                int port = 587;
                bool enableSSL = true;

                NetworkCredential credential = new System.Net.NetworkCredential("selftest@mail.example", "<SMTP_PASSWORD>", "");

                // The sender, the recipient and the message text all come from fixed values here
                // or from tbResults.
                MailAddress mailAddressFrom = new MailAddress("selftest@mail.example", "LORSADEX", Encoding.UTF8);
                string subject = "SelfTest";

                string msg = tbResults.Text;


                mySMTP.To.Add(new MailAddress("selftest@mail.example", "SelfTest"));

                mySMTP.InitClient(host, port, credential, enableSSL);
                mySMTP.InitMessage(mailAddressFrom, subject, msg);
                mySMTP.Send(false);
                Cursor = _cursor;
                MsgBoxSendOK();
            }
            catch (Exception e)
            {
                // On failure the exception is logged and shown to the user, then mySMTP.Cancel is
                // called.
                CLogger.LogEcho.Error(e);
                Cursor = _cursor;
                MessageBox.Show(e.Message, "Email Send Error");
                mySMTP.Cancel();
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnVIKI_Click(object sender, RoutedEventArgs e)
        {
            // btnVIKI is enabled when the finish event arrives, so emailing follows a completed
            // run.
            SendEmail();
        }
    }
}
