/*
 * Read-only provider name and date of a driver, with the date held as a string.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IDriverNode
    {
        string ProviderName { get; }

        string DriverDate { get; }
    }
}
