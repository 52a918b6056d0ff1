/*
 * Cycling power device that reads the sensor location characteristic and uses it to set
 * DoublePower. A left pedal sets it true, a right pedal sets it false, and any other location
 * leaves the current value.
 */
using System;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Devices.Platform.Bluegiga.Interfaces;
using ElneTia.Devices.Platform.Bluetooth.Devices.Characteristics;
using ElneTia.Devices.Platform.Bluetooth.Interfaces;
using ElneTia.Shared.Services.Interfaces.Enums;

namespace ElneTia.Devices.Platform.Bluegiga.Devices
{
	public class Assioma : CyclingPower
	{
		private readonly SensorLocationCharacteristic _sensorLocationCharacteristic = new SensorLocationCharacteristic();

		/// <summary>
		/// doublePower is only the starting value. A later location report overrides it.
		/// </summary>
		public Assioma(string deviceId, string name, DeviceService deviceService, IBluegigaAdapter hardwareConnector, SensorType sensorType, DeviceCategory deviceCategory, IDeviceScheduler deviceScheduler, bool doublePower = false) 
			: base(deviceId, name, deviceService, hardwareConnector, sensorType, deviceCategory, deviceScheduler, doublePower)
		{
			Characteristics.Add(_sensorLocationCharacteristic);

			_sensorLocationCharacteristic.SensorLocationReceived.Subscribe(loc =>
			{
				// Only these two locations change the flag. Repeated reports of the same location
				// simply set it again.
				if (loc == SensorLocation.LeftPedal)
				{
					DoublePower = true;
				}
				else if (loc == SensorLocation.RightPedal)
				{
					DoublePower = false;
				}
			});
		}
	}
}
