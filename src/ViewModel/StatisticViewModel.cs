namespace Droid.PomodoroTimer.ViewModel
{
    /// <summary>
    /// One row of the statistics by task: Color is set only for entries drawn in the chart.
    /// </summary>
    public class StatisticViewModel
    {
        public string Name { get; set; }
        public double TotalHours { get; set; }
        public int Color { get; set; }
    }
}
