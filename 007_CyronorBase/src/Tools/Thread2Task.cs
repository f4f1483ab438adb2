/*
 * Runs a delegate on a new dedicated thread and exposes its outcome as a Task through a
 * TaskCompletionSource. Delegates that return nothing complete with the Unit value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Tools
{
    public static class Thread2Task
    {
        public static Task<T> AsTask<T>(this Func<T> action)
        {
            // The token comes from a fresh source that nothing cancels, so this token never
            // signals.
            return AsTask<T>(_ => action.Invoke(), new CancellationTokenSource().Token);
        }

        public static Task<Unit> AsTask(this Action action)
        {
            return AsTask(() =>
            {
                action.Invoke();
                return Unit.Value;
            });
        }

        public static Task<T> AsTask<T>(this Func<CancellationToken, T> action, CancellationToken ct)
        {
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

            // Each call starts its own foreground thread, which keeps the process alive until the
            // delegate returns.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                WorkerThread(action, tcs, ct);
            });

            t.Start();

            return tcs.Task;
        }

        public static Task<Unit> AsTask(this Action<CancellationToken> action, CancellationToken ct)
        {
            // The caller's token is captured and handed to the delegate, while the worker gets a
            // token that never signals.
            return AsTask(() =>
            {
                action.Invoke(ct);
                return Unit.Value;
            });
        }

        private static void WorkerThread<T>(Func<CancellationToken, T> action, TaskCompletionSource<T> tcs, CancellationToken ct)
        {
            try
            {
                // A delegate throwing OperationCanceledException leaves the task Canceled; any
                // other exception leaves it Faulted with that exception.
                tcs.SetResult(action.Invoke(ct));
            }
            catch (OperationCanceledException)
            {
                tcs.SetCanceled();
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        }
    }
}
