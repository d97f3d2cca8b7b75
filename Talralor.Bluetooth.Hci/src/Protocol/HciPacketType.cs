/*
 * Names the four HCI packet type values, 0x1 through 0x4.
 */
namespace Talralor.Bluetooth.Hci.Protocol
{
  public enum HciPacketType
  {
    Command               = 0x1,
    AclDataPacket         = 0x2,
    SynchronousDataPacket = 0x3,
    Event                 = 0x4
  }
}
