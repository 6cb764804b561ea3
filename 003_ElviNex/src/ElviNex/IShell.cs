namespace ElviNex
{
    /// <summary>
    /// Marks the view models that the shell is registered and shown as.
    /// </summary>
    public interface IShell
    {
    }
}
