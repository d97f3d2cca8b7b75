using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Talralor.BleLibrary.Service.DFU;
using Xunit;
using BasicDfuFile = Talralor.BleLibrary.Service.DFU.Basic.DfuFile;
using BasicImageType = Talralor.BleLibrary.Service.DFU.Basic.DfuFirmwareImageType;
using SignedDfuFile = Talralor.BleLibrary.Service.DFU.Signed.DfuFile;
using SignedImageType = Talralor.BleLibrary.Service.DFU.Signed.DfuFirmwareImageType;

namespace Talralor.BleLibrary.Tests
{
    public class DfuFileTests
    {
        private const string Options = "{\"FileVersion\":1,\"CompatibleSoftdevices\":[140],\"CompatibleServices\":[{\"ServiceUuid\":\"00001530-1212-efde-1523-785feabcd123\"}]}";

        /// <summary>One Intel-HEX record with its checksum.</summary>
        internal static string Record(byte type, ushort offset, params byte[] data)
        {
            var bytes = new byte[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, type }.Concat(data).ToList();
            bytes.Add((byte)(-bytes.Sum(b => b)));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        internal static MemoryStream Zip(params (string Name, byte[] Data)[] entries)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, data) in entries)
                {
                    using (var entryStream = archive.CreateEntry(name).Open())
                    {
                        entryStream.Write(data, 0, data.Length);
                    }
                }
            }
            stream.Position = 0;
            return stream;
        }

        internal static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

        // Application at 0x1F000: 4 bytes, a gap of 2, then 2 bytes.
        private static readonly string ApplicationHex = string.Join("\r\n",
            Record(4, 0, 0x00, 0x01),
            Record(0, 0xF000, 0x10, 0x20, 0x30, 0x40),
            Record(0, 0xF006, 0x70, 0x80),
            Record(1, 0));

        private static readonly string BootloaderHex = string.Join("\n",
            Record(4, 0, 0x00, 0x07),
            Record(0, 0x8000, 0xAA),
            Record(1, 0));

        [Fact]
        public void BasicDfuFileReadsOptionsAndHexImages()
        {
            var file = new BasicDfuFile(Zip(("update/options.json", Text(Options)), ("update/app.hex", Text(ApplicationHex)), ("bl.hex", Text(BootloaderHex))), null, "pkg");

            Assert.Equal("pkg", file.Name);
            Assert.Equal(new ushort[] { 140 }, file.Options.CompatibleSoftdevices);
            Assert.Equal("00001530-1212-efde-1523-785feabcd123", file.Options.CompatibleServices.Single().ServiceUuid);
            Assert.Equal(BasicImageType.Application, file.Application.Type);
            Assert.Equal(0x1F000u, file.Application.Address);
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x40, 0xFF, 0xFF, 0x70, 0x80 }, file.Application.Data);
            Assert.Equal(0x78000u, file.Bootloader.Address);
            Assert.Equal(new byte[] { 0xAA }, file.Bootloader.Data);
            Assert.Null(file.Softdevice);
        }

        [Theory]
        [InlineData(null, "Missing option definition in DFU")]
        [InlineData("{\"FileVersion\":2}", "DFU version not supported")]
        public void BasicDfuFileRefusesMissingOrUnknownOptions(string options, string message)
        {
            var entries = options == null
                ? new[] { ("app.hex", Text(ApplicationHex)) }
                : new[] { ("app.hex", Text(ApplicationHex)), ("options.json", Text(options)) };

            var exception = Assert.Throws<DfuFileInvalidException>(() => new BasicDfuFile(Zip(entries)));
            Assert.Equal(message, exception.Message);
        }

        [Fact]
        public void HexRecordWithWrongChecksumIsRefused()
        {
            var broken = ApplicationHex.Replace(":04F00000", ":04F00001");

            var exception = Assert.Throws<Exception>(() => new BasicDfuFile(Zip(("options.json", Text(Options)), ("app.hex", Text(broken)))));
            Assert.Equal("invalid checksum", exception.Message);
        }

        [Fact]
        public void SignedDfuFilePairsInitDataWithFirmwareFromTheManifest()
        {
            const string manifest = "{\"manifest\":{\"application\":{\"bin_file\":\"app.bin\",\"dat_file\":\"app.dat\"}," +
                                    "\"softdevice_bootloader\":{\"bin_file\":\"sd_bl.bin\",\"dat_file\":\"sd_bl.dat\"}}}";
            var file = new SignedDfuFile(Zip(("manifest.json", Text(manifest)), ("pkg/app.bin", new byte[] { 1, 2, 3 }), ("pkg/app.dat", new byte[] { 9 }),
                ("sd_bl.bin", new byte[] { 4, 5 }), ("sd_bl.dat", new byte[] { 8 })));

            Assert.Equal(new[] { SignedImageType.SoftdeviceAndBootloader, SignedImageType.Application }, file.ImageList.Select(i => i.Type));
            Assert.Equal(new byte[] { 9 }, file.Application.Setup);
            Assert.Equal(new byte[] { 1, 2, 3 }, file.Application.Firmware);
            Assert.Equal(new byte[] { 4, 5 }, file.SoftdeviceAndBootloader.Firmware);
            Assert.Null(file.Bootloader);
        }

        [Fact]
        public void SignedDfuFileWithoutManifestIsRefused()
        {
            var exception = Assert.Throws<DfuFileInvalidException>(() => new SignedDfuFile(Zip(("app.bin", new byte[] { 1 }))));
            Assert.Equal("DFU file has no manifest", exception.Message);
        }
    }
}
