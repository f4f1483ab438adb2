/*
 * Creates root progress trackers that share the event publisher given to the constructor. Each
 * call returns a new object with a fresh id and a total step count of 0.
 */
namespace Cyronor.Base.Abstractions
{
    public class AsyncProgressFactory : IAsyncProgressFactory
    {
        private readonly IEventPublisher _eventPublisher;
        private readonly object _lockObj = new object();

        public AsyncProgressFactory(IEventPublisher eventPublisher)
        {
            _eventPublisher = eventPublisher;
        }

        public IAsyncProgressObject CreateAsyncProgresssObject(TaskType type)
        {
            // The lock serialises creation calls, and it guards nothing beyond this one
            // construction.
            lock (_lockObj)
            {
                return new AsyncProgressObject(_eventPublisher, type, 0);
            }
        }
    }
}
