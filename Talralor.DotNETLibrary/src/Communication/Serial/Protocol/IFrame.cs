/*
 * A frame exposes only its content as a byte array.
 */
namespace Talralor.DotNETLibrary.Communication.Serial.Protocol
{
    public interface IFrame
    {
        byte[] Data { get; }
    }
}
