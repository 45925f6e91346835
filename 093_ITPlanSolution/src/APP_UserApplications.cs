namespace ITPlanSolution
{
    using System;
    using QuanoLix;
    using AlfaCore;
    using ObdaLix;
    using PrideRen;

    [AlfaClass("PresentationObjectHandler")]
    public class APP_UserApplications : ObjectRelationDataSet
    {
        ApplicationManager _appMngr = null;

        public APP_UserApplications() : base()
        {
            // The clipboard is turned off for this list.
            bAllowClipboard = false;
        }

        private ApplicationManager ApplicationMngr
        {
            get
            {
                _appMngr ??= SolutionFactory.CreateApplicationManager(Cntx);
                return _appMngr;
            }
        }

        /// <summary>
        /// The function retrieves the content for the associated presentation dataset object.
        /// The state of the toggle button in the layout reflects the context flag.
        /// </summary>
        /// <param name="anObject">The presentation object</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                ReadDefinition(anObject);
                AlfaReference userRef = AlfaReference.Empty;

                if (Cntx.RightsManager != null)
                    userRef = Cntx.RightsManager.PersonRef;

                // The toggle button only reflects MyObjectsFlag. The query does not read the flag.
                bool myObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                AlfaButton btn = anObject.FindButtonByName("SetPropagation");
                if (btn != null) btn.Checked = myObjects;

                AlfaDataSet dsObjects = null;
                // The version link columns are always added to the configured columns so that the
                // version-aware dataset info can use them.
                AlfaStrArray arr = new(vx.GetDataSetColumns(), ',');
                AlfaStrArray preNextCols = new("PreviousVersion,NextVersion", ',');
                arr.Adjoin(preNextCols);

                // For a user group, the list shows applications that name the group among their
                // responsible groups. Otherwise it shows applications whose responsible user is
                // the current person.
                if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup") //user group manager!
                {
                    AlfaSql sql = new("Application", arr.ToCommaString(), vx.SortProps);
                    sql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    dsObjects = Cntx.GetDataSet(sql);
                }
                else
                {
                    AlfaSql sql = new("Application", arr.ToCommaString(), vx.SortProps);
                    // When there is no rights manager or person, no Where clause is set. The query
                    // then returns every application the user's mandates allow.
                    if (!userRef.IsEmpty)
                        sql.Where = "ResponsibleUser Contains '" + userRef + "'";
                    sql.Mandates = Cntx.UserMandateMask;
                    dsObjects = Cntx.GetDataSet(sql);
                }

                CommonUtil.TranslateStereotype(Cntx, dsObjects);
                vx.CreateDataSetInfo(dsObjects, preNextCols);
                ICTObjectVersionManager.SetCategoryForInterimOperations(dsObjects, "");

                anObject.DataSet = dsObjects;
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Creates a new application (General Information and Variant, Version).
        /// </summary>
        /// <param name="anObject">The object, from which this function is invoked.</param>
        /// <param name="anInfo">Information describing the context in which this functions is invoked.</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base class creates the instance first, and only then does the manager
                // complete it as an application.
                base.OnCreateInstance(anObject, anInfo);
                ApplicationMngr.CreateApplication(anInfo.Instance);
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Duplicates an existing instance.
        /// The new instance will be a Variant, which inherits the type-specific instance information.
        /// In addition the function will create a new relation to the provided instance (new variant or new version) and 
        /// it will copy all relations defined in the enablement information for copying.
        /// </summary>
        /// <param name="anObject"></param>
        /// <param name="anInfo"></param>
        /// <param name="aSrcRef"></param>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Action names not listed here do nothing, and the base handler is not called for
                // them.
                switch (anInfo.Name)
                {
                    case "CreateNewVersion":
                    case "CreateNewVersionSimple":
                        // Each duplicate action calls the manager before the base handler.
                        ApplicationMngr.CreateNewVersion(aSrcRef, anInfo.Reference);
                        //call base class instance
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateNewVariant":
                    case "CreateNewVariantSimple":
                        ApplicationMngr.CreateNewVariant(aSrcRef, anInfo.Reference, "Var");
                        //call base class instance
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateAsCopy":
                        // A copy needs the full source instance, and it fails with a message if
                        // the source no longer exists.
                        AlfaInstance baseInst = Cntx.GetInstance(aSrcRef);
                        if (baseInst == null) throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                        ApplicationMngr.CreateApplicationAsCopy(baseInst, anInfo.Instance);
                        //call base class instance
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    // The boolean selects whether the interim version is created as a predecessor
                    // or as a successor of the source.
                    case "CreateNewVersionPredecessor":
                        ApplicationMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
                        //call base class instance
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                    case "CreateNewVersionSuccessor":
                        ApplicationMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
                        //call base class instance
                        base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                        break;
                }
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Add instance for this presentation data set.
        /// Adding instances is normally not allowed and must be overwritten for very specific cases.
        ///
        /// The method must analyze the action and check whether the instance should be added or
        /// the migration procedure MergeApplication must be invoked.
        ///
        /// To distinguish the two cases in this solution both commands are taken from different menus.CopyFromApplication
        /// </summary>
        /// <param name="anObject">The object, from which this function is invoked.</param>
        /// <param name="anInfo">Information describing the context in which this functions is invoked.</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For CopyFromApplication nothing is added. The dropped reference is stored as
                // MergeWithObject, and the action is redirected to the single selected row.
                if (anInfo.Name == "CopyFromApplication")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    // Nothing happens unless exactly one row is selected.
                    if (selection.Count != 1) return;
                    anObject.Globals["MergeWithObject"] = anInfo.Reference;
                    anInfo.Reference = selection[0];
                }
                else base.OnAddInstance(anObject, anInfo);
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// The method will delete the selected applications,
        /// but it needs to take care of the relations of instances, which are related to
        /// the deleted application instances and especially those which are considered to be blocking.
        /// The method will automatically delete the blocking relations.
        /// </summary>
        /// <param name="anObject">The associated presentation data set object.</param>
        /// <param name="anInfo">Information about the action context.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A new manager is built here rather than using the cached ApplicationMngr
                // property.
                ApplicationManager appMngr = new(Cntx);
                appMngr.DeleteApplication(anInfo.Reference);
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "&MultiEdit":
                        {
                            AlfaDataSet dsObjects = anObject.DataSet;
                            // Multi-edit needs rows to edit. The dataset is handed to the edit
                            // through Globals.
                            if (dsObjects == null || dsObjects.Count == 0)
                                throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
                            // Without a base object, a temporary CntxDummy instance stands in as
                            // the edit instance.
                            if (anObject.BaseReference.IsEmpty)
                            {
                                var tmpInstance = Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = tmpInstance;
                            }
                            anObject.Globals["MultiEditDataSet"] = dsObjects;
                        }
                        break;
                    case "&MultiEdit2":
                        {
                            if (anObject.BaseReference.IsEmpty)
                            {
                                var tmpInstance = Cntx.CreateTmpInstance("CntxDummy");
                                anInfo.Instance = tmpInstance;
                            }
                        }
                        break;
                    // Plain edit actions are accepted without any preparation and are not passed
                    // to the base handler.
                    case "&Edit":
                        break;
                    case "&Editsimple":
                        break;
                    default:
                        base.OnBeforeEdit(anObject, anInfo);
                        break;
                }
            }
            catch (System.Exception appException)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(appException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShiftTime":
                        ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                        break;
                    case "SetPropagation":
                        // Toggles the context flag and updates the context instance so that the
                        // view can pick up the new state.
                        bool myObjects = Cntx.GetBoolValue(anObject.ContextReference, "MyObjectsFlag");
                        Cntx.PutValue(anObject.ContextReference, "MyObjectsFlag", !myObjects);
                        anObject.View.UpdateContextInstance();
                        break;
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }
    }
}
