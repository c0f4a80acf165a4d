/*
 * Lets a caller abort a long formula evaluation: Start begins timing with a limit in minutes, and
 * repeated CheckTimeout calls throw TimeoutException once that limit is passed.
 */
using System;
using System.Diagnostics;

namespace XBRLConverter.Assertion.Formula
{
    public class TimeoutMonitor
    {
        Stopwatch sw;
        Stopwatch Sw => sw ?? (sw = new Stopwatch());
        public bool HasSet { get; private set; } 
        private double timeOut = 30; //by default 30 minutes
        
        public TimeoutMonitor()
        {
        }

        public string Fname { get; set; }

        public void Start(double timeOut, string fname = "")
        {
            this.timeOut = timeOut;
            Fname = fname;
            Sw.Start();
        }
        public void Reset()
        {
            Fname = string.Empty;
            Sw.Reset();

        }

        public void CheckTimeout()
        {
            // This never throws before Start or after Reset, because the stopwatch is then either
            // not yet created or stopped.
            if ( sw != null && sw.IsRunning && Sw.Elapsed.TotalMinutes > timeOut) throw new TimeoutException(String.Format("Error: Формула {0} Вычисляется более {1} минут.", Fname, timeOut));
        }
    }
}
