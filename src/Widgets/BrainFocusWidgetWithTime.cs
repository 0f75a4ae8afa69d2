/*
 * Updates the timed widget: the shared status line plus the minutes left. These come from the
 * saved stop time while running, or from the saved remaining seconds while paused.
 */
using System;
using System.Globalization;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Droid.PomodoroTimer;
using Shared.PomodoroTimer;

namespace PomodoroTimer
{
    /// <summary>
    /// Shows the state of the timer and the minutes left, empty while idle.
    /// </summary>
    public class BrainFocusWidgetWithTime : AppWidgetProvider
    {
        public static void PushWidgetUpdate(Context context)
        {
            var configuration = ServicesRepository.ConfigurationService;
            var minutesLeft = string.Empty;
            if (configuration.LoadConfiguration("InProgress", false))
            {
                // A missing or unparseable stop time leaves the minutes text empty. Parsing uses
                // the invariant culture, so the stop time must be saved in that format.
                if (DateTime.TryParse(configuration.LoadConfiguration("PomodoroShouldStopAt", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime shouldStopAt))
                {
                    // Minutes are truncated and floored at 0: with 4 min 59 s left it shows "4",
                    // and a passed stop time shows "0".
                    minutesLeft = Math.Max(0, (int)(shouldStopAt - DateTime.Now).TotalMinutes).ToString();
                }
            }
            else if (configuration.LoadConfiguration("PomodoroPaused", false))
            {
                // Integer division: 119 seconds shows "1".
                minutesLeft = (configuration.LoadConfiguration("prefs_TimeLeftInSec", 0) / 60).ToString();
            }

            var remoteViews = new RemoteViews(context.PackageName, Resource.Layout.WidgetWithTime);
            remoteViews.SetTextViewText(Resource.Id.widgetStatusTextView, BrainFocusWidget.GetStatus(context));
            remoteViews.SetTextViewText(Resource.Id.widgetTimeTextView, minutesLeft);
            AppWidgetManager.GetInstance(context).UpdateAppWidget(new ComponentName(context, Java.Lang.Class.FromType(typeof(BrainFocusWidgetWithTime))), remoteViews);
        }
    }
}
