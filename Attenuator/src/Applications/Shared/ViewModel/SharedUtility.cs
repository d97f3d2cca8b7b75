/*
 * Builds a display label for a communication interface and gives certain HID devices a USB label.
 */
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

namespace Applications.Shared.ViewModel
{
    public static class SharedUtility
    {
        public static string GetText(Talralor.DotNETLibrary.Communication.Serial.Driver.IInterface @interface)
        {
            InterfaceHid interfaceHid = @interface as InterfaceHid;
            if (interfaceHid != null)
            {
                var serial = interfaceHid.Serial;
                // The suffix check is case-sensitive: a serial of "ABC-HID" yields "USB
                // (ABC-HID)", and other HID serials fall back to the interface's own ToString.
                if (serial.EndsWith("Sync") || serial.EndsWith("HID"))
                {
                    return "USB (" + serial + ")";
                }
                else
                {
                    return interfaceHid.ToString();
                }
            }

            return @interface.ToString();
        }
    }
}
