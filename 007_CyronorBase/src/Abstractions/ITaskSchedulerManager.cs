/*
 * Writes, restores and reads the automatic update check interval; updateFlag defaults to true.
 */
namespace Cyronor.Base.Abstractions
{
    public interface ITaskSchedulerManager
    {
        void Write(AutoUpdateCheckInterval autoUpdateCheckInterval, bool updateFlag = true);

        void Restore();

        AutoUpdateCheckInterval Read();
    }
}
