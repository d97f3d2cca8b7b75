namespace ComLib.DataPoint
{
    /// <summary>
    /// Values of <see cref="DpId.DP_DEVICE_VARIANT"/> and of <see cref="IBleProduct.DeviceVariant"/>.
    /// The products' variant table is not part of this source; the BOB value is chosen.
    /// </summary>
    public static class DeviceVariant
    {
        public const byte DEVICE_VARIANT_BOB = 1;
    }
}
