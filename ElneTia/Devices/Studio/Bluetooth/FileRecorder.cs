/*
 * Base for Bluetooth recorders: each event or advertisement becomes one line of its action type as
 * a decimal number, a space and its JSON form, in files prefixed bluetooth. Advertisements are
 * throttled, so a repeat of content already recorded from the same device is written at most once
 * every five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Studio.Bluetooth
{
    public abstract class FileRecorder : AbstractDeviceStudioFileRecorder, IBluetoothRecorder
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Static, so it is shared by every Bluetooth recorder instance and its entries are never
        /// removed; each BleId maps to the last recorded advertisement of each distinct content.
        /// </summary>
        private static readonly Dictionary<string, List<BaseAdvertisementData>> Counter= new Dictionary<string, List<BaseAdvertisementData>>();

        protected FileRecorder(IFileStore fileStore, IFileLogger logger, NetworkType networkType, IRecordingNotifier notifier) : base(fileStore, logger, notifier)
        {
            this.NetworkType = networkType;
        }

        protected override NetworkType NetworkType { get; }

        protected override string Container { get; } = "ble";

        protected override string LogType { get; } = "ble";

        protected override string Prefix { get; } = "bluetooth";

        public void Record(BluetoothRecordedEvent e)
        {
            try
            {
                Append($"{(byte) e.ActionType} {JsonConvert.SerializeObject(e)}");
            }
            catch
            {
            }
        }

        public void Record(BaseAdvertisementData ad)
        {
            try
            {
                if (CanRecordAdvertisement(ad))
                {
                    Append($"{(byte) ActionType.AdvertisingData} {JsonConvert.SerializeObject(ad)}");
                }
            }
            catch
            {
            }
        }

        private static bool CanRecordAdvertisement(BaseAdvertisementData ad)
        {
            lock (Sync)
            {
                // A null BleId throws here; Record catches it and writes nothing.
                if (Counter.ContainsKey(ad.BleId) == false)
                {
                    Counter[ad.BleId] = new List<BaseAdvertisementData> {ad};
                    return true;
                }

                var ads = Counter[ad.BleId];
                var similar = ads.FirstOrDefault(a => a.IsSimilarTo(ad));
                if (similar == null)
                {
                    ads.Add(ad);
                    return true;
                }

                // Trace: A is recorded at 0 s, a similar ad at 3 s is dropped, and one at 6 s is
                // written and replaces A, so the next five seconds count from 6 s.
                var elapsed = new TimeSpan(DateTime.UtcNow.Ticks - similar.Timestamp);
                if (elapsed.TotalSeconds >= 5)
                {
                    ads[ads.IndexOf(similar)] = ad;
                    return true;
                }
            }

            return false;
        }
    }
}
