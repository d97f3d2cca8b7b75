/*
 * Reads a zip-packaged firmware update from a stream, optionally with a password, and turns it
 * into typed firmware images. The constructor opens the archive with SharpCompress and passes the
 * forward-only reader to ExtractDfuPackage. That method buffers the manifest.json text and every
 * .bin and .dat entry under its bare file name. Once the whole archive has been read, it
 * deserializes the manifest with Newtonsoft.Json, and each section that names both files becomes a
 * DfuFirmwareImage with the .dat bytes as Setup and the .bin bytes as Firmware. The typed
 * properties then pick images of each kind out of ImageList.
 */
using Newtonsoft.Json;
using SharpCompress.Readers;
using SharpCompress.Readers.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Talralor.BleLibrary.Service.DFU.Signed
{
    public class DfuFile : IDfuFile
    {
        private string name;
        private List<DfuFirmwareImage> imageList;

        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        public DfuFirmwareImage Application
        {
            get
            {
                // Returns null when no image of this type is in the list; the other three typed
                // properties use the same lookup.
                return this.ImageList.FirstOrDefault(i => i.Type == DfuFirmwareImageType.Application);
            }
        }

        public DfuFirmwareImage Bootloader
        {
            get
            {
                return this.ImageList.FirstOrDefault(i => i.Type == DfuFirmwareImageType.Bootloader);
            }
        }

        public DfuFirmwareImage Softdevice
        {
            get
            {
                return this.ImageList.FirstOrDefault(i => i.Type == DfuFirmwareImageType.Softdevice);
            }
        }

        public DfuFirmwareImage SoftdeviceAndBootloader
        {
            get
            {
                return this.ImageList.FirstOrDefault(i => i.Type == DfuFirmwareImageType.SoftdeviceAndBootloader);
            }
        }

        /// <summary>
        /// Returns the field itself, so callers see and can change the live list. After
        /// construction it holds images in the order SoftdeviceAndBootloader, Softdevice,
        /// Bootloader, Application, skipping any that the manifest leaves out.
        /// </summary>
        public List<DfuFirmwareImage> ImageList
        {
            get { return this.imageList; }
            private set { this.imageList = value; }
        }

        /// <summary>
        /// All extraction runs here, so a missing manifest, a referenced file absent from the
        /// archive or a duplicate file name surfaces as an exception from the constructor.
        /// </summary>
        public DfuFile(Stream stream, string password = null, string name = "")
        {
            this.Name = name;

            this.ImageList = new List<DfuFirmwareImage>();

            using (var reader = ZipReader.Open(stream, new ReaderOptions() { Password = password }))
            {
                this.ExtractDfuPackage(reader);
            }
        }

        /// <summary>
        /// Copies the entry the reader currently sits on into memory; it must run before the next
        /// MoveToNextEntry, since the reader cannot go back.
        /// </summary>
        private static byte[] ReadEntryData(IReader reader)
        {
            using (var memoryStream = new MemoryStream())
            {
                reader.WriteEntryTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private void ExtractDfuPackage(IReader reader)
        {
            string manifestString = null;
            Dictionary<string, byte[]> allFiles = new Dictionary<string, byte[]>();

            // The manifest may come before or after the files it names, so images are built only
            // after every entry has been read.
            while (reader.MoveToNextEntry())
            {
                if (!reader.Entry.IsDirectory)
                {
                    // Folder paths are dropped, so "a/app.bin" and "b/app.bin" both become
                    // "app.bin" and the second Add below throws ArgumentException.
                    string filenameKey = Path.GetFileName(reader.Entry.Key);

                    if (!string.IsNullOrEmpty(filenameKey))
                    {
                        // The match ignores case; if several entries are named manifest.json, the
                        // last one read wins.
                        if (filenameKey.Equals("manifest.json", StringComparison.OrdinalIgnoreCase))
                        {
                            var data = ReadEntryData(reader);

                            manifestString = Encoding.UTF8.GetString(data, 0, data.Length);
                        }
                        else if (filenameKey.EndsWith(".bin", StringComparison.OrdinalIgnoreCase) || filenameKey.EndsWith(".dat", StringComparison.OrdinalIgnoreCase))
                        {
                            var data = ReadEntryData(reader);

                            // Keys keep their case and the dictionary compares them ordinally, so
                            // a manifest naming "App.bin" does not find an entry stored as
                            // "app.bin".
                            allFiles.Add(Path.GetFileName(reader.Entry.Key), data);
                        }
                    }
                }
            }

            // Also rejects a manifest.json entry that is present but empty.
            if (string.IsNullOrEmpty(manifestString))
            {
                throw new DfuFileInvalidException("DFU file has no manifest");
            }

            /* Parse manifest file */
            ManifestJson manifest = (ManifestJson)(new JsonSerializer() { Formatting = Formatting.Indented }).Deserialize(new JsonTextReader(new StringReader(manifestString)), typeof(ManifestJson));

            // A section is used only if it is present and both names are set. These checks read
            // manifest.Manifest directly, so the JSON needs a top-level "manifest" object.
            // Example: {"application":{"bin_file":"app.bin","dat_file":"app.dat"}} yields one
            // Application image with Setup set to the app.dat bytes and Firmware set to the
            // app.bin bytes. A name that is not in the archive makes the indexer throw
            // KeyNotFoundException.
            if (manifest.Manifest.BootloaderAndSoftdevice != null && !string.IsNullOrEmpty(manifest.Manifest.BootloaderAndSoftdevice.BinaryFile) && !string.IsNullOrEmpty(manifest.Manifest.BootloaderAndSoftdevice.DataFile))
            {
                this.ImageList.Add(new DfuFirmwareImage(DfuFirmwareImageType.SoftdeviceAndBootloader, (allFiles == null) ? null : allFiles[manifest.Manifest.BootloaderAndSoftdevice.DataFile],
                                                                                                    (allFiles == null) ? null : allFiles[manifest.Manifest.BootloaderAndSoftdevice.BinaryFile]));
            }

            if (manifest.Manifest.Softdevice != null && !string.IsNullOrEmpty(manifest.Manifest.Softdevice.BinaryFile) && !string.IsNullOrEmpty(manifest.Manifest.Softdevice.DataFile))
            {
                this.ImageList.Add(new DfuFirmwareImage(DfuFirmwareImageType.Softdevice, (allFiles == null) ? null : allFiles[manifest.Manifest.Softdevice.DataFile],
                                                                                         (allFiles == null) ? null : allFiles[manifest.Manifest.Softdevice.BinaryFile]));
            }

            if (manifest.Manifest.Bootloader != null && !string.IsNullOrEmpty(manifest.Manifest.Bootloader.BinaryFile) && !string.IsNullOrEmpty(manifest.Manifest.Bootloader.DataFile))
            {
                this.ImageList.Add(new DfuFirmwareImage(DfuFirmwareImageType.Bootloader, (allFiles == null) ? null : allFiles[manifest.Manifest.Bootloader.DataFile],
                                                                                         (allFiles == null) ? null : allFiles[manifest.Manifest.Bootloader.BinaryFile]));
            }

            if (manifest.Manifest.Application != null && !string.IsNullOrEmpty(manifest.Manifest.Application.BinaryFile) && !string.IsNullOrEmpty(manifest.Manifest.Application.DataFile))
            {
                this.ImageList.Add(new DfuFirmwareImage(DfuFirmwareImageType.Application, (allFiles == null) ? null : allFiles[manifest.Manifest.Application.DataFile],
                                                                                           (allFiles == null) ? null : allFiles[manifest.Manifest.Application.BinaryFile]));
            }
        }
    }
}
