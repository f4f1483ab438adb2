namespace DeskUpdate.UI.ViewModels.TermsOfService
{
    /// <summary>
    /// Which terms the dialog asks the user to accept.
    /// </summary>
    public enum TermsOfServiceType
    {
        License,
        Logging,
    }
}
