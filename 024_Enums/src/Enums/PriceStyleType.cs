/*
 * Lists four price style choices with implicit values from zero through three.
 */
namespace CustomResolutionsTestingTools.Enums
{
    public enum PriceStyleType
    {
        Sinus,
        PriceUp,
        Saw,
        Random
    }
}
