/*
 * Wraps the 64-byte supported-commands bitmask reported by a controller and exposes one Boolean
 * per command. Each property tests a single bit: the number in the comment above each group is the
 * octet index, and the mask picks the bit within it. A set bit makes the property true. The
 * constructor only checks that the array is non-null and exactly 64 bytes long, then keeps the
 * caller's array rather than a copy. Changes made to that array, or through Bitmask, therefore
 * change what every property returns.
 */
using System;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Hci.Common
{
    public class SupportedCommands : ISupportedCommands
    {

        readonly byte[] bitmask;
        /// <summary>
        /// Returns the stored array itself rather than a copy, so writing into it changes what
        /// every property below reports.
        /// </summary>
        public byte[] Bitmask
        {
            get { return bitmask; }
        }

        // 0
        public Boolean Disconnect { get { return ((Bitmask[0] & 0x20) != 0); } }

        // 1
        public Boolean Authentication_Requested { get { return ((Bitmask[1] & 0x80) != 0); } }

        // 5
        public Boolean Set_Event_Mask { get { return ((Bitmask[5] & 0x40) != 0); } }
        /// <summary>
        /// Set_Event_Mask and Reset share octet 5. A value of 0xC0 there makes both true, while
        /// 0x40 makes only Set_Event_Mask true.
        /// </summary>
        public Boolean Reset { get { return ((Bitmask[5] & 0x80) != 0); } }

        // 14
        public Boolean Read_Local_Version_Information { get { return ((Bitmask[14] & 0x8) != 0); } }
        /// <summary>
        /// Octet 14 skips mask 0x10, so that bit affects no property, while 0x08 and 0x20 are
        /// tested separately.
        /// </summary>
        public Boolean Read_Local_Supported_Features { get { return ((Bitmask[14] & 0x20) != 0); } }
        public Boolean Read_Local_Extended_Features { get { return ((Bitmask[14] & 0x40) != 0); } }
        /// <summary>
        /// Mask 0x80 is the top bit of octet 14. An octet value of 0xE8 sets all four octet-14
        /// properties.
        /// </summary>
        public Boolean Read_Buffer_Size { get { return ((Bitmask[14] & 0x80) != 0); } }

        // 15
        public Boolean Read_BD_ADDR { get { return ((Bitmask[15] & 0x02) != 0); } }
        /// <summary>
        /// Octet 15 is read only at bits 0x02 and 0x20. A value of 0x22 makes both Read_BD_ADDR and
        /// Read_RSSI true.
        /// </summary>
        public Boolean Read_RSSI { get { return ((Bitmask[15] & 0x20) != 0); } }

        // 25
        public Boolean LE_Set_Event_Mask { get { return ((Bitmask[25] & 0x01) != 0); } }
        /// <summary>
        /// Octet 25 is read at every bit except 0x08, so a value of 0xF7 sets all seven properties
        /// in this group.
        /// </summary>
        public Boolean LE_Read_Buffer_Size_v1 { get { return ((Bitmask[25] & 0x02) != 0); } }
        public Boolean LE_Read_Local_Supported_Features { get { return ((Bitmask[25] & 0x04) != 0); } }
        public Boolean LE_Set_Random_Address { get { return ((Bitmask[25] & 0x10) != 0); } }
        public Boolean LE_Set_Advertising_Parameters { get { return ((Bitmask[25] & 0x20) != 0); } }
        public Boolean LE_Read_Advertising_Physical_Channel_Tx_Power { get { return ((Bitmask[25] & 0x40) != 0); } }
        public Boolean LE_Set_Advertising_Data { get { return ((Bitmask[25] & 0x80) != 0); } }

        // 26
        public Boolean LE_Set_Scan_Response_Data { get { return ((Bitmask[26] & 0x01) != 0); } }
        /// <summary>
        /// Octets 26, 27 and 34 through 44 each map all eight masks, 0x01 through 0x80, to one
        /// property per bit.
        /// </summary>
        public Boolean LE_Set_Advertising_Enable { get { return ((Bitmask[26] & 0x02) != 0); } }
        public Boolean LE_Set_Scan_Parameters { get { return ((Bitmask[26] & 0x04) != 0); } }
        public Boolean LE_Set_Scan_Enable { get { return ((Bitmask[26] & 0x08) != 0); } }
        public Boolean LE_Create_Connection { get { return ((Bitmask[26] & 0x10) != 0); } }
        public Boolean LE_Create_Connection_Cancel { get { return ((Bitmask[26] & 0x20) != 0); } }
        public Boolean LE_Read_White_List_Size { get { return ((Bitmask[26] & 0x40) != 0); } }
        /// <summary>
        /// An octet-26 value of 0xFF makes every property from LE_Set_Scan_Response_Data to
        /// LE_Clear_White_List true.
        /// </summary>
        public Boolean LE_Clear_White_List { get { return ((Bitmask[26] & 0x80) != 0); } }

        // 27
        public Boolean LE_Add_Device_To_White_List { get { return ((Bitmask[27] & 0x01) != 0); } }
        /// <summary>
        /// An octet-27 value of 0x03 sets both this property and LE_Add_Device_To_White_List.
        /// </summary>
        public Boolean LE_Remove_Device_From_White_List { get { return ((Bitmask[27] & 0x02) != 0); } }
        public Boolean LE_Connection_Update { get { return ((Bitmask[27] & 0x04) != 0); } }
        public Boolean LE_Set_Host_Channel_Classification { get { return ((Bitmask[27] & 0x08) != 0); } }
        public Boolean LE_Read_Channel_Map { get { return ((Bitmask[27] & 0x10) != 0); } }
        public Boolean LE_Read_Remote_Features { get { return ((Bitmask[27] & 0x20) != 0); } }
        public Boolean LE_Encrypt { get { return ((Bitmask[27] & 0x40) != 0); } }
        /// <summary>
        /// LE_Rand tests the top bit, so it is true for any octet-27 value of 0x80 or more.
        /// </summary>
        public Boolean LE_Rand { get { return ((Bitmask[27] & 0x80) != 0); } }

        // 28
        public Boolean LE_Enable_Encryption { get { return ((Bitmask[28] & 0x01) != 0); } }
        /// <summary>
        /// Octet 28 is tested only with masks 0x01 to 0x40, and no property reads its top bit 0x80.
        /// </summary>
        public Boolean LE_Long_Term_Key_Request_Reply { get { return ((Bitmask[28] & 0x02) != 0); } }
        public Boolean LE_Long_Term_Key_Request_Negative_Reply { get { return ((Bitmask[28] & 0x04) != 0); } }
        public Boolean LE_Read_Supported_States { get { return ((Bitmask[28] & 0x08) != 0); } }
        public Boolean LE_Receiver_Test_v1 { get { return ((Bitmask[28] & 0x10) != 0); } }
        public Boolean LE_Transmitter_Test_v1 { get { return ((Bitmask[28] & 0x20) != 0); } }
        /// <summary>
        /// An octet-28 value of 0x7F makes all seven octet-28 properties true.
        /// </summary>
        public Boolean LE_Test_End { get { return ((Bitmask[28] & 0x40) != 0); } }

        // 33
        public Boolean LE_Remote_Connection_Parameter_Request_Reply { get { return ((Bitmask[33] & 0x10) != 0); } }
        /// <summary>
        /// Octet 33 uses only its upper four masks, so a value of 0x0F there leaves all four of its
        /// properties false.
        /// </summary>
        public Boolean LE_Remote_Connection_Parameter_Request_Negative_Reply { get { return ((Bitmask[33] & 0x20) != 0); } }
        public Boolean LE_Set_Data_Length { get { return ((Bitmask[33] & 0x40) != 0); } }
        public Boolean LE_Read_Suggested_Default_Data_Length { get { return ((Bitmask[33] & 0x80) != 0); } }

        // 34
        public Boolean LE_Write_Suggested_Default_Data_Length { get { return ((Bitmask[34] & 0x01) != 0); } }
        /// <summary>
        /// With an octet-34 value of 0x05, only LE_Write_Suggested_Default_Data_Length and
        /// LE_Generate_DHKey_v1 are true.
        /// </summary>
        public Boolean LE_Read_Local_P256_Public_Key { get { return ((Bitmask[34] & 0x02) != 0); } }
        public Boolean LE_Generate_DHKey_v1 { get { return ((Bitmask[34] & 0x04) != 0); } }
        public Boolean LE_Add_Device_To_Resolving_List { get { return ((Bitmask[34] & 0x08) != 0); } }
        public Boolean LE_Remove_Device_From_Resolving_List { get { return ((Bitmask[34] & 0x10) != 0); } }
        public Boolean LE_Clear_Resolving_List { get { return ((Bitmask[34] & 0x20) != 0); } }
        public Boolean LE_Read_Resolving_List_Size { get { return ((Bitmask[34] & 0x40) != 0); } }
        public Boolean LE_Read_Peer_Resolvable_Address { get { return ((Bitmask[34] & 0x80) != 0); } }

        // 35
        public Boolean LE_Read_Local_Resolvable_Address { get { return ((Bitmask[35] & 0x01) != 0); } }
        /// <summary>
        /// An octet-35 value of 0x12 makes LE_Set_Address_Resolution_Enable and LE_Read_PHY true
        /// and every other octet-35 property false.
        /// </summary>
        public Boolean LE_Set_Address_Resolution_Enable { get { return ((Bitmask[35] & 0x02) != 0); } }
        public Boolean LE_Set_Resolvable_Private_Address_Timeout { get { return ((Bitmask[35] & 0x04) != 0); } }
        public Boolean LE_Read_Maximum_Data_Length { get { return ((Bitmask[35] & 0x08) != 0); } }
        public Boolean LE_Read_PHY { get { return ((Bitmask[35] & 0x10) != 0); } }
        public Boolean LE_Set_Default_PHY { get { return ((Bitmask[35] & 0x20) != 0); } }
        public Boolean LE_Set_PHY { get { return ((Bitmask[35] & 0x40) != 0); } }
        /// <summary>
        /// LE_Receiver_Test_v2 is the top bit of octet 35, while LE_Transmitter_Test_v2 is the
        /// lowest bit of octet 36, so this pair spans two octets.
        /// </summary>
        public Boolean LE_Receiver_Test_v2 { get { return ((Bitmask[35] & 0x80) != 0); } }

        // 36
        public Boolean LE_Transmitter_Test_v2 { get { return ((Bitmask[36] & 0x01) != 0); } }
        public Boolean LE_Set_Advertising_Set_Random_Address { get { return ((Bitmask[36] & 0x02) != 0); } }
        public Boolean LE_Set_Extended_Advertising_Parameters { get { return ((Bitmask[36] & 0x04) != 0); } }
        public Boolean LE_Set_Extended_Advertising_Data { get { return ((Bitmask[36] & 0x08) != 0); } }
        public Boolean LE_Set_Extended_Scan_Response_Data { get { return ((Bitmask[36] & 0x10) != 0); } }
        public Boolean LE_Set_Extended_Advertising_Enable { get { return ((Bitmask[36] & 0x20) != 0); } }
        public Boolean LE_Read_Maximum_Advertising_Data_Length { get { return ((Bitmask[36] & 0x40) != 0); } }
        /// <summary>
        /// An octet-36 value of 0xC0 sets only LE_Read_Maximum_Advertising_Data_Length and
        /// LE_Read_Number_of_Supported_Advertising_Sets.
        /// </summary>
        public Boolean LE_Read_Number_of_Supported_Advertising_Sets { get { return ((Bitmask[36] & 0x80) != 0); } }

        // 37
        public Boolean LE_Remove_Advertising_Set { get { return ((Bitmask[37] & 0x01) != 0); } }
        public Boolean LE_Clear_Advertising_Sets { get { return ((Bitmask[37] & 0x02) != 0); } }
        /// <summary>
        /// An octet-37 value of 0x1C sets exactly the three periodic advertising properties at
        /// 0x04, 0x08 and 0x10.
        /// </summary>
        public Boolean LE_Set_Periodic_Advertising_Parameters { get { return ((Bitmask[37] & 0x04) != 0); } }
        public Boolean LE_Set_Periodic_Advertising_Data { get { return ((Bitmask[37] & 0x08) != 0); } }
        public Boolean LE_Set_Periodic_Advertising_Enable { get { return ((Bitmask[37] & 0x10) != 0); } }
        public Boolean LE_Set_Extended_Scan_Parameters { get { return ((Bitmask[37] & 0x20) != 0); } }
        public Boolean LE_Set_Extended_Scan_Enable { get { return ((Bitmask[37] & 0x40) != 0); } }
        public Boolean LE_Extended_Create_Connection { get { return ((Bitmask[37] & 0x80) != 0); } }

        // 38
        public Boolean LE_Periodic_Advertising_Create_Sync { get { return ((Bitmask[38] & 0x01) != 0); } }
        public Boolean LE_Periodic_Advertising_Create_Sync_Cancel { get { return ((Bitmask[38] & 0x02) != 0); } }
        public Boolean LE_Periodic_Advertising_Terminate_Sync { get { return ((Bitmask[38] & 0x04) != 0); } }
        public Boolean LE_Add_Device_To_Periodic_Advertiser_List { get { return ((Bitmask[38] & 0x08) != 0); } }
        public Boolean LE_Remove_Device_From_Periodic_Advertiser_List { get { return ((Bitmask[38] & 0x10) != 0); } }
        public Boolean LE_Clear_Periodic_Advertiser_List { get { return ((Bitmask[38] & 0x20) != 0); } }
        public Boolean LE_Read_Periodic_Advertiser_List_Size { get { return ((Bitmask[38] & 0x40) != 0); } }
        /// <summary>
        /// An octet-38 value of 0x80 sets only LE_Read_Transmit_Power and leaves the sync and
        /// advertiser-list properties false.
        /// </summary>
        public Boolean LE_Read_Transmit_Power { get { return ((Bitmask[38] & 0x80) != 0); } }

        // 39
        public Boolean LE_Read_RF_Path_Compensation { get { return ((Bitmask[39] & 0x01) != 0); } }
        /// <summary>
        /// An octet-39 value of 0x03 sets both RF path compensation properties.
        /// </summary>
        public Boolean LE_Write_RF_Path_Compensation { get { return ((Bitmask[39] & 0x02) != 0); } }
        public Boolean LE_Set_Privacy_Mode { get { return ((Bitmask[39] & 0x04) != 0); } }
        public Boolean LE_Receiver_Test_v3 { get { return ((Bitmask[39] & 0x08) != 0); } }
        /// <summary>
        /// LE_Receiver_Test_v3 and LE_Transmitter_Test_v3 are the adjacent bits 0x08 and 0x10 of
        /// octet 39, so an octet value of 0x18 sets both.
        /// </summary>
        public Boolean LE_Transmitter_Test_v3 { get { return ((Bitmask[39] & 0x10) != 0); } }
        public Boolean LE_Set_Connectionless_CTE_Transmit_Parameters { get { return ((Bitmask[39] & 0x20) != 0); } }
        public Boolean LE_Set_Connectionless_CTE_Transmit_Enable { get { return ((Bitmask[39] & 0x40) != 0); } }
        public Boolean LE_Set_Connectionless_IQ_Sampling_Enable { get { return ((Bitmask[39] & 0x80) != 0); } }

        // 40
        public Boolean LE_Set_Connection_CTE_Receive_Parameters { get { return ((Bitmask[40] & 0x01) != 0); } }
        /// <summary>
        /// Octet-40 bits 0x01 to 0x08 hold the four connection CTE properties, so a value of 0x0F
        /// sets all of them.
        /// </summary>
        public Boolean LE_Set_Connection_CTE_Transmit_Parameters { get { return ((Bitmask[40] & 0x02) != 0); } }
        public Boolean LE_Connection_CTE_Request_Enable { get { return ((Bitmask[40] & 0x04) != 0); } }
        public Boolean LE_Connection_CTE_Response_Enable { get { return ((Bitmask[40] & 0x08) != 0); } }
        public Boolean LE_Read_Antenna_Information { get { return ((Bitmask[40] & 0x10) != 0); } }
        public Boolean LE_Set_Periodic_Advertising_Receive_Enable { get { return ((Bitmask[40] & 0x20) != 0); } }
        public Boolean LE_Periodic_Advertising_Sync_Transfer { get { return ((Bitmask[40] & 0x40) != 0); } }
        public Boolean LE_Periodic_Advertising_Set_Info_Transfer { get { return ((Bitmask[40] & 0x80) != 0); } }

        // 41
        public Boolean LE_Set_Periodic_Advertising_Sync_Transfer_Parameters { get { return ((Bitmask[41] & 0x01) != 0); } }
        public Boolean LE_Set_Default_Periodic_Advertising_Sync_Transfer_ { get { return ((Bitmask[41] & 0x02) != 0); } }
        public Boolean LE_Generate_DHKey_v2 { get { return ((Bitmask[41] & 0x04) != 0); } }
        /// <summary>
        /// Read_Local_Simple_Pairing_Options, at 0x08, is the only property in octets 25 to 45
        /// whose name lacks the LE_ prefix.
        /// </summary>
        public Boolean Read_Local_Simple_Pairing_Options { get { return ((Bitmask[41] & 0x08) != 0); } }
        public Boolean LE_Modify_Sleep_Clock_Accuracy { get { return ((Bitmask[41] & 0x10) != 0); } }
        /// <summary>
        /// This property is bit 0x20 of octet 41, while LE_Read_Buffer_Size_v1 is bit 0x02 of octet
        /// 25, so the two are independent and can both be true.
        /// </summary>
        public Boolean LE_Read_Buffer_Size_v2 { get { return ((Bitmask[41] & 0x20) != 0); } }
        public Boolean LE_Read_ISO_TX_Sync { get { return ((Bitmask[41] & 0x40) != 0); } }
        /// <summary>
        /// LE_Set_CIG_Parameters is the top bit of octet 41, and LE_Set_CIG_Parameters_Test is the
        /// lowest bit of octet 42.
        /// </summary>
        public Boolean LE_Set_CIG_Parameters { get { return ((Bitmask[41] & 0x80) != 0); } }

        // 42
        public Boolean LE_Set_CIG_Parameters_Test { get { return ((Bitmask[42] & 0x01) != 0); } }
        public Boolean LE_Create_CIS { get { return ((Bitmask[42] & 0x02) != 0); } }
        public Boolean LE_Remove_CIG { get { return ((Bitmask[42] & 0x04) != 0); } }
        public Boolean LE_Accept_CIS_Request { get { return ((Bitmask[42] & 0x08) != 0); } }
        public Boolean LE_Reject_CIS_Request { get { return ((Bitmask[42] & 0x10) != 0); } }
        public Boolean LE_Create_BIG { get { return ((Bitmask[42] & 0x20) != 0); } }
        public Boolean LE_Create_BIG_Test { get { return ((Bitmask[42] & 0x40) != 0); } }
        /// <summary>
        /// An octet-42 value of 0xE0 sets only LE_Create_BIG, LE_Create_BIG_Test and
        /// LE_Terminate_BIG.
        /// </summary>
        public Boolean LE_Terminate_BIG { get { return ((Bitmask[42] & 0x80) != 0); } }

        // 43
        public Boolean LE_BIG_Create_Sync { get { return ((Bitmask[43] & 0x01) != 0); } }
        public Boolean LE_BIG_Terminate_Sync { get { return ((Bitmask[43] & 0x02) != 0); } }
        public Boolean LE_Request_Peer_SCA { get { return ((Bitmask[43] & 0x04) != 0); } }
        public Boolean LE_Setup_ISO_Data_Path { get { return ((Bitmask[43] & 0x08) != 0); } }
        public Boolean LE_Remove_ISO_Data_Path { get { return ((Bitmask[43] & 0x10) != 0); } }
        public Boolean LE_ISO_Transmit_Test { get { return ((Bitmask[43] & 0x20) != 0); } }
        public Boolean LE_ISO_Receive_Test { get { return ((Bitmask[43] & 0x40) != 0); } }
        /// <summary>
        /// An octet-43 value of 0xE0 sets the three ISO test properties, while LE_ISO_Test_End is
        /// read from octet 44.
        /// </summary>
        public Boolean LE_ISO_Read_Test_Counters { get { return ((Bitmask[43] & 0x80) != 0); } }

        // 44
        public Boolean LE_ISO_Test_End { get { return ((Bitmask[44] & 0x01) != 0); } }
        public Boolean LE_Set_Host_Feature { get { return ((Bitmask[44] & 0x02) != 0); } }
        public Boolean LE_Read_ISO_Link_Quality { get { return ((Bitmask[44] & 0x04) != 0); } }
        public Boolean LE_Enhanced_Read_Transmit_Power_Level { get { return ((Bitmask[44] & 0x08) != 0); } }
        public Boolean LE_Read_Remote_Transmit_Power_Level { get { return ((Bitmask[44] & 0x10) != 0); } }
        public Boolean LE_Set_Path_Loss_Reporting_Parameters { get { return ((Bitmask[44] & 0x20) != 0); } }
        /// <summary>
        /// An octet-44 value of 0x60 sets both path loss reporting properties and nothing else.
        /// </summary>
        public Boolean LE_Set_Path_Loss_Reporting_Enable { get { return ((Bitmask[44] & 0x40) != 0); } }
        public Boolean LE_Set_Transmit_Power_Reporting_Enable { get { return ((Bitmask[44] & 0x80) != 0); } }

        // 45
        public Boolean LE_Transmitter_Test_v4 { get { return ((Bitmask[45] & 0x01) != 0); } }

        /// <summary>
        /// Stores the caller's array by reference. Only null and length are checked, and the
        /// contents are accepted as they are.
        /// </summary>
        internal SupportedCommands(byte[] bitmask)
        {
            if (bitmask == null)
            {
                throw new ArgumentNullException("bitmask");
            }

            // This length check keeps every property in range. The highest octet any property
            // reads is 45, so any 64-byte array can be indexed, and octets 46 to 63 are never
            // read. A 63-byte array throws here instead of failing later in a property.
            if (bitmask.Length != 64)
            {
                throw new ArgumentException("Command bitmask is expected to be 64 bytes long", "bitmask");
            }

            this.bitmask = bitmask;
        }
    }
}
