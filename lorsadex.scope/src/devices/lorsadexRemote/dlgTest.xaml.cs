/*
 * Shows a test window that echoes each remote-control key as it arrives and, for a held key, the
 * gap in milliseconds between repeats. Init builds the view model and subscribes to the remote's
 * data-enqueued event, and closing the window unsubscribes. Each event is queued to the window's
 * dispatcher. There the key name goes to the view model, and the timing strip is either extended
 * or, on a new key, cleared.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace lorsadex.scope.devices.lorsadexRemote
{
    /// <summary>
    /// Interaction logic for dlgTest.xaml
    /// </summary>
    public partial class dlgTest : Window
    {
        /// <summary>
        /// Last key seen. It starts as NoCommand, so the first real key is treated as new and only
        /// clears the strip.
        /// </summary>
        eRemoteCommand RemoteCommand = eRemoteCommand.NoCommand;
        int RemoteKeyTimingsCount = 0;
        Stopwatch stopWatch = new Stopwatch();

        #region Constructor, Init()

        public dlgTest()
        {
            InitializeComponent();
        }

        #endregion

        #region properties

        public dlgTestVM ViewModel
        {
            get { return DataContext as dlgTestVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Must run before the window is used: it creates the view model that the event handler
        /// writes to and starts the subscription.
        /// </summary>
        public void Init(
            Window Owner
            )
        {
            ViewModel = new dlgTestVM();
            this.Owner = Owner;

            CMedDevices.Remote.EventAddDataEnqueued(RemoteEventHandler);
            Closed += Window_Closed;
        }

        #endregion

        #region event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        void SetFocus()
        {
            btnCancel.Focus();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            CMedDevices.Remote.EventDelDataEnqueued(RemoteEventHandler);
        }

        #endregion

        private delegate void RemoteEventHandlerCompleteDelegate(CRemoteEventArgs args);
        private void RemoteEventHandler(object sender, CRemoteEventArgs args)
        {
            // Queues the update at Background priority so the TextBlock and the view model are
            // touched only on the dispatcher's thread.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new RemoteEventHandlerCompleteDelegate(RemoteEventHandlerComplete),
                args);
        }

        private void RemoteEventHandlerComplete(CRemoteEventArgs args)
        {
            ViewModel.RemoteKeyPressed = args.RemoteCommand.ToString();

            if (RemoteCommand == args.RemoteCommand)
            {
                // The post-increment gives 20 timings per line: the 21st repeat sees 20, inserts a
                // line break and restarts the count at 1 for its own entry.
                if (RemoteKeyTimingsCount++ >= 20)
                {
                    tbRemoteKeyTimings.Inlines.Add("\n");
                    RemoteKeyTimingsCount = 1;
                }

                // flag repeats slower than 200 milliseconds
                long ms = stopWatch.ElapsedMilliseconds;
                string str = string.Format("{0, 5}", stopWatch.ElapsedMilliseconds);
                tbRemoteKeyTimings.Inlines.Add(new Run(str) { Foreground = ms <= 200 ? Brushes.Black : Brushes.Red });
            }
            else
            {
                RemoteCommand = args.RemoteCommand;

                tbRemoteKeyTimings.Inlines.Clear();
                RemoteKeyTimingsCount = 0;
            }

            // Restarted on every event, so each number is the gap since the previous event, not
            // since the key first went down.
            stopWatch.Restart();
        }
    }
}
