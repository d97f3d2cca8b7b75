using Talralor.Bluetooth.Common;

namespace Talralor.Bluetooth.Hci.Common
{
  /// <remarks>
  /// <para><i><b>Core 4.1, vol 2, part E, section 6.27 SUPPORTED COMMANDS</b></i></para>
  /// <para>The Supported_Commands parameter is a bit mask that lists which HCI commands are supported by the local device. 
  /// If a command is supported by the local device, the bit shall be set to 1, otherwise it shall be set to 0 (zero)</para>
  /// </remarks>
  public interface ISupportedCommands : IHasBitmask
  {
    /// <summary>
    /// Raw bit mask of the supported commands
    /// </summary>
    byte[] Bitmask { get; }
    /// <summary>
    /// Disconnect command (supported if bit 5 in octet 0 is set to 1)
    /// </summary>
    bool Disconnect { get; }
    /// <summary>
    /// Authentication_Requested command (supported if bit 6 in octet 0 is set to 1)
    /// </summary>
    bool Authentication_Requested { get; }
    /// <summary>
    /// Set_Event_Mask command (supported if bit 6 in octet 5 is set to 1)
    /// </summary>
    bool Set_Event_Mask { get; }
    /// <summary>
    /// Reset command (supported if bit 7 in octet 5 is set to 1)
    /// </summary>
    bool Reset { get; }
    /// <summary>
    /// Read_Local_Version_Information command (supported if bit 3 in octet 14 is set to 1)
    /// </summary>
    bool Read_Local_Version_Information { get; }
    /// <summary>
    /// Read_Local_Supported_Features command (supported if bit 5 in octet 14 is set to 1)
    /// </summary>
    bool Read_Local_Supported_Features { get; }
    /// <summary>
    /// Read_Local_Extended_Features command (supported if bit 6 in octet 14 is set to 1)
    /// </summary>
    bool Read_Local_Extended_Features { get; }
    /// <summary>
    /// Read_Buffer_Size command  (supported if bit 7 in octet 14 is set to 1)
    /// </summary>
    bool Read_Buffer_Size { get; }
    /// <summary>
    /// Read_BD_ADDR command (supported if bit 1 in octet 15 is set to 1)
    /// </summary>
    bool Read_BD_ADDR { get; }
    /// <summary>
    /// Read_RSSI command (supported if bit 5 in octet 15 is set to 1)
    /// </summary>
    bool Read_RSSI { get; }
    /// <summary>
    /// LE_Set_Event_Mask command (supported if bit 5 in octet 25 is set to 1)
    /// </summary>
    bool LE_Set_Event_Mask { get; }
    /// <summary>
    /// LE_Read_Buffer_Size [v1] command (supported if bit 6 in octet 25 is set to 1)
    /// </summary>
    bool LE_Read_Buffer_Size_v1 { get; }
    /// <summary>
    /// LE_Read_Local_Supported_Features command (supported if bit 7 in octet 25 is set to 1)
    /// </summary>
    bool LE_Read_Local_Supported_Features { get; }
    /// <summary>
    /// LE_Set_Random_Address command (supported if bit 0 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Random_Address { get; }
    /// <summary>
    /// LE_Set_Advertising_Parameters command (supported if bit 1 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Advertising_Parameters { get; }
    /// <summary>
    /// LE_Read_Advertising_Physical_Channel_Tx_Power  (supported if bit 2 in octet 26 is set to 1)
    /// </summary>
    bool LE_Read_Advertising_Physical_Channel_Tx_Power { get; }
    /// <summary>
    /// LE_Set_Advertising_Data command (supported if bit 3 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Advertising_Data { get; }
    /// <summary>
    /// LE_Set_Scan_Response_Data command (supported if bit 4 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Scan_Response_Data { get; }
    /// <summary>
    /// LE_Set_Advertising_Enable command (supported if bit 5 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Advertising_Enable { get; }
    /// <summary>
    /// LE_Set_Scan_Parameters command (supported if bit 6 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Scan_Parameters { get; }
    /// <summary>
    /// LE_Set_Scan_Enable command (supported if bit 7 in octet 26 is set to 1)
    /// </summary>
    bool LE_Set_Scan_Enable { get; }
    /// <summary>
    /// LE_Create_Connection command (supported if bit 0 in octet 27 is set to 1)
    /// </summary>
    bool LE_Create_Connection { get; }
    /// <summary>
    /// LE_Create_Connection_Cancel command (supported if bit 1 in octet 27 is set to 1)
    /// </summary>
    bool LE_Create_Connection_Cancel { get; }
    /// <summary>
    /// LE_Read_White_List_Size command (supported if bit 2 in octet 27 is set to 1)
    /// </summary>
    bool LE_Read_White_List_Size { get; }
    /// <summary>
    /// LE_Clear_White_List command (supported if bit 3 in octet 27 is set to 1)
    /// </summary>
    bool LE_Clear_White_List { get; }
    /// <summary>
    /// LE_Add_Device_To_White_List command (supported if bit 4 in octet 27 is set to 1)
    /// </summary>
    bool LE_Add_Device_To_White_List { get; }
    /// <summary>
    /// LE_Remove_Device_From_White_List command (supported if bit 5 in octet 27 is set to 1)
    /// </summary>
    bool LE_Remove_Device_From_White_List { get; }
    /// <summary>
    /// LE_Connection_Update command (supported if bit 6 in octet 27 is set to 1)
    /// </summary>
    bool LE_Connection_Update { get; }
    /// <summary>
    /// LE_Set_Host_Channel_Classification command (supported if bit 7 in octet 27 is set to 1)
    /// </summary>
    bool LE_Set_Host_Channel_Classification { get; }
    /// <summary>
    /// LE_Read_Channel_Map command (supported if bit 0 in octet 28 is set to 1)
    /// </summary>
    bool LE_Read_Channel_Map { get; }
    /// <summary>
    /// LE_Read_Remote_Features command (supported if bit 1 in octet 28 is set to 1)
    /// </summary>
    bool LE_Read_Remote_Features { get; }
    /// <summary>
    /// LE_Encrypt command (supported if bit 2 in octet 28 is set to 1)
    /// </summary>
    bool LE_Encrypt { get; }
    /// <summary>
    /// LE_Rand command (supported if bit 3 in octet 28 is set to 1)
    /// </summary>
    bool LE_Rand { get; }
    /// <summary>
    /// LE_Enable_Encryption command (supported if bit 4 in octet 28 is set to 1)
    /// </summary>
    bool LE_Enable_Encryption { get; }
    /// <summary>
    /// LE_Long_Term_Key_Request_Reply command (supported if bit 5 in octet 28 is set to 1)
    /// </summary>
    bool LE_Long_Term_Key_Request_Reply { get; }
    /// <summary>
    /// LE_Long_Term_Key_Request_Negative_Reply command (supported if bit 6 in octet 28 is set to 1)
    /// </summary>
    bool LE_Long_Term_Key_Request_Negative_Reply { get; }
    /// <summary>
    /// LE_Read_Supported_States command (supported if bit 7 in octet 28 is set to 1)
    /// </summary>
    bool LE_Read_Supported_States { get; }
    /// <summary>
    /// LE_Receiver_Test [v1] command (supported if bit 0 in octet 29 is set to 1)
    /// </summary>
    bool LE_Receiver_Test_v1 { get; }
    /// <summary>
    /// LE_Transmitter_Test [v1] command (supported if bit 1 in octet 29 is set to 1)
    /// </summary>
    bool LE_Transmitter_Test_v1 { get; }
    /// <summary>
    /// LE_Test_End command (supported if bit 2 in octet 29 is set to 1)
    /// </summary>
    bool LE_Test_End { get; }
    /// <summary>
    /// LE_Remote_Connection_Parameter_Request_Reply command (supported if bit 4 in octet 33 is set to 1)
    /// </summary>
    bool LE_Remote_Connection_Parameter_Request_Reply { get; }
    /// <summary>
    /// LE_Remote_Connection_Parameter_Request_Negative_Reply command (supported if bit 5 in octet 33 is set to 1)
    /// </summary>
    bool LE_Remote_Connection_Parameter_Request_Negative_Reply { get; }
    /// <summary>
    /// LE_Set_Data_Length command (supported if bit 6 in octet 33 is set to 1)
    /// </summary>
    bool LE_Set_Data_Length { get; }
    /// <summary>
    /// LE_Read_Suggested_Default_Data_Length command (supported if bit 7 in octet 33 is set to 1)
    /// </summary>
    bool LE_Read_Suggested_Default_Data_Length { get; }
    /// <summary>
    /// LE_Write_Suggested_Default_Data_Length command (supported if bit 0 in octet 34 is set to 1)
    /// </summary>
    bool LE_Write_Suggested_Default_Data_Length { get; }
    /// <summary>
    /// LE_Read_Local_P-256_Public_Key command (supported if bit 1 in octet 34 is set to 1)
    /// </summary>
    bool LE_Read_Local_P256_Public_Key { get; }
    /// <summary>
    /// LE_Generate_DHKey [v1] command (supported if bit 2 in octet 34 is set to 1)
    /// </summary>
    bool LE_Generate_DHKey_v1 { get; }
    /// <summary>
    /// LE_Add_Device_To_Resolving_List command (supported if bit 3 in octet 34 is set to 1)
    /// </summary>
    bool LE_Add_Device_To_Resolving_List { get; }
    /// <summary>
    /// LE_Remove_Device_From_Resolving_List command (supported if bit 4 in octet 34 is set to 1)
    /// </summary>
    bool LE_Remove_Device_From_Resolving_List { get; }
    /// <summary>
    /// LE_Clear_Resolving_List command (supported if bit 5 in octet 34 is set to 1)
    /// </summary>
    bool LE_Clear_Resolving_List { get; }
    /// <summary>
    /// LE_Read_Resolving_List_Size command (supported if bit 6 in octet 34 is set to 1)
    /// </summary>
    bool LE_Read_Resolving_List_Size { get; }
    /// <summary>
    /// LE_Read_Peer_Resolvable_Address command (supported if bit 7 in octet 34 is set to 1)
    /// </summary>
    bool LE_Read_Peer_Resolvable_Address { get; }
    /// <summary>
    /// LE_Read_Local_Resolvable_Address command (supported if bit 0 in octet 35 is set to 1)
    /// </summary>
    bool LE_Read_Local_Resolvable_Address { get; }
    /// <summary>
    /// LE_Set_Address_Resolution_Enable command (supported if bit 1 in octet 35 is set to 1)
    /// </summary>
    bool LE_Set_Address_Resolution_Enable { get; }
    /// <summary>
    /// LE_Set_Resolvable_Private_Address_Timeout (supported if bit 2 in octet 35 is set to 1)
    /// </summary>
    bool LE_Set_Resolvable_Private_Address_Timeout { get; }
    /// <summary>
    /// LE_Read_Maximum_Data_Length command (supported if bit 3 in octet 35 is set to 1)
    /// </summary>
    bool LE_Read_Maximum_Data_Length { get; }
    /// <summary>
    /// LE_Read_PHY command (supported if bit 4 in octet 35 is set to 1)
    /// </summary>
    bool LE_Read_PHY { get; }
    /// <summary>
    /// LE_Set_Default_PHY command (supported if bit 5 in octet 35 is set to 1)
    /// </summary>
    bool LE_Set_Default_PHY { get; }
    /// <summary>
    /// LE_Set_PHY command (supported if bit 6 in octet 35 is set to 1)
    /// </summary>
    bool LE_Set_PHY { get; }
    /// <summary>
    /// LE_Receiver_Test [v2] command (supported if bit 7 in octet 35 is set to 1)
    /// </summary>
    bool LE_Receiver_Test_v2 { get; }
    /// <summary>
    /// LE_Transmitter_Test [v2] command (supported if bit 0 in octet 36 is set to 1)
    /// </summary>
    bool LE_Transmitter_Test_v2 { get; }
    /// <summary>
    /// LE_Set_Advertising_Set_Random_Address command (supported if bit 1 in octet 36 is set to 1)
    /// </summary>
    bool LE_Set_Advertising_Set_Random_Address { get; }
    /// <summary>
    /// LE_Set_Extended_Advertising_Parameters command (supported if bit 2 in octet 36 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Advertising_Parameters { get; }
    /// <summary>
    /// LE_Set_Extended_Advertising_Data command (supported if bit 3 in octet 36 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Advertising_Data { get; }
    /// <summary>
    /// LE_Set_Extended_Scan_Response_Data command (supported if bit 4 in octet 36 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Scan_Response_Data { get; }
    /// <summary>
    /// LE_Set_Extended_Advertising_Enable command (supported if bit 5 in octet 36 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Advertising_Enable { get; }
    /// <summary>
    /// LE_Read_Maximum_Advertising_Data_Length command (supported if bit 6 in octet 36 is set to 1)
    /// </summary>
    bool LE_Read_Maximum_Advertising_Data_Length { get; }
    /// <summary>
    /// LE_Read_Number_of_Supported_Advertising_Sets command (supported if bit 7 in octet 36 is set to 1)
    /// </summary>
    bool LE_Read_Number_of_Supported_Advertising_Sets { get; }
    /// <summary>
    /// LE_Remove_Advertising_Set command (supported if bit 0 in octet 37 is set to 1)
    /// </summary>
    bool LE_Remove_Advertising_Set { get; }
    /// <summary>
    /// LE_Clear_Advertising_Sets command (supported if bit 1 in octet 37 is set to 1)
    /// </summary>
    bool LE_Clear_Advertising_Sets { get; }
    /// <summary>
    /// LE_Set_Periodic_Advertising_Parameters command (supported if bit 2 in octet 37 is set to 1)
    /// </summary>
    bool LE_Set_Periodic_Advertising_Parameters { get; }
    /// <summary>
    /// LE_Set_Periodic_Advertising_Data command (supported if bit 3 in octet 37 is set to 1)
    /// </summary>
    bool LE_Set_Periodic_Advertising_Data { get; }
    /// <summary>
    /// LE_Set_Periodic_Advertising_Enable command (supported if bit 4 in octet 37 is set to 1)
    /// </summary>
    bool LE_Set_Periodic_Advertising_Enable { get; }
    /// <summary>
    /// LE_Set_Extended_Scan_Parameters command (supported if bit 5 in octet 37 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Scan_Parameters { get; }
    /// <summary>
    /// LE_Set_Extended_Scan_Enable command (supported if bit 6 in octet 37 is set to 1)
    /// </summary>
    bool LE_Set_Extended_Scan_Enable { get; }
    /// <summary>
    /// LE_Extended_Create_Connection command (supported if bit 7 in octet 37 is set to 1)
    /// </summary>
    bool LE_Extended_Create_Connection { get; }
    /// <summary>
    /// LE_Periodic_Advertising_Create_Sync command (supported if bit 0 in octet 38 is set to 1)
    /// </summary>
    bool LE_Periodic_Advertising_Create_Sync { get; }
    /// <summary>
    /// LE_Periodic_Advertising_Create_Sync_Cancel command (supported if bit 1 in octet 38 is set to 1)
    /// </summary>
    bool LE_Periodic_Advertising_Create_Sync_Cancel { get; }
    /// <summary>
    /// LE_Periodic_Advertising_Terminate_Sync command (supported if bit 2 in octet 38 is set to 1)
    /// </summary>
    bool LE_Periodic_Advertising_Terminate_Sync { get; }
    /// <summary>
    /// LE_Add_Device_To_Periodic_Advertiser_List command (supported if bit 3 in octet 38 is set to 1)
    /// </summary>
    bool LE_Add_Device_To_Periodic_Advertiser_List { get; }
    /// <summary>
    /// LE_Remove_Device_From_Periodic_Advertiser_List command (supported if bit 4 in octet 38 is set to 1)
    /// </summary>
    bool LE_Remove_Device_From_Periodic_Advertiser_List { get; }
    /// <summary>
    /// LE_Clear_Periodic_Advertiser_List command (supported if bit 5 in octet 38 is set to 1)
    /// </summary>
    bool LE_Clear_Periodic_Advertiser_List { get; }
    /// <summary>
    /// LE_Read_Periodic_Advertiser_List_Size command (supported if bit 6 in octet 38 is set to 1)
    /// </summary>
    bool LE_Read_Periodic_Advertiser_List_Size { get; }
    /// <summary>
    /// LE_Read_Transmit_Power command (supported if bit 7 in octet 38 is set to 1)
    /// </summary>
    bool LE_Read_Transmit_Power { get; }
    /// <summary>
    /// LE_Read_RF_Path_Compensation command (supported if bit 0 in octet 39 is set to 1)
    /// </summary>
    bool LE_Read_RF_Path_Compensation { get; }
    /// <summary>
    /// LE_Write_RF_Path_Compensation command (supported if bit 1 in octet 39 is set to 1)
    /// </summary>
    bool LE_Write_RF_Path_Compensation { get; }
    /// <summary>
    /// LE_Set_Privacy_Mode command (supported if bit 2 in octet 39 is set to 1)
    /// </summary>
    bool LE_Set_Privacy_Mode { get; }
    /// <summary>
    /// LE_Receiver_Test [v3] command (supported if bit 3 in octet 39 is set to 1)
    /// </summary>
    bool LE_Receiver_Test_v3 { get; }
    /// <summary>
    /// LE_Transmitter_Test [v3] command (supported if bit 4 in octet 39 is set to 1)
    /// </summary>
    bool LE_Transmitter_Test_v3 { get; }
    /// <summary>
    /// LE_Set_Connectionless_CTE_Transmit_Parameters command (supported if bit 5 in octet 39 is set to 1)
    /// </summary>
    bool LE_Set_Connectionless_CTE_Transmit_Parameters { get; }
    /// <summary>
    /// LE_Set_Connectionless_CTE_Transmit_Enable command (supported if bit 6 in octet 39 is set to 1)
    /// </summary>
    bool LE_Set_Connectionless_CTE_Transmit_Enable { get; }
    /// <summary>
    /// LE_Set_Connectionless_IQ_Sampling_Enable command (supported if bit 7 in octet 39 is set to 1)
    /// </summary>
    bool LE_Set_Connectionless_IQ_Sampling_Enable { get; }
    /// <summary>
    /// LE_Set_Connection_CTE_Receive_Parameters command (supported if bit 0 in octet 40 is set to 1)
    /// </summary>
    bool LE_Set_Connection_CTE_Receive_Parameters { get; }
    /// <summary>
    /// LE_Set_Connection_CTE_Transmit_Parameters command (supported if bit 1 in octet 40 is set to 1)
    /// </summary>
    bool LE_Set_Connection_CTE_Transmit_Parameters { get; }
    /// <summary>
    /// LE_Connection_CTE_Request_Enable command (supported if bit 2 in octet 40 is set to 1)
    /// </summary>
    bool LE_Connection_CTE_Request_Enable { get; }
    /// <summary>
    /// LE_Connection_CTE_Response_Enable command (supported if bit 3 in octet 40 is set to 1)
    /// </summary>
    bool LE_Connection_CTE_Response_Enable { get; }
    /// <summary>
    /// LE_Read_Antenna_Information command (supported if bit 4 in octet 40 is set to 1)
    /// </summary>
    bool LE_Read_Antenna_Information { get; }
    /// <summary>
    /// LE_Set_Periodic_Advertising_Receive_Enable command (supported if bit 5 in octet 40 is set to 1)
    /// </summary>
    bool LE_Set_Periodic_Advertising_Receive_Enable { get; }
    /// <summary>
    /// LE_Periodic_Advertising_Sync_Transfer command (supported if bit 6 in octet 40 is set to 1)
    /// </summary>
    bool LE_Periodic_Advertising_Sync_Transfer { get; }
    /// <summary>
    /// LE_Periodic_Advertising_Set_Info_Transfer (supported if bit 7 in octet 40 is set to 1)
    /// </summary>
    bool LE_Periodic_Advertising_Set_Info_Transfer { get; }
    /// <summary>
    /// LE_Set_Periodic_Advertising_Sync_Transfer_Parameters command (supported if bit 0 in octet 41 is set to 1)
    /// </summary>
    bool LE_Set_Periodic_Advertising_Sync_Transfer_Parameters { get; }
    /// <summary>
    /// LE_Set_Default_Periodic_Advertising_Sync_Transfer_Parameters command (supported if bit 1 in octet 41 is set to 1)
    /// </summary>
    bool LE_Set_Default_Periodic_Advertising_Sync_Transfer_ { get; }
    /// <summary>
    /// LE_Generate_DHKey [v2] command (supported if bit 2 in octet 41 is set to 1)
    /// </summary>
    bool LE_Generate_DHKey_v2 { get; }
    /// <summary>
    /// Read_Local_Simple_Pairing_Options command (supported if bit 3 in octet 41 is set to 1)
    /// </summary>
    bool Read_Local_Simple_Pairing_Options { get; }
    /// <summary>
    /// LE_Modify_Sleep_Clock_Accuracy command (supported if bit 4 in octet 41 is set to 1)
    /// </summary>
    bool LE_Modify_Sleep_Clock_Accuracy { get; }
    /// <summary>
    /// LE_Read_Buffer_Size [v2] command (supported if bit 5 in octet 41 is set to 1)
    /// </summary>
    bool LE_Read_Buffer_Size_v2 { get; }
    /// <summary>
    /// LE_Read_ISO_TX_Sync command (supported if bit 6 in octet 41 is set to 1)
    /// </summary>
    bool LE_Read_ISO_TX_Sync { get; }
    /// <summary>
    /// LE_Set_CIG_Parameters command (supported if bit 7 in octet 41 is set to 1)
    /// </summary>
    bool LE_Set_CIG_Parameters { get; }
    /// <summary>
    /// LE_Set_CIG_Parameters_Test command (supported if bit 0 in octet 42 is set to 1)
    /// </summary>
    bool LE_Set_CIG_Parameters_Test { get; }
    /// <summary>
    /// LE_Create_CIS command (supported if bit 1 in octet 42 is set to 1)
    /// </summary>
    bool LE_Create_CIS { get; }
    /// <summary>
    /// LE_Remove_CIG command (supported if bit 2 in octet 42 is set to 1)
    /// </summary>
    bool LE_Remove_CIG { get; }
    /// <summary>
    /// LE_Accept_CIS_Request command (supported if bit 3 in octet 42 is set to 1)
    /// </summary>
    bool LE_Accept_CIS_Request { get; }
    /// <summary>
    /// LE_Reject_CIS_Request command (supported if bit 4 in octet 42 is set to 1)
    /// </summary>
    bool LE_Reject_CIS_Request { get; }
    /// <summary>
    /// LE_Create_BIG command (supported if bit 5 in octet 42 is set to 1)
    /// </summary>
    bool LE_Create_BIG { get; }
    /// <summary>
    /// LE_Create_BIG_Test command (supported if bit 6 in octet 42 is set to 1)
    /// </summary>
    bool LE_Create_BIG_Test { get; }
    /// <summary>
    /// LE_Terminate_BIG command (supported if bit 7 in octet 42 is set to 1)
    /// </summary>
    bool LE_Terminate_BIG { get; }
    /// <summary>
    /// LE_BIG_Create_Sync command (supported if bit 0 in octet 43 is set to 1)
    /// </summary>
    bool LE_BIG_Create_Sync { get; }
    /// <summary>
    /// LE_BIG_Terminate_Sync command (supported if bit 1 in octet 43 is set to 1)
    /// </summary>
    bool LE_BIG_Terminate_Sync { get; }
    /// <summary>
    /// LE_Request_Peer_SCA command (supported if bit 2 in octet 43 is set to 1)
    /// </summary>
    bool LE_Request_Peer_SCA { get; }
    /// <summary>
    /// LE_Setup_ISO_Data_Path command (supported if bit 3 in octet 43 is set to 1)
    /// </summary>
    bool LE_Setup_ISO_Data_Path { get; }
    /// <summary>
    /// LE_Remove_ISO_Data_Path command (supported if bit 4 in octet 43 is set to 1)
    /// </summary>
    bool LE_Remove_ISO_Data_Path { get; }
    /// <summary>
    /// LE_ISO_Transmit_Test command (supported if bit 5 in octet 43 is set to 1)
    /// </summary>
    bool LE_ISO_Transmit_Test { get; }
    /// <summary>
    /// LE_ISO_Receive_Test command (supported if bit 6 in octet 43 is set to 1)
    /// </summary>
    bool LE_ISO_Receive_Test { get; }
    /// <summary>
    /// LE_ISO_Read_Test_Counters command (supported if bit 7 in octet 43 is set to 1)
    /// </summary>
    bool LE_ISO_Read_Test_Counters { get; }
    /// <summary>
    /// LE_ISO_Test_End command (supported if bit 0 in octet 44 is set to 1)
    /// </summary>
    bool LE_ISO_Test_End { get; }
    /// <summary>
    /// LE_Set_Host_Feature command (supported if bit 1 in octet 44 is set to 1)
    /// </summary>
    bool LE_Set_Host_Feature { get; }
    /// <summary>
    /// LE_Read_ISO_Link_Quality command (supported if bit 3 in octet 44 is set to 1)
    /// </summary>
    bool LE_Read_ISO_Link_Quality { get; }
    /// <summary>
    /// LE_Enhanced_Read_Transmit_Power_Level command (supported if bit 5 in octet 44 is set to 1)
    /// </summary>
    bool LE_Enhanced_Read_Transmit_Power_Level { get; }
    /// <summary>
    /// LE_Read_Remote_Transmit_Power_Level command (supported if bit 6 in octet 44 is set to 1)
    /// </summary>
    bool LE_Read_Remote_Transmit_Power_Level { get; }
    /// <summary>
    /// LE_Set_Path_Loss_Reporting_Parameters command (supported if bit 7 in octet 44 is set to 1)
    /// </summary>
    bool LE_Set_Path_Loss_Reporting_Parameters { get; }
    /// <summary>
    /// LE_Set_Path_Loss_Reporting_Enable command (supported if bit 0 in octet 45 is set to 1)
    /// </summary>
    bool LE_Set_Path_Loss_Reporting_Enable { get; }
    /// <summary>
    /// LE_Set_Transmit_Power_Reporting_Enable command (supported if bit 1 in octet 45 is set to 1)
    /// </summary>
    bool LE_Set_Transmit_Power_Reporting_Enable { get; }
    /// <summary>
    /// LE_Transmitter_Test [v4] command (supported if bit 2 in octet 45 is set to 1)
    /// </summary>
    bool LE_Transmitter_Test_v4 { get; }
  }
}
