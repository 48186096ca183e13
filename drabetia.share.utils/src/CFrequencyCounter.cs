/*
 * Estimates how often IncSampleCount is called, refreshing Hz from the wall clock about every
 * ReportEveryNSeconds.
 */
using System;

namespace drabetia.share.utils
{
    public class CFrequencyCounter
    {
        public CFrequencyCounter(int ExpectedHz)
            : this(ExpectedHz, false, null)
        {
            this.ExpectedHz = ExpectedHz;
        }

        public CFrequencyCounter(int ExpectedHz, bool Echo, string EchoString, int ReportEveryNSeconds = 1)
        {
            this.ExpectedHz = ExpectedHz;
            this.Echo = Echo;
            this.EchoString = EchoString;
            this.ReportEveryNSeconds = ReportEveryNSeconds;
            Start = DateTime.Now;
        }

        int SampleCount { get; set; }
        public int SampleCountManual { get; set; }
        public int ReportEveryNSeconds { get; set; }
        public int ExpectedHz { get; set; }
        public double Hz { get; set; }
        public bool Echo { get; set; }
        public string EchoString { get; set; }

        DateTime Start;

        public void IncSampleCount()
        {
            SampleCount++;
            // SampleCountManual is not reset here; only SampleCount restarts with each window.
            SampleCountManual++;
            // With ExpectedHz 100 and ReportEveryNSeconds 1, the 101st call measures elapsed time;
            // if 1.0 s has passed, Hz becomes 101. Until the first window closes, Hz stays 0.
            if (SampleCount > ExpectedHz * ReportEveryNSeconds)
            {
                var secondsElapsed = ((TimeSpan)(DateTime.Now - Start)).TotalSeconds;

                if (secondsElapsed > 0)
                    Hz = SampleCount / secondsElapsed;

                SampleCount = 0;
                Start = DateTime.Now;
            }
        }
    }
}
