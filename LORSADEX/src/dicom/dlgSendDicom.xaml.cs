/*
 * Sends a study to a list of DICOM servers as soon as the window loads, showing per-server
 * messages and two progress bars. SendDicom starts the async send with a cancellation token held
 * in the view model and a progress reporter. Reports flow through SendDicomProgress to the text
 * and bars, and the outcome goes through StatusChange. btnOK_Click cancels through the same token
 * source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using lorsadex.data.study;
using lorsadex.data.common;
using drabetia.share.utils;
using drabetia.share.dicom;

namespace lorsadex.dicom
{
    public partial class dlgSendDicom : Window
    {
        public dlgSendDicom()
        {
            InitializeComponent();
        }

        public dlgSendDicomVM ViewModel
        {
            get { return DataContext as dlgSendDicomVM; }
            set { DataContext = value; }
        }

        internal void Init(Window Owner, CStudy Study, List<CServerDicomMwl> Servers)
        {
            ViewModel = new dlgSendDicomVM();
            this.Owner = Owner;
            ViewModel.Study = Study;
            ViewModel.Servers = Servers;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
            // SendDicom is async void and not awaited, so Window_Loaded returns while the send
            // runs and its errors are handled inside it.
            SendDicom();
        }

        private void SetFocus()
        {
            btnOK.Focus();
        }

        private async void SendDicom()
        {
            if (ViewModel == null)
                return;

            CDicomSend ds = new CDicomSend();

            // Stored in the view model so btnOK_Click can cancel this send. A fresh source is made
            // on each call.
            ViewModel.CancellationTokenSource = new CancellationTokenSource();

            // A Progress created on the UI thread posts each report back to that thread, so the
            // handler can touch controls directly.
            var progress = new Progress<DicomSendTransaction>(transaction =>
            {
                SendDicomProgress(transaction);
            });

            CancellationToken cancellationToken = ViewModel.CancellationTokenSource.Token;

            try
            {
                await ds.SendDicomAsync(cancellationToken, progress, ViewModel.Study, ViewModel.Servers);
                StatusChange("Send DICOM Complete");
            }
            catch (Exception ex)
            {
                // Cancellation is reported as a normal outcome and is not logged.
                if (ex is OperationCanceledException)
                {
                    StatusChange("Send DICOM Cancel Complete");
                }
                else
                {
                    CLogger.Log.Error(ex);
                    StatusChange(string.Format("Send DICOM had errors: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Completion, failure and cancel paths all end here. Afterwards OK stays disabled, so it
        /// cannot fire a second cancel, and focus moves to Cancel.
        /// </summary>
        private void StatusChange(string status)
        {
            tbMessages.Inlines.Add(status);
            svMessages.ScrollToBottom();
            btnOK.IsEnabled = false;
            btnCancel.IsEnabled = true;
            btnCancel.Focus();
        }

        private void SendDicomProgress(DicomSendTransaction transaction)
        {
            if (transaction == null)
                return;

            if (transaction.ServersStatus != null)
            {
                foreach (int key in transaction.ServersStatus.Keys)
                {
                    DicomSendTransaction.CServerStatus ss;
                    // Setting complete marks the entry as shown, so the same entry object is
                    // skipped if a later report carries it again.
                    if (transaction.ServersStatus.TryGetValue(key, out ss) && ss != null && !ss.complete)
                    {
                        ss.complete = true;
                        Run run = new Run(ss.status);
                        if (ss.IsError)
                        {
                            run.Foreground = Brushes.Red;
                        }
                        if (ss.IsBold)
                        {
                            run.FontWeight = FontWeights.Bold;
                        }
                        tbMessages.Inlines.Add(run);
                    };
                }
            }

            UpdateProgressBar(transaction);
        }

        private void UpdateProgressBar(DicomSendTransaction transaction)
        {
            if (transaction == null)
                return;

            // The bars take the transaction's percentages as given, with no scaling here.
            progressBarPages.Value = transaction.percentCompletePages;
            progressBarBytes.Value = transaction.percentCompleteBytes;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This message appears first. The send's own cancel message follows once the
                // awaited call throws OperationCanceledException.
                StatusChange("Send DICOM Canceled.\n");
                ViewModel.CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }
    }

    public class dlgSendDicomVM : CNotifyPropertyChanged
    {
        public CStudy Study { get; set; }
        public List<CServerDicomMwl> Servers { get; set; }

        /// <summary>
        /// This is a plain field, so replacing it raises no change notice.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource;

        private CServerDicomMwl _Server;
        public CServerDicomMwl Server { get { return _Server; } set { SetProperty(ref _Server, value); } }

        public dlgSendDicomVM() { }
    }
}
