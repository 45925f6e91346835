/*
 * Searches document records by path or name, using the SearchString stored on the context object,
 * and shows path, name and change date. The text is trimmed and given automatic wildcards,
 * matching rows are fetched, and each path is shortened for display before column captions are
 * attached.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using GP = PrideRen;


namespace ITPlanSolution
{

    /// <summary>
    /// Summary description for IDOC_DataSet.
    /// </summary>
    /// 
    [AlfaClass("PresentationObjectHandler")]
    public class IDOC_DataSet : AlfaExecutable
    {
        #region Construction
        public IDOC_DataSet()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// handler for the event OnGetData of the PresentationDataSet IDOC_DataSet
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                string text = Cntx.GetStrValue(anObject.ContextReference, "SearchString");

                text = text.Trim();

                text = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(text);

                AlfaSql sql = new AlfaSql("ALFA_IDOCUMENT", "PATH,NAME,CHANGE_DATE", "NAME,PATH,CHANGE_DATE");

                // When the text is empty, no Where is set and every document row is returned;
                // otherwise the text goes through AlfaSql.GetSqlString before it is placed in both
                // quoted patterns.
                if (text != "")
                    sql.Where = "(OR PATH like '" + AlfaSql.GetSqlString(text) + "' NAME like '" + AlfaSql.GetSqlString(text) + "')";

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // No rows leaves DataSet null rather than empty.
                if (ds.Count == 0)
                    return;

                for (int i = 0; i < ds.Count; i++)
                {
                    string path = ds.GetString(i, "PATH");

                    // Strips the IDOC:\ prefix and then the trailing \name, so a path
                    // IDOC:\A\B\f.txt with name f.txt is shown as A\B.
                    path = path.Replace("IDOC:\\", "");

                    string fname = ds.GetString(i, "NAME");

                    path = path.Replace("\\" + fname, "");

                    ds.PutValue(i, "PATH", path);
                }

                // Column captions are set explicitly for the three columns, replacing any info on
                // the fetched set.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo("Path", ds.GetColIndex("PATH"));
                ds.Info.CreateColInfo("Name", ds.GetColIndex("NAME"));
                ds.Info.CreateColInfo("Date of Change", ds.GetColIndex("CHANGE_DATE"));

                anObject.DataSet = ds;
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion
    }
}
