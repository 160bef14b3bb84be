/*
 * Chooses whether a column width is set automatically or manually.
 */
namespace WFOReport.Model
{
    public enum WFOColumnWidthType
    {
        Auto,

        Manually
    }
}
