using ALVARIO.Devices;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.PasswordManager
{
    internal partial class MainReader
    {
        /// <summary>
        /// Asks every connected reader which cards are in its field; the replies go through
        /// CheckInField_Response like status events, so a card already lying on a reader counts
        /// as just put there.
        /// </summary>
        private void CheckInField()
        {
            foreach (var device in DeviceUtils.GetDevices())
            {
                if (device.IsConnected())
                {
                    SendDataIsInFieldRequest request = new SendDataIsInFieldRequest();
                    CommandSendDataRequest commandRequest = new CommandSendDataRequest(device.DeviceID.ToString(), request.SerializeAsByteArray(), true);
                    ALVARIOReader?.SendCommand(Commands.SendDataToReader, commandRequest.SerializeAsByteArray(), CheckInField_Response);
                }
            }
        }
    }
}
