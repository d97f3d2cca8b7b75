/*
 * Maps protocol, PHY, bit-pattern and interface values to short display labels, each falling back
 * to the value's ToString() for cases it does not list.
 */
using System.IO.Ports;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;

namespace SensitivityTest.ViewModel
{
    public static class Utility
    {
        public static string GetText(Protocol protocol)
            => protocol switch
            {
                Protocol.Three => "H:3",
                Protocol.HciLe => "HCI",
                Protocol.Csr => "CSR",
                Protocol.Silabs => "SiLabs",
                _ => protocol.ToString()
            };

        public static string GetText(Phy phy)
            => phy switch
            {
                Phy.Phy1M => "1M",
                Phy.Phy2M => "2M",
                Phy.Phy2mStable => "2M",
                Phy.CodedS8 => "S8",
                _ => phy.ToString()
            };

        public static string GetText(BitPattern pattern)
            => pattern switch
            {
                BitPattern.Prbs9 => "PRBS9",
                BitPattern.Zeros8 => "00000000",
                BitPattern.Ones8 => "11111111",
                BitPattern.Alt8 => "10101010",
                _ => pattern.ToString()
            };

        public static string GetText(IInterface @interface)
            => @interface switch
            {
                InterfaceHid itf when itf.Serial.EndsWith("_0000") || itf.Serial.EndsWith("_0001") 
                    => "LPG (" + itf.Serial + ")",
                _ => @interface.ToString()
            };
    }
}
