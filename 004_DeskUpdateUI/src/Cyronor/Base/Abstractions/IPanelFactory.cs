namespace Cyronor.Base.Abstractions
{
    /// <summary>
    /// Marks a factory of panels and dialogs. It has no members: each factory has its own Create,
    /// and the main window finds a factory by its type.
    /// </summary>
    public interface IPanelFactory
    {
    }
}
