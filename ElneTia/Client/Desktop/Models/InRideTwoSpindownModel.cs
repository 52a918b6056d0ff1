/*
 * Builds spindown calibration results, and when calibration succeeds, attaches a roller or tire
 * tension hint chosen from the kinetic status.
 */
using System.Diagnostics.CodeAnalysis;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Models
{
	public class InRideTwoSpindownModel : SpindownCalibrationModel
	{
		public InRideTwoSpindownModel(IAccessor accessor, DeviceModel deviceModel)
			: base(accessor, deviceModel)
		{
		}

		[SuppressMessage("Usage", "TR012")]
		protected override SpindownResultModel CreateCalibrationResult(ISpindownUpdate update)
		{
			var result = base.CreateCalibrationResult(update);
			// Only successful calibrations get a hint; failed ones keep the base result unchanged.
			if (update.Result.Status != CalibrationStatus.Success)
				return result;

			// The cast requires the update to implement IKineticSpindownUpdate, or it throws
			// InvalidCastException; any status other than these three cases leaves ErrorMessage as
			// the base set it.
			switch (((IKineticSpindownUpdate)update).KineticResult.Status)
			{
				case KineticSpindownStatus.TooSlow:
					result.ErrorMessage = "Loosen your trainer's roller and try again.";
					break;
				case KineticSpindownStatus.TooFast:
					result.ErrorMessage = "Tighten your trainer's roller and try again.";
					break;
				case KineticSpindownStatus.Middle:
					result.ErrorMessage = "Increase tension on rear tire. If you have a Pro Fly Wheel attached, decrease tension on rear tire.";
					break;
			}

			return result;
		}
	}
}
