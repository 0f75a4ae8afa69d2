/*
 * App widget that shows one status line derived from flags the timer saved in the configuration
 * store. PushWidgetUpdate inflates the Widget layout as RemoteViews and hands it to
 * AppWidgetManager. GetStatus is shared with BrainFocusWidgetWithTime.
 */
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Droid.PomodoroTimer;
using Shared.PomodoroTimer;

namespace PomodoroTimer
{
    /// <summary>
    /// Shows the state of the timer as the service saved it.
    /// </summary>
    public class BrainFocusWidget : AppWidgetProvider
    {
        public static void PushWidgetUpdate(Context context)
        {
            var remoteViews = new RemoteViews(context.PackageName, Resource.Layout.Widget);
            remoteViews.SetTextViewText(Resource.Id.widgetStatusTextView, GetStatus(context));
            // A ComponentName for this provider class updates every placed instance of the widget
            // at once.
            AppWidgetManager.GetInstance(context).UpdateAppWidget(new ComponentName(context, Java.Lang.Class.FromType(typeof(BrainFocusWidget))), remoteViews);
        }

        internal static string GetStatus(Context context)
        {
            var configuration = ServicesRepository.ConfigurationService;
            int status;
            // The checks run in order and the first matching flag wins: paused beats everything,
            // then idle, break and long break. Example: InProgress true with both break flags
            // false gives notificationWork.
            if (configuration.LoadConfiguration("PomodoroPaused", false))
            {
                status = Resource.String.notificationPaused;
            }
            else if (!configuration.LoadConfiguration("InProgress", false))
            {
                status = Resource.String.widgetIdle;
            }
            else if (configuration.LoadConfiguration("BreakStarted", false))
            {
                status = Resource.String.notificationBreak;
            }
            else if (configuration.LoadConfiguration("LongBreakStarted", false))
            {
                status = Resource.String.notificationLongBreak;
            }
            else
            {
                status = Resource.String.notificationWork;
            }
            return context.Resources.GetString(status);
        }
    }
}
