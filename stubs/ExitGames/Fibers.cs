// Stand-in for the ExitGames concurrency library (fibers), which no registry serves: only the
// members that the client and the server call, written from those callers.
using System;
using System.Collections.Generic;
using System.Threading;
using ExitGames.Concurrency.Core;

namespace ExitGames.Concurrency.Core
{
    /// <summary>
    /// Something that queues actions to run later.
    /// </summary>
    public interface IExecutionContext
    {
        void Enqueue(Action action);
    }
}

namespace ExitGames.Concurrency.Fibers
{
    /// <summary>
    /// An execution queue whose actions run one at a time, in queue order, once started.
    /// </summary>
    public interface IFiber : IExecutionContext
    {
        void Start();
    }

    /// <summary>
    /// A fiber whose actions run on the thread pool.
    /// </summary>
    public class PoolFiber : IFiber
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool started;
        private bool running;

        public void Start()
        {
            lock (this.queue)
            {
                this.started = true;
                this.Schedule();
            }
        }

        public void Enqueue(Action action)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(action);
                this.Schedule();
            }
        }

        // Called under the lock: starts one pool work item unless one is already draining the queue.
        private void Schedule()
        {
            if (this.started && !this.running && this.queue.Count > 0)
            {
                this.running = true;
                ThreadPool.QueueUserWorkItem(_ => this.Run());
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        this.running = false;
                        return;
                    }

                    action = this.queue.Dequeue();
                }

                action();
            }
        }
    }
}
