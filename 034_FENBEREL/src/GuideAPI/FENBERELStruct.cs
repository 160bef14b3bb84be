/*
 * Declares the five value kinds GvType can label, and ArkOnChange, the callback shape that
 * receives one MdcCSApi.Mdcs_Quotation.
 */
namespace FENBEREL
{
    //////////////////////////////////////////////////////////////////////

    /// <summary>
    /// 值類型
    /// </summary>
    public enum GvType : int
    {
        /// <summary>
        /// No values are given, so numbering starts at 0 and Gv_string is 4.
        /// </summary>
        Gv_bool
        ,
        Gv_int
        ,
        Gv_float
        ,
        Gv_double
        ,
        Gv_string
    }

    //////////////////////////////////////////////////////////////////////

    public delegate void ArkOnChange(MdcCSApi.Mdcs_Quotation Quotation);

}
