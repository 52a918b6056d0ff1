/*
 * Decodes FE-C trainer pages for an FecDevice. General data page 16 yields speed, and trainer data
 * page 25 yields power, cadence and a user-configuration request. Calibration pages 1 and 2 are
 * forwarded whole to the device. Each decoded page replaces the last snapshot this handler held.
 * Every instantaneous power value sent to a device is also buffered per device id in a static
 * dictionary, which a 10-second timer drains into the log; the lock on Sync guards that dictionary
 * between page handling and the timer callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElneTia.Devices.Platform.ANT.Handlers;
using ElneTia.Extensions;

namespace ElneTia.Devices.Platform.ANT.Pages
{
    public class FecPageHandler : IPageHandler
    {
        private FecTrainerData _fecTrainerData;
        private FecGeneralData _fecGeneralData;

        /// <summary>
        /// Subscription to the 10-second log flush started in the constructor; each handler
        /// instance starts its own timer over the shared static buffer.
        /// </summary>
        private readonly IDisposable _timer;

        public enum HeartRateDataSource
        {
            HeartrateSourceHand = 3,
            HeartrateSourceEm = 2,
            HeartrateSourceAntPlus = 1,
            HeartrateSourceUnknown = 0,
        };

        public enum CommandStatus
        {
            CommandStatusPass = 0,
            CommandStatusFail = 1,
            CommandStatusNotSupported = 2,
            CommandStatusRejected = 3,
            CommandStatusPending = 4,
            CommandStatusUninitialized = 255,
        };

        public enum FeState
        {
            FeStateReserved = 0,
            FeStateAsleep,
            FeStateReady,
            FeStateInUse,
            FeStateFinished
        };


        private const int FecCalibrationRequestResponsePage = 1;
        private const int FecCalibrationStatusPage = 2;
        private const int FecGeneralDataPage = 16;
        private const int FecTrainerDataPage = 25;

        public FecPageHandler()
        {
            // Observable.Interval fires on a scheduler thread, not on the thread delivering pages,
            // hence the lock. Each tick logs a device's values as a comma list in arrival order,
            // writing "null" for null entries, then empties the list but keeps the key.
            _timer = Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(x =>
            {
                lock (Sync)
                {
                    PublishedPowerValues.ForEach((d) =>
                    {
                        string arrstr = string.Join(",", d.Value.Select(
                            v => v?.ToString() ?? "null"));
                        d.Value.Clear();
                        TrackingLastFileLogger.LastInstance.WriteLine($"Parsed power values for {d.Key}: {arrstr}", nameof(FecPageHandler));
                    });
                }
            });
        }

        private static readonly object Sync = new object();
        /// <summary>
        /// Keyed by device Id and static, so values from every handler instance land in one buffer.
        /// </summary>
        private static readonly Dictionary<string, List<int?>> PublishedPowerValues = new Dictionary<string, List<int?>>();

        public bool CanHandle(AntResponse antResponse, byte pageNumber)
        {
            return (pageNumber == FecCalibrationRequestResponsePage
                    || pageNumber == FecCalibrationStatusPage
                    || pageNumber == FecGeneralDataPage
                    || pageNumber == FecTrainerDataPage);
        }

        public void Handle(AntResponse antResponse, byte[] dataPayload, AbstractAntNonAndroidDevice device)
        {
            // This is null when the device is not an FecDevice; the general and trainer paths run
            // inside try blocks, the calibration paths do not.
            var fecDevice = device as FecDevice;

            // Byte 0 of the payload is the page number, so it picks the handler; any other page
            // falls through with no action.
            switch (dataPayload[0])
            {
                case FecCalibrationRequestResponsePage:
                    HandleCalibrationReqestResponsePage(dataPayload, fecDevice);
                    break;
                case FecCalibrationStatusPage:
                    HandleCalibrationStatusPage(dataPayload, fecDevice);
                    break;
                case FecGeneralDataPage:
                    HandleGeneralDataPage(dataPayload, fecDevice);
                    break;
                case FecTrainerDataPage:
                    HandleTrainerDataPage(dataPayload, fecDevice);
                    break;
            }
        }

        private void HandleGeneralDataPage(byte[] dataPayload, FecDevice fecDevice)
        {
            try
            {
                var equipmentType = dataPayload[1];
                var elapsedTime = dataPayload[2];
                var distanceTraveled = dataPayload[3];
                // Little-endian 16-bit value from bytes 4 and 5.
                var instantaneousSpeed = (dataPayload[4] | (dataPayload[5] << 8));
                var heartrate = dataPayload[6];
                var heartRateDataSource = (HeartRateDataSource)(dataPayload[7] & 3);
                var isDistanceTraveledEnabled = ((dataPayload[7] & 4) == 1);
                var isLapToggled = ((dataPayload[7] & 8) == 1);
                var feBitData = ((FeState)dataPayload[7] & (FeState)128);
                var isTraveledEnabled = ((dataPayload[7] & 128) == 1);

                _fecGeneralData = new FecGeneralData(
                    equipmentType,
                    elapsedTime,
                    distanceTraveled,
                    (short)instantaneousSpeed,
                    feBitData,
                    isTraveledEnabled,
                    heartrate,
                    heartRateDataSource,
                    isDistanceTraveledEnabled,
                    isLapToggled);

                //1000ths meter/second * 60 seconds/minute * 60 minutes /hour * (1 kilometer / 1000 meters) = speed in kilometers/hour
                var calculatedSpeed = (instantaneousSpeed / 1000.0) * 60 * 60 / 1000;

                // Example: a raw 8333 is 8.333 m/s, times 3600 and divided by 1000 gives 29.9988
                // km/h.
                fecDevice.UpdateSpeed(calculatedSpeed);
            }
            catch (Exception)
            {
                //unable to parse the fec general data
            }
        }

        private void HandleTrainerDataPage(byte[] dataPayload, FecDevice device)
        {
            try
            {
                var eventCount = dataPayload[1];
                var cadence = dataPayload[2];
                var accumulationPower = (dataPayload[3] | (dataPayload[4] << 8));
                // Power is 12 bits, byte 5 plus the low nibble of byte 6, so it ranges from 0 to
                // 4095; bytes 44 and 0x01 give 44 + 256 = 300 W.
                var instantaneousPower = (dataPayload[5] | ((dataPayload[6] & 15) << 8));
                // Bits 4, 5 and 6 of byte 6 carry the bike power calibration, resistance
                // calibration and user configuration flags.
                var bikePowerCalRequired = (((dataPayload[6] >> 4) & 1) == 1);
                var resistanceCalRequired = (((dataPayload[6] >> 5) & 1) == 1);
                var userConfigurationRequired = (((dataPayload[6] >> 6) & 1) == 1);
                var tooLow = ((dataPayload[7] & 1) == 1);
                var tooHigh = ((dataPayload[7] & 2) == 1);
                var feBitData = ((FeState)dataPayload[7] & (FeState)112);
                var lapToggle = ((dataPayload[7] & 128) == 1);

                _fecTrainerData = new FecTrainerData(
                    eventCount,
                    cadence,
                    accumulationPower,
                    instantaneousPower,
                    bikePowerCalRequired,
                    resistanceCalRequired,
                    userConfigurationRequired,
                    tooLow,
                    tooHigh,
                    feBitData,
                    lapToggle);

                device.UpdatePower(instantaneousPower);
                // A cadence byte of 255 is passed on as null, and any other value is passed on
                // unchanged.
                device.UpdateCadence(cadence != 255 ? (byte?)cadence : null);

                if (userConfigurationRequired)
                {
                    device.UpdateUserConfiguration();
                }

                // Power is recorded here only for the periodic log; the timer empties each list
                // every 10 seconds.
                lock (Sync)
                {
                    if (!PublishedPowerValues.ContainsKey(device.Id))
                    {
                        PublishedPowerValues[device.Id] = new List<int?>();
                    }

                    PublishedPowerValues[device.Id].Add(instantaneousPower);
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged and the page dropped, so the previous _fecTrainerData
                // stays in place.
                TrackingLastFileLogger.LastInstance.WriteLine(ex.ToString(), nameof(FecPageHandler));
            }
        }

        private void HandleCalibrationStatusPage(byte[] dataPayload, FecDevice device)
        {
            // Forwards the whole payload, page byte included.
            device.DoCalibrationStatus(dataPayload);
        }

        private void HandleCalibrationReqestResponsePage(byte[] dataPayload, FecDevice device)
        {
            device.DoCalibrationRequestResponse(dataPayload);
        }
    }
}
