/*
 * Runs async work one item at a time. A single-slot semaphore makes each Enqueue wait until the
 * previous generator's task finishes, and finally releases the slot even if that task throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValdaNex
{
    public class TaskQueue
    {
        SemaphoreSlim semaphore;

        public TaskQueue()
        {
            semaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// The generator is called only after the slot is taken.
        /// </summary>
        public async Task<T> Enqueue<T>(Func<Task<T>> taskGenerator)
        {
            await semaphore.WaitAsync();
            try
            {
                return await taskGenerator();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task Enqueue(Func<Task> taskGenerator)
        {
            await semaphore.WaitAsync();
            try
            {
                await taskGenerator();
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
