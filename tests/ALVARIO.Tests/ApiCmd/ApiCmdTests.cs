using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Tests.ReaderService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace ALVARIO.Tests.ApiCmd
{
    /// <summary>
    /// The command-line tool (ALVARIO.API.Cmd) run as the README runs it, mono ALVARIO.API.Cmd.exe COMMAND[-FORMAT] args, from the
    /// reader service's folder and with the service's registry, against the service started as the reader tests start it.
    /// </summary>
    internal static class ApiCmd
    {
        public const string Exe = "ALVARIO.API.Cmd.exe";
        public const string ApiKey = "<API_KEY_DEVICE_SERVER>";
        public static readonly string[] Formats = { "", "-CSV", "-XML", "-JSON" };

        /// <summary>Arguments in single quotes: Mono splits the command line as a shell does, and device IDs hold backslashes.</summary>
        public static string Run(ReaderServiceHost host, string command, params string[] args) =>
            Run(host, null, command, args);

        public static string Run(ReaderServiceHost host, IDictionary<string, string> environment, string command, params string[] args)
        {
            var env = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", host.Registry } };
            if (environment != null)
                foreach (var variable in environment)
                    env[variable.Key] = variable.Value;
            var line = string.Join(" ", new[] { command }.Concat(args.Select(a => "'" + a + "'")));
            // The tool's output alone: Mono may warn on standard error (X locale, GLib).
            return ProgramRunner.Run(Path.Combine(host.Folder, Exe), host.Folder, line, 60000, env, standardError: false);
        }

        /// <summary>The items of an output in any of the four formats, each as its fields by name (a field with no value is absent or empty).</summary>
        public static List<Dictionary<string, string>> Items(string format, string output)
        {
            var items = new List<Dictionary<string, string>>();
            switch (format)
            {
                case "-CSV":
                    var lines = output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var header = lines[0].Split(',');
                    foreach (var row in lines.Skip(1))
                        items.Add(header.Zip(row.Split(','), (k, v) => new KeyValuePair<string, string>(k, v)).ToDictionary(x => x.Key, x => x.Value));
                    break;
                case "-XML":
                    var root = XDocument.Parse(output).Root;
                    var elements = root.Elements().Any(e => e.HasElements) || root.Name == "Devices" ? root.Elements() : new[] { root };
                    foreach (var element in elements)
                        items.Add(element.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value));
                    break;
                case "-JSON":
                    // The JSON value the tool prints.
                    var token = JToken.ReadFrom(new JsonTextReader(new StringReader(output)));
                    foreach (JObject o in token is JArray array ? array.Children<JObject>().ToList() : new List<JObject> { (JObject)token })
                        items.Add(o.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? "" : p.Value.ToString()));
                    break;
                default:
                    foreach (var block in output.Replace("\r\n", "\n").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                        items.Add(block.Split('\n').Where(l => l.Contains(": ")).ToDictionary(l => l.Substring(0, l.IndexOf(": ")), l => l.Substring(l.IndexOf(": ") + 2)));
                    break;
            }
            return items;
        }

        /// <summary>The one item of an output.</summary>
        public static Dictionary<string, string> Item(string format, string output)
        {
            var items = Items(format, output);
            Assert.True(items.Count == 1, format + " output of one item: " + output);
            return items[0];
        }

        public static string Value(this Dictionary<string, string> item, string field) =>
            item.TryGetValue(field, out var value) ? value : "";

        public static string AddTcpReader(int port)
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
                return new CommandAddExternalDeviceResponse(ReaderServiceHost.Command(client, Commands.AddExternalDevice, new CommandAddExternalDeviceRequest("0001", "127.0.0.1", port).SerializeAsByteArray())).DeviceID;
        }

        public static void RemoveTcpReader(string deviceId)
        {
            using (var client = ReaderServiceHost.Client(AppTypes.Keyboard))
                ReaderServiceHost.Command(client, Commands.RemoveExternalDevice, new CommandRemoveExternalDeviceRequest(new ALVARIO.Devices.DeviceIdentity(deviceId)).SerializeAsByteArray());
        }
    }

    /// <summary>HELP and the start's handling of names: no reader service needed.</summary>
    public class ApiCmdHelpTests
    {
        static string Run(string args) => ProgramRunner.Run(Path.Combine(ProgramRunner.BinDirectory, ApiCmd.Exe), Path.GetTempPath(), args);

        [Fact]
        public void HelpListsTheCommandsAndShowsTheHelpOfOne()
        {
            var list = Run("");
            Assert.Equal(list, Run("HELP"));
            foreach (var name in new[] { "HELP", "GETDEVICES", "GETDEVICESCONFIG", "SETDEVICESCONFIG", "GETFINGERPRINTTEMPLATEFORMAT", "SETFINGERPRINTTEMPLATEFORMAT", "HELLOSERVICE", "READ", "READFORM", "WRITE", "ENROLLFORM" })
                Assert.Contains("\n" + name + "\t", list);

            // A command's help, whatever the case of its name and with a format switch.
            var help = Run("help setFingerprintTemplateFormat-json");
            Assert.Contains("SETFINGERPRINTTEMPLATEFORMAT[Format] [ApiKey] [Template]", help);
            Assert.Contains("Possible values: ISO_19794_2_FMR, Morpho, Minex", help);

            Assert.Contains("Unknown argument NOSUCH. Type HELP to get list of all commands.", Run("HELP NOSUCH"));
            Assert.Contains("Unknown command NOSUCH. Type HELP to get list of all commands.", Run("NOSUCH"));
            Assert.Contains("Unknown command GETDEVICES-TXT.", Run("GETDEVICES-TXT"));
        }
    }

    [Collection(ReaderServiceCollection.Name)]
    public class ApiCmdTests : IClassFixture<RunningReaderService>
    {
        readonly ReaderServiceHost host;

        public ApiCmdTests(RunningReaderService service) => host = service.Host;

        /// <summary>Every command but HELP wants the API key first, and takes no more arguments than its help names.</summary>
        [Fact]
        public void AMissingApiKeyAnExtraArgumentAndAnUnknownKeyGiveTheirErrors()
        {
            var extra = new Dictionary<string, string[]>
            {
                { "GETDEVICES", new[] { ApiCmd.ApiKey, "x" } },
                { "GETDEVICESCONFIG", new[] { ApiCmd.ApiKey, "x" } },
                { "SETDEVICESCONFIG", new[] { ApiCmd.ApiKey, "id", "x" } },
                { "GETFINGERPRINTTEMPLATEFORMAT", new[] { ApiCmd.ApiKey, "x" } },
                { "SETFINGERPRINTTEMPLATEFORMAT", new[] { ApiCmd.ApiKey, "Minex", "x" } },
                { "HELLOSERVICE", new[] { ApiCmd.ApiKey, "x" } },
                { "READ", new[] { ApiCmd.ApiKey, "1", "x" } },
                { "READFORM", new[] { ApiCmd.ApiKey, "Card", "x" } },
                { "WRITE", new[] { ApiCmd.ApiKey, "id", "data", "x" } },
                { "ENROLLFORM", new[] { ApiCmd.ApiKey, "id", "x" } },
            };
            foreach (var command in extra)
            {
                var missing = ApiCmd.Item("-JSON", ApiCmd.Run(host, command.Key + "-JSON"));
                Assert.Equal("0x02", missing.Value("Code"));
                Assert.Equal("Missing argument [ApiKey]. Type HELP " + command.Key + " to display more informations.", missing.Value("Message"));

                var invalid = ApiCmd.Item("", ApiCmd.Run(host, command.Key, command.Value));
                Assert.Equal("0x04", invalid.Value("Code"));
                Assert.Equal("Invalid argument x. Type HELP " + command.Key + " to display more informations.", invalid.Value("Message"));
            }

            var unknownKey = ApiCmd.Item("-CSV", ApiCmd.Run(host, "GETDEVICES-CSV", "<NO_SUCH_KEY>"));
            Assert.Equal("0x01", unknownKey.Value("Code"));
            Assert.Equal("Invalid API key.", unknownKey.Value("Message"));
        }

        [Fact]
        public void GetDevicesListsTheInstalledReaders()
        {
            var deviceId = ApiCmd.AddTcpReader(13001);
            try
            {
                foreach (var format in ApiCmd.Formats)
                {
                    var device = ApiCmd.Items(format, ApiCmd.Run(host, "GETDEVICES" + format, ApiCmd.ApiKey)).Single();
                    Assert.Equal(deviceId, device.Value("DeviceID"));
                    Assert.Equal("RD3B_TCP", device.Value("DeviceType"));
                    Assert.Equal("127.0.0.1:13001", device.Value("Port"));
                    Assert.Equal("true", device.Value("Connected").ToLowerInvariant());
                }
            }
            finally
            {
                ApiCmd.RemoveTcpReader(deviceId);
            }
            Assert.Empty(ApiCmd.Items("-XML", ApiCmd.Run(host, "GETDEVICES-XML", ApiCmd.ApiKey)));
        }

        /// <summary>SETDEVICESCONFIG keeps the installed readers of the IDs given and the service takes them up; GETDEVICESCONFIG lists them.</summary>
        [Fact]
        public void SetAndGetDevicesConfigKeepOnlyInstalledReaders()
        {
            var deviceId = ApiCmd.AddTcpReader(13002);
            try
            {
                Assert.Equal("0x03", ApiCmd.Item("", ApiCmd.Run(host, "SETDEVICESCONFIG", ApiCmd.ApiKey)).Value("Code"));
                foreach (var format in ApiCmd.Formats)
                {
                    var set = ApiCmd.Items(format, ApiCmd.Run(host, "SETDEVICESCONFIG" + format, ApiCmd.ApiKey, deviceId + @";USB\\VID_0483&PID_A33C\\nosuchreader"));
                    Assert.Equal(new[] { deviceId }, set.Select(x => x.Value("DeviceID")));
                    var get = ApiCmd.Items(format, ApiCmd.Run(host, "GETDEVICESCONFIG" + format, ApiCmd.ApiKey));
                    Assert.Equal(new[] { deviceId }, get.Select(x => x.Value("DeviceID")));
                }
                using (var client = ReaderServiceHost.Client(AppTypes.DeviceServer))
                {
                    var answer = new CommandGetDevicesConfigResponse(ReaderServiceHost.Command(client, Commands.GetDevicesConfiguration, new CommandGetDevicesConfigRequest().SerializeAsByteArray()));
                    Assert.Equal(new[] { deviceId }, answer.DeviceIDs);
                }

                ApiCmd.Run(host, "SETDEVICESCONFIG", ApiCmd.ApiKey, @"USB\\VID_0483&PID_A33C\\nosuchreader");
                Assert.Empty(ApiCmd.Items("-JSON", ApiCmd.Run(host, "GETDEVICESCONFIG-JSON", ApiCmd.ApiKey)));
            }
            finally
            {
                ApiCmd.RemoveTcpReader(deviceId);
            }
        }

        [Fact]
        public void SetAndGetFingerprintTemplateFormat()
        {
            var bad = ApiCmd.Item("-XML", ApiCmd.Run(host, "SETFINGERPRINTTEMPLATEFORMAT-XML", ApiCmd.ApiKey, "PKCOMP"));
            Assert.Equal("0x04", bad.Value("Code"));
            Assert.Equal("Invalid argument [Template]. Type HELP SETFINGERPRINTTEMPLATEFORMAT to display more informations.", bad.Value("Message"));
            Assert.Equal("0x03", ApiCmd.Item("", ApiCmd.Run(host, "SETFINGERPRINTTEMPLATEFORMAT", ApiCmd.ApiKey)).Value("Code"));

            foreach (var format in ApiCmd.Formats)
            {
                foreach (var template in new[] { "Morpho", "ISO_19794_2_FMR" })
                {
                    Assert.Equal(template, ApiCmd.Item(format, ApiCmd.Run(host, "SETFINGERPRINTTEMPLATEFORMAT" + format, ApiCmd.ApiKey, template.ToLowerInvariant())).Value("TemplateFormat"));
                    Assert.Equal(template, ApiCmd.Item(format, ApiCmd.Run(host, "GETFINGERPRINTTEMPLATEFORMAT" + format, ApiCmd.ApiKey)).Value("TemplateFormat"));
                }
            }
        }

        /// <summary>No application is licensed here, so no reader data reaches the tool: READ ends with TimeoutExpired.</summary>
        [Fact]
        public void ReadWaitsForDataUntilItsTimeout()
        {
            foreach (var timeout in new[] { "0", "601", "soon" })
            {
                var invalid = ApiCmd.Item("", ApiCmd.Run(host, "READ", ApiCmd.ApiKey, timeout));
                Assert.Equal("0x04", invalid.Value("Code"));
                Assert.Equal("Invalid argument [Timeout] " + timeout + ". Type HELP READ to display more informations.", invalid.Value("Message"));
            }
            Assert.Equal("0x03", ApiCmd.Item("", ApiCmd.Run(host, "READ", ApiCmd.ApiKey)).Value("Code"));

            foreach (var format in ApiCmd.Formats)
            {
                var watch = Stopwatch.StartNew();
                var read = ApiCmd.Item(format, ApiCmd.Run(host, "READ" + format, ApiCmd.ApiKey, "1"));
                Assert.Equal("TimeoutExpired", read.Value("Status"));
                Assert.Equal("", read.Value("Data"));
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>The service's licence refusal is the reply here.</summary>
        [Fact]
        public void WriteSendsDataToAReaderAndPrintsTheReply()
        {
            var deviceId = ApiCmd.AddTcpReader(13003);
            try
            {
                Assert.Equal("0x03", ApiCmd.Item("", ApiCmd.Run(host, "WRITE", ApiCmd.ApiKey, deviceId)).Value("Code"));
                foreach (var format in ApiCmd.Formats)
                {
                    var reply = ApiCmd.Item(format, ApiCmd.Run(host, "WRITE" + format, ApiCmd.ApiKey, deviceId, @"#\r\n"));
                    Assert.Equal("InvalidLicense", reply.Value("Status"));
                    Assert.Equal(ALVARIO.Reader.Shared.Resources.Exceptions.SendDataInvalidLicenseException, reply.Value("Error"));
                    Assert.Equal(deviceId, reply.Value("DeviceID"));
                }
            }
            finally
            {
                ApiCmd.RemoveTcpReader(deviceId);
            }
        }

        /// <summary>The reader window on the test display: with no reader it waits until Cancel is clicked, and the tool prints Cancelled.</summary>
        [Fact]
        public void ReadFormOpensTheReaderWindowAndReportsCancelled()
        {
            var badType = ApiCmd.Item("-JSON", ApiCmd.Run(host, "READFORM-JSON", ApiCmd.ApiKey, "Certificate"));
            Assert.Equal("0x04", badType.Value("Code"));
            Assert.Equal("Invalid argument [ReaderType]. Type HELP READFORM to display more informations.", badType.Value("Message"));

            foreach (var format in new[] { "", "-XML" })
            {
                var run = Task.Run(() => ApiCmd.Run(host, "READFORM" + format, ApiCmd.ApiKey, "card"));
                var cancel = ALVARIO.Devices.Forms.Resources.Buttons.Cancel;
                string window = null;
                var end = DateTime.UtcNow + ReaderServiceHost.Wait;
                while ((window = Xdotool($"search --onlyvisible --name \"^{cancel}$\"").Trim()) == "" && DateTime.UtcNow < end && !run.IsCompleted)
                    System.Threading.Thread.Sleep(200);
                Assert.False(window == "", "no reader window: " + (run.IsCompleted ? run.Result : ""));
                Xdotool($"mousemove --window {window.Split('\n')[0]} 5 5 click 1");
                Assert.True(run.Wait(ReaderServiceHost.Wait), "the tool did not end after Cancel");
                Assert.Equal("Cancelled", ApiCmd.Item(format, run.Result).Value("Status"));
            }
        }

        /// <summary>
        /// ENROLLFORM with the Morpho stand-in: a scanner is a folder named by its serial number, a finger a template file in
        /// it. The template comes back in Base64, labelled with the application's template format.
        /// </summary>
        [Fact]
        public void EnrollFormEnrollsAFingerOnAMorphoReader()
        {
            const string deviceId = @"USB\\VID_225D&PID_000B\\rd3fserial1";
            var morpho = Path.Combine(host.Folder, "morpho");
            var scanner = Directory.CreateDirectory(Path.Combine(morpho, "rd3fserial1")).FullName;
            var environment = new Dictionary<string, string> { { "MORPHO_STANDIN_DIR", morpho } };
            ApiCmd.Run(host, "SETFINGERPRINTTEMPLATEFORMAT", ApiCmd.ApiKey, "Minex");

            var template = new byte[] { 0x46, 0x4D, 0x52, 0x00, 0x20, 0x32, 0x30, 0x00, 0xFF };
            foreach (var format in ApiCmd.Formats)
            {
                File.WriteAllBytes(Path.Combine(scanner, "finger.tpl"), template);
                var enrolled = ApiCmd.Item(format, ApiCmd.Run(host, environment, "ENROLLFORM" + format, ApiCmd.ApiKey, deviceId));
                Assert.Equal("Success", enrolled.Value("Status"));
                Assert.Equal(deviceId, enrolled.Value("DeviceID"));
                Assert.Equal("Fingerprint", enrolled.Value("DataType"));
                Assert.Equal(((int)ALVARIO.API.Enums.FingerprintTemplateFormat.Minex).ToString(), enrolled.Value("DataFormat"));
                Assert.Equal(Convert.ToBase64String(template), enrolled.Value("Data"));
            }

            var absent = ApiCmd.Item("-XML", ApiCmd.Run(host, environment, "ENROLLFORM-XML", ApiCmd.ApiKey, @"USB\\VID_225D&PID_000B\\unplugged"));
            Assert.Equal("Error status: MORPHOERR_NO_DEVICE", absent.Value("Message"));
            Assert.Equal("0x03", ApiCmd.Item("", ApiCmd.Run(host, "ENROLLFORM", ApiCmd.ApiKey)).Value("Code"));
        }

        static string Xdotool(string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }

    [Collection(ReaderServiceCollection.Name)]
    public class ApiCmdServiceTests
    {
        [Fact]
        public void HelloServiceTellsWhetherTheServiceAnswers()
        {
            using (var host = new ReaderServiceHost())
            {
                foreach (var format in ApiCmd.Formats)
                {
                    var hello = ApiCmd.Item(format, ApiCmd.Run(host, "HELLOSERVICE" + format, ApiCmd.ApiKey));
                    Assert.Equal("Success", hello.Value("Status"));
                    Assert.Equal("The ALVARIO service has answered.", hello.Value("Message"));
                }

                Assert.True(host.Stop());
                foreach (var format in ApiCmd.Formats)
                {
                    var hello = ApiCmd.Item(format, ApiCmd.Run(host, "HELLOSERVICE" + format, ApiCmd.ApiKey));
                    Assert.Equal("Error", hello.Value("Status"));
                    Assert.NotEqual("", hello.Value("Message"));
                }
            }
        }
    }
}
