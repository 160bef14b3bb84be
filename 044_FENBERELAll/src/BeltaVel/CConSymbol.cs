/*
 * Rewrites a short symbol into today's contract code, using text files chosen by the local date.
 * SetPath must run before GetNowMonSymbol. For each of five groups, it loads today's line from a
 * yearly file and records which group each listed symbol belongs to. GetNowMonSymbol then finds
 * the symbol's group, splits that group's line on '|' and splices the chosen field into the
 * symbol. Load failures go to ErrorMessage instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

namespace Fenvivia
{   
    public class CConSmybol
    {
        /// <summary>
        /// One '|'-separated line per group, taken for today's date; the slot stays null when that
        /// group's file or line could not be read.
        /// </summary>
        string[] m_strConMon;
        /// <summary>
        /// Maps each line of FO_i.txt to its group number i, from 0 to 4.
        /// </summary>
        Dictionary<string, int> m_DiSymFile;
        
        public CConSmybol()
        {
            m_strConMon = new string[5];
            m_DiSymFile = new Dictionary<string, int>();
            ErrorMessage = "";
        }

        private void SetConFile(string strDirPath)
        {
            SYSTEMTIME stm;
            stm = new SYSTEMTIME();
            CSysTime.GetLocalTime(ref stm);

            string strCodeYear = string.Format("{0}", stm.wYear);

            for (int i = 0; i < 5; ++i)
            {
                try
                {
                    string strfile = strDirPath + "\\FO" + strCodeYear + "_" + i + ".txt";

                    string[] allLines = System.IO.File.ReadAllLines(strfile);

                    // Each file reserves 31 lines per month, so March 5 gives (3-1)*31+5-1 = 66,
                    // the 67th line.
                    int iIndex = (stm.wMonth - 1) * 31 + stm.wDay - 1;

                    m_strConMon[i] = allLines[iIndex];
                }
                catch (Exception ex)
                {
                    // Only the latest message is kept, and the loop goes on with the next group.
                    ErrorMessage = "SetConFile : " + ex.Message;
                }

            }

        }
        private void SetSymFile(string strDirPath)
        {
            for (int i = 0; i < 5; ++i)
            {
                string strFile = strDirPath + "\\FO_" + i + ".txt";
                try
                {
                    string[] allLines = System.IO.File.ReadAllLines(strFile);
                    foreach (string index in allLines)
                    {
                        // A repeated line makes Add throw, which ends the reading of the rest of
                        // this file.
                        m_DiSymFile.Add(index, i);
                    }

                }
                catch (Exception ex)
                {
                    ErrorMessage = "SetSymbol : " + ex.Message;
                }

            }
        }
        public void SetPath(string strPath)
        {
            SetConFile(strPath);
            SetSymFile(strPath);
        }

        public string GetNowMonSymbol(string strSymbol)
        {
            // Accepts exactly four characters, or longer input with an underscore at position 4
            // that starts a suffix.
            if ( (strSymbol.Length < 4) || ((strSymbol.Length != 4) && (strSymbol[4] != '_')) )
            {
                return strSymbol;
            }

            int num;

            string strSym = strSymbol.Substring(0, 3);
            string strConIndex = strSymbol.Substring(3, 1);
            string strSymEnd = strSymbol.Substring(4, strSymbol.Length - 4);


            bool bRet = m_DiSymFile.TryGetValue(strSym, out num);
            if (bRet == false || m_strConMon[num] == null)
            {
                return strSymbol;
            }
            string[] vItem = m_strConMon[num].Split('|');

            int iConIndex;
            if (!int.TryParse(strConIndex, out iConIndex) || iConIndex < 0 || iConIndex >= vItem.Length)
            {
                return strSymbol;
            }
            string strCode = vItem[iConIndex];
            //如果是空的等於沒有這個商品
            if ( "  " == strCode)
            {
                return strSymbol;
            }

            // For example, "ABC1_X" with today's line "A1|B2|C3" picks field 1 and returns
            // "ABCB2_X".
            string strSymbolName = strSym + strCode + strSymEnd;
            return strSymbolName;
        }

        /// <summary>
        /// Holds only the most recent load failure; it stays empty when every load succeeds.
        /// </summary>
        public string ErrorMessage { get; private set; }
    }

}
