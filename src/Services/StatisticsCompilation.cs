/*
 * Plain data for a titled summary: the counts and total durations of completed pomodoros,
 * incomplete pomodoros and breaks; PomodoroCount alone is a double.
 */
using System;

namespace Droid.PomodoroTimer.Services
{
    public class StatisticsCompilation
    {
        public string Title { get; set; }
        public double PomodoroCount { get; set; }
        public TimeSpan PomodoroDuration { get; set; }
        public int IncompletePomodoroCount { get; set; }
        public TimeSpan IncompletePomodoroDuration { get; set; }
        public int BreakCount { get; set; }
        public TimeSpan BreakDuration { get; set; }
    }
}
