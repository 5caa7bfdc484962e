/*
 * Runs a delegate on a newly started thread set to the single-threaded apartment and exposes its
 * outcome as a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenveVia.Common.Tools
{
    public static class TaskUtils
    {
        public static Task StartSTATask(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            // The delegate's result or exception completes the task. The thread is not a
            // background thread, so it keeps the process alive until the delegate returns.
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            // The apartment state must be set before Start, because it cannot change once the
            // thread runs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
    }
}
