/*
 * Names the icon a custom message box shows, or none.
 */
namespace WPFControls
{
    public enum CustomMessageBoxImage
    {
        None,
        Information,
        Warning,
        Error,
        Question
    }
}
