/*
 * Tests TaskManager and StatisticService against the running app. Tasks and records are created
 * through the managers, and sessions through timer taps and service actions; results are read
 * back, often after Restart to prove they were persisted. Add places a record at 09:00 on a day
 * offset from today. Sum flattens a StatisticsCompilation into one tuple so a whole summary is
 * compared in one assertion. The statistics tests cover how two settings change sums, how date
 * bounds and categories filter records, and the order records are kept in; the settings are
 * IncludeIncompleteSession and IncludeDaysWithNoSessionInAverage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Widget;
using Autofac;
using Droid.PomodoroTimer.Activities.Statistics;
using Droid.PomodoroTimer.Services;
using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class TaskAndStatisticTests : AppTest
    {
        static readonly DateTime Today = DateTime.Today;

        static TaskManager Tasks => IoCService.Container.Resolve<TaskManager>();

        static StatisticService Stats => IoCService.Container.Resolve<StatisticService>();

        static void Add(int day, string taskId, bool pomodoro, bool completed, int seconds)
        {
            Stats.ManualRecord(new StatisticRecord { Date = Today.AddDays(day).AddHours(9), TaskId = taskId, IsPomodoro = pomodoro, IsBreak = !pomodoro, Completed = completed, NumberOfSeconds = seconds });
        }

        static string NewTask(string name, string categoryId)
        {
            Tasks.AddTask(name);
            // AddTask returns nothing, so the new task is taken as the last active one before its
            // category is set.
            var id = Tasks.RetrieveActiveTasks().Last().Id;
            Tasks.UpdateCategory(id, categoryId);
            return id;
        }

        static object Sum(StatisticsCompilation c)
        {
            // Tuple order: pomodoro count, incomplete count, pomodoro seconds, incomplete seconds,
            // break count, break seconds.
            return (c.PomodoroCount, c.IncompletePomodoroCount, c.PomodoroDuration.TotalSeconds, c.IncompletePomodoroDuration.TotalSeconds, c.BreakCount, c.BreakDuration.TotalSeconds);
        }

        [Fact]
        public void TasksAreKeptAcrossARestart()
        {
            var draft = NewTask("Write", "c1");
            var read = NewTask("Read", null);
            var walk = NewTask("Walk", null);
            // Rename, archive, restore and the task switch must all persist: Read stays archived,
            // Walk is active again, and the current task keeps its category c1.
            Tasks.RenameTask(draft, "Draft");
            Tasks.ArchiveTask(read);
            Tasks.ArchiveTask(walk);
            Tasks.RestoreTask(walk);
            Send(PomodoroTimerService.PomodoroSwitchTaskAction, "TaskId", draft);
            Restart();
            Assert.Equal(new[] { "Draft", "Walk" }, Tasks.RetrieveActiveTasks().Select(t => t.Name));
            Assert.Equal("Read", Assert.Single(Tasks.RetrieveArchivedTasks()).Name);
            Assert.Equal("c1", Tasks.RetrieveCurrentTask().CategoryId);
            // Deleting the current task also leaves no current task after the restart.
            Tasks.DeleteTask(read);
            Tasks.DeleteTask(draft);
            Restart();
            Assert.Equal(walk, Assert.Single(Tasks.RetrieveTasks()).Id);
            Assert.Empty(Tasks.RetrieveArchivedTasks());
            Assert.Null(Tasks.RetrieveCurrentTask());
        }

        [Fact]
        public void SessionsAreRecordedNewestFirstUnderTheCurrentTask()
        {
            // The switch names the id t1 without creating such a task, and sessions are still
            // recorded under it.
            Send(PomodoroTimerService.PomodoroSwitchTaskAction, "TaskId", "t1");
            Tap("startButton");
            Tap("interruptionButton");
            Thread.Sleep(1100);
            Tap("interruptionButton");
            Send(PomodoroTimerService.SessionCompletedAction);
            Tap("breakButton");
            Send(PomodoroTimerService.SessionCompletedAction);
            Add(-1, "t2", true, true, 60);
            Add(-2, "t2", true, false, 30);
            Stats.RemoveSession(Stats.GetAllStatistics().Last());
            Restart();
            // Records come newest first: the 300 s break, then the 1500 s pomodoro with 1 s of
            // interruption, then yesterday's manual record. RemoveSession on the last, oldest
            // entry dropped the two-day-old incomplete one.
            Assert.Equal(new object[] { (false, "t1", 300, 0), (true, "t1", 1500, 1), (true, "t2", 60, 0) },
                Stats.GetAllStatistics().Select(r => (object)(r.IsPomodoro, r.TaskId, r.NumberOfSeconds, r.InteruptionTime)));
        }

        [Fact]
        public void WritesMadeFirstAfterARestartKeepTheHistory()
        {
            // Alternating writes and restarts must not replace earlier history, so two records
            // remain; Clear after a restart empties it for good.
            Add(0, "t1", true, true, 60);
            Restart();
            Add(-1, "t1", true, true, 60);
            Restart();
            Assert.Equal(2, Stats.NumberOfStatistics());
            Restart();
            Stats.Clear();
            Restart();
            Assert.Equal(0, Stats.NumberOfStatistics());
        }

        [Theory]
        [InlineData("true", 1, 720)]
        [InlineData("false", 0, 600)]
        public void TaskAndCategoryStatisticsHonourIncompleteSessions(string include, int incomplete, int todaySeconds)
        {
            // Today holds 600 s complete and 120 s incomplete, plus a 300 s break two days ago and
            // 600 s ten days ago. Included, the incomplete session adds one detail and makes today
            // 720 s, so the total is 1320 s; excluded, the total is 1200 s. The pomodoro count
            // stays 2 and the incomplete-seconds field stays 0 either way, and the break is not
            // among the session details.
            Set("IncludeIncompleteSession", include);
            var a = NewTask("A", "c");
            Add(0, a, true, true, 600);
            Add(0, a, true, false, 120);
            Add(-2, a, false, true, 300);
            Add(-10, a, true, true, 600);
            Assert.Equal(2 + incomplete, Stats.GetSessionDetails(a).Count);
            var total = Stats.GetAllTimeStatisticsForTask(a, DateTime.MinValue, DateTime.MaxValue);
            Assert.Equal((2.0, incomplete, 600.0 + todaySeconds, 0.0, 1, 300.0), Sum(total));
            lock (Device.UiLock)
            {
                var intent = new Intent(Application.Context, typeof(CategoryDetailsActivity));
                intent.PutExtra("CategoryId", "c");
                Screen.StartActivity(intent);
            }
            // The details screen shows whole minutes: 1320/60 = 22 or 1200/60 = 20.
            Assert.Equal("All time: 2 pomodoros, " + (600 + todaySeconds) / 60 + "min, 1 breaks", Find<TextView>("totalTextView").Text);
            // By-day lists run from today back to six days ago, so index 0 is today and index 2
            // holds the break; category c, whose only task is A, gives the same days.
            var days = Stats.GetTaskStatisticByDay(a, Today.AddDays(-6), Today);
            Assert.Equal(7, days.Count);
            Assert.Equal((1.0, incomplete, (double)todaySeconds, 0.0, 0, 0.0), Sum(days[0]));
            Assert.Equal(1, days[2].BreakCount);
            Assert.Equal(days.Select(Sum), Stats.GetCategoryStatisticByDay("c", Today.AddDays(-6), Today).Select(Sum));
        }

        [Fact]
        public void WholeHistoryIsSummedByDayMonthTaskAndCategory()
        {
            var a = NewTask("A", "c");
            // Two manual records sit on the first of the month two and six months back; only the
            // one two months back falls in the six-month list, which starts at the current month.
            var month = new DateTime(Today.Year, Today.Month, 1);
            Add(0, a, true, true, 600);
            Add(0, a, true, false, 120);
            Add(-1, "gone", false, true, 300);
            Stats.ManualRecord(new StatisticRecord { Date = month.AddMonths(-2), TaskId = a, IsPomodoro = true, Completed = true, NumberOfSeconds = 60 });
            Stats.ManualRecord(new StatisticRecord { Date = month.AddMonths(-6), TaskId = a, IsPomodoro = true, Completed = true, NumberOfSeconds = 60 });
            Assert.Equal(5, Stats.NumberOfStatistics());
            var dates = Stats.GetAllStatistics().Select(r => r.Date).ToList();
            Assert.Equal(dates.OrderByDescending(d => d), dates);
            var week = Stats.GetThisLast7DaysStatistics();
            Assert.Equal(7, week.Count);
            // Today splits into one complete pomodoro of 600 s and one incomplete one of 120 s;
            // yesterday holds only the break of the unknown task gone.
            Assert.Equal((1.0, 1, 600.0, 120.0, 0, 0.0), Sum(week[0]));
            Assert.Equal(1, week[1].BreakCount);
            var months = Stats.GetThisLast6MonthsStatistics();
            Assert.Equal(new[] { 1.0, 0, 1, 0, 0, 0 }, months.Select(m => m.PomodoroCount));
            var all = Assert.Single(Stats.GetAllTimeStatistics());
            // All time counts 3 complete pomodoros (today's plus the two monthly ones), 1
            // incomplete and 1 break.
            Assert.Equal(("All time", 3.0, 1, 1), (all.Title, all.PomodoroCount, all.IncompletePomodoroCount, all.BreakCount));
            var byTask = Stats.GetStatisticByTask(Today.AddDays(-1), Today.AddDays(1));
            // By task, A's two pomodoros of today add up to 720 s, and the id gone is its own row
            // holding just the break; by category, gone falls under the null title.
            Assert.Equal(new object[] { (a, 2.0, 720.0, 0), ("gone", 0.0, 0.0, 1) }, byTask.Select(t => (object)(t.Title, t.PomodoroCount, t.PomodoroDuration.TotalSeconds, t.BreakCount)));
            var byCategory = Stats.GetStatisticByCategory(Today.AddDays(-1), Today.AddDays(1));
            Assert.Equal(new object[] { ("c", 2.0, 720.0), ((string)null, 0.0, 0.0) }, byCategory.Select(c => (object)(c.Title, c.PomodoroCount, c.PomodoroDuration.TotalSeconds)));
            // StartOfWeek returns the Monday on or before today.
            var monday = StatisticService.StartOfWeek();
            Assert.Equal(DayOfWeek.Monday, monday.DayOfWeek);
            Assert.InRange((Today - monday).TotalDays, 0, 6);
        }

        [Theory]
        [InlineData("true", 2, 20)]
        [InlineData("false", 3, 30)]
        public void AverageCountsDaysWithNoSessionOnlyWhenSet(string includeEmptyDays, double count, int minutes)
        {
            // Days with 4, 0 and 2 pomodoros take 10 min each. Counting the empty day averages 6/3
            // = 2 and 60/3 = 20 min; skipping it gives 6/2 = 3 and 30 min. An empty collection
            // averages to 0.
            Set("IncludeDaysWithNoSessionInAverage", includeEmptyDays);
            var days = new Collection<StatisticsCompilation>(new[] { 4, 0, 2 }.Select(n =>
                new StatisticsCompilation { PomodoroCount = n, PomodoroDuration = TimeSpan.FromMinutes(n * 10) }).ToList());
            var average = Stats.GetAverage(days);
            Assert.Equal((count, (double)minutes), (average.PomodoroCount, average.PomodoroDuration.TotalMinutes));
            Assert.Equal(0, Stats.GetAverage(new Collection<StatisticsCompilation>()).PomodoroCount);
        }

        [Fact]
        public void DateBoundsAreInclusiveExceptTheEndOfStatisticsByTask()
        {
            // A range from day -3 to day -1 includes both ends, so it counts 2, and a range of
            // just day -2 counts 0. By task, the same range counts 1 because its end is exclusive.
            // By day, it lists days -3, -2 and -1 as 1, 0 and 1.
            Add(-3, "t1", true, true, 60);
            Add(-1, "t1", true, true, 60);
            Assert.Equal(2, Stats.GetAllTimeStatisticsForTask("t1", Today.AddDays(-3), Today.AddDays(-1)).PomodoroCount);
            Assert.Equal(0, Stats.GetAllTimeStatisticsForTask("t1", Today.AddDays(-2), Today.AddDays(-2)).PomodoroCount);
            Assert.Equal(1, Assert.Single(Stats.GetStatisticByTask(Today.AddDays(-3), Today.AddDays(-1))).PomodoroCount);
            Assert.Equal(new[] { 1.0, 0, 1 }, Stats.GetTaskStatisticByDay("t1", Today.AddDays(-3), Today.AddDays(-1)).Select(d => d.PomodoroCount));
        }

        [Fact]
        public void CategoryTotalsLeaveOutArchivedAndOtherTasksButTheWeekKeepsIncompleteSessions()
        {
            // With incomplete sessions excluded, category c counts only Kept's complete pomodoro:
            // archived Old and Other in category d are left out. The last-7-days summary still
            // counts all three complete pomodoros today and keeps the incomplete one in its own
            // field.
            Set("IncludeIncompleteSession", "false");
            var kept = NewTask("Kept", "c");
            var archived = NewTask("Old", "c");
            var other = NewTask("Other", "d");
            Tasks.ArchiveTask(archived);
            Add(0, kept, true, true, 60);
            Add(0, kept, true, false, 60);
            Add(0, archived, true, true, 60);
            Add(0, other, true, true, 60);
            Assert.Equal(1, Stats.GetAllTimeStatisticsForCategory("c", DateTime.MinValue, DateTime.MaxValue).PomodoroCount);
            Assert.Equal(1, Stats.GetCategoryStatisticByDay("c", Today, Today)[0].PomodoroCount);
            var today = Stats.GetThisLast7DaysStatistics()[0];
            Assert.Equal((3.0, 1), (today.PomodoroCount, today.IncompletePomodoroCount));
        }

        [Fact]
        public void UnknownTasksAndTasksWithoutCategoryShareOneGroup()
        {
            // Named has no category, Deleted was removed and never was never created, yet all
            // three fall in one group with a null title and 3 pomodoros. In the by-task list the
            // two unknown ids merge into Unclassified (3600 + 3600 s = 2h 0min) ahead of Named's
            // 30 min.
            var named = NewTask("Named", null);
            var deleted = NewTask("Deleted", "c");
            Tasks.DeleteTask(deleted);
            Add(0, named, true, true, 1800);
            Add(0, deleted, true, true, 3600);
            Add(0, "never", true, true, 3600);
            var group = Assert.Single(Stats.GetStatisticByCategory(Today, Today.AddDays(1)));
            Assert.Equal(((string)null, 3.0), (group.Title, group.PomodoroCount));
            lock (Device.UiLock)
            {
                Device.OpenFragment(new ByTaskStatisticLayoutFragment());
            }
            var rows = Find<RecyclerView>("itemsRecyclerView").Rows.Select(r => r.ItemView.FindViewById<TextView>(Device.Id("nameTextView")).Text + " " + r.ItemView.FindViewById<TextView>(Device.Id("totalHoursTextView")).Text);
            Assert.Equal(new[] { "Unclassified 2h 0min", "Named 30min" }, rows);
        }
    }
}
