/*
 * Event payload carrying the ids of the devices an event concerns.
 */
namespace ALVARIO.Devices.Interfaces
{
    public interface IDevicesEventArgs
    {
        string[] DeviceIDs { get; set; }
    }
}
