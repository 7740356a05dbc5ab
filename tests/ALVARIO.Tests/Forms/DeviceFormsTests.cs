using ALVARIO.API;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Forms;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Tests.Devices;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using ResponseStatus = ALVARIO.API.ResponseStatus;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// The device windows and the public SDK over the test registry (an RH5MC card reader on COM5 and an unplugged
    /// RD3F fingerprint reader), and a reader service stand-in on loopback for the reader commands.
    /// </summary>
    [Collection("Registry")]
    public class DeviceFormsTests : IDisposable
    {
        const string ApiKey = "<API_KEY_DEVICE_SERVER>";
        const string Rd5 = DevicesTests.Rd5;
        const string Rd3f = DevicesTests.Rd3f;

        public DeviceFormsTests()
        {
            DevicesTests.WriteUsbFixture();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            using (var key = TestRegistry.Open())
            {
                key.DeleteValue("AppDevices" + (byte)AppTypes.DeviceServer, false);
                key.DeleteSubKeyTree("ExternalDevices", false);
            }
        }

        [Fact]
        public void SdkListsDevicesAndSavesTheDeviceConfigurationOfItsApplication()
        {
            Assert.Equal("Invalid API key.", Assert.ThrowsAny<Exception>(() => new ALVARIOConfig("<NO_SUCH_KEY>")).Message);
            Assert.Equal("Invalid API key.", Assert.ThrowsAny<Exception>(() => new ALVARIOConfig().GetDevices(DeviceTypes.Any)).Message);

            using (var config = new ALVARIOConfig(ApiKey))
            {
                Assert.Equal(new[] { Rd3f, Rd5 }, config.GetDevices(DeviceTypes.Any).Select(x => x.DeviceID.ToString()));

                config.SetDevicesConfiguration(Rd3f);
                Assert.Equal(new[] { Rd3f }, config.GetDevicesConfiguration());
                Assert.Equal(new[] { Rd3f }, new ALVARIOConfig(ApiKey).GetDevicesConfiguration());
            }
        }

        /// <summary>
        /// The service's status reaches the caller under the same name (the public enum is cast from the service's).
        /// </summary>
        [Fact]
        public void SdkConnectionHandsOnTheStatusTheServiceAnswers()
        {
            Assert.Equal("Invalid API key.", Assert.ThrowsAny<Exception>(() => new ALVARIOConnection("<NO_SUCH_KEY>", "127.0.0.1:1")).Message);

            using (var service = new FakeReaderService())
            using (var connection = new ALVARIOConnection(ApiKey, service.ServerName))
            {
                service.Answer = request => new CommandSendDataResponse(ALVARIO.Reader.Shared.Enums.ResponseStatus.DeviceNotConnected, "Reader not connected.", Rd5, null, null).SerializeAsByteArray();
                var responses = new BlockingCollection<ALVARIO.API.Interfaces.ISendDataResponse>();
                connection.SendData(Rd5, Encoding.ASCII.GetBytes("#"), responses.Add);

                Assert.True(responses.TryTake(out var response, TimeSpan.FromSeconds(20)), "no response");
                Assert.Equal(ResponseStatus.DeviceNotConnected, response.Status);
                Assert.Equal("Reader not connected.", response.Error);
                Assert.Equal(Rd5, response.DeviceID);
            }
        }

        [Fact]
        public void DeviceSelectionFormListsTheDevicesAndSavesTheCheckedOnesForItsApplication()
        {
            string[] saved = null;
            using (var ui = new UiThread())
            {
                var form = ui.Show(() => (DeviceForm)new ALVARIODeviceForm(ApiKey).CreateDeviceForm(new[] { DeviceTypes.Any }, args => saved = args.DeviceIDs, "."));
                var list = ui.Invoke(() => UiThread.Field<ListView>(form, "listViewDevices"));
                Assert.True(ui.WaitUntil(() => list.Items.Count == 2), "devices not listed");
                Assert.Equal(new[] { Rd3f, Rd5 }, ui.Invoke(() => list.Items.Cast<ListViewItem>().Select(x => (string)x.Tag).ToArray()));
                // The connected reader is green.
                Assert.Equal(System.Drawing.Color.Green, ui.Invoke(() => list.Items[1].ForeColor));
                Assert.Equal(System.Drawing.Color.Gray, ui.Invoke(() => list.Items[0].ForeColor));

                ui.Invoke(() =>
                {
                    list.Items[0].Checked = true;
                    list.Items[1].Checked = false;
                });
                ui.Click(form, "buttonSave");
                Assert.True(ui.WaitUntil(() => saved != null));
                Assert.Equal(new[] { Rd3f }, saved);
                Assert.True(ui.WaitUntil(() => form.IsDisposed || !form.Visible));
            }
            Assert.True(new ALVARIOReaderConfig().TryToGet(AppTypes.DeviceServer, out var configs));
            Assert.Equal(new[] { Rd3f }, configs.Select(x => x.DeviceID));
        }

        [Fact]
        public void ExternalReaderFormRefusesAnInvalidHostOrPortAndAddsAValidReader()
        {
            var created = new BlockingCollection<ExternaDeviceEventArgs>();
            using (var ui = new UiThread())
            {
                var form = ui.Show(() => new DeviceExternalForm(new ALVARIOReaderConfig(), null, true, (s, e) => created.Add(e)));
                void Enter(string host, string port) => ui.Invoke(() =>
                {
                    UiThread.Field<TextBox>(form, "textBoxHost").Text = host;
                    UiThread.Field<TextBox>(form, "textBoxPort").Text = port;
                });

                Enter("reader.local", "13001");
                ui.Click(form, "buttonAdd");
                Assert.Equal(ALVARIO.Devices.Forms.Resources.FormExternal.TitleError + ": " + ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDeviceIpInvalid, ui.NextDialog());

                Enter("127.0.0.1", "70000");
                ui.Click(form, "buttonAdd");
                Assert.Equal(ALVARIO.Devices.Forms.Resources.FormExternal.TitleError + ": " + ALVARIO.Devices.Forms.Resources.FormExternal.ErrorDevicePortInvalid, ui.NextDialog());
                Assert.Empty(DeviceUtils.GetDevices(DeviceTypes.RD3B_TCP));

                Enter("127.0.0.1", "13001");
                ui.Click(form, "buttonAdd");
                Assert.True(created.TryTake(out var added, TimeSpan.FromSeconds(20)), "reader not added");
                var reader = DeviceUtils.GetDevices(DeviceTypes.RD3B_TCP).Single();
                Assert.Equal("127.0.0.1:13001", reader.GetPortName());
                Assert.True(ui.WaitUntil(() => form.IsDisposed || !form.Visible));
            }
        }

        [Fact]
        public void ReaderConfigurationFormSendsTheChangedSettingToTheReader()
        {
            using (var service = new FakeReaderService())
            using (var ui = new UiThread())
            {
                service.Reader = sent => sent == "#" ? "RH5MC-B-2.16\r\n"
                    : sent == "$RDS\r\n" ? "BZO-BAF-BZL01-BZS05-CLT001-RGB0000FF-LEA00FF00-LEGA00064-LEL100\r\n"
                    : "OK\r\n";
                var form = ui.Show(() => (DeviceConfigForm)new ALVARIODeviceForm(ApiKey).CreateDeviceConfigForm(Rd5, service.ServerName));
                Assert.Equal("#", service.NextSent());
                Assert.Equal("$RDS\r\n", service.NextSent());
                var save = ui.Invoke(() => UiThread.Field<Button>(form, "buttonSave"));
                Assert.True(ui.WaitUntil(() => save.Enabled), "configuration not loaded");
                Assert.Equal(5, ui.Invoke(() => UiThread.Field<TrackBar>(form, "trackBarBeepPowerOn").Value));

                ui.Invoke(() => UiThread.Field<TrackBar>(form, "trackBarBeepPowerOn").Value = 20);
                ui.Click(form, "buttonSave");

                // Only the changed setting goes to the reader.
                Assert.Equal("$BZS20\r\n", service.NextSent());
                Assert.Equal(ALVARIO.Devices.Forms.Resources.DevicesConfig.ReaderSave + ": " + ALVARIO.Devices.Forms.Resources.DevicesConfig.ReaderSaveSuccess, ui.NextDialog());
                Assert.Null(service.NextSent(1));
            }
        }

        [Fact]
        public void OutputFormatFormSendsTheChangedFormatToTheReader()
        {
            using (var service = new FakeReaderService())
            using (var ui = new UiThread())
            {
                service.Reader = sent => sent == "#" ? "RH5MC-B-2.16\r\n"
                    : sent == "$RDF\r\n" ? "HEX-CWB03-SCF-IDL16-RBF-REN-SWN-PAO\r\n"
                    : "OK\r\n";
                var form = ui.Show(() => (DeviceFormatForm)new ALVARIODeviceForm(ApiKey).CreateDeviceFormatForm(Rd5, service.ServerName));
                Assert.Equal("#", service.NextSent());
                Assert.Equal("$RDF\r\n", service.NextSent());
                var save = ui.Invoke(() => UiThread.Field<Button>(form, "buttonSave"));
                Assert.True(ui.WaitUntil(() => save.Enabled), "format not loaded");
                Assert.False(ui.Invoke(() => UiThread.Field<CheckBox>(form, "checkBoxRB").Checked));

                ui.Invoke(() => UiThread.Field<CheckBox>(form, "checkBoxRB").Checked = true);
                ui.Click(form, "buttonSave");

                Assert.Equal("$RBO\r\n", service.NextSent());
                Assert.NotNull(ui.NextDialog());
                Assert.Null(service.NextSent(1));
            }
        }

        [Fact]
        public void ReaderDialogClosesWithTheFirstDataItReceives()
        {
            var received = new BlockingCollection<ALVARIO.API.DataEventArgs>();
            using (var service = new FakePipeService())
            using (var ui = new UiThread())
            {
                var dialog = ui.Show(() => (ReaderDialog)new ALVARIODeviceForm(ApiKey).CreateReaderForm(ReaderTypes.CardReaders, received.Add));
                // The dialog registers with the service for data.
                Assert.True(service.WaitForConnect(), "dialog did not register");
                Assert.False(ui.Invoke(() => dialog.IsDisposed));

                service.Send(new ALVARIO.Reader.Shared.DataEventArgs(Rd5, Encoding.ASCII.GetBytes("04A1B2C3"), ALVARIO.API.DataEventArgs.DATA_TYPE_CARD));
                service.Send(new ALVARIO.Reader.Shared.DataEventArgs(Rd5, Encoding.ASCII.GetBytes("FFFFFFFF"), ALVARIO.API.DataEventArgs.DATA_TYPE_CARD));

                Assert.True(received.TryTake(out var data, TimeSpan.FromSeconds(20)), "no data handed on");
                Assert.Equal(Rd5, data.DeviceID);
                Assert.Equal("04A1B2C3", Encoding.ASCII.GetString(data.Data));
                Assert.Equal(ALVARIO.API.DataEventArgs.DATA_TYPE_CARD, data.DataType);
                Assert.True(ui.WaitUntil(() => dialog.IsDisposed || !dialog.Visible), "dialog stayed open");
                Assert.False(received.TryTake(out _, TimeSpan.FromSeconds(1)));
            }
        }
    }
}
