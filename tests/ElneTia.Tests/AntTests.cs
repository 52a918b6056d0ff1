/*
 * Exercises the ANT handlers and the PowerBeam device without hardware. Fake proxies stand in for
 * every service that SharedCreationParameters needs, and Broadcast builds the extended broadcast
 * that a handler inspects. Each test feeds pages or calibration calls straight into a device and
 * checks what it publishes. Params and Broadcast are also used by the desktop device tests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.HAL.ANT;
using ElneTia.Devices.HAL.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Devices.Platform.ANT.Interfaces;
using ElneTia.Devices.Platform.ANT.Util;
using ElneTia.Interfaces;
using Xunit;

namespace ElneTia.Tests
{
    public class AntTests
    {
        /// <summary>Stands in for any service interface: every call returns the type's default.</summary>
        public class Fake : DispatchProxy
        {
            /// <summary>
            /// A value-typed return needs a boxed default from Activator, because a null would fail
            /// to unbox; void and reference types get null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;

            public static T Of<T>() => Create<T, Fake>();
        }

        internal static AbstractAntNonAndroidDevice.SharedCreationParameters Params() => new AbstractAntNonAndroidDevice.SharedCreationParameters(
            Fake.Of<IDeviceService>(), Fake.Of<IDeviceScheduler>(), new NullAntDeviceIdentityChangedListener(), Fake.Of<IAntChannelTracker>(),
            Fake.Of<IAntConnector>(), Fake.Of<IANTHardwareConnector>(), Fake.Of<IANTCommandQueue>(), Fake.Of<IDeviceDiscoveryTracking>(), Fake.Of<IActionTracker>());

        /// <summary>An extended broadcast (0x5D): channel, channel id (number, type, transmission), 8 payload bytes.</summary>
        internal static AntResponse Broadcast(byte deviceType, params byte[] payload)
        {
            // Channel 0, then the three channel id fields; only the device type changes between
            // calls.
            var data = new List<byte> { 0, 0x01, 0x02, deviceType, 5 };
            // With no payload, eight zero bytes are sent, so the message is 5 + 8 = 13 bytes and
            // Size says 13.
            data.AddRange(payload.Length == 0 ? new byte[8] : payload);
            return AntResponse.Create(0, DateTime.UtcNow, new ANTMessage { Id = 0x5D, Size = (byte)data.Count, Data = data.ToArray() });
        }

        [Fact]
        public void SpeedCadenceHandlerTakesDeviceType121AndCreatesASpeedCadenceSensor()
        {
            var handler = new SpeedCadenceHandler();
            Assert.True(handler.CanHandle(Broadcast(121)));
            Assert.False(handler.CanHandle(Broadcast(122)));
            // A 0x40 message is not a 0x5D broadcast, so the handler refuses it whatever its
            // bytes.
            Assert.False(handler.CanHandle(AntResponse.Create(0, DateTime.UtcNow, new ANTMessage { Id = 0x40, Data = new byte[] { 0, 0x4B, 0 } })));

            // The id string is number:type:transmission, and FriendlyId is the number alone.
            var device = handler.CreateDevice(Params(), "513:121:5");
            Assert.IsType<AntSpeedCadenceDevice>(device);
            Assert.Equal("513", device.FriendlyId);
        }

        [Fact]
        public void PowerBeamDeviceDecryptsSpeedAndPowerPages()
        {
            var handler = new PowerBeamHandler();
            Assert.True(handler.CanHandle(Broadcast(24)));
            var device = (PowerBeamDevice)handler.CreateDevice(Params(), "513:24:5");
            device.Connect();
            device.DoDeviceChannelOpened();
            double? speed = null;
            int? power = null;
            // Subscribing before the page is handled lets the values that the page publishes land
            // in speed and power.
            device.SpeedUpdated.Subscribe(u => speed = u.Value);
            device.PowerUpdated.Subscribe(u => power = u.Value);

            // Page 1: speed 1000 (36 km/h) and power 250 W, encrypted with the device number.
            var page = PowerBeamEncryption.EncyptMessage(513, 0x01, new byte[] { 0x01, 0, 0, 0, 0x03, 0xE8, 0x00, 0xFA });
            device.HandlePage(Broadcast(24, page), page);

            Assert.Equal(36, speed);
            Assert.Equal(250, power);
        }

        [Fact]
        public void PowerBeamSpindownEndsWithTheTrainersResult()
        {
            var device = (PowerBeamDevice)new PowerBeamHandler().CreateDevice(Params(), "513:24:5");
            var updates = new List<ISpindownUpdate>();
            // The spindown stream is collected from the start, so its first update, Requested, is
            // kept.
            device.RequestSpindown().Subscribe(updates.Add);
            Assert.True(device.IsCalibrating);

            // The 2500 passed here comes back as a Time of 2.5 in the Completed update.
            device.CalibrationSuccess(2500);

            Assert.False(device.IsCalibrating);
            Assert.Equal(new[] { SpindownUpdateStatus.Requested, SpindownUpdateStatus.Completed }, updates.ConvertAll(u => u.Status));
            Assert.Equal(CalibrationStatus.Success, updates[1].Result.Status);
            Assert.Equal(2.5f, updates[1].Result.Time);

            // Nothing subscribes to the second request; its outcome is read from SpindownFailure,
            // which is subscribed before the cancel so the failure it publishes is caught.
            device.RequestSpindown();
            ISpindownResult failure = null;
            device.SpindownFailure.Subscribe(r => failure = r);
            device.CancelSpindown();
            Assert.Equal(CalibrationStatus.Failure, failure.Status);
        }
    }
}
