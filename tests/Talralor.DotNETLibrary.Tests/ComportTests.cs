using System;
using System.Collections;
using System.IO.Ports;
using System.Linq;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Xunit;

namespace Talralor.DotNETLibrary.Tests
{
    public class ComportTests
    {
        [Fact]
        public void GetList_lists_every_port_of_the_system_in_port_number_order()
        {
            var list = InterfaceComport.GetList().ToList();

            var expected = SerialPort.GetPortNames().Where(p => !string.IsNullOrEmpty(p)).ToArray();
            Array.Sort(expected, new InterfaceComport.PortNameComparer());
            Assert.Equal(expected, list.Select(i => i.Port));
            Assert.All(list, i => Assert.Equal(i.Port, i.Identifier));
        }

        [Theory]
        [InlineData("COM2", "COM10", -1)]
        [InlineData("COM10", "COM2", 1)]
        [InlineData("COM3", "/dev/ttyS0", -1)]
        [InlineData("COMx", "COM1", 1)]
        public void PortNameComparer_sorts_by_port_number_and_puts_other_names_last(string a, string b, int expected)
        {
            IComparer comparer = new InterfaceComport.PortNameComparer();
            Assert.Equal(expected, comparer.Compare(a, b));
        }

        [Fact]
        public void Connection_to_an_absent_port_fails_to_open_and_refuses_to_transmit()
        {
            using var connection = new Connection("/dev/ttyTalralorAbsent", 115200, 8, StopBits.One, Parity.None);
            Assert.Equal("/dev/ttyTalralorAbsent", connection.InstanceName);

            Assert.Contains("/dev/ttyTalralorAbsent", Assert.ThrowsAny<Exception>(() => connection.Open()).Message);
            Assert.False(connection.IsOpen);
            Assert.Throws<ConnectionClosedException>(() => connection.TransmitData(new byte[] { 1 }, 0, 1));
        }
    }
}
