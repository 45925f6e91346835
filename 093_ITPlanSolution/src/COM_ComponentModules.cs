/*
 * Shows the modules of a component as a two-level tree and manages which components are assigned
 * to each module. OnGetData picks the local-component class from the owner's class. It reads the
 * module rows owned by the base reference and hangs each module's AssignedComponents under it as
 * child rows. The fields lcClassName and moduleStereotype are set in OnGetData and read by
 * OnCreateInstance and OnGetSelector. Until OnGetData has run on the same handler, these fields
 * hold "LocalComponent" and an empty stereotype. The other handlers create modules, assign or
 * detach components, redirect navigation, and offer the owned non-module components for selection.
 */
using System;
using AlfaCore;
using QuanoLix;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{	
	[AlfaClass("PresentationObjectHandler")]
	public class COM_ComponentModules : ObjectRelationDataSet
	{		
		/// <summary>
		/// Class queried for modules and components; OnGetData overwrites it on every call
		/// depending on the owner's class.
		/// </summary>
		private string lcClassName = "LocalComponent";
		private string techStereotype = "";
		/// <summary>
		/// Stereotype that marks a local component as a module; OnCreateInstance stamps it on new
		/// modules.
		/// </summary>
		private string moduleStereotype = "";

        public COM_ComponentModules()
		: base() 
		{

		}


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
                ((PageableDataSetBasedPO)anObject).DataSet = null;
                ReadDefinition(anObject);
                string objectClassName = Cntx.GetClassName(anObject.BaseReference);
                // Owners of class SolutionApplication or SolutionComponent keep their modules in
                // SolutionLocalComponent; every other owner uses LocalComponent.
                if (objectClassName == "SolutionApplication" ||
                    objectClassName == "SolutionComponent")
                {
                    lcClassName = "SolutionLocalComponent";
                }
                else
                {
                    lcClassName = "LocalComponent";
                }
                Cntx.FindClassByName(lcClassName);
                techStereotype = ComponentManager.GetLocalComponentTechStereotype(Cntx);
                moduleStereotype = ComponentManager.GetLocalComponentModuleStereotype(Cntx);
                // Without a module stereotype no module can be told apart, so the method ends
                // quietly, leaving the DataSet null and setting no error.
                if(moduleStereotype == "")
				{
                    return;
				}
                AlfaStrArray properties = new AlfaStrArray(vx.GetClassShowProps(lcClassName), ",");
                // The same show-property list serves as both the column list and the sort order.
                AlfaSql lcSqlData = new AlfaSql(lcClassName,
                                                properties.ToCommaString(),
                                                properties.ToCommaString())
                {
                    Where = $"(AND Owner CONTAINS '{anObject.BaseReference}' Stereotype = '{moduleStereotype}')",
                    AutoDSInfo = true
                };

                AlfaDataSet lcModulesAndProjects = Cntx.GetDataSet(lcSqlData);

                for (int i = 0; i < lcModulesAndProjects.Count; i++)
                {
                    //Modules
                    lcModulesAndProjects[i].Category = "ComponentModule";
                    //Assigned Components. 2 Level.
                    AlfaRefArray assignedComponents = Cntx.GetRefArrayValue(lcModulesAndProjects[i].Reference, "AssignedComponents");
                    if (assignedComponents.Count != 0)
                    {
                        // Component is added to the property list so each child's base component
                        // can be tested below; the column is dropped again from the child set
                        // before the rows are merged.
                        properties.Adjoin("Component");
                        AlfaDataSet assignedComponentsDS =
                            Cntx.GetDataSet(assignedComponents, properties.ToCommaString(), properties.ToCommaString());
                        if (!AlfaDataSet.IsNullOrEmpty(assignedComponentsDS))
                        {
                            for (int k = 0; k < assignedComponentsDS.Count; k++)
                            {
                                // A child with no base Component is categorised "LocalComponent";
                                // one with a base gets "LocalComponent,WITHBASE".
                                if (assignedComponentsDS.GetReference(k, "Component").IsEmpty)
                                {
                                    assignedComponentsDS[k].Category = "LocalComponent";
                                }
                                else
                                {
                                    assignedComponentsDS[k].Category = "LocalComponent,WITHBASE";
                                }
                            }
                            // Removing the extra column makes the child rows carry the same
                            // columns as the module rows they are added under.
                            assignedComponentsDS.RemoveColumn("Component");
                            lcModulesAndProjects[i].AddRows(assignedComponentsDS.Rows);
                        }
                    }
                }

                // The tree settings follow: the first show property becomes the tree column, there
                // are two levels, rows are identified by row id, and all rows start expanded.
                lcModulesAndProjects.Info.FixedColCount = vx.NumberOfFixedColumns;
                lcModulesAndProjects.IsTree = true;
                lcModulesAndProjects.TreeInfoType = DSTreeInfoType.RowId;
                lcModulesAndProjects.Info.TreeLevel = 2;
                lcModulesAndProjects.SortColumns.Set(lcModulesAndProjects.Columns);
                lcModulesAndProjects.Sort();
                lcModulesAndProjects.SetTreeColumns(properties[0]);
                lcModulesAndProjects.ExpandAllRows();

                ((PageableDataSetBasedPO)anObject).DataSet = lcModulesAndProjects;
            }
            catch (Exception e)
			{
                anObject.ErrorState.Set(e, AppError.Error);
            }
		}

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new module is owned by the component shown, so the next OnGetData finds it
                // through its Owner query.
                Cntx.AddRelation(anInfo.Reference, "Owner", anObject.BaseReference);
                anInfo.Instance.PutValue("IsStandard", false);
                // Uses the stereotype stored by OnGetData; that value is what makes the new record
                // count as a module.
                anInfo.Instance.SetStereotypeAndID(moduleStereotype);
                AlfaReference lcOwnerProject = Cntx.GetRefValue(anObject.BaseReference, "Project");
                // The owner's Project is copied only when the owner has one set.
                if (!lcOwnerProject.IsEmpty)
                {
                    anInfo.Instance.PutValue("Project", lcOwnerProject);
                }
            }
            catch (Exception e)
            { 
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaRefArray lcSelection = anObject.GetSelection();
                // With nothing selected, the picked components are not assigned anywhere.
                if (lcSelection.Count < 1)
                {
                    return;
                }
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    // Every picked component is assigned to the first selected row only, even when
                    // several rows are selected.
                    Cntx.AddRelation(lcSelection[0], "AssignedComponents", anInfo.RefBlock[i]);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDataSet theAttachedObjectsDS = ((PageableDataSetBasedPO)anObject).DataSet;
                for (int i = 0; i < theAttachedObjectsDS.Count; i++)
                {
                    // Only selected rows that have a parent row are detached from that parent's
                    // AssignedComponents; selected rows without a parent are skipped.
                    if (theAttachedObjectsDS[i].IsSelected && theAttachedObjectsDS[i].Parent != null)
                    {
                        AlfaReference theOwnerReference = theAttachedObjectsDS[i].Parent.Reference;
                        Cntx.RemoveRelation(theOwnerReference, "AssignedComponents", theAttachedObjectsDS[i].Reference);
                    }
                }
            }
            catch (Exception e)
            { 
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                if (anInfo.Name.Equals("NavigateToBase"))
                {
                    // NavigateToBase goes to the component that the selected local component is
                    // based on, not to the local component itself.
                    anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.FindClassByName(lcClassName);
                AlfaReference lcRef = anObject.BaseReference;
                // A selector is built only for the AddSubComponent button; for other buttons the
                // selector info is left unchanged.
                if (anInfo.Button.Name == "AddSubComponent")
                {
                    AlfaSql lcLocalComponentDataSql = new AlfaSql(lcClassName, "Name,Version", "Name,Version");
                    // This local variable hides the field and reads the module stereotype again,
                    // so the filter does not depend on OnGetData having run first.
                    string moduleStereotype = ComponentManager.GetLocalComponentModuleStereotype(Cntx);
                    // Offers components owned by the base object that are not modules, including
                    // those with no stereotype at all.
                    lcLocalComponentDataSql.Where = $"(AND Owner Contains '{lcRef}' (OR Stereotype IS NULL Stereotype <> '{moduleStereotype}'))";
                    AlfaDataSet lcLocalComponentsDS = Cntx.GetDataSet(lcLocalComponentDataSql);
                    // Version is merged into the Name column with " v." between the two values, so
                    // only the Name column is given a caption below.
                    lcLocalComponentsDS.JoinColumns("Name,Version", "Name", " v.");
                    if (AlfaDataSet.IsNullOrEmpty(lcLocalComponentsDS))
                    {
                        // An empty list raises an error that is shown through ErrorState instead
                        // of opening an empty selector.
                        throw new AlfaSolutionException(SolTr.Translate("There are no components to be added."));
                    }
                    lcLocalComponentsDS.Info = new AlfaDataSetInfo();
                    lcLocalComponentsDS.Info.CreateColInfo(SolTr.Translate("Local Component"), lcLocalComponentsDS.GetColIndex("Name"), 100);
                    anInfo.SelectorInfo.DataSet = lcLocalComponentsDS;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                    anInfo.SelectorInfo.Caption = SolTr.Translate("Select Local Component.");
                }
            }
            catch (Exception lcE)
            {
                anObject.ErrorState.Set(lcE, AppError.Error);
            }
        }
    }
}
