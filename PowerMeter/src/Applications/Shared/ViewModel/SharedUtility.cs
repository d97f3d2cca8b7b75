namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// SharedUtility class implements utility routines that are needed in the Proof Of Concept applicatioin.
    /// </summary>
    public static class SharedUtility
    {
        /// <summary>
        /// USB vendor and product ID of the HID tester: the HID dongle that LinkTest also drives a
        /// tester through.
        /// </summary>
        public const int usbVid = 0x1E77;
        public const int usbPid = 0x8108;

        /// <summary>
        /// Method to get the display string for CVM. 
        /// </summary>
        /// <param name="interface">The HID COM Port <see cref="IInterface">IInterface</see> interface object where the 
        /// COM port is open.</param>
        /// <returns>Display String for the COM Port.</returns>
        public static string GetText(Talralor.DotNETLibrary.Communication.Serial.Driver.IInterface @interface)
        {
            var interfaceMate = @interface as Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net.InterfaceHid;
            // interfaceMate is null for any non-HID interface, and a null value never matches a
            // type pattern, so those go to the default branch.
            switch (interfaceMate)
            {
                case Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net.InterfaceHid hidInterface:
                    // Both recognised serial suffixes produce the same display text; any other HID
                    // serial falls back to the interface's own ToString.
                    if (hidInterface.Serial.EndsWith(@"HID Keyboard Device"))
                    {
                        return $@"Mate HID Interface ({hidInterface.Serial})";
                    }
                    else if (hidInterface.Serial.EndsWith(@"HID Interface"))
                    {
                        return $@"Mate HID Interface ({hidInterface.Serial})";
                    }

                    return hidInterface.ToString();

                default:
                    return @interface.ToString();
            }
        }
    }
}
