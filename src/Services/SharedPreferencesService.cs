/*
 * Implements IConfigurationService over a context's default preferences, the store SettingsService
 * treats as global. The static LoadPreference and SavePreference wrap a fresh instance per call
 * for code that holds only a context. Every save opens its own editor for one key, and every load
 * goes through Read.
 */
using System;
using Android.Content;
using Android.Preferences;
using Shared.PomodoroTimer.Interfaces;

namespace Droid.PomodoroTimer.Services
{
    /// <summary>
    /// Typed access to the default shared preferences; a value stored under another type reads as
    /// the default.
    /// </summary>
    public class SharedPreferencesService : IConfigurationService
    {
        private readonly ISharedPreferences preferences;

        public SharedPreferencesService(Context context)
        {
            // The default preferences are a separate file from the per-category ones
            // SettingsService opens by category id.
            this.preferences = PreferenceManager.GetDefaultSharedPreferences(context);
        }

        public static string LoadPreference(Context context, string key, string defaultValue)
        {
            return new SharedPreferencesService(context).LoadConfiguration(key, defaultValue);
        }

        public static void SavePreference(Context context, string key, string value)
        {
            new SharedPreferencesService(context).SaveConfiguration(key, value);
        }

        public bool LoadConfiguration(string key, bool defaultValue)
        {
            return Read(() => this.preferences.GetBoolean(key, defaultValue), defaultValue);
        }

        public int LoadConfiguration(string key, int defaultValue)
        {
            return Read(() => this.preferences.GetInt(key, defaultValue), defaultValue);
        }

        public string LoadConfiguration(string key, string defaultValue)
        {
            return Read(() => this.preferences.GetString(key, defaultValue), defaultValue);
        }

        public void SaveConfiguration(string key, bool value)
        {
            // Apply updates memory at once and writes to disk in the background without reporting
            // failure, unlike Commit.
            this.preferences.Edit().PutBoolean(key, value).Apply();
        }

        public void SaveConfiguration(string key, int value)
        {
            this.preferences.Edit().PutInt(key, value).Apply();
        }

        public void SaveConfiguration(string key, string value)
        {
            this.preferences.Edit().PutString(key, value).Apply();
        }

        /// <summary>
        /// Android throws ClassCastException when a key holds another type, and that case yields
        /// defaultValue. Example: "InProgress" saved as the string "true" and loaded with
        /// LoadConfiguration("InProgress", false) returns false.
        /// </summary>
        private static T Read<T>(Func<T> read, T defaultValue)
        {
            try
            {
                return read();
            }
            catch (Java.Lang.ClassCastException)
            {
                return defaultValue;
            }
        }
    }
}
