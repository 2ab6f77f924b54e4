/*
 * Runs a batch of queued actions on a fixed set of background threads together with the thread
 * that calls Run. Enqueue fills two parallel lists, so index i of actions pairs with index i of
 * states. Run sets an event to wake the workers, and every thread claims indices through a
 * compare-exchange on nextIndex. Run then waits for all workers to report through readyCount
 * before it clears the lists. Workers alternate between two manual-reset events, so a worker that
 * has finished a batch blocks on the other event instead of rerunning the one that is still set.
 */
using Geometry;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Geometry
{
    public class ParallelWorkers
    {
        public const int MinWorkers = 1;

        private readonly int[] presetCounts = new int[]
		{
        1,
        3,
        4,
        5
		};

        private ManualResetEvent evenSignal;

        private ManualResetEvent oddSignal;

        /// <summary>
        /// The event that the next Run will set. It flips after each batch to match the
        /// even-then-odd order in which WorkerLoop waits.
        /// </summary>
        private ManualResetEvent currentSignal;

        private volatile List<Action<object>> actions = new List<Action<object>>();

        private Thread[] threads;

        private int nextIndex;

        /// <summary>
        /// Counts workers that have drained the queue for the current batch. Run zeroes it and
        /// spins until it equals threads.Length - 1.
        /// </summary>
        private int readyCount;

        internal int workerCount;

        private volatile List<object> states = new List<object>();

        private ParallelWorkers()
        {
        }
        internal static ParallelWorkers instance = null;

        private void SetWorkerCount(int count)
        {
            // This changes only the reported count; the thread array keeps the size StartThreads
            // gave it.
            this.workerCount = count;
        }

        public int GetWorkerCount()
        {
            return this.workerCount;
        }

        public static ParallelWorkers Instance()
        {
            ParallelWorkers.Initialize();
            return ParallelWorkers.instance;
        }

        internal static void Initialize()
        {
            if (ParallelWorkers.instance == null)
            {
                ParallelWorkers.instance = new ParallelWorkers();
                ParallelWorkers.instance.StartThreads();
            }
        }

        private void StartThreads()
        {
            ParallelWorkers.WorkerStarter starter = new ParallelWorkers.WorkerStarter();
            starter.owner = this;
            this.workerCount = Environment.ProcessorCount * 1;
            this.threads = new Thread[this.workerCount];
            this.evenSignal = new ManualResetEvent(false);
            this.oddSignal = new ManualResetEvent(false);
            this.currentSignal = this.evenSignal;
            starter.ready = new AutoResetEvent(false);
            // Slot 0 is never filled because the thread calling Run acts as that worker. With 8
            // processors the array has 8 slots and 7 background threads start.
            for (int i = 1; i < this.threads.Length; i++)
            {
                this.threads[i] = new Thread(new ThreadStart(starter.Run));
                this.threads[i].IsBackground = true;
                this.threads[i].Start();
                // Waits until each new thread has signalled before it starts the next one.
                starter.ready.WaitOne();
            }
        }

        public void Run()
        {
            this.nextIndex = 0;
            this.readyCount = 0;
            this.currentSignal.Set();
            this.ProcessQueue();
            while (this.readyCount < this.threads.Length - 1)
            {
                Thread.Sleep(0);
            }
            this.currentSignal.Reset();
            this.currentSignal = ((this.currentSignal == this.evenSignal) ? this.oddSignal : this.evenSignal);
            this.actions.Clear();
            this.states.Clear();
        }

        public void Enqueue(Action<object> action, object state)
        {
            this.actions.Add(action);
            this.states.Add(state);
        }

        private void WorkerLoop()
        {
            while (true)
            {
                Interlocked.Increment(ref this.readyCount);
                this.evenSignal.WaitOne();
                this.ProcessQueue();
                Interlocked.Increment(ref this.readyCount);
                this.oddSignal.WaitOne();
                this.ProcessQueue();
            }
        }

        private void ProcessQueue()
        {
            int count = this.actions.Count;
            while (this.nextIndex < count)
            {
                int index = this.nextIndex;
                // Only one thread's compare-exchange succeeds for a given index, so each action
                // runs once. For example, with three actions thread A moves nextIndex from 0 to 1
                // and runs action 0, while thread B, also holding 0, fails and retries with 1.
                if (index == Interlocked.CompareExchange(ref this.nextIndex, index + 1, index) && index < count)
                {
                    this.actions[index](this.states[index]);
                }
            }
        }

        private sealed class WorkerStarter
        {
            internal AutoResetEvent ready;

            internal ParallelWorkers owner;

            public WorkerStarter()
            {
            }

            internal void Run()
            {
                this.ready.Set();
                this.owner.WorkerLoop();
            }
        }
    }
}
