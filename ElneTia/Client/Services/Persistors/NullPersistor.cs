/*
 * Persistor for any reference type that stores nothing: Write returns null and both Read overloads
 * return null whatever the input.
 */
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.Client.Services.Persistors
{
    // ReSharper disable once UnusedMember.Global (instantiated via reflection)
    [Preserve(AllMembers = true)]
    public class NullPersistor<T> : IFilePersistor<T>
        where T : class
    {
        object IFilePersistor.Read(string data)
        {
            return null;
        }

        public string Write(T entity)
        {
            return null;
        }

        public T Read(string data)
        {
            return null;
        }
    }
}
