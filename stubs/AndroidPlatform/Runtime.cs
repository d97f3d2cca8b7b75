// Stand-in for Android.Runtime.JNIEnv, only the members the Android back end (002) calls: a method
// is looked up by name on the peer's type (the "()Z" signature: no arguments, boolean result).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        private static readonly List<MethodInfo> Methods = new List<MethodInfo>();

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature)
        {
            var type = Java.Lang.Class.Find(kls)?.Type ?? throw new ArgumentException("Unknown class handle", nameof(kls));
            if (signature != "()Z")
                throw new NotSupportedException($"Method signature {signature} is not supported");
            var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null || method.ReturnType != typeof(bool))
                throw new MissingMethodException(type.FullName, name);
            lock (Methods)
            {
                Methods.Add(method);
                return new IntPtr(Methods.Count);
            }
        }

        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod)
        {
            var peer = Java.Lang.Object.Find(jobject) ?? throw new ArgumentException("Unknown object handle", nameof(jobject));
            MethodInfo method;
            lock (Methods)
            {
                method = Methods[(int)jmethod - 1];
            }
            return (bool)method.Invoke(peer, null);
        }
    }
}
