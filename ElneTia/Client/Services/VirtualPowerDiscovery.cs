/*
 * Keeps a virtual power device in step with the current member's configured trainer. The
 * constructor builds one chain: the current member, then that member's trainer id (refreshed when
 * the member is saved), then the trainer loaded from persistence (refreshed when that trainer is
 * saved). At each stage Switch keeps only the newest inner stream, so updates for a member or
 * trainer that was replaced are ignored. The resulting trainer is stored in a subject that drives
 * the device stream, a log of configuration changes and ConfigurationSummary.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Messages;
using ElneTia.Devices.Client;
using ElneTia.Devices.Client.Interfaces;
using ElneTia.Devices.Client.Interfaces.Devices;
using ElneTia.Extensions;

namespace ElneTia.Client.Services
{
    public class VirtualPowerDiscovery : IVirtualPowerDiscovery
    {
        private readonly IDeviceScheduler _deviceScheduler;
        private readonly IDeviceService _deviceService;
        private readonly IMemberService _memberService;
        private readonly IMessageBus _bus;
        private readonly IDevicePersistence _devicePersistence;

        private IVirtualPowerDevice _virtualPowerDevice;

        /// <summary>
        /// Starts as null, and being a BehaviorSubject it replays its latest value, so late
        /// subscribers to ConfigurationSummary get the current trainer at once.
        /// </summary>
        private readonly BehaviorSubject<Trainer> _configuredTrainerSubject = new BehaviorSubject<Trainer>(null);
        private readonly BehaviorSubject<IVirtualPowerDevice> _configuredDeviceSubject = new BehaviorSubject<IVirtualPowerDevice>(null);

        public VirtualPowerDiscovery(IDeviceScheduler deviceScheduler, IDeviceService deviceService, IMemberService memberService, IMessageBus bus, IDevicePersistence devicePersistence)
        {
            _deviceScheduler = deviceScheduler;
            _deviceService = deviceService;
            _memberService = memberService;
            _bus = bus;
            _devicePersistence = devicePersistence;

            // StartWith handles the member already signed in without waiting for a change event,
            // and DistinctUntilChanged drops repeats of the same member.
            _memberService.CurrentMemberChanged.StartWith(_memberService.CurrentMember)
                .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                .DistinctUntilChanged()
                .Select(member =>
                {
                    // new int?[1] holds one null element, so a missing member yields a single null
                    // trainer id, and further down that clears the trainer and the device.
                    if (member == null)
                        return new int?[1].ToObservable();
                    // Saving the member re-reads its TrainerId, and DistinctUntilChanged stops
                    // saves that leave the trainer id unchanged from rebuilding the trainer
                    // stream.
                    return _bus.OfType<EntityPersistedMessage<Member>>().Where(epm => epm.Entity?.Id == member.Id).Select(epm => epm.Entity.TrainerId).StartWith(member.TrainerId).DistinctUntilChanged();
                })
                .Switch()
                .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                .Select(trainerId =>
                {
                    // As with the member, a null id yields one null Trainer, which clears the
                    // configuration.
                    if (!trainerId.HasValue)
                        return new Trainer[1].ToObservable();
                    // Read once when the id arrives; later edits come only from persisted-trainer
                    // messages for the same id.
                    var trainer = _devicePersistence.GetTrainer(trainerId.Value);
                    return _bus.OfType<EntityPersistedMessage<Trainer>>().Where(epm => epm.Entity.Id == trainerId.Value).Select(epm => epm.Entity).StartWith(trainer);
                })
                .Switch()
                .ObserveOn(_deviceScheduler.GetSharedEventLooperScheduler())
                .Subscribe(trainer =>
                {
                    // The trainer subject is updated before the device subject, so a null trainer
                    // clears both.
                    _configuredTrainerSubject.OnNext(trainer);
                    if (trainer is null)
                    {
                        _configuredDeviceSubject.OnNext(null);
                        return;
                    }

                    // One device is created lazily on the first non-null trainer and reused
                    // afterwards; only its Trainer is replaced, and a null trainer publishes null
                    // without discarding the instance.
                    _virtualPowerDevice = _virtualPowerDevice ?? new VirtualPowerDevice(_deviceService, _deviceScheduler);
                    _virtualPowerDevice.Trainer = new VirtualPowerTrainer(trainer);
                    _configuredDeviceSubject.OnNext(_virtualPowerDevice);
                });

            _configuredTrainerSubject.WithPrevious().Subscribe(tuplePreviousAndCurrent =>
            {
                // A null followed by another null is not a real change, so nothing is logged for
                // it.
                if (tuplePreviousAndCurrent.Item1 == null && tuplePreviousAndCurrent.Item2 == null)
                    return;

                var trainer = tuplePreviousAndCurrent.Item2;
                if (trainer != null)
                    TrackingLastFileLogger.Log($"Trainer configuration updated: (Id: {trainer.Id}" +
                                               $", Coefficients: {trainer.CoefficentA}, {trainer.CoefficentB}, {trainer.CoefficentC}, {trainer.CoefficentD}).", GetType().Name);
                else TrackingLastFileLogger.Log("Trainer configuration cleared.", GetType().Name);
            });

            // The hierarchy lookup runs for each trainer emitted, once per subscriber, because
            // Select does not share its results.
            ConfigurationSummary = _configuredTrainerSubject.Select(trainer =>
            {
                if (trainer == null)
                    return null;

                return _devicePersistence.GetTrainerHierarchyFromBottomUp(trainer);
            });
        }

        public IObservable<IVirtualPowerDevice> ConfiguredDevice => _configuredDeviceSubject;

        public IObservable<TrainerHierarchy> ConfigurationSummary { get; }
    }
}
