/*
 * Deletes one workout record on the server only and does not touch local data. Entity must be set
 * before execution, and its Id must be a GUID string, or Guid.Parse throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Api;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Commands
{
	public class WorkoutRecordDeleteOnServerOnlyCommand : Command
	{
		#region Fields
		
		private readonly IUnitOfWork _unitOfWork;
		private readonly WorkoutRecords _endpoint;

		private readonly CancellationTokenSource _cancellationTokenSource;
		
		#endregion
		#region Constructors

		public WorkoutRecordDeleteOnServerOnlyCommand(
			IUnitOfWork unitOfWork,
			WorkoutRecords endpoint)
		{
			_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
			_endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
			_cancellationTokenSource = new CancellationTokenSource();
		}

		#endregion
		#region Properties

		public WorkoutRecord Entity { get; set; }
		
		#endregion
		#region Methods

		protected override void CancelInternal()
		{
			base.CancelInternal();
			// Cancelling also signals the token passed to DeleteAsync, so a pending call receives
			// the cancellation.
			_cancellationTokenSource.Cancel();
		}

		protected override async Task ExecuteInternalAsync()
		{
			// A cancel that comes before execution skips the request entirely.
			if (IsCancellationRequested)
				return;

			await _endpoint.DeleteAsync(Guid.Parse(Entity.Id), _cancellationTokenSource.Token);
		}
		
		#endregion
	}
}
