using ALVARIO.API;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Forms;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Tests.Devices;
using ALVARIO.Tests.ReaderService;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ALVARIO.Tests.Forms
{
    /// <summary>
    /// The device windows and the public SDK over the test registry (an RH5MC card reader on COM5 and an unplugged
    /// RD3F fingerprint reader), and the reader service (its test host) for the reader commands.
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
            Assert.Equal("Invalid API key.", Assert.ThrowsAny<Exception>(() => new ALVARIOConnection("<NO_SUCH_KEY>", "127.0.0.1:1")).Message);

            using (var config = new ALVARIOConfig(ApiKey))
            {
                Assert.Equal(new[] { Rd3f, Rd5 }, config.GetDevices(DeviceTypes.Any).Select(x => x.DeviceID.ToString()));

                config.SetDevicesConfiguration(Rd3f);
                Assert.Equal(new[] { Rd3f }, config.GetDevicesConfiguration());
                Assert.Equal(new[] { Rd3f }, new ALVARIOConfig(ApiKey).GetDevicesConfiguration());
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

        /// <summary>
        /// The configuration and output-format windows first ask the reader for its version through the reader service,
        /// which sends nothing to a reader for an application without a licence: each window shows that refusal.
        /// </summary>
        [Fact]
        public void ReaderConfigurationAndFormatFormsShowTheServicesLicenceRefusal()
        {
            using (new ReaderServiceHost())
            using (var ui = new UiThread())
            {
                foreach (var create in new Func<Form>[] { () => new ALVARIODeviceForm(ApiKey).CreateDeviceConfigForm(Rd5, "."), () => new ALVARIODeviceForm(ApiKey).CreateDeviceFormatForm(Rd5, ".") })
                {
                    ui.Show(create);
                    Assert.Equal(ALVARIO.Devices.Forms.Resources.DevicesConfig.ErrorLoadingVersion + ": " + ALVARIO.Devices.Forms.Resources.DevicesConfig.ErrorLoadingVersionError
                        + "\n\n" + ALVARIO.Reader.Shared.Resources.Exceptions.SendDataInvalidLicenseException, ui.NextDialog());
                }
            }
        }

        /// <summary>
        /// Behind the service's licence the format window shows the output format the reader reports: Wiegand 66 on a
        /// reader of version 2.16 or later; an older reader has no such item, and the box stays empty and disabled.
        /// </summary>
        [Fact]
        public void FormatFormShowsTheReadersWiegand66FormatFromVersion216()
        {
            using (var ui = new UiThread())
            {
                (bool, string) Shown(string version) => ui.Invoke(() =>
                {
                    var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                    using var form = new DeviceFormatForm(AppTypes.DeviceServer, Rd5);
                    var format = UiThread.Field<ComboBox>(form, "comboBoxFormat");
                    typeof(DeviceFormatForm).GetField("version", flags).SetValue(form, version);
                    typeof(DeviceFormatForm).GetField("config", flags).SetValue(form, new System.Collections.Generic.List<string> { "W66" });
                    typeof(DeviceFormatForm).GetMethod("PopulateFormatForm", flags).Invoke(form, null);
                    return (format.Enabled, (string)((ComboBoxItem)format.SelectedItem)?.Value);
                });

                Assert.Equal((true, "W66"), Shown("RD5-2.16"));
                Assert.Equal((false, null), Shown("RD5-2.9"));
            }
        }

        /// <summary>
        /// The reader window registers with the reader service, which starts the TCP reader of the SDK's application; behind
        /// the service's licence gate, the first card the reader reads is handed on and closes the window.
        /// </summary>
        [Fact]
        public void ReaderDialogClosesWithTheFirstDataItReceives()
        {
            var received = new BlockingCollection<ALVARIO.API.DataEventArgs>();
            using (var host = new ReaderServiceHost(licensed: true))
            using (var ui = new UiThread())
            {
                var reader = host.TcpReaderFor(AppTypes.DeviceServer);
                var dialog = ui.Show(() => (ReaderDialog)new ALVARIODeviceForm(ApiKey).CreateReaderForm(ReaderTypes.CardReaders, received.Add));
                var connection = ReaderServiceHost.Running(reader);
                Assert.True(connection != null, "dialog did not register");
                Assert.False(ui.Invoke(() => dialog.IsDisposed));

                using (var card = connection)
                    foreach (var id in new[] { "04A1B2C3\r\n", "FFFFFFFF\r\n" })
                    {
                        card.GetStream().Write(Encoding.ASCII.GetBytes(id), 0, id.Length);
                        System.Threading.Thread.Sleep(200);
                    }

                Assert.True(received.TryTake(out var data, TimeSpan.FromSeconds(20)), "no data handed on");
                // The TCP reader (ReaderServiceHost.TcpReaderFor's "0001") and its line as read.
                Assert.Equal(@"EXTERNAL\\VID_0000&PID_0001\\1", data.DeviceID);
                Assert.Equal("04A1B2C3\r\n", Encoding.ASCII.GetString(data.Data));
                Assert.Equal(ALVARIO.API.DataEventArgs.DATA_TYPE_CARD, data.DataType);
                Assert.True(ui.WaitUntil(() => dialog.IsDisposed || !dialog.Visible), "dialog stayed open");
                Assert.False(received.TryTake(out _, TimeSpan.FromSeconds(1)));
            }
        }
    }
}
