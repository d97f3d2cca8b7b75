namespace Helper.Models.Localisation
{
    /// <summary>
    /// Translation keys used in code; each constant is its own key.
    /// </summary>
    public static class LocaKeys
    {
        public const string _key_activate_bluetooth = nameof(_key_activate_bluetooth);
        public const string _key_activate_bt_screen_text_1 = nameof(_key_activate_bt_screen_text_1);
        public const string _key_bluetooth_permission_missing_text = nameof(_key_bluetooth_permission_missing_text);
        public const string _key_button_cancel = nameof(_key_button_cancel);
        public const string _key_button_ok = nameof(_key_button_ok);
        public const string _key_button_settings = nameof(_key_button_settings);
        public const string _key_camera_permission_denied = nameof(_key_camera_permission_denied);
        public const string _key_camera_permission_explanation = nameof(_key_camera_permission_explanation);
        public const string _key_device_already_connected = nameof(_key_device_already_connected);
        public const string _key_device_not_in_proximity = nameof(_key_device_not_in_proximity);
        public const string _key_device_up_to_date = nameof(_key_device_up_to_date);
        public const string _key_error = nameof(_key_error);
        public const string _key_firmware = nameof(_key_firmware);
        public const string _key_flashing_firmware = nameof(_key_flashing_firmware);
        public const string _key_fw_start_update_text = nameof(_key_fw_start_update_text);
        public const string _key_fw_start_update_title = nameof(_key_fw_start_update_title);
        public const string _key_fw_udate_canceled_title = nameof(_key_fw_udate_canceled_title);
        public const string _key_fw_udate_failed_title = nameof(_key_fw_udate_failed_title);
        public const string _key_fw_udate_success_title = nameof(_key_fw_udate_success_title);
        public const string _key_fw_update_canceled_text = nameof(_key_fw_update_canceled_text);
        public const string _key_fw_update_failed_text = nameof(_key_fw_update_failed_text);
        public const string _key_fw_update_noupdate = nameof(_key_fw_update_noupdate);
        public const string _key_fw_update_start_failed_text = nameof(_key_fw_update_start_failed_text);
        public const string _key_fw_update_start_failed_title = nameof(_key_fw_update_start_failed_title);
        public const string _key_fw_update_success_text = nameof(_key_fw_update_success_text);
        public const string _key_location_permission_denied = nameof(_key_location_permission_denied);
        public const string _key_location_permission_explanation = nameof(_key_location_permission_explanation);
        public const string _key_not_reachable = nameof(_key_not_reachable);
        public const string _key_permission_denied = nameof(_key_permission_denied);
        public const string _key_permission_missing = nameof(_key_permission_missing);
        public const string _key_reconnect_failed_text = nameof(_key_reconnect_failed_text);
        public const string _key_reconnect_failed_title = nameof(_key_reconnect_failed_title);
        public const string _key_restart_and_reconnect = nameof(_key_restart_and_reconnect);
        public const string _key_storage_permission_denied = nameof(_key_storage_permission_denied);
        public const string _key_storage_permission_explanation = nameof(_key_storage_permission_explanation);
        public const string _key_update_description = nameof(_key_update_description);
        public const string _key_uploading_firmware = nameof(_key_uploading_firmware);
    }
}
