/*
 * End-to-end tests that build the device service's Ninject kernel from command-line arguments,
 * start it, and exchange JSON over a ClientWebSocket on loopback. Console output is captured into
 * a StringWriter first, because the listening port is read from the server's start message and
 * several assertions match log lines. Test-mode runs pair fake BLE and ANT devices through
 * jestMessageType messages, feed them characteristic or broadcast bytes, and wait for the outgoing
 * message that shows the reaction. Console redirection and the static Program.CommandLineArgs are
 * process-wide, which is why the class sits in the "Console" collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Devices.Commands;
using ElneTia.Embedded;
using ElneTia.Embedded.WebSocketDevice;
using ElneTia.Embedded.WebSocketDevice.Commands;
using ElneTia.Embedded.Windows;
using ElneTia.NonPortable.Extensions;
using Newtonsoft.Json;
using Ninject;
using Xunit;

namespace ElneTia.Tests
{
    /// <summary>
    /// The device service built as Program builds it, spoken to over a real WebSocket on loopback,
    /// and the device console's dispatch over the same kernel. One class: both capture the console.
    /// </summary>
    [Collection("Console")]
    public class DeviceServiceTests
    {
        /// <summary>
        /// Sets process-wide state before building: Program.CommandLineArgs and a fresh temp root
        /// named by a new Guid, so files written by one test cannot reach another. The kernel is
        /// returned unstarted; StartAndConnect starts it.
        /// </summary>
        private static IKernel BuildKernel(params string[] args)
        {
            var options = Embedded.Windows.Program.CommandLineArgs = new CommandLineArgs(args);
            FileHelpers.SetRoot(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var kernel = WebSocketKernel.GetKernelWithReporting(options);
            WebSocketKernel.SetupRestOfKernel(kernel, options);
            SocketCommandTypesUtil.VerifyAllTypesAreDeserializable(kernel);
            return kernel;
        }

        private static async Task<ClientWebSocket> StartAndConnect(IKernel kernel, StringWriter console)
        {
            // Start must complete before Port reads the console, because the port is known only
            // from the start message.
            await kernel.Get<IWebsocketDeviceService>().Start(CancellationToken.None);
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port(console)}/"), CancellationToken.None);
            return socket;
        }

        private static int Port(StringWriter console) =>
            int.Parse(Regex.Match(console.ToString(), @"Server started at 127\.0\.0\.1:(\d+)").Groups[1].Value);

        /// <summary>
        /// Each message goes out as one complete UTF-8 text frame of JSON; a plain string becomes a
        /// JSON string literal, not an object.
        /// </summary>
        private static Task Send(ClientWebSocket socket, object message) =>
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message))), WebSocketMessageType.Text, true, CancellationToken.None);

        /// <summary>Waits generously for a message holding fragment; a fake sensor that must be heard to stay
        /// found (the device layer drops one silent for its InterruptTimeout, 5 s) sends heard each second.</summary>
        private static async Task<string> ReceiveUntil(ClientWebSocket socket, string fragment, object heard = null)
        {
            // One 30-second budget covers the whole wait, including every skipped message; when it
            // runs out, ReceiveAsync is cancelled and the test fails with that exception.
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var buffer = new byte[64 * 1024];
            while (true)
            {
                // Frames are appended until EndOfMessage, so a message split across several
                // receives is matched as a whole.
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    var receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                    // While the pending receive is unfinished, heard is resent every second. The
                    // same receive task is then awaited, so the resends lose no incoming data.
                    while (heard != null && await Task.WhenAny(receive, Task.Delay(1000)) != receive)
                    {
                        await Send(socket, heard);
                    }
                    result = await receive;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);
                // Messages without the fragment are dropped and the loop reads the next one.
                if (text.ToString().Contains(fragment))
                {
                    return text.ToString();
                }
            }
        }

        private static StringWriter CaptureConsole()
        {
            var console = new StringWriter();
            // Synchronized because server threads write to the console while the test reads it.
            Console.SetOut(TextWriter.Synchronized(console));
            return console;
        }

        [Fact]
        public async Task ActivatedSessionGetsNetworkAvailability()
        {
            var console = CaptureConsole();
            // Bluetooth and ANT dongle detection are switched off, which the BluetoothAvailable
            // false assertion relies on.
            var kernel = BuildKernel("--version=1.0", "--channel=Development", "--disableBluetooth", "--disableAntDongleDetection");
            using (var socket = await StartAndConnect(kernel, console))
            {
                // An unknown command type and a message that is no JSON are reported and the session goes on.
                await Send(socket, new {commandType = "No.SuchCommand"});
                await Send(socket, "not json");
                // The wait is for the report naming No.SuchCommand; the session then still accepts
                // the activate command.
                Assert.Contains("Unable to parse command", await ReceiveUntil(socket, "No.SuchCommand"));
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                var message = await ReceiveUntil(socket, "Device_NetworkAvailability");
                Assert.Contains("\"BluetoothAvailable\":false", message);

                // A client whose request is no HTTP fails its handshake; the next client is still accepted.
                var port = Port(console);
                // A raw TCP client sends a request that is not HTTP, and the read waits until the
                // server answers or closes before the next client tries.
                using (var plain = new System.Net.Sockets.TcpClient())
                {
                    await plain.ConnectAsync(System.Net.IPAddress.Loopback, port);
                    await plain.GetStream().WriteAsync(Encoding.ASCII.GetBytes("nonsense\r\n\r\n"));
                    await plain.GetStream().ReadAsync(new byte[1024]);
                }
                using (var second = new ClientWebSocket())
                {
                    // The 10-second token bounds the connect, so a listener that stopped accepting
                    // fails the test instead of hanging.
                    await second.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
                    await Send(second, new {commandType = "Session.ActivateDeviceSessionCommand"});
                    await ReceiveUntil(second, "Device_NetworkAvailability");
                }
            }
        }

        [Fact]
        public async Task TestModeFakePowerMeterReportsPower()
        {
            const string service = "00001818-0000-1000-8000-00805f9b34fb";
            var console = CaptureConsole();
            var kernel = BuildKernel("--version=jest-devices-test", "--channel=Development");
            using (var socket = await StartAndConnect(kernel, console))
            {
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                // Pairs a fake BLE device with id pm1 advertising the service constant; the
                // discovery message reports it before the test connects it.
                await Send(socket, new {jestMessageType = "pair-fake-device", network = "ble", payload = new {messageId = 1, device = new {network = "ble", advertisingData = new {id = "pm1", rssi = -50, name = "Fake PM", services = new[] {service}}}}});
                var discovered = await ReceiveUntil(socket, "Device_Discovered");
                Assert.Contains("\"Id\":\"pm1\"", discovered);
                Assert.Contains("\"OptionalCadenceOnly\":true", discovered);
                await Send(socket, new {commandType = "DeviceService.ConnectDevice", DeviceId = "pm1"});
                await Send(socket, new {jestMessageType = "update-characteristic-from-device", network = "ble", payload = new {messageId = 2, deviceId = "pm1", serviceUUID = service, uuid = "00002a63-0000-1000-8000-00805f9b34fb", value = new[] {0, 0, 200, 0}}});
                // The characteristic value is pushed as if the device had notified it, and the
                // resulting power change carries 200.
                Assert.Contains("\"PowerValue\":200", await ReceiveUntil(socket, "DevicePowerChanged"));
                // Wheel and crank data, one second apart: 4 wheel revolutions of 2096 mm and 1 crank revolution.
                await Send(socket, new {commandType = "DeviceService.SetWheelCircumference", DeviceId = "pm1", WheelCircumference = 2096});
                // Two measurements one second apart. Following the comment above, 4 wheel
                // revolutions × 2096 mm in 1 s is 8.384 m/s, which is 30.1824 km/h, and 1 crank
                // revolution in 1 s is 60 rpm.
                foreach (var value in new[] {new[] {48, 0, 210, 0, 1, 0, 0, 0, 0, 8, 1, 0, 0, 4}, new[] {48, 0, 220, 0, 5, 0, 0, 0, 0, 16, 2, 0, 0, 8}})
                {
                    await Send(socket, new {jestMessageType = "update-characteristic-from-device", network = "ble", payload = new {messageId = 3, deviceId = "pm1", serviceUUID = service, uuid = "00002a63-0000-1000-8000-00805f9b34fb", value}});
                }
                // ReceiveUntil matches only the prefix, and Contains then checks the exact value.
                Assert.Contains("\"SpeedValue\":30.1824", await ReceiveUntil(socket, "\"SpeedValue\":30"));
                Assert.Contains("\"CadenceValue\":60", await ReceiveUntil(socket, "\"CadenceValue\":60"));
            }
        }

        [Fact]
        public async Task TestModeTrainerWritesErgTiltAndSpindown()
        {
            var console = CaptureConsole();
            var kernel = BuildKernel("--version=jest-devices-test", "--channel=Development");
            using (var socket = await StartAndConnect(kernel, console))
            {
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                await Send(socket, new {jestMessageType = "pair-fake-device", network = "ble", payload = new {messageId = 1, device = new {network = "ble", advertisingData = new {id = "k1", rssi = -50, name = "KICKR 1", services = new[] {"00001818-0000-1000-8000-00805f9b34fb"}}}}});
                await ReceiveUntil(socket, "Device_Discovered");
                // The trainer's write to the fake device comes back as a characteristic-write
                // notification, which must carry the asserted bytes.
                await Send(socket, new {commandType = "DeviceService.SetDeviceTrainerMode", DeviceId = "k1", TrainerMode = new {Mode = 1, Power = 200}});
                Assert.Contains("\"value\":[66,200,0]", await ReceiveUntil(socket, "characteristic-write-notification"));
                await Send(socket, new {commandType = "DeviceService.SetTiltPercentage", DeviceId = "k1", TiltPercentage = 5});
                Assert.Contains("\"value\":[102,244,1]", await ReceiveUntil(socket, "[102,"));
                // Calibrate produces a single-byte write; cancelling it is then reported as a
                // spindown failure.
                await Send(socket, new {commandType = "DeviceService.Calibrate", DeviceId = "k1"});
                await ReceiveUntil(socket, "\"value\":[73]");
                await Send(socket, new {commandType = "DeviceService.CancelCalibration", DeviceId = "k1"});
                await ReceiveUntil(socket, "SpindownCalibrationFailure");
            }
        }

        [Fact]
        public async Task TestModeTacxOverBluetoothTakesRiderWeightCalibratesAndTakesErgModes()
        {
            // FE-C over the Tacx characteristics: each write waits for a page the trainer notifies (general data, channel 5),
            // and is acknowledged when it is resent after four more.
            var page = new {jestMessageType = "update-characteristic-from-device", network = "ble", payload = new {messageId = 2, deviceId = "t1", serviceUUID = "6e40fec1-b5a3-f393-e0a9-e50e24dcca9e", uuid = "6e40fec2-b5a3-f393-e0a9-e50e24dcca9e", value = new[] {164, 9, 78, 5, 16, 25, 0, 0, 0, 0, 255, 36, 0}}};
            var console = CaptureConsole();
            var kernel = BuildKernel("--version=jest-devices-test", "--channel=Development");
            using (var socket = await StartAndConnect(kernel, console))
            {
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                await Send(socket, new {jestMessageType = "pair-fake-device", network = "ble", payload = new {messageId = 1, device = new {network = "ble", advertisingData = new {id = "t1", rssi = -50, name = "Tacx Flux 1", services = new[] {"6e40fec1-b5a3-f393-e0a9-e50e24dcca9e"}}}}});
                await ReceiveUntil(socket, "Device_Discovered");
                await Send(socket, new {commandType = "DeviceService.ConnectDevice", DeviceId = "t1"});
                await ReceiveUntil(socket, "\"State\":1,\"Id\":\"t1\"");
                // 81.2 kg travels as 8120 hundredths, which is 31 × 256 + 184, so the expected
                // frame below carries 184,31 low byte first.
                await Send(socket, new {commandType = "DeviceService.SetRiderWeight", DeviceId = "t1", WeightKg = 81.2});
                await Send(socket, new {commandType = "DeviceService.Calibrate", DeviceId = "t1"});
                // Ten pages give the weight and calibrate writes the notifications they wait on;
                // page is also passed as heard below so notifications keep coming.
                foreach (var _ in new int[10])
                {
                    await Send(socket, page);
                }
                // Frames: sync, length, 0x4F, channel, page 0x37 with 8120 (81.2 kg in hundredths), then page 0x01.
                await ReceiveUntil(socket, "\"value\":[164,9,79,5,55,184,31,", page);
                await ReceiveUntil(socket, "\"value\":[164,3,79,5,1,", page);
                // ERG: page 0x31 with the target in quarter-watts; the channel event "transfer completed" after a write
                // acknowledges it, so the next command goes out and the session goes on.
                var transferCompleted = new {jestMessageType = "update-characteristic-from-device", network = "ble", payload = new {messageId = 3, deviceId = "t1", serviceUUID = "6e40fec1-b5a3-f393-e0a9-e50e24dcca9e", uuid = "6e40fec2-b5a3-f393-e0a9-e50e24dcca9e", value = new[] {0xA4, 3, 0x40, 5, 1, 5, 0xE6}}};
                // Targets go out in quarter-watts, low byte first: 230 W is 920 = 3 × 256 + 152,
                // and 250 W is 1000 = 3 × 256 + 232.
                foreach (var (power, frame) in new[] {(230, ",152,3,"), (250, ",232,3,")})
                {
                    await Send(socket, new {commandType = "DeviceService.SetDeviceTrainerMode", DeviceId = "t1", TrainerMode = new {Mode = 1, Power = power}});
                    Assert.Contains(frame, await ReceiveUntil(socket, "\"value\":[164,9,79,5,49,", page));
                    // Acknowledges the ERG write so the log reports SUCCESS for target 920 or 1000
                    // and the next power can go out.
                    await Send(socket, transferCompleted);
                    await ReceiveUntil(socket, $"target:{power * 4}) SUCCESS");
                }
            }
        }

        [Fact]
        public async Task TestModeFakeAntHeartRateStrapIsDiscoveredPairedAndReportsHeartRate()
        {
            // Broadcast data 0x4E: channel, 8-byte page (heart rate in byte 7), flag, device 1234, type 120, transmission 1.
            object Page(int hr) => new {jestMessageType = "receive-message", network = "ant", payload = new {messageId = 1, device = new {network = "ant", profileData = new {id = 0x4E, rssi = -50, profile = new[] {0, 0, 255, 255, 255, 0, 0, 1, hr, 0x80, 210, 4, 120, 1}}}}};
            var console = CaptureConsole();
            var kernel = BuildKernel("--version=jest-devices-test", "--channel=Development");
            using (var socket = await StartAndConnect(kernel, console))
            {
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                // ANT dongle detection is left on here, and the first page is sent only after ANT
                // is reported available.
                await ReceiveUntil(socket, "\"AntAvailable\":true");
                await Send(socket, Page(72));
                // Like a real strap, it keeps broadcasting while pairing waits for it.
                Assert.Contains("\"Id\":\"1234:120:1\"", await ReceiveUntil(socket, "Device_Discovered", Page(72)));
                // Pairing names the device by the id that discovery reported.
                await Send(socket, new {jestMessageType = "pair-fake-device", network = "ant", payload = new {messageId = 2, device = new {network = "ant", id = "1234:120:1"}}});
                await ReceiveUntil(socket, "\"State\":1,\"Id\":\"1234:120:1\"", Page(72));
                await Send(socket, Page(75));
                // The new reading of 75 has to come through while the same page keeps the strap
                // heard.
                await ReceiveUntil(socket, "\"HeartRateValue\":75", Page(75));
            }
        }

        [Fact]
        public async Task TestModePairsFakeKineticTrainer()
        {
            var console = CaptureConsole();
            var kernel = BuildKernel("--version=jest-devices-test", "--channel=Development");
            using (var socket = await StartAndConnect(kernel, console))
            {
                await Send(socket, new {commandType = "Session.ActivateDeviceSessionCommand"});
                // The advertised name and service select the trainer, and the construction log
                // line carries its tag.
                await Send(socket, new {jestMessageType = "pair-fake-device", network = "ble", payload = new {messageId = 1, device = new {network = "ble", advertisingData = new {id = "ksc1", rssi = -50, name = "Smart Control", services = new[] {"e9410200-b434-446b-b5cc-36592fc4c724"}}}}});
                Assert.Contains("\"tag\":\"KineticSmartControl\"", await ReceiveUntil(socket, "Device constructed: Id: ksc1"));
                await ReceiveUntil(socket, "\"State\":1,\"Id\":\"ksc1\"");
            }
        }

        [Fact]
        public async Task PipedRecordingsGoToSessionsThatAreNotDeviceSessions()
        {
            var console = CaptureConsole();
            // --pipe=Ant with both radios disabled; this socket never sends the activate command,
            // so its session is not a device session.
            var kernel = BuildKernel("--version=1.0", "--channel=Development", "--disableBluetooth", "--disableAntDongleDetection", "--pipe=Ant");
            using (var socket = await StartAndConnect(kernel, console))
            {
                // Waits up to 30 s for the connected session to be counted. The result is not
                // checked, so a timeout goes straight on to the receive below.
                SpinWait.SpinUntil(() => console.ToString().Contains("Session count changed 1"), TimeSpan.FromSeconds(30));
                // Transmits through the ANT recorder, and the recording reaches the socket with
                // NetworkType 0.
                kernel.Get<ElneTia.Devices.Studio.Ant.IRecorder>().Tx(0x4E, new byte[] {0, 1, 2});
                Assert.Contains("\"NetworkType\":0", await ReceiveUntil(socket, "Device_Recording"));
            }
        }

        [Fact]
        public void ConsoleDispatchesByFirstWordAndGoesOnAfterFailures()
        {
            var console = CaptureConsole();
            var kernel = BuildKernel("--disableBluetooth", "--disableAntDongleDetection");
            // A view updater is bound before CommandsModule loads.
            kernel.Bind<ElneTia.Devices.Commands.Interfaces.IConsoleViewUpdater>().To<ConsoleViewUpdater>().InSingletonScope();
            kernel.Load<CommandsModule>();
            // One command per line. The script mixes valid commands, an unknown name, surplus
            // arguments, an unknown device and an unknown flag, and the assertions show that later
            // lines still produce output after each failure.
            Devices.Commands.Program.Run(kernel, new StringReader("version true\nscan -Action=on\nscan -Action=off\nnosuch\nversion true extra\nconnect -DeviceId=none\nwatchDevices -Power -Throttle=1\nwatchDevices -Nope\n"));
            var output = console.ToString();
            Assert.Contains("Unknown command 'nosuch'", output);
            // "version true extra" has one value too many, which surfaces as the Single error
            // text.
            Assert.Contains("[Error] version: Sequence contains more than one element", output);
            Assert.Contains("Stopping device service scan", output);
            Assert.Contains("Device with Id: 'none' not found", output);
            // The kernel returns the args instance the watchDevices line filled: -Power set Power,
            // Speed stayed false, and -Throttle=1 set Throttle to 1.
            var watched = kernel.Get<AllDevicesWatchArgs>();
            Assert.True(watched.Power && !watched.Speed && watched.Throttle == 1);
            Assert.Contains("[Error] watchDevices: Command '-Nope' had unexpected args: -Nope", output);
        }
    }
}
