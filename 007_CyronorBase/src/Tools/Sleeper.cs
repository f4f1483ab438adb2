/*
 * Provides an awaitable delay by blocking a thread-pool thread for the given time and then
 * completing the task. Its result is always true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Base.Tools
{
    public class Sleeper : ISleeper
    {
        public Task<bool> Sleep(TimeSpan sleepTime)
        {
            var tcs = new TaskCompletionSource<bool>();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(timeout: sleepTime);
                tcs.SetResult(result: true);
            });

            return tcs.Task;
        }
    }
}
