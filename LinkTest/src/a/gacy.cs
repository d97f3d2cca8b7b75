namespace a
{
    /// <summary>
    /// Stand-in for the hidden-string pool: the hidden values are not in this source, so every
    /// lookup answers the empty string.
    /// </summary>
    internal static class gacy
    {
        public static string bect(int index)
        {
            return string.Empty;
        }
    }
}
