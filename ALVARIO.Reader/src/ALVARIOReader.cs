/*
 * Picks the reader implementation for a device from its UsageType and gives each one the same
 * device and readerService.
 */
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader
{
    static internal class ALVARIOReader
    {
        public static IRDXReader InitializeReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
        {
            IRDXReader reader = null;
            // A usage type with no case here leaves reader null, so the caller receives null
            // rather than an exception and has to check for it before use.
            switch (device.UsageType)
            {
                case DeviceUsageTypes.RfidReader:
                    reader = new ALVARIORfidReader(device, readerService);
                    break;
                case DeviceUsageTypes.FingerprintReader:
                    reader = new ALVARIOFingerprintReader(device, readerService);
                    break;
                case DeviceUsageTypes.MifareReader:
                    reader = new ALVARIOMifareReader(device, readerService);
                    break;
                case DeviceUsageTypes.SmartcardReader:
                    reader = new ALVARIOSmartcardReader(device, readerService);
                    break;
                case DeviceUsageTypes.TcpReader:
                    reader = new ALVARIOTcpReader(device, readerService);
                    break;
                case DeviceUsageTypes.CombinedMifareSmartcardReader:
                    reader = new ALVARIOCombinedMifareSmartcardReader(device, readerService);
                    break;
            }
            return reader;
        }
    }
}
