/*
 * Names the L2CAP signaling codes; values not listed, such as 0x02 to 0x05, have no named member
 * and stay unnamed when cast.
 */
namespace Talralor.Bluetooth.Hci.L2cap
{
  public enum L2capSignalingCode
  {
    CommandReject                     = 0x01,
    DisconnectionRequest              = 0x06,
    DisconnectionResponse             = 0x07,
    ConnectionParameterUpdateRequest  = 0x12,
    ConnectionParameterUpdateResponse = 0x13,
    LeCreditBasedConnectionRequest    = 0x14,
    LeCreditBasedConnectionResponse   = 0x15,
    LeFlowControlCredit               = 0x16
  }
}
