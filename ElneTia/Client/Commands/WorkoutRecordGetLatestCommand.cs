/*
 * Fetches the server's current copy of one workout record and writes it over the local entity.
 * Entity must be set before execution, and its Id must parse as a Guid. Cancellation is checked
 * before the start event and again after the fetch, and either check ends the run with a canceled
 * event. A completed run adapts the model, saves and commits, then publishes a completed event.
 * Any exception publishes a failed event and is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Api;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Interfaces;
using ElneTia.Model.V3;

namespace ElneTia.Client.Commands
{
    public class WorkoutRecordGetLatestCommand : Command
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly WorkoutRecords _endpoint;
        private readonly IMessageBus _messageBus;
        /// <summary>
        /// This source is owned by the command. CancelInternal cancels it, and its token is passed
        /// to the server request.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public WorkoutRecordGetLatestCommand(IUnitOfWork unitOfWork, WorkoutRecords endpoint, IMessageBus messageBus)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            _messageBus = messageBus ?? throw new ArgumentNullException(nameof(messageBus));

            _cancellationTokenSource = new CancellationTokenSource();
        }
        
        public WorkoutRecord Entity { get; set; }
        
        protected override void CancelInternal()
        {
            base.CancelInternal();

            _cancellationTokenSource.Cancel();
        }

        protected override async Task ExecuteInternalAsync()
        {
            try
            {
                // Checking here means a command canceled before it starts publishes only the
                // canceled event, with no started event.
                if (IsCancellationRequested)
                {
                    PublishCanceledMessage();
                    return;
                }


                _messageBus.Publish(new IndividualSynchronizationStartedEvent<WorkoutRecord>(Entity));

                var model = await _endpoint.GetAsync(Guid.Parse(Entity.Id), _cancellationTokenSource.Token);

                if (IsCancellationRequested)
                {
                    PublishCanceledMessage();
                    return;
                }

                // OnPushedOrPulled runs after the adapt and before the save, so the stored entity
                // includes its changes.
                await Accessor.Get<ISyncAdapter<WorkoutRecord, WorkoutRecordModel>>().TryAdapt(model, Entity);
                Entity.OnPushedOrPulled();

                _unitOfWork.Save(Entity);
                _unitOfWork.Commit();

                _messageBus.Publish(new IndividualSynchronizationCompletedEvent<WorkoutRecord>(Entity));
            }
            catch (Exception)
            {
                _messageBus.Publish(new IndividualSynchronizationFailedEvent<WorkoutRecord>(Entity));
                throw;
            }
        }

        private void PublishCanceledMessage()
        {
            _messageBus.Publish(new IndividualSynchronizationCanceledEvent<WorkoutRecord>(Entity));
        }
    }
}
