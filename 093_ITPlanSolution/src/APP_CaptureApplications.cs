/*
 * Lists applications for the subject in the context field Authorization and adds the
 * PreviousVersion and NextVersion columns to the configured ones. The query depends on the class
 * of that reference. A Person matches on ResponsibleUser and a UserGroup on ResponsibleUserGroups.
 * When the class id is 0, the current user is used, and the applications come from Deputy rows
 * naming that user. Every application query applies the user's mandate mask. The chosen result
 * then has its stereotypes translated, gets header info including the extra columns, and gets
 * categories for interim operations.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class APP_CaptureApplications : APP_UserApplications
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = null;
            // The definition is read before the Authorization check, so the column and sort
            // settings used below are already loaded.
            ReadDefinition(anObject);
            var userRef = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
            if (userRef.IsEmpty) { return; }

            AlfaDataSet resultDS = null;

            // The configured columns are extended with the two version columns, which later get
            // their own column info.
            var sColumns = new AlfaStrArray(vx.GetDataSetColumns(), ',');
            var sInfoColumns = new AlfaStrArray("PreviousVersion,NextVersion", ',');
            sColumns.Adjoin(sInfoColumns);

            if (userRef.ClassId == Cntx.GetClassId("Person"))
            {
                var appSQL = new AlfaSql("Application", sColumns.ToCommaString(), vx.SortProps)
                {
                    Where = "ResponsibleUser Contains '" + userRef + "'",
                    Mandates = Cntx.UserMandateMask
                };
                resultDS = Cntx.GetDataSet(appSQL);
            }

            // Here userRef is replaced by the current user's reference, and that reference is the
            // one checked by the UserGroup test below.
            if (userRef.ClassId == 0)
            {
                userRef = Cntx.GetCurrentUser().Reference;

                var deputySql = new AlfaSql("Deputy", "Object")
                {
                    Where = "(AND Object TypeOf '" + Cntx.GetClassId("Application") + "' Deputy Contains '" + userRef + "')"
                };
                // Deputy rows give the applications only by reference, so the references are
                // deduplicated and loaded by reference in a second query.
                resultDS = Cntx.GetDataSet(deputySql);
                var refArray = resultDS.GetColumnRefArray("Object");
                refArray.RemoveDuplications();
                if (refArray.Count == 0)
                {
                    return;
                }

                var appSql = new AlfaSelectSql("Application", refArray, sColumns.ToCommaString(), vx.SortProps)
                {
                    Mandates = Cntx.UserMandateMask
                };
                resultDS = Cntx.GetDataSet(appSql);
            }

            if (userRef.ClassId == Cntx.GetClassId("UserGroup"))
            {
                var appGroupSql = new AlfaSql("Application", sColumns.ToCommaString(), vx.SortProps)
                {
                    Where = "ResponsibleUserGroups Contains '" + userRef + "'",
                    Mandates = Cntx.UserMandateMask
                };
                resultDS = Cntx.GetDataSet(appGroupSql);
            }
            CommonUtil.TranslateStereotype(Cntx, resultDS);

            vx.CreateDataSetInfo(resultDS, sInfoColumns);

            ICTObjectVersionManager.SetCategoryForInterimOperations(resultDS);

            anObject.DataSet = resultDS;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc);
        }
    }
}
