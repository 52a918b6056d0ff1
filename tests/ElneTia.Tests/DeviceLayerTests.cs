/*
 * Tests for device-layer routing and filtering, built on Fake, a DispatchProxy that implements any
 * interface as a property bag. Devices are fakes already in the Connected state. The controller
 * gets a fake scheduler that hands back Rx's ImmediateScheduler, so updates sent to the controller
 * reach subscribers synchronously and each assertion can follow the call that caused it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.HierarchyFilters;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Client.TrainerModes;
using ElneTia.Shared.Services.Interfaces.Enums;
using Xunit;

namespace ElneTia.Tests
{
    public class DeviceLayerTests
    {
        /// <summary>
        /// Implements any interface: getters return what was set (or the default), other calls do nothing.
        /// </summary>
        public class Fake : DispatchProxy
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            /// <summary>
            /// Create&lt;T, Fake&gt; yields an object that is both a T and a Fake, so the cast can
            /// seed _values before the proxy is returned.
            /// </summary>
            public static T Of<T>(params (string Name, object Value)[] values)
            {
                object proxy = Create<T, Fake>();
                foreach (var (name, value) in values) ((Fake)proxy)._values[name] = value;
                return (T)proxy;
            }

            /// <summary>
            /// Properties and methods share one lookup by name. get_X and set_X are reduced to X,
            /// and a setter stores args[0]. Any other call, whatever its arguments, returns the
            /// stored value, or else a default: a new instance for value types and null for
            /// reference types and void.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var name = method.Name.StartsWith("get_") || method.Name.StartsWith("set_") ? method.Name.Substring(4) : method.Name;
                if (method.Name.StartsWith("set_")) { _values[name] = args[0]; return null; }
                if (_values.TryGetValue(name, out var value)) return value;
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Both scheduler lookups return ImmediateScheduler, so work scheduled by the controller or
        /// the spike filter runs inline on the calling thread.
        /// </summary>
        private static readonly IDeviceScheduler Immediate = Fake.Of<IDeviceScheduler>(
            ("GetSharedEventLooperScheduler", ImmediateScheduler.Instance), ("GetTaskPoolScheduler", ImmediateScheduler.Instance));

        /// <summary>
        /// Fake device with an id and State set to Connected; further values follow in the array
        /// and overwrite any with the same name.
        /// </summary>
        private static T Connected<T>(string id, params (string, object)[] values) where T : IDevice =>
            Fake.Of<T>(new[] { ("Id", (object)id), ("State", DeviceState.Connected) }.Concat(values).ToArray());

        /// <summary>
        /// The powerFilter parameter lets a test keep a reference to the same filter the controller
        /// uses.
        /// </summary>
        private static DeviceController NewController(PowerUpdateFilter powerFilter = null) =>
            new DeviceController(new CadenceUpdateFilter(), new HeartRateUpdateFilter(), new SpeedUpdateFilter(),
                powerFilter ?? new PowerUpdateFilter(), Fake.Of<IPowerMatchHelper>(), new SpeedSpikeFilter(Immediate),
                new NullFileLogger(), Fake.Of<ITrainerModeManager>(), new ElneTia.Interfaces.ImplementationUtil.TimeProvider(() => DateTimeOffset.Now), Immediate);

        [Fact]
        public void ControllerPrefersAPowerMeterOverTheTrainer()
        {
            var controller = NewController();
            var trainer = Connected<ITrainerDevice>("trainer");
            var meter = Connected<IPowerDevice>("meter");
            controller.RegisterDevice(trainer);
            controller.RegisterDevice(meter);
            var seen = new List<string>();
            controller.PowerUpdated.Subscribe(u => seen.Add($"{u.Device.Id}:{u.Value}"));

            // With no meter reading yet, the trainer's 200 passes. Once the meter reports, the
            // trainer's 210 is dropped and only meter values go through.
            controller.SendDevicePowerUpdate(trainer, 200);
            controller.SendDevicePowerUpdate(meter, 180);
            controller.SendDevicePowerUpdate(trainer, 210);
            controller.SendDevicePowerUpdate(meter, 190);

            Assert.Equal(new[] { "trainer:200", "meter:180", "meter:190" }, seen);
        }

        [Fact]
        public void PowerMatchNeedsARealPowerMeterAndAnEnabledTrainer()
        {
            var controller = NewController();
            var trainer = Connected<ITrainerDevice>("trainer", ("PowerMatch", PowerMatch.Auto));
            controller.RegisterDevice(trainer);
            // A virtual power device does not count as a power meter here, so no trainer is ready.
            controller.RegisterDevice(Connected<IVirtualPowerDevice>("virtual"));
            Assert.Null(controller.GetTrainerDeviceReadyForPowermatch());

            controller.RegisterDevice(Connected<IPowerDevice>("meter"));
            Assert.Same(trainer, controller.GetTrainerDeviceReadyForPowermatch());

            // The assignment goes through the fake's setter, so the controller reads Disable back.
            trainer.PowerMatch = PowerMatch.Disable;
            Assert.Null(controller.GetTrainerDeviceReadyForPowermatch());
        }

        [Fact]
        public void PowerFilterLetsVirtualPowerAndEmptyReadingsYield()
        {
            var filter = new PowerUpdateFilter();
            var controller = NewController(filter);
            var meter = Connected<IPowerDevice>("meter");
            var virtualPower = Connected<IVirtualPowerDevice>("virtual");
            controller.RegisterDevice(meter);
            controller.RegisterDevice(virtualPower);

            // The first reading passes, and the meter's 160 then takes over. Later virtual
            // readings, whether 155 or empty, are rejected.
            Assert.True(filter.Filter(DeviceController.GeneratePowerUpdate(virtualPower, 150)));
            Assert.True(filter.Filter(DeviceController.GeneratePowerUpdate(meter, 160)));
            Assert.False(filter.Filter(DeviceController.GeneratePowerUpdate(virtualPower, 155)));
            // An empty reading from another device does not take over from one with a value.
            Assert.False(filter.Filter(DeviceController.GeneratePowerUpdate(virtualPower, null)));
        }

        [Fact]
        public void StandardLevelStepsStopAtTheEnds()
        {
            // Increment at Nine and Decrement at None leave the level unchanged, while Three steps
            // to Four.
            Assert.Equal(StandardLevel.Nine, new StandardMode(StandardLevel.Nine).Increment().Level);
            Assert.Equal(StandardLevel.None, new StandardMode(StandardLevel.None).Decrement().Level);
            Assert.Equal(StandardLevel.Four, new StandardMode(StandardLevel.Three).Increment().Level);
        }
    }
}
