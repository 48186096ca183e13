/*
 * A test window that shows the last key received from the remote and the time between repeated
 * events of the same key. Every event arrives through the Dispatcher, updates the key text and
 * restarts a stopwatch. When a key repeats, the interval is appended in milliseconds, in red if it
 * is over 200. A different key clears the list and starts timing again.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics;
using drabetia.share.devstream;

namespace lorsadex.scope.devices.lorsadexRemote
{
    public partial class dlgTest : Window
    {
        /// <summary>
        /// Measures the time since the previous event; it is restarted after every event.
        /// </summary>
        Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// The last command seen. It starts as eRemoteCommand's default value.
        /// </summary>
        eRemoteCommand RemoteCommand;
        /// <summary>
        /// The count of entries on the current line, used to wrap the list.
        /// </summary>
        int RemoteKeyTimingsCount;

        public dlgTest()
        {
            InitializeComponent();
        }

        #region ViewModel

        public dlgTestVM ViewModel
        { 
            get { return DataContext as dlgTestVM; } 
            set { DataContext = value; } 
        }

        #endregion 

        #region Initialization

        public void Init(Window Owner)
        {
            ViewModel = new dlgTestVM();
            this.Owner = Owner;
            CMedDevices.Remote.EventAddDataEnqueued(RemoteEventHandler);
            this.Closed += new EventHandler(Window_Closed);
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            btnCancel.Focus();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CMedDevices.Remote.EventDelDataEnqueued(RemoteEventHandler);
        }

        private void RemoteEventHandler(object sender, CRemoteEventArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new RemoteEventHandlerCompleteDelegate(RemoteEventHandlerComplete), args);
        }
        private delegate void RemoteEventHandlerCompleteDelegate(CRemoteEventArgs args);
        private void RemoteEventHandlerComplete(CRemoteEventArgs args)
        {
            ViewModel.RemoteKeyPressed = args.RemoteCommand.ToString();

            if (RemoteCommand == args.RemoteCommand)
            {
                // Post-increment tests the old value, so a line break comes before the 21st entry.
                // The count is then set to 1 for the entry that follows. Each line therefore holds
                // 20 entries.
                if (RemoteKeyTimingsCount++ >= 20)
                {
                    tbRemoteKeyTimings.Inlines.Add("\n");
                    RemoteKeyTimingsCount = 1;
                }

                var ms = stopWatch.ElapsedMilliseconds;
                // Right-aligned in five characters; for example, 87 becomes "   87".
                var runTime = string.Format("{0, 5}", stopWatch.ElapsedMilliseconds);
                tbRemoteKeyTimings.Inlines.Add(new Run(runTime) { Foreground = ms > 200 ? Brushes.Red : Brushes.Black });
            }
            else
            {
                RemoteCommand = args.RemoteCommand;
                // A new key starts a fresh list, and its first event only sets the reference time.
                tbRemoteKeyTimings.Inlines.Clear();
                RemoteKeyTimingsCount = 0;
            }
            // Restarted on every event, so each entry is the interval between two consecutive
            // events.
            stopWatch.Restart();
        }
    }

    /// <summary>
    /// This is the View Model class for dlgTest.xaml Window (Dialog).
    /// </summary>
    public class dlgTestVM : CNotifyPropertyChanged
    {
        #region Properties

        private string _RemoteKeyPressed = "";
        public string RemoteKeyPressed { get { return _RemoteKeyPressed; } set { SetProperty(ref _RemoteKeyPressed, value); } }

        #endregion
    }
}
