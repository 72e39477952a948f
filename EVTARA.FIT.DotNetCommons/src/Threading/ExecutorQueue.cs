using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
  /// <summary>
  /// This class provides static methods for queuing items to be processed in a pool of threads
  /// </summary>
  public static class ThreadPoolHelper
  {
    /// <summary>
    /// This method will add an Action to the thread pool.
    /// </summary>
    /// <param name="task">The Action to run on a background thread.</param>
    public static void Enqueue(Action task)
    {
      // Runs on a pool thread. A failure is handed to the thread marshaller and rethrown there as
      // ThreadException. With the WPF marshaller it surfaces on the dispatcher thread; with the
      // pass-through marshaller it is thrown synchronously on this pool thread.
      ThreadPool.QueueUserWorkItem(_ =>
      {
        try
        {
          task();
        }
        catch (Exception e)
        {
          ThreadMarshallerService.GetThreadMarshaller().
            InvokeAsync(new Action(() => { throw new ThreadException(e); }));
        }
      });
    }
  }

  /// <summary>
  /// This class provides a method to queue Actions on a background thread
  /// </summary>
  public class ThreadPoolQueue
  {
    /// <summary>
    /// _tasks doubles as the lock. While the flag is true a worker is queued or draining, so at
    /// most one worker runs and tasks execute one at a time in FIFO order.
    /// </summary>
    private readonly LinkedList<Action> _tasks = new LinkedList<Action>(); 
    private bool _tasksQueuedOrRunning;

    /// <summary>
    /// This event is raised when an exception occurs on a background thread.  If no event
    /// handlers are attached to this event, the exception will be rethrown
    /// </summary>
    public event EventHandler<ExceptionEventArgs> ExceptionThrown;

    /// <summary>
    /// This method queues a task and starts a background thread to process it if one is
    /// not already running.
    /// </summary>
    /// <param name="task">A task to be run on a background thread.</param>
    public void Enqueue(Action task)
    {
      lock (_tasks)
      {
        _tasks.AddLast(task);
        if (!_tasksQueuedOrRunning)
        {
          _tasksQueuedOrRunning = true;
          ThreadPool.QueueUserWorkItem(o => ThreadProc());
        }
      }
    }

    private void ThreadProc()
    {
      while (true)
      {
        Action task;
        lock (_tasks)
        {
          if (_tasks.Count == 0)
          {
            // Cleared under the same lock that Enqueue checks, so a task added after this point
            // starts a new worker rather than waiting unseen.
            _tasksQueuedOrRunning = false;
            break;
          }
          task = _tasks.First.Value;
          _tasks.RemoveFirst();
        }
        try
        {
          // Runs outside the lock so Enqueue, from a task or another thread, never blocks on a
          // running task.
          task();
        }
        catch (Exception exc)
        {
          Console.WriteLine(exc);
          // With no handler the exception escapes the pool thread, which by default ends the
          // process.
          if (ExceptionThrown != null)
            ExceptionThrown(this, new ExceptionEventArgs(exc));
          else
            throw;
        }
      }
    }
  }
}
