/*
 * Checks the main timer screen by reading its state as text, each read taken under Device.UiLock
 * through Ui. Shown lists the visible buttons in the fixed Buttons order, Indicator the visible
 * work or break label, Counters the minutes:seconds text, and Progress the bar value. Tests change
 * settings with Set or the configuration service, tap buttons or Send service actions such as
 * session completed or pause, then compare those strings. Restart and LeaveAndReturn show that the
 * screen is rebuilt from saved timer state, not only from live views.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using Droid.PomodoroTimer.Services;
using Shared.PomodoroTimer;
using Xunit;

namespace Droid.PomodoroTimer.Tests
{
    public class MainScreenTests : AppTest
    {
        /// <summary>
        /// The button set while a work session runs, written in Buttons order because Shown joins
        /// in that order.
        /// </summary>
        const string Running = "stop pause skip plusOne interruption";

        static readonly string[] Buttons = { "start", "break", "longBreak", "stop", "pause", "resume", "skip", "plusOne", "interruption" };

        /// <summary>
        /// Views are found by appending Button to each name, so these names must match the layout
        /// ids.
        /// </summary>
        static string Shown => Ui(() => string.Join(" ", Buttons.Where(b => Find<View>(b + "Button").Visibility == ViewStates.Visible)));

        static string Indicator => Ui(() => string.Join(" ", new[] { "work", "break" }.Where(i => Find<View>(i + "IndicatorTextView").Visibility == ViewStates.Visible)));

        static string Counters => Ui(() => Find<TextView>("minutesTextView").Text + ":" + Find<TextView>("secondsTextView").Text);

        static int Progress => Ui(() => Find<ProgressBar>("timerProgressBar").Progress);

        static T Ui<T>(Func<T> read)
        {
            lock (Device.UiLock)
            {
                return read();
            }
        }

        // The user leaves the app and comes back to the screen.
        static void LeaveAndReturn()
        {
            var package = Application.Context.PackageName;
            Device.Home();
            Device.BringToForeground(package);
        }

        [Fact]
        public void IdleShowsTheWorkMinutes()
        {
            Assert.Equal("25:00", Counters);
            Assert.Equal("start break", Shown);
            Set("PomodoroDuration", "7");
            Restart();
            Assert.Equal("7:00", Counters);
            Assert.Equal("start break", Shown);
            Assert.Equal(0, Progress);
        }

        [Fact]
        public void RunningWorkFollowsTheClockAndHoldsWhenPaused()
        {
            Assert.Equal("work", Indicator);
            Tap("startButton");
            Assert.Equal(Running, Shown);
            Assert.Equal("work", Indicator);
            Assert.StartsWith("24:", Counters);
            // Right after start almost nothing has elapsed, so the bar showing the share left is
            // at 99 or 100.
            Assert.InRange(Progress, 99, 100);
            var before = Counters;
            Thread.Sleep(2100);
            Assert.NotEqual(before, Counters);

            Tap("pauseButton");
            Assert.True(Timer.IsPaused);
            Assert.Equal("stop resume skip plusOne interruption", Shown);
            var paused = Counters;
            // The paused counters must not move while waiting, nor across leaving and returning to
            // the app.
            Thread.Sleep(1100);
            LeaveAndReturn();
            Assert.Equal(paused, Counters);

            Tap("resumeButton");
            Assert.True(Timer.InProgress);
            Assert.Equal(Running, Shown);
            // Plus one adds a minute, taking the 24-something counter back to 25.
            Tap("plusOneButton");
            Assert.StartsWith("25:", Counters);
            Tap("skipButton");
            Assert.True(Timer.IsInBreak);
            Assert.Equal("break", Indicator);
            Tap("stopButton");
            Assert.Equal("start break", Shown);
        }

        // The count is compared as text with the setting: "04" never matches.
        [Theory]
        [InlineData("4", "0", "break", "3:00")]
        [InlineData("4", "3", "longBreak", "9:00")]
        [InlineData("04", "3", "break", "3:00")]
        public void WorkEndedOffersTheBreakDue(string before, string count, string button, string counters)
        {
            // With 4 pomodoros before a long break, a saved count of 3 offers longBreak at 9:00,
            // while a count of 0 offers break at 3:00.
            Set("NumberOfPomodoroBeforeLongBreak", before);
            Set("BreakDuration", "3");
            Set("LongBreakDuration", "9");
            ServicesRepository.ConfigurationService.SaveConfiguration("CurrentNumberOfPomodoro", count);
            Tap("startButton");
            Send(PomodoroTimerService.SessionCompletedAction);
            Assert.Equal(button + " stop skip", Shown);
            Assert.Equal(counters, Counters);
            Assert.Equal(0, Progress);
        }

        [Fact]
        public void BreakEndedOffersWork()
        {
            Set("PomodoroDuration", "7");
            Tap("breakButton");
            // During a break the interruption button is absent; when the break ends, start is
            // offered with the work length, 7:00 here, restored.
            Assert.Equal("stop pause skip plusOne", Shown);
            Send(PomodoroTimerService.SessionCompletedAction);
            Assert.Equal("start stop", Shown);
            Assert.Equal("7:00", Counters);
        }

        [Fact]
        public void InterruptionTimeIsRecordedWithTheSession()
        {
            Tap("startButton");
            Tap("interruptionButton");
            // About one second passes between the two interruption taps, and the further 2 s wait
            // must not count, so the recorded interruption time lies between 1 and 2 s.
            Thread.Sleep(1100);
            Tap("interruptionButton");
            Thread.Sleep(2000);
            Send(PomodoroTimerService.SessionCompletedAction);
            var record = ServicesRepository.StatisticService.GetAllStatistics().Single();
            Assert.True(record.IsPomodoro && record.Completed);
            Assert.InRange(record.InteruptionTime, 1, 2);
        }

        // As after the app restarted on a paused session: counters and progress come from the saved seconds.
        [Theory]
        [InlineData("PomodoroStarted", "stop resume skip plusOne interruption")]
        [InlineData("LongBreakStarted", "stop resume skip plusOne")]
        public void PausedProgressIsTheSavedShareLeft(string session, string shown)
        {
            // 90 of 360 seconds left gives 1:30 and 90/360 = 25 percent progress; interruption is
            // offered only for a pomodoro, not for a long break.
            var configuration = ServicesRepository.ConfigurationService;
            configuration.SaveConfiguration(session, true);
            configuration.SaveConfiguration(PomodoroTimerService.prefs_IsPomodoroPaused, true);
            configuration.SaveConfiguration(PomodoroTimerService.prefs_TimeLeftInSec, 90);
            configuration.SaveConfiguration(PomodoroTimerService.prefs_TimeToRecordInSec, 360);
            Restart();
            Assert.Equal("1:30", Counters);
            Assert.Equal(25, Progress);
            Assert.Equal(shown, Shown);
        }

        [Theory]
        [InlineData("PauseHack", "false", "stop skip plusOne interruption", "stop skip plusOne interruption")]
        [InlineData("PlusOneHack", "false", "stop pause skip interruption", "stop resume skip interruption")]
        [InlineData("SkipHack", false, "stop pause plusOne interruption", "stop resume plusOne interruption")]
        [InlineData("InterruptionEnabled", false, "stop pause skip plusOne", "stop resume skip plusOne")]
        public void ConfigurationHidesItsButtons(string key, object value, string running, string paused)
        {
            // The InlineData value picks the overload: a string is saved as text and a bool as a
            // boolean.
            if (value is bool flag)
            {
                ServicesRepository.ConfigurationService.SaveConfiguration(key, flag);
            }
            else
            {
                ServicesRepository.ConfigurationService.SaveConfiguration(key, (string)value);
            }
            // Each switched-off key hides its button both while running and after PauseAction;
            // with pause hidden, the paused set also lacks resume.
            Tap("startButton");
            Assert.Equal(running, Shown);
            Send(PomodoroTimerService.PauseAction);
            Assert.Equal(paused, Shown);
        }
    }
}
