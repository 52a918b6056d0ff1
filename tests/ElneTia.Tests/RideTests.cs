/*
 * Plays a two-minute step workout on a HistoricalScheduler, so ride time moves only when a test
 * calls AdvanceBy. StartRide builds the player from the course lines with faked collaborators and
 * a real DeviceController. TargetPowerAt moves the clock to a given tick, reads the current target
 * power, and checks that the controller was put in ERG mode at that wattage. The tests cover
 * target power with intensity, pausing, and extending the warmup.
 */
using System;
using System.Reactive.Concurrency;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Player;
using ElneTia.Client.Services;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.HierarchyFilters;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Interfaces;
using ElneTia.Shared.Services.Services;
using Xunit;
using Fake = ElneTia.Tests.DeviceLayerTests.Fake;

namespace ElneTia.Tests
{
    public class RideTests
    {
        // 50 % for a minute, then 100 % for a minute; the interval "Main" leaves the first minute as warmup.
        private static readonly string[] WorkoutFile =
        {
            "[COURSE HEADER]", "VERSION = 2", "[END COURSE HEADER]",
            "[COURSE DATA]", "0\t50", "1\t50", "1\t100", "2\t100", "[END COURSE DATA]",
            "[INTERVAL DATA]", "0\t120\tWorkout", "60\t120\tMain", "[END INTERVAL DATA]",
        };

        private readonly HistoricalScheduler _scheduler = new HistoricalScheduler();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own controller and
        /// scheduler. The controller's event looper is ImmediateScheduler, so TrainerMode is
        /// already set when TargetPowerAt checks it.
        /// </summary>
        private readonly DeviceController _controller = new DeviceController(new CadenceUpdateFilter(), new HeartRateUpdateFilter(),
            new SpeedUpdateFilter(), new PowerUpdateFilter(), Fake.Of<IPowerMatchHelper>(), new SpeedSpikeFilter(Fake.Of<IDeviceScheduler>()),
            new NullFileLogger(), Fake.Of<ITrainerModeManager>(), new ElneTia.Interfaces.ImplementationUtil.TimeProvider(() => DateTimeOffset.Now),
            Fake.Of<IDeviceScheduler>(("GetSharedEventLooperScheduler", ImmediateScheduler.Instance)));

        private IWorkoutPlayer StartRide()
        {
            var workout = new Workout { Id = 7, Name = "Steps" };
            // The reader is built straight from WorkoutFile and returned by the faked factory's
            // Read, so the player never opens a file.
            var reader = new WorkoutFileReaderFactory.ClientWorkoutFileReader(workout, new FakeIntervalService(), WorkoutFile);
            var accessor = Fake.Of<IAccessor>();
            // The current member's FTP of 200 turns course percentages into watts: 50 % gives 100
            // W and 100 % gives 200 W.
            var factory = new WorkoutPlayerFactory(Fake.Of<IWorkoutFileReaderFactory>(("Read", reader)),
                Fake.Of<IWorkoutRecordFileService>(("CreateRecorder", Fake.Of<IWorkoutRecorder>())), Fake.Of<IUnitOfWork>(),
                Fake.Of<IMemberService>(("CurrentMember", new Member { Ftp = 200 })), _controller,
                Fake.Of<IDeviceScheduler>(("GetSharedEventLooperScheduler", _scheduler)), Fake.Of<ISystemInfoProvider>(), accessor,
                new RideService(Fake.Of<IMessageBus>(), accessor));
            var player = factory.Create(workout);
            player.AllowStart = true;
            player.Start();
            return player;
        }

        private int TargetPowerAt(IWorkoutPlayer player, int ticks)
        {
            // Advances by the difference from the current tick, so calls must move forward in
            // time; one second of scheduler time is one tick, as the next line asserts.
            _scheduler.AdvanceBy(TimeSpan.FromSeconds(ticks - player.Ticks));
            Assert.Equal(ticks, player.Ticks);
            var target = 0;
            // Subscribing and disposing at once reads only a value delivered during Subscribe; if
            // none arrives, target stays 0.
            player.TargetPowerUpdated.Subscribe(t => target = t).Dispose();
            Assert.Equal(new ErgMode((ushort)target), _controller.TrainerMode);
            return target;
        }

        [Fact]
        public void TargetPowerFollowsTheCourseAndTheIntensityToTheTrainerInErg()
        {
            var player = StartRide();

            // Tick 30 is in the 50 % step (100 W) and tick 60 is in the 100 % step (200 W); after
            // intensity 110, tick 61 gives 200 × 1.1 = 220 W.
            Assert.Equal(100, TargetPowerAt(player, 30));
            Assert.Equal(200, TargetPowerAt(player, 60));
            player.SetIntensity(110);
            Assert.Equal(220, TargetPowerAt(player, 61));
            // 62 samples for ticks 0 through 61, one per tick including tick 0.
            Assert.Equal(62, player.WorkoutData.Length);
        }

        [Fact]
        public void PauseStopsTheTicks()
        {
            var player = StartRide();
            _scheduler.AdvanceBy(TimeSpan.FromSeconds(5));
            // Pausing at tick 5 holds Ticks there, so the next 10 seconds add no ticks; the 6
            // samples cover ticks 0 to 5.
            player.Pause();
            _scheduler.AdvanceBy(TimeSpan.FromSeconds(10));

            Assert.False(player.IsRunning);
            Assert.Equal(5, player.Ticks);
            Assert.Equal(6, player.WorkoutData.Length);
        }

        [Fact]
        public void ExtendingTheWarmupLengthensItUntilUndone()
        {
            var player = StartRide();
            _scheduler.AdvanceBy(TimeSpan.FromSeconds(10));
            // Tick 10 falls in the warmup, the first 60 ticks before the Main interval.
            Assert.True(player.IsInWarmup);

            // Extending by 30 moves the warmup's end from 60 to 90 and the course total from 120
            // to 150.
            player.ExtendCurrentInterval(30);
            Assert.Equal(150, player.CurrentCourse.TotalTicks);
            Assert.Equal(90, player.CurrentInterval.End);
            _scheduler.AdvanceBy(TimeSpan.FromSeconds(2));
            // Undoing after 2 more seconds still restores the 120-tick course.
            player.UndoLastExtendInterval();
            Assert.Equal(120, player.CurrentCourse.TotalTicks);

            // Extended again, the 50 % step now lasts to tick 90, so tick 70 still gets 100 W and
            // tick 90 gets 200 W.
            player.ExtendCurrentInterval(30);
            Assert.Equal(100, TargetPowerAt(player, 70));
            Assert.Equal(200, TargetPowerAt(player, 90));
        }
    }
}
