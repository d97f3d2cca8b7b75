/*
 * Plain mutable holder for interface settings: protocol and specification plus the serial baud
 * rate, handshake and parity, with nothing validated; Baudrate starts at 0, and Handshake and
 * Parity start at None.
 */
using System.IO.Ports;
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary;

namespace Applications.Shared.Model.DirectTestMode
{
    public class InterfaceSettings
    {
        #region Properties

        public Protocol Protocol { get; set; }

        public Specification Specification { get; set; }
    
        public int Baudrate { get; set; }

        public Handshake Handshake { get; set; }

        public Parity Parity { get; set; }

        #endregion

        #region Constructor

        public InterfaceSettings()
        {
        }

        #endregion
    }
}
