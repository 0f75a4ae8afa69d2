/*
 * Builds and posts the app's notifications with NotificationCompat builders on the
 * "timernotification" channel. The timer notification is ongoing, and its title follows the
 * paused, work or break state. Completed and custom notifications clear when tapped. The completed
 * one also sends NotificationClearedByUserAction to the timer service when it is dismissed. Each
 * kind is posted under a fixed id, so a new one replaces the last of the same kind.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Posts the timer (12345), session completed (12346) and custom (12347) notifications; each
    /// opens the main screen when tapped.
    /// </summary>
    public class NotificationService
    {
        public void ShowTimerNotification(bool isInPomodoro, bool isPaused, TimeSpan counter)
        {
            // Paused wins over every other state, and only a running break reads the long-break
            // flag. A paused break therefore still shows the paused title.
            int title;
            if (isPaused)
            {
                title = Resource.String.notificationPaused;
            }
            else if (isInPomodoro)
            {
                title = Resource.String.notificationWork;
            }
            else if (ServicesRepository.ConfigurationService.LoadConfiguration(PomodoroTimerService.prefs_IsLongBreakStarted, false))
            {
                title = Resource.String.notificationLongBreak;
            }
            else
            {
                title = Resource.String.notificationBreak;
            }
            // Minutes are the whole TotalMinutes and seconds are padded to two digits. 25 min 5 s
            // shows "25:05", and 70 min 3 s shows "70:03" instead of wrapping into hours.
            var time = string.Format("{0}:{1:D2}", (int)counter.TotalMinutes, counter.Seconds);
            var text = string.Format(GetString(Resource.String.notificationTimeLeft), time);
            Notify(12345, CreateBuilder(GetString(title), text).SetOngoing(true));
        }

        public void ShowPauseNotification(bool isInPomodoro, TimeSpan counter)
        {
            // Pause and resume differ only in the paused flag. Both reuse the timer id, replacing
            // the current timer notification.
            this.ShowTimerNotification(isInPomodoro, true, counter);
        }

        public void ShowResumeNotification(bool isInPomodoro, TimeSpan counter)
        {
            this.ShowTimerNotification(isInPomodoro, false, counter);
        }

        public void ShowWorkSessionCompletedNotification(bool isTimeForLongBreak)
        {
            ShowCompletedNotification(Resource.String.workSessionCompleted, isTimeForLongBreak ? Resource.String.timeForALongBreak : Resource.String.timeForABreak);
        }

        public void ShowBreakSessionCompletedNotification()
        {
            ShowCompletedNotification(Resource.String.breakSessionCompleted, Resource.String.backToWork);
        }

        public void ShowCustomNotification(string text)
        {
            // A null title leaves just the text on the notification.
            Notify(12347, CreateBuilder(null, text).SetAutoCancel(true));
        }

        /// <summary>
        /// Clearing it tells the timer service, which then cancels the already-completed alarm.
        /// </summary>
        private static void ShowCompletedNotification(int title, int text)
        {
            var context = Application.Context;
            var intent = new Intent(context, typeof(PomodoroTimerService));
            intent.PutExtra("Action", PomodoroTimerService.NotificationClearedByUserAction);
            // Request code 12346 keeps this PendingIntent separate from the completed alarm's,
            // which targets the same service with code 1.
            var deleteIntent = PendingIntent.GetService(context, 12346, intent, PendingIntentFlags.UpdateCurrent);
            Notify(12346, CreateBuilder(GetString(title), GetString(text)).SetAutoCancel(true).SetDeleteIntent(deleteIntent));
        }

        private static NotificationCompat.Builder CreateBuilder(string title, string text)
        {
            var context = Application.Context;
            // Every notification uses request code 0 for its tap intent, so they all share one
            // PendingIntent that opens MainActivity2.
            var contentIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(MainActivity2)), PendingIntentFlags.UpdateCurrent);
            return new NotificationCompat.Builder(context, "timernotification")
                .SetContentTitle(title)
                .SetContentText(text)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetColor(ThemeManager.AccentColor)
                .SetContentIntent(contentIntent);
        }

        private static void Notify(int id, NotificationCompat.Builder builder)
        {
            var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(id, builder.Build());
        }

        private static string GetString(int id)
        {
            return Application.Context.Resources.GetString(id);
        }
    }
}
