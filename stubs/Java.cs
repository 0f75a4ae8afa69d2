// Stand-in for the Java runtime classes the bindings expose (Java.Lang, Java.Util): plain .NET, no JVM.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public class Object
    {
        public Object() { }
        /// <summary>
        /// The handle and ownership arguments are ignored. In Xamarin.Android, this constructor
        /// wraps the given JNI reference.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
    }

    public class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public static explicit operator int(Integer value) => value.value;
    }

    public class Class : Object
    {
        Class(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class ClassCastException : System.Exception
    {
        public ClassCastException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object, IEnumerable
    {
        readonly List<Java.Lang.Object> items = new();

        public bool Add(Java.Lang.Object item)
        {
            items.Add(item);
            return true;
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
