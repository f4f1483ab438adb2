/*
 * Creates a root progress tracker for a given task type.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IAsyncProgressFactory
    {
        IAsyncProgressObject CreateAsyncProgresssObject(TaskType type);
    }
}
