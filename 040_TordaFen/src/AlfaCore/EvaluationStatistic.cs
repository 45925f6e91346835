/*
 * Accumulates timing figures for an evaluation run: five running totals (set lock, text parsing,
 * SQL execution, indicator read and write) that callers set through the properties, plus a table
 * holding the slowest time seen for each SQL text. ToString reports each total with its share of
 * their sum, and SqlHashInfo lists the per-SQL maxima. GetTimeString treats every value as
 * milliseconds. Clear resets both the totals and the table.
 */
using System;
using System.Collections;

using QuanoLix;

namespace AlfaCore
{
    public class EvaluationStatistic
    {
        /// <summary>
        /// Keys are SQL texts and values are boxed doubles holding the largest time passed to
        /// AddSqlTime for that text.
        /// </summary>
        private Hashtable sqlHash = new Hashtable();

        private double setLock;
        private double textParsing;
        private double sqlExecution;
        private double indicatorRead;
        private double indicatorWrite;

        public EvaluationStatistic() 
        {
        }

        public double SetLock { get { return setLock; } set { setLock = value; } }
        public double TextParsing { get { return textParsing; } set { textParsing = value; } }
        public double SqlExecution { get { return sqlExecution; } set { sqlExecution = value; } }
        public double IndicatorRead { get { return indicatorRead; } set { indicatorRead = value; } }
        public double IndicatorWrite { get { return indicatorWrite; } set { indicatorWrite = value; } }
        public Hashtable SqlHash { get { return sqlHash; } }

        public void          Clear() 
        {
                                        setLock = 0.0;
                                        textParsing = 0.0;
                                        sqlExecution = 0.0;
                                        indicatorRead = 0.0;
                                        indicatorWrite = 0.0;
                                        sqlHash.Clear();
        }
        public override string ToString()
        {
            // When all five totals are zero, each share below is 0/0, which is NaN and prints as
            // such.
            double totalTime = textParsing + sqlExecution + indicatorRead + indicatorWrite + setLock;

            return string.Format("Text Parsing: " + GetTimeString(textParsing) + " " + (100 * textParsing / totalTime).ToString("F2") + "%. SqlExecution: " + GetTimeString(sqlExecution) + " " + (100 * sqlExecution / totalTime).ToString("F2") + "%. IndicatorRead: " + GetTimeString(indicatorRead) + " " + (100 * indicatorRead / totalTime).ToString("F2") + "%. IndicatorWrite: " + GetTimeString(indicatorWrite) + " " + (100 * indicatorWrite / totalTime).ToString("F2") + "%. SetLock: " + GetTimeString(setLock) + " " + (100 * setLock / totalTime).ToString("F2") + "%.");

        }

        /// <summary>
        /// Splits milliseconds into hours, minutes, seconds and remaining milliseconds without zero
        /// padding; for example 3723500 gives s=3723 and ms=500, then m=62 and s=3, then h=1 and
        /// m=2, so "1:2:3:500". A fractional part stays on the milliseconds field.
        /// </summary>
        private string GetTimeString(double ms)
        {
            double s = Math.Floor(ms / 1000);
            ms -= s * 1000;
            double m = Math.Floor(s / 60);
            s -= m * 60;
            double h = Math.Floor(m / 60);
            m -= h * 60;
            return h + ":" + m + ":" + s + ":" + ms;
        }

        /// <summary>
        /// Keeps the maximum per SQL text, not a sum, so repeated calls with the same text only
        /// replace the stored value when the new time is larger.
        /// </summary>
        public void AddSqlTime(string anSql, double aTime)
        {

            object o = sqlHash[anSql];
            if (o == null)
            {
                sqlHash[anSql] = aTime;
            }
            else
            {

                double o1 = (double)o;
                if (aTime > o1)
                {
                    sqlHash[anSql] = aTime;
                }
            }

        }

        public string SqlHashInfo()
        {
            IDictionaryEnumerator iD = sqlHash.GetEnumerator();
            string res = "";
            while (iD.MoveNext())
            {
                string anSql = (string)iD.Key;
                double aTime = (double)iD.Value;
                // Entries appear in Hashtable enumeration order, which is neither insertion order
                // nor sorted by time.
                res += GetTimeString(aTime) + "\r\n" + anSql + "\r\n";
            }
            return res;
        }



    }
}
