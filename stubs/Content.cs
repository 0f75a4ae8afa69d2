// Stand-in for Android's context, intent and resource classes (Android.Content, Android.Content.Res): plain .NET,
// no device; resources are read from the Resources folder copied beside the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string UsageStatsService = "usagestats";
        public const string VibratorService = "vibrator";
        public string PackageName => Device.PackageName;
        public Resources Resources => Resources.Instance;
        public string GetString(int resId) => Resources.GetString(resId);
        public Java.Lang.Object GetSystemService(string name) => Device.SystemService(name);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.SharedPreferences(name);
        public void StartActivity(Intent intent) => Device.StartActivity(intent);
        public ComponentName StartService(Intent service) => Device.StartService(service);
        public virtual bool StopService(Intent name) => Device.StopService(name.Component.Type);
        public bool BindService(Intent service, IServiceConnection conn, Bind flags) => Device.BindService(this, service, conn, flags);
        public void UnbindService(IServiceConnection conn) => Device.UnbindService(conn);
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(type);
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string Type { get; private set; }
        public ComponentName Component { get; }
        public ActivityFlags Flags { get; private set; }

        // Null until an extra is put, as on Android.
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);

        Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString()
        {
            var parts = new[] { ("act", (object)Action), ("dat", Data), ("typ", Type), ("cmp", Component?.ClassName), ("flg", Flags == 0 ? null : (object)Flags), ("extras", Extras) };
            return "Intent { " + string.Join(" ", parts.Where(p => p.Item2 != null).Select(p => p.Item1 + "=" + p.Item2)) + " }";
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTask = 0x8000, ReorderToFront = 0x20000, NewTask = 0x10000000 }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public enum FileCreationMode { Private = 0 }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type)
        {
            Type = type;
        }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(cls.Type) { }

        internal Type Type { get; }
        public string ClassName => Type.FullName;
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
        bool Commit();
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    // Reads Resources/values/*.xml beside the app; ids are named through the app's Resource class.
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new();
        static Dictionary<string, string> values;

        Resources() { }

        public string GetString(int id) => Value("string", Device.ResourceName("String", id) ?? throw NotFound(id));
        /// <summary>
        /// Only a literal color is parsed. A color defined as a reference to another resource fails
        /// here, while Android follows the reference.
        /// </summary>
        public Color GetColor(int id) => Color.ParseColor(Value("color", Device.ResourceName("Color", id) ?? throw NotFound(id)));

        // A layout or preference attribute: "@string/name" or a literal.
        internal static string Resolve(string text) => text != null && text.StartsWith("@string/") ? Value("string", text.Substring(8)) : text;

        static string Value(string kind, string name)
        {
            if (values == null)
            {
                // Only the unqualified values folder is read, so no locale- or
                // configuration-specific resources are chosen, unlike on Android.
                var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
                var loaded = new Dictionary<string, string>();
                foreach (var element in Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
                {
                    // A name repeated across files keeps the last one read, whereas Android's
                    // resource build rejects duplicates.
                    loaded[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element.Value;
                }
                values = loaded;
            }
            if (!values.TryGetValue(kind + "/" + name, out var value))
            {
                throw new NotFoundException(kind + " resource " + name);
            }
            // aapt's escapes: \' \" \n \t \\
            return kind == "string" ? Regex.Replace(value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value) : value.Trim();
        }

        static NotFoundException NotFound(int id) => new NotFoundException("Resource ID #0x" + id.ToString("x"));

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
