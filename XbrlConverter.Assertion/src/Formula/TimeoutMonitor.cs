/*
 * Measures elapsed time for one formula and throws once a limit in minutes is passed. The
 * stopwatch is created on first use; Start records the limit and name, and Reset stops and clears
 * it.
 */
using System;
using System.Diagnostics;

namespace XbrlConverter.Assertion.Formula
{
    public class TimeoutMonitor
    {
        private Stopwatch sw;
        private Stopwatch Sw => sw ?? (sw = new Stopwatch());
        public bool HasSet { get; private set; }

        public TimeoutMonitor()
        {
            
        }

        public string Fname { get; set; }

        private double timeOut = 30;
        public void Start( double timeOut, string fname ="" )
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

        /// <summary>
        /// Reads the raw field, so nothing is checked before any Start; Start without Reset keeps
        /// the accumulated time, and the default limit is 30 minutes.
        /// </summary>
        public void CheckTimeout()
        {
            if (sw != null)
            {
                if (sw.IsRunning)
                {
                    if (Sw.Elapsed.TotalMinutes > timeOut)
                    {
                        throw new TimeoutException(
                            $"Error: Формула {Fname} Вычисляется более {timeOut} минут.");
                    }
                }
            }
        }
    }
}
