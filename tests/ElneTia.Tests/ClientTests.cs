/*
 * Checks client logic without devices or screens: the workout file reader and its line repair,
 * weekly calendar recurrences, the FTP test calculator, the sync's choice of keys to pull, the
 * autoconnector's choice of networks and the joining of predicate expressions. Each test builds
 * its input inline and asserts on the result directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ElneTia.Client.Calendar;
using ElneTia.Client.Commands;
using ElneTia.Client.Domain;
using ElneTia.Client.Services;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Interfaces;
using ElneTia.Model.Enums;
using ElneTia.Shared.Services.Domain;
using ElneTia.Shared.Services.Services;
using Xunit;
using Workout = ElneTia.Client.Domain.Workout;
using Fake = ElneTia.Tests.DeviceLayerTests.Fake;

namespace ElneTia.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Two course points at 1.00 make a step from 50 to 100, and the interval section has a
        /// whole-workout interval with an Effort inside it.
        /// </summary>
        private static readonly string[] WorkoutFile =
        {
            "[COURSE HEADER]", "VERSION = 2", "DESCRIPTION = Two steps", "CLIENT SUPPORT LEVEL = 1", "[END COURSE HEADER]",
            "[COURSE DATA]", "0.00\t50", "1.00\t50", "1.00\t100", "2.00\t100", "[END COURSE DATA]",
            "[INTERVAL DATA]", "0\t120\tWorkout", "60\t90\tEffort", "[END INTERVAL DATA]",
        };

        [Fact]
        public void WorkoutFileReaderParsesSectionsAndFillsIntervalGaps()
        {
            var reader = new WorkoutFileReaderFactory.ClientWorkoutFileReader(new Workout(), new FakeIntervalService(), WorkoutFile);

            Assert.True(reader.IsValid);
            Assert.Equal(("2", "Two steps", 120), (reader.Version, reader.Description, reader.TotalTicks));
            Assert.Equal(ElneTia.Interfaces.Enum.ClientSupportLevel.RampTest, reader.ClientSupportLevel);
            // A step has two points at one second; between points the target is interpolated.
            Assert.Equal(new[] { 50.0, 100.0 }, reader.TargetPowerPercent(60));
            // 500 lies past the last point, so only that point's target, 100, comes back.
            Assert.Equal(new[] { 100.0 }, reader.TargetPowerPercent(500));
            // Only Effort lies inside Workout's 0-120, so the uncovered stretches 0-60 and 90-120
            // come back as IsFake intervals, listed after Workout in start order.
            Assert.Equal(new[] { "Workout 0-120 False", "Fake 0-60 True", "Effort 60-90 False", "Fake 90-120 True" },
                reader.IntervalData().Select(i => $"{i.Name} {i.Start}-{i.End} {i.IsFake}"));
        }

        [Fact]
        public void WorkoutFileWithoutCourseDataIsInvalidAndTrailingJunkIsCutOff()
        {
            // The first five lines are the header alone, and a file without course data is
            // invalid.
            Assert.False(new WorkoutFileReaderFactory.ClientWorkoutFileReader(new Workout(), new FakeIntervalService(), WorkoutFile.Take(5).ToArray()).IsValid);

            var lines = new[] { "[MODE DATA]", "[END MODE DATA]x", "", "junk" };
            // The closing tag has a trailing x, and blank and junk lines follow it: the tag is cut
            // back, the rest is dropped, and the input is reported as corrupted.
            Assert.Equal(WorkoutFileReader.ValidationResult.SuccessfulButInputIsCorrupted, WorkoutFileReader.ValidateOrRepairLines(ref lines));
            Assert.Equal(new[] { "[MODE DATA]", "[END MODE DATA]" }, lines);
            Assert.Equal(WorkoutFileReader.ValidationResult.Succesful, WorkoutFileReader.ValidateOrRepairLines(ref lines));
        }

        private static CalendarRecurrence Recurrence(WeekDays days, int every, int? count, string excluded = null) => new CalendarRecurrence
        {
            Id = "r", RecurType = RecurType.Weekly, RecurEvery = every, WeekDays = days, Occurrences = count,
            StartDate = new DateTime(2024, 1, 1), ExcludedIndices = excluded, DataTemplate = "{\"Name\":\"Ride\"}",
        };

        [Fact]
        public void WeeklyRecurrenceYieldsChosenWeekdaysSkipsExcludedIndicesAndHonoursPeriod()
        {
            // Monday and Wednesday from the start Monday give days 1, 3, 8 and 10. The count of
            // four includes the excluded index 1 (day 3), so three remain, each with its original
            // index.
            var occurrences = CalendarRecurrenceHelper.For(Recurrence(WeekDays.Monday | WeekDays.Wednesday, 1, 4, "1"))
                .Occurrences(new DateTime(2025, 1, 1)).ToArray();
            Assert.Equal(new[] { (1, 0), (8, 2), (10, 3) }, occurrences.Select(o => (o.Date.Day, o.Index)));
            Assert.Equal("Ride", (string)occurrences[0].DataTemplate.Name);

            // Every second week, cut off by the date (exclusive) rather than a count.
            var fortnightly = CalendarRecurrenceHelper.For(Recurrence(WeekDays.None, 2, null)).Occurrences(new DateTime(2024, 1, 29));
            // With no weekdays chosen, the start's weekday repeats every two weeks, giving 1, 15
            // and 29; 29 is the end itself, so it is left out.
            Assert.Equal(new[] { 1, 15 }, fortnightly.Select(o => o.Date.Day));
        }

        [Fact]
        public void FtpTestResultIsMultiplierTimesAveragePowerOrNothing()
        {
            var calculator = new FtpTestResultCalculator();
            IIntervalData[] Intervals(params int[] watts) => watts.Select(w => (IIntervalData)new IntervalData { AveragePower = w }).ToArray();

            // The averages 200 and 220 give 210, and 0.95 × 210 = 199.5 comes back as 199, so the
            // fraction is dropped.
            Assert.Equal(199, calculator.GetFtpRecommendationFor(0.95, Intervals(200, 220)));
            Assert.Null(calculator.GetFtpRecommendationFor(null, Intervals(200)));
            // No multiplier, or an interval at zero power, gives no recommendation.
            Assert.Null(calculator.GetFtpRecommendationFor(0.95, Intervals(200, 0)));
        }

        [Fact]
        public void UpdatableSyncPullsKeysMissingLocallyOrNewerOnServer()
        {
            var t0 = new DateTime(2024, 1, 1);
            var local = new Dictionary<int, DateTime> { [1] = t0, [2] = t0.AddDays(1), [4] = t0 };
            var server = new Dictionary<int, DateTime> { [1] = t0.AddDays(1), [2] = t0, [3] = t0 };
            var data = new UpdatableSyncData<int>(local, server, new int[0]);

            // Key 1 is newer on the server and key 3 exists only there, so both are pulled; key 2
            // is newer locally and key 4 is absent from the server, so neither is pulled.
            Assert.Equal(new[] { 1, 3 }, data.GetKeysToPull().OrderBy(k => k));
        }
        private class Lifecycle : IDeviceLifecycleController
        {
            public readonly List<string> Paired = new List<string>();
            public void PairDevice(IDeviceInformation deviceInformation) => Paired.Add(deviceInformation.Id);
            public IObservable<IDeviceInformation> SearchingForDevice => Observable.Never<IDeviceInformation>();
            public void StopParing(IDeviceInformation model) { }
        }

        [Fact]
        public void AutoconnectorPairsSavedAntAndBluetoothDevicesOnly()
        {
            var member = new Member { Id = 7 };
            // One saved device per network, each with the network's name as its Id, so the paired
            // list reads as networks.
            var saved = new[] { NetworkType.Ant, NetworkType.Btle, NetworkType.Bluegiga, NetworkType.CompuTrainer, NetworkType.Suunto }
                .Select(n => Fake.Of<IDeviceInformation>(("Id", n.ToString()), ("Network", n))).ToArray();
            var lifecycle = new Lifecycle();
            new DeviceAutoconnector(Fake.Of<IDeviceScheduler>(("GetSharedEventLooperScheduler", Scheduler.Immediate)),
                Fake.Of<ElneTia.Client.Interfaces.IMemberService>(("CurrentMember", member), ("CurrentMemberChanged", Observable.Never<Member>())),
                Fake.Of<IUserFacingDeviceDiscovery>(("DiscoveredDevices", new IDevice[0]), ("DeviceDiscovered", Observable.Never<IDevice>())),
                Fake.Of<ElneTia.Client.Interfaces.IDevicePersistence>(("GetDevicesConfiguredToAutoconnect", saved)), lifecycle);

            // CompuTrainer and Suunto are passed over, and the others are paired in saved order.
            Assert.Equal(new[] { "Ant", "Btle", "Bluegiga" }, lifecycle.Paired);
        }

        [Fact]
        public void AndAndOrJoinTwoSeparatelyWrittenPredicates()
        {
            System.Linq.Expressions.Expression<Func<int, bool>> even = x => x % 2 == 0;
            // Each lambda has its own x, so the joined body must use a single parameter for
            // Compile to work. And keeps 4, the only even number over 2; Or keeps 2, 3 and 4.
            Assert.Equal(new[] { 4 }, new[] { 1, 2, 3, 4 }.Where(ElneTia.Client.Extensions.ExpressionExtensions.And(even, x => x > 2).Compile()));
            Assert.Equal(new[] { 2, 3, 4 }, new[] { 1, 2, 3, 4 }.Where(ElneTia.Client.Extensions.ExpressionExtensions.Or(even, x => x > 2).Compile()));
        }
    }
}
