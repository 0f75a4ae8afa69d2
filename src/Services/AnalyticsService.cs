using Android.Util;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Analytics is a remote service that is not rebuilt: events go to the log.
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        public void TrackAction(string action)
        {
            Log.Info("Analytics", "Action: " + action);
        }

        public void TrackException(string exception)
        {
            Log.Info("Analytics", "Exception: " + exception);
        }

        public void TrackScreen(string screen)
        {
            Log.Info("Analytics", "Screen: " + screen);
        }
    }
}
