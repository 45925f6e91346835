/*
 * Configures and runs a data-set report view that lists captured artifacts and adds bulk-edit
 * tooling to it. CreateView builds a default view definition when the report has none, with a
 * parameters panel, a submit button and a Presentation/DataSet control bound to presentation
 * object PO1. It then uses the report's Template to choose a source presentation object and a
 * handler class, copying that object's buttons and registering the event methods. At runtime
 * OnEnterView restores column settings from the context and reads the XML report definition stored
 * on the DataSet control; when that definition names an editable class-view report, it adds Bulk
 * Edit buttons. OnBeforeEdit later uses the cached _editableReportDef and PrepareBulkEditData to
 * put the selected rows and configuration into the presentation object's globals for the editor
 * views, while EnumerateUsedObjects and RenameUsedObject expose that referenced report name to the
 * metamodel.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Collections.Generic;
using System.Linq;
using QuanoLix.Cryptography;
using QuanoLix.Utilities;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// The event names that CreateView registers on the DataSet control (OnCreateInstance,
    /// OnBeforeEdit, OnExecuteAction and others) match the AlfaMethod attributes on the handlers
    /// below.
    /// </summary>
    [AlfaClass("ViewHandler")]
	public class CaptureArtifactReport : CustomReport_ViewHandler, IMetamodelObjectsConsumer
	{
	    /// <summary>
	    /// OnBeforeEdit assigns this to anInfo.Instance for the MultiEdit and bulk-edit actions;
	    /// OnEnterView sets it to the first CntxExplorerRoot instance, or to a temporary instance
	    /// when none exists.
	    /// </summary>
	    protected AlfaInstance tmpInst;

        /// <summary>
        /// Parsed again on every OnEnterView from the view's DataSet control; it is null when the
        /// view carries no XML definition.
        /// </summary>
        private CaptureArtifactReportDef _reportDef;
        /// <summary>
        /// Set only when the linked editable report exists and names a class, and reset to null
        /// otherwise; PrepareBulkEditData and the bulk-edit branches of OnBeforeEdit dereference it
        /// directly, so they depend on CreateEditableEnvironmentIfAny having set it first.
        /// </summary>
        private EditableClassViewReportDef _editableReportDef;
        /// <summary>
        /// Serves three purposes: the name of the top-level bulk-edit button, an action name
        /// handled in OnBeforeEdit, and the marker showing that the view already has bulk editing.
        /// </summary>
        private const string EditableViewButtonName = "&BulkEdit";
        /// <summary>
        /// Child-button and action name for editing individual values in the table editor.
        /// </summary>
        private const string EditableViewEditAll = "BulkEditAll";
        /// <summary>
        /// Child-button and action names for the set-same-value modes; OnBeforeEdit maps each one
        /// to an EditableClassView_EditData.SetAllModeType.
        /// </summary>
        private const string EditableViewEditProperties = "BulkEditProperties";
        private const string EditableViewEditRoles = "BulkEditRoles";
        private const string EditableViewEditIndicators = "BulkEditIndicators";

        /// <summary>
        /// Yields at most one identifier: the editable class-view report named in this report's
        /// definition. It yields nothing when the consumer is not an AlfaReport, when the type
        /// filter is something other than "Report", when there is no definition, or when the name
        /// is empty. Because it is an iterator, the body runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null)
        {
            AlfaReport report = aConsumer as AlfaReport;
            if (report != null)
            {
                // A null type filter means the caller wants every type.
                if (anObjectsType == null || anObjectsType == "Report")
                {
                    var reportDef = CaptureArtifactReport.ReadReportDef(report.ViewDef);
                    if (reportDef != null && reportDef.EditableClassViewReportName.HasContent())
                    {
                        yield return new MetamodelObjectIdentifier("Report", reportDef.EditableClassViewReportName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the stored reference equals the old name and the new name differs
        /// from it. The changed definition is serialized back onto the DataSet control so the new
        /// name is kept in ViewDef.
        /// </summary>
        public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
        {
            AlfaReport report = aConsumer as AlfaReport;
            if (report != null
                && anId.Type == "Report"
                && !string.Equals(anId.Name, aNewName))
            {
                CaptureArtifactReportDef reportDef = CaptureArtifactReport.ReadReportDef(report.ViewDef);
                if (reportDef != null
                    && reportDef.EditableClassViewReportName == anId.Name)
                {
                    reportDef.EditableClassViewReportName = aNewName;
                    CaptureArtifactReport.GetRootControlDef(report.ViewDef).XmlDef = XmlSerializableUtils.WriteXml(reportDef);
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Returns the first control in the view tree with Type "Presentation" and SubType
		/// "DataSet", or null when there is none; that control's XmlDef holds the report
		/// definition.
		/// </summary>
		public static AlfaControlDef GetRootControlDef(AlfaViewDef aViewDef)
		{
		    return aViewDef.TraverseControlDefs().FirstOrDefault(ctrl => ctrl.Type == "Presentation" && ctrl.SubType == "DataSet");
		}
		
		/// <summary>
		/// Returns null for a null view, a missing DataSet control or an empty XmlDef. Otherwise it
		/// returns a new definition filled from the XML under the root element
		/// "CaptureArtifactReportDef".
		/// </summary>
		public static CaptureArtifactReportDef ReadReportDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
			{
				return null;
			}
			// The null-conditional operator turns a missing DataSet control into a null string,
			// which the check below rejects.
			string xmlDef = CaptureArtifactReport.GetRootControlDef(aViewDef)?.XmlDef;
			if (xmlDef.IsEmptyOrNull())
			{
				return null;
			}
			CaptureArtifactReportDef aDef = new CaptureArtifactReportDef();
			XmlSerializableUtils.ReadXml(aDef, "CaptureArtifactReportDef", xmlDef);
			return aDef;
		}
		
		/// <summary>
		/// Works in two phases. The first builds a default view only when the report has none. The
		/// second runs for new and existing views alike: it locates the DataSet control, makes sure
		/// the first presentation object is named and bound as PO1, and, for a recognised Template,
		/// copies buttons from a named presentation object and sets the handler assembly class. An
		/// unrecognised Template changes only the PO1 naming and binding.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = aReport.ViewDef;
			if (viewDef == null)
			{
				viewDef = new AlfaViewDef();
				viewDef.CanCreateBookmark = true;
				viewDef.OwnerTag = aReport;
				viewDef.Name = "Report_View";
				viewDef.Caption = aReport.Caption.TranslateMM();
				viewDef.SaveContext = true;
				viewDef.Type = AlfaViewDef.Types.GraphicView;
				viewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
				viewDef.Accessibility = AlfaAccessibility.Public;
				// The view's entry event is bound to the OnEnterView override below.
				AlfaMethod alfaMethod = new AlfaMethod("OnEnterView", "OnEnterView");
				viewDef.Methods.Add(alfaMethod);
				// Collapsible panel docked at the top; it holds the submit button.
				AlfaControlDef alfaControlDef = new AlfaControlDef();
				alfaControlDef.Name = "ParametersPanel";
				alfaControlDef.Collapsable = true;
				alfaControlDef.Type = "Panel";
				alfaControlDef.Dock = "Top";
				alfaControlDef.Height = 87;
				alfaControlDef.TabIndex = 0;
				viewDef.Controls.Add(alfaControlDef);
				AlfaControlDef alfaControlDef2 = new AlfaControlDef();
				alfaControlDef2.Name = "SubmitButton";
				alfaControlDef2.Type = "Button";
				alfaControlDef2.DefaultButton = true;
				alfaControlDef2.Height = 20;
				alfaControlDef2.Width = 100;
				alfaControlDef2.Caption = "Update";
				alfaControlDef2.Submit = true;
				alfaControlDef2.Left = 300;
				alfaControlDef2.Top = 20;
				alfaControlDef2.TabIndex = 0;
				// Clicking the button raises OnClickSubmit through the OnButtonClick event.
				alfaControlDef2.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
				alfaControlDef.Controls.Add(alfaControlDef2);
				alfaControlDef2 = new AlfaControlDef();
				alfaControlDef2.Name = "DataSet";
				alfaControlDef2.Type = "Presentation";
				alfaControlDef2.SubType = "DataSet";
				alfaControlDef2.Dock = "Fill";
				alfaControlDef2.RefreshOnSubmit = true;
				// Binds the grid to the presentation object named PO1 created just below.
				alfaControlDef2.Source = "PO1";
				alfaControlDef2.TabIndex = 1;
				viewDef.Controls.Add(alfaControlDef2);
				AlfaPresentationDef alfaPresentationDef = new AlfaPresentationDef();
				viewDef.PresentationObjects.Add(alfaPresentationDef);
				alfaPresentationDef.Name = "PO1";
				alfaPresentationDef.HasActionButton = false;
				alfaPresentationDef.HasDeleteButton = false;
				alfaPresentationDef.HasDetachButton = false;
				alfaPresentationDef.HasEditButton = false;
				alfaPresentationDef.HasShowButton = false;
				alfaPresentationDef.HasExportButton = true;
				alfaPresentationDef.HasNavigateButton = true;
				alfaPresentationDef.HasToolBar = true;
				alfaPresentationDef.HasCaptionBar = true;
				alfaPresentationDef.HasZoomButton = false;
				// Artifact items can be navigated and nothing else; the delete, detach, edit and
				// show actions are all off.
				AlfaPresentationItemDef alfaPresentationItemDef = new AlfaPresentationItemDef("Artifact");
				alfaPresentationItemDef.CanDelete = false;
				alfaPresentationItemDef.CanDetach = false;
				alfaPresentationItemDef.CanEdit = false;
				alfaPresentationItemDef.CanShow = false;
				alfaPresentationItemDef.CanNavigate = true;
				alfaPresentationDef.Items.Add(alfaPresentationItemDef);
                // The publication control is added next to the DataSet control only when the
                // report has publication definitions.
                if (aReport.PublicationDefs.Count > 0)
                {
                    aReport.InsertPublicationControl(viewDef, alfaControlDef2);
                }
                aReport.ViewDef = viewDef;
                // The view is stored twice: as the object and as its XML text.
                aReport.View = XmlSerializableUtils.WriteXml(viewDef);
			}
			AlfaControlDef alfaControlDef3 = null;
			if (viewDef != null)
			{
                // Applies the same Type/SubType test as GetRootControlDef and stops at the first
                // match.
                var controlDefArray = viewDef.GetAllControls();
				for (int i = 0; i < controlDefArray.Count; i++)
				{                    
					var controlDef = controlDefArray[i];
					if (controlDef.Type.Equals("Presentation") && controlDef.SubType.Equals("DataSet"))
                    {
                        alfaControlDef3 = controlDef;
                        break;
                    }
				}
			}
			// An existing view without a DataSet control cannot be configured, so it is rejected.
			if (alfaControlDef3 == null)
			{
				throw new AlfaSolutionException(SolTr.Translate(SolTr.Translate("Control with type Presentation and subtype DataSet has not been found in the view.")));
			}
			AlfaPresentationDef alfaPresentationDef2 = null;
			// Only the first presentation object is used, and it is created when the list is
			// empty; whatever its earlier name, it is renamed PO1 and the DataSet control is
			// pointed at it.
			if (viewDef.PresentationObjects.Count > 0)
			{
				alfaPresentationDef2 = viewDef.PresentationObjects[0];
			}
			else
			{
				alfaPresentationDef2 = new AlfaPresentationDef();
				viewDef.PresentationObjects.Add(alfaPresentationDef2);
			}
			string text = "PO1";
			alfaPresentationDef2.Name = text;
			alfaControlDef3.Source = "PO1";
			string s = "";
			string assemblyClass = "ITPlanSolution.CaptureArtifactReport";
			// The Template picks the source presentation object s and the handler class. For
			// example, "CaptureDevices" gives DVC_UserDevices with this class as handler. Any
			// other Template leaves s empty, and the configuration block below is skipped.
			switch (aReport.Template)
			{
			case "CaptureApplications":
				s = "APP_UserApplications";
				assemblyClass = "ITPlanSolution.CaptureApplicationsReport";
				break;
			case "CaptureComponents":
				s = "COM_UserComponents";
				assemblyClass = "ITPlanSolution.CaptureComponentsReport";
				break;
			case "CaptureICTObjects":
				s = "ICTO_UserICTObjects";
				assemblyClass = "ITPlanSolution.CaptureArtifactReport";
				break;
			case "CapturePeripherals":
				s = "PRF_UserPeripherals";
				assemblyClass = "ITPlanSolution.CaptureArtifactReport";
				break;
			case "CaptureDevices":
				s = "DVC_UserDevices";
				assemblyClass = "ITPlanSolution.CaptureArtifactReport";
				break;
			case "CaptureServiceProducts":
				s = "SRVPRDG_Cupture";
				assemblyClass = "ITPlanSolution.CaptureServiceProductsReport";
				break;
			case "CaptureProjects":
				s = "PRJ_CaptureProjects";
				assemblyClass = "ITPlanSolution.CaptureProjectsReport";
				break;
			case "CaptureDemands":
				s = "DEM_ManagementDataSet";
				assemblyClass = "ITPlanSolution.CaptureDemandsReport";
				break;
			case "CaptureVendorProducts":
				s = "VP_UserVendorProducts";
				assemblyClass = "ITPlanSolution.CaptureVendorProductsReport";
				break;
			case "CaptureVendors":
				s = "VDR_UserVendors";
				assemblyClass = "ITPlanSolution.CaptureTP_ArtifactReport";
				break;
			case "CaptureContracts":
				s = "CNTR_UserContracts";
				assemblyClass = "ITPlanSolution.CaptureContractsReport";
				break;
			case "CaptureIssues":
				s = "ObjectIssues";
				assemblyClass = "ITPlanSolution.CaptureIssuesReport";
				// Issue lists also get an edit button.
				if (alfaPresentationDef2 != null)
				{
					alfaPresentationDef2.HasEditButton = true;
				}
				break;
			case "CaptureInformationFlows":
				s = "IF_CaptureInformationFlows";
				assemblyClass = "ITPlanSolution.CaptureInformationFlowsReport";
				// For information flows, the edit button is enabled and an InformationFlow item
				// type is added; it can be edited through the IF_APP_Editor view and detached, but
				// not deleted.
				if (alfaPresentationDef2 != null)
				{
					alfaPresentationDef2.HasEditButton = true;
					AlfaPresentationItemDef alfaPresentationItemDef2 = new AlfaPresentationItemDef("InformationFlow");
					alfaPresentationItemDef2.CanDelete = false;
					alfaPresentationItemDef2.CanDetach = true;
					alfaPresentationItemDef2.CanEdit = true;
					alfaPresentationItemDef2.CanShow = false;
					alfaPresentationItemDef2.CanNavigate = true;
					alfaPresentationDef2.Items.Add(alfaPresentationItemDef2);
					alfaPresentationItemDef2.EditView = "IF_APP_Editor";
				}
				break;
			}
			if (!string.IsNullOrEmpty(s))
			{
				aReport.ViewDef.AssemblyClass = assemblyClass;
				aReport.ViewDef.AssemblyName = "ITPlan";
				// The source presentation object must exist in the view manager; if it does not,
				// the method throws.
				AlfaPresentationDef presentationDef = ms.ViewManager.GetPresentationDef(s);
				if (presentationDef == null)
				{
					throw new Exception(string.Format(SolTr.Translate("Presentation object {0} does not exist."), s));
				}
				alfaPresentationDef2.Name = text;
				// Delete comes from HasDeleteButton here, and the loop below does not copy the
				// source's ViewOptions, View or &Delete buttons.
				alfaPresentationDef2.HasDeleteButton = true;
				for (int j = 0; j < presentationDef.Buttons.Count; j++)
				{
					if (!presentationDef.Buttons[j].Name.Equals("ViewOptions") && !presentationDef.Buttons[j].Name.Equals("View") && !presentationDef.Buttons[j].Name.Equals("&Delete"))
					{
						// Each kept button is copied through the AlfaButton constructor and
						// appended to PO1's buttons.
						AlfaButton value = new AlfaButton(presentationDef.Buttons[j]);
						alfaPresentationDef2.Buttons.Add(value);
					}
				}
				var allButtonArray = alfaPresentationDef2.GetAllButtons();
				for (int j = 0; j < allButtonArray.Count; j++)
				{
					var button = allButtonArray[j];
                    // ShiftTime buttons take their stereotypes from the report's comma-separated
                    // Parameters; for example, "A,B" gives two stereotypes. InitPresentationObject
                    // later builds the button captions from these.
                    if (button.Operation == ButtonOperation.ShiftTime && !string.IsNullOrEmpty(aReport.Parameters))
                    {
                        AlfaStrArray a = new AlfaStrArray(aReport.Parameters, ',');
                        button.Stereotypes.Set(a);
                    }
				}
				AlfaMethodArray methods = alfaControlDef3.Methods;
				// When a method with the same event type already exists, only its name is
				// replaced; otherwise the method is added. This keeps a single entry for each
				// event type.
				void adjoinMethod(AlfaMethodArray mtds, AlfaMethod aMethod)
				{
					AlfaMethod alfaMethod2 = mtds.FindByType(aMethod.Type);
					if (alfaMethod2 != null)
					{
						alfaMethod2.Name = aMethod.Name;
					}
					else
					{
						mtds.Add(aMethod);
					}
				}
				// The OnGetPresentationData event is routed to a method named OnGetSqlDataSet.
				adjoinMethod(methods, new AlfaMethod("OnGetSqlDataSet", "OnGetPresentationData"));
				adjoinMethod(methods, new AlfaMethod("OnCreateInstance", "OnCreateInstance"));
				adjoinMethod(methods, new AlfaMethod("OnDuplicateInstance", "OnDuplicateInstance"));
				adjoinMethod(methods, new AlfaMethod("OnAddInstance", "OnAddInstance"));
				adjoinMethod(methods, new AlfaMethod("OnDeleteInstance", "OnDeleteInstance"));
				adjoinMethod(methods, new AlfaMethod("OnBeforeEdit", "OnBeforeEdit"));
				adjoinMethod(methods, new AlfaMethod("OnAfterEdit", "OnAfterEdit"));
				adjoinMethod(methods, new AlfaMethod("OnGetSelector", "OnGetSelector"));
				adjoinMethod(methods, new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			}
		}

        /// <summary>
        /// Runs in this order: the base setup, the config button, the editable environment, the
        /// column settings and then tmpInst. Any exception is recorded in the view's ErrorState
        /// rather than thrown, and the steps after the failing one do not run.
        /// </summary>
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);
                var alfaView = (AlfaView)aView;
                CreateConfigButton(alfaView);
                CreateEditableEnvironmentIfAny(alfaView);
                // Column lists come from the context as '|'-separated strings. An empty
                // visible-columns value leaves visibleColumns as it was, while an empty reordered
                // value resets reorderedColumns to an empty list.
                string s = aView.GetCntxStrValue(":VISIBLE_COLUMNS");
                if (!string.IsNullOrEmpty(s))
                {
                    visibleColumns = new AlfaStrArray(s, '|');
                }

                s = aView.GetCntxStrValue(":REORDERED_COLUMNS");
                if (!string.IsNullOrEmpty(s))
                {
                    reorderedColumns = new AlfaStrArray(s, '|');
                }
                else
                {
                    reorderedColumns = new AlfaStrArray();                    
                }

                AlfaClass alfaClass = Cntx.FindClassByName("CntxExplorerRoot");
                AlfaInstArray alfaInstArray = new AlfaInstArray();
                Cntx.ModelSource.GetClassInstances(alfaClass, alfaInstArray);
                // The existing root instance is reused when there is one; only when none exists is
                // a temporary instance created.
                if (alfaInstArray.Count > 0)
                {
                    tmpInst = alfaInstArray[0];
                }
                else
                {
                    tmpInst = Cntx.ModelSource.CreateTmpInstance(alfaClass);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);                
            }
        }

        /// <summary>
        /// Rebuilds the captions of ShiftTime buttons that carry stereotypes, using the translated
        /// captions of the matching stereotypes on the button's class. Names not found on the class
        /// are skipped, and the caption stays unchanged when none match. For example, A gives
        /// "Create New A...", and A, B, C gives "Create New A, B or C...".
        /// </summary>
        protected override void InitPresentationObject(AlfaPresentationObject anObject)
        {
            base.InitPresentationObject(anObject);
            var allBtns = new AlfaButtonArray();
            anObject.RootButton.GetAllChildren(allBtns);
            foreach (var btn in allBtns)
            {
                if (btn.Operation == ButtonOperation.ShiftTime && btn.Stereotypes.Count > 0)
                {
                    var cls = Cntx.FindClassByName(btn.ClassName);
                    if (cls != null && cls.HasStereotypes)
                    {
                        AlfaStrArray stereotypesList = new AlfaStrArray();
                        foreach(var name in btn.Stereotypes)
                        {
                            var ster = cls.Stereotypes.Find(name);
                            if (ster != null)
                            {
                                stereotypesList.Add(ster.Caption.TranslateMM());
                            }
                        }

                        if (stereotypesList.Count > 0)
                        {
                            if (stereotypesList.Count == 1)
                            {
                                btn.Caption = string.Format(SolTr.Translate("Create New {0}..."), stereotypesList.ToDelimeterString(", "));
                            }
                            else
                            {
                                // The last caption is taken out so it can be joined with "or"
                                // instead of a comma.
                                var index = stereotypesList.Count -1;
                                var last = stereotypesList[index];
                                stereotypesList.RemoveAt(index);
                                btn.Caption = string.Format(SolTr.Translate("Create New {0} or {1}..."), stereotypesList.ToDelimeterString(", "), last);
                            }
                        }
                    }
                }
            }
        }

        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// Acts only on the "CreateAsCopy" action for an ICTObject source, copying the source into
        /// anInfo.Instance; every other case does nothing. A missing source instance is reported
        /// through the object's ErrorState.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            var className = Cntx.GetClassName(aSrcRef);
            try
            {
                if (anInfo.Name == "CreateAsCopy" && className == "ICTObject")
                {
                    var ictobject = Cntx.GetInstance(aSrcRef);
                    if (ictobject == null)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
                    }
                    ICTObjectManager.CreateICTObjectAsCopy(Cntx, ictobject, anInfo.Instance);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

		[AlfaMethod("ViewHandler", "OnDeleteInstance")]
		public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		/// <summary>
		/// Each recognised action sets anInfo.Instance to tmpInst and places its data in
		/// anObject.Globals for the edit view it opens; unrecognised action names are left
		/// untouched. Exceptions are recorded in the ErrorState.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnBeforeEdit")]
		public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case EditableViewEditProperties:
					case EditableViewEditRoles:
					case EditableViewEditIndicators:
						anInfo.Instance = tmpInst;
						// When the object is not a data set, this returns null, and only the
						// instance assignment above takes effect.
						var cvData = PrepareBulkEditData(anObject);
						if (cvData == null)
						{
						    break;
						}
						// The action name picks the mode; for example, BulkEditRoles gives Roles,
						// and any other name reaching this point gives Indicators.
						cvData.SetAllMode = anInfo.Name == EditableViewEditProperties 
						    ? EditableClassView_EditData.SetAllModeType.Properties 
						    : (anInfo.Name == EditableViewEditRoles 
						        ? EditableClassView_EditData.SetAllModeType.Roles 
						        : EditableClassView_EditData.SetAllModeType.Indicators);
						cvData.StoreInGlobalData(anObject);
						// The set-all editor also receives the configuration, stored under the key
						// "EditableClassView_ConfigurationData", which holds the report
						// definition, the runtime properties data set, a user configuration
						// manager and the frozen-column count.
						var configData = new EditableClassView_ConfigurationData()
						{
						    ReportDef = _editableReportDef,
                            PropertiesDs = _editableReportDef.CreatePropsDataSet(Cntx.ModelSource, _editableReportDef.ClassName, EditableClassViewReportDef.PropDataSetFillMode.Runtime),
                            ConfigurationManager = new EditableClassView_UserConfigurationManager(Cntx, wj.Name),
						    NumberOfFrozenColumns = _editableReportDef.NumberOfFrozenColumns
						};
						anObject.Globals[nameof(EditableClassView_ConfigurationData)] = configData;
						break;
					// MultiEdit needs a non-empty data set; the exception thrown for an empty one
					// ends up in ErrorState, and nothing is stored in that case.
					case "&MultiEdit":
						anInfo.Instance = tmpInst;
						var ds = anObject.DataSet;
						if (ds == null || ds.Count == 0)
						{
							throw new AlfaSolutionException(SolTr.Translate("There are no objects to edit."));
						}
						anObject.Globals["MultiEditDataSet"] = ds;
						break;
					case "&MultiEdit2":
						anInfo.Instance = tmpInst;
						break;
                    // Table editing, opened from the child button or from the single-mode
                    // &BulkEdit button, stores only the edit data and no configuration.
                    case EditableViewEditAll:
                    case EditableViewButtonName:
						anInfo.Instance = tmpInst;
                        if (PrepareBulkEditData(anObject) is EditableClassView_EditData editData)
						{
						    editData.StoreInGlobalData(anObject);
						}
                        break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


        /// <summary>
        /// ShiftTime is prepared here from the current selection; every other action goes to the
        /// base handler, and any exception is recorded in ErrorState.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                if (anInfo.Name == "ShiftTime")
                {
                    ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
		public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
		{
		}

		[AlfaMethod("ViewHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

        /// <summary>
        /// Each early return leaves the view without added bulk-edit buttons. When the button
        /// already exists in the view definition, _editableReportDef is still loaded first, so
        /// OnBeforeEdit can serve that existing button.
        /// </summary>
        private void CreateEditableEnvironmentIfAny(IAlfaView aView)
        {
            // A field type qualifies when at least one of its fields is shown in the editor, is
            // not view-only and has no defined custom enum provider.
            bool hasBulkEditable(EditableClassViewReportDef.EditableFieldType t) => _editableReportDef.OrderedFields.Any(k => k.FieldType == t && k.IsShownInEditor && !k.IsViewOnly && (k.CustomEnumProvider == null || !k.CustomEnumProvider.IsDefined()));

            _reportDef = ReadReportDef(wj.ViewDef);
            if (_reportDef == null)
            {
                return;
            }
            if (_reportDef.EditableClassViewReportName.IsEmptyOrNull())
            {
                return;
            }
            if (aView.ViewDef.PresentationObjects.Count == 0)
            {
                return;
            }
            var p = aView.ViewDef.PresentationObjects[0];
            // This is checked before the editable report is looked up but only acted on after
            // _editableReportDef has been set.
            bool hasBulkEditButton = p.Buttons.FindByName(EditableViewButtonName) != null;
            var editableClassViewReport = Cntx.ModelSource.ReportManager.GetReport(_reportDef.EditableClassViewReportName);
            if (editableClassViewReport == null)
            {
                return;
            }
            _editableReportDef = EditableClassViewReportHandler.ReadReportDef(editableClassViewReport.ViewDef);
            if (_editableReportDef == null || _editableReportDef.ClassName.IsEmptyOrNull())
            {
                _editableReportDef = null;
                return;
            }
            if (hasBulkEditButton)
            {
                return;
            }

            // Starts with all three set-same-value modes and removes each one whose field type has
            // no qualifying field.
            var mods = new List<string>() { EditableViewEditProperties, EditableViewEditRoles, EditableViewEditIndicators };
            var modNames = new Dictionary<string, string>()
            {
                { EditableViewEditProperties, SolTr.Translate("Set Same Value for Select Properties") }, 
                { EditableViewEditRoles, SolTr.Translate("Set Same Value for Select Roles") }, 
                { EditableViewEditIndicators, SolTr.Translate("Set Same Value for Select Indicators") }
            };
            if (!hasBulkEditable(EditableClassViewReportDef.EditableFieldType.ClassProperty))
            {
                mods.Remove(EditableViewEditProperties);
            }
            if (!hasBulkEditable(EditableClassViewReportDef.EditableFieldType.RoleType))
            {
                mods.Remove(EditableViewEditRoles);
            }
            if (!hasBulkEditable(EditableClassViewReportDef.EditableFieldType.Indicator))
            {
                mods.Remove(EditableViewEditIndicators);
            }
            if (mods.Count == 0)
            {
                return;
            }
            // With exactly one qualifying mode, a single GroupEdit button opens the table editor
            // directly, and no set-same-value option is added.
            if (mods.Count == 1)
            {
                var btn = new AlfaButton()
                {
                    Name = EditableViewButtonName,
                    Caption = SolTr.Translate("Bulk Edit"),
                    Operation = ButtonOperation.GroupEdit,
                    ApplyTo = "Selection",
                    Transaction = false,
                    View = "EditableClassView_Editor",
                    MultiSelect = true,
                    DisableInShowMode = false
                };
                p.Buttons.Add(btn);
            }
            else
            {
                // With two or three modes, a parent button gets a non-transactional table-editor
                // child plus one child per mode, each of which runs in a transaction and opens
                // EditableClassView_SetAll_Editor. For example, qualifying properties and
                // indicators give three children.
                var btn = new AlfaButton()
                {
                    Name = EditableViewButtonName,
                    Caption = SolTr.Translate("Bulk Edit...")
                };
                p.Buttons.Add(btn);
                var btn1 = btn.CreateChildButton();
                btn1.Name = EditableViewEditAll;
                btn1.Caption = SolTr.Translate("Edit Individual Values in Table");
                btn1.Operation = ButtonOperation.GroupEdit;
                btn1.ApplyTo = "Selection";
                btn1.Transaction = false;
                btn1.View = "EditableClassView_Editor";
                btn1.MultiSelect = true;
                btn1.DisableInShowMode = false;
                foreach (var m in mods)
                {
                    var btnChild = btn.CreateChildButton();
                    btnChild.Name = m;
                    btnChild.Caption = modNames[m];
                    btnChild.Operation = ButtonOperation.GroupEdit;
                    btnChild.ApplyTo = "Selection";
                    btnChild.Transaction = true;
                    btnChild.View = "EditableClassView_SetAll_Editor";
                    btnChild.MultiSelect = true;
                    btnChild.DisableInShowMode = false;
                }
            }

        }

        /// <summary>
        /// Returns null when the object is not a data set. Otherwise it builds editable
        /// presentation data for the selected rows only, using the runtime properties data set, and
        /// packages it with the report definition, the included properties, the context and base
        /// references, and an enum-parameter mapping context taken from the view.
        /// </summary>
        private EditableClassView_EditData PrepareBulkEditData(AlfaPresentationObject anObject)
        {
            var ds = anObject as AlfaPresentationDataSet;
            if (ds == null)
            {
                return null;
            }
            var preparedArgumentsDs = _editableReportDef.CreatePropsDataSet(Cntx.ModelSource, Cntx.FindClassByName(_editableReportDef.ClassName), EditableClassViewReportDef.PropDataSetFillMode.Runtime);
            // Only rows marked IsSelected are passed on; with no selection the reference array is
            // empty.
            var selectedRefs = new AlfaRefArray(AlfaCoreClassesExtensions.Enumerate(ds.DataSet.Rows).Where(r => r.IsSelected).Select(r => r.Reference));
            var boDs = EditableClassViewReportHandler.CreatePresentationData(Cntx, selectedRefs, _editableReportDef, preparedArgumentsDs, _editableReportDef.NumberOfFrozenColumns);
            // Every row of the new data set is marked selected before it goes to the editor.
            boDs.SelectAll(true);
            var objectsToEdit = new EditableClassView_EditData()
            {
                ObjectsToEdit = boDs,
                ReportDef = _editableReportDef,
                IncludedProperties = _editableReportDef.GetIncludedProperties(preparedArgumentsDs),
                ContextRef = anObject.ContextReference,
                BaseRef = anObject.BaseReference,
                SavedParametersMappingContext = EditableClassViewEnumProviderParametersMappingManager.InitializeMappingContext(anObject.View, boDs)
            };
            return objectsToEdit;
        }
	}
}
