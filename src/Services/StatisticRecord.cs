/*
 * Plain data for one timer session entry: its date, task id, kind, whether it completed, its
 * length in seconds and its interruption time.
 */
using System;

namespace Droid.PomodoroTimer.Services
{
    public class StatisticRecord
    {
        public DateTime Date { get; set; }
        public string TaskId { get; set; }
        public bool IsPomodoro { get; set; }
        public bool IsBreak { get; set; }
        public bool Completed { get; set; }
        public int NumberOfSeconds { get; set; }
        public int InteruptionTime { get; set; }
    }
}
