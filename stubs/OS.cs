// Stand-in for Android's basic OS types (Android.OS, Android.Runtime, Android.Util, Android.Text, Android.Net.Uri,
// Android.Graphics.Color, Android.Resource): plain .NET, no device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Android.App;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new();
        internal void Put(string key, object value) => values[key] = value;
        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        // As on Android, a value of another type reads as null.
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", values.Select(v => v.Key + "=" + (v.Value is string[] a ? "[" + string.Join(", ", a) + "]" : v.Value))) + "}]";
    }

    public enum BuildVersionCodes { O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always P (28) here, whatever the platform. On Android, SdkInt reports the API level
            /// of the system the app is running on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class SystemClock
    {
        static readonly Stopwatch sinceStart = Stopwatch.StartNew();

        // The device starts with the process.
        public static long ElapsedRealtime() => sinceStart.ElapsedMilliseconds;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg) => Device.AddLog("I/" + tag + ": " + msg);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { TextFlagCapWords = 0x2000 }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        public Color(int argb)
        {
            this.argb = (uint)argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        // "#RRGGBB" or "#AARRGGBB", as Android accepts.
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms parse here. Android's parseColor also accepts colour names such
            // as red or gray, and in this stub those throw ArgumentException.
            var hex = colorString.StartsWith("#") ? colorString.Substring(1) : "";
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            return new Color((int)(hex.Length == 6 ? value | 0xFF000000 : value));
        }

        public static implicit operator int(Color color) => (int)color.argb;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}
