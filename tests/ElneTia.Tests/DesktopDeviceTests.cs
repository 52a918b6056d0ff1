/*
 * Runs the desktop kernel's device layer and its update check in process. Kernel builds the real
 * desktop kernel and rebinds everything outside the device layer to fakes. Each test rebinds its
 * own hardware or HTTP source before the Get or Initialize that uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ElneTia.Client.Desktop.Interfaces;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Util;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Interfaces;
using ElneTia.NonPortable;
using Ninject;
using Xunit;
using Fake = ElneTia.Tests.DeviceLayerTests.Fake;

namespace ElneTia.Tests
{
    using Device = ElneTia.Client.Domain.Device;

    /// <summary>
    /// The desktop kernel's device layer and update job; what other areas bind (logging, data, the
    /// member) is replaced by fakes.
    /// </summary>
    [Collection("Desktop")]
    public class DesktopDeviceTests
    {
        /// <summary>
        /// Upper bound on each awaited result, so a stuck test fails instead of hanging.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// member is what the member service reports as current, with no later change, and devices
        /// is what IUnitOfWork.Query returns.
        /// </summary>
        private static IKernel Kernel(Member member, IQueryable<Device> devices, params string[] args)
        {
            var kernel = DesktopStartTests.Kernel(args);
            // Rebind replaces the desktop binding, so every later Get receives these instead.
            kernel.Rebind<IFileLogger>().To<NullFileLogger>();
            kernel.Rebind<IFileStore>().To<FileStore>();
            kernel.Rebind<IMemberService>().ToConstant(Fake.Of<IMemberService>(("CurrentMember", member), ("CurrentMemberChanged", Observable.Never<Member>())));
            kernel.Rebind<IUnitOfWork>().ToConstant(Fake.Of<IUnitOfWork>(("Query", devices)));
            kernel.Rebind<IMessageBus>().ToConstant(Fake.Of<IMessageBus>());
            kernel.Rebind<ISchedulerProvider>().ToConstant(Fake.Of<ISchedulerProvider>());
            return kernel;
        }

        [Fact]
        public async Task DeviceLayerRunsInProcessWithTheRealControllerAndReportsTheNetworks()
        {
            using (var kernel = Kernel(null, new Device[0].AsQueryable()))
            {
                Assert.IsType<DeviceController>(kernel.Get<IDeviceController>());
                // The handlers must come back in exactly this order.
                Assert.Equal(new[] { typeof(ZeroCalibrationHandler), typeof(SpindownCalibrationHandler), typeof(InrideSpindownCalibrationHandler) },
                    kernel.GetAll<IDeviceServiceStateHandler>().Select(h => h.GetType()));
                // Initialize starts the device layer. AntAvailable is awaited until it turns true,
                // and BluetoothAvailable's first value is false.
                kernel.Get<IDeviceStartupService>().Initialize();
                var devices = kernel.Get<IDeviceService>();

                Assert.True(await devices.AntAvailable.FirstAsync(available => available).Timeout(Wait));
                Assert.False(await devices.BluetoothAvailable.FirstAsync());
            }
        }

        [Fact]
        public async Task SavedDeviceIsConnectedWhenDiscovered()
        {
            // Already paired for member 7, the member the kernel reports, and on the Bluetooth
            // network.
            var saved = new Device { DeviceId = "hr1", MemberId = 7, NetworkType = NetworkType.Btle, Paired = true };
            using (var kernel = Kernel(new Member { Id = 7 }, new[] { saved }.AsQueryable()))
            {
                var radio = new DesktopHostTests.Radio();
                // The radio is made available and rebound before Initialize, so the device service
                // starts with it.
                radio.Available.OnNext(true);
                kernel.Rebind<IBluetoothHardwareConnector>().ToConstant(radio);
                kernel.Get<IDeviceStartupService>().Initialize();

                var advertising = new AdvertisingData("hr1") { Name = "HR", ReachedPacketThreshold = true };
                advertising.AddService(ServiceUuids.HeartRate);
                // The test only announces the device and never asks for a connection, so the
                // connection that completes Connected comes from the saved pairing.
                radio.Ready.OnNext(advertising);

                Assert.Equal("hr1", (await radio.Connected.Task.WaitAsync(Wait)).Id);
            }
        }

        [Fact]
        public async Task PowerBeamProCalibrationStartsAtSpeedAndReportsItsOutcomeOnce()
        {
            using (var kernel = Kernel(null, new Device[0].AsQueryable()))
            {
                // Made outside the kernel with the shared ANT parameters, then given to the screen
                // through the kernel's model factory.
                var device = (PowerBeamDevice)new PowerBeamHandler().CreateDevice(AntTests.Params(), "513:24:5");
                device.Connect();
                device.DoDeviceChannelOpened();
                var calibration = kernel.Get<PowerBeamProCalibrationViewModel>();
                var failures = new List<SpindownResultModel>();
                var accepted = new List<SpindownResultModel>();
                // Both streams are subscribed before Model is set, so no outcome is missed.
                calibration.CalibrationFailure.Subscribe(failures.Add);
                calibration.CalibrationResultAccepted.Subscribe(accepted.Add);
                calibration.Model = new PowerBeamProCalibrationModel(kernel.Get<IAccessor>(), kernel.Get<IPhysicalDeviceModelFactory>().Create(device));

                // 36 km/h is past the warm-up's minimum, so the calibration starts; the trainer then gives up.
                var page = PowerBeamEncryption.EncyptMessage(513, 0x01, new byte[] { 0x01, 0, 0, 0, 0x03, 0xE8, 0x00, 0xFA });
                device.HandlePage(AntTests.Broadcast(24, page), page);
                await DesktopStartTests.WaitFor(() => device.IsCalibrating);
                device.CancelSpindown();
                await DesktopStartTests.WaitFor(() => failures.Count == 1);
                await failures[0].Accept.Execute();
                await DesktopStartTests.WaitFor(() => accepted.Count > 0);
                // The pause gives a duplicate accepted result time to arrive before Single checks
                // that there is exactly one.
                await Task.Delay(200);
                Assert.Single(accepted);
            }
        }

        /// <summary>
        /// Update host keyed by URL. GetAsync and GetStreamAsync use the indexer, so an unknown URL
        /// throws KeyNotFoundException, while GetStringAsync answers NotFound.
        /// </summary>
        private class UpdateFolder : Dictionary<string, byte[]>, IHttpGetClient
        {
            public Task<byte[]> GetAsync(string url) => Task.FromResult(this[url]);
            public Task<Stream> GetStreamAsync(string url) => Task.FromResult<Stream>(new MemoryStream(this[url]));
            public Task<HttpContentResult<string>> GetStringAsync(string url) => Task.FromResult(TryGetValue(url, out var content)
                ? new HttpContentResult<string> { Content = Encoding.UTF8.GetString(content), StatusCode = HttpStatusCode.OK }
                : new HttpContentResult<string> { StatusCode = HttpStatusCode.NotFound });
        }

        [Fact]
        public async Task UpdateIsAnInstallerThatMatchesTheFeed()
        {
            var installer = Encoding.UTF8.GetBytes("installer 2.0.0");
            // The Base64 SHA-512 of the installer, the form the feed's sha512 fields carry.
            var matching = Convert.ToBase64String(SHA512.HashData(installer));
            // Without an update folder there is no check.
            foreach (var (folder, sha512, found) in new[] { ("", matching, false), ("http://updates.test", matching, true), ("http://updates.test", Convert.ToBase64String(new byte[64]), false) })
            {
                // Each case builds and disposes its own kernel, with the folder passed as a
                // command-line argument.
                using var kernel = Kernel(null, null, "--updateFolderUrl=" + folder);
                // Electron.json names the installer folder; that folder's latest.yml gives the
                // version, file name, hash and size of setup.exe, which is served last.
                kernel.Rebind<IHttpGetClient>().ToConstant(new UpdateFolder
                {
                    ["http://updates.test/Electron.json"] = Encoding.UTF8.GetBytes("{\"InstallerFolderUrl\":\"http://updates.test/app\"}"),
                    ["http://updates.test/app/latest.yml"] = Encoding.UTF8.GetBytes(
                        $"version: 2.0.0\npath: setup.exe\nsha512: {sha512}\nfiles:\n  - url: setup.exe\n    sha512: {sha512}\n    size: {installer.Length}\n"),
                    ["http://updates.test/app/setup.exe"] = installer,
                });
                // Only the second case finds an update: the first has no folder, and the third's
                // hash does not match the installer.
                Assert.Equal(found, await kernel.Get<IAppUpdateService>().CheckForUpdates());
            }
        }
    }
}
