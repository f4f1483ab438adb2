namespace DeskUpdate.UI.ViewModels.Config
{
    /// <summary>
    /// The intervals the settings dialog offers for the automatic update check.
    /// </summary>
    public enum UpdateInterval
    {
        Weekly,
        Monthly,
    }
}
