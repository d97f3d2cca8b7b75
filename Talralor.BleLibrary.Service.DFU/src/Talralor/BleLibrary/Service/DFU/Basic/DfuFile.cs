/*
 * Opens a zip package, optionally password protected, and walks its entries once with a
 * forward-only reader. Every .json entry is deserialized into Options, and every .hex entry is
 * parsed into a DfuFirmwareImage that is appended to ImageList. After all entries are read, the
 * package is rejected unless options were found and declare file version 1. The Application,
 * Bootloader and Softdevice properties then pick from ImageList by the type each image derived
 * from its own start address.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SharpCompress.Readers;
using SharpCompress.Readers.Zip;

namespace Talralor.BleLibrary.Service.DFU.Basic
{

    public class DfuFile : IDfuFile

    {

        public string Name { get; private set; }



        /// <summary>
        /// Returns the first image classified as Application, or null when there is none; if there
        /// are several, the later ones are reachable only through ImageList.
        /// </summary>
        public DfuFirmwareImage Application => ImageList.FirstOrDefault(t => t.Type == DfuFirmwareImageType.Application);



        public DfuFirmwareImage Bootloader => ImageList.FirstOrDefault(t => t.Type == DfuFirmwareImageType.Bootloader);



        public DfuFirmwareImage Softdevice => ImageList.FirstOrDefault(t => t.Type == DfuFirmwareImageType.Softdevice);



        public System.Collections.Generic.List<DfuFirmwareImage> ImageList { get; private set; }



        public DfuFileOptions Options { get; private set; }



        public DfuFile(Stream stream, string password = null, string name = "")

        {

            Name = name;

            ImageList = new System.Collections.Generic.List<DfuFirmwareImage>();



            // ReadZipFile has to run inside this block, because the reader is disposed when the
            // block ends.
            using (IReader reader = ZipReader.Open(stream, new ReaderOptions {Password = password}))

            {

                ReadZipFile(reader);

            }

        }



        private void ReadZipFile(IReader reader)

        {

            while (reader.MoveToNextEntry())

            {

                if (reader.Entry.IsDirectory)

                {

                    continue;

                }



                // Only the file name is tested, so .json and .hex entries are found in any folder
                // of the archive; a key that yields an empty name is skipped.
                var entryName = Path.GetFileName(reader.Entry.Key);

                if (string.IsNullOrEmpty(entryName))

                {

                    continue;

                }



                if (entryName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))

                {

                    var buffer = new byte[reader.Entry.Size];

                    reader.WriteEntryTo(new MemoryStream(buffer));

                    var optionsString = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

                    // When the archive has several .json entries, the last one read replaces any
                    // earlier options.
                    Options = JsonConvert.DeserializeObject<DfuFileOptions>(optionsString);

                }

                else if (entryName.EndsWith(".hex", StringComparison.OrdinalIgnoreCase))

                {

                    var buffer = new byte[reader.Entry.Size];

                    reader.WriteEntryTo(new MemoryStream(buffer));

                    ImageList.Add(new DfuFirmwareImage(buffer));

                }

            }



            // Both checks run only after the whole archive is read, so the order of entries does
            // not matter.
            if (Options == null)

            {

                throw new DfuFileInvalidException("Missing option definition in DFU");

            }



            if (Options.FileVersion != 1)

            {

                throw new DfuFileInvalidException("DFU version not supported");

            }

        }

    }



    public class DfuFileOptions

    {

        public int FileVersion { get; set; }

        public System.Collections.Generic.List<DfuServiceDefinition> CompatibleServices { get; set; }

        public System.Collections.Generic.List<ushort> CompatibleSoftdevices { get; set; }

    }

}
