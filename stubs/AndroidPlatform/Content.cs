// Stand-in for Android.Content (Context, Intent, IntentFilter, BroadcastReceiver): only the members
// the Android back end (002) calls. Broadcasts reach the registered receivers on the platform's
// callback thread.
using System.Collections.Generic;
using Android.Bluetooth;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        private readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private BluetoothManager bluetoothManager;

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name != BluetoothService)
                return null;
            lock (receivers)
            {
                return bluetoothManager ?? (bluetoothManager = new BluetoothManager(this));
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                    throw new System.ArgumentException("Receiver not registered");
            }
        }

        internal void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets = new List<BroadcastReceiver>();
            lock (receivers)
            {
                foreach (var item in receivers)
                {
                    if (item.Value.Action == intent.Action)
                        targets.Add(item.Key);
                }
            }
            foreach (var receiver in targets)
            {
                receiver.OnReceive(this, intent);
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, int> extras = new Dictionary<string, int>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var value) ? value : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
