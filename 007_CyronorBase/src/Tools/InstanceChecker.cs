/*
 * Prevents a second running copy by creating a named global mutex on the first call and keeping it
 * in a static field. Later calls in the same process return early, and the lock makes concurrent
 * first calls create it only once.
 */
using System.Threading;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public class InstanceChecker : IInstanceChecker
    {
        private static readonly object LockObj = new object();
        private static Mutex _mutex;

        public void EnsureSingleInstance()
        {
            lock (LockObj)
            {
                if (_mutex != null) {
                    return;
                }

                var mutex = new Mutex(false, "Global\\{7792B04F-A36F-4faa-99F5-F3082F7AC5FA}", out var createdNew);
                if (createdNew) {
                    _mutex = mutex;
                }
                else {
                    // The name already existed, so another process, in any session because of the
                    // Global prefix, holds it.
                    throw ErrorCodes.MultipleInstances();
                }
            }
        }
    }
}
