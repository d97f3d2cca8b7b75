/*
 * The default value of this enum is Manual (0), not Unknown (-1).
 */
namespace Home.Core.Models
{
    public enum WeltaviaDeviceVariant
    {
        Unknown = -1, Manual = 0, Automatic = 1
    }
}
