namespace ducmd
{
    /// <summary>
    /// Marks a ducmd command. The commands are registered under this type alone, and DuCmd picks
    /// each by its own interface, which has its own Run.
    /// </summary>
    interface ICommand
    {
    }
}
