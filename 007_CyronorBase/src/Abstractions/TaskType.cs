/*
 * Kinds of task: download, install and unpack, each in a single and a plural form, plus a database
 * query.
 */
namespace Cyronor.Base.Abstractions
{
    public enum TaskType
    {
        DownloadPackage,
        DownloadPackages,
        InstallPackage,
        InstallPackages,
        UnpackPackage,
        UnpackPackages,
        QueryDatabase,
    }
}
