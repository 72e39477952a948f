/*
 * Tests the queue types that process items on a worker thread. It covers ThreadProcQueue<T> with
 * both an action and a function processor, its NotStarted, Paused, Running and Terminated states,
 * and its ExceptionThrown event. It also covers the length limit, draining on the creating thread
 * and finding a queue from its thread with FromThread. A further check confirms that
 * ThreadPoolQueue runs tasks in order. WaitFor and Snapshot let the test poll lists that worker
 * lambdas fill under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using Xunit;

namespace EVTARAFIT.Tests.DotNetCommons
{
    public class ThreadingTests
    {
        /// <summary>
        /// Polls for up to 10 seconds and returns false on timeout, so an assertion fails instead
        /// of hanging the run; it is internal because UtilitiesTests reuses it.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }

        /// <summary>
        /// Copies the list under the lock the worker lambdas take, so the test never reads it in
        /// the middle of an Add.
        /// </summary>
        private static int[] Snapshot(List<int> list)
        {
            lock (list) return list.ToArray();
        }

        [Fact]
        public void WorkQueues_ThreadProcQueueStartPauseResumeFuncExceptionTerminate_ThreadPoolQueue()
        {
            var done = new List<int>();
            // Negative items throw, which exercises the ExceptionThrown path below.
            var q = new ThreadProcQueue<int>(i =>
            {
                if (i < 0) throw new InvalidOperationException("bad " + i);
                lock (done) done.Add(i);
            }, "worker");
            var errors = new List<string>();
            // Setting Handled marks the exception as dealt with; the test then expects the pump to
            // continue with later items.
            q.ExceptionThrown += (s, e) => { lock (errors) errors.Add(e.Exception.Message); e.Handled = true; };
            q.Enqueue(1);
            q.Enqueue(2);
            Assert.Equal(PauseableThreadState.NotStarted, q.State);
            // Before Start, pending items can be listed in enqueue order.
            Assert.Equal(new[] { 1, 2 }, q.GetUnprocessedItems());
            q.Start();
            Assert.True(WaitFor(() => Snapshot(done).Length == 2));

            q.Pause();
            Assert.Equal(PauseableThreadState.Paused, q.State);
            q.Enqueue(3);
            // Gives a worker that wrongly kept running time to process 3, so the next assertion
            // would catch it.
            Thread.Sleep(200);
            Assert.Equal(new[] { 1, 2 }, Snapshot(done));
            Assert.Equal(new[] { 3 }, q.GetUnprocessedItems());
            q.Resume();
            Assert.Equal(PauseableThreadState.Running, q.State);
            // While the queue runs, listing pending items throws; it worked when the queue was not
            // started and when it was paused.
            Assert.Throws<InvalidOperationException>(() => q.GetUnprocessedItems());

            // a throwing item is reported and the pump goes on to the next one
            q.Enqueue(-1);
            q.Enqueue(4);
            Assert.True(WaitFor(() => Snapshot(done).Length == 4));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Snapshot(done));
            Assert.Equal(new[] { "bad -1" }, errors);

            // Terminate returns true once the thread ends within the timeout; Enqueue afterwards
            // does not throw, but the item is never processed.
            Assert.True(q.Terminate(5000));
            Assert.Equal(PauseableThreadState.Terminated, q.State);
            q.Enqueue(5);
            Thread.Sleep(100);
            Assert.Equal(4, Snapshot(done).Length);

            // function form: the item stays at the head until the function returns true
            var attempts = new List<int>();
            var fq = new ThreadProcQueue<int>(i =>
            {
                lock (attempts) attempts.Add(i);
                // Returns false for 7 until three attempts at 7 are recorded, so the trace is 7,
                // 7, 7, then 8.
                return i != 7 || Snapshot(attempts).Count(a => a == 7) >= 3;
            });
            fq.Enqueue(7);
            fq.Enqueue(8);
            fq.Start();
            Assert.True(WaitFor(() => Snapshot(attempts).Contains(8)));
            Assert.Equal(new[] { 7, 7, 7, 8 }, Snapshot(attempts));
            Assert.True(fq.WaitForQueueEmpty(5000));
            Assert.True(fq.Terminate(5000));

            // function form: a handled exception moves on to the next item
            var tried = new List<int>();
            var tq = new ThreadProcQueue<int>(i =>
            {
                lock (tried) tried.Add(i);
                if (i == 1) throw new InvalidOperationException();
                return true;
            });
            // Unlike a false return, a handled exception is not retried, so 1 appears only once in
            // the trace.
            tq.ExceptionThrown += (s, e) => e.Handled = true;
            tq.Enqueue(1);
            tq.Enqueue(2);
            tq.Start();
            Assert.True(tq.WaitForQueueEmpty(5000));
            Assert.Equal(new[] { 1, 2 }, Snapshot(tried));
            Assert.True(tq.Terminate(5000));

            // ThreadPoolQueue: one task at a time, in order; exceptions go to the event
            var pool = new ThreadPoolQueue();
            var order = new List<int>();
            var poolErrors = new List<Exception>();
            pool.ExceptionThrown += (s, e) => { lock (poolErrors) poolErrors.Add(e.Exception); };
            for (int i = 0; i < 20; i++)
            {
                // Copies the loop variable so each closure captures its own value.
                int n = i;
                pool.Enqueue(() => { if (n == 10) throw new ArgumentException(); lock (order) order.Add(n); });
            }
            // Only 19 entries, because task 10 throws before it adds its number.
            Assert.True(WaitFor(() => Snapshot(order).Length == 19));
            Assert.Equal(Enumerable.Range(0, 20).Where(i => i != 10), Snapshot(order));
            Assert.IsType<ArgumentException>(Assert.Single(poolErrors));
        }

        [Fact]
        public void ThreadProcQueue_LengthLimitDropsOldest_ThreadChecks_RunOnCurrentThreadStopsOnTerminate()
        {
            var q = new ThreadProcQueue<string>(s => { });
            foreach (var s in new[] { "a", "b", "c", "d", "e" })
                q.Enqueue(s);
            // Lowering the limit below the current count drops the oldest items: five items with a
            // limit of 3 leave c, d, e, and enqueuing f then drops c.
            q.LengthLimit = 3;
            Assert.Equal(new[] { "c", "d", "e" }, q.GetUnprocessedItems());
            q.Enqueue("f");
            Assert.Equal(new[] { "d", "e", "f" }, q.GetUnprocessedItems());
            Assert.Throws<ArgumentException>(() => q.LengthLimit = 0);

            // This queue was built without the third constructor argument set to true, and
            // RunOnCurrentThread is expected to throw for it.
            Assert.Throws<InvalidOperationException>(() => q.RunOnCurrentThread());
            Assert.Throws<InvalidOperationException>(() => ThreadProcQueue.ProcessRemainingItems());

            // a queue run on the current thread drains there and stops when terminated from an item
            var seen = new List<string>();
            // Declared first so the lambda can refer to the queue it is being assigned to.
            ThreadProcQueue<string> local = null;
            local = new ThreadProcQueue<string>(s =>
            {
                seen.Add(s + (local.IsCurrentThread() ? "@here" : "@other"));
                // Terminating from inside an item ends the drain, so "never" is not processed.
                if (s == "stop") local.Terminate();
            }, null, true);
            local.Enqueue("x");
            local.Enqueue("stop");
            local.Enqueue("never");
            local.RunOnCurrentThread();
            Assert.Equal(new[] { "x@here", "stop@here" }, seen);
            Assert.True(local.Terminated);
        }

        [Fact]
        public void ThreadProcQueue_QueuesMadeOnManyThreadsAtOnce_EachFoundFromItsThread()
        {
            int missed = 0;
            // Four workers each start 1000 short-lived threads one after another, so up to four
            // queues are being created at once. A missed count above zero means FromThread
            // returned another queue or construction threw.
            var workers = Enumerable.Range(0, 4).Select(_ => new Thread(() =>
            {
                for (int n = 0; n < 1000; n++)
                {
                    var t = new Thread(() =>
                    {
                        try
                        {
                            var q = new ThreadProcQueue<int>(i => { }, null, true);
                            if (ThreadProcQueue.FromThread(Thread.CurrentThread) != q)
                                Interlocked.Increment(ref missed);
                        }
                        catch (Exception)
                        {
                            Interlocked.Increment(ref missed);
                        }
                    });
                    t.Start();
                    t.Join();
                }
            })).ToList();
            workers.ForEach(w => w.Start());
            workers.ForEach(w => w.Join());
            Assert.Equal(0, missed);
        }
    }
}
