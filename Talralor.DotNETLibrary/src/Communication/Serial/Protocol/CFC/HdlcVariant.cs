/*
 * Mode selector in which Disabled is an alias sharing None's value, zero.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC
{
    public enum HdlcVariant
    {
        None,
        Disabled = None,
        AsynchronousBalancedMode,
        AsynchronousBalancedModeLegacy
    }
}
