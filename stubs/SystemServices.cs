// Stand-in for Android's system services and what they hand out (notifications, pending intents, alarms, power,
// vibrator, usage stats, connectivity, media player, app widgets): plain .NET recording their state in Device.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public int Icon { get; internal set; }
        public int Color { get; internal set; }
        public bool Ongoing { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public PendingIntent DeleteIntent { get; internal set; }

        internal Notification Copy() => (Notification)MemberwiseClone();
    }

    public enum InterruptionFilter { All = 1, Priority = 2 }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Device.Notify(id, notification);
        public void Cancel(int id) => Device.CancelNotification(id);
        public void CancelAll() => Device.CancelAllNotifications();
        public bool IsNotificationPolicyAccessGranted => Device.NotificationPolicyAccessGranted;

        public void SetInterruptionFilter(InterruptionFilter interruptionFilter)
        {
            if (!Device.NotificationPolicyAccessGranted)
            {
                throw new System.Security.SecurityException("Notification policy access denied");
            }
            Device.InterruptionFilter = interruptionFilter;
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    public class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast, Service }

        readonly Kind kind;
        readonly int requestCode;

        PendingIntent(Kind kind, int requestCode, Intent intent)
        {
            this.kind = kind;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// flags and context are ignored; with UpdateCurrent Android refreshes the extras of an
        /// existing matching pending intent, whereas here each call yields a new object carrying
        /// only its own intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activity, requestCode, intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Broadcast, requestCode, intent);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Service, requestCode, intent);

        // The same operation: kind, request code, and the intent's action and class (extras do not count).
        public override bool Equals(object obj) => obj is PendingIntent other && other.kind == kind && other.requestCode == requestCode
            && other.Intent.Action == Intent.Action && other.Intent.Component?.Type == Intent.Component?.Type;

        public override int GetHashCode() => HashCode.Combine(kind, requestCode, Intent.Component?.Type);

        public void Send() => Device.Do(() =>
        {
            if (kind == Kind.Activity)
            {
                Device.StartActivity(Intent);
            }
            else if (kind == Kind.Service)
            {
                Device.StartService(Intent);
            }
            else
            {
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component.Type)).OnReceive(Application.Context, Intent);
            }
        });
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager : Java.Lang.Object
    {
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var now = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup ? SystemClock.ElapsedRealtime() : Java.Lang.JavaSystem.CurrentTimeMillis();
            Device.SetAlarm(Math.Max(0, triggerAtMillis - now), operation);
        }

        public void Cancel(PendingIntent operation) => Device.CancelAlarm(operation);
    }
}

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// The level flags and the tag are ignored.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        // Reference counted, as Android's default.
        public class WakeLock : Java.Lang.Object
        {
            int count;

            public bool IsHeld => Device.Data(() => count > 0);

            public void Acquire() => Device.Data(() =>
            {
                count++;
                Device.HeldLocks.Add(this);
            });

            public void Release() => Device.Data(() =>
            {
                if (count == 0)
                {
                    throw new InvalidOperationException("WakeLock under-locked");
                }
                if (--count == 0)
                {
                    Device.HeldLocks.Remove(this);
                }
            });
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Only counts the call; the duration is ignored.
        /// </summary>
        public void Vibrate(long milliseconds) => Device.Data(() => Device.Vibrations++);
    }
}

namespace Android.App.Usage
{
    public enum UsageEventType { MoveToForeground = 1 }

    public class UsageStatsManager : Java.Lang.Object
    {
        public UsageEvents QueryEvents(long beginTime, long endTime) => new UsageEvents(Device.ForegroundEvents(beginTime, endTime));
    }

    public class UsageEvents : Java.Lang.Object
    {
        readonly Queue<string> events;

        internal UsageEvents(IEnumerable<string> packages)
        {
            events = new Queue<string>(packages);
        }

        public bool HasNextEvent => events.Count > 0;

        public bool GetNextEvent(Event eventOut)
        {
            if (!HasNextEvent)
            {
                return false;
            }
            eventOut.EventType = UsageEventType.MoveToForeground;
            eventOut.PackageName = events.Dequeue();
            return true;
        }

        public class Event : Java.Lang.Object
        {
            public UsageEventType EventType { get; internal set; }
            public string PackageName { get; internal set; }
        }
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        // Null without a network, as on Android.
        public NetworkInfo ActiveNetworkInfo => Device.NetworkConnected ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public bool IsConnected => true;
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        MediaPlayer() { }

        // Null when the raw resource is missing, as Android's Create answers on failure.
        public static MediaPlayer Create(Context context, int resid) =>
            Device.ResourceFile("raw", Device.ResourceName("Raw", resid)) == null ? null : new MediaPlayer();

        /// <summary>
        /// Only counts plays; no sound is decoded or played.
        /// </summary>
        public void Start() => Device.Data(() => Device.SoundsPlayed++);
    }
}

namespace Android.Appwidget
{
    public class AppWidgetManager : Java.Lang.Object
    {
        static readonly AppWidgetManager instance = new();
        public static AppWidgetManager GetInstance(Context context) => instance;
        public void UpdateAppWidget(ComponentName provider, Android.Widget.RemoteViews views) => Device.UpdateWidget(provider.ClassName, views);
    }

    public abstract class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>
        /// Android's AppWidgetProvider routes widget broadcasts to its onUpdate, onDeleted,
        /// onEnabled and onDisabled methods; this one drops every broadcast.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) { }
    }
}
