/*
 * Lists components tied to the Authorization reference of the context object. If that reference is
 * a Person, the list holds components where the Person is a responsible user. If it is a
 * UserGroup, it holds components where the group is a responsible group. If its class id is 0, it
 * holds components where the current user is a deputy. The result gets column info, translated
 * stereotypes and a category for interim operations before it becomes the displayed data set.
 */
using System;
using System.Linq;
using System.Reflection.Metadata;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Syncfusion.XlsIO;

namespace ITPlanSolution
{
    /// <summary>
    /// Derives from COM_UserComponents and replaces only OnGetData.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class COM_CaptureComponents : COM_UserComponents
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public COM_CaptureComponents()
        {
        }

        /// <summary>
        /// Current object data formatting.
        /// </summary>
        /// <param name="anObject">Current object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {

                //check technopedia buttons - only in first OnGetData call
                if (!bInitialized)
                {
                    // The flag is set before the check, so later OnGetData calls on this handler
                    // skip the Technopedia button check.
                    bInitialized = true;
                    ComponentManager.CheckTechnopediaButtons(Cntx, anObject, true);
                }
                // The data set is cleared first, so the early returns below leave an empty list
                // instead of earlier data.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                //component list from specified user
                AlfaDataSet dataSet = null;
                AlfaReference refKey = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                if (refKey.IsEmpty)
                {
                    return;
                }
                AlfaStrArray propList = new AlfaStrArray(vx.GetDataSetColumns(), ',');
                // PreviousVersion and NextVersion are added to the queried columns and passed to
                // CreateDataSetInfo below.
                AlfaStrArray addProps = new AlfaStrArray("PreviousVersion,NextVersion", ',');
                propList.Adjoin(addProps);

                //created "by" user (Person)
                if (refKey.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql sql = new AlfaSql("Component", propList.ToCommaString(), vx.SortProps);
                    sql.Where = "ResponsibleUser Contains '" + refKey + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    dataSet = Cntx.GetDataSet(sql);
                }

                //deputy for the owner of stakeholder role (Person)
                if (refKey.ClassId == 0)
                {
                    // For class id 0 the current user is used instead. Deputy rows that point to a
                    // Component and list this user are collected, and duplicates are removed
                    // because one component can have several such rows.
                    refKey = Cntx.GetCurrentUser().Reference;

                    AlfaSql sql = new AlfaSql("Deputy", "Object");
                    sql.Where = "(AND Object TypeOf '" +
                         Cntx.GetClassId("Component") + "' Deputy Contains '" + refKey + "')";

                    dataSet = Cntx.GetDataSet(sql);
                    AlfaRefArray objectRefs = dataSet.GetColumnRefArray("Object");
                    objectRefs.RemoveDuplications();
                    if (objectRefs.Count == 0)
                    {
                        return;
                    }

                    // The components are then loaded by their references under the user's mandate
                    // mask.
                    AlfaSelectSql sql2 = new AlfaSelectSql("Component", objectRefs, propList.ToCommaString(), vx.SortProps);
                    sql2.Mandates = Cntx.UserMandateMask;
                    dataSet = Cntx.GetDataSet(sql2);
                }

                //created "by" group (UserGroup)
                if (refKey.ClassId == Cntx.GetClassId("UserGroup"))
                {
                    AlfaSql sql = new AlfaSql("Component", propList.ToCommaString(), vx.SortProps);
                    sql.Where = "ResponsibleUserGroups Contains '" + refKey + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    dataSet = Cntx.GetDataSet(sql);
                }

                vx.CreateDataSetInfo(dataSet, addProps);
                CommonUtil.TranslateStereotype(Cntx, dataSet);
                ICTObjectVersionManager.SetCategoryForInterimOperations(dataSet, "");

                // This is null if the Authorization class matched none of the three cases.
                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
