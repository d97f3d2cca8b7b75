/*
 * Dongle kinds; members take default values 0 through 5, in order.
 */
namespace LinkTest.Model
{
    public enum DongleType
    {
        BlueGiga,
        NordicS132v5,
        NordicS132v7,
        NordicS140v7,
        Hci,
        BriraVo
    }
}
