/*
 * Converts the calibration results of several trainer types into the SpindownResult shape, and
 * returns a failure result for any null input.
 */
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;

namespace ElneTia.Devices.Client
{
	public class SpindownResultFactory
	{
		/// <summary>
		/// Builds a new instance on each access, so callers can change it without affecting others;
		/// its Updated is the time of that access.
		/// </summary>
		public static SpindownResult FailureResult
		{
			get
			{
				return new SpindownResult
				{
					Status = CalibrationStatus.Failure
				};
			}
		}

		public static ISpindownResult Create(IKineticSpindownResult result)
		{
			if (result == null)
			{
				return FailureResult;
			}
			// Any nonzero Status maps to Success and zero maps to Failure; Temperature and Offset
			// stay null.
			return new SpindownResult
			{
				Time = result.Time,
				Status = ((result.Status != 0) ? CalibrationStatus.Success : CalibrationStatus.Failure),
				Updated = result.Updated
			};
		}

		public static ISpindownResult Create(IPowerBeamCalibrationResult result)
		{
			if (result == null)
			{
				return FailureResult;
			}
			return new SpindownResult
			{
				Time = result.Time,
				Status = result.Status,
				Updated = result.Updated
			};
		}

		/// <summary>
		/// This is the only overload that copies an offset.
		/// </summary>
		public static ISpindownResult Create(IFecCalibrationResult result)
		{
			if (result == null)
			{
				return FailureResult;
			}
			return new SpindownResult
			{
				Time = result.Time,
				Status = result.Status,
				Offset = result.Offset,
				Updated = result.Updated
			};
		}

		public static ISpindownResult Create(IKickrCalibrationResult result)
		{
			if (result == null)
			{
				return FailureResult;
			}
			// Time is converted to float and then multiplied by 1000, so 1.5 becomes 1500.
			return new SpindownResult
			{
				Time = (float)result.Time * 1000f,
				Status = result.Status,
				Updated = result.Updated
			};
		}
	}
}
