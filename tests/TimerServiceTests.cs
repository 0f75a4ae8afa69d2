/*
 * Exercises the Pomodoro timer service end to end on the simulated Device, by tapping the app's
 * buttons and sending intents through the inherited Tap, Send and Set helpers, then checking timer
 * state, stored preferences, statistic records, notifications, alarms, wake locks and widgets. The
 * static helpers read that state back, and Short keeps every session to a minute or two. Fire
 * stands in for the alarm manager by sending the earliest matching pending alarm, and Until polls
 * for tick-driven changes so tests can wait on the service's own timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using Autofac;
using Droid.PomodoroTimer.Services;
using Shared.PomodoroTimer;
using Xunit;
using S = Droid.PomodoroTimer.Services.PomodoroTimerService;

namespace Droid.PomodoroTimer.Tests
{
    public class TimerServiceTests : AppTest
    {
        /// <summary>
        /// Resolves StatisticService from the container on every read, so each access sees the
        /// records written so far.
        /// </summary>
        static Collection<StatisticRecord> Stats => IoCService.Container.Resolve<StatisticService>().GetAllStatistics();

        /// <summary>
        /// Read as a string with "0" as the default when nothing is stored; tests compare it
        /// against strings.
        /// </summary>
        static string Count => ServicesRepository.ConfigurationService.LoadConfiguration("CurrentNumberOfPomodoro", "0");

        /// <summary>
        /// Parsed with the invariant culture, the same culture the tests use when they write
        /// PauseAt.
        /// </summary>
        static DateTime StopAt => DateTime.Parse(ServicesRepository.ConfigurationService.LoadConfiguration(S.prefs_ShouldStopAt, ""), CultureInfo.InvariantCulture);

        static string Text(string id) => Find<TextView>(id).Text;

        static bool Shown(string id) => Find<View>(id).Visibility == ViewStates.Visible;

        /// <summary>
        /// Tests use id 12345 for the running-session notification, 12346 for the completion
        /// notification and 12347 for the watch message.
        /// </summary>
        static string Note(int id) => Device.Notifications[id].ContentTitle + " - " + Device.Notifications[id].ContentText;

        /// <summary>
        /// Session-completion alarms are the ones whose intent carries SessionCompletedAction as
        /// its Action extra.
        /// </summary>
        static bool Completion(PendingAlarm a) => a.Intent.Extras?.GetString("Action") == S.SessionCompletedAction;

        /// <summary>
        /// Alarms with no Action extra, or with no extras at all, are the ones used for the
        /// almost-completed warning and after a completion.
        /// </summary>
        static bool Receiver(PendingAlarm a) => a.Intent.Extras?.GetString("Action") == null;

        /// <summary>
        /// One-minute work and break sessions and a two-minute long break, with a long break due
        /// after two pomodoros, keep the expected numbers small.
        /// </summary>
        static void Short()
        {
            Set("PomodoroDuration", "1");
            Set("BreakDuration", "1");
            Set("LongBreakDuration", "2");
            Set("NumberOfPomodoroBeforeLongBreak", "2");
        }

        // As the alarm manager does when the alarm is due.
        static void Fire(Func<PendingAlarm, bool> which)
        {
            // Takes the earliest due match; First throws when nothing matches, which fails the
            // test.
            var alarm = Device.Alarms.Where(which).OrderBy(a => a.Due).First();
            // Sends under Device.UiLock, the lock the tests also take around the notification
            // delete intent.
            lock (Device.UiLock)
            {
                alarm.Operation.Send();
            }
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, then asserts once more so that a timeout fails on the
        /// final state.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void StartCountsDownTheWorkSession()
        {
            Short();
            Tap("startButton");
            Assert.True(Timer.InProgress && Timer.IsInPomodoro);
            Assert.Equal("Work - 1:00 left", Note(12345));
            Assert.Equal(2, Device.HeldWakeLocks);
            Assert.Equal(InterruptionFilter.Priority, Device.InterruptionFilter);
            Assert.All(Device.Widgets.Values, w => Assert.Equal("Work", w.Texts[Device.Id("widgetStatusTextView")]));
            Assert.Contains(Device.Alarms, Completion);
            // Waits until at least about three seconds have ticked and the notification has moved
            // to "0:5x".
            Until(() => int.Parse(Text("secondsTextView")) <= 57 && Note(12345).StartsWith("Work - 0:5"));
            Assert.Equal("0", Text("minutesTextView"));
            // A bar that counts time left is at about 95 after 3 of 60 seconds, inside 80 to 97.
            Assert.InRange(Find<ProgressBar>("timerProgressBar").Progress, 80, 97);
        }

        [Fact]
        public void ResumePushesTheEndBackByThePause()
        {
            Short();
            Tap("startButton");
            var end = StopAt;
            Tap("pauseButton");
            Assert.True(Timer.IsPaused && !Timer.InProgress);
            Assert.StartsWith("Paused - ", Note(12345));
            Assert.InRange(ServicesRepository.ConfigurationService.LoadConfiguration(S.prefs_TimeLeftInSec, 0), 58, 60);
            Assert.Empty(Device.Alarms);
            Assert.True(Shown("resumeButton"));
            // Back-dating the pause by ten minutes means resuming must push StopAt about 600 s
            // later, checked with a one-second margin.
            Set(S.prefs_PauseAt, DateTime.Now.AddMinutes(-10).ToString(CultureInfo.InvariantCulture));
            Tap("resumeButton");
            Assert.InRange((StopAt - end).TotalSeconds, 599, 601);
            Assert.True(Timer.InProgress && !Timer.IsPaused);
            Assert.StartsWith("Work - ", Note(12345));
            // The completion alarm is re-armed at the moved end time.
            Assert.InRange((Device.Alarms.Single(Completion).Due - end).TotalSeconds, 598, 602);
            Tap("pauseButton");
            // With an unparseable pause time, resume leaves the timer stopped and schedules no
            // alarm.
            Set(S.prefs_PauseAt, "garbled");
            Tap("resumeButton");
            Assert.False(Timer.InProgress || Timer.IsPaused);
            Assert.Empty(Device.Alarms);
        }

        [Fact]
        public void PlusOneMovesTheEndAndTheRecordedTime()
        {
            Short();
            Tap("startButton");
            var end = StopAt;
            Tap("plusOneButton");
            Assert.Equal(end.AddMinutes(1), StopAt);
            // 60 s for the session plus the added 60 s gives 120.
            Assert.Equal(120, ServicesRepository.ConfigurationService.LoadConfiguration(S.prefs_TimeToRecordInSec, 0));
            // Roughly 119 of 120 seconds remain, so progress stays near 100.
            Assert.InRange(Timer.GetTimeProgress(), 97, 100);
            Assert.Equal("1", Text("minutesTextView"));
            Assert.InRange((Device.Alarms.Single(Completion).Due - DateTime.Now).TotalSeconds, 110, 120);
            Fire(Completion);
            // Completion records the extended 120 s, not the original 60.
            Assert.Equal(120, Stats.Single().NumberOfSeconds);
        }

        [Fact]
        public void SentStopRecordsTheElapsedTimeAndResets()
        {
            Short();
            // Starting from 1 shows that the stop resets the count to 0.
            Set("CurrentNumberOfPomodoro", "1");
            Tap("startButton");
            // Interruption is switched on for about three seconds and then off, which bounds the
            // recorded interruption to 1 to 3 s and the total to 3 to 5 s.
            Tap("interruptionButton");
            Until(() => Timer.Counter.TotalSeconds <= 57);
            Tap("interruptionButton");
            Send(S.StopAction);
            var record = Stats.Single();
            Assert.True(record.IsPomodoro && !record.Completed);
            Assert.InRange(record.NumberOfSeconds, 3, 5);
            Assert.InRange(record.InteruptionTime, 1, 3);
            Assert.False(Timer.InProgress || Timer.IsPaused);
            Assert.Empty(Device.Notifications);
            Assert.Empty(Device.Alarms);
            Assert.Equal(InterruptionFilter.All, Device.InterruptionFilter);
            Assert.Equal("0", Count);
            // After the stop, the display is reset to the full one-minute work length.
            Assert.Equal("1:00", Text("minutesTextView") + ":" + Text("secondsTextView"));
            Assert.True(Shown("startButton") && !Shown("stopButton"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CompletionRecordsNotifiesAndShowsTheBreak(bool wakeUp)
        {
            Short();
            Set("WakeUpScreen", wakeUp ? "true" : "false");
            Tap("startButton");
            if (wakeUp)
            {
                // Another app in front makes the wake-up path bring MainActivity2 back; without
                // wake-up, the app simply stays on MainActivity2.
                Device.BringToForeground("com.other.app");
            }
            Fire(Completion);
            var record = Stats.Single();
            Assert.True(record.IsPomodoro && record.Completed);
            Assert.Equal(60, record.NumberOfSeconds);
            Assert.Equal("Work session completed - Time for a break", Note(12346));
            // The running-session notification is replaced by the completion notification.
            Assert.False(Device.Notifications.ContainsKey(12345));
            Assert.Equal("1", Count);
            Assert.False(Timer.InProgress);
            Assert.IsType<MainActivity2>(Screen);
            Assert.True(Shown("breakButton") && !Shown("pauseButton"));
        }

        [Fact]
        public void ContinuousModeRunsBreaksThenTheLongBreak()
        {
            Short();
            Set("ContinuousMode", "true");
            Tap("startButton");
            // In continuous mode each completion starts the next session itself: work, break,
            // work, then long break.
            Fire(Completion);
            Assert.True(Timer.IsInBreak && Timer.InProgress);
            Assert.Equal("Break - 1:00 left", Note(12345));
            Fire(Completion);
            Assert.True(Timer.IsInPomodoro && Timer.InProgress);
            Fire(Completion);
            Assert.True(Timer.IsInLongBreak && Timer.InProgress);
            Assert.Equal("Long break - 2:00 left", Note(12345));
            // Starting the long break after two pomodoros resets the count.
            Assert.Equal("0", Count);
            // Only the two work sessions match; the middle record is the break.
            Assert.Equal(new[] { true, false, true }, Stats.Reverse().Select(r => r.IsPomodoro && r.Completed && r.NumberOfSeconds == 60));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RestartRebuildsTheSessionFromPreferences(bool paused)
        {
            Short();
            Tap("startButton");
            // The added minute makes a 120 s session, which the rebuilt instance must restore from
            // preferences.
            Tap("plusOneButton");
            if (paused)
            {
                Tap("pauseButton");
            }
            var old = Timer;
            Device.RestartService(typeof(S));
            // The old instance's process died: its ticker goes with it.
            ((System.Timers.Timer)typeof(S).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(old)).Stop();
            Assert.True(Timer.IsInPomodoro);
            Assert.Equal(paused, Timer.IsPaused);
            Assert.Equal(!paused, Timer.InProgress);
            // About 120 s remain, minus the few seconds since the start.
            Assert.InRange(Timer.Counter.TotalSeconds, 116, 120);
            Assert.InRange(Timer.GetTimeProgress(), 95, 100);
            Send(S.StopAction);
            // The record holds only the time actually elapsed, not the added minute.
            Assert.InRange(Stats.Single().NumberOfSeconds, 0, 4);
        }

        [Fact]
        public void SentIntentsFromWatchAndNotifications()
        {
            Short();
            // Before the purchase, the watch request starts nothing and posts the go-pro message
            // instead.
            Send("WearPOMODORO");
            Assert.False(Timer.InProgress);
            Assert.Equal(Application.Context.Resources.GetString(Resource.String.MessageWearSupportGoPro), Device.Notifications[12347].ContentText);
            ServicesRepository.TaskManager.AddTask("Reading");
            var task = ServicesRepository.TaskManager.RetrieveTasks().Single();
            Send(S.PomodoroSwitchTaskAction, "TaskId", task.Id);
            Assert.Same(task, ServicesRepository.TaskManager.RetrieveCurrentTask());
            // Once the purchase is marked, the same watch request starts a work session.
            Billing.Store.MarkPurchased("donation");
            Send("WearPOMODORO");
            Assert.True(Timer.InProgress && Timer.IsInPomodoro);
            Send(S.SessionCompletedAction);
            // The record is tagged with the task that was switched to before the session.
            Assert.Equal(task.Id, Stats.Single().TaskId);
            // Completion schedules an alarm without an Action extra; deleting the completion
            // notification cancels it.
            Assert.Contains(Device.Alarms, Receiver);
            lock (Device.UiLock)
            {
                Device.Notifications[12346].DeleteIntent.Send();
            }
            Assert.DoesNotContain(Device.Alarms, Receiver);
        }

        [Fact]
        public void FocusAidsTickWarnAndBlockApps()
        {
            Short();
            // A two-minute work session puts the almost-completed alarm about one minute ahead, 55
            // to 60 s.
            Set("PomodoroDuration", "2");
            Set("TickingSound", "true");
            Set("WorkSessionAlmostCompleted", "true");
            Set("BlockedApplicationEnabled", "true");
            Set("BlockedApplicationList", "[\"com.other.app\"]");
            Tap("startButton");
            var almost = Device.Alarms.Where(Receiver).OrderBy(a => a.Due).First();
            Assert.InRange((almost.Due - DateTime.Now).TotalSeconds, 55, 60);
            Fire(a => a == almost);
            // Firing the warning alarm vibrates exactly once.
            Assert.Equal(1, Device.Vibrations);
            Device.BringToForeground("com.other.app");
            // Opening a blocked app during work brings MainActivity2 back to the screen.
            Until(() => Screen != null);
            Assert.IsType<MainActivity2>(Screen);
            Assert.InRange(Device.SoundsPlayed, 1, 8);
        }

        [Theory]
        [InlineData("1", "true", false, "1")]
        [InlineData("2", "true", true, "0")]
        [InlineData("3", "true", false, "3")]
        [InlineData("2", "false", false, "0")]
        public void BreakIsLongExactlyAtTheCount(string count, string enabled, bool longBreak, string countAfter)
        {
            // The rows show that a long break starts only when the count equals 2 and long breaks
            // are enabled. Starting it resets the count to 0, as does any break started at count
            // 2, while counts 1 and 3 are left unchanged.
            Short();
            Set("CurrentNumberOfPomodoro", count);
            Set("LongBreakEnabled", enabled);
            Send(S.BreakAction);
            Assert.Equal(longBreak, Timer.IsInLongBreak);
            Assert.Equal(!longBreak, Timer.IsInBreak);
            Assert.Equal(countAfter, Count);
        }

        [Theory]
        [InlineData(S.PomodoroAction, false, S.SkipAction, "Break", "1")]
        [InlineData(S.BreakAction, true, S.SkipAction, "Work", "0")]
        [InlineData(S.PomodoroAction, true, S.StopAction, "", "0")]
        public void SkipAndStopRecordTheElapsedTimeWithAddedMinutes(string start, bool pause, string end, string next, string countAfter)
        {
            Short();
            Send(start);
            Send(S.PlusOneAction);
            if (pause)
            {
                Send(S.PauseAction);
            }
            // Sending PlusOne and Pause still leaves the ended session's lock in place here.
            var locks = Device.HeldWakeLocks;
            Send(end);
            // The sent intent holds one more lock for a minute; the ended session's lock is released.
            Assert.Equal(locks + (next == "" ? 0 : 1), Device.HeldWakeLocks);
            var record = Stats.Single();
            Assert.False(record.Completed);
            Assert.Equal(start == S.PomodoroAction, record.IsPomodoro);
            // Skip and stop record the elapsed 0 to 2 s, not the added minute.
            Assert.InRange(record.NumberOfSeconds, 0, 2);
            // Maps the timer state to a label: "" when stopped, otherwise the kind of session that
            // followed.
            Assert.Equal(next, !Timer.InProgress ? "" : Timer.IsInBreak ? "Break" : Timer.IsInPomodoro ? "Work" : "?");
            Assert.False(Timer.IsPaused);
            // Skipping work counts a pomodoro; skipping a break or stopping does not.
            Assert.Equal(countAfter, Count);
        }
    }
}
