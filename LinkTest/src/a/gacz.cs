namespace a
{
    /// <summary>
    /// Stand-in for the hidden-value pool: the hidden values are not in this source, so every
    /// lookup answers 0.
    /// </summary>
    internal static class gacz
    {
        public static int bect(int index)
        {
            return 0;
        }
    }
}
