/*
 * Buffers timestamped text lines in memory between BeginWrite and EndWrite. It appends them to the
 * log file only when the span was slow: 100 ms or more from begin to end, or 300 ms or more from
 * the first captured tick time to end. Fast spans are discarded. An empty log path turns every
 * call into a no-op apart from updating LastMessage. Lines written with Write outside a span stay
 * queued and are written or dropped together with the next span.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace DataFeed {
    public class FindDelay {
        //抓log專用
        public string m_strLogPath;
        private enum ELOGSTATUS {
            ELS_BEG, ELS_END, ELS_KEEP
        }
        private Queue<string> m_strTexts;
        private DateTime m_BegTime;
        private DateTime m_EndTime;
        /// <summary>
        /// MinValue means no tick time has been captured since the last BeginWrite.
        /// </summary>
        private DateTime m_TickTime = DateTime.MinValue;
        private ELOGSTATUS m_Status = ELOGSTATUS.ELS_END;
        public string LastMessage;
        public FindDelay(string strLogPath) {
            m_BegTime = new DateTime(1, 1, 1, 1, 1, 1, 1);
            m_EndTime = new DateTime(1, 1, 1, 1, 1, 1, 1);
            m_strLogPath = strLogPath;
            m_strTexts = new Queue<string>();
        }
        public DateTime BeginWrite(string strText) {
            LastMessage = strText;

            // With logging off, the stored begin time is returned unchanged; before any span, that
            // is the placeholder set in the constructor.
            if (m_strLogPath == "") {
                return m_BegTime;
            }
            else {
                //寫log
                if (m_Status != ELOGSTATUS.ELS_END && m_strTexts.Count > 0) {
                    StreamWriter sw = new StreamWriter(m_strLogPath, true);
                    sw.WriteLine(" ");
                    sw.WriteLine(" ");
                    while (m_strTexts.Count != 0) {
                        string temp = m_strTexts.Dequeue();
                        sw.WriteLine(temp);
                    }
                    sw.Close();
                }
                //重新記時
                m_Status = ELOGSTATUS.ELS_BEG;
                m_BegTime = this.Write(strText);
                // Clearing the tick lets the next Write(DateTime, string) capture a fresh tick for
                // this span.
                m_TickTime = DateTime.MinValue;
                return m_BegTime;
            }
        }
        public DateTime Write(string strText) {
            LastMessage = strText;
            if (m_strLogPath == "") {
                return m_BegTime;
            }
            else {
                //記時
                DateTime now = new DateTime(1, 1, 1, 1, 1, 1, 1);
                now = DateTime.Now;
                // "hh" is a 12-hour clock with no AM/PM marker, so times 12 hours apart print
                // identically.
                string strIP = now.ToString("hh:mm:ss.fff ") + strText;
                m_strTexts.Enqueue(strIP);
                return now;
            }
        }
        public DateTime Write(DateTime TickTime, string strText) {
            LastMessage = strText;
            if (m_strLogPath == "") {
                return m_BegTime;
            }
            else {
                //記時
                DateTime now = new DateTime(1, 1, 1, 1, 1, 1, 1);
                now = DateTime.Now;
                string strIP = now.ToString("hh:mm:ss.fff ") + strText;
                m_strTexts.Enqueue(strIP);
                // Only the first tick time after BeginWrite is kept, so the delay is measured from
                // the earliest one.
                if (m_TickTime == DateTime.MinValue) {
                    m_TickTime = TickTime;
                }
                return now;
            }
        }
        public DateTime EndWrite(string strText) {
            LastMessage = strText;
            if (m_strLogPath == "") {
                return m_BegTime;
            }
            else {
                //判斷時間
                m_EndTime = this.Write(strText);
                // The duration is measured from the timestamp of the BeginWrite line to the
                // timestamp of this closing line.
                TimeSpan ts = m_EndTime - m_BegTime;
                TimeSpan tsDelay;
                if (m_TickTime != DateTime.MinValue) {
                    tsDelay = m_EndTime - m_TickTime;
                }
                else {
                    tsDelay = new TimeSpan(0, 0, 0, 0, 0);
                }
                // Example: begin at 0.900 s and end at 0.950 s is only 50 ms. A first tick at
                // 0.600 s makes the delay 350 ms, so the lines are still written.
                if (ts >= new TimeSpan(0, 0, 0, 0, 100) || tsDelay >= new TimeSpan(0, 0, 0, 0, 300)) {
                    StreamWriter sw = new StreamWriter(m_strLogPath, true);
                    sw.WriteLine(" ");
                    sw.WriteLine(" ");
                    while (m_strTexts.Count != 0) {
                        string temp = m_strTexts.Dequeue();
                        sw.WriteLine(temp);
                    }
                    sw.Close();
                }
                else {
                    m_strTexts.Clear();
                }
                // Marking the span ended keeps the next BeginWrite from flushing it as an
                // unfinished span.
                m_Status = ELOGSTATUS.ELS_END;
                return m_EndTime;
            }
        }
    }
}
