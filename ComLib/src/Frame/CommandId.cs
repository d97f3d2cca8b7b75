/*
 * Frame command codes, one byte each, grouped by operation. Each group starts at a multiple of
 * 0x10, except the event storage read group at 0x55, and the rest of its codes follow in order.
 */
namespace ComLib.Frame
{
    public enum CommandId : byte
    {
        Inventory = 0x00,
        /// <summary>
        /// Aliases such as this one share a value with another member, so Enum.ToString may return
        /// either name.
        /// </summary>
        InventoryStart = Inventory,
        InventoryCount = 0x01,
        InventoryData = 0x02,

        ReadCmd = 0x10,
        Read = ReadCmd,
        ReadAns = 0x11,
        ReadError = 0x12,

        WriteCmd = 0x20,
        Write = WriteCmd,
        WriteAck = 0x21,
        WriteError = 0x22,

        NotifyEnable = 0x30,
        Notify = NotifyEnable,
        NotifyDisable = 0x31,
        /// <summary>
        /// NotifyAll has the value 0x31, the same as NotifyDisable.
        /// </summary>
        NotifyAll = NotifyDisable,
        NotifyAck = 0x32,
        NotifyError = 0x33,
        NotifyData = 0x34,

        Unlock = 0x40,
        UnlockCmd = Unlock,
        UnlockAck = 0x41,
        UnlockError = 0x42,

        EventStorageInventory = 0x50,
        EventStorageInventoryStart = EventStorageInventory,
        EventStorageInventoryCount = 0x51,
        EventStorageInventoryData = 0x52,

        ReadEventStorageCmd = 0x55,
        ReadEventStorage = ReadEventStorageCmd,
        ReadEventStorageCount = 0x56,
        ReadEventStorageData = 0x57,
        ReadEventStorageError = 0x58,

        LinkTestWrite = 0xF0,
        LinkTestNotify = 0xF1,
    }
}
