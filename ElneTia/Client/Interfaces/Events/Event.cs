/*
 * Event payload types: a generic Event<T> that holds one read-only Item, and subclasses that carry
 * a changed avatar member or an active workout player plus its record guid.
 */
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces.Events
{
    public class ActiveWorkoutPlayerChangedEvent : Event<bool>
    {
        /// <summary>
        /// Item is true exactly when a player is supplied, so subscribers can test Item to learn
        /// whether a workout is active.
        /// </summary>
        public ActiveWorkoutPlayerChangedEvent(IWorkoutPlayer workoutPlayer, string workoutRecordGuid)
            : base(workoutPlayer != null)
        {
            WorkoutPlayer = workoutPlayer;
            WorkoutRecordGuid = workoutRecordGuid;
        }

        public IWorkoutPlayer WorkoutPlayer { get; }
        public string WorkoutRecordGuid { get; }
    }

    public class Event<T>
    {
        public Event(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }

    public class AvatarChangedEvent : Event<Member>
    {
        public AvatarChangedEvent(Member item)
            : base(item)
        {
        }
    }
}
