/*
 * Persists device records as text files with the .record extension in one folder, one file per
 * record. Each file holds tab-separated name/value lines whose values are byte arrays written
 * through BinaryString: the address packed into 7 bytes, each encryption key into 27 and the peer
 * identity key into 23. GetAllRecords reads every file back. WriteRecord picks a file name on the
 * first write and stores the path in the record, so later writes and EraseRecord reach the same
 * file. The four record methods do nothing when the folder path is null or the folder does not
 * exist, and they log errors instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Adapter
{
    // ##### SHORT DESCRIPTION #####
    // DeviceDatabaseStorageFolder is a device database implementation that writes
    // the data in the given folder on the local storage device of the computer.
    internal class DeviceDatabaseStorageFolder : IDeviceDatabaseStorageFolder
    {
        /// <summary>
        /// Separates the name from the value on each line. When reading, a line that does not split
        /// into exactly two non-empty parts is ignored.
        /// </summary>
        private const char kvpSeperator = '\t';

        /// <summary>
        /// Names are matched by exact text when reading, including the trailing space in the peer
        /// key name. Changing one leaves existing files without that property. The description line
        /// only labels the file for people and is never parsed back.
        /// </summary>
        private const string propDesc = "Description";
        private const string propAddress = "Address";
        private const string propLocalEncKey = "LocalEncKey";
        private const string propPeerEncKey = "PeerEncKey ";
        private const string propPeerIdKey = "KeyPeerIdKey";

        private string _storageFolderPath = null;
        public string StorageFolderPath
        {
            get
            {
                return _storageFolderPath;
            }
            private set
            {
                _storageFolderPath = value;
            }
        }

        private readonly ILog _log;
        public ILog Log
        {
            get
            {
                return _log;
            }
        }

        public DeviceDatabaseStorageFolder(string folderPath)
        {
            _log = LogManager.GetLogger("Talralor.Bluetooth.Adapter.DeviceDatabaseStorageFolder");

            StorageFolderPath = folderPath;
        }

        /// <summary>
        /// Returns an empty list when the folder is not configured. A file that fails to read is
        /// logged and skipped. A failure while listing the folder is logged, and the records
        /// gathered so far are returned.
        /// </summary>
        public IReadOnlyList<DeviceRecord> GetAllRecords()
        {
            List<DeviceRecord> recordList = new List<DeviceRecord>();
            if (!IsConfigured())
            {
                return recordList;
            }

            try
            {
                string[] recordFiles = Directory.GetFiles(StorageFolderPath, "*.record");
                for (int i = 0; i < recordFiles.Length; i++)
                {
                    DeviceRecord deviceRecord = null;
                    try
                    {
                        // read record file
                        deviceRecord = ReadRecord(recordFiles[i]);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to read record file '" + recordFiles[i] + "'", ex);
                    }
                    if (deviceRecord != null)
                    {
                        recordList.Add(deviceRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to search record files", ex);
            }

            return new ReadOnlyCollection<DeviceRecord>(recordList);
        }

        /// <summary>
        /// The first write of a record creates a new file in the folder; later writes overwrite the
        /// file whose path the record carries. The path is stored only after the write succeeded,
        /// and any failure is logged and swallowed.
        /// </summary>
        public void WriteRecord(DeviceRecord record)
        {
            if (!IsConfigured())
            {
                return;
            }

            try
            {
                string recordFilePath;
                if (string.IsNullOrWhiteSpace(record.RecordFilePath))
                {
                    // generate a filename
                    recordFilePath = Path.Combine(StorageFolderPath, GenerateRecordFilename());
                }
                else
                {
                    recordFilePath = record.RecordFilePath;
                }

                WriteRecord(recordFilePath, record);
                
                record.RecordFilePath = recordFilePath;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to store record", ex);
                return;
            }
        }

        /// <summary>
        /// A record that was never written has no path, so File.Delete throws and the error is
        /// logged. A path whose file is already gone is not an error for File.Delete.
        /// </summary>
        public void EraseRecord(DeviceRecord record)
        {
            if (!IsConfigured())
            {
                return;
            }

            try
            {
                File.Delete(record.RecordFilePath);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to delete record file '" + record.RecordFilePath + "'", ex);
            }
        }

        /// <summary>
        /// Deletes only files with the .record extension and carries on past each file that fails
        /// to delete.
        /// </summary>
        public void EraseAllRecords()
        {
            if (!IsConfigured())
            {
                return;
            }

            try
            {
                DirectoryInfo di = new DirectoryInfo(StorageFolderPath);
                FileInfo[] files = di.GetFiles("*.record");
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo file = files[i];
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to delete record file '" + file.Name + "'", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to delete all record files", ex);
            }
        }

        /// <summary>
        /// Built from the local clock down to milliseconds, so generated names differ only when
        /// writes fall in different milliseconds.
        /// </summary>
        private string GenerateRecordFilename()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".record";
        }

        /// <summary>
        /// Checked on every call, so a folder created after construction takes effect, and a folder
        /// deleted later turns the methods into no-ops.
        /// </summary>
        private bool IsConfigured()
        {
            if ((StorageFolderPath != null) && (Directory.Exists(StorageFolderPath)))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Rebuilds a record from one file and remembers the file path in it. Optional keys missing
        /// from the file stay null. A value of the wrong byte length converts to null instead of
        /// throwing.
        /// </summary>
        private DeviceRecord ReadRecord(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();

                // read lines from file
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] parts = line.Split(new char[] { kvpSeperator }, StringSplitOptions.RemoveEmptyEntries);
                    // A repeated name makes Dictionary.Add throw, which drops the whole file in
                    // GetAllRecords.
                    if (parts.Length == 2)
                    {
                        // store
                        properties.Add(parts[0], parts[1]);
                    }
                }

                // check properties
                if (!properties.ContainsKey(propAddress))
                {
                    throw new Exception("Address not found in file");
                }

                // convert address
                BluetoothAddress address = ConvertP2ByteArrayToBluetoothAddress(BinaryString.GetBytes(properties[propAddress]));

                // convert local encryption key
                EncKey localEncKey = null;
                if (properties.ContainsKey(propLocalEncKey))
                {
                    localEncKey = ConvertP3ByteArrayToEncKey(BinaryString.GetBytes(properties[propLocalEncKey]));
                }

                // convert peer encryption key
                EncKey peerEncKey = null;
                if (properties.ContainsKey(propPeerEncKey))
                {
                    peerEncKey = ConvertP3ByteArrayToEncKey(BinaryString.GetBytes(properties[propPeerEncKey]));
                }

                // convert peer identity key
                IdKey peerIdKey = null;
                if (properties.ContainsKey(propPeerIdKey))
                {
                    peerIdKey = ConvertP4ByteArrayToIdKey(BinaryString.GetBytes(properties[propPeerIdKey]));
                }

                return new DeviceRecord(address, localEncKey, peerEncKey, peerIdKey) { RecordFilePath = filePath };
            }
        }

        /// <summary>
        /// File.CreateText replaces any existing content. The whole text is built first and written
        /// in one call. Keys that are null get no line, so they read back as null.
        /// </summary>
        private void WriteRecord(string filePath, DeviceRecord record)
        {
            using (StreamWriter sw = File.CreateText(filePath))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(propDesc + kvpSeperator + record.Address.ToString(Endianness.LittleEndian));
                sb.AppendLine(propAddress + kvpSeperator + BinaryString.ToString(ConvertBluetoothAddressToP2ByteArray(record.Address)));
                if (record.LocalEncKey != null)
                {
                    sb.AppendLine(propLocalEncKey + kvpSeperator + BinaryString.ToString(ConvertEncKeyToP3ByteArray(record.LocalEncKey)));  // ### LOCAL ###
                }
                if (record.PeerEncKey != null)
                {
                    sb.AppendLine(propPeerEncKey + kvpSeperator + BinaryString.ToString(ConvertEncKeyToP3ByteArray(record.PeerEncKey)));  // ### REMOTE ###
                }
                if (record.PeerIdKey != null)
                {
                    sb.AppendLine(propPeerIdKey + kvpSeperator + BinaryString.ToString(ConvertIdKeyToP4ByteArray(record.PeerIdKey)));
                }
                sw.Write(sb);
            }
        }

        /// <summary>
        /// Layout: byte 0 is 1 for a public address and 0 otherwise, and bytes 1 to 6 hold the
        /// address in big-endian order.
        /// </summary>
        private static byte[] ConvertBluetoothAddressToP2ByteArray(BluetoothAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }


            byte[] outArray = new byte[7];

            outArray[0] = (byte)(address.IsPublic ? 1 : 0);
            Array.Copy(address.GetAddress(Endianness.BigEndian), 0, outArray, 1, 6);

            return outArray;
        }

        private static BluetoothAddress ConvertP2ByteArrayToBluetoothAddress(byte[] p2ByteArray)
        {
            if ((p2ByteArray == null) || (p2ByteArray.Length != 7))
            {
                return null;
            }

            // Any non-zero flag byte reads as public.
            bool isPublic = p2ByteArray[0] != 00;


            byte[] address = new byte[6];
            Array.Copy(p2ByteArray, 1, address, 0, 6);

            return new BluetoothAddress(isPublic, address, Endianness.BigEndian);
        }

        /// <summary>
        /// Layout of the 27 bytes: 0 to 15 the long-term key, left-aligned with zero padding when
        /// shorter; 16 a flag byte; 17 to 18 EDIV; 19 to 26 Rand. The key must be at most 16 bytes,
        /// EDIV at least 2 bytes and Rand at least 8 bytes.
        /// </summary>
        private static byte[] ConvertEncKeyToP3ByteArray(EncKey encKey)
        {
            if (encKey == null)
            {
                throw new ArgumentNullException("encKey");
            }


            byte[] outArray = new byte[16 + 2 + 8 + 1];


            // ##### Ltk #####
            Array.Copy(encKey.EncInfo.LongTermKey, 0, outArray, 0, encKey.EncInfo.LongTermKey.Length);


            // ##### Ltk length, Mitm and LESC #####
            byte ltklength_mitm_lesc = 0x00;
            if (encKey.EncInfo.Lesc)
            {
                ltklength_mitm_lesc |= 0x01;
            }
            if (encKey.EncInfo.Auth)
            {
                ltklength_mitm_lesc |= 0x02;
            }
            // Bit 0 is LESC, bit 1 the Auth (MITM) flag, and bits 2 to 7 the key length. Example:
            // a 16-byte key with both flags gives 0x01 | 0x02 | (16 << 2) = 0x43.
            ltklength_mitm_lesc |= (byte)((encKey.EncInfo.LongTermKey.Length & 0x3F) << 2);

            outArray[16] = ltklength_mitm_lesc;


            // ##### EDIV #####
            Array.Copy(encKey.MasterIdentification.Ediv, 0, outArray, 17, 2);


            // ##### RAND #####
            Array.Copy(encKey.MasterIdentification.Rand, 0, outArray, 19, 8);


            return outArray;
        }

        private static EncKey ConvertP3ByteArrayToEncKey(byte[] p3ByteArray)
        {
            if ((p3ByteArray == null) || (p3ByteArray.Length != 27))
            {
                return null;
            }


            // ##### Ltk length, Mitm and LESC #####
            bool lesc = (p3ByteArray[16] & 0x01) != 0;
            bool mitm = (p3ByteArray[16] & 0x02) != 0;
            // Reversing the example above, 0x43 gives LESC and MITM set and (0x43 >> 2) & 0x3F =
            // 16. The length field must not exceed 16 for the copy below to take only key bytes.
            int ltkLength = (p3ByteArray[16] >> 2) & 0x3f;


            // ##### Ltk #####
            byte[] ltk = new byte[ltkLength];
            Array.Copy(p3ByteArray, 0, ltk, 0, ltkLength);


            // ##### EDIV #####
            byte[] ediv = new byte[2];
            Array.Copy(p3ByteArray, 17, ediv, 0, 2);


            // ##### RAND #####
            byte[] rand = new byte[8];
            Array.Copy(p3ByteArray, 19, rand, 0, 8);


            // ##### EncKey #####
            EncKey encKey = new EncKey(
                new EncryptionInformation(
                    ltk,
                    mitm,
                    lesc
                    ),
                new MasterIdentification(
                    ediv,
                    rand
                    )
                );


            return encKey;
        }

        /// <summary>
        /// Layout of the 23 bytes: 0 to 15 the identity resolving key, 16 the public flag of the
        /// identity address, and 17 to 22 that address in big-endian order.
        /// </summary>
        private static byte[] ConvertIdKeyToP4ByteArray(IdKey idKey)
        {
            if (idKey == null)
            {
                throw new ArgumentNullException("idKey");
            }


            byte[] outArray = new byte[16 + 1 + 6];

            Array.Copy(idKey.IdInfo.Data, 0, outArray, 0, idKey.IdInfo.Data.Length);


            outArray[16] = (byte)(idKey.IdAddrInfo.IsPublic ? 0x01 : 0x00);
            Array.Copy(idKey.IdAddrInfo.GetAddress(Endianness.BigEndian), 0, outArray, 17, 6);


            return outArray;
        }

        private static IdKey ConvertP4ByteArrayToIdKey(byte[] p4ByteArray)
        {
            if ((p4ByteArray == null) || (p4ByteArray.Length != 23))
            {
                return null;
            }


            byte[] idArray = new byte[16];
            Array.Copy(p4ByteArray, 0, idArray, 0, 16);


            // Any non-zero flag byte reads as public, as in the address conversion.
            bool isPublic = p4ByteArray[16] != 0x00;


            return new IdKey(new BluetoothAddress(isPublic, p4ByteArray, 17, Endianness.BigEndian), new Irk(idArray));
        }
    }
}
