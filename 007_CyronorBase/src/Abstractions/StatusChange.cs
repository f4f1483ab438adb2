/*
 * Stages reported during download and install, numbered in declared order from Begining at 0 to
 * Instalation at 12, which sits after Canceled at 11.
 */
namespace Cyronor.Base.Abstractions
{
    public enum StatusChange
    {
        Begining,
        EstablishingConnection,
        Connected,
        Download,
        FileSave,
        Extraction,
        Preinstalation,
        Upnpacking,
        Finish,
        FileSaveFailed,
        FileSaveComplited,
        Canceled,
        Instalation,
    }
}
