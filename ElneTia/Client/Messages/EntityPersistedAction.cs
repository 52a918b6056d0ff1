/*
 * Kinds of persistence change made to an entity: create, update or delete.
 */
using ElneTia.Interfaces;

namespace ElneTia.Client.Messages
{
    public enum EntityPersistedAction
    {
        Create,
        Update,
        Delete
    }
}
