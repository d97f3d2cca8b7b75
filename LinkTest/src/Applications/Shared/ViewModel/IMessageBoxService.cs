/*
 * Contract for showing a message with chosen buttons and icon and returning the button picked,
 * plus the enums for those choices.
 */
namespace Applications.Shared.ViewModel
{
    public interface IMessageBoxService
    {
        MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image);
    }

    public enum MessageBoxButton : int
    {
        OK = 0x00000000,
        OKCancel = 0x00000001,
        YesNoCancel = 0x00000003,
        YesNo = 0x00000004,
    }

    /// <summary>
    /// Several names share one value (Stop and Error equal Hand, Warning equals Exclamation), so
    /// turning a value back into a name cannot tell the aliases apart.
    /// </summary>
    public enum MessageBoxImage : int
    {
        None = 0x00000000,
        Hand = 0x00000010,
        Stop = Hand,
        Error = Hand,

        Question = 0x00000020,

        Exclamation = 0x00000030,
        Warning = Exclamation,

        Asterisk = 0x00000040,
        Information = Asterisk,
    }

    /// <summary>
    /// Values are not contiguous: nothing is defined for 3 to 5.
    /// </summary>
    public enum MessageBoxResult : int
    {
        None = 0x00000000,
        OK = 0x00000001,
        Cancel = 0x00000002,
        Yes = 0x00000006,
        No = 0x00000007,
    }
}
