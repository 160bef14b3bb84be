/*
 * Names where a custom view sits in a message box, if anywhere.
 */
namespace WPFControls
{
    public enum CustomMessageBoxCustomViewPosition
    {
        None,
        Top,
        TopInScroll,
        BottomInScroll,
        Bottom
    }
}
