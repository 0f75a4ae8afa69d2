/*
 * A typed key-value settings store with bool, int and string overloads; each load takes a
 * fallback, which SharedPreferencesService returns for missing or mistyped keys.
 */
namespace Shared.PomodoroTimer.Interfaces
{
    public interface IConfigurationService
    {
        bool LoadConfiguration(string key, bool defaultValue);
        int LoadConfiguration(string key, int defaultValue);
        string LoadConfiguration(string key, string defaultValue);
        void SaveConfiguration(string key, bool value);
        void SaveConfiguration(string key, int value);
        void SaveConfiguration(string key, string value);
    }
}
