/*
 * Feeds hand-built notification bytes to the cycling characteristics and checks what they publish,
 * and records the bytes the trainer control points write for each command. Each test subscribes
 * lists to a characteristic's observables before feeding or calling it, so every published value
 * is kept in order. Speed and cadence are null on the first frame that carries wheel or crank
 * data. From the next such frame on, they come from the count and time differences to the frame
 * before.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;
using Xunit;

namespace ElneTia.Tests
{
    public class BluetoothCharacteristicTests
    {
        /// <summary>
        /// 2.096 m per revolution at 60 revolutions a minute is 125.76 m/min, and 125.76 * 60 /
        /// 1000 gives that figure in km/h.
        /// </summary>
        private const double Wheel = 2096; // mm: 60 wheel rpm is 7.5456 km/h

        /// <summary>
        /// Wraps the raw bytes in an Attribute and passes them in through the same entry point a
        /// received notification takes.
        /// </summary>
        private static void Feed(ICharacteristic characteristic, params byte[] value) =>
            characteristic.HandleAttributeReceived(new ElneTia.Devices.Platform.Bluetooth.Interfaces.Attribute(value));

        [Fact]
        public void CyclingPowerMeasurementReadsPowerOnlyFrame()
        {
            var measurement = new CyclingPowerMeasurement(Wheel);
            var power = new List<int?>();
            var speed = new List<double?>();
            measurement.PowerUpdated.Subscribe(power.Add);
            measurement.SpeedUpdated.Subscribe(speed.Add);

            // After the two flag bytes comes a little-endian signed 16-bit power: 0xFF38 read as
            // signed is -200. With no wheel flag set, no speed value is published at all.
            Feed(measurement, 0x00, 0x00, 0x38, 0xFF); // flags 0, power -200

            Assert.Equal(new int?[] { -200 }, power);
            Assert.Empty(speed);
        }

        [Theory]
        // flags 0x30: wheel and crank data right after the power
        [InlineData(false, 100u, 1000, 10, 2000, 102u, 3048, 11, 2512)]
        // flags 0x35: pedal balance and accumulated torque come first and are skipped
        [InlineData(true, 100u, 1000, 10, 2000, 102u, 3048, 11, 2512)]
        // every counter rolls over between the two frames
        [InlineData(false, 0xFFFFFFFFu, 65000, 65535, 65000, 1u, 1512, 0, 488)]
        public void CyclingPowerMeasurementReadsWheelAndCrank(bool balanceAndTorque, uint revs1, int wheelTime1, int crank1, int crankTime1,
            uint revs2, int wheelTime2, int crank2, int crankTime2)
        {
            var measurement = new CyclingPowerMeasurement(Wheel);
            var power = new List<int?>();
            var speed = new List<double?>();
            var cadence = new List<int?>();
            measurement.PowerUpdated.Subscribe(power.Add);
            measurement.SpeedUpdated.Subscribe(speed.Add);
            measurement.CadenceUpdated.Subscribe(cadence.Add);

            // Builds one frame: flag byte, a zero second flag byte, and power 300 as 0x2C 0x01.
            // Next come the three skipped bytes when flag bits 0x05 are set, then a 32-bit wheel
            // count, a 16-bit wheel time, a 16-bit crank count and a 16-bit crank time, all
            // little-endian.
            byte[] Frame(uint revs, int wheelTime, int crank, int crankTime)
            {
                var bytes = new List<byte> { (byte)(balanceAndTorque ? 0x35 : 0x30), 0x00, 0x2C, 0x01 };
                if (balanceAndTorque) bytes.AddRange(new byte[] { 0x50, 0x10, 0x00 });
                bytes.AddRange(new[] { (byte)revs, (byte)(revs >> 8), (byte)(revs >> 16), (byte)(revs >> 24),
                    (byte)wheelTime, (byte)(wheelTime >> 8), (byte)crank, (byte)(crank >> 8), (byte)crankTime, (byte)(crankTime >> 8) });
                return bytes.ToArray();
            }

            // In the roll-over case the wheel count goes from 0xFFFFFFFF to 1, which is 2 after
            // wrapping. Wheel time goes from 65000 to 1512, which is 1512 + 65536 - 65000 = 2048.
            // Crank 65535 to 0 is one turn, and crank time 65000 to 488 is 1024.
            Feed(measurement, Frame(revs1, wheelTime1, crank1, crankTime1));
            Feed(measurement, Frame(revs2, wheelTime2, crank2, crankTime2));

            Assert.Equal(new int?[] { 300, 300 }, power);
            // Two wheel revolutions in 2048/2048 s are 120 rpm; the crank turns once in 512/1024 s
            // (120 rpm) or, after the roll-over, in 1024/1024 s (60 rpm).
            Assert.Null(speed[0]);
            // Wheel time counts in 1/2048 s, so 2048 ticks is one second; two revolutions in it
            // are 120 rpm, twice the 60 rpm speed.
            Assert.Equal(2 * 7.5456, speed[1].Value, 4);
            Assert.Null(cadence[0]);
            // Crank time counts in 1/1024 s: one turn in 512 ticks is 120 rpm, and one turn in
            // 1024 ticks after the roll-over is 60 rpm.
            Assert.Equal(crank2 == 0 ? 60 : 120, cadence[1]);
        }

        [Fact]
        public void SpeedCadenceMeasurementReadsFieldsByFlag()
        {
            // Here the flags are a single byte. Bit 0 adds a 32-bit wheel count and a 16-bit wheel
            // time, and bit 1 adds a 16-bit crank count and a 16-bit crank time.
            var measurement = new CyclingSpeedCadenceMeasurement(Wheel);
            var speed = new List<double?>();
            var cadence = new List<int?>();
            measurement.SpeedUpdated.Subscribe(speed.Add);
            measurement.CadenceUpdated.Subscribe(cadence.Add);

            // wheel and crank (flags 3): one wheel revolution in 1024/1024 s
            Feed(measurement, 0x03, 0x10, 0x00, 0x00, 0x00, 0x00, 0x04, 0x05, 0x00, 0x00, 0x04);
            // Wheel 16 to 17 with time 1024 to 2048. Crank 5 to 7 with time 1024 to 1536, which is
            // 2 turns in 0.5 s, or 240 rpm.
            Feed(measurement, 0x03, 0x11, 0x00, 0x00, 0x00, 0x00, 0x08, 0x07, 0x00, 0x00, 0x06);
            // crank only (flags 2): its fields start right after the flags
            Feed(measurement, 0x02, 0x08, 0x00, 0x00, 0x07);

            // The crank-only frame publishes no speed, so only the two frames with wheel data add
            // to the list.
            Assert.Equal(2, speed.Count);
            Assert.Equal(7.5456, speed[1].Value, 4);
            // 2 crank revolutions in 512/1024 s, then one more in 256/1024 s
            Assert.Equal(new int?[] { null, 240, 240 }, cadence);
        }

        [Fact]
        public void TacxSpeedCadenceReportsItselfUnavailable()
        {
            var measurement = new TacxCyclingSpeedCadenceMeasurement(Wheel);
            var unavailable = 0;
            measurement.Unavailable.Subscribe(_ => unavailable++);
            // The Tacx variant reports itself optional, and one SetUnavailable call gives exactly
            // one Unavailable notification.
            Assert.True(measurement.IsOptional);
            measurement.SetUnavailable();
            Assert.Equal(1, unavailable);
        }

        [Fact]
        public void KickrControlPointWritesAntKickrLayouts()
        {
            var controlPoint = new CyclingPowerKickrControlPoint();
            var writes = new List<byte[]>();
            controlPoint.WriteToCharacteristic.Subscribe(w => writes.Add(w.Data));

            // Each call writes one frame, captured from WriteToCharacteristic in call order, so
            // writes[i] belongs to the i-th call.
            controlPoint.SetLoad(300);
            controlPoint.SetResistanceMode(0.25f);
            controlPoint.SetResistanceMode(2f);
            controlPoint.SetStandardMode(StandardLevel.Three);
            controlPoint.SetTrainerSpindownMode();

            // Load mode is opcode 0x42 followed by 300 W little-endian as 0x2C 0x01.
            Assert.Equal(new byte[] { 0x42, 0x2C, 0x01 }, writes[0]);
            Assert.Equal(new byte[] { 0x40, 0xFF, 0x2F }, writes[1]);
            // A resistance of 2 comes out as a zero payload, not as a value above the 0.25 one.
            Assert.Equal(new byte[] { 0x40, 0x00, 0x00 }, writes[2]);
            // Standard level Three is sent as the single byte 3 after opcode 0x41; spindown is
            // opcode 0x49 with no payload.
            Assert.Equal(new byte[] { 0x41, 0x03 }, writes[3]);
            Assert.Equal(new byte[] { 0x49 }, writes[4]);
        }

        [Fact]
        public void KickrControlPointDecodesSpindown()
        {
            var controlPoint = new CyclingPowerKickrControlPoint();
            var ready = new List<bool>();
            var results = new List<ElneTia.Devices.Client.Interfaces.Devices.ISpindownResult>();
            controlPoint.IsCalibrationReady.Subscribe(ready.Add);
            controlPoint.SpindownResultResult.Subscribe(results.Add);

            // The 0x49 response publishes ready as true, and each 0x5A result frame publishes
            // false, which gives the three values asserted below.
            Feed(controlPoint, 0x02, 0x49);
            // 1850 ms, (25 + 300) * 100, offset 16
            Feed(controlPoint, 0x02, 0x5A, 0x3A, 0x07, 0xF4, 0x7E, 0x10, 0x00);
            // all zero (temperature converts to -300): a failed spindown
            Feed(controlPoint, 0x02, 0x5A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);

            Assert.Equal(new[] { true, false, false }, ready);
            // The 1850 ms field comes out in seconds. The temperature field 32500 is divided by
            // 100 and then lowered by 300 to give 25.
            Assert.Equal(1.85f, results[0].Time, 3);
            Assert.Equal(25f, results[0].Temperature.Value, 3);
            Assert.Equal(16, results[0].Offset);
            Assert.Equal(ElneTia.Devices.Client.Interfaces.Devices.CalibrationStatus.Success, results[0].Status);
            Assert.Equal(ElneTia.Devices.Client.Interfaces.Devices.CalibrationStatus.Failure, results[1].Status);
        }

        [Fact]
        public void EliteControlPointWritesFecPages()
        {
            var controlPoint = new EliteControlPoint();
            var writes = new List<byte[]>();
            controlPoint.WriteToCharacteristic.Subscribe(w => writes.Add(w.Data));

            // FE-C page 49 target power uses 0.25 W units. 200 W is 800, or 0x0320, written as
            // 0x20 0x03 after five 0xFF filler bytes.
            controlPoint.SetLoad(200);
            controlPoint.SetResistanceMode(0.5f);

            Assert.Equal(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x20, 0x03 }, writes[0]);
            // Page 48 basic resistance uses 0.5 % steps: 0.5 is 50 %, which is 100.
            Assert.Equal(new byte[] { 0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 100 }, writes[1]);
        }
    }
}
