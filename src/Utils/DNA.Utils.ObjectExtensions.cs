/*
 * Small fluent helpers: run an action on a value and return the value, wrap a value in a
 * one-element list or array, and cast with null turned into the type's default.
 */
using System;
using System.Collections.Generic;

namespace DNA.Utils {
    public static class ObjectExtensions {
        public static T _<T>(this T o, Action<T> a) {
            a(o);
            return o;
        }
        public static List<T> Solo<T>(this T o) {
            return new List<T> { o };
        }
        public static T[] SoloArray<T>(this T o) {
            return new T[] { o };
        }
        public static T CastOrDefault<T>(this object o) {
            if (o == null)
                return default(T);
            // A non-null value of the wrong type still throws InvalidCastException.
            return (T)o;
        }
    }
}
