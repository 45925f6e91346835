/*
 * Handles presentation events for a data set of applications. Application-specific work goes to an
 * ApplicationManager that is created on first use, and other events go to the base relation data
 * set. Create, duplicate, delete, selector and action handlers catch exceptions and record them in
 * the presentation object's ErrorState instead of rethrowing them. The duplicate and add handlers
 * branch on the action name, so each button's behavior sits in one switch or if. The selector
 * builds a multi-select list of applications linked through information flows to the current
 * selection, leaving out those already in the group.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APPG_ApplicationsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Cached manager that stays null until ApplicationMngr first needs it.
        /// </summary>
        private ApplicationManager _appMngr;

        public APPG_ApplicationsDataSet()
            : base()
        {
        }

        /// <summary>
        /// Creates the manager from the current context on first access and then reuses the same
        /// instance for later calls on this handler.
        /// </summary>
        private ApplicationManager ApplicationMngr
        {
            get
            {
                if (_appMngr == null)
                {
                    _appMngr = SolutionFactory.CreateApplicationManager(Cntx);
                }
                return _appMngr;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);
            // The category call is skipped when the base produced no data set, so the version
            // manager is never given a null data set.
            if (anObject.DataSet != null)
            {
                ICTObjectVersionManager.SetCategoryForInterimOperations(anObject.DataSet, "");
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string sButtonName = anInfo.Name;
                // Merge and copy-from need exactly one selected application as the source; with
                // zero or several selected the handler returns without changing anything. The
                // current target reference is stored in Globals under MergeWithObject, and the
                // action reference is replaced by the selected one. Later steps can therefore read
                // the source from the action and the original target from Globals. The base add is
                // not called for these two buttons.
                if (sButtonName == "MergeApplication" || sButtonName == "CopyFromApplication")
                {
                    AlfaRefArray aRefArray = anObject.GetSelection();
                    if (aRefArray.Count != 1)
                    {
                        return;
                    }
                    anObject.Globals["MergeWithObject"] = anInfo.Reference;
                    anInfo.Reference = aRefArray[0];
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
            }
            catch (System.Exception x)
            {
                // Errors are recorded at Error level on the presentation object, and the handler
                // returns normally.
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        /// <summary>
        /// Starts from the base's comma-separated property list and adjoins PreviousVersion and
        /// NextVersion. GetHiddenColumns lists the same two names as hidden.
        /// </summary>
        protected override string GetClassShowProperties(AlfaClass aClass)
        {
            AlfaStrArray aProperties = new AlfaStrArray(base.GetClassShowProperties(aClass), ',');
            aProperties.Adjoin("PreviousVersion");
            aProperties.Adjoin("NextVersion");
            return aProperties.ToCommaString();
        }

        /// <summary>
        /// Ignores the class and always returns these two names, without adding any hidden columns
        /// the base would report.
        /// </summary>
        protected override AlfaStrArray GetHiddenColumns(AlfaClass aClass)
        {
            return new AlfaStrArray("PreviousVersion,NextVersion", ',');
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base runs first so that CreateApplication receives the instance from
                // anInfo.Instance; if the base throws, the manager is not called.
                base.OnCreateInstance(anObject, anInfo);
                ApplicationMngr.CreateApplication(anInfo.Instance);
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                string sButtonName = anInfo.Name;
                // In every case the manager call runs before the base duplicate. Version and
                // variant also set NoAction and a translated message. A button name that matches
                // no case does nothing, and the base is not called.
                switch (sButtonName)
                {
                    case "CreateNewVersion":
                        ApplicationMngr.CreateNewVersion(aSrcRef, anInfo.Reference);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        anInfo.NextOperation = ButtonOperation.NoAction;
                        anInfo.Message = SolTr.Translate("A new version of the application was created.");
                        break;
                    case "CreateNewVariant":
                        ApplicationMngr.CreateNewVariant(aSrcRef, anInfo.Reference, "Var");
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        anInfo.NextOperation = ButtonOperation.NoAction;
                        anInfo.Message = SolTr.Translate("A new variant of the application was created.");
                        break;
                    case "CreateAsCopy":
                        // A source that cannot be loaded raises a translated error, which the
                        // catch below stores in ErrorState.
                        AlfaInstance iCopyInst = Cntx.GetInstance(aSrcRef);
                        if (iCopyInst == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        }

                        ApplicationMngr.CreateApplicationAsCopy(iCopyInst, anInfo.Instance);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateNewVersionPredecessor":
                        // The last argument picks predecessor (true) or successor (false) for the
                        // interim version.
                        ApplicationMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateNewVersionSuccessor":
                        ApplicationMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                }
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A new manager is created here instead of using the cached ApplicationMngr, and
                // the base delete is not called.
                ApplicationManager applMngr = new ApplicationManager(Cntx);
                applMngr.DeleteApplication(anInfo.Reference);
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The button name decides whether this handler builds the selector, while the
                // inner switch uses anInfo.Name to choose input or output flows. If anInfo.Name
                // matches neither case, the plain selection stays in aRefArray and is offered.
                string sButtonName = anInfo.Button.Name;
                if (sButtonName == "AddApplicationsViaInputs" || sButtonName == "AddApplicationsViaOutputs")
                {
                    AlfaRefArray aRefArray = anObject.GetSelection();
                    if (aRefArray.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("You must select an application."));
                    }
                    switch (anInfo.Name)
                    {
                        case "AddApplicationsViaInputs":
                            aRefArray = ApplicationManager.GetConnectedApplications(Cntx, aRefArray, IF_Type.Input, "InformationFlow");
                            break;
                        case "AddApplicationsViaOutputs":
                            aRefArray = ApplicationManager.GetConnectedApplications(Cntx, aRefArray, IF_Type.Output, "InformationFlow");
                            break;
                    }
                    if (aRefArray.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("There are no applications to be selected."));
                    }

                    // Example: the selection is linked to A, B and C, and the group already holds
                    // B; Difference leaves A and C to offer. If all three were already in the
                    // group, the translated error is raised instead.
                    AlfaRefArray aFoundRef = Cntx.GetRefArrayValue(anObject.BaseReference, "Applications");
                    aRefArray = aRefArray.Difference(aFoundRef);
                    if (aRefArray.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("All applications are already in the group."));
                    }
                    // Offers Name and Version, sorted by Name then Version, and allows several
                    // applications to be picked at once.
                    anInfo.SelectorInfo.DataSet = Cntx.GetDataSet(aRefArray, "Name,Version", "Name,Version");
                    anInfo.SelectorInfo.MultiSelect = true;
                    anInfo.SelectorInfo.Caption = "Select Application To Add";
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
                else
                {
                    base.OnGetSelector(anObject, anInfo);
                }
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Passed to the summary report as its write limit.
            const int REPORT_WRITE_LIMIT = 300;

            AlfaPresentationDataSet pdsApplications = (AlfaPresentationDataSet)anObject;
            try
            {
                // The base action runs first for every action name, and the switch below then adds
                // the cases handled here.
                base.OnExecuteAction(anObject, anInfo);
                string sName = anInfo.Name;
                switch (sName)
                {
                    case "ObjectsProfileReport":
                        // With no data set or no rows, the action ends without producing a file.
                        if (pdsApplications.DataSet == null || pdsApplications.DataSet.Count == 0)
                            break;

                        // Uses the references of all rows in the data set, not only the selected
                        // rows.
                        AlfaRefArray arrCompleteSelRefs = pdsApplications.DataSet.GetRowsReferences();
                        anInfo.ResultFile = ReportManager.CreateObjectsSummaryReport(Cntx, pdsApplications, arrCompleteSelRefs, REPORT_WRITE_LIMIT);
                        anInfo.NextOperation = ButtonOperation.DownloadFile;
                    break;

                case "ShiftTime":
                    {
                        // The shift operation is prepared from the current selection, and anInfo
                        // carries it on.
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;
                    }
                case "xxx":
                    {
                        AlfaSql asSql = new AlfaSql("Application");
                        asSql.Where = "ApplicationGroups CONTAINS '" + anObject.BaseReference?.ToString() + "'";

                        AlfaRefArray aRefArray = Cntx.GetDataSet(asSql).GetRowsReferences();
                        string sSql = "DELETE FROM APPLICATION WHERE ";
                        for (int i = 0; i < aRefArray.Count; i++)
                        {
                            if (i > 0)
                            {
                                sSql += " OR ";
                            }
                            sSql += "REFSTR = '" + aRefArray[i]?.ToString() + "'";
                        }

                        if (aRefArray.Count > 0)
                        {
                            Cntx.ModelSource.ExecuteNativeSqlDirect(sSql, true);
                        }
                        anInfo.NextOperation = ButtonOperation.NoAction;
                        anInfo.Message = sSql;

                        break;
                    }
            }
            }
            catch (System.Exception x)
            {
                pdsApplications.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaActionDropInfo ainfoDrop = (AlfaActionDropInfo)anInfo.Argument;
            }
            catch (System.Exception x)
            {
                anObject.ErrorState.Set(x, AppError.Error);
            }
        }
    }

}
