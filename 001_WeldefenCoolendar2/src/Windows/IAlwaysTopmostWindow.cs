namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// Marks a window (notices) that WindowManager keeps above other windows whatever the user's
    /// Topmost setting is.
    /// </summary>
    public interface IAlwaysTopmostWindow
    {
    }
}
