namespace DirectTestModeApp.Properties
{
    /// <summary>
    /// The application's settings, which 033 reads from a settings class of this name.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        /// <summary>
        /// The application's folder name, also the title of its About box.
        /// </summary>
        public string APP_ROOT_DIR => "LinkTest";
    }
}
