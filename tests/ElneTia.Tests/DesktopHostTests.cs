/*
 * Drives the started desktop client through its view models against a local API server. Server and
 * Kernel come from DesktopStartTests, and Radio replaces the Bluetooth hardware so a test chooses
 * what is announced and answers control point writes. Shown waits for a view model to appear in a
 * presentation region. Each test signs in, opens screens through navigation or device commands,
 * and checks both the screen state and what was stored locally or on the server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Desktop;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Start;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Blue;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using Ninject;
using Xunit;
using static ElneTia.Tests.DesktopStartTests;

namespace ElneTia.Tests
{
    using Device = ElneTia.Client.Domain.Device;

    /// <summary>
    /// Devices, calibration, profile, subscription, support links and onboarding through the view
    /// models of the desktop kernel, signed in against the stand-in server.
    /// </summary>
    [Collection("Desktop")]
    public class DesktopHostTests
    {
        /// <summary>
        /// A Bluetooth radio plugged in when the test says: it announces what the test gives it,
        /// connects what it is asked to and records what is written to the devices' control points.
        /// </summary>
        internal class Radio : IBluetoothHardwareConnector
        {
            /// <summary>
            /// Starts false; as a BehaviorSubject it replays its latest value, so the device layer
            /// sees the current state whenever it subscribes.
            /// </summary>
            public readonly BehaviorSubject<bool> Available = new BehaviorSubject<bool>(false);
            /// <summary>
            /// A plain subject, so announcements made before anything subscribes are lost.
            /// </summary>
            public readonly Subject<AdvertisingData> Ready = new Subject<AdvertisingData>();
            /// <summary>
            /// Completed by the first ConnectDevice; through TrySetResult, later connections leave
            /// it unchanged.
            /// </summary>
            public readonly TaskCompletionSource<AbstractBluetoothDevice> Connected = new TaskCompletionSource<AbstractBluetoothDevice>();
            /// <summary>
            /// Every write to a connected device's control points, in arrival order, kept with the
            /// point it went to so Answer can reply on that point.
            /// </summary>
            public readonly ConcurrentQueue<(IControlPoint Point, byte[] Data)> Writes = new ConcurrentQueue<(IControlPoint, byte[])>();
            /// <summary>
            /// Ids of the devices asked to disconnect, in order.
            /// </summary>
            public readonly ConcurrentQueue<string> Disconnected = new ConcurrentQueue<string>();
            public IObservable<bool> IsAvailable => Available;
            public IObservable<AdvertisingData> AdvertisingDataReady => Ready;
            public IObservable<AdvertisingData> AdvertisingDataLost => Observable.Never<AdvertisingData>();
            public void Initialize() { }
            public void StartDiscovery() { }
            public void StopDiscovery() { }
            public void OnOpenedDevicePage() { }
            public void RegisterDevice(AbstractBluetoothDevice device) { }
            /// <summary>
            /// Records the device and reports the disconnect as done.
            /// </summary>
            public bool DisconnectDevice(AbstractBluetoothDevice device)
            {
                Disconnected.Enqueue(device.Id);
                return true;
            }

            public void ConnectDevice(AbstractBluetoothDevice device)
            {
                // The writes are watched before OnDeviceConnected, so writes the device makes as
                // it connects are recorded too.
                foreach (var point in device.AllCharacteristics.OfType<IControlPoint>())
                {
                    point.WriteToCharacteristic.Subscribe(w => Writes.Enqueue((point, w.Data)));
                }
                device.OnDeviceConnected();
                Connected.TrySetResult(device);
            }

            public void Announce(string id, string name, byte[] service = null)
            {
                var advertising = new AdvertisingData(id) { Name = name, ReachedPacketThreshold = true };
                // Without a service given, the device advertises cycling power.
                advertising.AddService(service ?? ServiceUuids.CyclingPower);
                Ready.OnNext(advertising);
            }

            /// <summary>
            /// Announces a device and connects it; once connected the device service registers it with the controller.
            /// </summary>
            public async Task<AbstractBluetoothDevice> Connect(IKernel kernel, string id, string name, byte[] service)
            {
                Announce(id, name, service);
                var devices = kernel.Get<IDeviceService>();
                IDevice device = null;
                // The device must appear among the discovered devices before the device service
                // can be asked to connect it; the condition keeps the match in device.
                await WaitFor(() => (device = kernel.Get<IDeviceDiscoveryTracking>().DiscoveredDevices.FirstOrDefault(d => d.Id == id)) != null);
                devices.ConnectDevice(device);
                // The device counts as connected only once the controller lists it.
                await WaitFor(() => kernel.Get<IDeviceController>().GetDevices<IDevice>().Contains(device));
                return (AbstractBluetoothDevice)device;
            }

            /// <summary>
            /// Waits for the write and answers it as the device would.
            /// </summary>
            public async Task Answer(byte[] written, params byte[][] answers)
            {
                IControlPoint point = null;
                // With no match, FirstOrDefault gives the default tuple, whose Point is null, so
                // the wait goes on until the written bytes are seen; the first matching write is
                // the one answered.
                await WaitFor(() => (point = Writes.FirstOrDefault(w => w.Data.SequenceEqual(written)).Point) != null);
                foreach (var answer in answers)
                {
                    // The answers reach the point in the given order, as attributes received from
                    // the device.
                    point.HandleAttributeReceived(new ElneTia.Devices.Platform.Bluetooth.Interfaces.Attribute(answer));
                }
            }
        }

        /// <summary>
        /// Waits until the region holds a T, then returns the last one.
        /// </summary>
        private static async Task<T> Shown<T>(IPresentationEngine presentation, string region)
        {
            await WaitFor(() => presentation.ItemsInRegion(region).OfType<T>().Any());
            return presentation.ItemsInRegion(region).OfType<T>().Last();
        }

        [Fact]
        public async Task DevicesFollowTheRadiosAndCalibrationsReachTheDevice()
        {
            using var server = Server();
            // The client talks to the local server, and the radio is rebound before Start so the
            // device layer takes it.
            using var kernel = Kernel("--apiBaseUrl=" + server.Start());
            var radio = new Radio();
            kernel.Rebind<IBluetoothHardwareConnector>().ToConstant(radio);
            DesktopKernel.Start(kernel);
            var presentation = kernel.Get<IPresentationEngine>();
            await SignIn(presentation);
            var devices = kernel.Get<DevicesViewModel>();
            devices.Model = kernel.Get<DevicesModel>();

            // The ANT stand-in's stick, no Bluetooth, nothing found; the list follows the radio.
            await WaitFor(() => devices.AntAvailable);
            Assert.False(devices.BluetoothAvailable);
            Assert.Equal(0, devices.DeviceFoundCount);
            radio.Available.OnNext(true);
            await WaitFor(() => devices.BluetoothAvailable);
            radio.Announce("meter", "Power");
            radio.Announce("trainer", "KICKR");
            await WaitFor(() => devices.DeviceFoundCount == 2);

            // Opens a device's screen: connect, then select, which shows a DeviceViewModel in the
            // modal region.
            async Task<DeviceViewModel> Open(string id)
            {
                var item = kernel.Get<DeviceItemViewModel>();
                item.Model = devices.Devices.Single(d => d.Device?.Id == id);
                await item.Connect.Execute(null);
                await item.Select.Execute(null);
                return await Shown<DeviceViewModel>(presentation, RegionNames.Modal);
            }
            var unitOfWork = kernel.Get<IUnitOfWork>();
            // Calibrations are stored against the device row's Id, so the DeviceId string is first
            // mapped to that row.
            Calibration[] Calibrations(string id) => unitOfWork.Query<Calibration>().ToArray()
                .Where(c => c.DeviceId == unitOfWork.Query<Device>().Single(d => d.DeviceId == id).Id).ToArray();

            // Zero offset: the meter is asked to compensate and its offset is kept by the device
            // service's handler and by the screen.
            var meter = await Open("meter");
            await WaitFor(() => meter.IsZeroOffsetCalibratable);
            // The calibration is started without being awaited, so the radio can answer the
            // meter's write while the calibration waits.
            var zero = meter.ZeroOffsetCalibrate.Execute().ToTask();
            await radio.Answer(new byte[] { 0x0C }, new byte[] { 0x20, 0x0C, 0x01, 0x38, 0xFF });
            // The meter's answer yields an offset of -200, the value both stored rows must carry.
            Assert.Equal(-200, (await zero).Offset);
            await WaitFor(() => Calibrations("meter").Length == 2);
            Assert.All(Calibrations("meter"), c => Assert.Equal(-200, c.Offset));
            Assert.False(meter.DidCalibrationFail);

            // Resistance picked on the trainer's screen stays resistance.
            var trainer = await Open("trainer");
            trainer.CurrentTrainerMode = TrainerMode.Resistance;
            await WaitFor(() => trainer.Model.CurrentTrainerMode is IResistanceMode);
            // The pause lets any later mode change that would undo the choice happen before the
            // screen is checked again.
            await Task.Delay(600);
            Assert.Equal(TrainerMode.Resistance, trainer.CurrentTrainerMode);

            // Spindown: the trainer is put in spindown mode, and its result is kept and shown.
            await WaitFor(() => trainer.IsSpindownCalibratable);
            await trainer.SpindownCalibrate.Execute(null);
            // Starting the spindown leaves its view model as the only modal.
            Assert.IsType<SpindownViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.Modal)));
            // The trainer is sent 0x49, and its answers, given in order, end with the result that
            // is stored and shown.
            await radio.Answer(new byte[] { 0x49 }, new byte[] { 0x02, 0x49 }, new byte[] { 0x02, 0x5A, 0x3A, 0x07, 0xF4, 0x7E, 0x10, 0x00 });
            await Shown<CalibrationSuccessViewModel>(presentation, RegionNames.Notification);
            var spindown = Assert.Single(Calibrations("trainer"));
            Assert.Equal((16, 1.85f, (byte)255), (spindown.Offset, spindown.Time.Value, spindown.AutoZeroStatus));

            // The connected trainer can be forgotten: unpaired for the member and disconnected.
            await Click(trainer.Forget);
            // Forgetting clears Paired in the local store and asks the radio to disconnect the
            // trainer alone.
            Assert.False(unitOfWork.Query<Device>().Single(d => d.DeviceId == "trainer").Paired);
            Assert.Equal(new[] { "trainer" }, radio.Disconnected);
        }

        [Fact]
        public async Task ProfileIsSavedAndPushedAndTheSubscriptionScreenCancelsAndContinues()
        {
            using var server = Server();
            var url = server.Start();
            using var kernel = Kernel("--apiBaseUrl=" + url);
            var radio = new Radio();
            // Here the radio is available from the start, so devices can be announced and
            // connected right after sign-in.
            radio.Available.OnNext(true);
            kernel.Rebind<IBluetoothHardwareConnector>().ToConstant(radio);
            DesktopKernel.Start(kernel);
            var presentation = kernel.Get<IPresentationEngine>();
            await SignIn(presentation);
            // The member's weight reaches a trainer that takes it and the wheel a speed sensor, also when the profile changes them.
            var tacx = (IRequiresRiderWeight)await radio.Connect(kernel, "tacx", "Tacx Flux 2", ServiceUuids.TacxBle);
            var wheel = await radio.Connect(kernel, "wheel", "Speed", ServiceUuids.CyclingSpeedCadence);
            Assert.Equal(72.5, tacx.RiderWeight);
            // A separate API client reads the member and the subscription back from the server, to
            // confirm what the desktop client pushed.
            var client = new ApiHttpClient(url);
            client.SetCredentials("rider", "ride-on-1");

            await ((NavigationViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single()).NavigateToProfile.Execute(null);
            var profile = await Shown<ProfileViewModel>(presentation, RegionNames.Modal);
            Assert.Equal((250, 72.5), (profile.Ftp, profile.Weight));
            // Out of range values are flagged for the screen.
            profile.Ftp = 1001;
            profile.Weight = 0.5;
            Assert.True(profile.FtpError && profile.WeightError);
            profile.Ftp = 265;
            profile.Weight = 70;
            profile.WheelCircumference = 2300;
            Assert.False(profile.FtpError || profile.WeightError);
            // Saving stores the member locally and pushes it to the server, and the new weight
            // then reaches the connected trainer.
            await Click(profile.Save);
            var pushed = await new Members(client).GetAsync();
            Assert.Equal((265, 70.0), (pushed.Ftp, pushed.WeightKg));
            Assert.Equal(265, kernel.Get<IUnitOfWork>().Query<Member>().Single().Ftp);
            await WaitFor(() => tacx.RiderWeight == 70);
            // One wheel revolution in 1024/1024 s: 2.3 m/s, on the speed sensor and on the trainer's own wheel.
            foreach (var device in new[] { wheel, (AbstractBluetoothDevice)tacx })
            {
                var speed = new List<double?>();
                ((ISpeedDevice)device).SpeedUpdated.Subscribe(update => speed.Add(update.Value));
                var measurement = device.AllCharacteristics.OfType<CyclingSpeedCadenceMeasurement>().Single();
                measurement.HandleAttributeReceived(new ElneTia.Devices.Platform.Bluetooth.Interfaces.Attribute(new byte[] { 0x01, 0x10, 0, 0, 0, 0x00, 0x04 }));
                measurement.HandleAttributeReceived(new ElneTia.Devices.Platform.Bluetooth.Interfaces.Attribute(new byte[] { 0x01, 0x11, 0, 0, 0, 0x00, 0x08 }));
                // The 2300 circumference set on the profile is 2.3 m per revolution; one
                // revolution a second is 2.3 m/s × 3.6 = 8.28 km/h, compared to four decimal
                // places, for the sensor and the trainer alike.
                Assert.Equal(8.28, speed.Last().Value, 4);
            }

            // The subscription screen loads, then cancels and continues once the rider confirms.
            await profile.ViewSubscriptionCommand.Execute(null);
            var subscription = await Shown<SubscriptionViewModel>(presentation, RegionNames.Modal);
            await WaitFor(() => subscription.State == SubscriptionViewModelState.Active);
            // Each entry is a command, the title of the prompt it raises, and the state that
            // follows confirming it; the server's IsCanceling must be true only in the Canceling
            // state.
            foreach (var (command, title, state) in new[] { (subscription.CancelCommand, "Cancel Subscription", SubscriptionViewModelState.Canceling),
                         (subscription.ContinueCommand, "Stop Cancellation", SubscriptionViewModelState.Active) })
            {
                // The command is not awaited; the prompt it raises is found by its title among the
                // notifications and then confirmed.
                command.Execute(null);
                PromptViewModel prompt = null;
                await WaitFor(() => (prompt = presentation.ItemsInRegion(RegionNames.Notification).OfType<PromptViewModel>().LastOrDefault(p => p.Title == title)) != null);
                await prompt.RedClick.Execute(null);
                await WaitFor(() => subscription.State == state);
                Assert.Equal(state == SubscriptionViewModelState.Canceling, (await new Subscription(client).GetAsync()).IsCanceling);
            }
        }

        /// <summary>
        /// The desktop's URL service with the pages it opens kept instead of launched.
        /// </summary>
        private class Browser : DesktopUrlService
        {
            /// <summary>
            /// URLs the client asked to open, in order.
            /// </summary>
            public readonly ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();
            public Browser(IMemberService memberService, IFileLogger fileLogger) : base(memberService, fileLogger) { }
            public override void Open(string url) => Opened.Enqueue(url);
        }

        [Fact]
        public async Task SupportLinksOpenAndCalendarOnboardingShowsOncePerMember()
        {
            // One directory serves both kernels, so the second start sees what the first stored
            // about the member.
            var directory = NewDirectory();
            using var server = Server();
            var apiBaseUrl = "--apiBaseUrl=" + server.Start();
            using (var kernel = KernelIn(directory, apiBaseUrl))
            {
                // Rebound before the Get and before Start, so the screens open pages through
                // Browser.
                kernel.Rebind<IUrlService>().To<Browser>();
                var browser = (Browser)kernel.Get<IUrlService>();
                DesktopKernel.Start(kernel);
                var presentation = kernel.Get<IPresentationEngine>();
                await SignIn(presentation);

                // After log-in and sync the onboarding notice shows; confirming opens the calendar.
                var onboarding = await Shown<CalendarOnboardingViewModel>(presentation, RegionNames.Notification);
                await onboarding.Confirm.Execute();
                Assert.Equal("https://www.ridecoach.example/career/rider/calendar?utm_source=Desktop%20App&utm_medium=Linux&utm_content=Calendar", Assert.Single(browser.Opened));

                await ((NavigationViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single()).NavigateToSupport.Execute(null);
                var support = await Shown<SupportViewModel>(presentation, RegionNames.Modal);
                foreach (var command in new[] { support.ViewBlog, support.ViewDisclaimer, support.ViewHelpCenter, support.ViewPodcast, support.ViewPrivacyPolicy,
                             support.ViewRefundPolicy, support.ViewSupportTicket, support.ViewTermsAndConditions, support.ViewElneTia, support.ViewTrainingPeaks })
                {
                    command.Execute(null);
                }
                // One page from the onboarding plus one per support command: 1 + 10 = 11.
                await WaitFor(() => browser.Opened.Count == 11);
                Assert.Contains("https://www.ridecoach.example/privacy-policy?utm_source=Desktop%20App&utm_medium=Linux&utm_content=Privacy%20Policy", browser.Opened);
                Assert.Contains("http://www.trainingpeaks.com", browser.Opened);
                // Still one onboarding notice, so opening support does not raise it again.
                Assert.Single(presentation.ItemsInRegion(RegionNames.Notification).OfType<CalendarOnboardingViewModel>());
            }

            // Shown once per member: not again after a restart. Where the OS has no URL opener (none on these
            // machines), a link is written to the log and the client goes on.
            using (var kernel = KernelIn(directory, apiBaseUrl))
            {
                DesktopKernel.Start(kernel);
                var presentation = kernel.Get<IPresentationEngine>();
                // The second start has no SignIn step and goes straight to the sync screen, which
                // gets a longer wait before it is dismissed.
                var sync = Assert.IsType<SyncViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.ShellContent)));
                await WaitFor(() => sync.IsComplete, 120);
                await sync.Dismiss.Execute(null);
                await WaitFor(presentation.IsPastLoginAndSync);
                // The pause gives the onboarding notice time to appear if it were going to.
                await Task.Delay(1000);
                Assert.Empty(presentation.ItemsInRegion(RegionNames.Notification).OfType<CalendarOnboardingViewModel>());

                await Click(((NavigationViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single()).NavigateToSupport);
                var helpCenter = (await Shown<SupportViewModel>(presentation, RegionNames.Modal)).ViewHelpCenter;
                // This kernel keeps the desktop URL service, and the help center link can still be
                // run.
                Assert.True(helpCenter.CanExecute(null));
                helpCenter.Execute(null);
                // Reads every log file under the directory with FileShare.ReadWrite, so files that
                // the running logger still holds open can be read.
                string Log() => string.Concat(Directory.GetFiles(directory, "*.log", SearchOption.AllDirectories).Select(file =>
                {
                    using var log = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    return new StreamReader(log).ReadToEnd();
                }));
                await WaitFor(() => Log().Contains("the page to open: http://support.ridecoach.example/"));
                // The profile still opens after the link was only logged.
                await Click(((NavigationViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single()).NavigateToProfile);
                await Shown<ProfileViewModel>(presentation, RegionNames.Modal);
            }
        }
    }
}
