/*
 * Three range kinds, 0 to 2; None is 0, the value a new field of this type holds.
 */
namespace ORWizard.ViewElements.MO
{
    public enum RangeType
    {
        None = 0,
        Runs = 1,
        OOS = 2
    }
}
