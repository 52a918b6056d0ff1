/*
 * Image-changed event wrapping one item of type T.
 */
using ElneTia.Client.Interfaces.Events;

namespace ElneTia.Client.Interfaces.Events
{
    public class ImageChangedEvent<T> : Event<T>
    {
        public ImageChangedEvent(T item) : base(item)
        {
        }
    }
}
