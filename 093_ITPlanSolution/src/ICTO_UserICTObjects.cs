/*
 * Lists ICTObjects for which a user group or the signed-in person is responsible, and routes edit,
 * create, delete, duplicate and custom actions for that list. OnGetData chooses the query by the
 * class of the base reference and copies the context's MyObjectsFlag into the checked state of the
 * SetPropagation button. OnExecuteAction toggles that flag and calls UpdateContextInstance on the
 * view. The bInitialized field limits the button check to the first data fetch. Every handler
 * catches its exceptions and stores them in the presentation object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ICTO_UserICTObjects : ObjectRelationDataSet
    {
        #region Construction
        public ICTO_UserICTObjects()
        {
            bAllowClipboard = false;
        }
        #endregion

        #region Methods
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Runs only on the first fetch for this handler instance; later refreshes skip the
                // button check.
                if (!bInitialized)
                {
                    bInitialized = true;
                    VendorProductManager.CheckTechnopediaButtons(Cntx, anObject);
                }

                anObject.DataSet = null;

                ReadDefinition(anObject);

                // Stays empty when there is no rights manager, which leaves the person query below
                // without a Where clause.
                AlfaReference prsRef = AlfaReference.Empty;
                if (Cntx.RightsManager != null)
                    prsRef = Cntx.RightsManager.PersonRef;

                // The button's checked state is read again from the stored flag on every fetch.
                bool check = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                AlfaButton button = anObject.FindButtonByName("SetPropagation");
                if (button != null)
                    button.Checked = check;

                AlfaDataSet ds = null;
                
                // A UserGroup base selects objects whose ResponsibleUserGroups include that group;
                // any other base selects by the current person.
                if(Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {
                    //
                    //Download data from ICT Objects of the group user
                    //
                    AlfaSql sql = new AlfaSql("ICTObject", vx.GetDataSetColumns(), vx.SortProps);
                    sql.Where = $"ResponsibleUserGroups ContainsOR '{anObject.BaseReference}'";
                    sql.Mandates = Cntx.UserMandateMask;

                     ds = Cntx.GetDataSet(sql);
                }
                else
                {
                    //
                    //Download data of the connected user
                    //
                    AlfaSql sql = new AlfaSql("ICTObject", vx.GetDataSetColumns(), vx.SortProps);
                    
                    // With no person reference the Where is left unset, so only the mandate mask
                    // limits the result.
                    if (!prsRef.IsEmpty)
                        sql.Where = $"ResponsibleUser Contains '{prsRef}'";

                    sql.Mandates = Cntx.UserMandateMask;

                     ds = Cntx.GetDataSet(sql);
                }

                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
                //
                //create the info 
                //
                vx.CreateDataSetInfo(ds, null);

                // Assigned last; an earlier exception leaves DataSet null, as cleared above.
                anObject.DataSet = ds;
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }

        }

        /// <summary>
        /// Delegates to the base implementation and only adds the error capture.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);

            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnDeleteInstance(anObject, anInfo);

            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        /// <summary>
        /// &amp;MultiEdit and &amp;MultiEdit2 are prepared here, &amp;Edit and &amp;EditSimple do
        /// nothing, and every other action goes to the base class.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "&MultiEdit":
                        {
                            AlfaDataSet ds = anObject.DataSet;

                            // Multi-edit needs at least one row; a missing or empty data set
                            // raises a translated error, which the catch below stores.
                            if (ds == null || ds.Count == 0)
                                throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));

                            // Without a base object, a temporary CntxDummy instance is handed to
                            // the action to carry the edit.
                            if (anObject.BaseReference.IsEmpty)
                            {
                                AlfaInstance temp =
                                        Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = temp;
                            }

                            // The current rows are stored under MultiEditDataSet in the object's
                            // Globals for later use in the edit.
                            anObject.Globals["MultiEditDataSet"] = ds;
                        }
                        break;

                    case "&MultiEdit2":
                        {
                            //
                            //create temp instance to put the relation on
                            //
                            if (anObject.BaseReference.IsEmpty)
                            {
                                AlfaInstance temp =
                                        Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = temp;
                            }
                        }
                        break;
                    // Plain edits bypass the base handler entirely.
                    case "&Edit":
                        break;

                    case "&EditSimple":
                        break;

                    default:
                        //
                        //property set changes
                        //
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject,
                                             AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        // ShiftTime passes the current selection and the action info to the
                        // life-cycle helper.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(
                                Cntx,
                                anObject.GetSelection(),
                                anInfo);
                        break;

                    case "SetPropagation":
                        // Inverts the stored flag, true to false or false to true; the next
                        // OnGetData shows the new value on the SetPropagation button.
                        bool bcheck = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");

                        Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !bcheck);
                        anObject.View.UpdateContextInstance();
                        break;

                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only CreateAsCopy is handled; other duplicate actions do nothing, and the base
                // handler is not called for them either.
                if (anInfo.Name == "CreateAsCopy")
                {
                    AlfaInstance inst = Cntx.GetInstance(aSrcRef);

                    if (inst == null)
                        throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));

                    // Copies from the source into the new instance before the base duplicate logic
                    // runs.
                    ICTObjectManager.CreateICTObjectAsCopy(Cntx, inst, anInfo.Instance);

                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                }
            }
            catch (Exception anE)
            { anObject.ErrorState.Set(anE, AppError.Error); }
        }
        #endregion

        #region Fields
        /// <summary>
        /// False on construction; set by the first OnGetData so that the button check happens once
        /// per handler instance.
        /// </summary>
        protected bool bInitialized;
        #endregion
    }
}
