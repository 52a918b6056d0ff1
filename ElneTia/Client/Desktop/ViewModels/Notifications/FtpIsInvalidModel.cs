/*
 * Wraps the ride view model that the invalid-FTP notification acts on, and rejects a null one at
 * construction.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Desktop.ViewModels.Notifications
{
	public class FtpIsInvalidModel : ReactiveObject
	{
		public FtpIsInvalidModel(RideViewModel rideViewModel)
		{
			if (rideViewModel is null)
			{
				throw new ArgumentNullException(nameof(rideViewModel));
			}

			RideViewModel = rideViewModel;
		}

		public RideViewModel RideViewModel { get; }
	}
}
