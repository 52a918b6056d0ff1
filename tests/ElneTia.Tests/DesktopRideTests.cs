using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ninject;
using OxyPlot;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.Bluetooth.Interfaces;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Client.Desktop;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Desktop.Repositories;
using ElneTia.Client.Desktop.Start;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Desktop.ViewModels.Notifications;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Player;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Interfaces;
using Xunit;
using Fake = ElneTia.Tests.DeviceLayerTests.Fake;

namespace ElneTia.Tests
{
    [Collection("Desktop")]
    public class DesktopRideTests
    {
        private readonly HistoricalScheduler _clock = new HistoricalScheduler(DateTimeOffset.Now);
        private readonly DesktopHostTests.Radio _radio = new DesktopHostTests.Radio();

        /// <summary>
        /// Signs in, opens the sample endurance workout (FTP 250; warmup 40 % to 65 % over five
        /// minutes) and rides it from its screen with no trainer for two minutes, on a clock the
        /// test moves; then pauses.
        /// </summary>
        private async Task<RideViewModel> Ride(IKernel kernel)
        {
            kernel.Rebind<IWorkoutPlayerFactory>().To<WorkoutPlayerFactory>()
                .WithConstructorArgument("deviceScheduler", Fake.Of<IDeviceScheduler>(("GetSharedEventLooperScheduler", _clock)));
            _radio.Available.OnNext(true);
            kernel.Rebind<IBluetoothHardwareConnector>().ToConstant(_radio);
            DesktopKernel.Start(kernel);
            var presentation = kernel.Get<IPresentationEngine>();
            await DesktopStartTests.SignIn(presentation);
            var workout = presentation.Add<WorkoutViewModel>(RegionNames.Modal,
                getModel: () => kernel.Get<IModelCache<WorkoutModel>>().Data.Single(w => w.Name == "Sample Endurance"));
            // Its file read, the screen offers Load.
            await DesktopStartTests.Click(workout.Load);

            var ride = Assert.IsType<RideViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.Ride)));
            Assert.Same(kernel.Get<RideModelCache>().Current, ride.Model);
            await DesktopStartTests.Click(ride.PlayPause);
            // No power device: the rider rides on anyway.
            await DesktopStartTests.WaitFor(() => presentation.ItemsInRegion(RegionNames.RideNotification).Length == 1);
            await ((NoPowerViewModel)presentation.ItemsInRegion(RegionNames.RideNotification)[0]).IgnoreNoPowerWarning.Execute();
            await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Running);
            _clock.AdvanceBy(TimeSpan.FromSeconds(120));
            Assert.Equal(120, ride.Model.Player.Ticks);
            Assert.Equal(new ErgMode(125), kernel.Get<IDeviceController>().TrainerMode);

            await DesktopStartTests.Click(ride.PlayPause);
            _clock.AdvanceBy(TimeSpan.FromSeconds(30));
            Assert.Equal(120, ride.Model.Player.Ticks);
            await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Paused);
            return ride;
        }

        /// <summary>
        /// Ends the ride through its end prompt: saved, it is shown on the calendar; discarded, the
        /// workouts are.
        /// </summary>
        private static async Task<WorkoutRecord> End(IKernel kernel, RideViewModel ride, bool save)
        {
            var presentation = kernel.Get<IPresentationEngine>();
            await DesktopStartTests.Click(ride.EndWorkout);
            var end = presentation.ItemsInRegion(RegionNames.RideNotification).OfType<WorkoutEndViewModel>().Single();
            await (save ? end.Save : end.Discard).Execute();
            await DesktopStartTests.WaitFor(() => presentation.ItemsInRegion(RegionNames.Ride).Length == 0 && (save
                ? presentation.ItemsInRegion(RegionNames.Modal).OfType<WorkoutRecordViewModel>().Any()
                : presentation.ItemsInRegion(RegionNames.Main).OfType<WorkoutsViewModel>().Any()));
            // The ride is over: log-out is allowed again and its workout is not in progress.
            await DesktopStartTests.WaitFor(() => kernel.Get<ProfileViewModel>().AllowLogout);
            Assert.False(presentation.Add<WorkoutViewModel>(RegionNames.Modal, getModel: () => ride.WorkoutModel).IsInProgress);
            return ride.Model.Player.WorkoutRecord as WorkoutRecord;
        }

        [Fact]
        public async Task RideFollowsTheCourseInErgPausesExtendsTheWarmupAndSavingUploadsTheRecord()
        {
            using (var server = DesktopStartTests.Server())
            using (var kernel = DesktopStartTests.Kernel("--apiBaseUrl=" + server.Start()))
            {
                var ride = await Ride(kernel);
                var player = ride.Model.Player;
                await ride.ExtendIntervalCommand.Execute(1);
                Assert.Equal(360, player.CurrentInterval.End);
                Assert.Equal(1860, player.CurrentCourse.TotalTicks);

                var id = (await End(kernel, ride, true)).Id;
                var record = kernel.Get<IUnitOfWork>().Query<WorkoutRecord>().Single(r => r.Id == id);
                Assert.Equal(1, record.WorkoutId);
                Assert.Equal(121, kernel.Get<IWorkoutRecordFileService>().Read(record).WorkoutData.Length);
                // The upload may wait for the record's hold and the sync lock.
                var records = kernel.Get<ElneTia.Client.Api.ApiClientContext>().WorkoutRecords;
                var end = DateTime.UtcNow.AddSeconds(90);
                while (await records.GetAsync(Guid.Parse(record.Id), default) == null)
                {
                    Assert.True(DateTime.UtcNow < end, "not uploaded");
                    await Task.Delay(500);
                }
            }
        }

        [Fact]
        public async Task DiscardedRideLeavesNoRecordAndLoggingOutAfterItLogsOut()
        {
            using (var server = DesktopStartTests.Server())
            using (var kernel = DesktopStartTests.Kernel("--apiBaseUrl=" + server.Start()))
            {
                var ride = await Ride(kernel);
                // Calibrate with no trainer does nothing and the ride goes on; with one that can spin down the
                // spindown screen opens.
                var presentation = kernel.Get<IPresentationEngine>();
                await DesktopStartTests.Click(ride.Calibrate);
                Assert.Empty(presentation.ItemsInRegion(RegionNames.RideModal));
                Assert.Same(ride, Assert.Single(presentation.ItemsInRegion(RegionNames.Ride)));
                await _radio.Connect(kernel, "trainer", "KICKR", ServiceUuids.CyclingPower);
                await DesktopStartTests.Click(ride.Calibrate);
                Assert.IsType<SpindownViewModel>(Assert.Single(presentation.ItemsInRegion(RegionNames.RideModal)));

                var record = await End(kernel, ride, false);

                // The ride is over, so syncs run again: the one that follows drops the record.
                await DesktopStartTests.WaitFor(() => !kernel.Get<IUnitOfWork>().Query<WorkoutRecord>().Any(r => r.Id == record.Id));
                Assert.Null(await kernel.Get<ElneTia.Client.Api.ApiClientContext>().WorkoutRecords.GetAsync(Guid.Parse(record.Id), default));

                // Logging out from the profile logs out, and only the login screen is left.
                await DesktopStartTests.Click(((NavigationViewModel)presentation.ItemsInRegion(RegionNames.ShellContent).Single()).NavigateToProfile);
                await DesktopStartTests.WaitFor(() => presentation.ItemsInRegion(RegionNames.Modal).OfType<ProfileViewModel>().Any());
                await DesktopStartTests.Click(presentation.ItemsInRegion(RegionNames.Modal).OfType<ProfileViewModel>().Single().LogOut);
                await DesktopStartTests.WaitFor(() => presentation.ItemsInRegion(RegionNames.ShellContent).SingleOrDefault() is LoginViewModel);
                Assert.Empty(presentation.ItemsInRegion(RegionNames.Modal));
            }
        }
    
        /// <summary>
        /// A click on the chart at a tick, as the window's mouse-up on its plot, laid out as drawn.
        /// </summary>
        private static void ClickChart(PlotViewModel plot, int tick)
        {
            SvgExporter.ExportToString(plot.PlotModel, 1200, 400, false);
            var x = plot.PlotModel.DefaultXAxis.Transform(tick + 0.5);
            plot.PlotModel.HandleMouseUp(plot.PlotModel, new OxyMouseEventArgs { Position = new ScreenPoint(x, 200) });
        }

        [Fact]
        public async Task ChartJumpsMoveThePlayerRewindComesBackAndAJumpThatDropsRiddenSamplesAsksFirst()
        {
            using (var server = DesktopStartTests.Server())
            using (var kernel = DesktopStartTests.Kernel("--apiBaseUrl=" + server.Start()))
            {
                var ride = await Ride(kernel);
                var player = ride.Model.Player;
                // A power meter from 120 s on, so the samples after it are ridden ones.
                var controller = (DeviceController)kernel.Get<IDeviceController>();
                var meter = Fake.Of<IPowerDevice>(("Id", "meter"), ("State", DeviceState.Connected));
                controller.RegisterDevice(meter);
                controller.SendDevicePowerUpdate(meter, 180);
                await DesktopStartTests.Click(ride.PlayPause);
                await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Running);
                _clock.AdvanceBy(TimeSpan.FromSeconds(180));
                await DesktopStartTests.Click(ride.PlayPause);
                await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Paused);
                Assert.Equal(300, player.Ticks);

                // Ahead at 600 s nothing ridden is dropped: the player moves at once, and Rewind brings it back.
                Assert.False(ride.CanRewind);
                ClickChart(ride.PlotViewModel, 600);
                Assert.Equal(600, player.Ticks);
                await DesktopStartTests.Click(ride.Rewind);
                Assert.Equal(300, player.Ticks);
                await DesktopStartTests.WaitFor(() => !ride.CanRewind);

                // Back at 120 s the ridden samples after it would be dropped: the warning asks first.
                ClickChart(ride.PlotViewModel, 120);
                var presentation = kernel.Get<IPresentationEngine>();
                await DesktopStartTests.WaitFor(() => presentation.ItemsInRegion(RegionNames.RideNotification).OfType<WorkoutDataLossWarningViewModel>().Any());
                Assert.Equal(300, player.Ticks);
                await presentation.ItemsInRegion(RegionNames.RideNotification).OfType<WorkoutDataLossWarningViewModel>().Single().Continue.Execute();
                Assert.Equal(120, player.Ticks);
                await DesktopStartTests.WaitFor(() => ride.PlotViewModel.TimeAxisTick == 120);

                await DesktopStartTests.Click(ride.PlayPause);
                await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Running);
                _clock.AdvanceBy(TimeSpan.FromSeconds(30));
                await DesktopStartTests.Click(ride.PlayPause);
                await DesktopStartTests.WaitFor(() => ride.State == PlayerState.Paused);
                var record = await End(kernel, ride, true);
                Assert.Equal(Enumerable.Range(0, 151), kernel.Get<IWorkoutRecordFileService>().Read(record).WorkoutData.Select(d => d.Ticks));
            }
        }
    }
}
