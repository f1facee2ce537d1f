using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Syvetix.GSUtils;

namespace GOSyncUtils
{
    /// <summary>
    /// A fixed number of threads that run queued work items: each item is a delegate of one argument (the key is
    /// the argument). An item that throws is logged and the others go on. HasMoreWork stays true until every item
    /// queued has finished running.
    /// </summary>
    public class GOThreadPool : IDisposable
    {
        private readonly Queue<KeyValuePair<object, Delegate>> queue = new Queue<KeyValuePair<object, Delegate>>();
        private int unfinished;
        private bool disposed;

        public GOThreadPool(int threadCount)
        {
            for (int i = 0; i < threadCount; i++)
                new Thread(Work) { IsBackground = true }.Start();
        }

        public void QueueWorkItem(KeyValuePair<object, Delegate> workItem)
        {
            lock (queue)
            {
                unfinished++;
                queue.Enqueue(workItem);
                Monitor.Pulse(queue);
            }
        }

        public bool HasMoreWork()
        {
            return Volatile.Read(ref unfinished) > 0;
        }

        private void Work()
        {
            while (true)
            {
                KeyValuePair<object, Delegate> workItem;
                lock (queue)
                {
                    while (queue.Count == 0 && !disposed)
                        Monitor.Wait(queue);
                    if (queue.Count == 0)
                        return;
                    workItem = queue.Dequeue();
                }
                try
                {
                    workItem.Value.DynamicInvoke(workItem.Key);
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Exception in a GO sync work item", ex is TargetInvocationException ? ex.InnerException : ex);
                }
                lock (queue)
                    unfinished--;
            }
        }

        /// <summary>The threads end once the queue is empty.</summary>
        public void Dispose()
        {
            lock (queue)
            {
                disposed = true;
                Monitor.PulseAll(queue);
            }
        }
    }
}
