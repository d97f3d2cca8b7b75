/*
 * Builds display text for an interface. HID devices whose serial ends with one of two suffixes get
 * a fixed prefix with the serial in parentheses, and everything else uses ToString, which throws
 * on a null argument.
 */
using System;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

namespace Applications.Shared.ViewModel
{
    public static class SharedUtility
    {
        public static string GetText(IInterface @interface)
        {
            var text = @interface as InterfaceHid;

            if (text != null)
            {
                var serial = text.Serial;

                if (serial.EndsWith("ff_01") || serial.EndsWith("_ff_02"))
                    return "____(" + serial +")";

                return @interface.ToString();
            }

            return @interface.ToString();
        }
    }
}
