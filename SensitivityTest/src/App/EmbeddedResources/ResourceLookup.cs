namespace App.EmbeddedResources
{
    /// <summary>
    /// Stand-in for the hidden-string pool: the hidden values are not in this source, so every
    /// lookup answers the empty string.
    /// </summary>
    internal static class ResourceLookup
    {
        public static string GetString(int index)
        {
            return string.Empty;
        }
    }
}
