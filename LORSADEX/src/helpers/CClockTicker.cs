/*
 * Keeps a wall clock plus the elapsed time since the study started and since the current test
 * started, refreshed once a second by a DispatcherTimer and on each reset. Each refresh sets the
 * three bindable properties first, then raises TimerEvent, so listeners read updated values.
 * Resetting the study also resets the test.
 */
using lorsadex.data.common;
using System;
using System.Windows.Threading;

namespace lorsadex.helpers
{
    public class CClockTicker : CNotifyPropertyChanged
    {
        private DateTime timerNow;

        private TimeSpan timerStudy;

        private TimeSpan timerTest;

        private DateTime timerStartedStudy;

        private DateTime timerStartedTest;

        public CClockTicker()
        {
            // Start times must be set before the first tick, else the elapsed values would count
            // from DateTime.MinValue.
            TimerResetStudy();

            DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += TimerOnTick;
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Start();
        }

        private void TimerOnTick(object sender, EventArgs args)
        {
            TimerUpdate();
        }

        public void TimerUpdate()
        {
            DateTime n = DateTime.Now;
            this.TimerNow = n;
            // Both spans use the same snapshot, e.g. study started 10:00:00, test 10:05:00, now
            // 10:07:30 gives 7:30 and 2:30.
            this.TimerStudy = TimerNow - this.timerStartedStudy;
            this.TimerTest = TimerNow - this.timerStartedTest;

            RaiseTimerEvent();
        }

        public DateTime TimerNow
        {
            get { return this.timerNow; }
            set { SetProperty(ref this.timerNow, value); }
        }


        public TimeSpan TimerStudy
        {
            get { return this.timerStudy; }
            set { SetProperty(ref this.timerStudy, value); }
        }

        public TimeSpan TimerTest
        {
            get { return this.timerTest; }
            set { SetProperty(ref this.timerTest, value); }
        }
        public event Action TimerEvent;
        protected virtual void RaiseTimerEvent()
        {
            TimerEvent?.Invoke();
        }

        public void TimerResetStudy()
        {
            timerStartedStudy = DateTime.Now;
            TimerResetTest();
        }

        public void TimerResetTest()
        {
            timerStartedTest = DateTime.Now;
            TimerUpdate();
        }

    }
}
