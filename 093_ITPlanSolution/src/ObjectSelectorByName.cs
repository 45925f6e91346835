/*
 * Builds a name-only search list for one class from the search text the user typed. The method
 * reads the text from the context and, when auto wildcards are on and the text has no asterisk,
 * wraps it in asterisks. It checks that the class and its Name attribute exist, then queries Name
 * with a LIKE filter and the solution's extra conditions. The result goes to the presentation
 * object with a one-column layout and a found-count caption. Any failure is reported in the error
 * state and the caption instead of being rethrown.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ObjectSelectorByName : StandardObjectSelector
    {
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ShowPreviewPopup = true;

                string s = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
                s = s.Trim();
                if (s != "")
                {
                    // wenn automatisch Wildcards verwendet werden, und noch nicht im suchtext enthalten ist, ergänzen
                    if (Cntx.ModelSource.SearchManager.AutoWildCard && s.IndexOf("*") == -1)
                    {
                        // Example: with auto wildcards on, "srv" becomes "*srv*". A text that
                        // already contains "*" is left alone, so the user controls the pattern.
                        s = "*" + s + "*";
                    }

                    //Anführungszeichen im Query escapen
                    s = AlfaSql.GetSqlString(s);
                }

                // Both checks run before any SQL is built, so a misconfigured selector shows a
                // translated message rather than a database error.
                AlfaClass cls = Cntx.ModelSource.FindClassByName(className);
                if (cls == null)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("Class {0} does not exist."), className));
                }
                if (cls.GetProperty("Name") == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist: ") + "Name");
                }

                AlfaSql sql = new AlfaSql(className, "Name", "Name");
                // -1 is assigned here, so the result count is not capped by this query.
                sql.MaxRecCount = -1;

                // With an empty search text no Where is set, so every object of the class is
                // listed.
                if (s != "")
                {
                    sql.Where = "Name like '" + s + "'";
                }

                //auch die zeitlichen Bedingungen anhängen
                CommonUtil.UpdateSolutionQuery(Cntx, sql);

                //Abfrage ausführen
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                // Only Name is selected, so one column is declared: width 100, at index 0.
                ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 100, true);

                anObject.DataSet = ds;
                anObject.MultiSelect = selInfo.MultiSelect;
                anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), ds.Count);
                if (ds.Count > 0 && ds.Count == sql.MaxRecCount)
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), sql.MaxRecCount);
                }
                // Rows for multi-configuration variants are stripped only when the feature is
                // active and the class has design info.
                if (Cntx.ModelSource.MultiConfigManager.Active && Cntx.HasClassDesignInfo(className))
                {
                    anObject.RemoveMultiConfigRowsFromDataSet();
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }

        }
    }
}
