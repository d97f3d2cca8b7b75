/*
 * Chooses which data point categories configuration export and import cover.
 */
namespace ComLib.Configuration
{
    public enum SettingsSelection
    {
        User,
        Factory,
        All
    }
}
