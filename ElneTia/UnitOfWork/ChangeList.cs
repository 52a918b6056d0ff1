/*
 * Thread-safe list of changes that can be read from either end. Dequeue takes the oldest change
 * and Pop takes the newest. Count, Add, Dequeue, Pop and Remove each lock the underlying linked
 * list, so their individual operations do not interleave.
 */
using System.Collections.Generic;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Attributes;

namespace ElneTia.UnitOfWork
{
    [Preserve(AllMembers = true)]
    public class ChangeList : IChangeList
    {
        internal readonly LinkedList<IChange> Changes = new LinkedList<IChange>();

        /// <summary>
        /// The lock also covers this read, so Count agrees with concurrent Add and removal calls.
        /// </summary>
        public int Count { get { lock (Changes) return Changes.Count; } }

        public void Add(IChange change)
        {
            lock (Changes)
            {
                Changes.AddLast(change);
            }
        }

        public IChange Dequeue()
        {
            lock (Changes)
            {
                // First is null on an empty list, so this throws; check Count first. For example,
                // after adding A, B and C, this returns A.
                var change = Changes.First.Value;
                Changes.RemoveFirst();
                return change;
            }
        }

        public IChange Pop()
        {
            lock (Changes)
            {
                // Last is null on an empty list, so this throws. After adding A, B and C, this
                // returns C.
                var change = Changes.Last.Value;
                Changes.RemoveLast();
                return change;
            }
        }

        public bool Remove(IChange change)
        {
            lock (Changes)
            {
                return Changes.Remove(change);
            }
        }

        public IEnumerator<IChange> GetEnumerator()
        {
            // Enumerates the linked list directly and does not take the lock.
            return Changes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
