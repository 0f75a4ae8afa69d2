/*
 * Holds the timer's current settings in static properties that the rest of the app reads, filled
 * by RefreshSettings from stored text. Each lookup goes through LoadCurrentSetting, which asks
 * ServicesRepository.TaskManager for the current task, so TaskManager must be assigned before any
 * load or refresh. Until the first RefreshSettings call the properties keep their initializers,
 * which match the defaults RefreshSettings passes, so an empty store and an unrefreshed service
 * agree.
 */
using Android.App;
using Android.Content;
using Shared.PomodoroTimer;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Settings are stored as strings: a category's own preferences (named by its Id) win over the
    /// global ones for the current task.
    /// </summary>
    public static class SettingsService
    {
        public static int WorkDurationInMinutes { get; private set; } = 25;
        public static int PomodoroBreakDurationInMinutes { get; private set; } = 5;
        public static int PomodoroLongBreakDurationInMinutes { get; private set; } = 20;
        public static int PomodoroBeforeLongBreak { get; private set; } = 4;
        public static bool LongBreakEnabled { get; private set; } = true;
        public static bool TickingSound { get; private set; }
        public static bool WorkSessionAlmostCompleted { get; private set; }
        public static int AlmostCompletedSoundMinutesBeforeTheEnd { get; private set; } = 1;
        public static bool BreakSessionAlmostCompleted { get; private set; }
        public static int AlmostCompletedBreakSoundMinutesBeforeTheEnd { get; private set; } = 1;

        public static string LoadGlobalSetting(Context context, string key, string defaultValue)
        {
            return SharedPreferencesService.LoadPreference(context, key, defaultValue);
        }

        /// <summary>
        /// Overload for callers without a context; it reads through Application.Context, which must
        /// already be set.
        /// </summary>
        public static string LoadCurrentSetting(string key, string defaultValue)
        {
            return LoadCurrentSetting(Application.Context, key, defaultValue);
        }

        public static string LoadCurrentSetting(Context context, string key, string defaultValue)
        {
            // A missing current task or a task with a null CategoryId skips the category file and
            // goes straight to the global preferences.
            var categoryId = ServicesRepository.TaskManager.RetrieveCurrentTask()?.CategoryId;
            if (categoryId != null)
            {
                var preferences = context.GetSharedPreferences(categoryId, FileCreationMode.Private);
                // Only a key present in the category file overrides; a category file lacking the
                // key falls through to the global value, not to defaultValue.
                if (preferences.Contains(key))
                {
                    return preferences.GetString(key, defaultValue);
                }
            }
            return LoadGlobalSetting(context, key, defaultValue);
        }

        public static void RefreshSettings(Context context)
        {
            // int.Parse throws FormatException on non-numeric text, and since the assignments run
            // in order, a failure leaves this and every following property unchanged. Example:
            // nothing stored gives "25", so WorkDurationInMinutes becomes 25.
            WorkDurationInMinutes = int.Parse(LoadCurrentSetting(context, "PomodoroDuration", "25"));
            PomodoroBreakDurationInMinutes = int.Parse(LoadCurrentSetting(context, "BreakDuration", "5"));
            PomodoroLongBreakDurationInMinutes = int.Parse(LoadCurrentSetting(context, "LongBreakDuration", "20"));
            PomodoroBeforeLongBreak = int.Parse(LoadCurrentSetting(context, "NumberOfPomodoroBeforeLongBreak", "4"));
            // bool.Parse accepts "true" or "false" in any letter case, so a stored "True" works
            // while "1" throws.
            LongBreakEnabled = bool.Parse(LoadCurrentSetting(context, "LongBreakEnabled", "true"));
            TickingSound = bool.Parse(LoadCurrentSetting(context, "TickingSound", "false"));
            WorkSessionAlmostCompleted = bool.Parse(LoadCurrentSetting(context, "WorkSessionAlmostCompleted", "false"));
            AlmostCompletedSoundMinutesBeforeTheEnd = int.Parse(LoadCurrentSetting(context, "AlmostCompletedSoundMinutesBeforeTheEnd", "1"));
            BreakSessionAlmostCompleted = bool.Parse(LoadCurrentSetting(context, "BreakSessionAlmostCompleted", "false"));
            AlmostCompletedBreakSoundMinutesBeforeTheEnd = int.Parse(LoadCurrentSetting(context, "AlmostCompletedBreakSoundMinutesBeforeTheEnd", "1"));
        }
    }
}
