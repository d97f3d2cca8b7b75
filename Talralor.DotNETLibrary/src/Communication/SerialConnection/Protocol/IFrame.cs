/*
 * A frame exposes only its raw bytes through this contract.
 */
namespace Talralor.DotNETLibrary.Communication.SerialConnection.Protocol
{
   public interface IFrame
   {
      byte[] Data { get; }
   }
}
