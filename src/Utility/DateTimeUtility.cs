using System;
using System.Globalization;

namespace Droid.PomodoroTimer.Utility
{
    public static class DateTimeUtility
    {
        public static string ConvertDateToString(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Hours are folded in, so 90 minutes gives "1h 30min" and 45 minutes "45min".
        /// </summary>
        public static string ConvertTimeSpanToString(TimeSpan span)
        {
            var hours = (int)span.TotalHours;
            return hours > 0 ? hours + "h " + span.Minutes + "min" : span.Minutes + "min";
        }
    }
}
