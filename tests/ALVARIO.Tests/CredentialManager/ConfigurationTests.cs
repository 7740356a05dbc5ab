using ALVARIO.CredentialManager;
using ALVARIO.Devices.Forms;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Tests.Forms;
using ALVARIO.Tests.Server;
using ALVARIO.Tests.Storage;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ManagerErrors = ALVARIO.CredentialManager.Resources.Errors;
using StorageTexts = ALVARIO.CredentialManager.Resources.Storage;

namespace ALVARIO.Tests.CredentialManager
{
    /// <summary>The reader configuration of the Credential Manager, with an RD5 card reader on COM5 in the test registry.</summary>
    [Collection("storage-registry")]
    public class ReaderConfigurationTests
    {
        const string Rd5 = @"USB\\VID_0483&PID_A33C\\rd5serial1";

        [Fact]
        public void LoginNeedsAConfiguredReaderWhichTheReaderConfigurationSaves()
        {
            using (var rd5 = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_0483&PID_A33C\rd5serial1"))
            {
                rd5.SetValue("HardwareID", new[] { @"USB\VID_0483&PID_A33C&REV_0301" }, RegistryValueKind.MultiString);
                rd5.SetValue("Service", "usbser");
                using (var parameters = rd5.CreateSubKey("Device Parameters"))
                    parameters.SetValue("PortName", "COM5");
            }
            using (var usbser = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\usbser\Enum"))
            {
                usbser.SetValue("0", @"USB\VID_0483&PID_A33C\rd5serial1");
                usbser.SetValue("Count", 1, RegistryValueKind.DWord);
            }
            try
            {
                new ALVARIOReaderConfig().Save(AppTypes.CredentialProvider, new List<IDeviceConfig>());
                using (var session = new ManagerSession(configureReader: false))
                {
                    session.PressLogin();
                    Assert.NotNull(session.Dialog(ManagerErrors.ErrorNoDeviceDescription));

                    session.ClickLater(session.Login, "buttonConfiguration");
                    var devices = session.WaitFor<DeviceForm>();
                    var list = session.Get<ListView>(devices, "listViewDevices");
                    Assert.True(session.Ui.WaitUntil(() => list.Items.Count == 1), "reader not listed");
                    session.Ui.Invoke(() => list.Items[0].Checked = true);
                    session.ClickLater(devices, "buttonSave");
                    Assert.True(session.Closed(devices));

                    Assert.True(new ALVARIOReaderConfig().TryToGet(AppTypes.CredentialProvider, out var configs));
                    Assert.Equal(new[] { Rd5 }, configs.Select(x => x.DeviceID));

                    // In the same run: with the configured reader connected, the main window offers to add a card.
                    var main = session.SignIn();
                    Assert.True(session.Get<Button>(main, "buttonAddCard").Enabled);

                    // Settings, then a PIN, are saved; the settings reopen with what was saved.
                    session.SaveSettings(main, "logger signed-in");
                    session.ClickLater(main, "buttonSetPin");
                    var pin = session.WaitFor<PinForm>();
                    session.SetText(pin, "textBoxPinNew", "1234");
                    session.SetText(pin, "textBoxPinConfirm", "1234");
                    session.ClickLater(pin, "buttonSave");
                    Assert.True(session.Closed(pin));
                    var settings = session.OpenSettings(main);
                    Assert.True(session.Get<CheckBox>(settings, "checkBoxAutoSignout").Checked);
                    Assert.Equal("logger signed-in", session.Get<TextBox>(settings, "textBoxCmd").Text);

                    // After the dialogs, logout clears the post-sign-out flag and a second login loads the reader again.
                    session.ClickLater(settings, "buttonCancel");
                    Assert.True(session.Closed(settings));
                    session.ClickLater(main, "buttonLogout");
                    Assert.True(session.Closed(main));
                    Assert.Equal("", new LoginParams().GetPostSignOutInfo());
                    Assert.True(session.Get<Button>(session.SignIn(), "buttonAddCard").Enabled);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            }
        }
    }

    /// <summary>
    /// The storage configuration: network storage needs the licence's "Server" module, which the refusing stand-in
    /// lacks; behind that check the host and port are checked, tested against a server and saved. The server service
    /// runs here, so this shares its collection.
    /// </summary>
    [Collection("server-service")]
    public class StorageConfigurationTests
    {
        [Fact]
        public void NetworkStorageIsLicenceGatedAndBehindTheGateHostAndPortAreTestedAndSaved()
        {
            var port = ServiceHost.FreePort();
            ServiceHost.SetServerPort(port);
            try
            {
                using (var host = new ServiceHost())
                using (var loopback = new LoopbackServer(request => request.RequestType == ServerRequestTypes.Hello ? new ResponseHello { Success = true }.SerializeAsByteArray() : null))
                using (var session = new ManagerSession())
                {
                    host.Start(port);
                    session.ClickLater(session.Login, "buttonStorage");
                    var form = session.WaitFor<StorageConfigForm>();
                    Assert.False(session.Get<RadioButton>(form, "radioButtonRemote").Enabled);
                    Assert.True(session.Get<Label>(form, "labelLicenseRequired").Visible);

                    // Behind the licence check: network storage on a host and port.
                    session.Ui.Invoke(() => UiThread.Field<RadioButton>(form, "radioButtonRemote").Checked = true);
                    session.SetText(form, "textBoxHost", "127.0.0.1");
                    session.SetText(form, "textBoxPort", port.ToString());
                    session.ClickLater(form, "buttonSave");
                    Assert.True(session.Closed(form), string.Join(" | ", session.Ui.Dialogs));
                    // Saved; reading it back is licence-gated too, so the storage in use stays local.
                    using (var key = TestRegistry.Open())
                        Assert.Equal("0x2", key.GetValue("StorageType"));
                    Assert.Equal(StorageTypes.Local, new StorageClientConfig().GetStorageType());
                    Assert.Equal("127.0.0.1", new ServerConfig().GetStorageHost());
                    Assert.Equal(port.ToString(), new ServerConfig().GetStoragePort());

                    session.ClickLater(session.Login, "buttonStorage");
                    form = session.WaitFor<StorageConfigForm>();
                    session.Ui.Invoke(() => UiThread.Field<RadioButton>(form, "radioButtonRemote").Checked = true);
                    void Test(string hostName, string hostPort)
                    {
                        session.SetText(form, "textBoxHost", hostName);
                        session.SetText(form, "textBoxPort", hostPort);
                        session.ClickLater(form, "buttonTest");
                    }

                    Test("server.example", port.ToString());
                    Assert.NotNull(session.Dialog(ManagerErrors.ErrorStorageHost));
                    Test("127.0.0.1", "70000");
                    Assert.NotNull(session.Dialog(ManagerErrors.ErrorStoragePort));
                    Test("127.0.0.1", loopback.Port.ToString());
                    Assert.NotNull(session.Dialog(StorageTexts.TestSuccess));
                    // The server service itself answers with its own licence refusal.
                    Test("127.0.0.1", port.ToString());
                    Assert.NotNull(session.Dialog(ALVARIO.Server.Service.Resources.Errors.LicenseError));

                    session.ClickLater(form, "buttonCancel");
                    Assert.True(session.Closed(form));
                }
            }
            finally
            {
                new StorageClientConfig().SetStorageType(StorageTypes.Local);
            }
        }
    }
}
