/*
 * Runs an action over a fixed set of items, using a chosen number of tasks that share one queue.
 * ExecuteAll starts every task and blocks until the queue is drained. A size of zero means no item
 * is processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElneTia
{
    internal class TaskPool<T>
    {
        private readonly List<Task> pool;
        private readonly Queue<T> workQueue;
        private readonly Action<T> action;

        internal TaskPool(Action<T> action, IEnumerable<T> collection, int size)
        {
            this.action = action;
            this.workQueue = new Queue<T>(collection);

            this.pool = new List<Task>();
            for (int i = 0; i < size; i++)
            {
                // The tasks are created unstarted, so nothing runs before ExecuteAll.
                this.pool.Add(new Task(() =>
                {
                    while (this.HasWork())
                        this.DoWork();
                }));
            }
        }

        internal void ExecuteAll()
        {
            this.pool.ForEach(t => t.Start());
            // Calling ExecuteAll again throws, because a Task can be started only once. An
            // exception from the action ends its own task and surfaces as an AggregateException
            // here.
            Task.WaitAll(this.pool.ToArray());
        }

        private void DoWork()
        {
            T wi;

            lock (workQueue)
            {
                // The check is repeated under the lock because another task may take the last item
                // between the loop's HasWork call and this point.
                if (!HasWork()) return;
                wi = workQueue.Dequeue();
            }

            this.action.Invoke(wi);
        }

        private bool HasWork()
        {
            lock (this.workQueue)
            {
                return this.workQueue.Count > 0;
            }
        }
    }
}
