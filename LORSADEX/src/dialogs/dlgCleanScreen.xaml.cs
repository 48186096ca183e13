/*
 * Counts down in a green window driven by an external ticker, turns red near the end and closes
 * itself at zero. Init must run before ticks arrive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using lorsadex.helpers;

namespace lorsadex.dialogs
{
    public partial class dlgCleanScreen : Window
    {
        private CClockTicker clockTicker;

        public dlgCleanScreen()
        {
            this.InitializeComponent();
        }

        public int Seconds { get; private set; }

        public void Init(CClockTicker clockTicker)
        {
            this.clockTicker = clockTicker;

            // Each tick decrements before it displays, so the first tick shows 20 and the 21st
            // shows 0 and closes.
            Seconds = 21;
            clockTicker.TimerEvent += ClockTicker_TimerEvent;

            gridParent.Background = Brushes.Green;
        }

        private void ClockTicker_TimerEvent()
        {
            tbSeconds.Text = (--Seconds).ToString();

            if (Seconds == 3)
            {
                gridParent.Background = Brushes.Red;
            }
            else if (Seconds == 0)
            {
                // Unsubscribing first stops the shared ticker from calling into the closed window.
                clockTicker.TimerEvent -= ClockTicker_TimerEvent;
                this.Close();
            }
        }
    }
}
