// Opens the Nordic back ends the way LinkTest does: unlocks each line with LinkTest's placeholder key,
// then opens the S132v7 and the S140v7 central on an in-memory serial cable where the dongle's port
// would be, and asks for the S132v5 central. The hidden licence values are not in this source, so
// each line refuses; no dongle stand-in is needed, and the cable shows that no frame was sent.
using System;
using System.IO;
using System.Threading;
using Stubs;

namespace NordicExample
{
    internal static class Program
    {
        private const string LinkTestKey = "YOUR_LICENSE_KEY";

        private static void Main()
        {
            Try("S132v7 KeyManager.Unlock", () => Talralor.BleLibrary.Nordic.S132v7.KeyManager.Unlock(LinkTestKey));
            Try("S140v7 KeyManager.Unlock", () => Talralor.BleLibrary.Nordic.S140v7.KeyManager.Unlock(LinkTestKey));
            Try("S132v5 KeyManager.Unlock", () => Talralor.BleLibrary.Nordic.S132v5.KeyManager.Unlock(LinkTestKey));

            string bonds = Path.Combine(Path.GetTempPath(), "NordicExample");
            Open("S132v7", link => new Talralor.BleLibrary.Nordic.S132v7.Local.Central(link.Host, bonds));
            Open("S140v7", link => new Talralor.BleLibrary.Nordic.S140v7.Local.Central(link.Host, bonds));
            Try("S132v5 CentralFactory.GetCentral", () => Talralor.BleLibrary.Nordic.S132v5.CentralFactory.GetCentral("COM1", bonds));
        }

        private static void Open(string stack, Action<SerialLink> open)
        {
            using (var link = new SerialLink(stack))
            {
                int bytes = 0;
                link.Host.DataTransmitted += (s, e) => Interlocked.Add(ref bytes, e.Data.Length);
                Try(stack + " central", () => open(link));
                Console.WriteLine("{0}: bytes sent to the dongle: {1}", stack, bytes);
            }
        }

        private static void Try(string what, Action action)
        {
            try
            {
                action();
                Console.WriteLine("{0}: done", what);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: refused ({1}{2})", what, e.GetType().FullName,
                    string.IsNullOrEmpty(e.Message) || e.Message.StartsWith("Exception of type") ? "" : ": " + e.Message);
            }
        }
    }
}
