/*
 * Keeps objects on hold for a time span: each item is added to a list, and a delayed continuation
 * removes it once the span elapses. IsOnHold reports whether the item is still in that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneTia.Client.Services
{
    public class HoldManager
    {
        private readonly List<object> _items = new List<object>();

        public void PlaceOnHold(object item, TimeSpan timeSpan)
        {
            // Placing an item that is already on hold is ignored and does not extend its existing
            // hold; matching uses the item's Equals.
            if (_items.Contains(item)) { return; }
            _items.Add(item);
            // The removal runs on a continuation after the delay, so the item may remain briefly
            // after the span has passed.
            Task.Delay(timeSpan).ContinueWith(_ => _items.Remove(item));
        }

        public bool IsOnHold(object item)
        {
            return _items.Contains(item);
        }
    }
}
