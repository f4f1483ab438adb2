/*
 * Publishes an event object; the class constraint limits events to reference types.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IEventPublisher
    {
        void Publish<T>(T eventObj)
            where T : class;
    }
}
