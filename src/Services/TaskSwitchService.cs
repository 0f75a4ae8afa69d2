/*
 * Makes a task current by saving its id under "CurrentTaskId" in the default shared preferences.
 */
using Android.App;

namespace Droid.PomodoroTimer.Services
{
    public static class TaskSwitchService
    {
        public static void SwitchTask(string taskId)
        {
            SharedPreferencesService.SavePreference(Application.Context, "CurrentTaskId", taskId);
        }
    }
}
