/*
 * Republishes pedal dynamics, left/right power balance and rider position on three synchronized
 * observables, but only from the one power device currently treated as active.
 * ListenForActivePowerDevice picks that device from a power stream: a device reporting nonzero
 * power becomes active, and it stops being active when it reports zero or no power. On each
 * switch, null values are first published on all three streams for the outgoing device, and the
 * pedal angle history is cleared. The Notify methods ignore input from every other device, and
 * pedal force angles can be averaged over the last two summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Devices.Client.Interfaces.Enum;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Devices.Client
{
	public class PowerBasedCyclingDynamicsAggregator : LifetimeManager
	{
		private IPowerDevice _activePowerDevice;

		private Subject<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>> _pedalDynamicsSubject = new Subject<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>>();

		private Subject<IDeviceUpdate<IPowerDevice, double?>> _pedalPowerRightBalanceSubject = new Subject<IDeviceUpdate<IPowerDevice, double?>>();

		private Subject<IDeviceUpdate<IPowerDevice, RiderPosition?>> _riderPositionSubject = new Subject<IDeviceUpdate<IPowerDevice, RiderPosition?>>();

		private LinkedList<PedalForceAngleSummary> _pedalForceAngleHistory = new LinkedList<PedalForceAngleSummary>();

		/// <summary>
		/// Number of summaries kept in _pedalForceAngleHistory. It comes from the constructor
		/// argument, which accepts only 1 or 2.
		/// </summary>
		private readonly int _pedalForceAngleHistorySize = 1;

		public IObservable<IDeviceUpdate<IPowerDevice, PedalForceAngleSummary>> PedalForceAngleUpdate { get; private set; }

		public IObservable<IDeviceUpdate<IPowerDevice, double?>> PedalPowerRightBalanceUpdate { get; private set; }

		public IObservable<IDeviceUpdate<IPowerDevice, RiderPosition?>> RiderPositionUpdate { get; private set; }

		public PowerBasedCyclingDynamicsAggregator(int pedalForceAngleAveragingWindow = 1)
		{
			if (pedalForceAngleAveragingWindow != 1 && pedalForceAngleAveragingWindow != 2)
			{
				throw new NotImplementedException("Averaging more than 2 angles requires more math, see https://en.wikipedia.org/wiki/Mean_of_circular_quantities.");
			}
			// Subscribers see the subjects through Rx Synchronize, which serializes notifications
			// to each observer even if OnNext is called concurrently.
			PedalForceAngleUpdate = _pedalDynamicsSubject.Synchronize();
			PedalPowerRightBalanceUpdate = _pedalPowerRightBalanceSubject.Synchronize();
			RiderPositionUpdate = _riderPositionSubject.Synchronize();
			_pedalForceAngleHistorySize = pedalForceAngleAveragingWindow;
		}

		public void ListenForActivePowerDevice(IObservable<IDeviceUpdate<IPowerDevice, int?>> powerUpdate)
		{
			powerUpdate.Subscribe(delegate(IDeviceUpdate<IPowerDevice, int?> pu)
			{
				// A report from the active device can only end its activity: a null or zero value
				// publishes nulls and clears it. A report from any other device takes over
				// whenever it carries nonzero power, even while a different device is active.
				if (_activePowerDevice == pu.Device)
				{
					if (!pu.Value.HasValue || pu.Value == 0)
					{
						SendNullValues();
						_activePowerDevice = null;
					}
				}
				else if (pu.Value.HasValue && pu.Value != 0)
				{
					// Nulls are sent before the field changes, so they are tagged with the
					// outgoing device. That device is null if none was active yet.
					SendNullValues();
					_activePowerDevice = pu.Device;
				}
			}).RegisterWith(this);
		}

		public void NotifyPedalForceAngle(IPowerDevice device, PedalForceAngleSummary pedalForceAngleSummary)
		{
			if (_activePowerDevice == device)
			{
				if (pedalForceAngleSummary != null)
				{
					_pedalForceAngleHistory.AddLast(pedalForceAngleSummary);
					// Trims the history to the newest _pedalForceAngleHistorySize summaries.
					while (_pedalForceAngleHistory.Count() > _pedalForceAngleHistorySize)
					{
						_pedalForceAngleHistory.RemoveFirst();
					}
					if (_pedalForceAngleHistorySize == 1)
					{
						_pedalDynamicsSubject.OnNext(DeviceController.GeneratePedalForceAngleUpdate(device, pedalForceAngleSummary));
					}
					else if (_pedalForceAngleHistorySize == 2)
					{
						// With a window of 2 these are the previous and the newest summary. Right
						// after a clear both are the same item, and averaging it with itself
						// returns its angles, wrapped by the modulo.
						PedalForceAngleSummary pedalForceAngleSummary2 = _pedalForceAngleHistory.First();
						PedalForceAngleSummary pedalForceAngleSummary3 = _pedalForceAngleHistory.Last();
						_pedalDynamicsSubject.OnNext(DeviceController.GeneratePedalForceAngleUpdate(device, new PedalForceAngleSummary
						{
							StartAngleDegrees = PedalForceAngleSummary.CircularAverageDegrees(pedalForceAngleSummary2.StartAngleDegrees, pedalForceAngleSummary3.StartAngleDegrees),
							EndAngleDegrees = PedalForceAngleSummary.CircularAverageDegrees(pedalForceAngleSummary2.EndAngleDegrees, pedalForceAngleSummary3.EndAngleDegrees),
							StartPeakAngleDegrees = PedalForceAngleSummary.CircularAverageDegrees(pedalForceAngleSummary2.StartPeakAngleDegrees, pedalForceAngleSummary3.StartPeakAngleDegrees),
							EndPeakAngleDegrees = PedalForceAngleSummary.CircularAverageDegrees(pedalForceAngleSummary2.EndPeakAngleDegrees, pedalForceAngleSummary3.EndPeakAngleDegrees)
						}));
					}
				}
				else
				{
					// A null summary is forwarded as a null update and empties the history, so the
					// next average starts fresh.
					_pedalDynamicsSubject.OnNext(DeviceController.GeneratePedalForceAngleUpdate(device, null));
					_pedalForceAngleHistory.Clear();
				}
			}
		}

		/// <summary>
		/// Unlike the other Notify methods, this one drops a null balance instead of forwarding it;
		/// nulls reach this stream only through SendNullValues.
		/// </summary>
		public void NotifyPedalPowerRightBalance(IPowerDevice device, double? rightBalance)
		{
			if (_activePowerDevice == device && rightBalance.HasValue)
			{
				_pedalPowerRightBalanceSubject.OnNext(DeviceController.GeneratePedalPowerRightBalanceUpdate(device, rightBalance));
			}
		}

		public void NotifyRiderPosition(IPowerDevice device, RiderPosition? riderPosition)
		{
			if (_activePowerDevice == device)
			{
				_riderPositionSubject.OnNext(DeviceController.GenerateRiderPositionUpdate(device, riderPosition));
			}
		}

		private void SendNullValues()
		{
			_pedalDynamicsSubject.OnNext(DeviceController.GeneratePedalForceAngleUpdate(_activePowerDevice, null));
			_pedalPowerRightBalanceSubject.OnNext(DeviceController.GeneratePedalPowerRightBalanceUpdate(_activePowerDevice, null));
			_riderPositionSubject.OnNext(DeviceController.GenerateRiderPositionUpdate(_activePowerDevice, null));
			_pedalForceAngleHistory.Clear();
		}
	}
}
