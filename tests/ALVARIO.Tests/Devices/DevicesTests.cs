using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ALVARIO.Tests.Devices
{
    /// <summary>
    /// The device model over the test registry. One class, so the tests, which share the registry, run one after another;
    /// each removes what it wrote.
    /// </summary>
    public class DevicesTests : IDisposable
    {
        const string Usb = @"SYSTEM\CurrentControlSet\Enum\USB";
        const string Services = @"SYSTEM\CurrentControlSet\Services";
        internal const string Rd5 = @"USB\\VID_0483&PID_A33C\\rd5serial1";
        internal const string Rd3f = @"USB\\VID_225D&PID_000B\\rd3fserial1";

        /// <summary>
        /// What Windows leaves in the registry for two USB readers: an RH5MC (RD5 family, REV_0301) on COM5 whose serial
        /// driver runs it, and an RD3F fingerprint reader that is unplugged (its driver lists no device).
        /// </summary>
        internal static void WriteUsbFixture()
        {
            using (var rd5 = Registry.LocalMachine.CreateSubKey(Usb + @"\VID_0483&PID_A33C\rd5serial1"))
            {
                rd5.SetValue("HardwareID", new[] { @"USB\VID_0483&PID_A33C&REV_0301", @"USB\VID_0483&PID_A33C" }, RegistryValueKind.MultiString);
                rd5.SetValue("Service", "usbser");
                using (var parameters = rd5.CreateSubKey("Device Parameters"))
                    parameters.SetValue("PortName", "COM5");
            }
            using (var rd3f = Registry.LocalMachine.CreateSubKey(Usb + @"\VID_225D&PID_000B\rd3fserial1"))
            {
                rd3f.SetValue("HardwareID", new[] { @"USB\VID_225D&PID_000B&REV_0100" }, RegistryValueKind.MultiString);
                rd3f.SetValue("Service", "WUDFRd");
            }
            using (var usbser = Registry.LocalMachine.CreateSubKey(Services + @"\usbser\Enum"))
            {
                usbser.SetValue("0", @"USB\VID_0483&PID_A33C\rd5serial1");
                usbser.SetValue("Count", 1, RegistryValueKind.DWord);
            }
            using (var wudf = Registry.LocalMachine.CreateSubKey(Services + @"\WUDFRd\Enum"))
                wudf.SetValue("Count", 0, RegistryValueKind.DWord);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            using (var key = TestRegistry.Open())
            {
                foreach (var app in new[] { AppTypes.DeviceServerWeb, AppTypes.Keyboard })
                    key.DeleteValue("AppDevices" + (byte)app, false);
                key.DeleteSubKeyTree("ExternalDevices", false);
            }
        }

        [Fact]
        public void ListsUsbDevicesFromTheRegistryWithPortAndConnectedState()
        {
            WriteUsbFixture();

            var devices = DeviceUtils.GetDevices(DeviceTypes.Any);
            Assert.Equal(new[] { Rd3f, Rd5 }, devices.Select(x => x.DeviceID.ToString()));

            var rd5 = devices.Single(x => x.DeviceType == DeviceTypes.RD5);
            Assert.Equal(DeviceRD5.DEVICE_NAME_RH5MC, rd5.DeviceName);
            Assert.Equal(7, rd5.Config);
            Assert.Equal("COM5", rd5.GetPortName());
            Assert.True(rd5.IsConnected());
            var rd3f = devices.Single(x => x.DeviceType == DeviceTypes.RD3F);
            Assert.Equal("USB", rd3f.GetPortName());
            Assert.False(rd3f.IsConnected());

            Assert.Empty(DeviceUtils.GetDevices(DeviceTypes.OMNIKEY_3121));

            var status = DeviceUtils.GetDevicesStatus(devices);
            Assert.True(status.CardDevice.Found && status.CardDevice.Connected);
            Assert.True(status.FingerDevice.Found && !status.FingerDevice.Connected);
            Assert.False(status.CertificateDevice.Found);

            // What the reader service sends to a client on another machine keeps the state it had.
            var remote = new RemoteDevice(new RemoteDevice(rd5).SerializeAsBase64());
            Assert.Equal(rd5.DeviceID, remote.DeviceID);
            Assert.Equal(new object[] { DeviceTypes.RD5, DeviceUsageTypes.RfidReader, "RH5MC", "COM5", true },
                new object[] { remote.DeviceType, remote.UsageType, remote.DeviceName, remote.GetPortName(), remote.IsConnected() });
            Assert.NotNull(remote.DeviceImage);
        }

        [Fact]
        public void SavesReaderConfigurationPerApplicationAndFallsBackToDefaultDevices()
        {
            WriteUsbFixture();
            var config = new ALVARIOReaderConfig();

            // Nothing saved for the web device server: its default reader types that are present (the RD5, not the
            // fingerprint reader), and that default is stored.
            Assert.True(config.TryToGet(AppTypes.DeviceServerWeb, out var defaults));
            Assert.Equal(new[] { Rd5 }, defaults.Select(x => x.DeviceID));
            using (var key = TestRegistry.Open())
                Assert.NotNull(key.GetValue("AppDevices" + (byte)AppTypes.DeviceServerWeb));

            Assert.True(config.Save(AppTypes.Keyboard, new List<IDeviceConfig> { new DeviceConfig(Rd3f) }));
            Assert.True(config.TryToGet(AppTypes.Keyboard, out var saved));
            Assert.Equal(new[] { Rd3f }, saved.Select(x => x.DeviceID));
            Assert.True(config.TryToGet(AppTypes.DeviceServerWeb, out defaults));
            Assert.Equal(new[] { Rd5 }, defaults.Select(x => x.DeviceID));

            // No defaults for this application: nothing.
            Assert.False(config.TryToGet(AppTypes.Server, out _));
            Assert.True(config.Save(AppTypes.Keyboard, null));
            Assert.False(config.TryToGet(AppTypes.Keyboard, out _));
        }

        [Fact]
        public void AddsListsAndRemovesExternalTcpReaders()
        {
            var config = new ALVARIOReaderConfig();

            var first = config.AddExternalDevice("0001", "127.0.0.1", 13001);
            var second = config.AddExternalDevice("0001", "127.0.0.1", 13002);
            Assert.Null(config.AddExternalDevice("0002", "127.0.0.1", 13003));
            Assert.NotEqual(first, second);

            // The registry lists keys in no fixed order.
            var readers = DeviceUtils.GetDevices(DeviceTypes.RD3B_TCP).OrderBy(x => x.GetPortName()).ToList();
            Assert.Equal(new[] { first, second }, readers.Select(x => x.DeviceID.ToString()));
            Assert.Equal(new[] { "127.0.0.1:13001", "127.0.0.1:13002" }, readers.Select(x => x.GetPortName()));
            Assert.All(readers, x => Assert.True(x.IsConnected()));
            Assert.IsType<DeviceRD3B_TCP>(DeviceUtils.GetDevice(first));

            Assert.True(config.RemoveExternalDevice(first));
            Assert.False(config.RemoveExternalDevice(first));
            Assert.Equal(new[] { second }, DeviceUtils.GetDevices(DeviceTypes.Any).Select(x => x.DeviceID.ToString()));
            Assert.False(DeviceUtils.GetDevice(first).IsConnected());

            // A new reader never takes the number of a removed one, so a saved selection cannot point at it.
            Assert.NotEqual(first, config.AddExternalDevice("0001", "127.0.0.1", 13001));
        }
    }
}
