/*
 * Lists the states a device can have; Unknown is zero and so the default.
 */
namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels
{
    public enum DeviceStatus
    {
        Unknown = 0,
        Good = 1,
        Broken = 2,
        Old = 3
    }
}
