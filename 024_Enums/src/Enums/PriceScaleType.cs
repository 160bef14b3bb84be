/*
 * Defines price scale choices as consecutive integer enum values.
 */
namespace CustomResolutionsTestingTools.Enums
{
    public enum PriceScaleType
    {
        /// <summary>
        /// Counting up from zero, ps_d100000000 is 26, and inserting a member shifts every later
        /// value.
        /// </summary>
        ps_10000 = 0,
        ps_1000,
        ps_100,
        ps_10,
        ps_1,
        ps_d2,
        ps_d4,
        ps_d8,
        ps_d10,
        ps_d16,
        ps_d32,
        ps_d64,
        ps_d100,
        ps_d1000,
        ps_d10000,
        ps_d100000,
        ps_d128,
        ps_d256,
        ps_z01d32,
        ps_z025d10,
        ps_z025d32,
        ps_z01d64,
        ps_d1000000,
        ps_z05d32,
        ps_z05d64,
        ps_d10000000,
        ps_d100000000,
    }
}
