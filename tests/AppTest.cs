using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Views;
using Droid.PomodoroTimer;
using Droid.PomodoroTimer.Services;
using Xunit;

// The device is one static stand-in, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Droid.PomodoroTimer.Tests
{
    /// <summary>
    /// Starts the app on the stand-in device in a fresh data folder, as Android starts it
    /// (MyApplication, then the launcher screen).
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "pomodoro-test-" + Guid.NewGuid());

        protected AppTest()
        {
            Restart();
        }

        /// <summary>
        /// The app starts anew on the same data, as after its process died.
        /// </summary>
        protected void Restart()
        {
            lock (Device.UiLock)
            {
                Device.Reset(Folder);
                Device.Start(typeof(MyApplication).Assembly);
            }
        }

        protected static Activity Screen => Device.CurrentActivity;

        protected static T Find<T>(string id) where T : View
        {
            return Screen.ContentView.FindViewById<T>(Device.Id(id));
        }

        protected static void Tap(string id)
        {
            lock (Device.UiLock)
            {
                Find<View>(id).PerformClick();
            }
        }

        /// <summary>
        /// An intent to the timer service, as a notification, widget or watch sends it.
        /// </summary>
        protected static void Send(string action, string key = null, string value = null)
        {
            var intent = new Intent(Application.Context, typeof(PomodoroTimerService));
            intent.PutExtra("Action", action);
            if (key != null)
            {
                intent.PutExtra(key, value);
            }
            lock (Device.UiLock)
            {
                Application.Context.StartService(intent);
            }
        }

        /// <summary>
        /// A global setting, stored as the settings screen stores it.
        /// </summary>
        protected static void Set(string key, string value)
        {
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutString(key, value).Apply();
        }

        protected static PomodoroTimerService Timer => (PomodoroTimerService)Device.GetService(typeof(PomodoroTimerService));

        public void Dispose()
        {
            // Stops a running timer, so its ticks don't reach the next test's device.
            if (Timer?.InProgress == true || Timer?.IsPaused == true)
            {
                Send(PomodoroTimerService.StopAction);
            }
            Device.Reset(Folder);
            Directory.Delete(Folder, true);
        }
    }
}
