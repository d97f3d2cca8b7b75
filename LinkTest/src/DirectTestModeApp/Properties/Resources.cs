namespace DirectTestModeApp.Properties
{
    /// <summary>
    /// The application's texts, which 033 reads from a resources class of this name (its .resx is
    /// not in this source).
    /// </summary>
    internal static class Resources
    {
        internal static string TITLE => "LinkTest - ";

        internal static string MESSAGE_UITHREAD_NOT_SET => "The UI thread is not set: call UiThread.Init first.";

        internal static string ABOUT_UNKNOWN_VERSION => "Unknown";

        internal static string EXCEPTION_EXECUTE => "execute";

        /// <summary>
        /// Serial suffixes of the HID interfaces offered (those of the tester dongle, as in 039).
        /// </summary>
        internal static string HID_SERIAL_SUFFIX_1 => "-0002";

        internal static string HID_SERIAL_SUFFIX_2 => "-FFFF";
    }
}
