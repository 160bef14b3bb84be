/*
 * Declares the two outcomes a text edit can end with.
 */
namespace CustomResolutionsManager.View
{
    public enum TextEditResult
    {
        OK,
        Cancel
    }
}
