// Stand-in for the Java interop types of the Android platform (Java.Lang.Object, Java.Lang.Class,
// Java.Util.UUID) that the Android back end (002) calls: only those members.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>A Java peer: each instance gets a handle under which JNIEnv finds it again.</summary>
    public class Object : IDisposable
    {
        private static readonly Dictionary<IntPtr, WeakReference<Object>> Peers = new Dictionary<IntPtr, WeakReference<Object>>();
        private static long nextHandle;

        public Object()
        {
            lock (Peers)
            {
                Handle = new IntPtr(++nextHandle);
                Peers[Handle] = new WeakReference<Object>(this);
            }
        }

        public IntPtr Handle { get; private set; }

        public Class Class => Class.Of(GetType());

        internal static Object Find(IntPtr handle)
        {
            lock (Peers)
            {
                return Peers.TryGetValue(handle, out var peer) && peer.TryGetTarget(out var target) ? target : null;
            }
        }

        public void Dispose()
        {
            lock (Peers)
            {
                Peers.Remove(Handle);
            }
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>The class of a peer; its handle leads JNIEnv to the peer's type.</summary>
    public sealed class Class
    {
        private static readonly Dictionary<Type, Class> Classes = new Dictionary<Type, Class>();
        private static long nextHandle = 1L << 40;

        private Class(Type type)
        {
            Type = type;
            Handle = new IntPtr(++nextHandle);
        }

        public IntPtr Handle { get; }

        internal Type Type { get; }

        internal static Class Of(Type type)
        {
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out var result))
                {
                    Classes[type] = result = new Class(type);
                }
                return result;
            }
        }

        internal static Class Find(IntPtr handle)
        {
            lock (Classes)
            {
                foreach (var item in Classes.Values)
                {
                    if (item.Handle == handle)
                        return item;
                }
                return null;
            }
        }
    }
}

namespace Java.Util
{
    /// <summary>A 128-bit UUID in its canonical text form.</summary>
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name)
        {
            return new UUID(Guid.ParseExact(name, "D"));
        }

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString("D");
    }
}
