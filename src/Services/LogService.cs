/*
 * Writes each message to the Android log at info level, tagged PomodoroTimer.
 */
using Android.Util;

namespace Droid.PomodoroTimer.Services
{
    public class LogService
    {
        public void LogMessage(string message)
        {
            Log.Info("PomodoroTimer", message);
        }
    }
}
