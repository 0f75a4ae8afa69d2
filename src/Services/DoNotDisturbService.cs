/*
 * Turning on sets the priority-only interruption filter, and turning off restores the
 * all-interruptions filter, both through the system NotificationManager. Neither method returns a
 * result or raises an error. Callers therefore cannot tell whether the filter actually changed.
 */
using Android.App;
using Android.Content;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Changes the interruption filter only when the user granted notification policy access.
    /// </summary>
    public static class DoNotDisturbService
    {
        public static void TurnOnDoNotDisturbMode(Context context)
        {
            SetInterruptionFilter(context, InterruptionFilter.Priority);
        }

        public static void TurnOffDoNotDisturbMode(Context context)
        {
            SetInterruptionFilter(context, InterruptionFilter.All);
        }

        private static void SetInterruptionFilter(Context context, InterruptionFilter filter)
        {
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            if (notificationManager.IsNotificationPolicyAccessGranted)
            {
                notificationManager.SetInterruptionFilter(filter);
            }
        }
    }
}
