namespace NativeServices.Abstractions.Models
{
    /// <summary>
    /// Status result returned from checking or requesting permissions.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>
        /// Values carry no explicit numbers, so inserting a member shifts every later value and
        /// changes anything stored or compared as an integer.
        /// </summary>
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    /// <summary>
    /// Represents platform capability or hardware that requires permissions.
    /// </summary>
    public enum Permission
    {
        /// <summary>
        /// Numbers are explicit; keep each fixed and add new members at the end, since callers may
        /// persist or map these values.
        /// </summary>
        Unknown = 0,
        Bluetooth = 1,
        Calendar = 2,
        Camera = 3,
        Contacts = 4,
        Location = 5,
        Microphone = 6,
        Phone = 7,
        Photos = 8,
        Reminders = 9,
        Sensors = 10,
        Sms = 11,
        Storage = 12,
        Speech = 13,
        LocationAlways = 14,
        LocationWhenInUse = 15,
        MediaLibrary = 16
    }
}
