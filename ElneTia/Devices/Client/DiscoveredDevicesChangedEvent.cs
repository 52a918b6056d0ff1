/*
 * Describes one change in the set of discovered devices: a device found, a device lost, or a
 * transition that carries both. The three factory methods are the only way to build an instance,
 * so every event has at least one non-null device. Each factory throws ArgumentNullException when
 * given a null argument.
 */
using System;
using System.Collections.Generic;
using ElneTia.Devices.Client.Interfaces;

namespace ElneTia.Devices.Client
{
	public class DiscoveredDevicesChangedEvent
	{
		public readonly IDevice DiscoveredDevice;

		public readonly IDevice LostDevice;

		/// <summary>
		/// True only for events built by ForDeviceTransition, because that is the only factory that
		/// sets both fields.
		/// </summary>
		public bool IsTransitionEvent => LostDevice != null && DiscoveredDevice != null;

		public static DiscoveredDevicesChangedEvent ForDeviceDiscovered(IDevice discoveredDevice)
		{
			return new DiscoveredDevicesChangedEvent(discoveredDevice ?? throw new ArgumentNullException("discoveredDevice"), null);
		}

		public static DiscoveredDevicesChangedEvent ForDeviceLost(IDevice lostDevice)
		{
			return new DiscoveredDevicesChangedEvent(null, lostDevice ?? throw new ArgumentNullException("lostDevice"));
		}

		public static DiscoveredDevicesChangedEvent ForDeviceTransition(IDevice discoveredDevice, IDevice lostDevice)
		{
			return new DiscoveredDevicesChangedEvent(discoveredDevice ?? throw new ArgumentNullException("discoveredDevice"), lostDevice ?? throw new ArgumentNullException("lostDevice"));
		}

		/// <summary>
		/// Yields the lost device before the discovered one and skips nulls, so a transition gives
		/// two items and the other kinds give one.
		/// </summary>
		public IEnumerable<IDevice> AffectedDevices()
		{
			if (LostDevice != null)
			{
				yield return LostDevice;
			}
			if (DiscoveredDevice != null)
			{
				yield return DiscoveredDevice;
			}
		}

		private DiscoveredDevicesChangedEvent(IDevice discoveredDevice, IDevice lostDevice)
		{
			DiscoveredDevice = discoveredDevice;
			LostDevice = lostDevice;
		}
	}
}
