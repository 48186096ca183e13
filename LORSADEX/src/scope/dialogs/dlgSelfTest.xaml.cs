/*
 * Runs the active device's self-test in a dialog and lists each reported result in a text box.
 * Init must be called before the window loads so that the device and the DataContext are set. Once
 * loaded, the dialog starts the test with a callback, and each event is marshalled back to the
 * window's dispatcher before it touches controls. A FINISHED event shows a summary and enables the
 * button that emails the results. Closing the window or pressing Exit unregisters the same
 * callback with SelfTestStop.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORSADEX.BIO;
using LORSADEX;
using System.Windows.Threading;
using lorsadex.scope.devices;
using drabetia.share.utils;
using drabetia.share.wmi;

namespace lorsadex.scope.dialogs
{
    /// <summary>
    /// Interaction logic for dlgSelfTest.xaml
    /// </summary>
    public partial class dlgSelfTest : Window
    {
        IMedDevice medDeviceActive;
        int countFail;

        public dlgSelfTest()
        {
            InitializeComponent();
        }


        public void Init(Window Owner, IMedDevice medDeviceActive)
        {
            // The DataContext points at the window itself so XAML can bind to DeviceModel and
            // DeviceModelLabel.
            this.DataContext = this;
            this.Owner = Owner;
            this.medDeviceActive = medDeviceActive;
        }
        public string DeviceModel
        {
            get
            {
                if (medDeviceActive != null)
                {
                    return medDeviceActive.Model;
                }

                return String.Empty;
            }
        }

        public string DeviceModelLabel
        {
            get
            {
                return string.Format ("Model: {0}", DeviceModel);
            }
        }


        delegate void LoadDelegate();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority, so the test starts only after the window has finished
            // its higher-priority loading work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }

        private bool IsFinished { get; set; }

        private void LoadComplete()
        {
            // Resets the finished flag and the failure count before each run.
            this.IsFinished  = false;
            countFail = 0;
            if (medDeviceActive != null)
            {
                medDeviceActive.SelfTestStart(SelfTestEventHandler);
            }
        }


        private void SelfTestEventHandler(object sender, CMedDevice.CSelfTestEventArgs args)
        {
            // The device may raise events on a thread other than the UI thread, so the args are
            // queued to the window's dispatcher, where controls can be updated.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SelfTestHandlerCompleteDelegate(SelfTestEventHandlerComplete), args);
        }

        delegate void SelfTestHandlerCompleteDelegate(CMedDevice.CSelfTestEventArgs args);
        private void SelfTestEventHandlerComplete(CMedDevice.CSelfTestEventArgs args)
        {
            // Each result becomes one line: the code text and the message, separated by a tab.
            string msgOut = string.Format("{0}\t{1}\r\n", args.codeToString(true), args.msg);
            this.tbResults.AppendText(msgOut);

            switch(args.code) 
            {
            case (int)CMedDevice.SelfTestReturnCodes.ABORT:
                countFail++;
                break;

            case (int)CMedDevice.SelfTestReturnCodes.FINISHED:
                this.IsFinished = true;
                // Emailing the results is enabled only after FINISHED. The summary counts only
                // ABORT codes as concerns.
                this.btnVIKI.IsEnabled = true;
                if (countFail > 0)
                {
                    msgOut = string.Format("Concerns ({0}) were found.", countFail);
                }
                else
                {
                    msgOut = "No issues were found.";
                }

                this.tbResults.AppendText("\r\n");
                this.tbResults.AppendText(msgOut);
                MessageBox.Show(msgOut, "Self Test Complete");
                break;

            }

        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (medDeviceActive != null)
            {
                // Stops the test with the same handler delegate that was passed to SelfTestStart.
                medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (medDeviceActive != null)
            {
                medDeviceActive.SelfTestStop(SelfTestEventHandler);
            }
            base.OnClosed(e);
        }

        void MsgBoxSendOK()
        {
            MessageBox.Show("Email Sent OK");
        }

        /// <summary>
        /// Mails the text of the results box over SMTP on port 587, showing a wait cursor
        /// meanwhile. The cursor is restored on both the success and the failure path before any
        /// message box appears. On failure the exception is logged and the send is cancelled.
        /// </summary>
        private void SendEmail()
        {
            System.Windows.Input.Cursor csr = this.Cursor;
            this.Cursor = Cursors.Wait;

            drabetia.share.email.CSMTP msSMTP = new drabetia.share.email.CSMTP();
            try
            {
                string pwd = "<smtp-password>";

                string server = "smtp.gmail.com";
                int smtpport = 587;
                
                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("support@vendor.example",pwd,"");
                bool yes = true;

                var fromad = new System.Net.Mail.MailAddress("support@vendor.example", "LORSADEX",Encoding.UTF8);
                var subj = "SelfTest";
                var body = this.tbResults.Text;
                msSMTP.To.Add(new System.Net.Mail.MailAddress("support@vendor.example", "SelfTest"));

                msSMTP.InitClient(server, smtpport,cred,yes);
                msSMTP.InitMessage(fromad,subj,body);
                msSMTP.Send(false);
                this.Cursor = csr;
                MsgBoxSendOK();
            }
            catch (Exception ex)
            {
                CLogger.LogEcho.Error(ex);
                this.Cursor = csr;
                MessageBox.Show(ex.Message, "Email Send Error");
                msSMTP.Cancel();
            }
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnVIKI_Click(object sender, RoutedEventArgs e)
        {
            // This button is enabled only by the FINISHED case, so only complete results are sent.
            SendEmail();
        }


    }
}
