/*
 * Wraps the native GlobalVariable.dll through P/Invoke so the program can store and read shared
 * variables in two schemes: numbered slots addressed by index, and named variables to which the
 * library assigns per-type report numbers. Each Gv* static method forwards to one or more extern
 * functions. String results come back as ANSI pointers and are converted with
 * Marshal.PtrToStringAnsi. The named getters are given fixed error values (-9999 for numbers,
 * "GvErrorMessage" for strings), which the library hands back when a lookup fails.
 * SetStrategyPosition and GetStrategyPosition build on the named scheme: they store five values
 * under keys formed from a module prefix, then read them back and check each against those error
 * values. No managed state is kept; every value lives in the native library.
 */
using System;
using System.Runtime.InteropServices;


namespace FENBEREL
{
    public class UseGvData
    {
        /// <summary>
        /// 配置的GV 數量 :一般變數 索引值從 0 ~ 9999
        /// </summary>
        public const int INDEX_MAX_COUNT = 10000;
        /// <summary>
        /// Bound on the report numbers used for named booleans: GvGetBoolByName(string) scans
        /// numbers 0 to 2999, and GvGetBoolByName(int) rejects anything from 3000 up.
        /// </summary>
        public const int NAME_MAX_COUNT = 3000;
        /// <summary>
        /// Equals INDEX_MAX_COUNT - 1, the highest slot index allowed by the range in the comment
        /// above.
        /// </summary>
        public const int POSITION_INDEX = 9999;
        /// <summary>
        /// 設定變數值
        /// </summary>
        /// <param name="iLocation"></param>
        /// <param name="bVal"></param>
        /// <returns></returns>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetBoolean(int iLocation, bool bVal);

        /// <summary>
        /// Each index setter returns the library's int result, and the GvSet* wrappers below return
        /// it unchanged.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetInteger(int iLocation, int iVal);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetFloat(int iLocation, float fVal);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetDouble(int iLocation, double dValue);

        /// <summary>
        /// With the default P/Invoke character set, the managed string is marshalled to the library
        /// as an ANSI char pointer.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetString(int iLocation, string sVal);

        /// <summary>
        /// 取得變數值
        /// </summary>
        /// <param name="pEL"></param>
        /// <param name="iLocation"></param>
        /// <returns></returns>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GV_GetBoolean([In, Out]ref IEasyLanguageObject pEL, int iLocation);

        /// <summary>
        /// Unlike the named getters further down, the index getters are given no error value to
        /// return on failure.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_GetInteger(int iLocation);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GV_GetFloat(int iLocation);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern double GV_GetDouble(int iLocation);

        /// <summary>
        /// Declared as IntPtr rather than string, so the marshaller neither copies nor frees the
        /// native buffer as it would for a string return value; GvGetString does the conversion.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetString(int iLocation);

        /////////////////////////////////////////////////////////////////////////////
		//
		// Setting or resetting a named variable. If the variable does not exist then
		// it is created. The function returns the report number (index).
		//
        /////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 設定Name 命名模式
        /// </summary>
        /// <param name="sBoolVarName"></param>
        /// <param name="bVal"></param>
        /// <returns></returns>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetNamedBool(string sBoolVarName, bool bVal);

        /// <summary>
        /// Per the comment above, each named setter returns the variable's report number, which is
        /// the number the ...ByNum getters and the name lookups accept.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetNamedInt(string sIntVarName, int iVal);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetNamedFloat(string sFloatVarName, float fVal);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetNamedDouble(string sDoubleVarName, double dVal);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_SetNamedString(string sStringVarName, string sVal);

        /// <summary>
        /// 設定Name 模式的全部變數為初始值
        /// </summary>
        /// <returns></returns>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_ResetAllNmdBools();

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_ResetAllNmdInts();

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_ResetAllNmdFlts();

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_ResetAllNmdDbls();

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_ResetAllNmdStrs();

        //////////////////////////////////////////////////////////////////////////////
        // Retrieving a named variable. If the variable does not exist or is the wrong type,
        // then an error will still be returned.
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GV_GetNamedBool(ref IEasyLanguageObject pEL, string sBoolVarName);

        /// <summary>
        /// Same as GV_GetNamedBool, but the variable is addressed by its report number instead of
        /// its name.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool GV_GetNamedBoolByNum(ref IEasyLanguageObject pEL, int iBoolVarNum);

        /// <summary>
        /// iErrorCode is the value the library returns when the name is missing or has the wrong
        /// type; the wrappers always pass -9999.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_GetNamedInt(string sIntVarName, int iErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GV_GetNamedIntByNum(int iIntVarNum, int iErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GV_GetNamedFloat(string sFloatVarName, float fErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GV_GetNamedFltByNum(int iFloatVarNum, float fErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern double GV_GetNamedDouble(string sDoubleVarName, double dErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern double GV_GetNamedDblByNum(int iDblVarNum, double dErrorCode);

        /// <summary>
        /// On failure, the pointer returned refers to the sErrorCode text; the wrappers pass
        /// "GvErrorMessage", and GetStrategyPosition compares the result against that text.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetNamedString(string sStringVarName, string sErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetNamedStrByNum(int iStrVarNum, string sErrorCode);

        ////////////////////////////////////////////////////////////////////////
        //
        //	Retrieving names based on variable report numbers. Returns an empty string
        //	if the variable does not exist.
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetBoolNameByNum(int iBoolVarNum, string sErrorCode);

        /// <summary>
        /// All five name lookups share one shape: a report number for that type plus an error
        /// string, with the name returned as an ANSI pointer.
        /// </summary>
        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetIntNameByNum(int iIntVarNum, string sErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetFltNameByNum(int iFloatVarNum, string sErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetDblNameByNum(int iDblVarNum, string sErrorCode);

        [DllImport("GlobalVariable.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GV_GetStrNameByNum(int iStrVarNum, string sErrorCode);

         #region 系統實作使用
        /// <summary>
        /// The index goes to the library unchecked, whereas GvGetBool refuses indexes of
        /// INDEX_MAX_COUNT and above.
        /// </summary>
        public static int GvSetBool(int iIndex, bool bVal)
        {
           return GV_SetBoolean(iIndex, bVal);
        }

        public static int GvSetInt(int iIndex, int iVal)
        {
           return GV_SetInteger(iIndex, iVal);
        }

        public static int GvSetFloat(int iIndex, float fVal)
        {
            return GV_SetFloat(iIndex, fVal);
        }

        public static int GvSetDouble(int iIndex, double dVal)
        {
          return  GV_SetDouble(iIndex, dVal);
        }

        public static int GvSetString(int iIndex, string sVal)
        {
          return  GV_SetString(iIndex, sVal);
        }

        /// <summary>
        /// Returns false both for a stored false and for any failure, so callers cannot tell the
        /// two apart from the result.
        /// </summary>
        public static bool GvGetBool(int iIndex)
        {
            try
            {
                // Indexes of 10000 or more return false without calling the library; negative
                // indexes are not filtered here.
                if (iIndex >= INDEX_MAX_COUNT)
                {
                    return false; 
                }
                // The native call takes pEL by reference; it starts as null and whatever the
                // library leaves in it is discarded.
                IEasyLanguageObject pEL = null;
                bool bRet = GV_GetBoolean(ref pEL,iIndex);
                return bRet;
            }
            catch
            {
                return false;
            }
        }

        public static int GvGetInt(int iIndex)
        {
            return GV_GetInteger(iIndex);
        }

        public static float GvGetFloat(int iIndex)
        {
            return GV_GetFloat(iIndex);
        }

        public static double GvGetDouble(int iIndex)
        {
            return GV_GetDouble(iIndex);
        }
    
        public static string GvGetString(int iIndex)
        {            
            // Marshal.PtrToStringAnsi returns null when the pointer is IntPtr.Zero, so callers may
            // receive null here.
            return Marshal.PtrToStringAnsi(GV_GetString(iIndex));
        }

        public static int GvSetBoolByName(string strKey, bool bVal)
        {
            // Returns the report number from GV_SetNamedBool, which can be passed straight to
            // GvGetBoolByName(int).
            return GV_SetNamedBool(strKey, bVal);
        }

        public static int GvSetIntByName(string strKey, int iVal)
        {
            return GV_SetNamedInt(strKey, iVal);
        }

        public static int GvSetFloatByName(string strKey, float fVal)
        {
            return GV_SetNamedFloat(strKey, fVal);
        }

        public static int GvSetDoubleByName(string strKey, double dVal)
        {
            return GV_SetNamedDouble(strKey, dVal);
        }
       
        public static int GvSetStringByName(string strKey, string sVal)
        {
            return GV_SetNamedString(strKey, sVal);
        }

        /// <summary>
        /// The five GvResetAll*ByName wrappers each reset one type of named variable and pass back
        /// the library's int result.
        /// </summary>
        public static int GvResetAllBoolByName()
        {
            return GV_ResetAllNmdBools();
        }

        public static int GvResetAllIntByName()
        {
            return GV_ResetAllNmdInts();
        }

        public static int GvResetAllFloatByName()
        {
            return GV_ResetAllNmdFlts();
        }

        public static int GvResetAllDoubleByName()
        {
            return GV_ResetAllNmdDbls();
        }

        public static int GvResetAllStringByName()
        {
            return GV_ResetAllNmdStrs();
        }

        /// <summary>
        /// Resolves a name by scanning report numbers and calls the named getter only when a match
        /// exists, so an unknown name returns false without querying it.
        /// </summary>
        public static bool GvGetBoolByName(string strKey)
        {
            try
            {
                string sParamName = "";
                bool bExit = false;
                // The linear scan can make up to 3000 native calls. For example, if the name sits
                // at report number 5, it costs six name lookups and then one GV_GetNamedBool call.
                for (int i = 0; i < NAME_MAX_COUNT; i++)
                {
                    sParamName = Marshal.PtrToStringAnsi(GV_GetBoolNameByNum(i, "GvErrorMessage"));
                    // The == operator on strings is an ordinal, case-sensitive comparison, so
                    // "flag" does not match "Flag".
                    if (sParamName == strKey)
                    {
                        bExit = true;
                        break;
                    }
                }

                // bExit is set only when some report number below NAME_MAX_COUNT carries exactly
                // this name.
                if (bExit)
                {    
                    IEasyLanguageObject pEL = null;
                    bool bRet = GV_GetNamedBool(ref pEL, strKey);
                    return bRet;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a named boolean by report number. Numbers of 3000 and above, and any interop
        /// exception, yield false.
        /// </summary>
        public static bool GvGetBoolByName(int iIndex)
        { 
            try
            {
                if (iIndex >= NAME_MAX_COUNT )
                {
                    return false;
                }

                IEasyLanguageObject pEL = null;
                return GV_GetNamedBoolByNum(ref pEL, iIndex);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns -9999 when the name is missing or has the wrong type, so a stored value of -9999
        /// reads back the same as a failure. The numeric ByName overloads below follow the same
        /// rule.
        /// </summary>
        public static int GvGetIntByName(string strKey)
        {            
            return GV_GetNamedInt(strKey, -9999);
        }

        public static int GvGetIntByName(int iIndex)
        {
            return GV_GetNamedIntByNum(iIndex, -9999);
        }

        public static float GvGetFloatByName(string strKey)
        {
            return GV_GetNamedFloat(strKey, -9999f);
        }

        public static float GvGetFloatByName(int iIndex)
        {
            return GV_GetNamedFltByNum(iIndex, -9999f);
        }

        public static double GvGetDoubleByName(string strKey)
        {
            return GV_GetNamedDouble(strKey, -9999d);
        }

        public static double GvGetDoubleByName(int iIndex)
        {
            return GV_GetNamedDblByNum(iIndex, -9999d);
        }

        public static string GvGetStringByName(string strKey)
        {
            // Yields "GvErrorMessage" when the lookup fails, and null if the library returns a
            // null pointer.
            string str = Marshal.PtrToStringAnsi(GV_GetNamedString(strKey,"GvErrorMessage"));
            return str;
        }

        public static string GvGetStringByName(int iIndex)
        {           
            return Marshal.PtrToStringAnsi(GV_GetNamedStrByNum(iIndex, "GvErrorMessage"));
        }


        /// <summary>
        /// Maps a report number to the variable's name. The five KeyByName methods differ only in
        /// which variable type they search.
        /// </summary>
        public static string GvGetBoolKeyByName(int iIndex)
        {
            return Marshal.PtrToStringAnsi(GV_GetBoolNameByNum(iIndex, "GvErrorMessage"));
        }

        public static string GvGetIntKeyByName(int iIndex)
        {
            return Marshal.PtrToStringAnsi(GV_GetIntNameByNum(iIndex, "GvErrorMessage"));
        }

        public static string GvGetFloatKeyByName(int iIndex)
        {
            return Marshal.PtrToStringAnsi(GV_GetFltNameByNum(iIndex, "GvErrorMessage"));
        }

        public static string GvGetDoubleKeyByName(int iIndex)
        {
            return Marshal.PtrToStringAnsi(GV_GetDblNameByNum(iIndex, "GvErrorMessage"));
        }

        public static string GvGetStringKeyByName(int iIndex)
        {
            return Marshal.PtrToStringAnsi(GV_GetStrNameByNum(iIndex, "GvErrorMessage"));
        }


        /// <summary>
        /// 設定策略時交易明細需求用
        /// </summary>
        public static void SetStrategyPosition(string strModule, string strStrategy,
                                              double dStrikePrice, int iEntryOffset, int iExitOffset, int iPosition)
        {            
            // Writes five named variables under the module prefix. For example, strModule "M1"
            // writes M1_Strategy, M1_Price, M1_Entry, M1_Exit and M1_Position. The report numbers
            // returned by the setters are discarded.
            GvSetStringByName(strModule + "_Strategy", strStrategy);
                        
            GvSetDoubleByName(strModule + "_Price", dStrikePrice);            
            GvSetIntByName(strModule + "_Entry", iEntryOffset);
            GvSetIntByName(strModule + "_Exit", iExitOffset);
            GvSetIntByName(strModule + "_Position", iPosition);
        }

        /// <summary>
        /// 取得torrid 策略訊號
        /// </summary>
        public static bool GetStrategyPosition(string strModule, ref string strStrategy,
                                               ref double dStrikePrice, ref int iEntryOffset, ref int iExitOffset, ref int iPosition)
        {
            // Reads back the five keys written by SetStrategyPosition and returns true only when
            // none of them matches its error value.
            string strMsg = string.Empty;
            try
            {               
                // If the native string pointer is null, the ToString call throws and control moves
                // to the catch block below.
                strStrategy = GvGetStringByName(strModule + "_Strategy").ToString();
                
                dStrikePrice = GvGetDoubleByName(strModule + "_Price");
                iEntryOffset = GvGetIntByName(strModule + "_Entry");
                iExitOffset = GvGetIntByName(strModule + "_Exit");
                iPosition = GvGetIntByName(strModule + "_Position");

                // A single sentinel is enough to fail. For example, if M1_Position was never set,
                // iPosition reads -9999 and the method returns false, even though the other four
                // values are valid.
                if (strStrategy == "GvErrorMessage" ||
                    dStrikePrice == -9999d ||
                    iEntryOffset == -9999 ||
                    iExitOffset == -9999 ||
                    iPosition == -9999)
                {
                    strMsg = string.Format("GV資料 strStrategy【{0}】, dStrikePrice【{1}】, iEntryOffset【{2}】, iExitOffset【{3}】, iPosition【{4}】",
                                            strStrategy, dStrikePrice, iEntryOffset, iExitOffset, iPosition);      
     
                    // On this failure path, strStrategy is replaced by a diagnostic listing all
                    // five values read. The numeric outputs keep what was read, sentinels
                    // included.
                    strStrategy = strMsg; 
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // On an exception, the numeric outputs are zeroed and strStrategy carries the
                // exception message and stack trace instead of a strategy name.
                strStrategy = string.Format("GV 查詢 Exception{0},CallStack{1}", ex.Message, ex.StackTrace);
                dStrikePrice = 0;
                iEntryOffset = 0;
                iExitOffset = 0;
                iPosition = 0;
                return false;
            }
        }

 
        
        #endregion
    }

}
