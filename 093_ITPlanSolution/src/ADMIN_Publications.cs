/*
 * Builds the publication list shown in a presentation grid. It first looks up the folder record
 * named USER_PUBLICATIONS. It then reads a search mask, a date and a date search mode from the
 * presentation's context and queries documents under that folder, joined to the person who created
 * them. GetDateSearchMode turns the mode text into the comparison operator that OnGetData places
 * in the where clause. The result gets translated column headers before it is attached to the
 * presentation object, and any exception is recorded on the object's error state instead of being
 * rethrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Web;

namespace ITPlanSolution
{
  [AlfaClassAttribute("PresentationObjectHandler")]
    public class ADMIN_Publications : AlfaExecutable
    {
        private const string iDocumentClassName = "ALFA_IDOCUMENT";
        public ADMIN_Publications()
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql alfaSql = new AlfaSql("ALFA_IDOC_FOLDER", string.Empty);
                alfaSql.Where = "NAME = 'USER_PUBLICATIONS'";
                AlfaDataSet dataSet = this.Cntx.GetDataSet(alfaSql);
                if (AlfaDataSet.IsNullOrEmpty(dataSet))
                {
                    throw new AlfaSolutionException(SolTr.Translate("Publication folder was not found"));
                }
                // If several folders match the name, only the first returned row is used.
                AlfaReference iDocFolderReference = dataSet[0].Reference;
                // Once the folder is found, the old rows are cleared, so a failure in any later
                // step leaves the grid without data rather than showing stale results.
                anObject.DataSet = null;
                string searchString = this.Cntx.GetStrValue(anObject.ContextReference, "SearchMask").Trim();
                if (searchString != "")
                {
                    // The mask is first expanded with automatic wildcards and then passed through
                    // GetSqlString, because it ends up inside the quoted LIKE literal below.
                    searchString = this.Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchString);
                    searchString = AlfaSql.GetSqlString(searchString);
                }
                DateTime fromDate = this.Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                string dateSearchMode = GetDateSearchMode(anObject);

                alfaSql = new AlfaSql(iDocumentClassName, "ALFA_IDOCUMENT.NAME,Person.FirstName, Person.Name,Person.USER_NAME,ALFA_IDOCUMENT.CREATION_DATE,ALFA_IDOCUMENT.CATEGORY", "ALFA_IDOCUMENT.NAME,Person.FirstName, Person.Name,Person.USER_NAME,ALFA_IDOCUMENT.CREATION_DATE,ALFA_IDOCUMENT.CATEGORY");
                alfaSql.Join = "LEFTJOIN Person on Person.REFSTR = ALFA_IDOCUMENT.USER";
                if (searchString != "")
                {
                    alfaSql.Where = "ALFA_IDOCUMENT.NAME LIKE '" + searchString + "'";
                }
                // The date filter applies only when a date was entered (not DateTime.MinValue) and
                // the mode text was recognised.
                if (fromDate != DateTime.MinValue && !string.IsNullOrEmpty(dateSearchMode))
                {
                    // An exact date becomes a whole-day range. For example, 5 March 14:30 gives
                    // CREATION_DATE >= 5 March 00:00 and < 6 March 00:00, so the time of day
                    // entered is ignored.
                    if (dateSearchMode == " = ")
                    {
                        alfaSql.Where += " ALFA_IDOCUMENT.CREATION_DATE>=" + AlfaSql.GetDateTimeSql(fromDate.Date, this.Cntx.ModelSource.DatabaseDriver) +" ";
                        alfaSql.Where += "(AND ALFA_IDOCUMENT.CREATION_DATE<" + AlfaSql.GetDateTimeSql(fromDate.Date.AddDays(1), this.Cntx.ModelSource.DatabaseDriver)  +") ";
                    }
                    else
                    {
                        // Before and After compare directly against the date value with a strict <
                        // or >, so documents created exactly at that value are excluded.
                        alfaSql.Where += " ALFA_IDOCUMENT.CREATION_DATE" + dateSearchMode + AlfaSql.GetDateSql(fromDate, this.Cntx.ModelSource.DatabaseDriver) +" ";
                    }
                }

                // The conditions collected above are grouped with the folder restriction, so every
                // returned document must have the publication folder as a parent. With no mask and
                // no date, only the folder condition remains.
                alfaSql.Where = "(AND "+alfaSql.Where + " ALFA_IDOCUMENT.PARENT contains " + iDocFolderReference.ToSqlString() +")";
                dataSet = this.Cntx.GetDataSet(alfaSql);
                dataSet.Info = new AlfaDataSetInfo();
                // Column indexes are looked up by the qualified names used in the select list, so
                // renaming a selected column here also requires changing that string.
                dataSet.Info.CreateColInfo(SolTr.Translate("Publication Name"), dataSet.GetColIndex("ALFA_IDOCUMENT.NAME"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("First Name"), dataSet.GetColIndex("Person.FirstName"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("Name"), dataSet.GetColIndex("Person.Name"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("User Name"), dataSet.GetColIndex("Person.USER_NAME"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("Creation Date"), dataSet.GetColIndex("ALFA_IDOCUMENT.CREATION_DATE"), 40);
                dataSet.Info.CreateColInfo(SolTr.Translate("Publication Template Name"), dataSet.GetColIndex("ALFA_IDOCUMENT.CATEGORY"), 40);
                anObject.DataSet = dataSet;
                anObject.Control.ControlDef.CanPrint = false;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Matches the mode text without regard to case and returns the operator padded with
        /// spaces. OnGetData compares against " = " exactly. Empty or unknown text yields null,
        /// which turns the date filter off.
        /// </summary>
        string GetDateSearchMode(AlfaPresentationDataSet anObject)
        {
            string strValue = this.Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode");
            string result;
            if (string.Equals(strValue, "Creation Date Before", StringComparison.InvariantCultureIgnoreCase))
            {
                result = " < ";
            }
            else if (string.Equals(strValue, "Creation Date After", StringComparison.InvariantCultureIgnoreCase))
            {
                result = " > ";
            }
            else if (string.Equals(strValue, "Exact Creation Date", StringComparison.InvariantCultureIgnoreCase))
            {
                result = " = ";
            }
            else
            {
                result = null;
            }
            return result;
        }
    }
}
