/*
 * Pairs an identifier string with a description string for an interface.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Driver
{
    public interface IInterface
    {
        string Identifier { get; }
        string Description { get; }
    }
}
