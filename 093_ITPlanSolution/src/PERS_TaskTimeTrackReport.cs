/*
 * Builds a two-level tree report of the hours booked on one task. A root row names the task and
 * its person, and each time-track entry adds a child row with date, hours and comment, in date
 * order. The entries come from a direct SQL query on the TIMETRACK table filtered by the base
 * reference. The finished set, with translated column captions, replaces the presentation's data.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// PERS_TaskTimeTrackReport class.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PERS_TaskTimeTrackReport : AlfaExecutable
    {
        public PERS_TaskTimeTrackReport()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an exception leaves no data behind.
                anObject.DataSet = null;
                AlfaReference aRef = anObject.BaseReference;
                //get time track entries for task
                string strSql = "SELECT TT.REFSTR REF, TT.A_DATE DD,TT.A_VALUE VAL,TT.DESCRIPTION DESCR FROM TIMETRACK TT\r\nWHERE TT.TASK = '{0}' ORDER BY DD";
                // The base reference is placed inside the quoted TASK filter.
                strSql = string.Format(strSql, aRef);
                AlfaDataSet aTimeDS = Cntx.ModelSource.GetDataSetSql(strSql);

                //go through the data set and set the values for the
                // report data set
                AlfaDataSet aReportDS = Cntx.CreateDataSet();
                aReportDS.AddColumn("Task", AlfaValueType.String, false);
                aReportDS.AddColumn("Date", AlfaValueType.String, false);
                aReportDS.AddColumn("Hours", AlfaValueType.Real, false);
                aReportDS.AddColumn("Comments", AlfaValueType.String, false);
                // The root row is added first; each later PutValue targets Count - 1, which is
                // always the row just added.
                AlfaDataSetRow aMotherRow = aReportDS.AddEmptyRow();
                //set the parent/Task name
                string strTName = Cntx.GetStrValue(aRef, "Name");
                AlfaReference aPersonRef = Cntx.GetRefValue(aRef, "Person");
                if (!aPersonRef.IsEmpty)
                {
                    // With a person set, the label becomes the task name, a dash, the translated
                    // word Person, a colon, and the person's Name and FirstName separated by a
                    // space.
                    strTName = strTName + " - " + SolTr.Translate("Person") + ":" + Cntx.GetStrValue(aPersonRef, "Name") + " " + Cntx.GetStrValue(aPersonRef, "FirstName");
                }
                aReportDS.PutValue(aReportDS.Count - 1, "Task", strTName);
                //start filling the report
                for (int i = 0; i < aTimeDS.Count; i++)
                {
                    AlfaDataSetRow aChildRow = aReportDS.AddEmptyRow();
                    // Attaching each entry row to the root row forms the single second tree level.
                    aMotherRow.AddRow(aChildRow);

                    // Dates are stored as long date strings, so the Date column holds text
                    // formatted by the current culture.
                    string dDateString = aTimeDS.GetDate(i, "DD").ToLongDateString();
                    aReportDS.PutValue(aReportDS.Count - 1, "Date", dDateString);
                    aReportDS.PutValue(aReportDS.Count - 1, "Hours", aTimeDS.GetReal(i, "VAL"));
                    aReportDS.PutValue(aReportDS.Count - 1, "Comments", aTimeDS.GetString(i, "DESCR"));
                }
                aMotherRow.IsExpanded = true;
                // The root is shown expanded, so the entries are visible at once.
                aReportDS.IsTree = true;


                //Set the column title.
                aReportDS.Info = new AlfaDataSetInfo();
                aReportDS.Info.TreeLevel = 2;
                aReportDS.Info.CreateColInfo(SolTr.Translate("Task"), aReportDS.GetColIndex("Task"));
                aReportDS.Info.CreateColInfo(SolTr.Translate("Date"), aReportDS.GetColIndex("Date"));
                aReportDS.Info.CreateColInfo(SolTr.Translate("Hours"), aReportDS.GetColIndex("Hours"));
                aReportDS.Info.CreateColInfo(SolTr.Translate("Comments"), aReportDS.GetColIndex("Comments"));


                anObject.DataSet = aReportDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
