namespace Talralor.BleLibrary.Local
{
    /// <summary>
    /// Local input and output abilities offered during pairing.
    /// </summary>
    public enum IoCapabilities
    {
        DisplayOnly,
        DisplayYesNo, // Android only (ios maps this to DisplayOnly)
        KeyboardOnly,
        None,
        DisplayWithKeyboard
    }
}
