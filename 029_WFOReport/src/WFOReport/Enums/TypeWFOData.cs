/*
 * Lists kinds of data: the IS and OOS begin and end dates, IS, OOS, single input and all inputs.
 * The enum is hidden from COM.
 */
using System.Runtime.InteropServices;

namespace WFOReport.Enums
{
    [ComVisible(false)]
    public enum TypeWFOData
    {
        None,

        DateISBegin,

        DateISEnd,

        DateOOSBegin,

        DateOOSEnd,

        IS,

        OOS,

        SingleInput,

        Allinputs
    }
}
