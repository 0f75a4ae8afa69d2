/*
 * Tracks interruptions as a total of closed spans plus the start of an open one. Each
 * ToggleInteruption call opens or closes a span, and Reset clears both.
 */
using System;

namespace Shared.PomodoroTimer.Services
{
    /// <summary>
    /// Adds up the time spent interrupted during the current work session.
    /// </summary>
    public class InteruptionService
    {
        private TimeSpan interuptionTime;
        private DateTime? interuptedSince;

        public void ToggleInteruption()
        {
            if (this.interuptedSince == null)
            {
                this.interuptedSince = DateTime.Now;
            }
            else
            {
                // Closing folds the span into the total. This uses wall-clock DateTime.Now, so a
                // clock change shifts the result.
                this.interuptionTime += DateTime.Now - this.interuptedSince.Value;
                this.interuptedSince = null;
            }
        }

        /// <summary>
        /// Whole seconds, a running interruption included.
        /// </summary>
        public int GetInteruptionTime()
        {
            var total = this.interuptionTime;
            if (this.interuptedSince != null)
            {
                total += DateTime.Now - this.interuptedSince.Value;
            }
            // The cast truncates: 90.9 seconds gives 90.
            return (int)total.TotalSeconds;
        }

        public void Reset()
        {
            this.interuptionTime = TimeSpan.Zero;
            this.interuptedSince = null;
        }
    }
}
