/*
 * Whether a data source is reached remotely or locally; Remote is the zero default.
 */
namespace Cyronor.Base.Abstractions
{
    public enum DataAccessType
    {
        Remote = 0,
        Local = 1,
    }
}
