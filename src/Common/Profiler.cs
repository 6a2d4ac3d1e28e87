/*
 * Times one named span of code with a Stopwatch and reports the elapsed time through
 * DgnHelper.ShowMessage. StartTimer must run before StopTimer. Each start replaces the stopwatch,
 * so only the latest span is measured.
 */
namespace FDOAddIn.Common
{
    using System;
    using System.Diagnostics;

    using global::FDOAddIn.MS32;

    /// <summary>
    /// Very simple time and performance testing
    /// </summary>
    public class Profiler
    {
        // Field members
        private Stopwatch stopWatch;
        private string watchName = string.Empty;

        public Profiler()
        {
            this.watchName = string.Empty;
        }

        public void StartTimer(string name = "")
        {
            this.stopWatch = new Stopwatch();
            this.watchName = name;
            this.stopWatch.Start();
        }

        public void StopTimer(bool showResult, bool justDebugMessage = true)
        {
            try
            {
                stopWatch.Stop();
                if (!showResult)
                    return;
                // The elapsed time is cut to whole milliseconds, so 1234.9 ms shows as
                // 00:00:01.2340000.
                TimeSpan ts = TimeSpan.FromMilliseconds(stopWatch.ElapsedMilliseconds);
                if (justDebugMessage)
                {
                    DgnHelper.ShowMessage(MessagePriority.Debug, watchName + ": " + ts.ToString());
                }
                else
                {
                    DgnHelper.ShowMessage(MessagePriority.Information, watchName + ": " + ts.ToString());
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "Profiler.StopTimer(): " + e.Message);
            }
        }
    }
}
