/*
 * Keeps the timer's session history of pomodoros and breaks in memory, loading it from
 * PersistenceService on first use, and turns it into StatisticsCompilation totals per day, month,
 * task, category or all time. Every public method that reads or writes records takes LockRecords
 * and calls LoadStatistics first, so the load happens once and access is serialized. Save is also
 * called while the lock is already held, which works because C# lock is re-entrant on the same
 * thread. Recording methods append a record and call Save, which re-sorts newest first and writes
 * the whole list. The per-task and per-category queries obey the IncludeIncompleteSession setting,
 * while the last-7-days, last-6-months and all-time views count every record.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Autofac;
using Android.App;
using Droid.PomodoroTimer.Utility;

namespace Droid.PomodoroTimer.Services
{
    public class StatisticService
    {
        /// <summary>
        /// Guards records and statisticLoaded; both are only touched inside this lock, apart from
        /// the null checks in RecordPomodoro.
        /// </summary>
        readonly object LockRecords = new object();
        private PersistenceService persistenceService;
        private Collection<StatisticRecord> records;
        /// <summary>
        /// Stays false until a load finishes without throwing; Save uses it to decide whether
        /// writing is allowed.
        /// </summary>
        private bool statisticLoaded;

        public StatisticService(PersistenceService persistenceService)
        {
            this.persistenceService = persistenceService;
            // Empty placeholder; the first LoadStatistics call replaces it with the stored list.
            this.records = new Collection<StatisticRecord>();
        }

        internal void ManualRecord(StatisticRecord statisticRecord)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                this.records.Add(statisticRecord);
                this.Save();
            }
        }

        internal void RemoveSession(StatisticRecord record)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                // Removes the first entry equal to the given record under StatisticRecord's
                // equality; if none matches, the list is still saved unchanged.
                this.records.Remove(record);
                this.Save();
            }
        }

        public void Save()
        {
            try
            {
                lock (LockRecords)
                {
                    this.LoadStatistics();
                    // After a failed load memory holds only what this run added; writing it would
                    // overwrite the stored history.
                    if (!this.statisticLoaded)
                    {
                        return;
                    }

                    // Replaces the collection instance with a sorted copy, so a collection
                    // returned earlier by GetAllStatistics is no longer the live list after any
                    // save. OrderByDescending is stable, so records with equal dates keep their
                    // relative order.
                    this.records = new Collection<StatisticRecord>(this.records.OrderByDescending((s) => s.Date).ToList());
                    this.persistenceService.SaveStatistics(this.records);
                }
            }
            catch (Exception e)
            {
                // Save errors are reported to analytics and swallowed, so callers never learn that
                // the write failed.
                var analyticService = IoCService.Container.Resolve<AnalyticsService>();
                analyticService.TrackException("StatisticServiceSave:" + e.ToString());
            }
        }

        public Collection<StatisticRecord> GetSessionDetails(string taskId)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                // The setting defaults to "true"; bool.Parse accepts only true or false in any
                // letter case and throws FormatException for other stored text.
                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));
                if (includeIncompleteSessions)
                {
                    // Only pomodoro sessions are returned; breaks are excluded in both branches.
                    // The result is a new collection, but its elements are the same record objects
                    // held in memory.
                    return new Collection<StatisticRecord>(this.records.Where(r => r.TaskId == taskId && r.IsPomodoro).ToList());
                }
                else
                {
                    return new Collection<StatisticRecord>(this.records.Where(r => r.TaskId == taskId && r.IsPomodoro && r.Completed == true).ToList());
                }
            }
        }

        internal Collection<StatisticsCompilation> GetCategoryStatisticByDay(string categoryId, DateTime startDate, DateTime endDate)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                Collection<StatisticsCompilation> statisticsForThisWeek = new Collection<StatisticsCompilation>();

                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));
                var currentDate = endDate;
                // TotalDays is a double, so a range with a time-of-day difference still compares
                // correctly against the integer counter.
                var numberOfDays = (endDate - startDate).TotalDays;

                var taskManager = IoCService.Container.Resolve<TaskManager>();
                // RetrieveTasks returns active tasks only, so sessions of archived tasks in this
                // category are not counted.
                var tasksInCategory = taskManager.RetrieveTasks().Where(t => t.CategoryId == categoryId);

                // Lazy query: it is re-evaluated for every day of the loop, and each record
                // searches the task list again.
                var filteredRecords = this.records.Where(r => tasksInCategory.FirstOrDefault(t => t.Id == r.TaskId) != null);
                // Counts days from endDate back to startDate inclusive, newest first; for
                // example Mar 7 to Mar 1 is 6 days and gives 7 entries.
                for (int i = 0; i <= numberOfDays; ++i)
                {
                    StatisticsCompilation compilation = new StatisticsCompilation();
                    compilation.Title = DateTimeUtility.ConvertDateToString(currentDate, "M");
                    foreach (var record in filteredRecords)
                    {
                        // When incomplete sessions are excluded, an uncompleted pomodoro or break
                        // is skipped entirely, adding neither to its count nor to any duration.
                        if (record.Completed || includeIncompleteSessions)
                        {
                            if (record.Date.Date == currentDate.Date)
                            {
                                if (record.IsPomodoro)
                                {
                                    if (record.Completed)
                                    {
                                        compilation.PomodoroCount++;
                                    }
                                    else
                                    {
                                        compilation.IncompletePomodoroCount++;
                                    }
                                    // Here incomplete pomodoro seconds are added to
                                    // PomodoroDuration too, whereas AddRecordToCompilation keeps
                                    // them in IncompletePomodoroDuration.
                                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                                else
                                {
                                    compilation.BreakCount++;
                                    compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                            }
                        }
                    }

                    // Stepping backwards puts entries newest first; only the date part is
                    // compared, so a time of day on endDate has no effect.
                    currentDate = currentDate.AddDays(-1);
                    statisticsForThisWeek.Add(compilation);
                }

                return statisticsForThisWeek;
            }
        }

        /// <summary>
        /// Runs once per service instance; after a failed or null load it falls back to an empty
        /// list, which Save writes only after a null load.
        /// </summary>
        private void LoadStatistics()
        {
            try
            {
                if (!this.statisticLoaded)
                {
                    // If this throws, statisticLoaded stays false, so the next call retries the
                    // load and, on success, replaces records, dropping anything added in memory
                    // since the failure.
                    this.records = persistenceService.LoadStatistics();
                    if (this.records == null)
                    {
                        var analyticService = IoCService.Container.Resolve<AnalyticsService>();
                        analyticService.TrackException("StatisticServiceLoadService:Records was null.");
                        records = new Collection<StatisticRecord>();
                    }
                    // Also set after a null load, so the empty list from the branch above counts
                    // as loaded and Save may write it.
                    this.statisticLoaded = true;
                }
            }
            catch (Exception ex)
            {
                var analyticService = IoCService.Container.Resolve<AnalyticsService>();
                analyticService.TrackException("StatisticServiceLoadService:" + ex.ToString());
                records = new Collection<StatisticRecord>();
            }
        }

        public int NumberOfStatistics()
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                // Uses LINQ Count over the collection, which gives the same figure as the Count
                // property.
                return this.records.Count();
            }
        }

        public Collection<StatisticRecord> GetAllStatistics()
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                // Returns the live internal collection; changes made through it affect the next
                // Save, until Save swaps in a new instance.
                return this.records;
            }
        }

        public void RecordPomodoro(int numberOfSeconds, bool completed, int interuptTime)
        {
            var analyticService = IoCService.Container.Resolve<AnalyticsService>();
            // These checks only report to analytics; execution continues into the lock whatever
            // they find.
            if (LockRecords == null)
            {
                analyticService.TrackException("StatisticServiceRecordPomodoro:LockRecords was null");
            }
            if (persistenceService == null)
            {
                analyticService.TrackException("StatisticServiceRecordPomodoro:persistenceService was null");
            }
            if (records == null)
            {
                analyticService.TrackException("StatisticServiceRecordPomodoro:records was null");
            }
            lock (LockRecords)
            {
                this.LoadStatistics();
                var statisticRecord = new StatisticRecord
                {
                    Completed = completed,
                    Date = DateTime.Now,
                    IsPomodoro = true,
                    NumberOfSeconds = numberOfSeconds,
                    InteruptionTime = interuptTime,
                    TaskId = SharedPreferencesService.LoadPreference(Application.Context, "CurrentTaskId", null)
                };
                // Date is the local time at the moment of recording, so the record lands on the
                // day the session ends, not the day it starts.
                this.records.Add(statisticRecord);
                this.Save();
            }
        }

        public void RecordBreak(int numberOfSeconds, bool completed)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                var statisticRecord = new StatisticRecord
                {
                    Completed = completed,
                    Date = DateTime.Now,
                    IsBreak = true,
                    NumberOfSeconds = numberOfSeconds,
                    TaskId = SharedPreferencesService.LoadPreference(Application.Context, "CurrentTaskId", null)
                };
                this.records.Add(statisticRecord);
                this.Save();
            }
        }

        public StatisticsCompilation GetAllTimeStatisticsForTask(string taskId, DateTime startDate, DateTime endDate)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));


                StatisticsCompilation compilation = new StatisticsCompilation();
                compilation.Title = Application.Context.Resources.GetString(Resource.String.title_all);

                // Filters by task ID over all records, so sessions of an archived task still count
                // here, unlike the category queries.
                var filteredRecords = this.records.Where(r => r.TaskId == taskId);
                foreach (var record in filteredRecords)
                {
                    // Both bounds are inclusive and compared to the record's calendar date; a
                    // startDate carrying a time after midnight excludes that whole first day.
                    if (record.Date.Date >= startDate)
                    {
                        if (record.Date.Date <= endDate)
                        {
                            if (record.Completed || includeIncompleteSessions)
                            {
                                if (record.IsPomodoro)
                                {
                                    if (record.Completed)
                                    {
                                        compilation.PomodoroCount++;
                                    }
                                    else
                                    {
                                        compilation.IncompletePomodoroCount++;
                                    }
                                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                                else
                                {
                                    compilation.BreakCount++;
                                    compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                            }
                        }
                    }
                }

                return compilation;
            }
        }

        public StatisticsCompilation GetAllTimeStatisticsForCategory(string categoryId, DateTime startDate, DateTime endDate)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));

                StatisticsCompilation compilation = new StatisticsCompilation();
                compilation.Title = Application.Context.Resources.GetString(Resource.String.title_all);

                var taskManager = IoCService.Container.Resolve<TaskManager>();
                // Only active tasks are looked up, so sessions of archived tasks in the category
                // are left out of the total.
                var tasksInCategory = taskManager.RetrieveTasks().Where(t => t.CategoryId == categoryId);


                var filteredRecords = this.records.Where(r => tasksInCategory.FirstOrDefault(t => t.Id == r.TaskId) != null);
                foreach (var record in filteredRecords)
                {
                    if (record.Date.Date >= startDate)
                    {
                        if (record.Date.Date <= endDate)
                        {
                            if (record.Completed || includeIncompleteSessions)
                            {
                                if (record.IsPomodoro)
                                {
                                    if (record.Completed)
                                    {
                                        compilation.PomodoroCount++;
                                    }
                                    else
                                    {
                                        compilation.IncompletePomodoroCount++;
                                    }
                                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                                else
                                {
                                    compilation.BreakCount++;
                                    compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                            }
                        }
                    }
                }

                return compilation;
            }
        }

        public Collection<StatisticsCompilation> GetTaskStatisticByDay(string taskId,DateTime startDate, DateTime endDate)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                Collection<StatisticsCompilation> statisticsForThisWeek = new Collection<StatisticsCompilation>();

                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));
                var currentDate = endDate;
                var numberOfDays = (endDate - startDate).TotalDays;
                var filteredRecords = this.records.Where(r => r.TaskId == taskId);
                // Same day-by-day walk as GetCategoryStatisticByDay, but filtered to a single task
                // ID, so archived tasks are included.
                for (int i = 0; i <= numberOfDays; ++i)
                {
                    StatisticsCompilation compilation = new StatisticsCompilation();
                    compilation.Title = DateTimeUtility.ConvertDateToString(currentDate, "M");
                    foreach (var record in filteredRecords)
                    {
                        if (record.Completed || includeIncompleteSessions)
                        {
                            if (record.Date.Date == currentDate.Date)
                            {
                                if (record.IsPomodoro)
                                {
                                    if (record.Completed)
                                    {
                                        compilation.PomodoroCount++;
                                    }
                                    else
                                    {
                                        compilation.IncompletePomodoroCount++;
                                    }
                                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                                else
                                {
                                    compilation.BreakCount++;
                                    compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                            }
                        }
                    }

                    currentDate = currentDate.AddDays(-1);
                    statisticsForThisWeek.Add(compilation);
                }

                return statisticsForThisWeek;
            }
        }

        public Collection<StatisticsCompilation> GetStatisticByTask(DateTime startDate, DateTime endDate)
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                var results = new Collection<StatisticsCompilation>();
                var includeIncompleteSessions = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeIncompleteSession", "true"));
                foreach (var record in this.records)
                {
                    // An entry is created for each distinct task ID before the filters run, so
                    // tasks with no sessions in range still appear with zero totals. Title holds
                    // the task ID, not its name; records with a null TaskId share one entry whose
                    // Title is null.
                    var compilation = results.FirstOrDefault(statCompilation => statCompilation.Title == record.TaskId);
                    if (compilation == null)
                    {
                        compilation = new StatisticsCompilation();
                        compilation.Title = record.TaskId;
                        results.Add(compilation);
                    }

                    if (record.Completed || includeIncompleteSessions)
                    {
                        if (record.Date.Date >= startDate)
                        {
                            // endDate is exclusive here, unlike the other range queries. For
                            // example, a start on one Monday and an end on the next Monday covers
                            // seven days.
                            if (record.Date.Date < endDate)
                            {
                                if (record.IsPomodoro)
                                {
                                    // Incomplete pomodoros, when included, are counted in
                                    // PomodoroCount; no IncompletePomodoroCount is kept in this
                                    // method.
                                    compilation.PomodoroCount++;
                                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                                else
                                {
                                    compilation.BreakCount++;
                                    compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                                }
                            }
                        }
                    }
                }
                return results;
            }
        }

        public Collection<StatisticsCompilation> GetStatisticByCategory(DateTime startDate, DateTime endDate)
        {
            // GetStatisticByTask takes the lock itself; the grouping below runs outside it and
            // uses only the returned copies.
            var taskResult = this.GetStatisticByTask(startDate, endDate);
            //Group task stats by category
            var categoryManager = IoCService.Container.Resolve<CategoryManager>();
            var taskManager = IoCService.Container.Resolve<TaskManager>();
            var results = new Collection<StatisticsCompilation>();
            foreach (var task in taskResult)
            {
                // Title carries the task ID. GetTask searches active and then archived tasks; an
                // unknown ID or a task without a category gives a null categoryId, and those share
                // one entry.
                var categoryId = taskManager.GetTask(task.Title)?.CategoryId;
                var compilation = results.FirstOrDefault(statCompilation => statCompilation.Title == categoryId);
                if (compilation == null)
                {
                    compilation = new StatisticsCompilation();
                    compilation.Title = categoryId;
                    results.Add(compilation);
                }
                // Only pomodoro count and duration are carried over; break totals from the task
                // entries are dropped.
                compilation.PomodoroCount += task.PomodoroCount;
                compilation.PomodoroDuration = compilation.PomodoroDuration.Add(task.PomodoroDuration);
            }
            return results;
        }

        public StatisticsCompilation GetAverage(Collection<StatisticsCompilation> statistics)
        {
            lock (LockRecords)
            {
                int numberOfItems = 0;
                double totalCount = 0;
                TimeSpan totalDuration = new TimeSpan();

                // With the default "true", every entry counts toward the divisor, so days without
                // sessions pull the average down.
                var alwaysIncludeDaysWithZeroSessionInAverage = bool.Parse(SettingsService.LoadGlobalSetting(Application.Context, "IncludeDaysWithNoSessionInAverage", "true"));


                foreach (var stat in statistics)
                {
                    if (stat.PomodoroCount > 0)
                    {
                        // Example: counts 3, 0 and 2 give 5 over 3 items, about 1.67, with zero
                        // days included, or 5 over 2 items, 2.5, with them excluded.
                        numberOfItems++;
                        totalCount = totalCount + stat.PomodoroCount;
                        totalDuration = totalDuration.Add(stat.PomodoroDuration);
                    }
                    else
                    {
                        if (alwaysIncludeDaysWithZeroSessionInAverage)
                        {
                            numberOfItems++;
                        }
                    }
                }

                StatisticsCompilation result = new StatisticsCompilation();
                // With no items, for example an empty input, the result keeps the zero defaults of
                // a new StatisticsCompilation.
                if (numberOfItems > 0)
                {
                    result.PomodoroCount = totalCount / numberOfItems;
                    // Integer division of ticks truncates, dropping at most one tick per average.
                    result.PomodoroDuration = new TimeSpan(totalDuration.Ticks / numberOfItems);
                }

                return result;
            }
        }

        public void Clear()
        {
            lock (LockRecords)
            {
                // Loading first matters: after a failed load, statisticLoaded stays false and Save
                // skips the write, so the stored history survives Clear.
                this.LoadStatistics();
                this.records.Clear();
                this.Save();
            }
        }

        public Collection<StatisticsCompilation> GetThisLast7DaysStatistics()
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                Collection<StatisticsCompilation> statisticsForThisWeek = new Collection<StatisticsCompilation>();
                // Today plus the six days before it gives seven entries, newest first, counting
                // every record regardless of the incomplete-session setting.
                var currentDate = DateTime.Today;
                for (int i = 0; i <= 6; ++i)
                {
                    StatisticsCompilation compilation = new StatisticsCompilation();
                    compilation.Title = DateTimeUtility.ConvertDateToString(currentDate, "M");
                    foreach (var record in this.records)
                    {
                        if (record.Date.Date == currentDate.Date)
                        {
                            this.AddRecordToCompilation(record, compilation);
                        }
                    }
                    currentDate = currentDate.AddDays(-1);
                    statisticsForThisWeek.Add(compilation);
                }

                return statisticsForThisWeek;
            }
        }

        public Collection<StatisticsCompilation> GetThisLast6MonthsStatistics()
        {
            lock (LockRecords)
            {
                this.LoadStatistics();
                Collection<StatisticsCompilation> statisticsForLast6Months = new Collection<StatisticsCompilation>();
                // Starts on the first day of the current month, so AddMonths(-1) never has to
                // clamp a day. The loop yields the current month and five earlier ones, newest
                // first.
                var currentDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                for (int i = 0; i <= 5; ++i)
                {
                    StatisticsCompilation compilation = new StatisticsCompilation();
                    compilation.Title = DateTimeUtility.ConvertDateToString(currentDate, "MMMM");
                    foreach (var record in this.records)
                    {
                        // Compares year as well as month, so the same month of an earlier year is
                        // not mixed in.
                        if (record.Date.Year == currentDate.Year && record.Date.Month == currentDate.Month)
                        {
                            this.AddRecordToCompilation(record, compilation);
                        }
                    }
                    currentDate = currentDate.AddMonths(-1);
                    statisticsForLast6Months.Add(compilation);
                }

                return statisticsForLast6Months;
            }
        }

        public Collection<StatisticsCompilation> GetAllTimeStatistics()
        {
            lock (LockRecords)
            {
                this.LoadStatistics();

                // Returned as a one-element collection, presumably so it fits the same list shape
                // as the per-day and per-month results.
                Collection<StatisticsCompilation> compilation = new Collection<StatisticsCompilation>();
                StatisticsCompilation allTimeCompilation = new StatisticsCompilation();
                allTimeCompilation.Title = Application.Context.Resources.GetString(Resource.String.title_all);
                foreach (var record in this.records)
                {

                    this.AddRecordToCompilation(record, allTimeCompilation);
                }

                compilation.Add(allTimeCompilation);
                return compilation;
            }
        }

        /// <summary>
        /// Returns the Monday of the current week. DayOfWeek counts Sunday as 0, so Wednesday (3)
        /// gives diff 2, and Sunday gives -1, raised to 6, stepping back to the previous Monday.
        /// </summary>
        public static DateTime StartOfWeek()
        {
            var currentDate = DateTime.Now.Date;

            int diff = (int)currentDate.DayOfWeek - 1;
            if (diff < 0)
            {
                diff += 7;
            }
 
            return currentDate.AddDays(-1 * diff).Date;
        }

        /// <summary>
        /// Completed pomodoros feed PomodoroCount and PomodoroDuration, incomplete ones go into the
        /// separate incomplete totals, and any record that is not a pomodoro counts as a break
        /// whether or not it was completed.
        /// </summary>
        private void AddRecordToCompilation(StatisticRecord record, StatisticsCompilation compilation)
        {
            if (record.IsPomodoro)
            {
                if (record.Completed)
                {
                    compilation.PomodoroCount++;
                    compilation.PomodoroDuration = compilation.PomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                }
                else
                {
                    compilation.IncompletePomodoroCount++;
                    compilation.IncompletePomodoroDuration = compilation.IncompletePomodoroDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
                }
            }
            else
            {
                compilation.BreakCount++;
                compilation.BreakDuration = compilation.BreakDuration.Add(new TimeSpan(0, 0, record.NumberOfSeconds));
            }
        }
    }
}
