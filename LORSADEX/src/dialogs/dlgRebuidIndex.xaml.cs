/*
 * Rebuilds a filer index asynchronously while showing progress, and lets the user cancel. Init
 * creates the view model, stores the index and starts the rebuild at once, so it must run before
 * the window is used. Progress<T> captures the synchronization context current when it is created,
 * so reports reach RebuildIndexProgress on the thread that called Init. A null record carries the
 * total count, and each real record bumps the counter and is added to the index. Completion,
 * cancellation or failure appends a status line and swaps which button is enabled.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using NLog;
using lorsadex.data.filer;
using drabetia.share.utils;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Interaction logic for dlgRebuidIndex.xaml
    /// </summary>
    public partial class dlgRebuidIndex : Window
    {
        public dlgRebuidIndex()
        {
            InitializeComponent();
        }
        public dlgRebuidIndexVM ViewModel { get { return this.DataContext as dlgRebuidIndexVM; } set { this.DataContext = value; } }
        public void Init(Window Owner, CFilerIndex FilerIndex)
        {
            this.DataContext = new dlgRebuidIndexVM();
            this.Owner = Owner;
            this.ViewModel.FilerIndex = FilerIndex;

            RebuildIndex();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        private void SetFocus()
        {
            btnOK.Focus();
        }

        /// <summary>
        /// async void: Init returns at the first await, and every exception is caught below, since
        /// nothing can observe it otherwise.
        /// </summary>
        private async void RebuildIndex()
        {
            ViewModel.CancellationTokenSource = new CancellationTokenSource();
            var progress = new Progress<CFilerIndexRec>(study => RebuildIndexProgress(study));

            CancellationToken ct = ViewModel.CancellationTokenSource.Token;
            try
            {
                await ViewModel.FilerIndex.RebuildIndexAsync(ct, progress);
                StatusChange(@"Rebuild Index Complete");

            }
            catch (Exception ex)
            {
                #pragma warning disable LORSADEX004 // don't need await on exception log, used for tracing in debugging
                // Cancellation through the token surfaces as OperationCanceledException or a
                // subclass, and it is reported as a normal ending, not logged as an error.
                if (ex is OperationCanceledException)
                {
                    StatusChange(@"Rebuild Index Cancel Complete");
                }
                else
                {
                   CLogger.Log.Error(ex);
                   StatusChange(string.Format(@"Rebuild Index had errors: {0}", ex.Message));
                }
            }
        }

        private void RebuildIndexProgress(CFilerIndexRec? FilerIndexRec)
        {
            // A null report means the total is now known: it sets FileCountTotal from
            // RebuildIndexCount and adds nothing to the index.
            if (FilerIndexRec == null)
            {
                ViewModel.FileCountTotal = ViewModel.FilerIndex.RebuildIndexCount;
                return;
            }

            ViewModel.FileCount++;
            ViewModel.FilerIndex.AddFileToIndexGuiThread(FilerIndexRec);

        }

        private void StatusChange(string status)
        {
            // Appends rather than replaces, so after a cancel the text reads "Rebuild Index
            // Canceled.\n" followed by "Rebuild Index Cancel Complete".
            ViewModel.ServerStatus += status;
            // After any status change OK is disabled and only Cancel stays usable.
            btnOK.IsEnabled = false;
            btnCancel.IsEnabled = true;
            btnCancel.Focus();
        }

        /// <summary>
        /// During the rebuild the OK button acts as the cancel request for the running task.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            StatusChange("Rebuild Index Canceled.\n");
            try
            {
                // Any exception thrown by Cancel, for example from a registered callback, is
                // logged and not passed on.
                ViewModel.CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        } 



    }
}
