/*
 * Unit tests for desktop client view models and helpers, each built on small stubs in this file or
 * on the DispatchProxy fakes from DeviceLayerTests instead of real services. The tests cover
 * workout filtering and sorting, navigation paths, a command that disables itself while running,
 * the devices list that follows discovery, and zero-offset calibration history. Device events are
 * pushed by hand through Rx subjects, so each emission happens inside the test before the
 * assertions that check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using ElneTia.Client.Desktop;
using ElneTia.Client.Desktop.Extensions;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Client.WellKnown;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ReactiveUI;
using Xunit;
using Fake = ElneTia.Tests.DeviceLayerTests.Fake;

namespace ElneTia.Tests
{
    public class DesktopTests
    {
        /// <summary>
        /// Stub model cache that holds no items, never signals filtering, reports itself loaded at
        /// once, and finishes loading and unloading immediately, so models built on it need no data
        /// source.
        /// </summary>
        private class Cache<T> : IModelCache<T>
        {
            public IReadOnlyReactiveList<T> Data { get; } = new ReactiveList<T>();
            public IObservable<object> Filtering => Observable.Never<object>();
            public IObservable<bool> IsLoaded => Observable.Return(true);
            public Task UnloadAsync() => Task.CompletedTask;
            public Task LoadAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// Empty publisher catalogue; Get returns null for every id.
        /// </summary>
        private class Publishers : IVideoPublishers
        {
            public IEnumerable<VideoPublisher> All => new VideoPublisher[0];
            public VideoPublisher Get(int id) => null;
        }

        /// <summary>
        /// TotalTicks is set to the given seconds, so Model("Edge", 5400, 0.75) lasts 90 minutes.
        /// rampTest switches ClientSupportLevel to RampTest, which is what the filter pins. Every
        /// other collaborator is a stub.
        /// </summary>
        private static WorkoutModel Model(string name, int seconds, double intensityFactor, bool rampTest = false) =>
            new WorkoutModel(new Workout { Name = name, TotalTicks = seconds, IntensityFactor = intensityFactor, ClientSupportLevel = rampTest ? ClientSupportLevel.RampTest : ClientSupportLevel.Default },
                1, new MemberWorkoutModel(new MemberWorkout()), new Cache<WorkoutModel>(), new Cache<TeamMemberWorkoutModel>(), new Cache<WorkoutRecordModel>(), new Publishers());

        [Fact]
        public void WorkoutFilterMatchesEveryCriterionAndPinsTheRampTest()
        {
            var filter = new WorkoutFilterModel();
            var edge = Model("Edge", 5400, 0.75);
            var shortOne = Model("Short", 3000, 0.75);
            var ramp = Model("Ramp", 1200, 0.5, rampTest: true);

            // Within a criterion any option is enough; the 5400 s edge sits in both neighbouring ranges.
            filter.Durations.Add(DurationDescriptions.SixtyToNinetyMinutes);
            filter.Durations.Add(DurationDescriptions.NinetyMinutesToTwoHours);
            Assert.True(filter.Matches(edge));
            // 3000 s is 50 minutes, below both selected duration ranges, so this workout fails.
            Assert.False(filter.Matches(shortOne));

            // Criteria combine: 0.75 is Hard, not Moderate.
            filter.Intensities.Add(IntensityDescriptions.Moderate);
            Assert.False(filter.Matches(edge));

            // The term "ftp" lets the ramp test through whatever else is set, and pins it first.
            filter.Term = "FTP";
            filter.TryPinRampTest = true;
            Assert.True(filter.Matches(ramp));
            // A positive result orders the second argument first, so the pinned ramp test sorts
            // ahead of edge.
            Assert.True(filter.Sort(edge, ramp) > 0);

            // After Clear the default ordering puts edge (5400 s) before shortOne (3000 s), and
            // the duration comparer agrees because the longer workout comes first.
            filter.Clear();
            Assert.True(filter.Sort(edge, shortOne) < 0);
            Assert.True(filter.SortingFuncs.DurationDescending(edge, shortOne) < 0);
            // Both workouts have intensity factor 0.75, so the ascending comparer returns 0.
            Assert.Equal(0, filter.SortingFuncs.IntensityFactorAscending(edge, shortOne));
        }

        /// <summary>
        /// View model whose Minimal flag lets the navigation test choose a region for each
        /// instance.
        /// </summary>
        private class Screen : BaseViewModel
        {
            public bool Minimal { get; set; }
        }

        /// <summary>
        /// Records every Add as (region, model, removeSiblings) in call order and invokes getModel
        /// once per Add. The returned view model is always a new Screen, so only
        /// Show&lt;Screen&gt;, or a base type of Screen, can succeed. Members the tests should not
        /// reach throw NotSupportedException, so an unexpected call fails the test.
        /// </summary>
        private class Presentation : IPresentationEngine
        {
            public readonly List<(string Region, object Model, bool RemoveSiblings)> Added = new List<(string, object, bool)>();
            public IObservable<Unit> RegionsChanged => Observable.Never<Unit>();
            public IObservable<Unit> Navigated => Observable.Never<Unit>();
            public TViewModel Add<TViewModel>(string regionName, ReuseInfo reuseInfo = default, Func<object> getModel = null, bool removeSiblings = false)
                where TViewModel : BaseViewModel
            {
                Added.Add((regionName, getModel?.Invoke(), removeSiblings));
                return (TViewModel)(BaseViewModel)new Screen();
            }
            public void ActivateRegionContainers(string regionName) => throw new NotSupportedException();
            public void AutoPrepare(string regionName) => throw new NotSupportedException();
            public TBehavior GetBehavior<TBehavior>(string regionName) where TBehavior : class => null;
            public object[] ItemsInRegion(string regionName) => new object[0];
            public bool RegionExists(string regionName) => false;
            public void Register<TViewModel>(string regionName, Func<TViewModel> getViewModel) where TViewModel : BaseViewModel => throw new NotSupportedException();
            public void Remove(string regionName, object item) => throw new NotSupportedException();
            public void RemoveAll(string regionName, Func<object, bool> predicate = null) => throw new NotSupportedException();
        }

        /// <summary>
        /// Navigation engine that ignores registration and deregistration.
        /// </summary>
        private class Engine : INavigationEngine
        {
            public void Register<TViewModel>(TViewModel viewModel) where TViewModel : BaseViewModel { }
            public void Deregister<TViewModel>(TViewModel viewModel) where TViewModel : BaseViewModel { }
        }

        [Fact]
        public async Task NavigationPathChoosesRegionAndModelPerViewModelAndRunsStepsInOrder()
        {
            var presentation = new Presentation();
            var steps = new List<string>();
            var accessor = new Accessor(t => new DummyFileLogger(), t => true, t => null);
            // The steps list shows the navigating callback running once for each Invoke of the
            // path.
            var path = new NavigationPath<Screen, string>(new Engine(), presentation, accessor)
                .OnNavigating(_ => steps.Add("navigating"));
            // The region and model lambdas take the view model passed to each Invoke, so one path
            // can target different regions.
            path.Show<Screen>()
                .In(vm => vm.Minimal ? RegionNames.RideNotificationWindow : RegionNames.RideNotification)
                .WithModel((vm, result) => result + "!")
                .ByItself()
                .OnNavigated((vm, target) => steps.Add("navigated"));

            // Minimal is true, so the window region is chosen and WithModel turns "a" into "a!".
            // ByItself is recorded as removeSiblings true.
            await path.Invoke(new Screen { Minimal = true }, "a");
            await path.Invoke(new Screen(), "b");

            Assert.Equal(new[] { (RegionNames.RideNotificationWindow, (object)"a!", true), (RegionNames.RideNotification, (object)"b!", true) }, presentation.Added);
            // Each Invoke runs navigating before navigated, and the second Invoke repeats the
            // pair.
            Assert.Equal(new[] { "navigating", "navigated", "navigating", "navigated" }, steps);
        }

        [Fact]
        public async Task DisablingCommandRefusesASecondRunWhileTheFirstIsBusy()
        {
            var release = new TaskCompletionSource<bool>();
            var runs = 0;
            // The body counts a run and then waits on release, which keeps the first execution
            // busy until the test completes the source.
            var command = DisablingCommand.CreateFromTask(async _ =>
            {
                runs++;
                await release.Task;
            });

            // The first run stays pending on release; its task is awaited after release is
            // completed.
            var first = command.Execute(null).ToTask();
            Assert.False(((ICommand)command).CanExecute(null));
            ((ICommand)command).Execute(null);
            // The second Execute through ICommand is refused while the first run is busy, so runs
            // is still 1.
            Assert.Equal(1, runs);

            release.SetResult(true);
            await first;
            // Once the first run has finished, the command can execute again.
            Assert.True(((ICommand)command).CanExecute(null));
        }
            /// <summary>
            /// Physical device model factory wired entirely to fakes and a stub trainer-settings
            /// cache.
            /// </summary>
            private static PhysicalDeviceModelFactory DeviceModels() => new PhysicalDeviceModelFactory(
            Fake.Of<IDeviceService>(), Fake.Of<IDeviceDiscoveryTracking>(), Fake.Of<IDeviceController>(), Fake.Of<IMemberService>(),
            Fake.Of<IUnitOfWork>(), new Cache<TrainerSettingsModel>(), Fake.Of<ITrainerModeManager>(), Fake.Of<IDevicePersistence>());

        /// <summary>
        /// Fake device with an id and state and signal streams that never fire. The extra values
        /// come after these, so a repeated name such as "Id" overrides the default, because the
        /// later dictionary write wins.
        /// </summary>
        private static T Device<T>(string id, params (string, object)[] values) where T : IDevice => Fake.Of<T>(new[]
        {
            ("Id", (object)id), ("DeviceStateChanged", Observable.Never<IDevice>()), ("SignalStrength", Observable.Never<int?>())
        }.Concat(values).ToArray());

        [Fact]
        public void DevicesListFollowsDiscoveryAndReadingsFollowTheDevice()
        {
            var discovered = new Subject<IDevice>();
            var lost = new Subject<IDevice>();
            var power = new Subject<IDeviceUpdate<IPowerDevice, int?>>();
            var virtualPower = new VirtualDeviceModel(
                Fake.Of<IVirtualPowerDiscovery>(("ConfiguredDevice", Observable.Never<IVirtualPowerDevice>()), ("ConfigurationSummary", Observable.Never<ElneTia.Client.Services.TrainerHierarchy>())),
                Fake.Of<IVirtualPowerConnector>(("IsACompetingPowerDeviceConnected", Observable.Never<bool>())));
            var model = new DevicesModel(
                Fake.Of<IDeviceService>(("AntAvailable", Observable.Return(true)), ("BluetoothAvailable", Observable.Never<bool>()), ("BluegigaAvailable", Observable.Never<bool>())),
                Fake.Of<IDeviceDiscoveryTracking>(("DiscoveredDevices", new IDevice[0]), ("DeviceDiscovered", discovered), ("DeviceLost", lost)),
                DeviceModels(), virtualPower);
            var meter = Device<IPowerDevice>("meter", ("PowerUpdated", power));

            // The same device is discovered twice, yet the Single call below requires exactly one
            // model for it.
            discovered.OnNext(meter);
            discovered.OnNext(meter);
            // The reading goes through the meter's PowerUpdated subject; the device model must
            // already be subscribed for Power to read 250.
            power.OnNext(Fake.Of<IDeviceUpdate<IPowerDevice, int?>>(("Value", (int?)250)));

            // AntAvailable comes from the Observable.Return(true) given to the fake device
            // service.
            Assert.True(model.AntAvailable);
            // The virtual power model is passed in separately and sits first in the list, ahead of
            // discovered devices.
            Assert.Same(virtualPower, model.Devices[0]);
            var meterModel = Assert.IsType<PhysicalDeviceModel>(model.Devices.Single(d => d != virtualPower));
            Assert.True(meterModel.ProvidesPowerData);
            Assert.False(meterModel.ProvidesHeartRateData);
            Assert.Equal(250, meterModel.Power);

            // Losing the meter removes its model and leaves only the virtual power entry.
            lost.OnNext(meter);
            Assert.Equal(new DeviceModel[] { virtualPower }, model.Devices);
        }

        [Fact]
        public void ZeroOffsetCalibrationKeepsOnlyASuccessAsTheLastCalibration()
        {
            var completed = new Subject<IZeroCalibrationResult>();
            var failed = new Subject<IZeroCalibrationResult>();
            // Fake calibratable device whose success and failure streams are subjects driven by
            // the test.
            var model = DeviceModels().Create(Device<IZeroCalibratable>("meter", ("ZeroCalibrationCompleted", completed), ("ZeroCalibrationFailure", failed)));
            var results = new List<CalibrationHistoryModel>();

            // Each Calibrate call yields one history entry; this first one takes the 512 offset.
            model.Calibrate().Subscribe(results.Add);
            completed.OnNext(Fake.Of<IZeroCalibrationResult>(("Offset", 512)));
            // This second success arrives after the first Calibrate has already produced its
            // entry, and the final assertion shows it does not replace the last calibration.
            completed.OnNext(Fake.Of<IZeroCalibrationResult>(("Offset", 600)));
            model.Calibrate().Subscribe(results.Add);
            // The failure ends the second Calibrate with an unsuccessful entry, while
            // LastCalibration keeps 512.
            failed.OnNext(Fake.Of<IZeroCalibrationResult>());

            Assert.Equal(new[] { true, false }, results.Select(r => r.WasSuccessful));
            Assert.Equal(512, model.LastCalibration.Offset);
        }
    }
}
