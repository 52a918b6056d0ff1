/*
 * Looks up the DeviceDetail entry for a Bluetooth or ANT+ sensor. Each method keeps the entries of
 * the sensor's type and tries a device-specific match. It then falls back to a default entry with
 * no advertising data or ANT ids. It logs and returns null when neither search finds an entry with
 * a BestPracticesId.
 */
using System.Linq;
using ElneTia.Client.Domain;
using ElneTia.Devices.Platform.Bluetooth;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Client.Extensions
{
    public static class DeviceDetailExtensions
    {
        public static DeviceDetail GetFromBluetoothDevice(this IQueryable<DeviceDetail> devices,
            AbstractBluetoothDevice device)
        {
            // Sensor types are compared by numeric value. ToArray runs the query once, so the
            // later filters, including the compiled IsDefault, run in memory.
            var deviceDetaili = devices.Where(x => (int) x.SensorType == (int) device.DeviceInformation.SensorType)
                .ToArray();
            // Case-insensitive test that the advertising name contains the trimmed
            // AdvertisingData, e.g. "ABC 123" matches "abc "; the first match in array order wins.
            var d = deviceDetaili.FirstOrDefault(x => x.SupportsBluetooth &&
                                                      !string.IsNullOrWhiteSpace(x.AdvertisingData) &&
                                                      device.AdvertisingName.ToLowerInvariant().Contains(x.AdvertisingData.ToLowerInvariant().Trim()) &&
                                                      x.BestPracticesId.HasValue
            );

            if (d == null)
                d = deviceDetaili.Where(DeviceDetail.IsDefault.Compile()).FirstOrDefault(x =>
                    string.IsNullOrWhiteSpace(x.AdvertisingData) && x.AntManufacturerId == null && x.AntModelId == null &&
                    x.BestPracticesId != null);
            // Both searches require a BestPracticesId, so this logs exactly when nothing was
            // found.
            if (d?.BestPracticesId == null)
                TrackingLastFileLogger.Log(
                    $"Recoverable error: Unable to find best practices DeviceDetails for bluetooth device with sensorType={device.DeviceInformation.SensorType} and advertisingName={device.AdvertisingName}",
                    "DeviceDetail");
            return d;
        }

        public static DeviceDetail GetFromAntDevice(this IQueryable<DeviceDetail> devices, SensorType sensorType,
            int? manufacturerId, int? modelId)
        {
            var deviceDetaili = devices.Where(x => (int) x.SensorType == (int) sensorType).ToArray();
            // With both ids null the specific search is skipped, since nullable equality would
            // match entries with no ANT ids. With only one id null it still runs, e.g. (5, null)
            // matches manufacturer 5 with no model id.
            var d = manufacturerId == null && modelId == null
                ? null
                : deviceDetaili.FirstOrDefault(x => x.SupportsAnt
                                                    && x.AntManufacturerId == manufacturerId
                                                    && x.AntModelId == modelId
                                                    && x.BestPracticesId != null
                );

            if (d == null)
                d = deviceDetaili.Where(DeviceDetail.IsDefault.Compile()).FirstOrDefault(x =>
                    string.IsNullOrWhiteSpace(x.AdvertisingData) && x.AntManufacturerId == null && x.AntModelId == null &&
                    x.BestPracticesId != null);

            if (d?.BestPracticesId == null)
                TrackingLastFileLogger.Log(
                    $"Recoverable error: Unable to find best practices DeviceDetails for ANT+ device with sensorType={sensorType}, manufacturerId={manufacturerId}, modelId={modelId}",
                    "DeviceDetail");

            return d;
        }
    }
}
