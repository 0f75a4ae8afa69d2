/*
 * Holds one task's name, identifiers, archive flag and a string-keyed settings map; GetSetting
 * returns null for a missing key and UpdateSetting adds or overwrites, so neither throws for an
 * absent key.
 */
using System.Collections.Generic;
using Android.App;

namespace Droid.PomodoroTimer.Services
{
    public class Task
    {
        public Task()
        {
            Settings = new Dictionary<string, string>();
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public string CategoryId { get; set; }
        /// <summary>
        /// Created empty in the constructor; the private setter lets callers change entries but not
        /// replace the dictionary.
        /// </summary>
        public Dictionary<string, string> Settings { get; private set; }
        public bool Archived { get; set; }

        internal string GetSetting(string settingKey)
        {
            if (this.Settings.ContainsKey(settingKey))
            {
                return this.Settings[settingKey];
            }
            else
            {
                return null;
            }
        }

        internal void UpdateSetting(string settingKey, string value)
        {
            if (this.Settings.ContainsKey(settingKey))
            {
                this.Settings[settingKey] = value;
            }
            else
            {
                this.Settings.Add(settingKey, value);
            }
        }
    }
}
