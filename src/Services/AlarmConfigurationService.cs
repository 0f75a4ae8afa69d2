/*
 * Schedules and cancels exact wake-up alarms, each counted in milliseconds from now. The completed
 * alarm starts PomodoroTimerService with the session-completed action. The almost-completed and
 * already-completed alarms broadcast to AlarmReceiver, which only vibrates. CancelAlarm clears the
 * first two together; the already-completed alarm is cleared only by its own method.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Each alarm has its own request code, so setting or cancelling one leaves the others.
    /// </summary>
    public static class AlarmConfigurationService
    {
        private const int CompletedRequestCode = 1;
        private const int AlmostCompletedRequestCode = 2;
        private const int AlreadyCompletedRequestCode = 3;

        public static void SetCompletedAlarm(Context context, long ms)
        {
            SetAlarm(context, CompletedIntent(context), ms);
        }

        public static void SetAlmostCompletedAlarm(Context context, long ms)
        {
            SetAlarm(context, ReceiverIntent(context, AlmostCompletedRequestCode), ms);
        }

        public static void SetSessionAlreadyCompletedAlarm(Context context, long ms)
        {
            SetAlarm(context, ReceiverIntent(context, AlreadyCompletedRequestCode), ms);
        }

        public static void CancelAlarm(Context context)
        {
            GetAlarmManager(context).Cancel(CompletedIntent(context));
            GetAlarmManager(context).Cancel(ReceiverIntent(context, AlmostCompletedRequestCode));
        }

        public static void CancelSessionAlreadyCompletedAlarm(Context context)
        {
            GetAlarmManager(context).Cancel(ReceiverIntent(context, AlreadyCompletedRequestCode));
        }

        private static PendingIntent CompletedIntent(Context context)
        {
            var intent = new Intent(context, typeof(PomodoroTimerService));
            intent.PutExtra("Action", PomodoroTimerService.SessionCompletedAction);
            // UpdateCurrent reuses the PendingIntent for the same request code. Setting an alarm
            // again therefore replaces the earlier one instead of adding a second.
            return PendingIntent.GetService(context, CompletedRequestCode, intent, PendingIntentFlags.UpdateCurrent);
        }

        private static PendingIntent ReceiverIntent(Context context, int requestCode)
        {
            return PendingIntent.GetBroadcast(context, requestCode, new Intent(context, typeof(AlarmReceiver)), PendingIntentFlags.UpdateCurrent);
        }

        private static void SetAlarm(Context context, PendingIntent pendingIntent, long ms)
        {
            // ms counts from now on the time-since-boot clock, which ignores wall-clock changes. A
            // value of 1500000 fires 25 minutes later and wakes the device.
            GetAlarmManager(context).SetExact(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + ms, pendingIntent);
        }

        private static AlarmManager GetAlarmManager(Context context)
        {
            return (AlarmManager)context.GetSystemService(Context.AlarmService);
        }
    }

    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Every broadcast that arrives here vibrates, whichever request code sent it.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            ServicesRepository.VibrationService.Vibrate();
        }
    }
}
