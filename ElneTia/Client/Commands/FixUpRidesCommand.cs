/*
 * Repairs the current member's rides by passing each workout record that is complete, or not yet
 * synchronized, to the ride processor, then publishes a message so listeners can reload. Records
 * are queried once, up front, and limited to the current member. With no current member nothing is
 * processed. A failure on one record is logged and the loop moves on. A cancellation request stops
 * the loop between records and keeps the fixes already made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Messages;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using static ElneTia.Client.Extensions.ExpressionExtensions;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class FixUpRidesCommand : Command
    {
        /// <summary>
        /// These dependencies are resolved lazily on first property access and cached in the
        /// fields.
        /// </summary>
        private IFileLogger _logger;
        private RideProcessor _processor;
        private IMessageBus _messageBus;

        public IFileLogger Logger => _logger ?? (_logger = GetDependency<IFileLogger>());
        public RideProcessor Processor => _processor ?? (_processor = GetDependency<RideProcessor>());
        public IMessageBus MessageBus => _messageBus ?? (_messageBus = GetDependency<IMessageBus>());

        protected override Task ExecuteInternalAsync()
        {
            // Set once any record's fix-up succeeds; it stays false if no record matches or every
            // fix-up throws, and then no message is published.
            var needsReload = false;
            var workoutRecords = GetWorkoutRecords(x => x.State == WorkoutRecordClientState.Complete || x.SynchronizationState != SynchronizationState.Synchronized);
            foreach (var record in workoutRecords)
            {
                if (IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    Processor.FixUp(record);
                    needsReload = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.ToString(), GetType().Name, true);
                }
            }

            if (needsReload)
            {
                MessageBus.Publish(new FixedUpRidesMessage());
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Combines the caller's filter with the member-id condition in one Where on the query.
        /// ToList materialises the results before the loop starts.
        /// </summary>
        private IEnumerable<WorkoutRecord> GetWorkoutRecords(System.Linq.Expressions.Expression<Func<WorkoutRecord, bool>> expression)
        {
            var member = GetDependency<IMemberService>().CurrentMember;
            if (member != null)
            {
                return UnitOfWork.Query<WorkoutRecord>().Where(expression.And(x => x.MemberId == member.Id)).ToList();
            }

            return Enumerable.Empty<WorkoutRecord>();
        }
    }
}
