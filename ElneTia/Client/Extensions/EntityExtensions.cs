/*
 * After an entity is pushed or pulled, marks it Synchronized if it is ISynchronizable and not new
 * if it is ICreatable; other entities are left untouched.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;
using ElneTia.Shared.Services.Domain;

namespace ElneTia.Client.Extensions
{
    public static class EntityExtensions
    {
        public static void OnPushedOrPulled(this IEntity entity)
        {
            if (entity is ISynchronizable synchronizable)
                synchronizable.SynchronizationState = SynchronizationState.Synchronized;
            if (entity is ICreatable creatable) creatable.IsNew = false;
        }
    }
}
