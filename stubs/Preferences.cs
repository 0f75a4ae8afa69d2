// Stand-in for Android's shared preferences and preference screens (Android.Preferences): plain .NET; each
// preferences file is a typed XML map in the device's data folder, as Android keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Widget;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        readonly Context context;

        internal PreferenceManager(Context context)
        {
            this.context = context;
        }

        public string SharedPreferencesName { get; set; } = DefaultName;
        public ISharedPreferences SharedPreferences => context.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);
        internal static string DefaultName => Device.PackageName + "_preferences";
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => context.GetSharedPreferences(DefaultName, FileCreationMode.Private);
    }

    public class PreferenceActivity : Activity
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        PreferenceManager preferenceManager;

        public PreferenceManager PreferenceManager => preferenceManager ??= new PreferenceManager(this);
        public PreferenceScreen PreferenceScreen { get; private set; }

        // One row per element with an android:key, from Resources/xml.
        public void AddPreferencesFromResource(int preferencesResId)
        {
            var name = Device.ResourceName("Xml", preferencesResId);
            var file = Device.ResourceFile("xml", name) ?? throw new Resources.NotFoundException("xml " + name);
            PreferenceScreen ??= new PreferenceScreen();
            // Only elements with android:key become rows, and nested ones are flattened into one
            // list, so keyless preferences and categories are skipped and GetPreference indices
            // count keyed rows alone.
            foreach (var element in XDocument.Load(file).Root.Descendants().Where(e => e.Attribute(AndroidNs + "key") != null))
            {
                // Every keyed element other than EditTextPreference, CheckBoxPreference and
                // ListPreference included, becomes a plain Preference here, whereas Android
                // inflates the class the tag names.
                var preference = element.Name.LocalName == "EditTextPreference" ? new EditTextPreference() : new Preference();
                preference.Context = this;
                preference.PreferenceManager = PreferenceManager;
                preference.Key = (string)element.Attribute(AndroidNs + "key");
                preference.Title = Resources.Resolve((string)element.Attribute(AndroidNs + "title"));
                preference.DefaultValue = Resources.Resolve((string)element.Attribute(AndroidNs + "defaultValue"));
                PreferenceScreen.Preferences.Add(preference);
            }
        }

        public Preference FindPreference(string key) => PreferenceScreen?.Preferences.FirstOrDefault(p => p.Key == key);
    }

    public class PreferenceScreen : Java.Lang.Object
    {
        internal List<Preference> Preferences { get; } = new();
        public int PreferenceCount => Preferences.Count;
        public Preference GetPreference(int index) => Preferences[index];
    }

    public class Preference : Java.Lang.Object
    {
        public Context Context { get; internal set; }
        public PreferenceManager PreferenceManager { get; internal set; }
        public string Key { get; internal set; }
        public string Title { get; internal set; }
        internal string DefaultValue { get; set; }

        // A tap on the preference's row (stand-in).
        public void PerformClick() => OnClick();
        protected virtual void OnClick() { }
    }

    public class EditTextPreference : Preference
    {
        // The stored string, else the default from the XML.
        public string Text
        {
            get => PreferenceManager.SharedPreferences.GetString(Key, DefaultValue);
            set => PreferenceManager.SharedPreferences.Edit().PutString(Key, value).Apply();
        }

        protected override void OnClick()
        {
            var editText = new EditText(Context) { Text = Text };
            new AlertDialog.Builder(Context).SetTitle(Title).SetView(editText)
                .SetPositiveButton("OK", (s, e) => Text = editText.Text)
                .SetNegativeButton("Cancel", null)
                .Create().Show();
        }
    }

    // One preferences file, cached per name by Device.
    internal sealed class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, object> map = new();

        internal SharedPreferences(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var value = (string)element.Attribute("value");
                    // Only int, boolean and string entries are read; Android also stores long,
                    // float and string-set values, which this stub reads back as strings.
                    map[(string)element.Attribute("name")] = element.Name.LocalName switch
                    {
                        "int" => int.Parse(value, CultureInfo.InvariantCulture),
                        "boolean" => bool.Parse(value),
                        _ => element.Value,
                    };
                }
            }
        }

        public IDictionary<string, object> All => Device.Data(() => new Dictionary<string, object>(map));
        public bool Contains(string key) => Device.Data(() => map.ContainsKey(key));

        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        // A value stored under another type throws, as on Android.
        T Get<T>(string key, T defValue) => Device.Data(() => !map.TryGetValue(key, out var value) ? defValue
            : value is T typed ? typed : throw new Java.Lang.ClassCastException(value.GetType().Name + " cannot be cast to " + typeof(T).Name));

        public ISharedPreferencesEditor Edit() => new Editor(this);

        // Applies the changes (a null value removes its key) and writes the file.
        void Write(Dictionary<string, object> changes) => Device.Data(() =>
        {
            foreach (var change in changes)
            {
                if (change.Value == null)
                {
                    map.Remove(change.Key);
                }
                else
                {
                    map[change.Key] = change.Value;
                }
            }
            var root = new XElement("map", map.Select(p => p.Value is string text
                ? new XElement("string", new XAttribute("name", p.Key), text)
                : new XElement(p.Value is bool ? "boolean" : "int", new XAttribute("name", p.Key), new XAttribute("value", Convert.ToString(p.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + root);
        });

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences preferences;
            readonly Dictionary<string, object> changes = new();

            internal Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            /// <summary>
            /// Apply writes the file at once, synchronously, whereas Android's apply updates memory
            /// and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                preferences.Write(changes);
                changes.Clear();
                // Always true; a failed write throws here, where Android's commit returns false.
                return true;
            }
        }
    }
}
