/*
 * Editor handler for a business-support record, whose AlfaMethod-tagged methods are bound to view
 * events: init, enter, filling combo boxes, storing a picked object, a button click and exit.
 * OnEnterView reads the view point into a field that DisableControls uses to lock the pickers for
 * the objects the view was opened from. For a new record it also copies dates, and for
 * BusinessSupport the state, from the linked Object, defaulting any missing dates. The combo
 * fillers query candidate rows, preselect the record's current references and remove links that
 * are no longer offered, so the record stays consistent with what the user can see. OnExitView
 * validates the record, creating or reusing a virtual ICT object when the user typed a name
 * instead of picking an object, and then checks that the record's state fits the state of its
 * object.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using InstanceDictionary = System.Collections.Generic.Dictionary<QuanoLix.AlfaReference, AlfaCore.AlfaInstance>;
using RefIntDictionary = System.Collections.Generic.Dictionary<QuanoLix.AlfaReference, int>;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class BSUPPORT_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// View point read from the view globals in OnEnterView; DisableControls switches on it,
        /// and a null value gets its own branch that behaves exactly like "ITMap".
        /// </summary>
        private string viewPoint = "ITMap";
        /// <summary>
        /// ObjectState of the base instance as it was on entering the view, read before OnEnterView
        /// applies any defaults to a new instance.
        /// </summary>
        private string oldState = "";

        public BSUPPORT_EditorHandler()
        {
        }

        #region Event handlers

        /// <summary>
        /// Called from EditorHandler.OnInitComplete
        /// </summary>
        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitView(IAlfaView aView)
        {
            // The relevance combo is only hidden, not removed, when the map definition marks
            // relevance inactive; FindControl can return null when the view has no such control,
            // hence the guard.
            ITMapDef aITMapDef = ITMapDef.CreateMapDef(Cntx);
            if (!aITMapDef.Relevance.IsActive)
            {
                IAlfaControl aCtrl = aView.FindControl("cmbRelevance");
                if (aCtrl != null)
                {
                    aCtrl.Visible = false;
                }
            }
        }

        /// <summary>
        /// Is event is called when the view is entered (after the handlers of individual controls)
        /// </summary>
        /// <param name="aView">Control is active</param>
        /// <remarks>Transient Images are available during the Enter event.</remarks>		
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base handler runs first; everything after it is wrapped so that a failure is
            // reported through the view's error state instead of escaping the event.
            base.OnEnterView(aView);
            try
            {
                // A null global leaves viewPoint null, which DisableControls handles; a value that
                // is not a string makes the cast throw InvalidCastException, which the catch below
                // reports.
                viewPoint = (string)aView.Globals["ViewPoint"];
                // Must run after viewPoint is assigned, because DisableControls reads the field
                // rather than the global.
                DisableControls(aView);
                string className = Cntx.GetClassName(aView.BaseReference);
                // Captured before the defaults below can write a new ObjectState.
                this.oldState = Cntx.GetStrValue(aView.BaseReference, "ObjectState");
                // Copying and defaulting only happen for an unsaved instance, so reopening an
                // existing record does not overwrite its dates or state.
                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    AlfaReference aBaseRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                    if (!aBaseRef.IsEmpty)
                    {
                        //If object is undefined which happens only when transient user has no rights, this code is skipped 
                        if (className == "BusinessSupport")
                        {
                            // A BusinessSupport record inherits the object's state along with its
                            // dates; if the object has no state, the configured active state name
                            // is written instead. Other classes copy only the two dates.
                            Cntx.CopyInstance(aBaseRef, aView.BaseReference, "StartDate,EndDate,ObjectState");
                            if (string.IsNullOrEmpty(Cntx.GetStrValue(aView.BaseReference, "ObjectState")))
                                Cntx.PutValue(aView.BaseReference, "ObjectState", ObjectStateManager.GetActiveStateName(Cntx));
                        }
                        else
                            Cntx.CopyInstance(aBaseRef, aView.BaseReference, "StartDate,EndDate");
                        // DateTime.MinValue is treated as "no start date" and replaced by today,
                        // so the end-date default below always has a real start to work from.
                        DateTime aStartDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
                        if (aStartDate == DateTime.MinValue)
                        {
                            aStartDate = DateTime.Today;
                            Cntx.PutValue(aView.BaseReference, "StartDate", aStartDate);
                        }
                        DateTime aEndDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                        if (aEndDate == DateTime.MinValue)
                        {
                            // The end defaults to five years after the start, which may itself
                            // have just been defaulted; a start of 29 February gives 28 February
                            // five years on, as DateTime.AddYears clamps to the month's last day.
                            aEndDate = aStartDate.AddYears(5);
                            Cntx.PutValue(aView.BaseReference, "EndDate", aEndDate);
                        }
                    }
                }
                // Runs for every entered view, new or not, so the version control matches the
                // current XObject from the start.
                CheckBPVersionVisibility(aView);
            }
            catch (Exception e)
            {
                // Any exception from the steps above is recorded as an error on the view rather
                // than rethrown.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the master-plan combo from all ITMasterPlan rows ordered by Name, and makes sure
        /// the record always points at one when any exist.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMasterPlans(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference aMasterPlanRef = Cntx.GetRefValue(aView.BaseReference, "ITMasterPlan");
                AlfaSql aSql = new AlfaSql("ITMasterPlan", "Name,IsDefault", "Name");
                AlfaDataSet aDS = Cntx.GetDataSet(aSql);
                // With no plans, the empty set is still bound so the combo shows nothing, and the
                // record is left untouched.
                if (aDS.Count == 0)
                {
                    aCtrl.DataSet = aDS;
                    return;
                }
                if (aMasterPlanRef.IsEmpty)
                {
                    // Picks the first row flagged IsDefault in Name order; with rows A (not
                    // default), B (default) and C (default), B is chosen.
                    for (int i = 0; i < aDS.Count; i++)
                    {
                        if (aDS.GetBool(i, "IsDefault"))
                        {
                            aMasterPlanRef = aDS[i].Reference;
                            break;
                        }
                    }
                    // Without any default flag, the first row by Name is used.
                    if (aMasterPlanRef.IsEmpty)
                        aMasterPlanRef = aDS[0].Reference;
                    // The chosen default is written into the record, not only shown, so saving
                    // keeps it even if the user never touches the combo.
                    Cntx.PutValue(aView.BaseReference, "ITMasterPlan", aMasterPlanRef);
                    aDS.Select(aMasterPlanRef, true);
                }
                else
                {
                    aDS.Select(aMasterPlanRef, true);
                }
                // IsDefault was needed only to choose the default and is dropped before binding,
                // so the combo gets the Name column alone.
                aDS.RemoveColumn("IsDefault");
                aCtrl.DataSet = aDS;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the IT-strategy combo from all ITStrategy rows ordered by Name; an empty reference
        /// is replaced by the first row and written back to the record.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetITStrategies(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference aITStrategyRef = Cntx.GetRefValue(aView.BaseReference, "ITStrategy");
                AlfaSql aSql = new AlfaSql("ITStrategy", "Name", "Name");
                AlfaDataSet aDS = Cntx.GetDataSet(aSql);
                if (aDS.Count == 0)
                {
                    aCtrl.DataSet = aDS;
                    return;
                }
                if (aITStrategyRef.IsEmpty && aDS.Count > 0)
                {
                    Cntx.PutValue(aView.BaseReference, "ITStrategy", aDS[0].Reference);
                    aDS.Select(0, true);
                }
                else
                {
                    // An existing reference is only selected; if it is not among the rows, nothing
                    // is written back.
                    aDS.Select(aITStrategyRef, true);
                }
                aCtrl.DataSet = aDS;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// AlfaView calls "OnGetControlData" to fill the combo-box in AlfaView during transfrom to XML-document.
        /// </summary>
        /// <param name="aView">View manipulated by the user.</param>
        /// <param name="aCtrl">Combobox to be filled.</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        protected virtual void OnGetBusinessServices(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Without an Object there is no provider to list services for, so the control's
                // DataSet is not assigned at all.
                AlfaReference aObjectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                if (aObjectRef.IsEmpty)
                    return;
                AlfaDataSet aDS = null;
                string className = Cntx.GetClassName(aObjectRef);
                // The provider's class decides which service tables are queried and whether routed
                // services are added.
                switch (className)
                {
                    case "Application":
                        {
                            // Services the application provides, each with its function name; the
                            // columns are renamed to Name and Caption so every branch yields the
                            // same shape for ReplaceNameWithCaption and the shared code after the
                            // switch.
                            AlfaSql aSql = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption", "BusinessFunction.Name");
                            aSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
                            aSql.Where = "BusinessService.Provider = '" + aObjectRef + "'";
                            aDS = Cntx.GetDataSet(aSql);
                            aDS.RenameColumn("BusinessFunction.Name", "Name");
                            aDS.RenameColumn("BusinessService.Caption", "Caption");
                            BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS, "Name", "Caption");
                            // RoutedServices lists services of other providers that are also
                            // offered through this application; they are labelled with their own
                            // application.
                            AlfaRefArray aRoutedServicesRefArray = Cntx.GetRefArrayValue(aObjectRef, "RoutedServices");
                            if (aRoutedServicesRefArray.Count > 0)
                            {
                                aSql = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption,Application.Name,Application.Version", "BusinessFunction.Name");
                                aSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR" + "\r\n" + "INNERJOIN Application ON BusinessService.Provider = Application.REFSTR";
                                aSql.Where = "BusinessService.REFSTR IN " + aRoutedServicesRefArray.ToString_AQL();

                                AlfaDataSet aDS1 = Cntx.GetDataSet(aSql);
                                if (!AlfaDataSet.IsNullOrEmpty(aDS1))
                                {
                                    aDS1.RenameColumn("BusinessFunction.Name", "Name");
                                    aDS1.RenameColumn("BusinessService.Caption", "Caption");
                                    BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS1, "Name", "Caption");
                                    // Two joins build the label: Application.Name "App" and
                                    // Version "2" become "App v.2", then a Name of "Pay" becomes
                                    // "Pay - App v.2".
                                    aDS1.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
                                    aDS1.JoinColumns("Name,Application.Name", "Name", " - ");
                                    // Routed rows are appended to the provider's own rows in aDS,
                                    // which is what the combo gets.
                                    aDS.AddDataSet(aDS1, true);
                                }
                            }
                        }
                        break;
                    // A solution application provides SolutionBusinessService rows, while its
                    // routed references may point at either service class, so both tables are
                    // searched with the same reference list; each query only matches rows of its
                    // own table.
                    case "SolutionApplication":
                        {
                            AlfaSql aSql = new AlfaSql("SolutionBusinessService", "BusinessFunction.Name,SolutionBusinessService.Caption", "BusinessFunction.Name");
                            aSql.Join = "INNERJOIN BusinessFunction ON SolutionBusinessService.Function = BusinessFunction.REFSTR";
                            aSql.Where = "SolutionBusinessService.Provider = '" + aObjectRef + "'";
                            aDS = Cntx.GetDataSet(aSql);
                            aDS.RenameColumn("BusinessFunction.Name", "Name");
                            aDS.RenameColumn("SolutionBusinessService.Caption", "Caption");
                            BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS, "Name", "Caption");
                            AlfaRefArray aRoutedServicesRefArray = Cntx.GetRefArrayValue(aObjectRef, "RoutedServices");
                            if (aRoutedServicesRefArray.Count > 0)
                            {
                                aSql = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption,Application.Name,Application.Version", "BusinessFunction.Name");
                                aSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR" + "\r\n" + "INNERJOIN Application ON BusinessService.Provider = Application.REFSTR";
                                aSql.Where = "BusinessService.REFSTR IN " + aRoutedServicesRefArray.ToString_AQL();

                                AlfaDataSet aDS1 = Cntx.GetDataSet(aSql);
                                if (!AlfaDataSet.IsNullOrEmpty(aDS1))
                                {
                                    aDS1.RenameColumn("BusinessFunction.Name", "Name");
                                    aDS1.RenameColumn("BusinessService.Caption", "Caption");
                                    BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS1, "Name", "Caption");
                                    aDS1.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
                                    aDS1.JoinColumns("Name,Application.Name", "Name", " - ");
                                    aDS.AddDataSet(aDS1, true);
                                }
                            }
                            if (aRoutedServicesRefArray.Count > 0)
                            {
                                // Routed solution services are labelled the same way, using the
                                // SolutionApplication name and version.
                                aSql = new AlfaSql("SolutionBusinessService", "BusinessFunction.Name,SolutionBusinessService.Caption,SolutionApplication.Name,SolutionApplication.Version", "BusinessFunction.Name");
                                aSql.Join = "INNERJOIN BusinessFunction ON SolutionBusinessService.Function = BusinessFunction.REFSTR" + "\r\n" + "INNERJOIN SolutionApplication ON SolutionBusinessService.Provider = SolutionApplication.REFSTR";
                                aSql.Where = "SolutionBusinessService.REFSTR IN " + aRoutedServicesRefArray.ToString_AQL();

                                AlfaDataSet aDS2 = Cntx.GetDataSet(aSql);
                                if (!AlfaDataSet.IsNullOrEmpty(aDS2))
                                {
                                    aDS2.RenameColumn("BusinessFunction.Name", "Name");
                                    aDS2.RenameColumn("SolutionBusinessService.Caption", "Caption");
                                    BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS2, "Name", "Caption");
                                    aDS2.JoinColumns("SolutionApplication.Name,SolutionApplication.Version", "SolutionApplication.Name", " v.");
                                    aDS2.JoinColumns("Name,SolutionApplication.Name", "Name", " - ");
                                    aDS.AddDataSet(aDS2, true);
                                }
                            }
                        }
                        break;
                    // These provider classes list only the services they provide themselves, with
                    // no routed entries.
                    case "OrgaUnit":
                    case "ICTObject":
                    case "SystemBuildingBlock":
                        {
                            AlfaSql aSql = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption", "BusinessFunction.Name");
                            aSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
                            aSql.Where = "BusinessService.Provider = '" + aObjectRef + "'";
                            aDS = Cntx.GetDataSet(aSql);
                            aDS.RenameColumn("BusinessFunction.Name", "Name");
                            aDS.RenameColumn("BusinessService.Caption", "Caption");
                            BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS, "Name", "Caption");
                        }
                        break;
                    // For any other Object class the XObject is tried as provider, and only when
                    // it is a BusinessProcess; in every other case aDS stays null.
                    default:
                        AlfaReference aXObjectRef = Cntx.GetRefValue(aView.BaseReference, "XObject");
                        if (aXObjectRef.IsEmpty)
                            return;
                        if (Cntx.GetClassName(aXObjectRef).Equals("BusinessProcess"))
                        {
                            AlfaSql aSql = new AlfaSql("BusinessService", "BusinessFunction.Name,BusinessService.Caption", "BusinessFunction.Name");
                            aSql.Join = "INNERJOIN BusinessFunction ON BusinessService.Function = BusinessFunction.REFSTR";
                            aSql.Where = "BusinessService.Provider = '" + aXObjectRef + "'";
                            aDS = Cntx.GetDataSet(aSql);
                            aDS.RenameColumn("BusinessFunction.Name", "Name");
                            aDS.RenameColumn("BusinessService.Caption", "Caption");
                            BusinessServiceManager.ReplaceNameWithCaption(Cntx, aDS, "Name", "Caption");
                        }
                        break;

                }
                // No candidate list means nothing is bound and the record's links are left as they
                // are.
                if (aDS == null) return;
                // Reconciles the record with the list: linked services that are offered become
                // selected, others are removed from the record. With links S1 and S2 and only S1
                // offered, S1 is selected and S2 unlinked.
                AlfaRefArray aLinkedServices = Cntx.GetRefArrayValue(aView.BaseReference, "BusinessServices");
                for (int i = 0; i < aLinkedServices.Count; i++)
                {
                    if (aDS.Rows.IndexOf(aLinkedServices[i]) != -1)
                        aDS.Select(aLinkedServices[i], true);
                    else
                        Cntx.RemoveRelation(aView.BaseReference, "BusinessServices", aLinkedServices[i]);
                }
                aCtrl.DataSet = aDS;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Offers the union of the OperationalAspects of XObject and YObject, reconciles the
        /// record's Aspects with it, and sorts the rows by class for grouping.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet aDS = null;
                AlfaRefArray aRefArray = null;

                AlfaReference aXObjectRef = Cntx.GetRefValue(aView.BaseReference, "XObject");
                if (!aXObjectRef.IsEmpty)
                {
                    aRefArray = Cntx.GetRefArrayValue(aXObjectRef, "OperationalAspects");
                    if (aRefArray.Count > 0)
                    {
                        // The set is taken only when the query returns rows, so aDS stays null if
                        // XObject has no aspects.
                        AlfaDataSet aDS1 = Cntx.GetDataSet(aRefArray, "ShortName,Name", "ShortName,Name");
                        if (!AlfaDataSet.IsNullOrEmpty(aDS1))
                        {
                            aDS = aDS1;
                        }
                    }
                }
                AlfaReference aYObjectRef = Cntx.GetRefValue(aView.BaseReference, "YObject");
                if (!aYObjectRef.IsEmpty)
                {
                    aRefArray = Cntx.GetRefArrayValue(aYObjectRef, "OperationalAspects");
                    if (aRefArray.Count > 0)
                    {
                        AlfaDataSet aDS1 = Cntx.GetDataSet(aRefArray, "ShortName,Name", "ShortName,Name");
                        if (!AlfaDataSet.IsNullOrEmpty(aDS1))
                        {
                            if (aDS == null)
                            {
                                aDS = aDS1;
                            }
                            else
                            {
                                for (int i = 0; i < aDS1.Count; i++)
                                {
                                    // Y aspects are appended only when their reference is not
                                    // already present, so an aspect shared by X and Y appears
                                    // once.
                                    if (aDS.Rows.IndexOf(aDS1[i].Reference) == -1) aDS.Rows.Add(aDS1[i]);
                                }
                            }
                        }
                    }
                }
                #region Aspects
                // Links the offered list does not contain are removed, and when neither object
                // offers aspects (aDS null) every linked aspect is removed.
                aRefArray = Cntx.GetRefArrayValue(aView.BaseReference, "Aspects");
                for (int i = 0; i < aRefArray.Count; i++)
                {
                    if ((aDS == null) || (aDS.Rows.IndexOf(aRefArray[i]) == -1))
                        Cntx.RemoveRelation(aView.BaseReference, "Aspects", aRefArray[i]);
                    else
                        aDS.Select(aRefArray[i], true);
                }
                #endregion
                #region Sort items for grouping
                if (aDS != null)
                {
                    // ClassCaption holds the translated caption of each row's class and is the
                    // first sort key, so aspects of one class group together.
                    aDS.AddColumn("ClassCaption", AlfaValueType.String);
                    for (int i = 0; i < aDS.Count; i++)
                    {
                        aDS.PutValue(i, "ClassCaption", Tr.TranslateMM(Cntx.FindClassById(aDS[i].Reference.ClassId).Caption));
                    }                    
                    aDS.SortColumns.Clear();
                    aDS.SortColumns.Add("ClassCaption");
                    aDS.SortColumns.Add("ShortName");
                    aDS.SortColumns.Add("Name");
                    // Sorting happens before the columns are joined, so the keys are the raw class
                    // caption, short name and name.
                    aDS.Sort();
                    // Outside web mode the three columns are merged into ShortName: "A1", "Avail"
                    // and class "Risk" become "A1 \t\t- Avail \t\t- Risk". Web mode keeps separate
                    // columns.
                    if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Web)
                    {
                        aDS.JoinColumns("ShortName,Name", "ShortName", " \t\t- ");
                        aDS.JoinColumns("ShortName,ClassCaption", "ShortName", " \t\t- ");
                    }
                    // The control gets a DataSet only when some aspect was found.
                    aCtrl.DataSet = aDS;
                }
                #endregion
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Stores the Object picked in the control and copies its dates into the record; clearing
        /// the pick removes the relation and leaves the dates as they are.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void OnAddApplication(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference aObjectRef = aCtrl.RefImage.Reference;
                AlfaReference aOldObjectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                if (aObjectRef.IsEmpty)
                {
                    if (!aOldObjectRef.IsEmpty)
                        Cntx.RemoveRelation(aView.BaseReference, "Object", aOldObjectRef);
                    return;
                }
                else
                {
                    // The relation is added before the dates are read, so a failure in the lookup
                    // below still leaves the new Object linked.
                    Cntx.AddRelation(aView.BaseReference, "Object", aObjectRef);
                }
                // The select uses the picked object's own class name, so any provider class with
                // StartDate and EndDate columns works.
                AlfaSelectSql aSQL = new AlfaSelectSql(Cntx.GetClassName(aObjectRef), aObjectRef, "StartDate,EndDate");
                AlfaDataSet aDS = Cntx.GetDataSet(aSQL);
                if (aDS.Count == 0)
                    return;
                DateTime aStartDate = aDS.GetDate(0, "StartDate");
                DateTime aEndDate = aDS.GetDate(0, "EndDate");

                // Unlike OnEnterView, this overwrites the dates even on an existing record and
                // applies no today or five-year defaults.
                Cntx.PutValue(aView.BaseReference, "StartDate", aStartDate);
                Cntx.PutValue(aView.BaseReference, "EndDate", aEndDate);

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills the relevance combo from the values defined in the IT map definition, translated
        /// for display, and keeps the stored Relevance consistent with them.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRelevance(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ITMapDef aITMapDef = ITMapDef.CreateMapDef(Cntx);
                AlfaStrArray aStrValues = aITMapDef.GetRelevanceValues();

                AlfaDataSet aDS = Cntx.CreateStringDataSet(aStrValues, true, true, false);
                CommonUtil.TranslateMMDataSet(aDS);
                // The set is bound before the emptiness check, so an empty value list still clears
                // the combo.
                aCtrl.DataSet = aDS;
                if (aDS.Count == 0) return;

                string strValue = Cntx.GetStrValue(aView.BaseReference, "Relevance");

                if (strValue != "" && aStrValues.IndexOf(strValue) == -1) //if old expected value cannot be found in 
                {
                    // A stored value that is no longer defined is cleared in the record and the
                    // first row is shown; an empty or still-valid value is simply selected.
                    Cntx.PutValue(aView.BaseReference, "Relevance", "");
                    aDS.Select(0, true);
                }
                else
                {
                    aDS.Select(strValue, true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Is event is called when the view is exited
        /// </summary>
        /// <param name="aView">Control is active</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A negative result skips everything, including the base handler; after the base runs,
            // an error it raised also stops further checks.
            if (!bRes) return;
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError) return;
            try
            {
                string newState = Cntx.GetStrValue(aView.BaseReference, "ObjectState");
                AlfaReference aObjectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                IAlfaControl edtObject = aView.FindControl("edtObject");
                // No linked Object while the edit box is present and enabled means the user typed
                // a name for a virtual ICT object instead of picking one.
                if (aObjectRef.IsEmpty && edtObject != null && edtObject.Enabled)
                {
                    string aName = edtObject.Data;
                    if (string.IsNullOrEmpty(edtObject.Data))
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Enter a name for the virtual ICT object."));
                    AlfaSql aSql = new AlfaSql("ICTObjectVirtual", "Name");
                    // The name is escaped with GetSqlString and matched exactly; the first
                    // existing ICTObjectVirtual with that name is reused rather than creating a
                    // duplicate.
                    aSql.Where = "Name = '" + AlfaSql.GetSqlString(aName) + "'";
                    AlfaDataSet aDS = Cntx.GetDataSet(aSql);
                    if (AlfaDataSet.IsNullOrEmpty(aDS))
                    {
                        AlfaInstance aObject = Cntx.CreateInstance("ICTObjectVirtual");
                        // If no instance could be created, the method returns without linking an
                        // object or validating.
                        if (aObject == null)
                            return;
                        aObject.PutValue("Name", aName);
                        Cntx.PutValue(aView.BaseReference, "Object", aObject.Reference);
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "Object", aDS[0].Reference);
                    }
                    // This path validates and returns, so CheckObjectState does not run when the
                    // object was just resolved from a typed name.
                    BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);
                    return;
                }
                BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);

                // Runs only after validation succeeded, since a validation exception skips it.
                CheckObjectState(aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Rejects a non-retired BusinessSupport whose object is retired, and an active one whose
        /// object is planned; a retired support, a support without an object, or any other class
        /// passes. A planned support on a planned object or any support on an active object is
        /// accepted.
        /// </summary>
        protected void CheckObjectState(AlfaReference aBaseRef)
        {
            if (Cntx.GetClassName(aBaseRef) != "BusinessSupport") return;
            string sState = Cntx.GetStrValue(aBaseRef, "ObjectState");
            if (ObjectStateManager.IsRetiredState(Cntx, sState)) return;

            AlfaReference aObjectRef = Cntx.GetRefValue(aBaseRef, "Object");
            if (aObjectRef.IsEmpty) return;             
            string sObjectState = Cntx.GetStrValue(aObjectRef, "ObjectState");
            if (ObjectStateManager.IsRetiredState(Cntx, sObjectState))
                throw new QuanoLix.AlfaSolutionException (SolTr.Translate ("The retired application cannot have active/planned business supports."));
            if (ObjectStateManager.IsPlanState(Cntx, sObjectState))
            {
                if (ObjectStateManager.IsActiveState(Cntx, sState))
                    throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The planned application cannot have active business supports."));                
            }
        }
        /// <summary>
        /// Locks or unlocks the Object, XObject and YObject pickers depending on the view point, so
        /// the objects that define the context cannot be changed; a view point not listed here
        /// leaves every control as it is.
        /// </summary>
        protected void DisableControls(IAlfaView aView)
        {
            IAlfaControl objectAC = aView.FindControl("edtObject");
            IAlfaControl xObjectAC = aView.FindControl("edtXObject");
            IAlfaControl yObjectAC = aView.FindControl("edtYObject");
            // A null view point gets the same treatment as "ITMap": Object is locked only once it
            // has data, and X, Y, strategy and master plan are always locked.
            if (viewPoint == null)
            {
                if ((objectAC != null) && (!string.IsNullOrEmpty(objectAC.Data)))
                {
                    objectAC.Enabled = false;
                }
                if (xObjectAC != null)
                {
                    xObjectAC.Enabled = false;
                }
                if (yObjectAC != null)
                {
                    yObjectAC.Enabled = false;
                }
                IAlfaControl anITStrategyCC = aView.FindControl("cmbITStrategy");
                if (anITStrategyCC != null)
                {
                    anITStrategyCC.Enabled = false;
                }
                IAlfaControl aMasterPlanCC = aView.FindControl("cmbMasterPlan");
                if (aMasterPlanCC != null)
                {
                    aMasterPlanCC.Enabled = false;
                }
            }
            else
            {
                switch (viewPoint)
                {
                    case "ITMap":
                        {
                            if ((objectAC != null) && (!string.IsNullOrEmpty(objectAC.Data)))
                            {
                                objectAC.Enabled = false;
                            }
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = false;
                            }
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = false;
                            }
                            IAlfaControl anITStrategyCC = aView.FindControl("cmbITStrategy");
                            if (anITStrategyCC != null)
                            {
                                anITStrategyCC.Enabled = false;
                            }
                            IAlfaControl aMasterPlanCC = aView.FindControl("cmbMasterPlan");
                            if (aMasterPlanCC != null)
                            {
                                aMasterPlanCC.Enabled = false;
                            }
                        }
                        break;
                    // When opened from a provider, the Object picker is locked whether or not it
                    // has data.
                    case "Application":
                    case "ICTObject":
                    case "OrgaUnitAsProvider":
                    case "SystemBuildingBlock":
                        {
                            if (objectAC != null)
                            {
                                objectAC.Enabled = false;
                            }
                        }
                        break;
                    case "SolutionApplication":
                        {
                            if (objectAC != null)
                            {
                                objectAC.Enabled = false;
                            }
                            // For a solution application the state control is also hidden; it is
                            // found by the property it edits, not by control name.
                            IAlfaControl anObjectStateCC = aView.FindControlByProperty("ObjectState");
                            if (anObjectStateCC != null)
                                anObjectStateCC.Visible = false;
                        }
                        break;
                    case "BusinessProcess":
                    case "Domain":
                        {
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = false;
                            }
                        }
                        break;
                    case "OrgaUnit":
                    case "MarketProduct":
                        {
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = false;
                            }
                        }
                        break;
                    // The two-letter cases lock two pickers and explicitly enable the third,
                    // because the other branches only ever disable controls.
                    case "XO":
                        {
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = false;
                            }
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = true;
                            }
                            if (objectAC != null)
                            {
                                objectAC.Enabled = false;
                            }

                        }
                        break;
                    case "XY":
                        {
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = false;
                            }
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = false;
                            }
                            if (objectAC != null)
                            {
                                objectAC.Enabled = true;
                            }

                        }
                        break;
                    case "YO":
                        {
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = true;
                            }
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = false;
                            }
                            if (objectAC != null)
                            {
                                objectAC.Enabled = false;
                            }
                        }
                        break;
                    // "Free" enables all three pickers, leaving the user to choose every object.
                    case "Free":
                        {
                            if (xObjectAC != null)
                            {
                                xObjectAC.Enabled = true;
                            }
                            if (yObjectAC != null)
                            {
                                yObjectAC.Enabled = true;
                            }
                            if (objectAC != null)
                            {
                                objectAC.Enabled = true;
                            }
                        }
                        break;
                }
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBPVersions(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The DataSet is cleared first, so the combo stays empty unless XObject is a
                // BusinessProcess.
                aCtrl.DataSet = null;
                int aBPClassId = Cntx.GetClassId("BusinessProcess");
                AlfaReference xRef = Cntx.GetRefValue(aView.BaseReference, "XObject");
                if (xRef.ClassId == aBPClassId)
                {
                    AlfaSql aSql = new AlfaSql("BusinessProcessVersion", "Name,Version", "Name,Version");
                    // Lists only versions whose VersionOf contains the current process, ordered by
                    // name and version.
                    aSql.Where = "VersionOf Contains " + xRef.ToSqlString();
                    AlfaDataSet aDS = Cntx.GetDataSet(aSql);
                    AlfaReference aBPVersion = Cntx.GetRefValue(aView.BaseReference, "BPVersion");
                    // A blank row inserted at the top lets the user pick "no version"; the current
                    // BPVersion is then selected if it is in the list.
                    aDS.InsertRow(0);
                    aDS.Select(aBPVersion, true);
                    aCtrl.DataSet = aDS;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSelectBusinessProcess(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A BPVersion belongs to the previously chosen process, so it is unlinked before
                // the visibility is recomputed for the new XObject.
                AlfaReference aBPVersion = Cntx.GetRefValue(aView.BaseReference, "BPVersion");
                if(!aBPVersion.IsEmpty)
                    Cntx.RemoveRelation(aView.BaseReference, "BPVersion", aBPVersion);
                CheckBPVersionVisibility(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Shows the BPVersion control only when XObject belongs to the BusinessProcess class,
        /// comparing class ids; a view without that control is left alone.
        /// </summary>
        private void CheckBPVersionVisibility(IAlfaView aView)
        {
            IAlfaControl aVersionCtrl = aView.FindControlByProperty("BPVersion");
            if (aVersionCtrl != null)
            {
                int aBPClassId = Cntx.GetClassId("BusinessProcess");
                AlfaReference xRef = Cntx.GetRefValue(aView.BaseReference, "XObject");
                aVersionCtrl.Visible = (xRef.ClassId == aBPClassId);
            }
        }
        #endregion
    }
}
