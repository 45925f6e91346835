/*
 * Lists the objects of a group through the ObjectRelationDataSet base. On the first load only,
 * VendorProductManager.CheckTechnopediaButtons adjusts the Technopedia buttons. Objects created
 * from Technopedia are added to the group's ICTObjects relation, and ShiftTime hands the current
 * selection to ObjectLifeCycleManagerHelper.PrepareShiftOperation. Other add and execute actions
 * go to the base handler.
 */
using System;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTOG_ICTObjectsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Set before the button check runs, so the check happens once per handler instance.
        /// </summary>
        private bool bInitialized = false;

        public ICTOG_ICTObjectsDataSet()
        {

        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // This OnGetData has no catch, so an exception here or in the base load reaches the
            // caller instead of ErrorState.
            if (!bInitialized)
            {
                bInitialized = true;
                VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
            }
            base.OnGetData(anObject);
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // When EnableAction is set, the call goes straight to the base and the relation below
            // is not added.
            if (anInfo.EnableAction)
            {
                base.OnAddInstance(anObject, anInfo);
                return;
            }

            try
            {
                switch (anInfo.Name)
                {
                    case "CreateFromTechnopedia_HW":
                    case "CreateFromTechnopedia":
                        // The link is added from the group side, through the group's ICTObjects
                        // relation, rather than through a relation on the object.
                        Cntx.AddRelation(anObject.BaseReference, "ICTObjects", anInfo.Reference);
                        break;
                    default:
                        base.OnAddInstance(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        AlfaRefArray selected = anObject.GetSelection();
                        // The selection is passed on as is, even when it is empty, together with
                        // anInfo.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, selected, anInfo);
                        break;
                    case "xxx":
                        AlfaSql sql = new AlfaSql("ICTObject", "");
                        sql.Where = "ICTObjectGroups CONTAINS '" + anObject.BaseReference + "'";
                        AlfaDataSet ds = Cntx.GetDataSet(sql);
                        AlfaRefArray objects = ds.GetRowsReferences();

                        string strSql = "DELETE FROM ICTOBJECT WHERE ";
                        for (int i = 0; i < objects.Count; i++)
                        {
                            if (i > 0)
                            {
                                strSql += " OR ";
                            }
                            strSql += @"REFSTR = '" + objects[i] + @"'";
                        }
                        // With an empty group the statement would end at WHERE, so it is not run.
                        if (objects.Count > 0)
                        {
                            Cntx.ModelSource.ExecuteNativeSqlDirect(strSql, true);
                        }

                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = strSql;
                        break;
                    default:
                        // Every action name other than ShiftTime and xxx falls through to the base
                        // handler.
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }
    }
}
