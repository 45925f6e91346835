/*
 * Presentation handlers for component categories, category and group component lists, and a
 * component lifecycle Gantt chart. The framework finds each class and method through the AlfaClass
 * and AlfaMethod attributes and calls the overridden event methods. Most handlers catch exceptions
 * and store them in anObject.ErrorState instead of rethrowing. The list handlers create a
 * ComponentManager from Cntx on first use and pass delete, copy and version work to it. The Gantt
 * handler queries groups and their components, then builds one parent row per group with one child
 * lifecycle row per component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

#pragma warning disable 168

namespace ITPlanSolution
{

	#region Alfa Generated Code
	/// <summary>
	/// Lists categories: the members of the base category when the base is a ComponentCategory, or
	/// the top-level categories for any other base.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class COMC_CategoriesDataSet:
		ObjectRelationDataSet
	{
		#region Main
		#region Constructors
		public COMC_CategoriesDataSet()
		{
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Makes the button setup in OnGetData run only on the first call for this handler
		/// instance.
		/// </summary>
		private bool bInitialized = false;
		private ComponentManager _compMngr;
		/// <summary>
		/// Creates the manager from Cntx on first access and reuses it afterwards; only deletion
		/// uses it in this class.
		/// </summary>
		private ComponentManager ComponentMngr
		{
			get
			{
				if(_compMngr == null)
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);

				return _compMngr;
			}
		}
		#endregion Properties

		#region Public methods
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first, so an empty member list or an exception later in the method
				// leaves no data set instead of the previous one.
				anObject.DataSet = null;

				if(!bInitialized)
				{
					bInitialized = true;
					EnableButtons(anObject);
				}
				// Runs on every call, before the columns and sort properties are read below.
				ReadDefinition(anObject);

				// Class-name test picks the query: the members linked through ConsistsOf, or
				// otherwise all categories whose BelongsTo is empty.
				if(Cntx.GetClassName(anObject.BaseReference.ClassId) == "ComponentCategory")
				{
					AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");

					// With no members the query is skipped and DataSet stays null from the reset
					// above.
					if(refs.Count > 0){
						string sColumns = vx.GetDataSetColumns();
						
						AlfaDataSet ds = Cntx.GetDataSet(refs, sColumns, vx.SortProps);

						vx.CreateDataSetInfo(ds, null);

						anObject.DataSet = ds;
					}
				}
				else
				{
					string sColumns = vx.GetDataSetColumns();
					
					AlfaSql sql = new AlfaSql("ComponentCategory", sColumns, vx.SortProps);
					sql.Where = "BelongsTo IS NULL";
					
					AlfaDataSet ds = Cntx.GetDataSet(sql);

					vx.CreateDataSetInfo(ds, null);

					anObject.DataSet = ds;
				}
			}
			catch(Exception e)
			{
				// The failure is reported through ErrorState; the data set may still be null.
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{

				// A new instance is linked as a member only when the base is a category; for any
				// other base no relation is added.
				if(Cntx.GetClassName(anObject.BaseReference.ClassId) == "ComponentCategory")
					Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);	
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			string sClassName = Cntx.GetClassName(anObject.BaseReference);

			// In the enable phase a category that already has an owner raises
			// ActionEnableException, so the user is asked to confirm the owner change. This runs
			// outside the try block, so that exception reaches the caller, and the method then
			// returns without adding anything.
			if(sClassName == "ComponentCategory" && anInfo.EnableAction)
			{
				if(!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
					throw new ActionEnableException(string.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, anObject.BaseReference))));
				return;
			}
			try
			{

				if(sClassName == "ComponentCategory")
				{
					// Refuses a choice that is already an ancestor of the base through BelongsTo.
					// Example: A owns B, and the user views B and adds A; A is in B's ancestor
					// list, so the relation that would close the loop is never added.
					if(Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Contains(anInfo.Reference))
						throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the category hierarchy. Please select a subordinate category."));
						
					Cntx.AddRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
					// Clears any earlier error once the relation has been added.
					anObject.ErrorState.Error = AppError.Ok;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The import action reads the categories (passing null), creates them as
				// ComponentCategory, and returns before the base action runs.
				if(anInfo.Name == "ImportFromTechnopedia")
				{
					TechnopediaManager tMngr = new TechnopediaManager(Cntx);
 					List<TechnopediaCategory> categories = tMngr.ReadCategories(null);
					tMngr.CreateCategories(categories, "ComponentCategory");
					return;
				}
				base.OnExecuteAction(anObject, anInfo);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Deletion is left entirely to the manager; the base handler is not called.
				ComponentMngr.DeleteComponentCategory(anInfo.Reference);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		#endregion Public methods

		#region Private methods
		/// <summary>
		/// Does nothing when the form has no import button. Otherwise the button is hidden when the
		/// manager is inactive, and shown only if category import is enabled for ComponentCategory.
		/// </summary>
		private void EnableButtons(AlfaPresentationObject anObj)
		{
			AlfaButton btn = anObj.FindButtonByName("ImportFromTechnopedia");
			if(btn!=null)
			{
				TechnopediaManager tMngr = new TechnopediaManager(Cntx);
				if(!tMngr.IsActive)
				{
					btn.Visible = false;
					return;
				}
				btn.Visible = tMngr.IsImportCategoriesEnabled("ComponentCategory"); 
			}
		}
		#endregion Private methods
		#endregion Main
	}

	#endregion Alfa Generated Code

	#region Alfa Generated Code
	/// <summary>
	/// Lists the components of a category and adds version, merge, copy and vendor-product
	/// operations; new components are linked to the category through Category.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class COMC_ComponentsDataSet:
		ObjectRelationDataSet
	{
		#region Main
		#region Constructors
		public COMC_ComponentsDataSet()
		{
		}
		#endregion Constructors

		#region Properties
		private bool bInitialized = false;
		private ComponentManager _compMngr;
		private ComponentManager ComponentMngr
		{
			get
			{
				if(_compMngr == null)
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);

				return _compMngr;
			}
		}
		/// <summary>
		/// The category's TP_ID, read on the first OnGetData; an empty string means the category
		/// has none.
		/// </summary>
		private string tp_id = "";
		#endregion Properties

		#region Public methods
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if(!bInitialized)
				{
					bInitialized = true;
					// Button states are checked once, on the first data request.
					ComponentManager.CheckTechnopediaButtons(Cntx, anObject, true);
					tp_id = Cntx.GetStrValue(anObject.BaseReference,"TP_ID");
					// Category class and id are put into Globals only when the category has a
					// TP_ID.
					if(tp_id!="")
					{
						anObject.Globals["TechnopediaCategoryClass"] = "ComponentCategory";
						anObject.Globals["TechnopediaCategory"] = tp_id;
					}
				}
				
				// Base builds the data set; interim-version setup runs only when a data set was
				// produced.
				base.OnGetData(anObject);
				if(anObject.DataSet!=null)
					ICTObjectVersionManager.SetCategoryForInterimOperations(anObject.DataSet, "");
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Requests PreviousVersion and NextVersion on top of the base properties; GetHiddenColumns
		/// keeps both out of view, so they are loaded but not shown.
		/// </summary>
		protected override string GetClassShowProperties(AlfaClass aClass)
		{
			AlfaStrArray arr = new AlfaStrArray(base.GetClassShowProperties(aClass), ',');
			arr.Adjoin("PreviousVersion");
			arr.Adjoin("NextVersion");
			return arr.ToCommaString();
		}
		
		protected override AlfaStrArray GetHiddenColumns(AlfaClass aClass)
		{
			return new AlfaStrArray("PreviousVersion,NextVersion", ',');
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
				// Merge and copy need exactly one selected row; otherwise they return quietly. The
				// picked object goes to Globals as MergeWithObject and the selected row becomes
				// anInfo.Reference. Base OnAddInstance is not called for these actions.
				case "MergeComponent":	
				case "CopyFromComponent":	
					{
						AlfaRefArray refs = anObject.GetSelection();
						if(refs.Count!=1)
							return;
						anObject.Globals["MergeWithObject"] = anInfo.Reference;
						anInfo.Reference = refs[0];
					}				
					break;
				// anInfo.Reference is the chosen vendor catalog item and must exist. A new version
				// of the selected component is built from it, anInfo is switched to the new
				// instance, and that instance is linked to this category.
				case "CreateNewVersionWithTechnopedia_HW":
				case "CreateNewVersionWithTechnopedia":
					{
						AlfaInstance vendorCatalogInstance = Cntx.GetInstance(anInfo.Reference);
						if(vendorCatalogInstance == null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						AlfaReference srcRef = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance inst = ComponentMngr.CreateNewVersionWithVendorProduct(srcRef, anInfo.Reference);
						anInfo.Instance = inst;
						anInfo.Reference = inst.Reference;
						Cntx.AddRelation(anInfo.Reference, "Category", anObject.BaseReference);
					}
					break;
				// Other add actions keep the base behaviour.
				default:
					base.OnAddInstance(anObject, anInfo);
					break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Names not listed here do nothing, and the base duplicate is skipped for them as
				// well.
				switch(anInfo.Name)
				{
				// The manager links the new version before the base duplicate runs; then the next
				// operation and the user message are set.
				case "CreateNewVersion":
					ComponentMngr.CreateNewVersion(aSrcRef, anInfo.Reference);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					anInfo.NextOperation = ButtonOperation.DuplicateVersion;
					anInfo.Message = "New version of component has been created.";
					break;
				case "CreateAsCopy":
					{
						AlfaInstance sourceInst = Cntx.GetInstance(aSrcRef);
						if(sourceInst==null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						ComponentMngr.CreateComponentAsCopy(sourceInst, anInfo.Instance);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					}
					break;
				// Copies data from the vendor item into the new instance and links it to the
				// category; the base duplicate is not called for this case.
				case "CreateFromTechnopedia_HW":
				case "CreateFromTechnopedia":
					{
						AlfaInstance vendorCatalogInstance = Cntx.GetInstance(aSrcRef);
						if(vendorCatalogInstance == null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						ComponentMngr.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, vendorCatalogInstance);
						Cntx.AddRelation(anInfo.Reference, "Category", anObject.BaseReference);
						break;
					}
				// The flag is true for a predecessor and false for a successor; otherwise the two
				// cases are the same.
				case "CreateNewVersionPredecessor":
					ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					break;
				case "CreateNewVersionSuccessor":
					ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// Only delegates, with no try block, so base exceptions are not caught here.
			base.OnDetachInstance(anObject, anInfo);
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Delete is delegated to the manager instead of the base handler.
				ComponentMngr.DeleteComponent(anInfo.Reference);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Before the selector opens for the vendor new-version buttons, the selected
				// component is checked with CheckNextVersion; a failure is stored in ErrorState.
				// Other buttons do nothing here.
				switch(anInfo.Button.Name)
				{
				case "CreateNewVersionWithTechnopedia_HW":
				case "CreateNewVersionWithTechnopedia":
					{
						AlfaReference srcRef = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance inst = Cntx.GetInstance(srcRef);
						ComponentMngr.CheckNextVersion(inst);
					}
					break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		#endregion Public methods
		#endregion Main
	}

	#endregion Alfa Generated Code


	#region Alfa Generated Code
	/// <summary>
	/// Builds a lifecycle Gantt chart of components grouped by ComponentGroup, with a toggle that
	/// adds every group sharing a component with the base.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class COMG_ComponentLifecycle:
		ObjectsTimeSchedule
	{
		#region Main
		#region Constructors
		public COMG_ComponentLifecycle()
		{
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// Defaults to true, is replaced from the context in ReadGanttContext, and is flipped by
		/// the ShowOverlapGroups action.
		/// </summary>
		protected bool bShowOverlapGroups = true;
		#endregion Properties

		#region Public methods
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				// The third argument is false only for ObjectState; an empty state means no state
				// filter below.
				string sTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
				string sObjectState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
				
				ReadGanttContext(anObject);

				SetGanttButtonState(anObject);

				anObject.GanttDiagram = null;

				// Without components the method returns with GanttDiagram null, so no legend or
				// milestones are drawn.
				AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "Components");
				if(refs.Count == 0)
					return;

				string sQuantity = "";
				
				anObject.GanttDiagram = null;
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, sQuantity, sTimeStep);

				// With the toggle off, only the base group is charted.
				AlfaRefArray groupRefs = new AlfaRefArray(anObject.BaseReference);

				// show available overlapping groups
				AlfaSql sql;
				// Finds every group that any of the base's components belongs to by joining on
				// Component.ComponentGroups, then removes empty and repeated references.
				if (bShowOverlapGroups)
				{
					sql = new AlfaSql("ComponentGroup", "", "");
					sql.Join = " INNERJOIN Component ON Component.ComponentGroups = ComponentGroup.REFSTR";
					sql.Where = " " + AlfaSql.GetAQLStatement_IN("Component.REFSTR", refs);

					groupRefs = Cntx.GetDataSet(sql).GetRowsReferences();
					groupRefs = GetDistinctRefs(groupRefs);
				}

				// One row per group and component pair, sorted by group name and then component
				// name, so rows of the same group are next to each other.
				sql = new AlfaSql("ComponentGroup", "ComponentGroup.Name,Component.REFSTR,Component.Name,Component.Version,Component.StartDate,Component.EndDate", "ComponentGroup.Name,Component.Name");
				sql.Join = " INNERJOIN Component ON Component.ComponentGroups = ComponentGroup.REFSTR";
				string sWhere = " " + AlfaSql.GetAQLStatement_IN("ComponentGroup.REFSTR", groupRefs);
				// The state test and the IN clause are joined in prefix AND form; the value is
				// escaped with GetSqlString before it is inserted.
				if(sObjectState != "")
					sWhere = " (AND Component.ObjectState = '" + AlfaSql.GetSqlString(sObjectState) + "' " + sWhere + ")";
				sql.Where = sWhere;
			
				AlfaDataSet ds = Cntx.GetDataSet(sql);
					
				AlfaRefArray objRefs = ds.GetColumnRefArray("Component.REFSTR");
				objRefs = GetDistinctRefs(objRefs);
				// Lifecycle data for all distinct components is fetched in one call and then
				// looked up per row.
				Hashtable hashLifecyle = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, objRefs);
				
				AlfaRefImage section = null;
				AlfaGanttDiagramRow rowParent = null;
				AlfaReference refPOPrev = AlfaReference.Empty;
				
				// A new parent row starts whenever the row's group reference changes. Example:
				// rows (G1,C1), (G1,C2), (G2,C1) give two silver group rows with two and one child
				// rows.
				for(int i=0; i<ds.Count; i++)
				{
					AlfaReference refPO = ds[i].Reference;
					if((refPOPrev.IsEmpty) || (!refPO.Equals(refPOPrev)))
					{
						refPOPrev = refPO;
						section = ds.GetRefImage(i, "ComponentGroup.Name", " ");
						rowParent = anObject.GanttDiagram.CreateRow(section);
						rowParent.Color = System.Drawing.Color.Silver;
					}

					AlfaReference refMO = ds.GetReference(i, "Component.REFSTR");
					// Called for each component's class before its row is filled.
					GetLifeCycleDef(refMO.ClassId);
					// The label joins component name and version with " v." between them.
					section = new AlfaRefImage(refMO, ds.GetCombinedString(i,"Component.Name,Component.Version"," v.",true));
					DateTime dtStart = ds.GetDate(i, "Component.StartDate");
					DateTime dtEnd = ds.GetDate(i, "Component.EndDate");

					// step 1. Lifecycle
					AlfaGanttDiagramRow rowMO = rowParent.CreateRow(section);
					objectColors.SetGanttRowStyle(rowMO, rowMO.RefImage.Reference);

					// Fills the child row from the start and end dates and the lifecycle entry in
					// the hash.
					ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, rowMO, section.Reference, dtStart, dtEnd, hashLifecyle, true);
				}

				// align chart start and end date, if required
				AdjustDiagramBeginEnd(anObject);				
				// Forced to true on every call, so any sort below orders by date.
				bSortByDate = true;
				
				if (bSortSchedule)
					GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);

				if (bShowEnterpriseMilestones)
					CreateEnterpriseMilestones(anObject);

				CreateGanttLegend(anObject);
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion Public methods
		#region Toggle buttons
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// Base runs first and outside the try block, so its exceptions are not caught by this
			// handler.
			base.OnExecuteAction(anObject, anInfo);

			try
			{
				if(anInfo.Name == "ShowOverlapGroups")
				{
					// The flipped value is written to the context, and the context instance is
					// refreshed; ReadGanttContext reads it back on the next data request.
					bShowOverlapGroups = !bShowOverlapGroups;
					Cntx.PutValue(anObject.ContextReference, "ShowOverlapGroups", bShowOverlapGroups);
					anObject.View.UpdateContextInstance();
				}
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion Toggle buttons

		#endregion Main   
		#region Context
		protected override void ReadGanttContext(AlfaPresentationObject anObject)
		{
			base.ReadGanttContext(anObject);

			// Overrides the field default with the stored context value.
			bShowOverlapGroups = Cntx.GetBoolValue(anObject.ContextReference, "ShowOverlapGroups");
		}

		protected override void SetGanttButtonState(AlfaPresentationObject anObject)
		{
			base.SetGanttButtonState(anObject);
			// Keeps the toggle button's checked state in line with the flag.
			anObject.SetButtonCheckState("ShowOverlapGroups", bShowOverlapGroups);
		}
		#endregion Context

		/// <summary>
		/// Removes empty references from the passed array in place, then removes repeats with a
		/// RefHashArray.
		/// </summary>
		private AlfaRefArray GetDistinctRefs(AlfaRefArray refs)
		{
			refs.RemoveEmpty();
			RefHashArray groupHash = new RefHashArray(refs);
			return groupHash.RefArray;
		}
	}
	#endregion Alfa Generated Code

	#region Alfa Generated Code
	/// <summary>
	/// Lists the components of a component group and works like the category list, but links new
	/// components through ComponentGroups, has no TP_ID globals, and adds a ShiftTime action.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class COMG_ComponentsDataSet:
		ObjectRelationDataSet
	{
		#region Main
		#region Constructors
		public COMG_ComponentsDataSet()
		{
		}
		#endregion Constructors

		#region Properties
		private bool bInitialized = false;
		private ComponentManager _compMngr;
		private ComponentManager ComponentMngr
		{
			get
			{
				if(_compMngr == null)
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);

				return _compMngr;
			}
		}
		#endregion Properties

		#region Public methods
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if(!bInitialized)
				{
					bInitialized = true;
					// Button states are checked once, on the first data request.
					ComponentManager.CheckTechnopediaButtons(Cntx, anObject, true);
				}
				
				base.OnGetData(anObject);
				if(anObject.DataSet!=null)
					ICTObjectVersionManager.SetCategoryForInterimOperations(anObject.DataSet, "");
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Loads the version link properties; GetHiddenColumns below keeps them out of view.
		/// </summary>
		protected override string GetClassShowProperties(AlfaClass aClass)
		{
			AlfaStrArray arr = new AlfaStrArray(base.GetClassShowProperties(aClass), ',');
			arr.Adjoin("PreviousVersion");
			arr.Adjoin("NextVersion");
			return arr.ToCommaString();
		}

		protected override AlfaStrArray GetHiddenColumns(AlfaClass aClass)
		{
			return new AlfaStrArray("PreviousVersion,NextVersion", ',');
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch(anInfo.Name)
				{
				case "MergeComponent":	
				case "CopyFromComponent":	
				{
					AlfaRefArray refs = anObject.GetSelection();
					// Merge and copy need exactly one selected row; otherwise they return quietly
					// without calling the base.
					if(refs.Count!=1)
						return;
					anObject.Globals["MergeWithObject"] = anInfo.Reference;
					anInfo.Reference = refs[0];
				}				
				break;
				case "CreateNewVersionWithTechnopedia_HW":
				case "CreateNewVersionWithTechnopedia":
					{
						AlfaInstance vendorCatalogInstance = Cntx.GetInstance(anInfo.Reference);
						if(vendorCatalogInstance == null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						AlfaReference srcRef = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance inst = ComponentMngr.CreateNewVersionWithVendorProduct(srcRef, anInfo.Reference);
						anInfo.Instance = inst;
						anInfo.Reference = inst.Reference;
						// The new version is linked to this group, not to a category.
						Cntx.AddRelation(anInfo.Reference, "ComponentGroups", anObject.BaseReference);
					}
					break;
				default:
					base.OnAddInstance(anObject, anInfo);
					break;
				}
				
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Names not listed here do nothing, including the base duplicate.
				switch(anInfo.Name)
				{
				case "CreateNewVersion":
					ComponentMngr.CreateNewVersion(aSrcRef, anInfo.Reference);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					anInfo.NextOperation = ButtonOperation.DuplicateVersion;
					anInfo.Message = "New version of component has been created.";
					break;
				case "CreateAsCopy":
					{
						AlfaInstance sourceInst = Cntx.GetInstance(aSrcRef);
						if(sourceInst==null)
							throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
						ComponentMngr.CreateComponentAsCopy(sourceInst, anInfo.Instance);
						base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					}
					break;
				case "CreateFromTechnopedia_HW":
				case "CreateFromTechnopedia":
				{
					AlfaInstance vendorCatalogInstance = Cntx.GetInstance(aSrcRef);
					if(vendorCatalogInstance == null)
						throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
					ComponentMngr.CopyComponentFromVendorProduct(Cntx, anInfo.Instance, vendorCatalogInstance);
					// The vendor copy is linked to the group; the base duplicate is not called.
					Cntx.AddRelation(anInfo.Reference, "ComponentGroups", anObject.BaseReference);
					break;
				}
				case "CreateNewVersionPredecessor":
					ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, true);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					break;
				case "CreateNewVersionSuccessor":
					ComponentMngr.CreateNewInterimVersion(aSrcRef, anInfo.Reference, false);
					base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
					break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ComponentMngr.DeleteComponent(anInfo.Reference);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// ShiftTime prepares the shift for the selected rows and skips the base action;
				// every other action goes to the base.
				if(anInfo.Name == "ShiftTime")
					ObjectLifeCycleManagerHelper.PrepareShiftOperation(Cntx, anObject.GetSelection(), anInfo);
				else
				base.OnExecuteAction(anObject, anInfo);
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only the vendor new-version buttons check the selected component before the
				// selector opens.
				switch(anInfo.Button.Name)
				{
				case "CreateNewVersionWithTechnopedia_HW":
				case "CreateNewVersionWithTechnopedia":
					{
						AlfaReference srcRef = ComponentManager.GetSelectedComponent(anObject);
						AlfaInstance inst = Cntx.GetInstance(srcRef);
						ComponentMngr.CheckNextVersion(inst);
					}
					break;
				}
			}
			catch(Exception exc)
			{
				anObject.ErrorState.Set(exc, AppError.Error);
			}
		}
		#endregion Public methods
		#endregion Main
	}

	#endregion Alfa Generated Code

}
