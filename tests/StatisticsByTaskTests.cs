/*
 * Tests the by-task statistics fragment. Records are pushed straight into StatisticService and
 * saved, the fragment is opened on Device, and the recycler list, doughnut chart and date pickers
 * are read back. The default range covers today only, with the end picker starting at tomorrow,
 * and picking dates rebuilds the list and chart from the stored records. Rows casts recycler
 * holders to StatisticByTaskItemViewHolder to reach their name and total views.
 */
using System;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Autofac;
using Com.Syncfusion.Charts;
using Droid.PomodoroTimer.Activities.Statistics;
using Droid.PomodoroTimer.Services;
using Droid.PomodoroTimer.Utility;
using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class StatisticsByTaskTests : AppTest
    {
        static readonly DateTime Today = DateTime.Today;

        static string AddTask(string name)
        {
            var tasks = IoCService.Container.Resolve<TaskManager>();
            tasks.AddTask(name);
            return tasks.RetrieveTasks().Last().Id;
        }

        /// <summary>
        /// Every record sits one hour into its day so it falls inside that day's range; IsBreak is
        /// always the opposite of IsPomodoro.
        /// </summary>
        static void Record(string taskId, int minutes, int daysAgo = 0, bool completed = true, bool pomodoro = true)
        {
            var statistics = IoCService.Container.Resolve<StatisticService>();
            // Adds to the list GetAllStatistics returns and then calls Save.
            statistics.GetAllStatistics().Add(new StatisticRecord { Date = Today.AddDays(-daysAgo).AddHours(1), TaskId = taskId, IsPomodoro = pomodoro, IsBreak = !pomodoro, Completed = completed, NumberOfSeconds = minutes * 60 });
            statistics.Save();
        }

        static void Open()
        {
            Device.OpenFragment(new ByTaskStatisticLayoutFragment());
        }

        static StatisticByTaskItemViewHolder[] Rows()
        {
            return Find<RecyclerView>("itemsRecyclerView").Rows.Cast<StatisticByTaskItemViewHolder>().ToArray();
        }

        static string List()
        {
            return string.Join(", ", Rows().Select(r => r.Name.Text + " " + r.TotalHours.Text));
        }

        static DoughnutSeries Series()
        {
            return (DoughnutSeries)((SfChart)Find<FrameLayout>("frameLayout").GetChildAt(0)).Series.Single();
        }

        static DatePickerDialog Picker()
        {
            return Assert.IsType<DatePickerDialog>(Device.OpenDialog);
        }

        static void Pick(DateTime date)
        {
            lock (Device.UiLock)
            {
                Picker().SetDate(date);
            }
        }

        [Fact]
        public void TodayChartsTheSixLargestAndColoursTheirRows()
        {
            // Tasks A to G get 10 to 70 minutes today. A's 120 min from yesterday and B's break
            // are not counted, so A shows 10min and B 20min. The deleted task X's 3 min and the
            // null task's 2 min merge into Unclassified 5min. Here the list runs from the largest
            // total to the smallest.
            var ids = "ABCDEFG".Select(c => AddTask(c.ToString())).ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                Record(ids[i], 10 * (i + 1));
            }
            Record(ids[0], 120, daysAgo: 1);
            Record(ids[1], 30, pomodoro: false);
            var deleted = AddTask("X");
            Record(deleted, 3);
            var tasks = IoCService.Container.Resolve<TaskManager>();
            tasks.Remove(tasks.GetTask(deleted));
            Record(null, 2);

            Open();

            Assert.Equal("G 1h 10min, F 1h 0min, E 50min, D 40min, C 30min, B 20min, A 10min, Unclassified 5min", List());
            var points = Series().DataSource.OfType<ChartDataPoint>().ToArray();
            // Only the six largest tasks are charted, in hours: G's 70 min is 70/60 ≈ 1.1667.
            Assert.Equal("G F E D C B", string.Join(" ", points.Select(p => p.XValue)));
            Assert.Equal(70 / 60.0, points[0].YValue, 6);
            var colours = Series().ColorModel.CustomColors.Select(c => (int)c).ToArray();
            Assert.Equal(6, colours.Distinct().Count());
            // Each charted row's name and total use its slice colour, six distinct ones; from the
            // seventh row on, the text colour stays 0.
            Assert.Equal(colours, Rows().Take(6).Select(r => r.Name.CurrentTextColor).ToArray());
            Assert.Equal(colours, Rows().Take(6).Select(r => r.TotalHours.CurrentTextColor).ToArray());
            Assert.All(Rows().Skip(6), r => Assert.Equal(0, r.Name.CurrentTextColor));
        }

        [Fact]
        public void StartAndEndDatePickersChangeTheRange()
        {
            var id = AddTask("A");
            Record(id, 10);
            Record(id, 120, daysAgo: 1);
            Open();

            Tap("startDateTextView");
            // The start picker opens on today; moving it back to yesterday adds the 120 min
            // record, giving 2h 10min.
            Assert.Equal(Today, Picker().Date);
            Pick(Today.AddDays(-1));
            Assert.Equal(DateTimeUtility.ConvertDateToString(Today.AddDays(-1), "M"), Find<TextView>("startDateTextView").Text);
            Assert.Equal("A 2h 10min", List());
            Assert.Equal(130 / 60.0, Series().DataSource.OfType<ChartDataPoint>().Single().YValue, 6);

            Tap("endDateTextView");
            // The end picker opens on tomorrow, so today is included; setting the end to today
            // drops today's 10 min, leaving 2h 0min, so the end date is exclusive.
            Assert.Equal(Today.AddDays(1), Picker().Date);
            Pick(Today);
            Assert.Equal(DateTimeUtility.ConvertDateToString(Today, "M"), Find<TextView>("endDateTextView").Text);
            Assert.Equal("A 2h 0min", List());
        }

        [Fact]
        public void EditButtonPicksBothDatesThenRefreshes()
        {
            var id = AddTask("A");
            Record(id, 10);
            Record(id, 120, daysAgo: 2);
            Open();

            // Edit opens the start picker, then the end picker. The list refreshes only after the
            // second pick, so between the picks it still shows today's 10 min. A range from two
            // days ago to yesterday (exclusive) then holds only the 120 min record.
            Tap("editButton");
            Assert.Equal(Today, Picker().Date);
            Pick(Today.AddDays(-2));
            Assert.Equal(Today.AddDays(1), Picker().Date);
            Assert.Equal("A 10min", List());
            Pick(Today.AddDays(-1));
            Assert.Null(Device.OpenDialog);
            Assert.Equal(DateTimeUtility.ConvertDateToString(Today.AddDays(-1), "M"), Find<TextView>("endDateTextView").Text);
            Assert.Equal("A 2h 0min", List());
        }

        [Theory]
        [InlineData("true", "A 35min")]
        [InlineData("false", "A 10min")]
        public void IncompleteSessionsFollowTheSetting(string include, string expected)
        {
            // When incomplete sessions are included, the 25 min incomplete record adds to the 10
            // min, giving 35min.
            Set("IncludeIncompleteSession", include);
            var id = AddTask("A");
            Record(id, 10);
            Record(id, 25, completed: false);
            Open();

            Assert.Equal(expected, List());
        }
    }
}
