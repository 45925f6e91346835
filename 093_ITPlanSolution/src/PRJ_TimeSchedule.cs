/*
 * Builds the tree-shaped data set behind a project schedule view and handles that view's actions.
 * OnGetData reads the display flags from the context instance and creates the project and resource
 * managers once. It then adds one column per shown SkillRequest property and fills the rows
 * through the recursive CreateProjectDataSet. That recursion records project, skill and resource
 * colours in hashtables, and CreateLegend turns them into legend groups afterwards. Most action
 * handlers resolve the target project with GetSelectedProject, check edit rights and delegate to
 * ProjectManager or ResourceManager. prjNode is rebuilt on each OnGetData and read by UpdateMenu,
 * OnGetSelector and OnBeforeEdit, while Globals entries carry template references from
 * OnDuplicateInstance to OnAfterEdit.
 */
namespace ITPlanSolution;

using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

/// <summary>
/// The attribute registers the class under the same "PresentationObjectHandler" name that every
/// AlfaMethod attribute below uses for its handler methods.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class PRJ_TimeSchedule : ObjectRelationDataSet {

	/// <summary>
	/// Becomes true on the first build in the Initial view state, or when sub-projects are switched
	/// on. OnGetData then expands every row once and resets it to false.
	/// </summary>
	protected bool bExpandAll = false;
	/// <summary>
	/// Reset to false at the start of each OnGetData and set to true by CreateProjectDataSet as
	/// soon as any visited project returns at least one skill request.
	/// </summary>
	protected bool bSkillsDefiend = false;
	/// <summary>
	/// Created and initialised on the first OnGetData and then kept for all later refreshes and
	/// action handlers.
	/// </summary>
	protected ProjectManager prjMngr;
	/// <summary>
	/// Root of the project structure for the base reference, rebuilt by each OnGetData. UpdateMenu,
	/// OnGetSelector and OnBeforeEdit search it, so they depend on an earlier data build.
	/// </summary>
	protected ProjectNode prjNode;
	/// <summary>
	/// These show flags are copied from the context instance on each OnGetData and decide which row
	/// kinds CreateProjectDataSet adds.
	/// </summary>
	protected bool bShowSubProjects;
	protected bool bShowSkills;
	protected bool bShowMilestones;
	protected bool bShowEvaluation;
	protected bool bShowEnterpriseMilestones;
	protected bool bShowResources;
	protected bool bSortByDate;
	/// <summary>
	/// Allowed sub-project statuses. An empty array means no filter, so every child project is
	/// shown.
	/// </summary>
	protected AlfaStrArray statuses = new AlfaStrArray();
	/// <summary>
	/// Highest Level of any sub-project row created during the current recursion. It is used to set
	/// the data set's TreeLevel.
	/// </summary>
	protected int maxLevel = 0;
	/// <summary>
	/// When true, actions target the first selected row instead of the base reference, and resource
	/// buttons apply to a single selection rather than to the base instance.
	/// </summary>
	protected bool bLeadingProject = true;
	protected ObjectClassColors objectColors = null;
	/// <summary>
	/// CreateMilestoneLegendGroup adds a milestone legend group only when this array holds at least
	/// one item.
	/// </summary>
	protected AlfaGanttItemArray milestoneIcons = new AlfaGanttItemArray();
	/// <summary>
	/// Maps "ITResource:&lt;stereotype index&gt;" to a colour. CreateResourceLegendGroup parses the
	/// part after the colon as an integer.
	/// </summary>
	protected Hashtable resourceColors = new Hashtable();
	/// <summary>
	/// Maps "Project:&lt;stereotype name&gt;" to the colour given to project cells of that
	/// stereotype.
	/// </summary>
	protected Hashtable prjColors = new Hashtable();
	/// <summary>
	/// Maps each skill name to its background colour, so every skill gets one legend entry however
	/// often it occurs.
	/// </summary>
	protected Hashtable skillColors = new Hashtable();
	/// <summary>
	/// Created on the first OnGetData together with the resource entries of the "&amp;New" menu, so
	/// the menu is built only once per handler.
	/// </summary>
	protected ResourceManager resourceMngr = null;
	protected SkillManager skm = null;
	/// <summary>
	/// Enum translation table for the Type column, rebuilt in InitializeLegend on every refresh.
	/// </summary>
	protected Hashtable typeHash = new Hashtable();

	/// <summary>
	/// Clipboard actions are turned off for this view.
	/// </summary>
	public PRJ_TimeSchedule() {
		bAllowClipboard = false;
	}

	/// <summary>
	/// Runs on every refresh. Clearing the legend and the three colour maps means the legend built
	/// afterwards lists only colours met in the current data.
	/// </summary>
	protected virtual void InitializeLegend(AlfaPresentationObject anObj) {
		anObj.Legend = null;
		prjColors.Clear();
		resourceColors.Clear();
		skillColors.Clear();
		objectColors = new ObjectClassColors(Cntx);
		typeHash = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
	}

	/// <summary>
	/// Each failure in the build is stored in ErrorState. DataSet is assigned only at the very end,
	/// so a failed build leaves the previous data set in place.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public override void OnGetData(AlfaPresentationDataSet anObject) {

		try {
			ReadDefinition(anObject);
			InitializeLegend(anObject);
			bSkillsDefiend = false;
			if (prjMngr == null) {
				// All rows are expanded only when the manager is first created while the view is
				// still in its Initial build state, so the first display opens the whole tree.
				if (anObject.View.BuildState == AlfaViewBuildState.Initial) {
					bExpandAll = true;
				}
				prjMngr = new ProjectManager(Cntx);
				prjMngr.Init();
			}
			// Without a SkillRequest entry in the definition the method returns after the legend
			// reset and before any data set is built or assigned.
			AlfaClassEntry anEntry = vx.Entries.Find("SkillRequest");
			if (anEntry == null) {
				return;
			}
			// The skill manager is recreated with fresh colours on every refresh. The skill cells
			// read these colours in CreateProjectDataSet.
			skm = new SkillManager(Cntx);
			skm.InitColors();
			bShowSubProjects = Cntx.GetBoolValue(anObject.ContextReference,
				"ShowSubProjects");
			bShowSkills = Cntx.GetBoolValue(anObject.ContextReference,
				"ShowSkillRequests");
			bShowMilestones = Cntx.GetBoolValue(anObject.ContextReference,
				"ShowMilestones");
			bShowEvaluation= Cntx.GetBoolValue(anObject.ContextReference,
				"ShowEvaluation");
			bShowEnterpriseMilestones= Cntx.GetBoolValue(anObject.ContextReference,
				"ShowEnterpriseMilestones");
			bShowResources = Cntx.GetBoolValue(anObject.ContextReference,
				"ShowResources");
			// The status list is parsed from text and empty entries are removed, so an empty
			// setting gives a count of zero, which means no filtering.
			string aValue = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
			statuses.SetFromText(aValue);
			statuses.Remove("");
			// The resource manager and the resource menu buttons are built only once, on the first
			// refresh, against the base reference.
			if (resourceMngr == null) {
				resourceMngr = new ResourceManager(Cntx);
				resourceMngr.ReadXml();
				CreateResourceMenu(anObject, anObject.BaseReference);
			}
			UpdateMenu(anObject);
			AlfaReference aPrjRef = anObject.BaseReference;
			prjNode = prjMngr.GetProjectStructure(aPrjRef);
			// The result is a tree keyed by row ids, with the fixed column count taken from the
			// definition.
			AlfaDataSet dsRes = Cntx.CreateDataSet();
			dsRes.TreeInfoType = DSTreeInfoType.RowId;
			dsRes.Info = new AlfaDataSetInfo();
			dsRes.Info.FixedColCount = vx.NumberOfFixedColumns;
			dsRes.IsTree = true;
			// "Project" is the only tree column and shows the project hierarchy. "Task" holds the
			// skill, resource or task name of the detail rows.
			dsRes.AddColumn("Project", AlfaValueType.String, false);
			int aColIndex = dsRes.GetColIndex("Project");
			AlfaDataSetColInfo aColInfo = dsRes.Info.CreateColInfo(SolTr.Translate("Project"), aColIndex, 15);
			aColInfo.IsTreeColumn = true;
			dsRes.AddColumn("Task", AlfaValueType.String, false);
			aColIndex = dsRes.GetColIndex("Task");
			aColInfo = dsRes.Info.CreateColInfo(SolTr.Translate("Skill/Resource/Task"), aColIndex, 15);
			aColInfo.IsTreeColumn = false;
			// Category style shared by the root project row.
			AlfaDataSetRowInfo aRowInfo = DSStyle.GetCategoryInfo(dsRes);
			AlfaClass skmClass = Cntx.ModelSource.FindClassByName("SkillRequest");
			// The shown properties come from the comma-separated ShowProps. Name is dropped
			// because names appear in the Project and Task columns. StartDate and EndDate are
			// adjoined because the project rows below always write these two columns.
			AlfaStrArray props = new AlfaStrArray(anEntry.ShowProps, ',');
			props.Remove("Name");
			props.Adjoin("StartDate");
			props.Adjoin("EndDate");
			// 65 width units are shared by the property columns using integer division. With 3
			// properties each gets 21, with 5 each gets 13. Math.Max keeps the divisor at least 1.
			int colSize = 65 / Math.Max(1, props.Count);
			for (int i = 0; i < props.Count; i++) {
				// Properties that the SkillRequest class does not define are skipped and get no
				// column.
				AlfaProperty prop = skmClass.GetProperty(props[i]);
				if (prop != null) {
					dsRes.AddColumn(prop.Name, prop.Type, false);
					aColIndex = dsRes.GetColIndex(prop.Name);
					aColInfo = dsRes.Info.CreateColInfo(Cntx.GetPropertyCaption(skmClass,
						prop, true), aColIndex, colSize);
					aColInfo.IsTreeColumn = false;
					// A Currency column is placed right after Rate. CreateProjectDataSet inserts
					// Currency after Rate in the same way, so the skill values land in matching
					// columns.
					if (prop.Name == "Rate") {
						dsRes.AddColumn("Currency", AlfaValueType.String, false);
						aColIndex = dsRes.GetColIndex("Currency");
						aColInfo = dsRes.Info.CreateColInfo(SolTr.Translate("Currency"), aColIndex,
							colSize);
						aColInfo.IsTreeColumn = false;
					}
				}
			}
			dsRes.AddColumn("Provider", AlfaValueType.String, false);
			aColIndex = dsRes.GetColIndex("Provider");
			aColInfo = dsRes.Info.CreateColInfo(SolTr.Translate("Providing"
				+ " Organization/Person/Resource"), aColIndex, 10);
			aColInfo.IsTreeColumn = false;
			// The root row carries the base project's reference, name and dates.
			AlfaDataSetRow aRow = dsRes.AddEmptyRow(prjNode.Reference);
			aRow.RowInfo = aRowInfo;
			dsRes.PutValue(dsRes.Count - 1, "Project", prjNode.Name);
			dsRes.PutValue(dsRes.Count - 1, "StartDate", prjNode.Start);
			dsRes.PutValue(dsRes.Count - 1, "EndDate", prjNode.End);
			// A root project that has a parent is put in the "CHILD" category, like the
			// sub-project rows.
			if (!prjNode.ParentRef.IsEmpty) {
				dsRes[dsRes.Count - 1].Category = "CHILD";
			}
			AlfaReference aParentRef = Cntx.GetRefValue(prjNode.Reference, "Parent");
			// Reset before the recursion so that only the rows of this build raise it.
			maxLevel = 0;
			CreateProjectDataSet(aRow, prjNode, dsRes, anEntry);
			// Example: if the deepest sub-project row reports Level 2, TreeLevel becomes 3, and 4
			// when skill or resource rows hang below the projects.
			dsRes.Info.TreeLevel = maxLevel + 1;
			if (bShowSkills || bShowResources) {
				dsRes.Info.TreeLevel++;
			}
			
			// The one-time expand-all is consumed here, and the object's run-time settings are
			// cleared along with it.
			if (bExpandAll) {
				dsRes.ExpandAllRows();
				bExpandAll = false;
				anObject.RunTimeSettings.Clear();
			}
			
			// The legend is built after the recursion because CreateProjectDataSet fills the
			// colour maps it reads.
			SetButtons(anObject);
			CreateLegend(anObject);
			// Enum values in Type are translated through typeHash only when a Type column was
			// created from the shown properties.
			if (dsRes.Columns.Contains("Type")) {
				dsRes.TranslateEnumValues(dsRes.GetColIndex("Type"), typeHash);
			}
			anObject.DataSet = dsRes;
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// Sets up new instances for two operations. Both first resolve the target project with
	/// GetSelectedProject and check edit rights, so a missing selection or missing rights ends in
	/// ErrorState before anything is written.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
	public override void OnCreateInstance(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo) {

		try {
			string opName = anInfo.Name;
			if (opName == "CreateSkillRequest") {
				AlfaReference PrjRef = GetSelectedProject(anObject);
				CheckProjectRights(PrjRef);
				// The new skill request is linked to the project through its Project relation.
				Cntx.AddRelation(anInfo.Reference, "Project", PrjRef);

				// Initialize the currency with the project currency
				AlfaReference PrjCurr = Cntx.GetRefValue(PrjRef, "Currency");
				if (!PrjCurr.IsEmpty) {
					Cntx.PutValue(anInfo.Reference, "Currency", PrjCurr);
				}
			}
			else if (opName == "CreateProject") {
				// The new project becomes a child of the selected project. InitSubProject sets
				// Parent, the default release status and the manager's new-project setup.
				AlfaReference PrjRef = GetSelectedProject(anObject);
				AlfaInstance aParentProject = Cntx.GetInstance(PrjRef);
				CheckProjectRights(PrjRef);
				AlfaInstance anInstance = anInfo.Instance;
				InitSubProject(aParentProject, anInstance);
				// Initialize the currency with the project currency
				AlfaReference PrjCurr = Cntx.GetRefValue(aParentProject, "Currency");
				if (!PrjCurr.IsEmpty) {
					Cntx.PutValue(anInstance, "Currency", PrjCurr);
				}
				// The selected row is expanded so the new child project is visible after the
				// refresh.
				ExpandSelectedRow(anObject);
			}
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

    /// <summary>
    /// Buttons built by CreateResourceMenu pass "CreateResource" in Parameters and carry their
    /// ArtifactStereotype in Tag. Every other operation is chosen by anInfo.Name in the switch
    /// below.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject,
      AlfaActionInfo anInfo) {

      try {
         if (anInfo.Parameters.Equals("CreateResource")) {
            AlfaReference PrjRef = GetSelectedProject(anObject);
            ArtifactStereotype rProvider = (ArtifactStereotype)anInfo.Button.Tag;
            AlfaReference selRef = anInfo.Reference;
            AlfaInstance anInstance = Cntx.GetInstance(selRef);
            // The object picked in the selector must still exist, belong to the provider's class
            // and, when the provider names a stereotype, have that stereotype. Otherwise an
            // exception is thrown.
            if (anInstance == null) {
               throw new AlfaSolutionException(SolTr.Translate("The source"
                  + " object no longer exists."));
            }
            if (!anInstance.Class.Name.Equals(rProvider.ClassName)) {
               throw new AlfaSolutionException(SolTr.Translate("The selected"
                  + " resource provider is not valid."));
            }
            if (!string.IsNullOrEmpty(rProvider.Name)) {
               string aStereotype = Cntx.GetStrValue(anInstance, "Stereotype");
               if (!rProvider.Name.Equals(aStereotype)) {
                  throw new AlfaSolutionException(SolTr.Translate("The selected"
                     + " resource provider is not valid."));
               }
            }
            // The stereotype of the new resource is chosen in order: the provider's
            // ResourceStereotype property, then the provider name, then the provider class name.
            anInfo.Instance = Cntx.CreateInstance("ITResource");
            string rStereotype = rProvider.GetStringProperty("ResourceStereotype");
            if (!string.IsNullOrEmpty(rStereotype)) {
               anInfo.Instance.SetStereotypeAndID(rStereotype);
            } else if (!string.IsNullOrEmpty(rProvider.Name)) {
               anInfo.Instance.SetStereotypeAndID(rProvider.Name);
            } else {
               anInfo.Instance.SetStereotypeAndID(rProvider.ClassName);
            }
            // The resource is requested by the project and provided by the selected object. It
            // copies the project's dates and currency and starts with a count of 1.
            anInfo.Instance.PutValue("Requestor", PrjRef);
            anInfo.Instance.PutValue("Provider", selRef);
            resourceMngr.SetDefaultCostType(anInfo.Instance, rProvider);
            anInfo.Instance.PutValue("StartDate", Cntx.GetDateTimeValue(PrjRef,
               "StartDate"));
            anInfo.Instance.PutValue("EndDate", Cntx.GetDateTimeValue(PrjRef,
               "EndDate"));
            anInfo.Instance.PutValue("Name", Cntx.GetStrValue(anInstance, "Name"));
            anInfo.Instance.PutValue("Count", 1);
            AlfaReference ProjCurr = Cntx.GetRefValue(PrjRef, "Currency");
            if (!ProjCurr.IsEmpty) {
               anInfo.Instance.PutValue("Currency", ProjCurr);
            }
            // Returning here keeps the switch below from running for resource creation.
            return;
         }
         switch (anInfo.Name) {
            case "MoveProjectHere":
               {
                  // The moved project gets the selected project as its new Parent, after the edit
                  // rights on that target are checked.
                  AlfaReference parentRef = GetSelectedProject(anObject);
                  CheckProjectRights(parentRef);
                  Cntx.AddRelation(anInfo.Reference, "Parent", parentRef);
                  ExpandSelectedRow(anObject);
                  break;
               }
            case "CreateSkillRequestFromTemplate": {
               AlfaReference aProjRef = GetSelectedProject(anObject);
               CheckProjectRights(aProjRef);
               prjMngr.CreateProjectSkillRequestFromTemplate(aProjRef,
                  anInfo.Reference);
               ExpandSelectedRow(anObject);
               break;
            }
            case "CopySRFromParent":
               {
                  AlfaReference prjRef = GetSelectedProject(anObject);
                  // The "2" variants differ only in the true passed as the last argument to
                  // ReuseSkillRequests or ReuseITResources.
                  prjMngr.ReuseSkillRequests(prjRef, anInfo.RefBlock, false);
                  break;
               }
            case "CopySRFromParent2":
               {
                  AlfaReference prjRef = GetSelectedProject(anObject);
                  prjMngr.ReuseSkillRequests(prjRef, anInfo.RefBlock, true);
                  break;
               }
            case "CopyIRFromParent":
               {
                  AlfaReference prjRef = GetSelectedProject(anObject);
                  prjMngr.ReuseITResources(prjRef, anInfo.RefBlock, false);
                  break;
               }
            case "CopyIRFromParent2":
               {
                  AlfaReference prjRef = GetSelectedProject(anObject);
                  prjMngr.ReuseITResources(prjRef, anInfo.RefBlock, true);
                  break;
               }
         }
      } catch (Exception ex) {
         anObject.ErrorState.Set(ex);
      }
   }

    /// <summary>
    /// Both cases attach the duplicated project under the selected project and store the source
    /// reference in Globals, where OnAfterEdit reads or removes it after editing.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject,
      AlfaActionInfo anInfo, AlfaReference aSrcRef) {

      try {
         switch (anInfo.Name) {
            case "CreateProjectFromTemplate": {
               AlfaReference aRef = GetSelectedProject(anObject);
               AlfaInstance aParentProject = Cntx.GetInstance(aRef);
               CheckProjectRights(aRef);
               AlfaInstance anInstance = anInfo.Instance;
               InitSubProject(aParentProject, anInstance);
               // OnAfterEdit reads this key to decide whether to continue with milestone creation.
               anObject.Globals["ProjectTemplate"] = aSrcRef;
               ExpandSelectedRow(anObject);
               break;
            }

            case "CreateProjectAsCopy": {
               AlfaReference aRef = GetSelectedProject(anObject);
               CheckProjectRights(aRef);
               AlfaInstance aParentProject = Cntx.GetInstance(aRef);
               AlfaInstance anInstance = anInfo.Instance;
               
               // Instead of building from template first continue the project
               // copy here before to do the rest for the sub projects and avoid
               // the build operation for the new copy
               prjMngr.FillInitialProjectCopy(aSrcRef, anInstance.Reference);
               InitSubProject(aParentProject, anInstance);
               // OnAfterEdit removes this key once editing of the copy ends.
               anObject.Globals["BaseProject"] = aSrcRef;
               ExpandSelectedRow(anObject);
               break;
            }
         }
      } catch (Exception ex) {
         anObject.ErrorState.Set(ex);
      }
   }

	/// <summary>
	/// The base project of the view cannot be deleted from here. Project instances are removed
	/// through ProjectManager.DeleteProject, and other classes get no extra handling in this
	/// method.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
	public override void OnDeleteInstance(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo) {
		try {
			if (anObject.BaseReference.Equals(anInfo.Reference)) {
				throw new AlfaSolutionException(SolTr.Translate("You cannot"
						+ " delete the project that is currently selected."));
			}
			if (Cntx.GetClassName(anInfo.Reference) == "Project") {
				ProjectManager.DeleteProject(Cntx, anInfo.Reference);
			}
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// GroupEdit stores an edit data set built from prjNode and the current show flags in Globals.
	/// ShiftItem prepares a shift operation for the single referenced item.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
	public virtual void OnBeforeEdit(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo) {
		try {
			switch (anInfo.Name) {
				case "GroupEdit":
					AlfaDataSet dsPrjStruct = prjMngr.CreateSkillRequestEditDataSet(prjNode,
						AlfaReference.Empty, bShowSubProjects, bShowSkills, bShowResources);
					anObject.Globals["ProjectDataSet"] = dsPrjStruct;
					break;
				case "ShiftItem":
					ProjectManager.PrepareShiftOperation(Cntx,
						new AlfaRefArray(anInfo.Reference), anInfo);
					break;
			}
		} catch (Exception ex) {
			anObject.ErrorState .Set(ex);
		}
	}

	/// <summary>
	/// Finishes operations after their edit dialog closes. bRes tells whether the edit was
	/// confirmed.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
	public virtual void OnAfterEdit(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo, bool bRes) {
		try {
			switch (anInfo.Name) {
				case "CreateProjectFromTemplate":
					// Milestone creation follows only when the new project has a stereotype with
					// monitoring, a template reference was stored, the edit was confirmed and that
					// template has a MilestoneTemplate value.
					string aStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
					if (aStereotype == "") {
						return;
					}
					ProjectStereotype aPrjStereotype = prjMngr.GetStereotype(aStereotype);
					if (aPrjStereotype == null || !aPrjStereotype.HasMonitoring) {
						return;
					}
					AlfaReference projTempRef = (AlfaReference)anObject.Globals["ProjectTemplate"];
					if (projTempRef == null) {
						return;
					}
					// The stored template key is removed before bRes is tested, so it is cleared
					// whether or not the edit was confirmed.
					anObject.Globals.Remove("ProjectTemplate", true);
					if (!bRes) {
						return;
					}
					string aTemplate = Cntx.GetStrValue(projTempRef, "MilestoneTemplate");
					if (aTemplate == "") {
						return;
					}
					// The template is handed over through Globals, and an Add operation in the
					// OBRATIX_CreateMilestones view is queued as the next step.
					anObject.Globals["MilestoneTemplate"] = aTemplate;
					anInfo.NextOperation = ButtonOperation.Add;
					anInfo.View = "OBRATIX_CreateMilestones";
					break;
				case "CreateProjectAsCopy":
					anObject.Globals.Remove("BaseProject", true);
					break;
			}
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// Each toggle flips a boolean on the context instance and calls UpdateContextInstance. The
	/// next OnGetData reads the new value into the matching field. Unknown actions go to the base
	/// class.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
	public override void OnExecuteAction(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo) {
		try {
			switch (anInfo.Name) {
				case "ShowSubProjects":
					bool bShowSubPrjs = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowSubProjects");
					// Turning sub-projects on also sets bExpandAll, so the newly shown child
					// projects appear expanded.
					if (!bShowSubPrjs) {
						bExpandAll = true;
					}
					Cntx.PutValue(anObject.ContextReference, "ShowSubProjects",
						!bShowSubPrjs);
					anObject.View.UpdateContextInstance();
					break;
				case "ShowSkillRequests":
					bool bShowSkillReq = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowSkillRequests");
					Cntx.PutValue(anObject.ContextReference, "ShowSkillRequests",
							!bShowSkillReq);
					anObject.View.UpdateContextInstance();
					break;
				case "ShowMilestones":
					bool bShowObratix = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowMilestones");
					Cntx.PutValue(anObject.ContextReference, "ShowMilestones",
							!bShowObratix);
					anObject.View.UpdateContextInstance();
					break;
				case "ShowEvaluation":
					bool bShowEval = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowEvaluation");
					Cntx.PutValue(anObject.ContextReference, "ShowEvaluation",
							!bShowEval);
					anObject.View.UpdateContextInstance();
					break;
				case "ShowEnterpriseMilestones":
					bool bShowObratix2 = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowEnterpriseMilestones");
					Cntx.PutValue(anObject.ContextReference, "ShowEnterpriseMilestones",
							!bShowObratix2);
					anObject.View.UpdateContextInstance();
					break;
				case "ShowResources":
					bool bShowResource = Cntx.GetBoolValue(anObject.ContextReference,
							"ShowResources");
					Cntx.PutValue(anObject.ContextReference, "ShowResources",
							!bShowResource);
					anObject.View.UpdateContextInstance();
					// ShowResources also asks for a rescan after execution.
					anInfo.RescanAfterExecution = true;
					break;
				// The two sort actions set SortByDate explicitly instead of toggling it, so
				// SortByDate and SortByName always leave opposite check states in SetButtons.
				case "SortByDate":
					Cntx.PutValue(anObject.ContextReference, "SortByDate", true);
					anObject.View.UpdateContextInstance();
					break;
				case "SortByName":
					Cntx.PutValue(anObject.ContextReference, "SortByDate", false);
					anObject.View.UpdateContextInstance();
					break;
				default:
					base.OnExecuteAction(anObject, anInfo);
					break;
			}
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// Configures the selector dialog for operations that ask the user to pick objects first.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
	public override void OnGetSelector(AlfaPresentationObject anObject,
			AlfaActionInfo anInfo) {
		try {
			switch (anInfo.Name) {
				// A copy must be of a stereotype allowed under the selected node. If the node is
				// not found or allows no sub-stereotypes, the selector stays unchanged.
				case "CreateProjectAsCopy": {
					AlfaRefArray selRefs = anObject.GetSelection();
					ProjectNode aNode = prjNode.Find(selRefs[0]);
					if (aNode == null) {
						break;
					}
					ProjectStereotypeArray nxtStereotypes = prjMngr.GetNextStereotypes(aNode.Stereotype);
					if (nxtStereotypes == null) {
						break;
					}
					anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate(
							"Select {0}"), nxtStereotypes.GetCaption());
					anInfo.SelectorInfo.SqlParams.Add(":STEREOTYPE", nxtStereotypes.ToCommaQoutedString());
					break;
				}
				// Only ProjectTemplate instances can be picked as a template.
				case "CreateProjectFromTemplate":
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.SelectableClasses.Add("ProjectTemplate");
					break;
				case "MoveProjectHere": {
					AlfaReference parentRef = GetSelectedProject(anObject);
					if (parentRef.IsEmpty) {
						return;
					}
					// The class-and-stereotype name is split on ':'. names[1] is the stereotype,
					// and without it the project type counts as undefined and an exception is
					// thrown.
					AlfaStrArray names = new AlfaStrArray(Cntx.ModelSource.GetClassAndStereotypeName(
						parentRef), ':');
					ProjectStereotype curPrjStereo = null;
					if (names.Count > 1) {
						curPrjStereo = prjMngr.GetStereotype(names[1]);
					}
					if (curPrjStereo == null) {
						throw new AlfaSolutionException(SolTr.Translate("The project"
							+ " type of the selected object has not been defined.") + "\r\n"
							+ SolTr.Translate("The operation cannot be completed."));
					}
					ProjectStereotypeArray subPrjStereos = prjMngr.GetNextStereotypes(
						names[1]);
					if (subPrjStereos == null) {
						throw new AlfaSolutionException(string.Format(SolTr.Translate(
							"{0} cannot have sub-projects."), Tr.TranslateMM(
							curPrjStereo.Caption)) + "\r\n" + SolTr.Translate("The operation"
							+ " cannot be completed."));
					}
					anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate("Select"
						+ " {0}"), subPrjStereos.GetCaption());
					// Only instances of the Project class whose stereotype is an allowed
					// sub-stereotype and whose Type is 'Project' are offered.
					anInfo.SelectorInfo.AddClassSql("Project", "(AND Stereotype IN ("
						+ subPrjStereos.ToCommaQoutedString() + ") Type = 'Project')");
					break;
				}
				case "CopySRFromParent":
				case "CopySRFromParent2": {
					AlfaReference aPrjRef = GetSelectedProject(anObject);
					if (aPrjRef.IsEmpty) {
						return;
					}
					// Reuse needs a parent project. Its skill requests are loaded together with
					// the skill name.
					AlfaReference aParentRef = Cntx.GetRefValue(aPrjRef, "Parent");
					if (aParentRef.IsEmpty) {
						throw new AlfaSolutionException(SolTr.Translate("The"
							+ " selected project has no parent project."));
					}
					DateTime prjStart = Cntx.GetDateTimeValue(aPrjRef, "StartDate");
					DateTime prjEnd = Cntx.GetDateTimeValue(aPrjRef, "EndDate");
					AlfaSql aSql = new AlfaSql("SkillRequest",
						"SkillRequest.Name,Skill.Name,"
						+ "SkillRequest.Count,SkillRequest.Type,"
						+ "SkillRequest.StartDate,SkillRequest.EndDate",
						"SkillRequest.Name,Skill.Name");
					aSql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
					aSql.Where = string.Format("SkillRequest.Project = '{0}'", aParentRef);
					AlfaDataSet dsSkillReq = Cntx.GetDataSet(aSql);
					// Requests that do not overlap the selected project's dates are removed.
					// Project 1–31 Mar and request 31 Mar–15 Apr give prjEnd <= wpStart, so
					// touching ends do not count. The loop runs backwards so RemoveAt does not
					// skip rows.
					for (int i = dsSkillReq.Count - 1; i >= 0; i--) {
						DateTime wpStart = dsSkillReq.GetDate(i, "SkillRequest.StartDate");
						DateTime wpEnd = dsSkillReq.GetDate(i, "SkillRequest.EndDate");
						if (prjEnd <= wpStart || prjStart >= wpEnd) {
							dsSkillReq.Rows.RemoveAt(i);
						}
					}
					if (dsSkillReq.Count == 0) {
						throw new AlfaSolutionException(SolTr.Translate("No skill"
							+ " requests have been defined for the timeframe for the parent"
							+ " project of the selected project."));
					}
					// A fresh Info defines the columns the selector shows. The user then picks
					// rows from this data set instead of from a class query.
					dsSkillReq.Info = new AlfaDataSetInfo();
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("Skill"),
						dsSkillReq.GetColIndex("Skill.Name"));
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("Task"),
						dsSkillReq.GetColIndex("SkillRequest.Name"));
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("Count"),
						dsSkillReq.GetColIndex("SkillRequest.Count"));
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("Type"),
						dsSkillReq.GetColIndex("SkillRequest.Type"));
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("Start Date"),
						dsSkillReq.GetColIndex("SkillRequest.StartDate"));
					dsSkillReq.Info.CreateColInfo(SolTr.Translate("End Date"),
						dsSkillReq.GetColIndex("SkillRequest.EndDate"));
					anInfo.SelectorInfo.DataSet = dsSkillReq;
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.SelectableClasses.Add("SkillRequest");
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					break;
				}
				case "CopyIRFromParent":
				case "CopyIRFromParent2": {
					// Same flow as the skill request case, but the parent's IT resources come from
					// ResourceManager.GetResourceDataSetByRequestor and the same overlap test is
					// applied.
					AlfaReference aPrjRef = GetSelectedProject(anObject);
					if (aPrjRef.IsEmpty) {
						return;
					}
					AlfaReference aParentRef = Cntx.GetRefValue(aPrjRef, "Parent");
					if (aParentRef.IsEmpty) {
						throw new AlfaSolutionException(SolTr.Translate("The"
							+ " selected project has no parent project."));
					}
					DateTime prjStart = Cntx.GetDateTimeValue(aPrjRef, "StartDate");
					DateTime prjEnd = Cntx.GetDateTimeValue(aPrjRef, "EndDate");
					AlfaStrArray retProps = new AlfaStrArray(
						"Name,StartDate,EndDate,Count,Rate,Currency", ",");
					AlfaDataSet dsITRes = resourceMngr.GetResourceDataSetByRequestor(
						aParentRef, retProps);
					for (int i = dsITRes.Count - 1; i >= 0; i--) {
						DateTime wpStart = dsITRes.GetDate(i, "ITResource.StartDate");
						DateTime wpEnd = dsITRes.GetDate(i, "ITResource.EndDate");
						if (prjEnd <= wpStart || prjStart >= wpEnd) {
							dsITRes.Rows.RemoveAt(i);
						}
					}
					if (dsITRes.Count == 0) {
						throw new AlfaSolutionException(SolTr.Translate("No resource"
							+ " requests have been defined for the timeframe of the parent"
							+ " project of the selected project."));
					}
					dsITRes.Info = new AlfaDataSetInfo();
					dsITRes.Info.CreateColInfo(SolTr.Translate("Resource"),
						dsITRes.GetColIndex("Object.Name"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Task"),
						dsITRes.GetColIndex("ITResource.Name"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Count"),
						dsITRes.GetColIndex("ITResource.Count"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Rate"),
						dsITRes.GetColIndex("ITResource.Rate"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Currency"),
						dsITRes.GetColIndex("ITResource.Currency"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Start Date"),
						dsITRes.GetColIndex("ITResource.StartDate"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("End Date"),
						dsITRes.GetColIndex("ITResource.EndDate"));
					dsITRes.Info.CreateColInfo(SolTr.Translate("Cost Type"),
						dsITRes.GetColIndex("CostType.Name"));
					anInfo.SelectorInfo.DataSet = dsITRes;
					anInfo.SelectorInfo.SelectableClasses.Clear();
					anInfo.SelectorInfo.SelectableClasses.Add("ITResource");
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					break;
				}
			}
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// Menu enablement depends on the current selection, so it is refreshed whenever a selection is
	/// committed.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler", "OnSelectionCommited")]
	public void OnSelectionCommited(AlfaPresentationObject anObject) {

		try {
			UpdateMenu(anObject);
		} catch (Exception ex) {
			anObject.ErrorState.Set(ex);
		}
	}

	/// <summary>
	/// Adds the rows for one project node below aRow: skill requests, then IT resources, then
	/// sub-projects, which recurse through this method. Each call also records colours for the
	/// legend.
	/// </summary>
	private void CreateProjectDataSet(AlfaDataSetRow aRow, ProjectNode aPrjNode,
			AlfaDataSet dsRes, AlfaClassEntry anEntry) {

		AlfaDataSetCellInfo aCellInfo = aRow.CreateCellInfo(dsRes.GetColIndex(
			"Project"));
		Color prjColor = objectColors.SetDataSetCellColors(aCellInfo, aPrjNode.Reference,
			aPrjNode.Stereotype);
		// The key keeps the class and stereotype apart so the project legend can split them on
		// ':'.
		prjColors[("Project:"+aPrjNode.Stereotype)] = prjColor;

		// Create the skill requests of the project.
		if (bShowSkills) {
			// The query reads the shown properties plus Name, all with the "SkillRequest." prefix,
			// and the skill, organisation and person names. Currency.Symbol is inserted right
			// after Rate.
			AlfaStrArray props = new AlfaStrArray(anEntry.ShowProps, ',');
			props.Adjoin("Name");
			AlfaStrArray sorts = new AlfaStrArray(anEntry.SortProps, ',');
			props.AddPrefix("SkillRequest.");
			sorts.AddPrefix("SkillRequest.");
			props.Add("Skill.Name");
			props.Add("OrgaUnit.Name");
			props.Add("Person.Name");
			props.Add("Person.FirstName");
			int rateIndex = props.IndexOf("SkillRequest.Rate");
			if (rateIndex != -1) {
				props.Insert(rateIndex + 1, "Currency.Symbol");
			}
			AlfaSql sql = new AlfaSql("SkillRequest", props.ToCommaString(),
				"Skill.Name,SkillRequest.Name");
			// Left joins keep requests that have no skill, organisation or person. The Currency
			// join is added only when Rate is queried.
			sql.Join = "LEFTJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\n"
				+ "LEFTJOIN OrgaUnit ON SkillRequest.Organization ="
				+ " OrgaUnit.REFSTR\r\nLEFTJOIN Person ON"
				+ " SkillRequest.Person = Person.REFSTR";
			if (rateIndex != -1) {
				sql.Join += "\r\nLEFTJOIN Currency ON SkillRequest.Currency ="
					+ " Currency.REFSTR";
			}
			sql.Where = "SkillRequest.Project CONTAINS '" + aPrjNode.Reference + "'";
			AlfaDataSet dsSkillReq = Cntx.GetDataSet(sql);
			// Each request's skill colour is kept in the row Tag for its Task cell, and in
			// skillColors under the skill name for the legend.
			for (int i = 0; i < dsSkillReq.Count; i++) {
				string aSkillName = dsSkillReq.GetString(i, "Skill.Name");
				Color aSkillColor = skm.GetSkillBackColor(Cntx, dsSkillReq.GetString(
					i, "Skill.Name", false));
				dsSkillReq[i].Tag = aSkillColor;
				skillColors[aSkillName] = aSkillColor;
			}

			// The join calls merge values into a target column. For example, skill "Java" and
			// request "Backend" become "Java - Backend", and the organisation and person are
			// combined with " / ".
			dsSkillReq.JoinColumns("Skill.Name,SkillRequest.Name", "Skill.Name", " - ");
			dsSkillReq.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
			dsSkillReq.JoinColumns("OrgaUnit.Name,Person.Name", "OrgaUnit.Name", " / ");
			if (dsSkillReq.Count != 0) {
				bSkillsDefiend = true;
			}
			// Columns.Set replaces the names with the plain property names used by dsRes, with
			// Currency after Rate, and adds Task and Provider. This lets the copy loop look each
			// name up in dsRes.
			props = new AlfaStrArray(anEntry.ShowProps, ',');
			props.Remove("Name");
			rateIndex = props.IndexOf("Rate");
			if (rateIndex != -1) {
				props.Insert(rateIndex + 1, "Currency");
			}
			dsSkillReq.Columns.Set(props);
			dsSkillReq.Columns.Add("Task");
			dsSkillReq.Columns.Add("Provider");
			dsSkillReq.SortColumns.Clear();
			for (int i = 0; i < dsSkillReq.Count; i++) {
				AlfaDataSetRow aReqRow = null;
				// Requests become sub-rows of the project row. Without a parent row they are added
				// as top-level rows.
				if (aRow != null) {
					aReqRow = aRow.CreateSubRow();
				} else {
					aReqRow = dsRes.AddEmptyRow();
				}
				aCellInfo = aReqRow.CreateCellInfo(dsRes.GetColIndex("Task"));
				aCellInfo.BgColor = (Color)dsSkillReq[i].Tag;
				aReqRow.Reference = dsSkillReq[i].Reference;
				for (int j = 0; j < dsSkillReq.Columns.Count; j++) {
					int colIdx = dsRes.GetColIndex(dsSkillReq.Columns[j]);
					AlfaValue aValue = dsSkillReq.GetValue(i, dsSkillReq.Columns[j]);
					aReqRow[colIdx].Set(aValue);
					// Start or end dates outside the project's date range are highlighted with
					// Yellow and Red cell colours.
					if (dsSkillReq.Columns[j] == "StartDate") {
						DateTime aStartDate = dsSkillReq.GetDate(i, "StartDate");
						if (!aPrjNode.IsDateInside(aStartDate)) {
							aReqRow.CreateCellInfo(colIdx, Color.Yellow, Color.Red);
						}
					}
					if (dsSkillReq.Columns[j] == "EndDate") {
						DateTime aEndDate = dsSkillReq.GetDate(i, "EndDate");
						if (!aPrjNode.IsDateInside(aEndDate)) {
							aReqRow.CreateCellInfo(colIdx, Color.Yellow, Color.Red);
						}
					}
				}
			}
		}

		// Create the IT resources of the project.
		if (bShowResources) {
			// A separate ResourceManager is created for each node to read the resources requested
			// by that project.
			ResourceManager aResourceMngr = new ResourceManager(Cntx);
			AlfaStrArray retProps = new AlfaStrArray("Name,StartDate,EndDate,Count,Rate,Description", ',');
			AlfaDataSet dsResources = aResourceMngr.GetResourceDataSetByRequestor(aPrjNode.Reference,
				retProps);
			// After the renames, the second part of "ITResource.Task" and "ITResource.Provider"
			// matches the dsRes column names.
			dsResources.RenameColumn("ITResource.Name", "ITResource.Task");
			dsResources.RenameColumn("Object.Name", "ITResource.Provider");
			// GetColIndex returns -1 when no Type column exists. Otherwise resource rows show the
			// translated text "Count" as their type.
			int aType = dsRes.GetColIndex("Type");
			for (int i = 0; i < dsResources.Count; i++) {
				AlfaDataSetRow aReqRow = null;
				if (aRow != null) {
					aReqRow = aRow.CreateSubRow();
				} else {
					aReqRow = dsRes.AddEmptyRow();
				}
				aReqRow.Reference = dsResources[i].Reference;
				aCellInfo = aReqRow.CreateCellInfo(dsRes.GetColIndex("Task"));
				Color resColor = objectColors.SetDataSetCellColors(aCellInfo, dsResources[i].Reference, dsResources[i].Stereotype);
				// The stereotype is stored in its string form, and CreateResourceLegendGroup
				// parses it back with int.Parse.
				resourceColors[("ITResource:" + dsResources[i].Stereotype.ToString())] = resColor;
				if (aType != -1) {
					aReqRow.Values[aType].Set(SolTr.Translate("Count"));
				}
				for (int j = 0; j < dsResources.Columns.Count; j++) {
					string colName = dsResources.Columns[j];
					// Only two-part names are copied, into the dsRes column named by their second
					// part. For example, "ITResource.Rate" goes to "Rate", and names without a
					// matching column are skipped.
					AlfaStrArray names = new AlfaStrArray(colName, '.');
					if (names.Count == 2) {
                     int index = dsRes.GetColIndex(names[1]);
                     if (index != -1) {
                        aReqRow.Values[index].Set(dsResources.GetValue(i, colName));
                     }
					}
				}
			}
		}

		if (bShowSubProjects) {
			AlfaDataSetRowInfo categoryChild = DSStyle.GetCategoryInfo(dsRes);
			for (int i = 0; i < aPrjNode.Children.Count; i++) {
				string prjStatus = aPrjNode.Children[i].Status;
				// A child project is shown when no status filter is set or when its status is in
				// the filter.
				if ((statuses.Count == 0) || statuses.Contains(prjStatus)) {
					AlfaDataSetRow aPrjRow = aRow.CreateSubRow();
					maxLevel = Math.Max(aPrjRow.Level, maxLevel);
					aPrjRow.Reference = aPrjNode.Children[i].Reference;
					aPrjRow[dsRes.GetColIndex("Project")].Set(
						aPrjNode.Children[i].Name);
					aPrjRow[dsRes.GetColIndex("StartDate")].Set(
						aPrjNode.Children[i].Start);
					// CheckStartDate and CheckEndDate decide whether a child's dates get the
					// Yellow and Red highlight.
					if (!aPrjNode.Children[i].CheckStartDate()) {
						aPrjRow.CreateCellInfo(dsRes.GetColIndex("StartDate"),
							Color.Yellow, Color.Red);
					}
					aPrjRow[dsRes.GetColIndex("EndDate")].Set(
						aPrjNode.Children[i].End);
					if (!aPrjNode.Children[i].CheckEndDate()) {
						aPrjRow.CreateCellInfo(dsRes.GetColIndex("EndDate"),
							Color.Yellow, Color.Red);
					}
					aPrjRow.RowInfo = categoryChild;
					if (!aPrjNode.Children[i].ParentRef.IsEmpty) {
						aPrjRow.Category = "CHILD";
					}
					// The recursion places the child's own requests, resources and sub-projects
					// below its row.
					CreateProjectDataSet(aPrjRow, aPrjNode.Children[i], dsRes, anEntry);
				}
			}
		}
	}

	/// <summary>
	/// Mirrors the context flags into the toolbar check states. SortByName always gets the opposite
	/// of SortByDate.
	/// </summary>
	protected virtual void SetButtons(AlfaPresentationObject anObject) {

		bool bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowSubProjects");
		anObject.SetButtonCheckState("ShowSubProjects", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowSkillRequests");
		anObject.SetButtonCheckState("ShowSkillRequests", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowMilestones");
		anObject.SetButtonCheckState("ShowMilestones", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowEvaluation");
		anObject.SetButtonCheckState("ShowEvaluation", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowEnterpriseMilestones");
		anObject.SetButtonCheckState("ShowEnterpriseMilestones", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowResources");
		anObject.SetButtonCheckState("ShowResources", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "ShowResources");
		anObject.SetButtonCheckState("ShowResources", bVal);
		bVal = Cntx.GetBoolValue(anObject.ContextReference, "SortByDate");
		anObject.SetButtonCheckState("SortByDate", bVal);
		anObject.SetButtonCheckState("SortByName", !bVal);
	}

	/// <summary>
	/// With bLeadingProject the first selected row is used, and an empty selection throws.
	/// Otherwise the base reference is returned without looking at the selection.
	/// </summary>
	protected virtual AlfaReference GetSelectedProject(AlfaPresentationObject anObject) {

		AlfaReference ret = anObject.BaseReference;
		if (bLeadingProject) {
			AlfaRefArray selRefs = anObject.GetSelection();
			if (selRefs.Count == 0) {
				throw new AlfaSolutionException(SolTr.Translate("No project"
					+ " has been selected."));
			}
			ret = selRefs[0];
		}
		return ret;
	}

	/// <summary>
	/// Throws when the current user may not edit the given project. Callers run it before they
	/// write relations or values.
	/// </summary>
	protected void CheckProjectRights(AlfaReference aPrjRef) {
		if (!Cntx.RightsManager.HasEditRights(aPrjRef)) {
			throw new AlfaSolutionException(SolTr.Translate("You do not have"
				+ " the access permissions required to edit"
				+ " the selected project."));
		}
	}

	/// <summary>
	/// Only the first selected row is expanded, and nothing happens when no row is selected.
	/// </summary>
	protected virtual void ExpandSelectedRow(AlfaPresentationObject anObject) {
		AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
		for (int i = 0; i < ds.Count; i++) {
			if(ds[i].IsSelected) {
				ds.ExpandRow(i);
				break;
			}
		}
	}

	/// <summary>
	/// Sets the sub-project's Parent, applies the default release status and lets the project
	/// manager finish new-project setup, in that order.
	/// </summary>
	private void InitSubProject(AlfaInstance aProject, AlfaInstance aSubProject) {
		aSubProject.PutValue("Parent", aProject.Reference);
		ArtifactManager.SetDefaultReleaseStatus(Cntx, aSubProject);
		prjMngr.OnCreateNewProject(aSubProject);
	}

	/// <summary>
	/// Adds one "&amp;New" child button for each provider sub-stereotype of the base project's
	/// requestor stereotype. Providers without a caption, an unknown class or an unknown stereotype
	/// are skipped.
	/// </summary>
	protected virtual void CreateResourceMenu(AlfaPresentationObject anObject, AlfaReference aPrjRef) {
		AlfaButton newRootBtn = anObject.FindButtonByName("&New");
		if (newRootBtn == null) {
			return;
		}
		int aSepIndex = newRootBtn.MenuItemNames.IndexOf("Sep1");
		AlfaInstance prjInst = Cntx.GetInstance(aPrjRef);
		if (prjInst == null) {
			return;
		}
		string aClassName = prjInst.Class.Name;
		string aStereotype = Cntx.GetStrValue(prjInst, "Stereotype");
		ArtifactStereotype requestorStereotype = resourceMngr.GetRequestorStereotype(
			aClassName, aStereotype);
		if (requestorStereotype == null) {
			return;
		}
		bool bCreate = false;
		for (int i = 0; i < requestorStereotype.SubStereotypes.Count; i++) {
			ArtifactStereotype rProvider = requestorStereotype.SubStereotypes[i];
			if (string.IsNullOrEmpty(rProvider.Caption)) {
				continue;
			}
			AlfaClass cl = Cntx.FindClassByName(rProvider.ClassName);
			if (cl == null) {
				continue;
			}
			string filterClass = cl.Name;
			if (!string.IsNullOrEmpty(rProvider.Name)) {
				AlfaStereotype stereo = cl.Stereotypes.Find(rProvider.Name);
				if (stereo == null) {
					continue;
				}
				filterClass += ":" + rProvider.Name;
			}
			bCreate = true;
			AlfaButton rNewBtn = null;
			// Each button is inserted at the slot right after "Sep1". A later provider therefore
			// lands above the earlier one, so providers A and B appear as B, A.
			if (aSepIndex != -1) {
				rNewBtn = newRootBtn.CreateChildButton(aSepIndex + 1);
			} else {
				rNewBtn = newRootBtn.CreateChildButton();
			}
			// The name uses the index among all sub-stereotypes, so skipped providers leave gaps,
			// for example Resource_0 and Resource_2.
			rNewBtn.Name = "Resource_" + i.ToString();
			rNewBtn.Parameters = "CreateResource";
			rNewBtn.ClassName = "ITResource";
			string rCaption = rProvider.GetStringProperty("ButtonCaption");
			if (!string.IsNullOrEmpty(rCaption)) {
				rNewBtn.Caption = Tr.TranslateMM(rCaption);
			} else {
				rNewBtn.Caption = string.Format(SolTr.Translate("Create {0} Resource"),
					Tr.TranslateMM(rProvider.Caption));
			}
			rNewBtn.Operation = ButtonOperation.Add;
			rNewBtn.ApplyToClass = "Project";
			if (bLeadingProject) {
				rNewBtn.ApplyTo = "SingleSelection";
			} else {
				rNewBtn.ApplyTo = "BaseInstance";
			}
			rNewBtn.EditAfterCreate = true;
			rNewBtn.Transaction = true;
			rNewBtn.ShowStereotypeDlg = false;
			rNewBtn.Tag = rProvider;
			// The selector comes from the provider's Selector property, or else from the
			// solution's selector for the class or "class:stereotype". A button without any
			// selector is disabled.
			string selectorExprs = rProvider.GetStringProperty("Selector");
			if (string.IsNullOrEmpty(selectorExprs)) {
				selectorExprs = Cntx.ModelSource.Solution.GetClassSelector(filterClass);
			}
			if (string.IsNullOrEmpty(selectorExprs)) {
				rNewBtn.Enabled = false;
			}
			rNewBtn.ObjectSelector = selectorExprs;
		}
		// When no resource button was created, Sep2 and both copy-from-parent buttons are removed
		// as well.
		if (!bCreate) {
			newRootBtn.RemoveChildButton("Sep2");
			newRootBtn.RemoveChildButton("CopyIRFromParent");
			newRootBtn.RemoveChildButton("CopyIRFromParent2");
		}
		anObject.RootButton.SetId(anObject.Id + "B");
	}

	/// <summary>
	/// The project creation buttons are enabled only when exactly one selected row is found in
	/// prjNode and its stereotype allows sub-stereotypes, which then become the button's choices.
	/// </summary>
	protected virtual void UpdateMenu(AlfaPresentationObject anObject) {
		AlfaButton newRootBtn = anObject.FindButtonByName("&New");
		if (newRootBtn == null) {
			return;
		}
		for (int i = 0; i < newRootBtn.MenuItems.Count; i++) {
			AlfaButton aBtn = newRootBtn.MenuItems[i];
			if (aBtn.Name == "CreateProject"
				|| aBtn.Name == "CreateProjectFromTemplate"
				|| aBtn.Name == "CreateProjectAsCopy") {
				AlfaRefArray selRefs = anObject.GetSelection();
				bool bEnable = (selRefs.Count == 1);
				if (bEnable) {
					ProjectNode aNode = prjNode.Find(selRefs[0]);
					if (aNode == null) {
						bEnable = false;
					} else {
						ProjectStereotypeArray nxtStereotypes = prjMngr.GetNextStereotypes(aNode.Stereotype);
						if (nxtStereotypes == null) {
							bEnable = false;
						} else {
							aBtn.Stereotypes.Set(nxtStereotypes.ToStrArray());
						}
					}
				}
				aBtn.Enabled = bEnable;
			} else if (aBtn.Parameters == "CreateResource") {
				aBtn.Enabled = bShowResources;
				aBtn.Visible = bShowResources;
			} else if (aBtn.Parameters == "CreateSkillRequest") {
				aBtn.Enabled = bShowSkills;
			}
		}
	}

	/// <summary>
	/// Groups are added in a fixed order: projects, skills, resources, milestones. Empty groups are
	/// skipped.
	/// </summary>
	protected virtual void CreateLegend(AlfaPresentationObject anObject) {
		CreateProjectLegendGroup(anObject);
		CreateSkillLegendGroup(anObject);
		CreateResourceLegendGroup(anObject);
		CreateMilestoneLegendGroup(anObject);
	}

	/// <summary>
	/// The legend object is created lazily by the first non-empty group. Each later group reuses
	/// the legend already on the object.
	/// </summary>
	protected virtual void CreateProjectLegendGroup(AlfaPresentationObject anObject) {

		if (prjColors.Count == 0) {
			return;
		}
		AlfaPOLegend aLegend = anObject.Legend;
		if (aLegend == null) {
			aLegend = anObject.CreateLegend();
		}
		AlfaPOLegendGroup grp = aLegend.CreateGroup(SolTr.Translate("Projects"));
		grp.Layout = AlfaPOLegendLayoutType.Horizontal;
		grp.ColumnCount = 6;
		IDictionaryEnumerator aEnum = prjColors.GetEnumerator();
		while (aEnum.MoveNext()) {
			string aKey = aEnum.Key as string;
			Color aColor = (Color)aEnum.Value;
			string aName = "";
			AlfaClass cl = null;
			// For a key such as "Project:Program" the entry starts with the class caption and is
			// replaced by the stereotype caption when that stereotype is found.
			AlfaStrArray names = new AlfaStrArray(aKey, ':');
			if (names.Count > 1) {
				cl = Cntx.FindClassByName(names[0]);
				aName = cl.Caption;
			}
			if (names.Count == 2) {
				string aStereotypeName = names[1];
				AlfaStereotype aStereo = cl.Stereotypes.Find(aStereotypeName);
				if (aStereo != null) {
					aName = Tr.TranslateMM(aStereo.Caption);
				}
			}
			grp.CreateRectangle(aName, aColor, Color.White);
		}
	}

	/// <summary>
	/// Skill keys are plain skill names and are used directly as entry captions.
	/// </summary>
	protected virtual void CreateSkillLegendGroup(AlfaPresentationObject anObject) {

		if (skillColors.Count == 0) {
			return;
		}
		AlfaPOLegend aLegend = anObject.Legend;
		if (aLegend == null) {
			aLegend = anObject.CreateLegend();
		}
		AlfaPOLegendGroup grp = aLegend.CreateGroup(SolTr.Translate("Skills"));
		grp.Layout = AlfaPOLegendLayoutType.Horizontal;
		grp.ColumnCount = 6;
		IDictionaryEnumerator aEnum = skillColors.GetEnumerator();
		while (aEnum.MoveNext()) {
			string aKey = aEnum.Key as string;
			Color aColor = (Color)aEnum.Value;
			grp.CreateRectangle(aKey, aColor, Color.White);
		}
	}

	/// <summary>
	/// The milestone group is built by MilestoneManager from the collected icons.
	/// </summary>
	protected virtual void CreateMilestoneLegendGroup(AlfaPresentationObject anObject) {

		if (milestoneIcons.Count > 0) {
			AlfaPOLegend aLegend = anObject.Legend;
			if (aLegend == null) {
				aLegend = anObject.CreateLegend();
			}
			MilestoneManager.CreateGanttMilestoneLegendGroup(aLegend, milestoneIcons);
		}
	}

	/// <summary>
	/// Resource keys hold a stereotype index. For "ITResource:2", the entry shows the caption of
	/// the class's stereotype at index 2 when the index is non-negative and the class has
	/// stereotypes, and the class caption otherwise.
	/// </summary>
	protected virtual void CreateResourceLegendGroup(AlfaPresentationObject anObject) {

		if (resourceColors.Count == 0) {
			return;
		}
		AlfaPOLegend aLegend = anObject.Legend;
		if (aLegend == null) {
			aLegend = anObject.CreateLegend();
		}
		AlfaPOLegendGroup grp = aLegend.CreateGroup(SolTr.Translate("Resources"));
		grp.Layout = AlfaPOLegendLayoutType.Horizontal;
		grp.ColumnCount = 6;
		IDictionaryEnumerator aEnum = resourceColors.GetEnumerator();
		while (aEnum.MoveNext()) {
			string aKey = aEnum.Key as string;
			Color aColor = (Color)aEnum.Value;
			string aName = "";
			AlfaClass cl = null;
			AlfaStrArray names = new AlfaStrArray(aKey, ':');
			if (names.Count > 1) {
				cl = Cntx.FindClassByName(names[0]);
				aName = cl.Caption;
			}
			if (names.Count == 2) {
				int val = int.Parse(names[1]);
				if (val >= 0 && cl.HasStereotypes) {
					aName = Tr.TranslateMM(cl.Stereotypes[val].Caption);
				}
			}
			grp.CreateRectangle(aName, aColor, Color.White);
		}
	}
}
