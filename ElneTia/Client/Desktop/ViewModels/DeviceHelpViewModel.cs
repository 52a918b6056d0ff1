/*
 * Drives a device help screen backed by a scanning model. Two commands call the model's
 * RestoreScan and ScanForPowerBreamPro methods, three commands open help pages through
 * IUrlService, and RestoreScan is also called when the screen stops being active.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Client.Desktop.Models;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.ViewModels
{
	public class DeviceHelpViewModel : ViewModel<DeviceHelpModel>
	{
		public DeviceHelpViewModel(IAccessor accessor)
			: base(accessor)
		{
			Cancel = ReactiveCommand.CreateFromObservable(() =>
			{
				Model.RestoreScan();
				return Observable.Return(Unit.Default);
			});

			ScanForPowerBeamPro = ReactiveCommand.CreateFromObservable(() =>
			{
				Model.ScanForPowerBreamPro();
				return Observable.Return(Unit.Default);
			});

			ContactSupport = ReactiveCommand.CreateFromObservable(DoContactSupport);
			GoToUsbExtension = ReactiveCommand.CreateFromObservable(DoGoToUsbExtension);
			OpenHelpCenter = ReactiveCommand.CreateFromObservable(DoOpenHelpCenter);
		}

		/// <summary>
		/// Leaving the screen calls RestoreScan, the same call Cancel makes. The null check covers
		/// deactivation before a model is assigned.
		/// </summary>
		protected override void OnIsActiveChanged()
		{
			base.OnIsActiveChanged();

			if (!IsActive)
			{
				Model?.RestoreScan();
			}
		}

		public ReactiveCommand<Unit, Unit> ScanForPowerBeamPro { get; }
		public ReactiveCommand<Unit, Unit> Cancel { get; }

		/// <summary>
		/// Reads Model directly, so the model must be assigned before this list is bound.
		/// </summary>
		public IReactiveDerivedList<DeviceModel> PowerBeamProDevices => Model.PowerBeamProDevices;

		public ReactiveCommand<Unit, Unit> ContactSupport { get; }

		/// <summary>
		/// The URL service is looked up on every execution rather than held in a field.
		/// </summary>
		private IObservable<Unit> DoContactSupport()
		{
			GetDependency<IUrlService>().OpenSupportTicketPage();
			return Observable.Return(Unit.Default);
		}

		public ReactiveCommand<Unit, Unit> GoToUsbExtension { get; }

		private IObservable<Unit> DoGoToUsbExtension()
		{
			GetDependency<IUrlService>().OpenUsbExtension();
			return Observable.Return(Unit.Default);
		}

		public ReactiveCommand<Unit, Unit> OpenHelpCenter { get; }

		private IObservable<Unit> DoOpenHelpCenter()
		{
			GetDependency<IUrlService>().OpenHelpCenter();
			return Observable.Return(Unit.Default);
		}
	}
}
