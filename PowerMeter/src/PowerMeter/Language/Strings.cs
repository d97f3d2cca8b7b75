namespace PowerMeter.Language
{
    /// <summary>
    /// The application's texts (the resource class the view models read them from).
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Power level with its unit; {0} is the level in dBm.
        /// </summary>
        public static string CommonValueWithUnit_Text => "{0} dBm";

        public static string ErrorMessage_OpenLogFile_Text => "Failed to open log file.";

        public static string ErrorMessage_OpenLogFile_Caption => "Error opening log file";
    }
}
